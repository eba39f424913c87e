/*
 * Finds a workbook.mde front end and reads two settings from it through the Jet OLE DB provider.
 * LocateFrontend probes fixed folders and returns the first existing path, or an empty string.
 * GetConnectionStringFromWorkBookFile reads the StartupConnStr table and rewrites its server,
 * database, trusted_connection, uid and pwd keys as a SQL Server connection string.
 * GetLastLoggedeInUID reads an integer from the ConnStringUID table.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;

namespace WorkBook
{
    public class Workbook
    {
        public static string LocateFrontend()
        {
            try
            {
                // The locations are tried in this order and the first existing file wins. For
                // example, a copy in C:\workbook is chosen over one on the desktop.
                if (File.Exists(@"C:\workbook\workbook.mde"))
                {
                    return @"C:\workbook\workbook.mde";
                }
                else if (File.Exists(@"C:\workbook.mde"))
                {
                    return @"C:\workbook.mde";
                }
                else if (File.Exists(string.Format(@"{0}\workbook.mde", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))))
                {
                    return string.Format(@"{0}\workbook.mde", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                }
                else if (File.Exists(string.Format(@"{0}\workbook.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal))))
                {
                    return string.Format(@"{0}\workbook.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                }
                else if (File.Exists(string.Format(@"{0}\workbook\workbook.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal))))
                {
                    return string.Format(@"{0}\workbook\workbook.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                }
                else if (File.Exists(string.Format(@"{0}\workbook.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal))))
                {
                    return string.Format(@"{0}\workbook.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                }
                else if (File.Exists(string.Format(@"{0}\workbook\workbook.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal))))
                {
                    return string.Format(@"{0}\workbook\workbook.mde", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                }
            }
            catch
            {
                // Any exception while probing gives the same empty string as finding no file.
                return string.Empty;
            }
            return string.Empty;
        }

        public static string GetConnectionStringFromWorkBookFile(string path)
        {

            string connString = string.Empty;
            using (OleDbConnection conn = new OleDbConnection(string.Format("provider=Microsoft.Jet.OLEDB.4.0;data source ={0};", path)))
            {
                //get startup conn string
                using (OleDbCommand command = new OleDbCommand("SELECT * From StartupConnStr", conn))
                {

                    try
                    {
                        conn.Open();
                        OleDbDataReader reader = command.ExecuteReader();

                        // Each row overwrites connString, so the first column of the last row is
                        // kept. An empty table leaves the string empty.
                        while (reader.Read())
                        {
                            connString = reader.GetString(0);
                        }

                        conn.Close();
                    }
                    catch
                    {
                        // The failure reaches the caller, so a file or table that cannot be read is
                        // reported as itself.
                        conn.Close();
                        throw;
                    }
                }
            }

            OleDbConnectionStringBuilder tmpStringbuilder = new OleDbConnectionStringBuilder(connString);
            SqlConnectionStringBuilder retVal = new SqlConnectionStringBuilder();

            // The server and database keys are read without a presence check, while the other
            // three keys are copied only when present.
            retVal.DataSource = (string)tmpStringbuilder["server"];
            retVal.InitialCatalog = (string)tmpStringbuilder["database"];
            // Integrated security is set only for the exact text Yes. For example,
            // server=S1;database=DB;trusted_connection=Yes becomes Data Source=S1;Initial
            // Catalog=DB;Integrated Security=True.
            if (tmpStringbuilder.ContainsKey("trusted_connection")) retVal.IntegratedSecurity = ((string)tmpStringbuilder["trusted_connection"]) == "Yes";
            if (tmpStringbuilder.ContainsKey("uid")) retVal.UserID = (string)tmpStringbuilder["uid"];
            if (tmpStringbuilder.ContainsKey("pwd")) retVal.Password = (string)tmpStringbuilder["pwd"];

            return retVal.ConnectionString;
        }

        public static int GetLastLoggedeInUID(string path)
        {
            // This stays 0 when the table is empty or the read fails before any row.
            int retVal = 0;

            using (OleDbConnection conn = new OleDbConnection(string.Format("provider = microsoft.jet.oledb.4.0;data source ={0};", path)))
            {
                //get last logged in uid
                using (OleDbCommand cmd = new OleDbCommand("SELECT * From ConnStringUID", conn))
                {
                    try
                    {
                        conn.Open();
                        OleDbDataReader reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            // As with the connection string, the first column of the last row
                            // wins. It must be stored as a 32-bit integer.
                            retVal = reader.GetInt32(0);
                        }

                        conn.Close();
                    }
                    catch
                    {
                        // Unlike the connection-string reader, this method swallows errors and
                        // returns the value read so far.
                        conn.Close();
                    }
                }
            }
            
            return retVal;
        }
    }
}
