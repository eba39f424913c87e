using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using log4net;

namespace WorkBook
{
    public class Zip
    {
        private static ILog log = LogManager.GetLogger(typeof(Zip));
        /// <summary>
        /// The path where the unzipped version of the file will be placed in. This method will also handle the directory structure of file extraction.
        /// </summary>
        /// <param name="fileName">Path to zip-File</param>
        /// <param name="OutputDirectory">Wished outputpath</param>
        public static void UnZip(string fileName, string OutputDirectory)
        {
            try
            {
                FastZip z = new FastZip();
                z.ExtractZip(fileName, OutputDirectory, string.Empty); //Extract the file into the base output path and replace existing files
            }
            catch (Exception ex)
            {
                log.Fatal("Unzip failed", ex);
                // The error is logged and then rethrown, so callers still see the failure.
                throw ex;
            }
        }

        /// <summary>
        /// The path where the unzipped version of the file will be placed in. This method will also handle the directory structure of file extraction.
        /// </summary>
        /// <param name="fileName">Path to zip-File</param>
        /// <param name="outputDirectory">Wished outputpath</param>
        /// <param name="directoryFilter">Directoryfilter</param>
        public static void UnZip(string fileName, string outputDirectory, string directoryFilter)
        {
            try
            {
                FastZip z = new FastZip();
                // The null confirm delegate is unused with Overwrite.Always. A null file filter
                // takes every file, and only directories that pass directoryFilter are extracted.
                // false gives extracted files the current time instead of the archive time.
                z.ExtractZip(fileName, outputDirectory, FastZip.Overwrite.Always, null, null, directoryFilter, false); //Extract the file into the base output path and replace existing files
            }
            catch (Exception ex)
            {
                log.Fatal("Unzip failed", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Opens an existing archive or creates a new one. The entry is stored under the bare file
        /// name with no folder part.
        /// </summary>
        public static void AddFileToZip(string fileName, string zipName)
        {
            ZipFile zipfile;
            if (File.Exists(zipName))
            {
                zipfile = new ZipFile(zipName);
            }
            else
            {
                zipfile = ZipFile.Create(zipName);
            }

            using (zipfile)
            {
                zipfile.BeginUpdate();
                zipfile.Add(fileName, Path.GetFileName(fileName));
                // Nothing reaches the archive on disk until CommitUpdate.
                zipfile.CommitUpdate();
                zipfile.Close();
            }
        }
    }
}
