using System;
using log4net;
using log4net.Config;

namespace ContactsSync
{
    static class Program
    {
        /// <summary>
        /// One sync pass over all accounts. The connection string is args[0], else the
        /// wbMasterConnectionString setting (App.config).
        /// </summary>
        static int Main(string[] args)
        {
            BasicConfigurator.Configure();
            Engine engine = new Engine();
            engine.Log = LogManager.GetLogger(typeof(Engine));
            try
            {
                engine.Run(args.Length > 0 ? args[0] : Properties.Settings.Default.wbMasterConnectionString);
                return 0;
            }
            catch (Exception ex)
            {
                engine.Log.Fatal("Sync run failed", ex);
                return 1;
            }
        }
    }
}
