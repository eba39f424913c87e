/*
 * Finds a web-access site folder and rewrites its database connection page. A site is obtained in
 * one of three ways: a zip is downloaded for a build number or URL, a local zip is extracted, or a
 * folder is taken as given. Every constructor ends in WebAccessWrapperPrivate, which sets
 * FolderName. SetConnectionString relies on FolderName holding a wbinet folder with cnstrNew.asp
 * in it. Downloads and extractions use fixed names under the temp path, so a later instance
 * overwrites what an earlier one left there.
 */
namespace WorkBook.Update
{
    using System;
    using System.Linq;
    using log4net;
    using System.IO;

    using System.Data.SqlClient;

    using ICSharpCode.SharpZipLib.Zip;

    public class WebAccessWrapper
    {
        public class WebAccessWrapperOpenExecption : Exception
        {
            public WebAccessWrapperOpenExecption()
            {
            }

            public WebAccessWrapperOpenExecption(string message) : base(message)
            {
            }

            public WebAccessWrapperOpenExecption(string message, Exception innerException) : base(message, innerException)
            {
            }

            protected WebAccessWrapperOpenExecption(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            }
        }

        private const string DefaultURL = "http://downloads.example/{0}/webaccess.zip";
        private const string DefaultZipName = "webaccess.zip";
        private static ILog log = LogManager.GetLogger(typeof(WebAccessWrapper));

        public string FolderName { get; set; }

        /// <summary>
        /// The build number fills the only placeholder in DefaultURL, so build 1234 gives a URL
        /// whose folder segment is 1234.
        /// </summary>
        public WebAccessWrapper(int BuildNo) : this(new Uri(string.Format(DefaultURL, BuildNo)))
        {
        }

        public WebAccessWrapper(Uri url)
        {
            log.DebugFormat("Downloading webaccess from: {0}", url);
            // The download target has a fixed name, so a previous download is overwritten.
            string zipFile = Path.Combine( Path.GetTempPath(), DefaultZipName);
            // A failed download is reported as false rather than thrown, so it is turned into the
            // wrapper's own exception here.
            if (!Web.DownloadFile(url.AbsoluteUri, zipFile))
            {
                throw new WebAccessWrapperOpenExecption(string.Format("Could not download file from: {0}", url.AbsoluteUri));
            }

            this.WebAccessWrapperPrivate(zipFile, true);
        }

        public WebAccessWrapper(string path, bool isZip=true)
        {
            log.DebugFormat("Getting web access from path: {0} IsZip: {1}", path, isZip);
            this.WebAccessWrapperPrivate(path, isZip);
        }

        private void WebAccessWrapperPrivate(string path, bool isZip)
        {
            if (isZip)
            {
                // The extraction folder is emptied first so files from an earlier extraction
                // cannot mix with this one.
                string temppath = Path.Combine(Path.GetTempPath(), "WebAccess");
                if (Directory.Exists(temppath))
                {
                    FileHandling.DeleteDirectoryWithContend(temppath);
                }

                Directory.CreateDirectory(temppath);
                FastZip zipper = new FastZip();
                zipper.ExtractZip(path, temppath, string.Empty);

                // Two layouts are accepted: wbinet directly in the extraction folder, or wbinet
                // inside the first subdirectory that GetDirectories returns, as when the zip wraps
                // everything in one top-level folder.
                if (Directory.Exists(Path.Combine(temppath, "wbinet")))
                {
                    this.FolderName = temppath;
                }
                else if (Directory.GetDirectories(temppath).Length > 0 && Directory.Exists(Path.Combine(Directory.GetDirectories(temppath)[0], "wbinet")))
                {
                    this.FolderName = Directory.GetDirectories(temppath)[0];
                }
                else
                {
                    throw new WebAccessWrapperOpenExecption("Not a valid Zip File");
                }
            }
            else
            {
                // A plain folder path is used as it is, without checking for wbinet.
                this.FolderName = path;
            }
        }

        public void SetConnectionString(string connectionString)
        {
            // The SQL client string is parsed only to pull out server, database and credentials,
            // which are then rebuilt as an OLE DB string for the SQLOLEDB provider.
            SqlConnectionStringBuilder scnb = new SqlConnectionStringBuilder(connectionString);

            string cnstringNew = string.Empty;
            if (!scnb.IntegratedSecurity)
            {
                cnstringNew = string.Format("Provider=SQLOLEDB.1;Persist Security Info=False;User ID={0};password={1};Initial Catalog={2};Data Source={3}", scnb.UserID, scnb.Password, scnb.InitialCatalog, scnb.DataSource);
            }
            else
            {
                cnstringNew = string.Format("Provider=SQLOLEDB.1;Persist Security Info=False;Trusted_Connection=True;Initial Catalog={0};Data Source={1}", scnb.InitialCatalog, scnb.DataSource);
            }

            // The template cnstrNew.asp is read and the result is written to cnstr.asp, so the
            // template keeps its placeholder and the method can be run again with another
            // connection string.
            string content = File.ReadAllText(Path.Combine(this.FolderName, @"wbinet\cnstrNew.asp"));
            content = content.Replace("cnStr = GConnString", string.Format("cnStr = \"{0}\"", cnstringNew));

            File.WriteAllText(Path.Combine(this.FolderName, @"wbinet\cnstr.asp"), content);
        }
    }
}
