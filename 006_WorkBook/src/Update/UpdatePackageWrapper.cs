/*
 * Wraps a zipped Access update package so that SQL code can be looked up by object name. Opening
 * follows the same pattern as the other wrappers: download to a temp file or use a local path,
 * unzip into a new GUID-named folder, require exactly one file, and delete the folder on failure.
 * GetSQLCodeFromObjName opens a new AccessHelper for each lookup and reads from tmpReleasePackage.
 * Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using WorkBook.Access;
using log4net;

namespace WorkBook.Update
{
    public class UpdatePackageWrapper
    : IDisposable
    {
        private static ILog log = LogManager.GetLogger(typeof(UpdatePackageWrapper));

        /// <summary>
        /// {0} is the build number and {1} the patch number.
        /// </summary>
        const string DefaultURL = "http://files.example/{0}/UpdatePackage_{1}.c";
        string FileName { get; set; }
        string temporaryDirectoryPath;

        public UpdatePackageWrapper(int BuildNo, int PatchNo)
            : this(new Uri(String.Format(DefaultURL, BuildNo, PatchNo)))
        { }

        public UpdatePackageWrapper(Uri url)
        {
            log.DebugFormat("Downloading update package from: {0}", url);
            string tempName = Path.GetTempFileName();
            try
            {
                if (!Web.DownloadFile(url.AbsoluteUri, tempName))
                    throw new StaticDataWrapperOpenExecption(String.Format("Could not download file from: {0}", url.AbsoluteUri));
                UpdatePackageWrapperPrivate(tempName);
            }
            finally
            {
                File.Delete(tempName);
            }
        }

        public UpdatePackageWrapper(string path)
        {
            log.DebugFormat("Getting update package from: {0} IsZip: true", path);
            UpdatePackageWrapperPrivate(path);
        }

        private void UpdatePackageWrapperPrivate(string path)
        {
            temporaryDirectoryPath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
            try
            {
                Zip.UnZip(path, temporaryDirectoryPath);
                // Single throws unless exactly one file was extracted; the catch then removes the
                // folder and rethrows.
                FileName = Directory.GetFiles(temporaryDirectoryPath).Single();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public AccessHelper GetAccessHelper()
        {
            // Each call returns a new helper that the caller must dispose.
            return new AccessHelper(FileName);
        }

        public string GetSQLCodeFromObjName(String ObjName)
        {
            // The helper, connection and command are all disposed after the value has been read.
            using (var ahelper = GetAccessHelper())
            using (var conn = ahelper.CreateConnection())
            using (var comm = conn.CreateCommand())
            {
                // LIKE lets wildcard characters in ObjName match several rows; ExecuteScalar then
                // returns the value from the first one.
                comm.CommandText = "SELECT [SqlCODE] FROM [tmpReleasePackage] WHERE [ObjName] LIKE ?";
                comm.Parameters.AddWithValue("@ObjName", ObjName ?? string.Empty);
                // Returns null when no row matches; a matching row with a NULL SqlCODE makes the
                // string cast throw.
                return (string)comm.ExecuteScalar();
            }
        }

        /// <summary>
        /// Thrown by the URL constructor when the download returns false.
        /// </summary>
        public class StaticDataWrapperOpenExecption : Exception
        {
            public StaticDataWrapperOpenExecption()
            {
            }

            public StaticDataWrapperOpenExecption(string message)
                : base(message)
            {
            }

            public StaticDataWrapperOpenExecption(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            protected StaticDataWrapperOpenExecption(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (Directory.Exists(temporaryDirectoryPath))
                Directory.Delete(temporaryDirectoryPath, true);
        }

        #endregion
    }
}
