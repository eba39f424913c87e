/*
 * Runs SQL patches that arrive as a zipped Access database. Every constructor goes through
 * PathWrapperOpenPrivate, which unzips into a new GUID-named temp folder, requires exactly one
 * file there and deletes the folder again if that fails. GetPatches reads every UpdPatchMaster row
 * into a WorkBookPatch. PatchDatabase filters those rows by patch number and by the BeforeStatic
 * phase, then runs them in PatchId order against SQL Server and records the build patch after each
 * one. Dispose deletes the temp folder, so the caller must keep the wrapper alive until all
 * patching is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Data.OleDb;
using ICSharpCode.SharpZipLib.Zip;
using WorkBook.SQL;
using log4net;
using System.Data.SqlClient;

namespace WorkBook.Update
{
    public class PatchWrapper : IDisposable
    {
        private static ILog log = LogManager.GetLogger(typeof(PatchWrapper));

        /// <summary>
        /// {0} is the build number and {1} the patch number.
        /// </summary>
        const string DefaultURL = "http://files.example/{0}/Patch_{1}.c";
        /// <summary>
        /// Full path of the single file extracted from the archive; GetPatches opens it with the
        /// Jet provider.
        /// </summary>
        string FileName { get; set; }
        string temporaryZipDirectory { get; set; }
        int BuildNo { get; set; }

        public PatchWrapper(int BuildNo, int BuildPatch)
            : this(new Uri(String.Format(DefaultURL, BuildNo, BuildPatch)))
        { }

        public PatchWrapper(Uri url)
        {
            log.DebugFormat("Downloading patch data from: {0}", url);
            // GetTempFileName creates a unique empty file, which the download then overwrites.
            string tempName = Path.GetTempFileName();
            if (!Web.DownloadFile(url.AbsoluteUri, tempName))
                throw new PatchWrapperOpenException(String.Format("Could not download the file: {0}", url.AbsoluteUri));
            try
              {
                  PathWrapperOpenPrivate(tempName);
              }
            finally
            {
                // The downloaded archive is deleted even if extraction fails; its contents already
                // live in the GUID folder.
                File.Delete(tempName);
            }
        }

        public PatchWrapper(string path)
        {
            log.DebugFormat("Opninig Path Data from: {0} IsZip: true", path);
            PathWrapperOpenPrivate(path);
        }

        private void PathWrapperOpenPrivate(string path)
        {
            // A new GUID folder per instance keeps several wrappers from overwriting each other's
            // files.
            temporaryZipDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                Zip.UnZip(path, temporaryZipDirectory);
                // Single throws when the archive yields zero files or more than one at the top
                // level of the folder.
                FileName = Directory.GetFiles(temporaryZipDirectory).Single();
            }
            catch
            {
                // Dispose removes the partly filled folder, and the bare throw rethrows the
                // original exception with its stack trace.
                Dispose();
                throw;
            }
        }

        public IEnumerable<WorkBookPatch> GetPatches()
        {
            List<WorkBookPatch> WorkBookList = new List<WorkBookPatch>();
            using (OleDbConnection con = new OleDbConnection(String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", FileName)))
            {
                using (var com = new OleDbCommand("SELECT * FROM UpdPatchMaster ORDER BY PatchId", con))
                {
                    con.Open();
                    using (var reader = com.ExecuteReader())
                    {
                        // GetOrdinal throws IndexOutOfRangeException when the column is missing;
                        // that is caught and the ordinal stays null, so BeforeStatic stays null on
                        // every patch.
                        int? BeforeStaticOrdinal = null;
                        try
                        {
                            BeforeStaticOrdinal = reader.GetOrdinal("BeforeStatic");
                        }
                        catch (IndexOutOfRangeException) { }
                        while (reader.Read())
                        {
                            WorkBookPatch m = new WorkBookPatch();
                            // Direct casts need non-null values here; columns that are checked
                            // against DBNull keep their default when empty, for example CreateDate
                            // stays DateTime.MinValue.
                            m.BuildNo = (Int32)reader["BuildNo"];
                            m.UpdateNo = (Int32)reader["UpdateNo"];
                            m.BuildPatch = (Int32)reader["BuildPatch"];
                            if (!(reader["SqlCode"] is DBNull))
                                m.SqlCode = (string)reader["SqlCode"];
                            if (!(reader["Comment"] is DBNull))
                                m.Comment = (string)reader["Comment"];
                            m.AllowError = (bool)reader["AllowError"];
                            if (!(reader["CreateDate"] is DBNull))
                                m.CreateDate = (DateTime)reader["CreateDate"];
                            if (!(reader["CreatedBy"] is DBNull))
                                m.CreatedBy = (string)reader["CreatedBy"];
                            m.MdeOnly = (bool)reader["MdeOnly"];
                            m.PatchId = (int)reader["PatchId"];
                            // The optional column is read only when it exists in the file.
                            if (BeforeStaticOrdinal.HasValue)
                                m.BeforeStatic = reader.GetBoolean(BeforeStaticOrdinal.Value);
                            WorkBookList.Add(m);
                        }
                    }
                }
                con.Close();
            }
            return WorkBookList;
        }

        public void PatchDatabase(String sqlConnectionString, int fromPatchNo, bool beforeStaticData)
        {
            // The string is parsed and rebuilt by SqlConnectionStringBuilder, so an unknown or
            // malformed keyword throws ArgumentException before any connection is made.
            SqlConnectionStringBuilder strBuilder = new SqlConnectionStringBuilder(sqlConnectionString);
            using (DatabaseHelper sqlHelper = new DatabaseHelper(strBuilder.ConnectionString))
            {
                PatchDatabase(sqlHelper, fromPatchNo, beforeStaticData);
            }
        }

        public void PatchDatabase(DatabaseHelper helper, int fromPatchNo, bool beforeStaticData)
        {
            // A patch runs when its BeforeStatic is null, which puts it in both phases, or when it
            // matches the phase asked for, and when BuildPatch is strictly above fromPatchNo. For
            // example, with fromPatchNo 3, patches 3, 4 and 5 give 4 and 5.
            var query = GetPatches()
                .Where(x => (!x.BeforeStatic.HasValue || x.BeforeStatic == beforeStaticData) && x.BuildPatch > fromPatchNo)
                .OrderBy(x => x.PatchId).ToArray();
            // ToArray above fixes the selection before any SQL runs.
            foreach (var item in query)
            {
                try
                {
                    // SqlCode can be null when that column was empty in the file; what happens
                    // then is up to RunSQLCode.
                    helper.RunSQLCode(item.SqlCode);
                }
                catch(Exception ex)
                {
                    // A failing patch without AllowError stops the run, and the error reports its
                    // PatchId and the original message.
                    if (!item.AllowError)
                    {
                        throw new PatchWrapperPatchFailedException(String.Format("Patch: {0} failed{1}{2}", item.PatchId, Environment.NewLine, ex.Message), ex);
                    }
                    else if (!helper.IsTransactionOpen())
                        throw new PatchWrapperPatchFailedException(String.Format("Patch transaction was rolled back, possibly because of patch: {0}", item.PatchId), ex);
                }
                // Runs after every patch, including ignored failures, so the server records
                // progress one patch at a time, and a later exception leaves the earlier patches
                // recorded.
                helper.SetBuildPatch(item.BuildNo, item.BuildPatch);
            }
        }

        /// <summary>
        /// One UpdPatchMaster row; a null BeforeStatic means the file has no such column.
        /// </summary>
        public class WorkBookPatch
        {
            public int BuildNo { get; set; }
            public int UpdateNo { get; set; }
            public int BuildPatch { get; set; }
            public string SqlCode { get; set; }
            public string Comment { get; set; }
            public bool AllowError { get; set; }
            public DateTime CreateDate { get; set; }
            public string CreatedBy { get; set; }
            public bool MdeOnly { get; set; }
            public int PatchId { get; set; }
            public bool? BeforeStatic { get; set; }
        }

        /// <summary>
        /// Thrown by the URL constructor when the download returns false.
        /// </summary>
        public class PatchWrapperOpenException : Exception
        {
            public PatchWrapperOpenException()
            {
            }

            public PatchWrapperOpenException(string message)
                : base(message)
            {
            }

            public PatchWrapperOpenException(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            protected PatchWrapperOpenException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// Thrown by PatchDatabase, with the SQL exception as InnerException.
        /// </summary>
        public class PatchWrapperPatchFailedException : Exception
        {
            public PatchWrapperPatchFailedException()
            {
            }

            public PatchWrapperPatchFailedException(string message)
                : base(message)
            {
            }

            public PatchWrapperPatchFailedException(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            protected PatchWrapperPatchFailedException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Because of the Exists check, Dispose can be called again after the catch in
            // PathWrapperOpenPrivate, or when the folder was never made, since
            // Directory.Exists(null) is false.
            if (Directory.Exists(temporaryZipDirectory))
                Directory.Delete(temporaryZipDirectory, true);
        }

        #endregion
    }
}
