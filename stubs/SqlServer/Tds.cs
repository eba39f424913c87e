// Stand-in for Microsoft SQL Server as parts 006 and 007 reach it: a TDS 7.4 listener on 127.0.0.1 (no TLS) that
// runs the T-SQL it receives on a PostgreSQL database of the same (lower-case) name through Session/Translator.
// Usage: mono SqlServer.exe [port=14330] [postgres connection string without Database]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        public static string PgConnectionString;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "14330");
            PgConnectionString = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PG") ?? "Host=127.0.0.1;Username=tds;Password=tds";
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => { try { new TdsConnection(client).Run(); } catch (Exception ex) { Console.Error.WriteLine(ex); } finally { client.Close(); } }) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>Type of a column, parameter or output value as written on the wire.</summary>
    class TdsType
    {
        public byte Type; public int Len; public byte Prec, Scale; public bool Plp => Len == 0xFFFF && (Type == 0xE7 || Type == 0xA5 || Type == 0xA7);
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public static TdsType Int(int n) => new TdsType { Type = 0x26, Len = n };

        public void WriteInfo(BinaryWriter w)
        {
            w.Write(Type);
            switch (Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: w.Write((byte)Len); break;
                // Decimal columns and outputs always declare length 17 here, whatever the
                // precision, while SQL Server sends 5, 9, 13 or 17 bytes depending on the
                // precision.
                case 0x6A: w.Write((byte)17); w.Write(Prec); w.Write(Scale); break;
                case 0xA5: w.Write((ushort)Len); break;
                default: w.Write((ushort)Len); w.Write(Collation); break;
            }
        }

        public void WriteValue(BinaryWriter w, object v)
        {
            if (v == DBNull.Value) v = null;
            switch (Type)
            {
                case 0x26:
                    if (v == null) { w.Write((byte)0); break; }
                    w.Write((byte)Len); long l = Convert.ToInt64(v);
                    if (Len == 1) w.Write((byte)l); else if (Len == 2) w.Write((short)l); else if (Len == 4) w.Write((int)l); else w.Write(l);
                    break;
                case 0x68: if (v == null) w.Write((byte)0); else { w.Write((byte)1); w.Write((byte)(Convert.ToBoolean(v) ? 1 : 0)); } break;
                case 0x6D: if (v == null) w.Write((byte)0); else if (Len == 4) { w.Write((byte)4); w.Write(Convert.ToSingle(v)); } else { w.Write((byte)8); w.Write(Convert.ToDouble(v)); } break;
                case 0x24: if (v == null) w.Write((byte)0); else { w.Write((byte)16); w.Write(((Guid)v).ToByteArray()); } break;
                case 0x6F:
                    if (v == null) { w.Write((byte)0); break; }
                    var d = v is DateTimeOffset o ? o.DateTime : Convert.ToDateTime(v);
                    w.Write((byte)8); w.Write((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays);
                    w.Write((uint)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    break;
                case 0x6A:
                    if (v == null) { w.Write((byte)0); break; }
                    decimal m = Math.Round(Convert.ToDecimal(v), Scale);
                    var big = System.Numerics.BigInteger.Abs(new System.Numerics.BigInteger(m * (decimal)Math.Pow(10, Scale)));
                    var b = big.ToByteArray(); var mag = new byte[16]; Array.Copy(b, mag, Math.Min(16, b.Length));
                    w.Write((byte)17); w.Write((byte)(m < 0 ? 0 : 1)); w.Write(mag);
                    break;
                default:
                    byte[] data = v == null ? null : Type == 0xA5 ? (byte[])v : Type == 0xA7 || Type == 0xAF ? Encoding.GetEncoding(28591).GetBytes(Text(v)) : Encoding.Unicode.GetBytes(Text(v));
                    if (!Plp) { if (data == null) w.Write((ushort)0xFFFF); else { w.Write((ushort)data.Length); w.Write(data); } break; }
                    if (data == null) { w.Write(ulong.MaxValue); break; }
                    w.Write((ulong)data.Length);
                    if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                    w.Write(0);
                    break;
            }
        }

        public static string Text(object v) => v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff") : v is bool b ? (b ? "1" : "0") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);

        public static TdsType Read(BinaryReader r)
        {
            var t = new TdsType { Type = r.ReadByte() };
            switch (t.Type)
            {
                case 0x30: case 0x32: t.Len = 1; break;
                case 0x34: t.Len = 2; break;
                case 0x38: case 0x3A: case 0x3B: case 0x7A: t.Len = 4; break;
                case 0x3C: case 0x3D: case 0x3E: case 0x7F: t.Len = 8; break;
                case 0x1F: case 0x28: break;
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: t.Len = r.ReadByte(); break;
                case 0x29: case 0x2A: case 0x2B: t.Scale = r.ReadByte(); break;
                case 0x6A: case 0x6C: t.Len = r.ReadByte(); t.Prec = r.ReadByte(); t.Scale = r.ReadByte(); break;
                case 0xA5: case 0xAD: t.Len = r.ReadUInt16(); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Len = r.ReadUInt16(); r.ReadBytes(5); break;
                case 0x23: case 0x63: t.Len = r.ReadInt32(); r.ReadBytes(5); break;
                case 0x22: t.Len = r.ReadInt32(); break;
                case 0xF1: if (r.ReadByte() != 0) { ReadBVar(r); ReadBVar(r); r.ReadBytes(r.ReadUInt16() * 2); } t.Len = 0xFFFF; break;
                // Type codes missing from this switch, such as sql_variant or table-valued
                // parameters, throw NotSupportedException here, while SQL Server accepts them as
                // RPC parameters.
                default: throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2"));
            }
            return t;
        }

        public object ReadValue(BinaryReader r)
        {
            switch (Type)
            {
                case 0x1F: return null;
                case 0x30: return (int)r.ReadByte();
                case 0x32: return r.ReadByte() != 0;
                case 0x34: return (int)r.ReadInt16();
                case 0x38: return r.ReadInt32();
                case 0x7F: return r.ReadInt64();
                case 0x3B: return r.ReadSingle();
                case 0x3E: return r.ReadDouble();
                case 0x3D: case 0x3A: case 0x3C: case 0x7A: return Fixed(r, (byte)(Type == 0x3D || Type == 0x3A ? 0x6F : 0x6E), Len);
                case 0x28: { int n = r.ReadByte(); return n == 0 ? null : (object)Date3(r); }
                case 0x29: case 0x2A: case 0x2B:
                    {
                        int n = r.ReadByte(); if (n == 0) return null;
                        int tl = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5; var tb = new byte[8]; r.Read(tb, 0, tl);
                        var time = TimeSpan.FromTicks(BitConverter.ToInt64(tb, 0) * (long)Math.Pow(10, 7 - Scale));
                        if (Type == 0x29) return time;
                        var dt = Date3(r) + time;
                        if (Type == 0x2A) return dt;
                        return new DateTimeOffset(dt, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(r.ReadInt16()));
                    }
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
                    {
                        int n = r.ReadByte(); if (n == 0) return null;
                        if (Type == 0x24) return new Guid(r.ReadBytes(16));
                        if (Type == 0x68) return r.ReadByte() != 0;
                        if (Type == 0x26) return n == 1 ? r.ReadByte() : n == 2 ? r.ReadInt16() : n == 4 ? r.ReadInt32() : (object)r.ReadInt64();
                        if (Type == 0x6D) return n == 4 ? (double)r.ReadSingle() : r.ReadDouble();
                        return Fixed(r, Type, n);
                    }
                case 0x6A: case 0x6C:
                    {
                        int n = r.ReadByte(); if (n == 0) return null;
                        bool pos = r.ReadByte() == 1; var mag = r.ReadBytes(n - 1);
                        var big = new System.Numerics.BigInteger(mag.Concat(new byte[] { 0 }).ToArray());
                        decimal m = (decimal)big / (decimal)Math.Pow(10, Scale);
                        return pos ? m : -m;
                    }
                case 0x23: case 0x63: case 0x22:
                    {
                        int p = r.ReadByte(); if (p == 0) return null;
                        r.ReadBytes(p + 8); var bytes = r.ReadBytes(r.ReadInt32());
                        return Type == 0x22 ? (object)bytes : Type == 0x63 ? Encoding.Unicode.GetString(bytes) : Encoding.GetEncoding(28591).GetString(bytes);
                    }
                default:
                    {
                        byte[] data;
                        if (Len == 0xFFFF)
                        {
                            ulong total = r.ReadUInt64(); if (total == ulong.MaxValue) return null;
                            var ms = new MemoryStream(); int c;
                            while ((c = r.ReadInt32()) != 0) ms.Write(r.ReadBytes(c), 0, c);
                            data = ms.ToArray();
                        }
                        else { int n = r.ReadUInt16(); if (n == 0xFFFF) return null; data = r.ReadBytes(n); }
                        if (Type == 0xA5 || Type == 0xAD) return data;
                        return Type == 0xA7 || Type == 0xAF ? Encoding.GetEncoding(28591).GetString(data) : Encoding.Unicode.GetString(data);
                    }
            }
        }

        static DateTime Date3(BinaryReader r) { var b = r.ReadBytes(3); return new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16); }

        static object Fixed(BinaryReader r, byte type, int n)
        {
            if (type == 0x6E) return n == 4 ? r.ReadInt32() / 10000m : (((long)r.ReadInt32() << 32) | r.ReadUInt32()) / 10000m;
            if (n == 4) { int days = r.ReadUInt16(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(r.ReadUInt16()); }
            int dd = r.ReadInt32(); uint ticks = r.ReadUInt32();
            return new DateTime(1900, 1, 1).AddDays(dd).AddTicks((long)Math.Round(ticks * (double)TimeSpan.TicksPerSecond / 300.0));
        }

        public static string ReadBVar(BinaryReader r) => Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
    }

    /// <summary>Builds one response message out of tokens.</summary>
    class TokenWriter
    {
        public MemoryStream Buffer = new MemoryStream();
        public BinaryWriter W;
        public TokenWriter() { W = new BinaryWriter(Buffer, Encoding.Unicode); }
        public void BVar(string s) { s = s ?? ""; W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
        public void USVar(string s) { s = s ?? ""; W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            var b = new TokenWriter(); b.W.Write(type); b.BVar(newValue); b.BVar(oldValue);
            W.Write((byte)0xE3); W.Write((ushort)b.Buffer.Length); W.Write(b.Buffer.ToArray());
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            W.Write((byte)0xE3); W.Write((ushort)(3 + newValue.Length + oldValue.Length)); W.Write(type);
            W.Write((byte)newValue.Length); W.Write(newValue); W.Write((byte)oldValue.Length); W.Write(oldValue);
        }

        public void Message(bool error, int number, string text, byte severity = 16, string proc = "")
        {
            var b = new TokenWriter(); b.W.Write(number); b.W.Write((byte)1); b.W.Write(error ? severity : (byte)0);
            b.USVar(text); b.BVar("STANDIN"); b.BVar(proc); b.W.Write(1);
            W.Write((byte)(error ? 0xAA : 0xAB)); W.Write((ushort)b.Buffer.Length); W.Write(b.Buffer.ToArray());
        }

        public void Done(byte token, ushort status, long count, ushort cmd = 0xC1) { W.Write(token); W.Write(status); W.Write(cmd); W.Write(count); }

        public void ColMetadata(IList<KeyValuePair<string, TdsType>> cols)
        {
            W.Write((byte)0x81); W.Write((ushort)cols.Count);
            foreach (var c in cols) { W.Write(0); W.Write((ushort)0x09); c.Value.WriteInfo(W); BVar(c.Key); }
        }

        public void Row(IList<KeyValuePair<string, TdsType>> cols, object[] values)
        {
            W.Write((byte)0xD1);
            for (int i = 0; i < cols.Count; i++) cols[i].Value.WriteValue(W, values[i]);
        }

        public void ReturnValue(int ordinal, string name, TdsType t, object value)
        {
            W.Write((byte)0xAC); W.Write((ushort)ordinal); BVar(name); W.Write((byte)1); W.Write(0); W.Write((ushort)0x09);
            t.WriteInfo(W); t.WriteValue(W, value);
        }
    }

    /// <summary>One client connection: packets in, tokens out.</summary>
    class TdsConnection
    {
        readonly NetworkStream stream;
        int packetSize = 4096;
        byte packetId;
        Session session;

        public TdsConnection(TcpClient client) { stream = client.GetStream(); client.NoDelay = true; }

        byte[] ReadMessage(out byte type)
        {
            var ms = new MemoryStream(); type = 0; var header = new byte[8]; bool first = true;
            while (true)
            {
                if (!ReadFull(header, 8)) return null;
                type = header[0];
                if (first && (header[1] & 0x18) != 0) session?.Reset();
                first = false;
                int len = header[2] << 8 | header[3];
                var body = new byte[len - 8];
                if (!ReadFull(body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
                if ((header[1] & 1) != 0) return ms.ToArray();
            }
        }

        bool ReadFull(byte[] b, int n)
        {
            int got = 0;
            while (got < n) { int r = stream.Read(b, got, n - got); if (r <= 0) return false; got += r; }
            return true;
        }

        void Send(byte type, byte[] data)
        {
            int max = packetSize - 8, pos = 0;
            do
            {
                int n = Math.Min(max, data.Length - pos);
                var p = new byte[n + 8];
                p[0] = type; p[1] = (byte)(pos + n >= data.Length ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = ++packetId;
                Array.Copy(data, pos, p, 8, n);
                stream.Write(p, 0, p.Length);
                pos += n;
            } while (pos < data.Length);
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var msg = ReadMessage(out byte type);
                    if (msg == null) return;
                    var tw = new TokenWriter();
                    var r = new BinaryReader(new MemoryStream(msg), Encoding.Unicode);
                    switch (type)
                    {
                        case 0x12: Send(4, PreLogin()); continue;
                        case 0x10: if (!Login(msg, tw)) { Send(4, tw.Buffer.ToArray()); return; } break;
                        case 0x01: SkipHeaders(r); session.Batch(Encoding.Unicode.GetString(msg, (int)r.BaseStream.Position, msg.Length - (int)r.BaseStream.Position), tw); break;
                        case 0x03: SkipHeaders(r); Rpc(r, tw); break;
                        case 0x0E: SkipHeaders(r); TransactionRequest(r, tw); break;
                        // Attention is acknowledged with a DONE carrying the attention bit, but
                        // nothing is cancelled here, unlike SQL Server, which stops the running
                        // request. Requests on one connection are handled one at a time, so any
                        // batch has already finished when this arrives.
                        case 0x06: tw.Done(0xFD, 0x20, 0); break;
                        default: tw.Message(true, 50000, "Unsupported TDS message type " + type); tw.Done(0xFD, 2, 0); break;
                    }
                    Send(4, tw.Buffer.ToArray());
                }
            }
            finally { session?.Dispose(); }
        }

        static void SkipHeaders(BinaryReader r) { int total = r.ReadInt32(); r.BaseStream.Position += total - 4; }

        static byte[] PreLogin()
        {
            // VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS off
            var opts = new List<(byte, byte[])> { (0, new byte[] { 11, 0, 0x08, 0x34, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
            var ms = new MemoryStream(); int off = opts.Count * 5 + 1;
            foreach (var (tok, data) in opts) { ms.WriteByte(tok); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off); ms.WriteByte(0); ms.WriteByte((byte)data.Length); off += data.Length; }
            ms.WriteByte(0xFF);
            foreach (var (_, data) in opts) ms.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        bool Login(byte[] msg, TokenWriter tw)
        {
            string Field(int at) { int off = BitConverter.ToUInt16(msg, at), len = BitConverter.ToUInt16(msg, at + 2); return Encoding.Unicode.GetString(msg, off, len * 2); }
            // The login record's user name and password are never read, so any credentials are
            // accepted, unlike SQL Server, which authenticates the login. Only the packet size and
            // the database name are taken from it.
            int size = BitConverter.ToInt32(msg, 8);
            string db = Field(68);
            try { session = new Session(string.IsNullOrEmpty(db) ? "master" : db); }
            catch (Exception ex)
            {
                tw.Message(true, 4060, "Cannot open database \"" + db + "\" requested by the login. The login failed. " + ex.Message, 11);
                tw.Done(0xFD, 2, 0);
                return false;
            }
            tw.EnvChange(1, session.DatabaseName, "master");
            tw.EnvChangeBytes(7, TdsType.Collation, new byte[0]);
            tw.EnvChange(2, "us_english", "");
            // The LOGINACK always reports TDS 7.4 and a fixed server version, whatever TDS version
            // the client asked for. SQL Server instead answers with the highest version both sides
            // support.
            var b = new TokenWriter(); b.W.Write((byte)1); b.W.Write(new byte[] { 0x74, 0, 0, 4 }); b.BVar("Microsoft SQL Server"); b.W.Write(new byte[] { 11, 0, 0x08, 0x34 });
            tw.W.Write((byte)0xAD); tw.W.Write((ushort)b.Buffer.Length); tw.W.Write(b.Buffer.ToArray());
            if (size >= 512 && size <= 32767) packetSize = size;
            tw.EnvChange(4, packetSize.ToString(), "4096");
            tw.Done(0xFD, 0, 0, 0);
            return true;
        }

        void Rpc(BinaryReader r, TokenWriter tw)
        {
            int nameLen = r.ReadUInt16();
            string name = nameLen == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
            r.ReadUInt16();
            var ps = new List<RpcParam>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                var p = new RpcParam { Name = TdsType.ReadBVar(r) };
                p.Output = (r.ReadByte() & 1) != 0; p.Type = TdsType.Read(r); p.Value = p.Type.ReadValue(r);
                ps.Add(p);
            }
            session.Rpc(name == "#10" ? "sp_executesql" : name, ps, tw);
        }

        void TransactionRequest(BinaryReader r, TokenWriter tw)
        {
            int req = r.ReadUInt16();
            try
            {
                // Rollback reads neither the savepoint name nor the flag to begin a new
                // transaction, so it cannot roll back to a savepoint or chain a transaction as SQL
                // Server does. Request types other than 5, 7, 8 and 9 are answered with a plain
                // DONE and do nothing.
                if (req == 5) session.Begin(tw);
                else if (req == 7) { session.Commit(tw); if (r.BaseStream.Length - r.BaseStream.Position > 1) { TdsType.ReadBVar(r); if ((r.ReadByte() & 1) != 0) session.Begin(tw); } }
                else if (req == 8) { session.Rollback(tw); }
                else if (req == 9) session.Exec("SAVE TRANSACTION " + TdsType.ReadBVar(r), tw);
                tw.Done(0xFD, 0, 0, 0);
            }
            catch (Exception ex) { session.Error(ex, tw); tw.Done(0xFD, 2, 0, 0); }
        }
    }

    class RpcParam { public string Name; public bool Output; public TdsType Type; public object Value; }
}
