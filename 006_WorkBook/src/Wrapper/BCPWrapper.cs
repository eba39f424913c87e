using System;
using System.Diagnostics;
using System.Data.SqlClient;
using log4net;

namespace WorkBook.Wrapper
{
    /// <summary>
    /// Method handling the BCP (Bulk Copy Program) of a SQL database. With this class it is possible to dump a SQL table to a file or read a dump file into a table.
    /// </summary>
    /// <remarks>
    /// Note that you'll need a copy of the bcp.exe to work with this class. The bcp.exe is not included into this microsoft product.
    /// It's maybe already on your pc, when already a instance of sql server is installed on this pc
    /// </remarks>
    public class BCPWrapper
    {
        public enum Command
        {
            In,
            Out
        }

        public string BCPPath { get; set; }

        public SqlConnectionStringBuilder ConnectionString { get; set; }

        /// <summary>
        /// 0 or less omits -L, so bcp copies every row.
        /// </summary>
        public int MaxCopy { get; set; }

        private const string BCPFilename = "bcp.exe";
        private static ILog log = LogManager.GetLogger(typeof(BCPWrapper));

        /// <summary>
        /// The plain file name relies on bcp.exe being found through the working directory or PATH.
        /// </summary>
        public BCPWrapper()
            : this(BCPFilename)
        { }

        public BCPWrapper(string bcpPath)
        {
            BCPPath = bcpPath;
        }

        public void Export(string table, string filename)
        {
            RunApplication(BCPPath, CreateArguments(table, Command.Out, filename, this.MaxCopy));
        }

        public void Import(string table, string filename)
        {
            RunApplication(BCPPath, CreateArguments(table, Command.In, filename, this.MaxCopy));
        }

        protected void RunApplication(string program, string arguments)
        {
            using Process proc = new Process();
            proc.StartInfo.Arguments = arguments;
            proc.StartInfo.FileName = program;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.Start();

            // Standard error is read in the background while standard output is drained, so
            // neither redirected pipe can fill while the other is read. Any text left over is
            // read after exit.
            var error = proc.StandardError.ReadToEndAsync();
            while (!proc.HasExited)
            {
                if (!proc.StandardOutput.EndOfStream)
                {
                    ProcessOutput(proc.StandardOutput.ReadToEnd());
                }
            }

            ProcessOutput(proc.StandardOutput.ReadToEnd());
            ProcessOutput(error.Result);

            // Only positive exit codes throw. The output has already been logged by then.
            if (proc.ExitCode > 0) throw new Exception("Error while running BCP");
        }

        protected void ProcessOutput(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // The whole read block is checked once, so only text that begins with Error is
                // logged as an error.
                if (text.StartsWith("Error"))
                {
                    log.Error(text);
                }
                else
                {
                    log.Debug(text);
                }
            }
        }

        protected string CreateArguments(string from, Command command, string datafile, int maxCopy = 0)
        {
            if (ConnectionString == null) throw new Exception("You have to set the ConnectionString property");

            // -n is native format, -E keeps identity values, -k keeps nulls and -q quotes
            // identifiers. The enum name becomes the bcp direction word, so its members must stay
            // In and Out.
            string args = string.Format("\"{0}\" {1} \"{2}\" -n -E -k -q", from, command, datafile);
            args += string.Format(" -S {0}", ConnectionString.DataSource);
            args += string.Format(" -d {0}", ConnectionString.InitialCatalog);
            // logArgs mirrors args but masks the password, so it never reaches the log.
            string logArgs = args;

            if (ConnectionString.IntegratedSecurity)
            {
                args += " -T";
                logArgs += " -T";
            }
            else
            {
                args += string.Format(" -U {0}", ConnectionString.UserID);
                args += string.Format(" -P {0}", ConnectionString.Password);
                logArgs += string.Format(" -U {0}", ConnectionString.UserID);
                logArgs += " -P ****";
            }

            if (maxCopy > 0)
            {
                // -L is the last row number, so only rows 1 to maxCopy are copied.
                args += string.Format(" -L {0}", maxCopy);
                logArgs += string.Format(" -L {0}", maxCopy);
            }

            log.Debug(logArgs);

            return args;
        }
    }
}
