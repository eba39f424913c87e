using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;

namespace WorkBook
{
    /// <summary>
    /// Contains methods for dealing with files and directories
    /// </summary>
    public static class FileHandling
    {
        /// <summary>
        /// Filters the filename from a fullfilepath
        /// </summary>
        /// <param name="path">Path to the file</param>
        /// <returns>The filename without the path</returns>
        public static string Getfilename(string path)
        {


            // Takes the part after the last backslash. If that part still holds a '/', the whole
            // path is split again on '/'. For example, C:\a\b/c.txt gives c.txt.
            string x = path.Split(new char[] { '\\' })[path.Split(new char[] { '\\' }).Length - 1];
            if (x.Contains("/"))
            {
                x = path.Split(new char[] { '/' })[path.Split(new char[] { '/' }).Length - 1];
            }
            return x;
        }

        /// <summary>
        /// Replaces cmd-like variables with their value
        /// For example %computername% gets replaced with the name of the computer
        /// </summary>
        /// <param name="item">A string which might contain cmd like variables that need to be replaces</param>
        /// <returns></returns>
        public static string ReplaceCmdLikeVars(string item)
        {
            IDictionary environmentVariables = Environment.GetEnvironmentVariables();
            foreach (DictionaryEntry de in environmentVariables)
            {
                // Keys are lowercased and Regex.Replace is case-sensitive, so only lowercase
                // tokens such as %computername% are replaced.
                item = Regex.Replace(item, "%" + Regex.Escape(de.Key.ToString().ToLower()) + "%", de.Value.ToString().Replace("$", "$$"));
            }
            return item;
        }

        public static string FindLineInText(string lineStartWith, string[] text)
        {
            foreach (string s in text)
            {
                // StartsWith uses culture-sensitive comparison. The first match wins, and an empty
                // string means no line matched.
                if (s.StartsWith(lineStartWith))
                {
                    return s;
                }
            }

            return string.Empty;
        }

        public static string ApplicationFolder()
        {
            return System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        }

        /// <summary>
        /// Deletes a directory named path and every file and folder in this directory
        /// </summary>
        public static void DeleteDirectoryWithContend(string path)
        {
            // Works depth-first: subfolders and files are removed first because Directory.Delete
            // without recursion needs an empty folder. A missing path is ignored. A read-only file
            // makes File.Delete throw.
            if (Directory.Exists(path))
            {
                //delete all folders
                foreach (string d in Directory.GetDirectories(path))
                {
                    DeleteDirectoryWithContend(d);
                }

                //delete all files in this directory
                foreach (string d in Directory.GetFiles(path))
                {
                    File.Delete(d);
                }

                Directory.Delete(path);
            }
        }

        /// <summary>
        /// Copys all files and folders from one directory to another. Adds the new contents if some directorys or files already exists.
        /// </summary>
        public static void CopyFilesAndDirectorysInDirectory(string fromPath, string toPath)
        {
            //copy all files
            foreach (string d in Directory.GetFiles(fromPath))
            {
                // Existing files in the target are overwritten. toPath itself must already exist,
                // because only subfolders are created here.
                File.Copy(d, Path.Combine(toPath, Path.GetFileName(d)), true);
            }

            //copy all folders
            foreach (string d in Directory.GetDirectories(fromPath))
            {
                if (!Directory.Exists(Path.Combine(toPath, Path.GetFileName(d))))
                {
                    Directory.CreateDirectory(Path.Combine(toPath, Path.GetFileName(d)));
                }

                CopyFilesAndDirectorysInDirectory(d, Path.Combine(toPath, Path.GetFileName(d)));
            }
        }

        public static IEnumerable<string> GetFilesRecursive(string path)
        {
            List<string> fileList = new List<string>();

            // Files of this folder come first, then each subfolder depth-first. The whole list is
            // built in memory before it is returned.
            fileList.AddRange(Directory.GetFiles(path));

            foreach (string dir in Directory.GetDirectories(path))
            {
                fileList.AddRange(GetFilesRecursive(dir));
            }
            return fileList;
        }

        public static void Write(this Stream stream, string str)
        {
            // Encoding.Default is the system ANSI code page, so characters outside it cannot be
            // kept. No length prefix or terminator is written.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static void SetAppOnline(bool online, string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            string fileOffline = "app_offline.htm";
            string fileOnline = "app_online.htm";

            // online=true turns app_offline.htm into app_online.htm, and false does the reverse.
            // Nothing happens when the source file is missing.
            var offlinePath = Path.Combine(path, online ? fileOffline : fileOnline);
            var onlinePath = Path.Combine(path, online ? fileOnline : fileOffline);

            if (File.Exists(offlinePath))
            {
                if (!File.Exists(onlinePath))
                {
                    // If the target already exists, the source is only deleted and the target is
                    // left as it was.
                    File.Copy(offlinePath, onlinePath, true);
                }

                File.Delete(offlinePath);
            }
        }

        public static bool AnyFilesLocked(string directory, out string filePath)
        {
            foreach (var file in System.IO.Directory.EnumerateFiles(directory, "*", System.IO.SearchOption.AllDirectories))
            {
                filePath = file;
                try
                {
                    // Opening with FileShare.None fails with IOException while another process
                    // holds the file. The search stops at the first such file and reports its
                    // path. Other exceptions propagate to the caller.
                    using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
                    {

                    }
                }
                catch (IOException)
                {
                    return true;
                }
            }

            filePath = null;
            return false;
        }
    }
}
