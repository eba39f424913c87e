/*
 * Finds newer installer executables for a piece of software, either in a local folder or in an
 * HTTP directory listing, and runs the newest one. CheckForUpdate reads version numbers from the
 * setup file names, compares the newest with the installed SoftwareVersion, and fills UpdatePath
 * and UpdateVersion on the source. PerformUpdate then reads UpdatePath: a local installer is
 * started at once, and a remote one is first downloaded into DownloadPath. After the installer
 * process has started, ApplicationCanBeShutDown is raised so that the host application can exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace FenriLin
{
    public class SoftwareUpdateSource
    {
        public string SoftwareName;
        public string SoftwareVersion;
        /// <summary>
        /// Folder searched recursively for *.exe setups; when the folder exists it takes precedence
        /// over RemotePath.
        /// </summary>
        public string LocalPath;
        /// <summary>
        /// URL of an HTML listing; hrefs are appended to this string as is, so it needs a trailing
        /// slash when the hrefs are relative names.
        /// </summary>
        public string RemotePath;
        /// <summary>
        /// Folder that receives downloaded installers and is purged by CleanupDownloadFolder.
        /// </summary>
        public string DownloadPath;

        public bool IsRemoteUpdatePermitted =>
            RemotePath != null;

        /// <summary>
        /// Set only by CheckForUpdate, and only when a strictly newer version was found.
        /// </summary>
        public string UpdatePath { get; internal set; }
        public string UpdateVersion { get; internal set; }

        public bool IsUpdateAvailable => UpdatePath != null && UpdateVersion != null;
    }

    public static class Updater
    {
        /// <summary>
        /// Raised with a null sender right after an installer process is started, from either the
        /// local path or the download-completed callback.
        /// </summary>
        public static event EventHandler ApplicationCanBeShutDown;

        private static void OnApplicationCanBeShutDown() =>
            ApplicationCanBeShutDown?.Invoke(null, EventArgs.Empty);

        public static void CheckForUpdate(List<SoftwareUpdateSource> sources)
        {
            foreach (var source in sources) CheckForUpdate(source);
        }

        public static void CheckForUpdate(SoftwareUpdateSource source)
        {
            // A null result means no source could be reached, which is different from an empty
            // list of files.
            var setupFiles = GetSetupFiles(source); // no cancel token routine. Remote check takes 10 seconds timeout

            if (setupFiles == null) // no update available
                return;

            var versions = GetVersionPathDictionary(setupFiles, source.SoftwareName);
            // Max over an empty key set yields null for Version, so a source with no parsable file
            // names stops here.
            var newestVersion = GetNewestVersion(versions);

            if (newestVersion == null)
                return;

            // Example: installed "1.2" against 1.10.0 compares component by component, 1.2 < 1.10,
            // so the update is kept.
            if (new Version(source.SoftwareVersion) >= newestVersion)
                return;

            source.UpdatePath = GetNewestPath(versions).ToString();
            source.UpdateVersion = newestVersion.ToString();
        }

        /// <summary>
        /// Requires a prior successful CheckForUpdate; a null UpdatePath makes the Uri constructor
        /// throw.
        /// </summary>
        public static void PerformUpdate(
            SoftwareUpdateSource source,
            DownloadProgressChangedEventHandler downloadProgressChangedHandler,
            bool createDownloadFolderAutomatically = true)
        {
            var updateSourceUri = new Uri(source.UpdatePath);

            if (IsRemoteUri(updateSourceUri))
            {
                if (IsDownloadFolderAvailable(source, createDownloadFolderAutomatically))
                {
                    // The downloaded copy keeps the remote file name, so CleanupDownloadFolder can
                    // later match it by SoftwareName.
                    var localInstallerPath = new Uri(Path.Combine(source.DownloadPath, Path.GetFileName(source.UpdatePath)));
                    PerformRemoteUpdate(updateSourceUri, localInstallerPath, downloadProgressChangedHandler);
                }
                else
                    throw new IOException(string.Format("Download folder \"{0}\" not available", source.DownloadPath));
            }
            else
                PerfromLocalUpdate(updateSourceUri);
        }

        private static void PerfromLocalUpdate(Uri localUri)
        {
            var process = new Process();
            var startInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = localUri.LocalPath,
                Arguments = "/DIR=" + AppDomain.CurrentDomain.BaseDirectory
            };
            process.StartInfo = startInfo;
            process.Start();
            OnApplicationCanBeShutDown();
        }

        private static void PerformRemoteUpdate(
            Uri remoteInstallerPath,
            Uri downloadInstallerPath,
            DownloadProgressChangedEventHandler webClientOnDownloadProgressChanged)
        {
            using (var webClient = new WebClient())
            {
                webClient.DownloadProgressChanged += webClientOnDownloadProgressChanged;
                // The installer runs only once the asynchronous download reports completion.
                webClient.DownloadFileCompleted += (sender, e) => PerfromLocalUpdate(downloadInstallerPath);
                webClient.DownloadFileAsync(remoteInstallerPath, downloadInstallerPath.LocalPath);
            }
        }

        private static List<string> GetSetupFiles(SoftwareUpdateSource source)
        {
            // Local is tried first; the remote HEAD check, which can block up to 10 seconds, runs
            // only when the local folder does not exist.
            if (IsLocalUpdateAvailable(source))
                return GetLocalSetupFiles(new Uri(source.LocalPath));
            if (IsRemoteUpdateAvailable(source))
                return GetListOfRemoteSetupFiles(new Uri(source.RemotePath));

            return null;
        }

        private static List<string> GetLocalSetupFiles(Uri path)
        {
            return Directory.GetFiles(path.LocalPath, "*.exe", SearchOption.AllDirectories).ToList();
        }

        private static List<string> GetListOfRemoteSetupFiles(Uri path)
        {
            var result = new List<string>();

            using (var response = (HttpWebResponse) WebRequest.Create(path).GetResponse())
            using (var responseStream =
                response.GetResponseStream() ?? throw new InvalidOperationException())
            using (var reader = new StreamReader(responseStream))
            {
                var html = reader.ReadToEnd();
                // Scrapes every anchor whose href ends in .exe from the listing HTML; no HTML
                // parser is used.
                var regex = new Regex("<a href=\"(?<file>[^\"]*[.]exe)");
                var matches = regex.Matches(html);

                result.AddRange(matches.Cast<Match>().Select(x => path.OriginalString + x.Groups["file"]));
            }

            return result;
        }

        private static bool IsLocalUpdateAvailable(SoftwareUpdateSource source)
        {
            return source != null && Directory.Exists(source.LocalPath);
        }

        private static bool IsRemoteUpdateAvailable(SoftwareUpdateSource source)
        {
            // No RemotePath means no network request is made at all.
            if (!source.IsRemoteUpdatePermitted)
                return false;

            //creating the HttpWebRequest  
            var request = (HttpWebRequest) WebRequest.Create(new Uri(source.RemotePath));
            request.Timeout = 10000;
            // HEAD checks that the listing is reachable without downloading its body; any status
            // other than 200 counts as unavailable.
            request.Method = "HEAD";

            try
            {
                using (var response = (HttpWebResponse) request.GetResponse())
                    return response.StatusCode == HttpStatusCode.OK;
            }
            catch (WebException)
            {
                // Timeouts and error statuses surface as WebException and are treated as
                // unavailable rather than thrown.
                return false;
            }
        }

        private static bool IsDownloadFolderAvailable(SoftwareUpdateSource source, bool createAutomatically = true)
        {
            if (Directory.Exists(source.DownloadPath))
                return true;
            // Passing false turns this into a pure existence check, as CleanupDownloadFolder does.
            if (!createAutomatically)
                return false;

            try
            {
                Directory.CreateDirectory(source.DownloadPath);
                return true;
            }
            catch (Exception)
            {
                // Any failure to create the folder is reported as unavailable; PerformUpdate turns
                // that into an IOException.
                return false;
            }
        }

        public static void CleanupDownloadFolder(List<SoftwareUpdateSource> sources)
        {
            foreach (var source in sources) CleanupDownloadFolder(source);
        }

        public static void CleanupDownloadFolder(SoftwareUpdateSource source)
        {
            // Never creates the folder just to clean it.
            if (!IsDownloadFolderAvailable(source, false))
                return;

            foreach (var file in Directory.GetFiles(source.DownloadPath, $"{source.SoftwareName}*.exe")) File.Delete(file);
        }

        private static bool IsRemoteUri(Uri uri)
        {
            // File paths parse with the file scheme, so they take the local branch in
            // PerformUpdate.
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        public static Dictionary<Version, Uri> GetVersionPathDictionary(
            List<string> setupFiles, string softwareName)
        {
            var result = new Dictionary<Version, Uri>();

            foreach (var file in setupFiles)
                if (TryExtractVersion(file, softwareName, out var version))
                    result.Add(version, new Uri(file));

            return result;
        }

        /// <summary>
        /// Example: "C:\Setups\App_1_2_3.exe" with softwareName "App" captures "1_2_3", which
        /// becomes "1.2.3" and parses as Version 1.2.3; a name that does not match the pattern
        /// fails to parse and returns false.
        /// </summary>
        public static bool TryExtractVersion(string fileName, string softwareName, out Version version)
        {
            version = null;
            var regex = new Regex($".*{softwareName}_(?<name>.*).exe");
            return Version.TryParse(regex.Match(fileName).Groups["name"].Value.Replace("_", "."), out version);
        }

        public static Version GetNewestVersion(List<Version> versionStrings)
        {
            return versionStrings.Max();
        }

        public static Version GetNewestVersion(Dictionary<Version, Uri> versions)
        {
            return GetNewestVersion(versions.Keys.ToList());
        }

        public static Uri GetNewestPath(Dictionary<Version, Uri> versions)
        {
            // Throws on an empty dictionary because the null key lookup fails; CheckForUpdate
            // calls it only after confirming a newest version exists.
            return versions[GetNewestVersion(versions.Keys.ToList())];
        }
    }
}
