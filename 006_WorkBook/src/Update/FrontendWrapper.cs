/*
 * Wraps an Access frontend file so it can be prepared for a SQL Server backend. Each constructor
 * ends in FrontendWrapperOpenPrivate: a download is saved to the temp folder and extracted, a
 * local zip is extracted, or an unzipped path is used as is. That method sets FileName and creates
 * the one AccessHelper that every other method uses. The public methods then change the frontend:
 * they hide tables, link tables to SQL Server, reset the sysUpdate flags, replace the stored
 * connection string and copy the frontend's patch number to the server. Dispose only disposes the
 * AccessHelper.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using WorkBook.Access;
using WorkBook.SQL;

namespace WorkBook.Update
{
    public class FrontendWrapper : IDisposable
    {
        private static ILog log = LogManager.GetLogger(typeof(FrontendWrapper));

        /// <summary>
        /// {0} is filled with the build number, so each build has its own folder; the downloaded
        /// archive is saved under DefaultZipName.
        /// </summary>
        const string DefaultURL = "http://files.example/{0}/workbookmde.c";
        const string DefaultZipName = "workbookmde.c";
        /// <summary>
        /// FileName is not read from the archive listing; it is always the temp folder combined
        /// with this name, so the archive must hold a file of this name at its root.
        /// </summary>
        const string DefaultFileName = "workbook.mde";

        string _FileName;
        public string FileName { get { return _FileName; } }
        /// <summary>
        /// Set once at the end of FrontendWrapperOpenPrivate; every public method, Dispose
        /// included, calls through it.
        /// </summary>
        AccessHelper Ahelper;

        public FrontendWrapper(int BuildNo)
            : this(new Uri(String.Format(DefaultURL, BuildNo)))
        { }

        public FrontendWrapper(Uri url)
        {
            log.DebugFormat("Downloading frontend from: {0}", url);
            String tempName = Path.Combine(Path.GetTempPath(), DefaultZipName);
            // Web.DownloadFile reports failure by returning false, which is turned into the open
            // exception carrying the URL.
            if (!Web.DownloadFile(url.AbsoluteUri, tempName))
                throw new FrontendWrapperOpenException(String.Format("Could not download the file: {0}", url.AbsoluteUri));
            // Passes true because a downloaded frontend is always a zip archive.
            FrontendWrapperOpenPrivate(tempName, true);
        }

        /// <summary>
        /// With isZip false the path must point at the frontend database itself, and no extraction
        /// takes place.
        /// </summary>
        public FrontendWrapper(string path, bool isZip = true)
        {
            log.DebugFormat("Open frontend from: {0} IsZip: {1}", path, isZip);
            FrontendWrapperOpenPrivate(path, isZip);
        }

        private void FrontendWrapperOpenPrivate(string path, bool isZip)
        {
            if (isZip)
            {
                FastZip fz = new FastZip();
                // Extracts into the shared temp folder, not a per-instance folder, so the
                // extracted file sits at a fixed path.
                fz.ExtractZip(path, Path.GetTempPath(), string.Empty);
                _FileName = Path.Combine(Path.GetTempPath(), DefaultFileName);
            }
            else
            {
                _FileName = path;
            }
            Ahelper = new AccessHelper(FileName);
        }

        public void HideAllTables()
        {
            // AccessHelper reports failure as a false return, which becomes a general exception
            // here.
            if (!Ahelper.HideAllTables())
                throw new Exception("Could not hide all tabels");
        }

        public void LinkAllTables(string sqlConnectionString)
        {
            // No result is checked here; any failure has to come from the helper as an exception.
            Ahelper.LinkAllWorkBookTables(sqlConnectionString);
        }

        public void SetFrontendReady()
        {
            // The UPDATE has no WHERE clause, so both flags are cleared on every row of sysUpdate.
            Ahelper.RunSqlCommandOnAccessDatabase("UPDATE sysUpdate SET wbReconnect = false, wbCloseNow = false");
        }

        public void SetConnectionString(string sqlConnectionString)
        {
            // Clears the table first so that after the insert below it holds exactly one
            // connection string.
            Ahelper.RunSqlCommandOnAccessDatabase("DELETE * from StartupConnStr");
            using (var conn = Ahelper.CreateConnection())
            using (var command = conn.CreateCommand())
            {
                command.CommandText = "INSERT INTO StartupConnStr VALUES (?)";
                // OleDb binds parameters by position to the ? placeholder, so the name is only a
                // label; a null from the converter becomes an empty string, so a row is always
                // inserted.
                command.Parameters.AddWithValue("@ConnStr", AccessHelper.SQLConnectionStringToAccess(sqlConnectionString) ?? string.Empty);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Merges frontend's version patch with server's one.
        /// </summary>
        public void SyncPatchNumberWithServer(string sqlConnectionString)
        {
            // Opens two connections, one to SQL Server through DatabaseHelper and one to the
            // Access frontend; both are disposed at the end of the block.
            using (DatabaseHelper sqlHelper = new DatabaseHelper(sqlConnectionString))
            using (var conn = Ahelper.CreateConnection())
            {
                var accessCommand = conn.CreateCommand();
                accessCommand.CommandText = "SELECT wbSubVersion FROM sysUpdate";
                // ExecuteScalar returns the first column of the first row; if sysUpdate is empty
                // it returns null and the unboxing cast throws.
                int BuildPatch = (int)accessCommand.ExecuteScalar();
                var sqlCommand = sqlHelper.CreateSQLCommand();
                // Only the row with the highest BuildNo is changed; for example, a frontend patch
                // of 7 with newest build 512 sets BuildPatch to 7 on the 512 row.
                sqlCommand.CommandText = String.Format("update wbVersion set BuildPatch = {0} where BuildNo = (SELECT max(BuildNo) FROM wbversion)", BuildPatch);
                sqlCommand.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Ahelper.Dispose();
        }

        /// <summary>
        /// Thrown by the URL constructor when the download returns false; it has the usual four
        /// exception constructors, including the serialization one.
        /// </summary>
        public class FrontendWrapperOpenException : Exception
        {
            public FrontendWrapperOpenException()
            {
            }

            public FrontendWrapperOpenException(string message)
                : base(message)
            {
            }

            public FrontendWrapperOpenException(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            protected FrontendWrapperOpenException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }
    }
}
