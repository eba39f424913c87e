/*
 * Loads static reference data from a zipped Access database into SQL Server. Opening works as in
 * the other wrappers: the archive is unzipped into a new GUID-named temp folder, which must hold
 * exactly one file, and the folder is removed again on failure. CopyStaticData copies every Access
 * table through AccessHelper and then runs a deploy step on the server. Dispose deletes the temp
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using WorkBook.Access;
using WorkBook.SQL;

namespace WorkBook.Update
{
    public class StaticDataWrapper : IDisposable
    {
        private static ILog log = LogManager.GetLogger(typeof(StaticDataWrapper));

        /// <summary>
        /// {0} is the build number and {1} the patch number.
        /// </summary>
        const string DefaultURL = "http://files.example/{0}/StaticData_{1}.c";
        string FileName;
        string temporaryDirectoryPath;

        public StaticDataWrapper(int BuildNo, int BuildPatch)
            : this(new Uri(String.Format(DefaultURL, BuildNo, BuildPatch)))
        { }

        public StaticDataWrapper(Uri url)
        {
            log.DebugFormat("Downloading static data from: {0}", url);
            string tempName = Path.GetTempFileName();
            // Unlike PatchWrapper, the download is inside the try, so the temp file is deleted
            // even when the download fails.
            try
            {
                if (!Web.DownloadFile(url.AbsoluteUri, tempName))
                    throw new StaticDataWrapperOpenExecption(String.Format("Could not download file from: {0}", url.AbsoluteUri));
                StaticDataWrapperPrivate(tempName);
            }
            finally
            {
                File.Delete(tempName);
            }
        }

        public StaticDataWrapper(string path)
        {
            log.DebugFormat("Opning static data from: {0} IsZip: true", path);
            StaticDataWrapperPrivate(path);
        }

        private void StaticDataWrapperPrivate(string path)
        {
            // A new GUID folder per instance keeps several wrappers from colliding.
            temporaryDirectoryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            try
            {
                Zip.UnZip(path, temporaryDirectoryPath);
                // Single throws unless exactly one file was extracted to the folder's top level;
                // the catch then deletes the folder and rethrows.
                FileName = Directory.GetFiles(temporaryDirectoryPath).Single();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void CopyStaticData(String sqlConnectionString)
        {
            using (DatabaseHelper sqlHelper = new DatabaseHelper(sqlConnectionString))
            {
                CopyStaticData(sqlHelper);
            }
        }

        public void CopyStaticData(DatabaseHelper dbHelper)
        {
            // The Access helper is disposed before the server-side deploy step runs.
            using (AccessHelper acc = GetAccessHelper())
            {
                acc.CopyAllTabelsToSQLServer(dbHelper, false);
            }
            // If an object named StaticDataDeploy of kind ObjectType.P exists, it is run through
            // ExecuteStoredProcedure; otherwise the fallback runs LanguageLayerLookupFill with
            // argument 0.
            if (dbHelper.SQLObjectExist("StaticDataDeploy", ObjectType.P))
            {
                dbHelper.ExecuteStoredProcedure("StaticDataDeploy");
            }
            else
            {
                dbHelper.RunSQLCode("exec LanguageLayerLookupFill 0");
            }
        }

        public AccessHelper GetAccessHelper()
        {
            // Each call returns a new helper, which the caller owns and must dispose; it must not
            // be used after Dispose has deleted the folder.
            return new AccessHelper(FileName);
        }


        #region IDisposable Members

        public void Dispose()
        {
            if (Directory.Exists(temporaryDirectoryPath))
                Directory.Delete(temporaryDirectoryPath, true);
        }

        #endregion

        public class StaticDataWrapperExecption : Exception
        {
            public StaticDataWrapperExecption()
            {
            }

            public StaticDataWrapperExecption(string message)
                : base(message)
            {
            }

            public StaticDataWrapperExecption(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            protected StaticDataWrapperExecption(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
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

    }
}
