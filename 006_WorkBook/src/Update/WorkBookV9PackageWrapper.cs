/*
 * Fetches a versioned site package, unpacks it over a website folder, and cleans up afterward. The
 * constructor downloads the package to a temp file, and ExtractTo unzips it into a random scratch
 * folder, then copies that folder over the target. Dispose deletes the downloaded file, so it
 * belongs after the last ExtractTo.
 */
namespace WorkBook.Update
{
    using System;

    using System.IO;
    using Microsoft.Win32;
    using log4net;

    public class WorkBookV9PackageWrapper : IDisposable
    {
        private const string DefaultURL = "http://downloads.example/{0}{1:00}{2:000}/workbookv9_{3}.zip";
        private static ILog log = LogManager.GetLogger(typeof(WorkBookV9PackageWrapper));
        private string zipFileName = null;

        public WorkBookV9PackageWrapper(Version version)
        {
            string url = string.Format(DefaultURL, version.Major, version.Minor, version.Build, version.Revision);
            // GetTempFileName gives each instance its own file, so concurrent downloads do not
            // collide.
            string fileCache = Path.GetTempFileName();
            if (!Web.DownloadFile(url, fileCache))
                throw new Exception(string.Format("Could not download file from: {0}", url));

            this.zipFileName = fileCache;
        }

        public void ExtractTo(string websiteDirectory)
        {
            log.InfoFormat("Extrating website to: {0}", websiteDirectory);
            if (!Directory.Exists(websiteDirectory)) Directory.CreateDirectory(websiteDirectory);
            string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Zip.UnZip(this.zipFileName, temp);
                CopyFilesRecursively(new DirectoryInfo(temp), new DirectoryInfo(websiteDirectory));
            }
            finally
            {
                if (Directory.Exists(temp))
                {
                    // The scratch folder is removed even when unzipping or copying fails. An
                    // IOException during removal is only logged, so the extraction's own result is
                    // not hidden.
                    try
                    {
                        Directory.Delete(temp, true);
                    }
                    catch (IOException ex)
                    {
                        log.Warn("Unable to delete the temporary V9 directory due to magic gnomes, but we will just let it slide..... Gnomes are cool enough", ex);
                    }
                }
            }
        }

        /// <summary>
        /// This is a merge: source files overwrite target files of the same name, and target files
        /// missing from the source are left in place.
        /// </summary>
        public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
        }

        public void Dispose()
        {
            if (File.Exists(this.zipFileName)) File.Delete(this.zipFileName);
        }
    }
}
