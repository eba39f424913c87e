/*
 * Fills an update source from the arguments and asks the updater whether an update is available.
 * If one is, it starts the update with progress printed on one console line, then blocks until
 * ApplicationCanBeShutDown is raised.
 */
using System;
using System.Threading;
using FenriLin;

// Usage: FenriLinExample.exe <name> <current version> <local folder | http listing URL> [download folder]
class Program
{
    static void Main(string[] args)
    {
        // Any third argument that starts with "http" (case-sensitive) is taken as remote; with
        // fewer than three arguments this line throws.
        var remote = args[2].StartsWith("http");
        var source = new SoftwareUpdateSource
        {
            SoftwareName = args[0], SoftwareVersion = args[1],
            LocalPath = remote ? null : args[2], RemotePath = remote ? args[2] : null,
            DownloadPath = args.Length > 3 ? args[3] : System.IO.Path.GetTempPath()
        };
        Updater.CheckForUpdate(source);
        if (!source.IsUpdateAvailable)
        {
            Console.WriteLine("No update available.");
            return;
        }
        Console.WriteLine($"Update {source.UpdateVersion} at {source.UpdatePath}");
        var done = new ManualResetEvent(false);
        Updater.ApplicationCanBeShutDown += (s, e) => done.Set();
        Updater.PerformUpdate(source, (s, e) => Console.Write($"\r{e.ProgressPercentage}%"));
        done.WaitOne();
        Console.WriteLine("\nInstaller started; the application can shut down.");
    }
}
