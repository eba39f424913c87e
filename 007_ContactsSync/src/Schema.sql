-- Tables and routines of the wbMaster database that part 007 uses (SQL Server, T-SQL). Batches end with GO.
CREATE TABLE dbo.Ress (
    RessID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RessNavn nvarchar(255) NOT NULL,
    RessTypeID smallint NOT NULL DEFAULT 1,
    CalendarImportUser nvarchar(max) NULL,
    CalendarImportPassword nvarchar(max) NULL,
    CalendarImportCalendar nvarchar(max) NULL,
    CalendarImportLastSync datetime NULL,
    CalendarImportType int NULL,
    CalendarImportSyncAction int NULL,
    CalenderSyncServerURL nvarchar(max) NULL,
    CalendarSyncServerVersion int NULL,
    CalendarImportLastSyncKey nvarchar(max) NULL,
    RessAktiv bit NOT NULL DEFAULT 1,
    CalenderImportLastSyncSuccessful bit NOT NULL DEFAULT 0,
    CalendarImportTimeZoneOffset decimal(4,2) NULL,
    CalendarImportFailedLoginAttemptCount int NOT NULL DEFAULT 0,
    ContactSyncKey nvarchar(max) NULL
)
GO
-- Contact card of every resource, as written into the mailboxes.
CREATE TABLE dbo.CalenderSyncResourceContactList (
    ResourceId int NOT NULL PRIMARY KEY,
    ResourceName nvarchar(255) NOT NULL,
    PostTitle nvarchar(200) NULL,
    ResourceTypeId smallint NOT NULL DEFAULT 1,
    CompanyName nvarchar(255) NULL,
    CompanyTelephone nvarchar(255) NULL,
    Telephone1 nvarchar(255) NULL,
    Telephone2 nvarchar(255) NULL,
    MobilePhone nvarchar(255) NULL,
    WebAddress nvarchar(max) NULL,
    Email nvarchar(255) NULL,
    Sex int NULL,
    LinkedInURI nvarchar(max) NULL,
    SkypeAddress nvarchar(max) NULL,
    TwitterAddress nvarchar(max) NULL,
    FaceBookAddress nvarchar(max) NULL,
    GooglePlusAddress nvarchar(max) NULL,
    YouTubeChannelAddress nvarchar(max) NULL,
    CompanyAddressLine1 nvarchar(255) NULL,
    CompanyAddressLine2 nvarchar(255) NULL,
    CompanyPostCode nvarchar(50) NULL,
    CompanyCity nvarchar(200) NULL,
    CompanyCountry nvarchar(255) NULL,
    BusinessCode nvarchar(128) NULL,
    BusinessName nvarchar(254) NULL,
    ResourceLastUpdated datetime NULL
)
GO
-- Which resources each user keeps as contacts.
CREATE TABLE dbo.UserResourceContact (
    UID int NOT NULL,
    ResourceId int NOT NULL,
    PRIMARY KEY (UID, ResourceId)
)
GO
-- System values by number or name: 877 max failed logins, 878 mail service URL, SystemIsClosed 1/0.
CREATE TABLE dbo.SysVal (
    Number int NOT NULL PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    Value nvarchar(max) NULL
)
GO
CREATE TABLE dbo.Conversations (
    ConversationId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UID int NULL,
    RefType int NULL,
    RefId int NULL,
    GroupId int NULL,
    IsPrivate bit NOT NULL DEFAULT 0,
    IsDraft bit NOT NULL DEFAULT 0,
    IsAutoInserted bit NOT NULL DEFAULT 0,
    AuthorShowInInbox bit NOT NULL DEFAULT 1,
    CodeComment nvarchar(128) NULL,
    CreateDate datetime NOT NULL,
    CreateDateUTC datetime2 NOT NULL
)
GO
CREATE TABLE dbo.ConversationComments (
    ConvComId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ConversationId int NOT NULL,
    UID int NULL,
    Comment nvarchar(max) NULL,
    ResourceList nvarchar(max) NULL,
    UrlLink nvarchar(max) NULL,
    UrlTitle nvarchar(max) NULL,
    CreateDate datetime NOT NULL,
    CreateDateUTC datetime2 NOT NULL
)
GO
CREATE FUNCTION dbo.GetSysVal(@NameOrNumber nvarchar(255))
RETURNS nvarchar(max)
AS
BEGIN
    RETURN (SELECT TOP 1 Value FROM dbo.SysVal WHERE Name = @NameOrNumber OR CAST(Number AS nvarchar(255)) = @NameOrNumber)
END
GO
CREATE FUNCTION dbo.SystemIsClosed()
RETURNS bit
AS
BEGIN
    RETURN (SELECT CAST(CASE WHEN dbo.GetSysVal(N'SystemIsClosed') = N'1' THEN 1 ELSE 0 END AS bit))
END
GO
CREATE PROCEDURE dbo.GetUserResourceContactList
    @UID int,
    @EmployeeId int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ResourceId FROM dbo.UserResourceContact WHERE UID = ISNULL(@EmployeeId, @UID) ORDER BY ResourceId;
END
GO
CREATE PROCEDURE dbo.ConversationsAdd
    @UID int,
    @Comment nvarchar(max),
    @RefType int OUTPUT,
    @RefId int OUTPUT,
    @GroupId int OUTPUT,
    @ConversationId int OUTPUT,
    @IsPrivate bit,
    @IsDraft bit,
    @ResourceList nvarchar(max),
    @IsAutoInserted bit,
    @CodeComment nvarchar(128),
    @Add2ConversationIfExists bit,
    @AuthorShowInInbox bit,
    @ConvComId int OUTPUT,
    @CreateDate datetime,
    @CreateDateUTC datetime2,
    @UrlLink nvarchar(max),
    @UrlTitle nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;
    IF @CreateDate IS NULL SET @CreateDate = GETDATE();
    IF @CreateDateUTC IS NULL SET @CreateDateUTC = GETUTCDATE();
    IF @IsPrivate IS NULL SET @IsPrivate = 0;
    IF @IsDraft IS NULL SET @IsDraft = 0;
    IF @IsAutoInserted IS NULL SET @IsAutoInserted = 0;
    IF @AuthorShowInInbox IS NULL SET @AuthorShowInInbox = 1;
    IF @ConversationId IS NULL AND @Add2ConversationIfExists = 1
        SELECT @ConversationId = MAX(ConversationId) FROM dbo.Conversations WHERE UID = @UID AND RefType = @RefType AND RefId = @RefId;
    IF @ConversationId IS NULL
    BEGIN
        INSERT INTO dbo.Conversations (UID, RefType, RefId, GroupId, IsPrivate, IsDraft, IsAutoInserted, AuthorShowInInbox, CodeComment, CreateDate, CreateDateUTC)
        VALUES (@UID, @RefType, @RefId, @GroupId, @IsPrivate, @IsDraft, @IsAutoInserted, @AuthorShowInInbox, @CodeComment, @CreateDate, @CreateDateUTC);
        SET @ConversationId = SCOPE_IDENTITY();
    END
    INSERT INTO dbo.ConversationComments (ConversationId, UID, Comment, ResourceList, UrlLink, UrlTitle, CreateDate, CreateDateUTC)
    VALUES (@ConversationId, @UID, @Comment, @ResourceList, @UrlLink, @UrlTitle, @CreateDate, @CreateDateUTC);
    SET @ConvComId = SCOPE_IDENTITY();
    RETURN 0;
END
GO
