/*
 * Tells whether a registry key exists, given a path that starts with a hive name such as
 * HKEY_LOCAL_MACHINE\Software. The hive part picks CurrentUser, LocalMachine or ClassesRoot,
 * ignoring case, and the rest of the path is opened under that hive.
 */
using System;
using Microsoft.Win32;

namespace WorkBook
{
    public static class Reg
    {
        public static bool RegExist(String key)
        {
            //Split the RegistryInput String
            string hiveKey = null;
            try
            {
                // Only a null key throws here, giving false. A hive name other than the three
                // below leaves subKey null.
                hiveKey = key.Split('\\')[0];
            }
            catch
            {
                return false;
            }
            //HKEY_CURRENT_USER
            RegistryKey subKey = null;

            if (hiveKey.ToLower() == "HKEY_CURRENT_USER".ToLower())
            {
                subKey = Registry.CurrentUser.OpenSubKey(key.Replace(hiveKey + "\\", String.Empty));
            }
            //HKEY_LOCAL_MACHINE
            if (hiveKey.ToLower() == "HKEY_LOCAL_MACHINE".ToLower())
            {
                subKey = Registry.LocalMachine.OpenSubKey(key.Replace(hiveKey + "\\", String.Empty));
            }
            //Registry.ClassesRoot
            if (hiveKey.ToLower() == "HKEY_CLASSES_ROOT".ToLower())
            {
                subKey = Registry.ClassesRoot.OpenSubKey(key.Replace(hiveKey + "\\", String.Empty));
            }
            if (subKey == null)
            {
                return false;
            }else
            {
                // The opened key is closed at once, because only its existence matters.
                subKey.Close();
                return true;
            }

        }
    }
}
