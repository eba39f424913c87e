/*
 * Makes sure a drive letter points at the wanted network share. The current connections are listed
 * through the WMI class Win32_NetworkConnection, and mappings are removed or created by running
 * the Windows net use command. CheckIfCorrectDrive leaves a correct mapping alone, replaces one
 * that points elsewhere by calling DeleteDrive and then Mapdrive, and maps a missing one. Both
 * helpers block until net exits.
 */
using System;
using System.Management;
using System.Diagnostics;

namespace WorkBook
{
    public class Network
    {
        public static void CheckIfCorrectDrive(string localname, string remotePath)
        {
            using (ManagementClass networkDriveInformation = new ManagementClass("Win32_NetworkConnection"))
            {
                bool localNameExist = false;

                ManagementObjectCollection mdrives = networkDriveInformation.GetInstances();
                foreach (ManagementObject mdrive in mdrives)
                {
                    // A connection without a drive letter has no local name, which gives an empty string here.
                    if (Convert.ToString(mdrive["LocalName"]).ToLower() == localname.ToLower())
                    {
                        localNameExist = true;

                        // Both paths are compared lower-cased, so \\Srv\Share and \\srv\share
                        // count as equal. For example, Z: on \\srv\a when \\srv\b is wanted is
                        // removed and remapped.
                        if (remotePath.ToLower() != mdrive["RemotePath"].ToString().ToLower())
                        {
                            DeleteDrive(localname);
                            Mapdrive(localname, remotePath);
                            return;
                        }

                    }
                }
                if (!localNameExist)
                {
                    Mapdrive(localname, remotePath);
                }
            }
        }

        public static void Mapdrive(string localname, string remotePath)
        {
            using Process proc = new Process();
            proc.StartInfo.FileName = "net";
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            proc.StartInfo.Arguments = "use " + localname + " " + remotePath;
            proc.Start();
            // Waiting here means that in CheckIfCorrectDrive the delete has finished before the
            // following map starts.
            proc.WaitForExit();
        }

        public static void DeleteDrive(string localname)
        {
            using Process proc = new Process();
            proc.StartInfo.FileName = "net";
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            proc.StartInfo.Arguments = "use " + localname + " /delete";
            proc.Start();
            proc.WaitForExit();
        }
    }
}
