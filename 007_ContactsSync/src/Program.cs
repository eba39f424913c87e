using System;
using System.Threading;
using log4net;
using log4net.Config;

namespace ContactsSync
{
    public static class Program
    {
        static readonly ManualResetEvent stopped = new ManualResetEvent(false);

        /// <summary>
        /// The service: sync passes over all accounts until Ctrl+C. The connection string is args[0], else the
        /// wbMasterConnectionString setting (App.config); args[1] is the pause between passes in seconds (default 60).
        /// </summary>
        static void Main(string[] args)
        {
            BasicConfigurator.Configure();
            Engine engine = new Engine();
            engine.Log = LogManager.GetLogger(typeof(Engine));
            // Ctrl+C ends the pause at once, or the loop after the pass that is running.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            string connectionString = args.Length > 0 ? args[0] : Properties.Settings.Default.wbMasterConnectionString;
            Serve(engine, connectionString, args.Length > 1 ? int.Parse(args[1]) : 60, -1);
        }

        /// <summary>
        /// Runs the given number of passes (a negative number: until Ctrl+C) one after another in this process, pausing
        /// pauseSeconds between them. A pass that throws is logged, and the next pass still runs.
        /// </summary>
        public static void Serve(Engine engine, string connectionString, int pauseSeconds, int passes)
        {
            for (int pass = 0; pass != passes; pass++)
            {
                if (pass > 0 && stopped.WaitOne(pauseSeconds * 1000))
                    break;
                try
                {
                    engine.Run(connectionString);
                }
                catch (Exception ex)
                {
                    engine.Log.Error("Sync run failed", ex);
                }
            }
        }
    }
}
