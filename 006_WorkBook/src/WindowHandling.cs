/*
 * Hides or shows a top-level window, found by its exact title through User32 FindWindow. The class
 * name passed is null, so any window class matches.
 */
using System;
using System.Runtime.InteropServices;

namespace WorkBook
{
    /// <summary>
    /// This class handles everything you need to show and hide an application
    /// </summary>
    public class WindowHandling
    {
        [DllImport("User32.dll")]
        private static extern IntPtr FindWindow(String className, String windowName);
        [DllImport("User32.dll")]
        private static extern Boolean ShowWindow(IntPtr windowhandle, Int32 showornot);

        public static void SetWindowVisibility(bool visible, string title)
        {
            // Nothing happens when no window has this title. ShowWindow gets 0 to hide the window
            // and 1 to show it normally.
            if (FindWindow(null, title) != IntPtr.Zero)
            {
                if (!visible)
                {
                    ShowWindow(FindWindow(null, title), 0);
                }
                else
                {
                    ShowWindow(FindWindow(null, title), 1);
                }
            }
        }
    }
}
