/*
 * Fetches a zipped Silverlight web application and extracts it into a new GUID-named temp folder,
 * exposed as FolderName. EnableCDN and CreateMobileLocation then change files in that folder.
 * Dispose deletes the folder, so callers must finish using FolderName first.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.AccessControl;
using System.Xml;
using log4net;
using WorkBook.SQL;

namespace WorkBook.Update
{
    public class SilverlightWrapper : IDisposable
    {
        private static ILog log = LogManager.GetLogger(typeof(SilverlightWrapper));

        const string DefaultURL = "http://files.example/{0}/silverlight.zip";
        const string DefaultURLWithPatch = "http://files.example/{0}{1:00}{2:000}/silverlight_{3}.zip";

        public string FolderName { get; set; }

        public SilverlightWrapper(int BuildNo)
            : this(new Uri(String.Format(DefaultURL, BuildNo)))
        { }

        public SilverlightWrapper(Version version)
            : this(new Uri(String.Format(DefaultURLWithPatch, version.Major, version.Minor, version.Build, version.Revision)), String.Format("silverlight_{0}.zip", version.Revision))
        { }

        public SilverlightWrapper(Uri url, string silverlightZipName = null)
        {
            log.DebugFormat("Downloading silverlight from: {0}", url);
            string tempName = Path.GetTempFileName();
            // A failed download throws a plain Exception; nothing has been extracted at that
            // point.
            if (!Web.DownloadFile(url.AbsoluteUri, tempName))
                throw new Exception(String.Format("Could not download file from: {0}", url.AbsoluteUri));
            try
            {
                SilverlightWrapperPrivate(tempName);
            }
            finally
            {
                // The downloaded archive is removed once its contents are in FolderName.
                File.Delete(tempName);
            }
        }

        public SilverlightWrapper(string path)
        {
            log.DebugFormat("Opening silverlight from: {0} IsZip: true", path);
            SilverlightWrapperPrivate(path);
        }

        public void EnableCDN()
        {
            // Works on the web.config at the root of the extracted folder; if it is missing, the
            // else branch throws.
            string webconfigPath = Path.Combine(FolderName, "web.config");
            if (File.Exists(webconfigPath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(webconfigPath);
                // Expects configuration/appSettings to exist; if more than one entry has the key
                // SilverlightCDN, SingleOrDefault throws.
                var element = doc["configuration"]["appSettings"].ChildNodes.OfType<XmlElement>().SingleOrDefault(x => x.GetAttribute("key") == "SilverlightCDN");
                if (element != null)
                {
                    // Expects the matched entry to have a value attribute; only that value is
                    // changed.
                    element.Attributes["value"].Value = "true";
                }
                // The document is saved even when no SilverlightCDN entry was found, which
                // rewrites the file without changes.
                doc.Save(webconfigPath);
            }
            else { throw new Exception("Could not find web.config."); }
        }

        public void CreateMobileLocation(DatabaseHelper dbHelper)
        {
            if (dbHelper == null) throw new ArgumentNullException("dbHelper");
            // Reads the system variable "911" from the database.
            var mobileLocation = dbHelper.GetSysVariable("911");
            Uri locationUri;
            // Only an absolute URI is written; any other value, or null, leaves no file behind.
            if (Uri.TryCreate(mobileLocation, UriKind.Absolute, out locationUri))
            {
                File.WriteAllText(Path.Combine(FolderName, "MobileLocationHtml.txt"), locationUri.AbsoluteUri);
            }
        }

        private void SilverlightWrapperPrivate(string path)
        {
            // Each call makes a new folder, so the later edits never touch files left by another
            // instance.
            FolderName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Zip.UnZip(path, FolderName);
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (Directory.Exists(FolderName))
                Directory.Delete(FolderName, true);
        }

        #endregion
    }
}
