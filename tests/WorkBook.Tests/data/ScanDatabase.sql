-- Test database for part 006's scan, compare, backup and bcp tests (run with DatabaseHelper.RunSQLCode).
CREATE TYPE dbo.CustomerCode FROM nvarchar(20) NOT NULL
GO
CREATE TABLE dbo.Customer (
    CustomerId int IDENTITY(1,1) NOT NULL CONSTRAINT PK_Customer PRIMARY KEY,
    Code dbo.CustomerCode,
    Name nvarchar(100) NOT NULL,
    Email nvarchar(200) NULL,
    Active bit NOT NULL CONSTRAINT DF_Customer_Active DEFAULT 1,
    Credit decimal(10, 2) NOT NULL CONSTRAINT DF_Customer_Credit DEFAULT 0,
    CONSTRAINT UQ_Customer_Code UNIQUE (Code),
    CONSTRAINT CK_Customer_Credit CHECK (Credit >= 0)
)
GO
CREATE NONCLUSTERED INDEX IX_Customer_Name ON dbo.Customer (Name) INCLUDE (Email) WHERE Active = 1
GO
CREATE UNIQUE NONCLUSTERED INDEX UX_Customer_Email ON dbo.Customer (Email) WHERE Email IS NOT NULL
GO
CREATE TABLE dbo.Orders (
    OrderId int IDENTITY(1,1) NOT NULL CONSTRAINT PK_Orders PRIMARY KEY,
    CustomerId int NOT NULL,
    Amount decimal(10, 2) NOT NULL,
    Note nvarchar(max) NULL,
    Created datetime NOT NULL CONSTRAINT DF_Orders_Created DEFAULT GETDATE()
)
GO
CREATE TABLE dbo.AuditLog (
    AuditId int IDENTITY(1,1) NOT NULL CONSTRAINT PK_AuditLog PRIMARY KEY,
    Message nvarchar(200) NOT NULL
)
GO
CREATE VIEW dbo.ActiveCustomers AS SELECT CustomerId, Name FROM dbo.Customer WHERE Active = 1
GO
CREATE VIEW dbo.CustomerTotals AS
SELECT c.CustomerId, c.Name, SUM(o.Amount) AS Total FROM dbo.ActiveCustomers c INNER JOIN dbo.Orders o ON o.CustomerId = c.CustomerId GROUP BY c.CustomerId, c.Name
GO
CREATE FUNCTION dbo.OrderCount(@CustomerId int) RETURNS int
AS
BEGIN
    RETURN (SELECT COUNT(*) FROM dbo.Orders WHERE CustomerId = @CustomerId)
END
GO
CREATE FUNCTION dbo.BigCustomers(@Min decimal(10, 2)) RETURNS TABLE
AS RETURN (SELECT CustomerId, Name, Total FROM dbo.CustomerTotals WHERE Total >= @Min)
GO
CREATE FUNCTION dbo.LargeOrders(@Min decimal(10, 2)) RETURNS @result TABLE (OrderId int NOT NULL, Amount decimal(10, 2) NULL)
AS
BEGIN
    INSERT INTO @result (OrderId, Amount) SELECT OrderId, Amount FROM dbo.Orders WHERE Amount >= @Min
    RETURN
END
GO
CREATE PROCEDURE dbo.AddOrder @CustomerId int, @Amount decimal(10, 2)
AS
INSERT INTO dbo.Orders (CustomerId, Amount) VALUES (@CustomerId, @Amount)
GO
CREATE TRIGGER dbo.TR_Orders_Audit ON dbo.Orders AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO dbo.AuditLog (Message) SELECT N'Order ' + CAST(OrderId AS nvarchar(10)) FROM inserted
END
GO
INSERT INTO dbo.Customer (Code, Name, Email, Active, Credit) VALUES (N'C1', N'Anna', N'anna@example.com', 1, 10), (N'C2', N'Bo', NULL, 1, 0), (N'C3', N'Cleo', N'cleo@example.com', 0, 5.5)
GO
EXEC dbo.AddOrder 1, 100
EXEC dbo.AddOrder 1, 250.5
EXEC dbo.AddOrder 2, 30
