// Stand-in for SQL Server's bcp utility: `bcp table in|out file [-n] [-E] [-k] [-q] -S server -d db (-U user -P password | -T) [-L last]`
// copies a table to or from a data file through SqlClient (so through the SQL Server stand-in). The file holds the rows in a
// native-like binary form: per row a 1 marker, per column a null flag and the value as the table's column type gives it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace BcpStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3 || !(args[1].Equals("in", StringComparison.OrdinalIgnoreCase) || args[1].Equals("out", StringComparison.OrdinalIgnoreCase)))
            {
                Console.WriteLine("usage: bcp table in|out datafile [-n] [-E] [-k] [-q] -S server -d database (-U login -P password | -T) [-L lastrow]");
                return 1;
            }
            var opt = new Dictionary<string, string>();
            // The flags -n, -k and -q are parsed but never read. The data file always has this
            // program's own layout, which the real bcp cannot read as native (-n) format, and null
            // values always go in as null, which the real bcp does only with -k.
            for (int i = 3; i < args.Length; i++)
                opt[args[i]] = i + 1 < args.Length && !args[i + 1].StartsWith("-") && "SdUPL".Contains(args[i].TrimStart('-')) ? args[++i] : "";
            var cs = new SqlConnectionStringBuilder { DataSource = Get(opt, "-S") ?? "127.0.0.1", InitialCatalog = Get(opt, "-d") ?? "master" };
            if (opt.ContainsKey("-T")) cs.IntegratedSecurity = true; else { cs.UserID = Get(opt, "-U") ?? ""; cs.Password = Get(opt, "-P") ?? ""; }
            int last = int.TryParse(Get(opt, "-L"), out var l) ? l : int.MaxValue;
            string table = args[0];
            try
            {
                Console.WriteLine("\nStarting copy...");
                using (var conn = new SqlConnection(cs.ConnectionString))
                {
                    conn.Open();
                    long n = args[1].Equals("out", StringComparison.OrdinalIgnoreCase) ? Out(conn, table, args[2], last) : In(conn, table, args[2], last, opt.ContainsKey("-E"));
                    Console.WriteLine("\n{0} rows copied.", n);
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Every failure, including a missing data file, is printed with SQLState 37000,
                // and the native error is the SqlException number or 0 for any other exception;
                // the real bcp reports the state of the actual error.
                Console.WriteLine("SQLState = 37000, NativeError = {0}\nError = [Microsoft][SQL Server]{1}", (ex as SqlException)?.Number ?? 0, ex.Message);
                return 1;
            }
        }

        static string Get(Dictionary<string, string> opt, string key) => opt.TryGetValue(key, out var v) && v != "" ? v : null;

        static long Out(SqlConnection conn, string table, string file, int last)
        {
            long n = 0;
            using (var cmd = new SqlCommand("SELECT * FROM " + table, conn))
            using (var rd = cmd.ExecuteReader())
            using (var w = new BinaryWriter(File.Create(file)))
                while (n < last && rd.Read())
                {
                    w.Write((byte)1);
                    for (int i = 0; i < rd.FieldCount; i++)
                    {
                        w.Write(rd.IsDBNull(i));
                        if (!rd.IsDBNull(i)) Write(w, rd.GetValue(i));
                    }
                    n++;
                }
            return n;
        }

        static long In(SqlConnection conn, string table, string file, int last, bool keepIdentity)
        {
            Type[] types; string[] names; var identity = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = new SqlCommand("SELECT * FROM " + table + " WHERE 1 = 0", conn))
            using (var rd = cmd.ExecuteReader())
            {
                types = Enumerable.Range(0, rd.FieldCount).Select(rd.GetFieldType).ToArray();
                names = Enumerable.Range(0, rd.FieldCount).Select(rd.GetName).ToArray();
            }
            using (var cmd = new SqlCommand("SELECT name FROM sys.columns WHERE object_id = OBJECT_ID(@t) AND is_identity = 1", conn))
            {
                cmd.Parameters.AddWithValue("@t", table);
                using (var rd = cmd.ExecuteReader()) while (rd.Read()) identity.Add(rd.GetString(0));
            }
            var cols = Enumerable.Range(0, names.Length).Where(i => keepIdentity || !identity.Contains(names[i])).ToArray();
            long n = 0;
            using (var tx = conn.BeginTransaction())
            {
                if (keepIdentity && identity.Count > 0) new SqlCommand("SET IDENTITY_INSERT " + table + " ON", conn, tx).ExecuteNonQuery();
                var insert = new SqlCommand(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, string.Join(", ", cols.Select(i => "[" + names[i] + "]")), string.Join(", ", cols.Select(i => "@p" + i))), conn, tx);
                using (var r = new BinaryReader(File.OpenRead(file)))
                    while (n < last && r.BaseStream.Position < r.BaseStream.Length && r.ReadByte() == 1)
                    {
                        insert.Parameters.Clear();
                        for (int i = 0; i < types.Length; i++)
                        {
                            object v = r.ReadBoolean() ? DBNull.Value : Read(r, types[i]);
                            if (cols.Contains(i)) insert.Parameters.AddWithValue("@p" + i, v);
                        }
                        insert.ExecuteNonQuery();
                        n++;
                    }
                if (keepIdentity && identity.Count > 0) new SqlCommand("SET IDENTITY_INSERT " + table + " OFF", conn, tx).ExecuteNonQuery();
                tx.Commit();
            }
            return n;
        }

        static void Write(BinaryWriter w, object v)
        {
            switch (v)
            {
                case string s: w.Write(s); break;
                case byte[] b: w.Write(b.Length); w.Write(b); break;
                case DateTime d: w.Write(d.Ticks); break;
                case Guid g: w.Write(g.ToByteArray()); break;
                case bool b: w.Write(b); break;
                case byte b: w.Write(b); break;
                case short s: w.Write(s); break;
                case int i: w.Write(i); break;
                case long i: w.Write(i); break;
                case decimal m: w.Write(m); break;
                case float f: w.Write(f); break;
                case double d: w.Write(d); break;
                default: w.Write(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)); break;
            }
        }

        static object Read(BinaryReader r, Type t)
        {
            if (t == typeof(byte[])) return r.ReadBytes(r.ReadInt32());
            if (t == typeof(DateTime)) return new DateTime(r.ReadInt64());
            if (t == typeof(Guid)) return new Guid(r.ReadBytes(16));
            if (t == typeof(bool)) return r.ReadBoolean();
            if (t == typeof(byte)) return r.ReadByte();
            if (t == typeof(short)) return r.ReadInt16();
            if (t == typeof(int)) return r.ReadInt32();
            if (t == typeof(long)) return r.ReadInt64();
            if (t == typeof(decimal)) return r.ReadDecimal();
            if (t == typeof(float)) return r.ReadSingle();
            if (t == typeof(double)) return r.ReadDouble();
            return r.ReadString();
        }
    }
}
