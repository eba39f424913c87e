using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.ComponentModel;
using System.IO;

namespace WorkBook
{
    /// <summary>
    /// Methods which support handling ofUser Access Control rights
    /// </summary>
    public static class UAC
    {
        /// <summary>
        /// Determines if the calling assembly is running as elevated User.
        /// </summary>
        /// <remarks>
        /// UAC = User Access Control,
        /// An elevated user is a user with the right to Run as administrator
        /// </remarks>
        public static bool IsRunningAsAdministrator()
        {
            // Under UAC, a filtered administrator token reports false here, so this is true only
            // for an elevated process.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Relaunches the calling assembly as elevated user
        /// </summary>
        /// <remarks>
        /// UAC = User Access Control,
        /// An elevated user is a user with the right to Run as administrator
        /// </remarks>
        /// <returns>True when process with elevated rights started</returns>
        public static bool RelaunchApplicationElevated(string extraparamters=null)
        {
            string filePath = Path.Combine(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase, System.AppDomain.CurrentDomain.SetupInformation.ApplicationName ?? Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location));
            string arguments = string.Empty;
            if (Environment.GetCommandLineArgs().Length > 1)
            {
                foreach (string arg in Environment.GetCommandLineArgs().Skip(1))
                {
                    // Each original argument is re-quoted so that spaces survive the relaunch, with
                    // trailing backslashes doubled so that they do not escape the closing quote.
                    // extraparamters is appended raw, so the caller handles its quoting.
                    arguments += "\"" + arg + new string('\\', arg.Length - arg.TrimEnd('\\').Length) + "\" ";
                }
            }
            if (!string.IsNullOrEmpty(extraparamters))
            {
                arguments +=extraparamters;
            }
            // Returns true once the new process starts. This process keeps running, so the caller
            // must exit it.
            using (Process process = StartProcessElevated(filePath, arguments))
                return process != null;
        }

        /// <summary>
        /// Starts a process with elevated User acces control rights
        /// </summary>
        /// <remarks>
        /// UAC = User Access Control,
        /// An elevated user is a user with the right to Run as administrator
        /// </remarks>
        /// <param name="fileName">Filename of process</param>
        /// <param name="arguments">Arguments on command line</param>
        /// <returns>Process or null when process could not be started</returns>
        public static Process StartProcessElevated(string fileName, string arguments)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo();
            // The runas verb raises the UAC prompt. It needs UseShellExecute, which defaults to
            // true on .NET Framework.
            processInfo.Verb = "runas";
            processInfo.FileName = fileName;
            processInfo.Arguments = arguments;
            try
            {
                // If Process.Start returns null, the relaunch also reports false.
                return Process.Start(processInfo);
            }
            catch (Win32Exception)
            {
                //Do nothing; the user declined the UAC prompt.
                return null;
            }
        }
    }
}
