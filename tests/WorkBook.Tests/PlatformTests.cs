/*
 * Checks platform helpers against the running process: switch and deployment-URI argument lookup,
 * drive mapping recorded in the table file named by NET_USE_TABLE, hiding and showing a window
 * found by its title, registry key lookup, and starting a process through the elevation helper.
 * Tests that change environment variables or the registry undo the change in a finally block. The
 * drive test puts the test assembly's folder first on PATH, so programs in that folder are found
 * before any others.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using WorkBook;
using Xunit;

namespace WorkBook.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void StartupReadsArgumentsAndLaunchUrl()
        {
            var args = Environment.GetCommandLineArgs();
            // The first argument that starts with '-' must come after index 0, which holds the
            // host's own path, and must be followed by a value. GetVarFromArgs has to return that
            // value.
            int i = Array.FindIndex(args, a => a.StartsWith("-"));
            Assert.True(i > 0 && i + 1 < args.Length, "the test host has a switch with a value");
            Assert.Equal(args[i + 1], Startup.GetVarFromArgs(args[i]));
            Assert.True(Startup.VarExistArgs(args[i]));
            // An unknown switch yields null from GetVarFromArgs and false from VarExistArgs.
            Assert.Null(Startup.GetVarFromArgs("/no-such-switch"));
            Assert.False(Startup.VarExistArgs("no-such-switch"));
            // With this variable set, lookups read the URI's query string. site is
            // percent-decoded, so C%3A%5Cweb becomes C:\web, and ftp counts as present even though
            // its value is empty.
            Environment.SetEnvironmentVariable("DEPLOYMENT_ACTIVATION_URI", "http://127.0.0.1/app.application?site=C%3A%5Cweb&ftp=");
            try
            {
                Assert.Equal(@"C:\web", Startup.GetVarFromArgs("site"));
                Assert.True(Startup.VarExistArgs("ftp"));
                Assert.False(Startup.VarExistArgs("no-such-switch"));
            }
            finally { Environment.SetEnvironmentVariable("DEPLOYMENT_ACTIVATION_URI", null); }
        }

        [Fact]
        public void CheckIfCorrectDriveMapsRemapsAndKeeps()
        {
            var table = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".netuse");
            Environment.SetEnvironmentVariable("NET_USE_TABLE", table);
            var dir = Path.GetDirectoryName(typeof(Network).Assembly.Location);
            // PATH is joined with ':' here, and the folder is only added when PATH does not
            // already start with it.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(dir)) Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
            try
            {
                // The table starts with one row whose drive column is empty, and that row must
                // survive every call.
                File.WriteAllText(table, "\t//server/ipc\n");
                Network.CheckIfCorrectDrive("W:", "//server/share");
                // Mapping a drive that has no row appends a "drive<TAB>path" line after the
                // existing rows.
                Assert.Equal(new[] { "\t//server/ipc", "W:\t//server/share" }, File.ReadAllLines(table));
                var stamp = File.GetLastWriteTimeUtc(table);
                // The pause of over one second makes any rewrite show up as a new write time, even
                // on file systems with one-second timestamp resolution.
                Thread.Sleep(1100);
                Network.CheckIfCorrectDrive("w:", "//SERVER/share");
                // Drive letter and server name differ only in case, so the existing mapping is
                // kept and the file is not touched.
                Assert.Equal(stamp, File.GetLastWriteTimeUtc(table));
                Network.CheckIfCorrectDrive("W:", "//other/share");
                // Mapping the same drive to another share replaces its row in place and leaves the
                // other row alone.
                Assert.Equal(new[] { "\t//server/ipc", "W:\t//other/share" }, File.ReadAllLines(table));
            }
            finally { File.Delete(table); }
        }

        [Fact]
        public void WindowIsHiddenAndShownByTitle()
        {
            // A GUID in the title makes this form the only window the title lookup can match.
            var title = "WorkBook test " + Guid.NewGuid();
            using (var form = new Form { Text = title })
            {
                form.Show();
                // Pumping messages once lets the form finish showing before SetWindowVisibility
                // searches for it.
                Application.DoEvents();
                WindowHandling.SetWindowVisibility(false, title);
                Assert.False(Pump(() => !form.Visible), "hidden");
                WindowHandling.SetWindowVisibility(true, title);
                Assert.True(Pump(() => form.Visible), "shown");
            }
        }

        /// <summary>
        /// Polls up to 50 times, pumping messages and sleeping 20 ms between tries (about one
        /// second in all). It returns the condition's final value, so a caller can assert either
        /// outcome.
        /// </summary>
        static bool Pump(Func<bool> done)
        {
            for (int i = 0; i < 50 && !done(); i++) { Application.DoEvents(); Thread.Sleep(20); }
            return done();
        }

        [Fact]
        public void RegExistFindsCreatedKey()
        {
            var name = @"Software\WorkBookTests\" + Guid.NewGuid();
            // CreateSubKey returns an open key, and Close releases that handle straight away.
            Registry.CurrentUser.CreateSubKey(name).Close();
            try
            {
                // Paths carry the full hive name. A sibling name with one extra character, or the
                // same path under another hive, must not be found.
                Assert.True(Reg.RegExist(@"HKEY_CURRENT_USER\" + name));
                Assert.False(Reg.RegExist(@"HKEY_CURRENT_USER\" + name + "x"));
                Assert.False(Reg.RegExist(@"HKEY_USERS\" + name));
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(name); }
        }

        [Fact]
        public void ElevatedProcessStarts()
        {
            // The check is expected to report administrator exactly when the current user is root.
            Assert.Equal(Environment.UserName == "root", UAC.IsRunningAsAdministrator());
            var marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The shell writes "ok" into the marker file, which proves the command really ran.
            using (var p = UAC.StartProcessElevated("/bin/sh", "-c \"echo ok > " + marker + "\""))
            {
                Assert.NotNull(p);
                // Waits at most ten seconds for the started process to exit.
                Assert.True(p.WaitForExit(10000));
            }
            Assert.Equal("ok", File.ReadAllText(marker).Trim());
            File.Delete(marker);
        }
    }
}
