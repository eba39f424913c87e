/*
 * Checks three reporting and SQL helpers: the version-reporting SOAP client with its cookie
 * behaviour against a loopback server, the T-SQL text each constraint type scripts, and conversion
 * of a SQL Server connection string to the Access form. The first test records every request body,
 * and the server keeps a cookie entry per request. This lets the test show that a cookie set by
 * the first reply is sent back on the second call. The constraint test reuses one table and three
 * columns across all constraint kinds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using WorkBook.SQL;
using WorkBook.SQL.DatabaseScan;
using WorkBook.VersionReporting;
using WorkBook.WCF;
using Xunit;

namespace WorkBook.Tests
{
    public class ReportingTests
    {
        [Fact]
        public void VersionIsReportedAndCookieKept()
        {
            var bodies = new List<string>();
            // The handler runs once per request; what it returns is the reply body.
            using (var server = new LoopbackServer(ctx =>
            {
                bodies.Add(new StreamReader(ctx.Request.InputStream).ReadToEnd());
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                // Only the first reply sets a cookie, so the second request can only carry it if
                // the client stored it.
                if (bodies.Count == 1) ctx.Response.AppendHeader("Set-Cookie", "session=abc123; path=/");
                return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><ReportVersionResponse xmlns=\"http://tempuri.org/\"/></s:Body></s:Envelope>";
            }))
            {
                var client = new VersionReportingClient(new BasicHttpBinding(), new EndpointAddress(server.Url + "VersionReporting.svc"));
                // The cookie behaviour has to be attached before the first call, or the cookie
                // from reply one is never captured.
                client.Endpoint.Behaviors.Add(new CookieManagerEndpointBehavior());
                client.ReportVersion(8, 3, 10, 5, "KEY", "Licensee", true, "WorkBook", "127.0.0.1", "web01");
                client.ReportVersion(8, 3, 10, 6, "KEY", "Licensee", false, "WorkBook", "127.0.0.1", "web01");
                client.Close();
                Assert.Contains("<majorVersion>8</majorVersion>", bodies[0]);
                Assert.Contains("<databaseName>WorkBook</databaseName>", bodies[0]);
                // The first request goes out before any cookie exists; the second must carry
                // session=abc123.
                Assert.DoesNotContain("session=abc123", server.Cookies[0]);
                Assert.Contains("session=abc123", server.Cookies[1]);
            }
        }

        [Fact]
        public void ConstraintsAreScripted()
        {
            var table = new Table { Name = "Orders" };
            Column id = new Column { Name = "Id" }, customer = new Column { Name = "Customer" }, total = new Column { Name = "Total" };
            var index = new NonClustredConstraint { Table = table, Name = "IX_Orders", FilterDefinition = "([Customer] IS NOT NULL)" };
            index.Columns.Add(customer);
            index.Includes.Add(total);
            // Key columns go in parentheses, Includes becomes INCLUDE, and FilterDefinition
            // becomes the WHERE clause. The table is always qualified with [dbo].
            Assert.Equal("CREATE NONCLUSTERED INDEX [IX_Orders] ON [dbo].[Orders] ([Customer]) INCLUDE ([Total]) WHERE ([Customer] IS NOT NULL)", index.ScriptConstraint());
            // With NotIndex set, a unique constraint is scripted as ALTER TABLE ... ADD
            // CONSTRAINT. An empty FilterDefinition adds no WHERE clause.
            var unique = new UniqueConstraint { Table = table, Name = "UQ_Orders", NotIndex = true, FilterDefinition = "" };
            // Columns keep the order they were added in (Customer, then Id), not their declaration
            // order.
            unique.Columns.AddRange(new[] { customer, id });
            Assert.Equal("ALTER TABLE [dbo].[Orders] ADD CONSTRAINT [UQ_Orders] UNIQUE NONCLUSTERED ([Customer], [Id])", unique.ScriptConstraint());
            // Clearing NotIndex switches the same constraint to a CREATE UNIQUE NONCLUSTERED INDEX
            // statement.
            unique.NotIndex = false;
            Assert.Equal("CREATE UNIQUE NONCLUSTERED INDEX [UQ_Orders] ON [dbo].[Orders] ([Customer], [Id])", unique.ScriptConstraint());
            var pk = new PrimaryKeyConstraint { Table = table, Name = "PK_Orders" };
            pk.Columns.Add(id);
            Assert.Equal("ALTER TABLE [dbo].[Orders] ADD CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED ([Id])", pk.ScriptConstraint());
            // The default value is copied verbatim, including its parentheses, and the
            // constraint's single column follows FOR.
            var def = new DefaultConstraint { Table = table, Name = "DF_Total", Value = "((0))" };
            def.Columns.Add(total);
            Assert.Equal("ALTER TABLE [dbo].[Orders] ADD CONSTRAINT [DF_Total] DEFAULT ((0)) FOR [Total]", def.ScriptConstraint());
            // A check constraint needs no columns; it is added WITH NOCHECK, so existing rows are
            // not validated.
            var check = new CheckConstraint { Table = table, Name = "CK_Total", Check = "([Total]>=(0))" };
            Assert.Equal("ALTER TABLE [dbo].[Orders] WITH NOCHECK ADD CONSTRAINT [CK_Total] CHECK ([Total]>=(0))", check.ScriptConstraint());
            // IsString depends on the type name: NVarChar(50), in mixed case and with a length, is
            // a string, and int is not.
            Assert.True(new Column { DbType = "NVarChar(50)" }.IsString);
            Assert.False(new Column { DbType = "int" }.IsString);
        }

        [Fact]
        public void AccessConnectionStringReadsBackAsSql()
        {
            // Data Source, Initial Catalog, User ID and Password become server, database, uid and
            // pwd. Parsing the result back proves those keys are readable.
            var access = Access.AccessHelper.SQLConnectionStringToAccess("Data Source=127.0.0.1;Initial Catalog=WB;User ID=sa;Password=pw");
            var read = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = access };
            Assert.Equal("127.0.0.1", read["server"]);
            Assert.Equal("WB", read["database"]);
            Assert.Equal("sa", read["uid"]);
            Assert.Equal("pw", read["pwd"]);
            // Integrated security comes out as Trusted_Connection=Yes instead of a user and
            // password.
            Assert.Contains("Trusted_Connection=Yes", Access.AccessHelper.SQLConnectionStringToAccess("Data Source=x;Initial Catalog=y;Integrated Security=True"));
            // An empty connection string gives null, not an empty result.
            Assert.Null(Access.AccessHelper.SQLConnectionStringToAccess(""));
        }
    }
}
