// Part of the SQL Server stand-in: one client session on PostgreSQL. Runs T-SQL control flow (IF/WHILE/BEGIN..END,
// TRY/CATCH, DECLARE/SET/SELECT @v =, EXEC, RETURN, RAISERROR/THROW, transactions) itself and hands every other
// statement, rewritten by Translator, to PostgreSQL; results go back as TDS tokens.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    class SqlError : Exception { public int Number; public byte Severity; public SqlError(int n, string m, byte sev = 16) : base(m) { Number = n; Severity = sev; } }
    class ReturnSignal : Exception { public object Value; }
    class LoopSignal : Exception { public bool Break; }

    class Var { public object Value; public NpgsqlDbType Type; public TdsType Tds; public bool Output; }

    abstract class Node { }
    class Stmt : Node { public List<Tok> T; }
    class Block : Node { public List<Node> Body = new List<Node>(); }
    class IfNode : Node { public List<Tok> Cond; public Node Then, Else; public bool Loop; }
    class TryNode : Node { public Block Try, Catch; }

    class Session : IDisposable
    {
        // the layer's version is taken from its text, so every change to compat.sql reinstalls it
        static readonly string CompatSql = new StreamReader(typeof(Session).Assembly.GetManifestResourceStream("compat.sql")).ReadToEnd();
        static readonly int CompatVersion = BitConverter.ToInt32(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(CompatSql)), 0) & 0x7FFFFFFF;
        static readonly object installLock = new object();
        static readonly HashSet<string> Starters = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "WHILE", "BEGIN", "EXEC", "EXECUTE", "CREATE", "ALTER", "DROP", "TRUNCATE", "PRINT", "RETURN", "COMMIT", "ROLLBACK", "SAVE", "RAISERROR", "THROW", "USE", "GRANT", "DENY", "REVOKE", "MERGE", "BREAK", "CONTINUE", "OPEN", "FETCH", "CLOSE", "DEALLOCATE", "BACKUP", "RESTORE" };
        static long txCounter;
        static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") == "1";

        public string DatabaseName;
        NpgsqlConnection pg;
        NpgsqlTransaction tx;
        byte[] txId = new byte[8];
        bool nocount, inRpc;
        TokenWriter tw;
        (byte token, ushort status, long count, ushort cmd)? pending;
        Dictionary<string, Var> vars;
        readonly HashSet<string> tableVars = new HashSet<string>();

        void DropTableVars()
        {
            foreach (var n in tableVars) try { using (var c = new NpgsqlCommand("DROP TABLE IF EXISTS \"" + n + "\"", pg, tx)) c.ExecuteNonQuery(); } catch { }
            tableVars.Clear();
        }

        public Session(string database)
        {
            DatabaseName = database;
            string pgdb = database.ToLowerInvariant() == "master" ? "postgres" : database.ToLowerInvariant();
            pg = new NpgsqlConnection(Program.PgConnectionString + ";Database=" + pgdb + ";Search Path=dbo,sys,public");
            pg.Open();
            lock (installLock)
            {
                int v;
                using (var c = new NpgsqlCommand("SELECT CASE WHEN to_regproc('sys.standin_version') IS NULL THEN 0 ELSE 1 END", pg)) v = Convert.ToInt32(c.ExecuteScalar());
                if (v == 1) using (var c = new NpgsqlCommand("SELECT sys.standin_version()", pg)) v = Convert.ToInt32(c.ExecuteScalar());
                if (v != CompatVersion)
                {
                    string sql = CompatSql;
                    using (var c = new NpgsqlCommand("SELECT pg_advisory_lock(7401); " + sql.Replace("@VERSION@", CompatVersion.ToString()) + "; SELECT pg_advisory_unlock(7401);", pg)) c.ExecuteNonQuery();
                    pg.ReloadTypes();
                }
            }
        }

        /// <summary>A pooled client connection is taken again: roll back, drop temporary tables, default options.</summary>
        public void Reset()
        {
            try { tx?.Rollback(); } catch { }
            tx = null; nocount = false;
            using (var c = new NpgsqlCommand("DISCARD TEMP", pg)) c.ExecuteNonQuery();
        }

        public void Dispose() { try { tx?.Rollback(); } catch { } pg.Dispose(); }

        // ---------- output ----------
        void Flush() { if (pending is var p && p != null) { tw.Done(p.Value.token, (ushort)(p.Value.status | 1), p.Value.count, p.Value.cmd); pending = null; } }
        void Done(ushort status, long count, ushort cmd) { Flush(); pending = ((byte)(inRpc ? 0xFF : 0xFD), (ushort)(status | (count >= 0 && !nocount ? 0x10 : 0)), Math.Max(count, 0), cmd); }

        static (int number, string msg, byte sev) Describe(Exception ex)
        {
            int number = 50000; byte sev = 16; string msg = ex.Message;
            if (ex is SqlError se) { number = se.Number; sev = se.Severity; }
            else if (ex is PostgresException pe)
            {
                msg = pe.MessageText;
                // Any error that is neither a SqlError nor a PostgreSQL state listed here comes
                // out as number 50000, where SQL Server would report its own number. Every
                // PostgreSQL error keeps severity 16.
                var map = new Dictionary<string, int> { { "23505", 2627 }, { "23503", 547 }, { "23502", 515 }, { "23514", 547 }, { "42P01", 208 }, { "42703", 207 }, { "42601", 102 }, { "22012", 8134 }, { "42883", 4121 }, { "42P07", 2714 }, { "42723", 2714 }, { "40P01", 1205 }, { "22P02", 245 }, { "22001", 8152 }, { "3D000", 911 }, { "42P04", 1801 } };
                if (pe.SqlState.StartsWith("P0") && int.TryParse(pe.Hint, out int n)) number = n;
                else if (!map.TryGetValue(pe.SqlState, out number)) number = 50000;
                // The text says UNIQUE KEY also for a primary-key violation, where SQL Server
                // writes PRIMARY KEY. The PostgreSQL detail is appended where SQL Server gives the
                // duplicate key value.
                if (number == 2627) msg = "Violation of UNIQUE KEY constraint '" + pe.ConstraintName + "'. Cannot insert duplicate key in object '" + pe.SchemaName + "." + pe.TableName + "'. " + pe.Detail;
                // SQL Server's text is Invalid object name 'x'. Here the PostgreSQL wording
                // follows the prefix instead.
                if (number == 208) msg = "Invalid object name: " + msg;
            }
            return (number, msg, sev);
        }

        public void Error(Exception ex, TokenWriter w)
        {
            tw = tw ?? w; Flush();
            var (number, msg, sev) = Describe(ex);
            w.Message(true, number, msg, sev);
            pending = ((byte)(inRpc ? 0xFF : 0xFD), 2, 0, 0xC1);
        }

        void EnvTx(byte type, TokenWriter w)
        {
            Flush();
            if (type == 8) { txId = BitConverter.GetBytes(Interlocked.Increment(ref txCounter)); w.EnvChangeBytes(8, txId, new byte[0]); }
            else w.EnvChangeBytes(type, new byte[0], txId);
        }

        public void Begin(TokenWriter w) { tw = w; if (tx == null) { tx = pg.BeginTransaction(); EnvTx(8, w); } }
        public void Commit(TokenWriter w) { tw = w; if (tx == null) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION."); tx.Commit(); tx = null; EnvTx(9, w); }
        public void Rollback(TokenWriter w) { tw = w; if (tx == null) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION."); tx.Rollback(); tx = null; EnvTx(10, w); }

        // ---------- entry points ----------
        public void Batch(string sql, TokenWriter w)
        {
            tw = w; inRpc = false; pending = null; vars = new Dictionary<string, Var>();
            // The first error ends the whole batch, since the exception leaves Run and later
            // statements never execute. SQL Server goes on with the next statement after
            // statement-level errors such as a primary or foreign key violation.
            try { Run(Parse(Lexer.Lex(sql))); }
            catch (ReturnSignal) { }
            catch (Exception ex) { Error(ex, w); }
            DropTableVars();
            if (pending == null) tw.Done(0xFD, 0, 0, 0);
            else { var p = pending.Value; tw.Done(p.token, p.status, p.count, p.cmd); pending = null; }
        }

        public void Exec(string sql, TokenWriter w) { tw = w; Run(Parse(Lexer.Lex(sql))); Flush(); }

        public void Rpc(string name, List<RpcParam> ps, TokenWriter w)
        {
            tw = w; inRpc = true; pending = null; vars = new Dictionary<string, Var>();
            int status = 0; bool failed = false;
            var outs = new List<(RpcParam p, Var v)>();
            try
            {
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    int first = ps.Count > 1 && (ps[1].Name == "" || ps[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)) && ps[1].Value is string ? 2 : 1;
                    foreach (var p in ps.Skip(first))
                    {
                        var v = new Var { Value = p.Value, Type = NpgType(p.Type), Tds = OutType(p.Type), Output = p.Output };
                        vars[p.Name.ToLowerInvariant()] = v;
                        if (p.Output) outs.Add((p, v));
                    }
                    try { Run(Parse(Lexer.Lex((string)ps[0].Value))); } catch (ReturnSignal r) { status = Convert.ToInt32(r.Value ?? 0); }
                }
                else
                {
                    var args = new List<(string, Var)>();
                    foreach (var p in ps)
                    {
                        var v = new Var { Value = p.Value, Type = NpgType(p.Type), Tds = OutType(p.Type), Output = p.Output };
                        args.Add((p.Name == "" ? null : p.Name, v)); if (p.Output) outs.Add((p, v));
                    }
                    status = CallProcedure(name, args);
                }
            }
            catch (Exception ex) { Error(ex, w); failed = true; }
            DropTableVars();
            Flush();
            w.W.Write((byte)0x79); w.W.Write(status);
            int ord = 0;
            foreach (var (p, v) in outs) w.ReturnValue(ord++, p.Name, v.Tds, v.Value);
            w.Done(0xFE, (ushort)(failed ? 2 : 0), 0, 0xE0);
            inRpc = false;
        }

        // ---------- parsing ----------
        List<Node> Parse(List<Tok> t) { int i = 0; var list = new List<Node>(); while (i < t.Count) { var n = ParseOne(t, ref i, null); if (n != null) list.Add(n); } return list; }

        Node ParseOne(List<Tok> t, ref int i, string until)
        {
            while (i < t.Count && t[i].Is(";")) i++;
            if (i >= t.Count) return null;
            string u = t[i].U;
            if (u == "BEGIN" && i + 1 < t.Count && (t[i + 1].Is("TRY") || !(t[i + 1].Is("TRAN") || t[i + 1].Is("TRANSACTION") || t[i + 1].Is("DISTRIBUTED"))))
            {
                bool isTry = t[i + 1].Is("TRY");
                i += isTry ? 2 : 1;
                var b = ParseBlock(t, ref i, isTry ? "TRY" : null);
                if (!isTry) return b;
                while (i < t.Count && t[i].Is(";")) i++;
                if (i + 1 < t.Count && t[i].Is("BEGIN") && t[i + 1].Is("CATCH")) { i += 2; return new TryNode { Try = b, Catch = ParseBlock(t, ref i, "CATCH") }; }
                return new TryNode { Try = b, Catch = new Block() };
            }
            if (u == "IF" || u == "WHILE")
            {
                int st = ++i; i = End(t, i, "IF");
                var n = new IfNode { Cond = t.GetRange(st, i - st), Loop = u == "WHILE", Then = ParseOne(t, ref i, until) };
                int save = i; while (i < t.Count && t[i].Is(";")) i++;
                if (i < t.Count && t[i].Is("ELSE")) { i++; n.Else = ParseOne(t, ref i, until); } else i = save;
                return n;
            }
            int from = i;
            // A CREATE PROCEDURE, FUNCTION, TRIGGER or VIEW takes every token to the end of the
            // batch, and statements before it still run. SQL Server rejects such a batch with
            // error 111 unless the CREATE comes first.
            if ((u == "CREATE" || u == "ALTER") && t.Skip(i + 1).Take(3).Any(x => x.Is("PROC") || x.Is("PROCEDURE") || x.Is("FUNCTION") || x.Is("TRIGGER") || x.Is("VIEW"))) i = t.Count;
            else i = End(t, i + 1, u);
            return new Stmt { T = t.GetRange(from, i - from) };
        }

        Block ParseBlock(List<Tok> t, ref int i, string kind)
        {
            var b = new Block();
            while (true)
            {
                while (i < t.Count && t[i].Is(";")) i++;
                if (i >= t.Count) return b;
                if (t[i].Is("END")) { i++; if (kind != null && i < t.Count && t[i].Is(kind)) i++; return b; }
                var n = ParseOne(t, ref i, "END"); if (n != null) b.Body.Add(n);
            }
        }

        // index where the statement that starts before `i` (head word `head`) ends
        static int End(List<Tok> t, int i, string head)
        {
            int depth = 0, cases = 0; bool seen = false;
            for (; i < t.Count; i++)
            {
                var k = t[i];
                if (k.Is("(")) { depth++; continue; }
                if (k.Is(")")) { depth--; continue; }
                if (depth > 0) continue;
                if (k.Is(";")) return i;
                string u = k.U; if (u == null) continue;
                if (u == "CASE") { cases++; continue; }
                if (u == "END") { if (cases > 0) { cases--; continue; } return i; }
                if (u == "VALUES") seen = true;
                if (cases > 0 || !Starters.Contains(u)) continue;
                string prev = i > 0 ? t[i - 1].U : null;
                if (head == "GRANT" || head == "DENY" || head == "REVOKE") { if (u == "GRANT" || u == "DENY" || u == "REVOKE") return i; continue; }
                if (head == "ALTER" && (u == "DROP" || u == "SET" || u == "ALTER")) continue;
                if (prev == "ON" && (u == "DELETE" || u == "UPDATE") || prev == "WITH" && u == "ROLLBACK") continue;
                if (u == "SELECT" && (prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT" || prev == "FOR" || ((head == "INSERT" || head == "WITH") && !seen))) { seen = true; continue; }
                if (u == "EXEC" || u == "EXECUTE") { if (head == "INSERT" && !seen) { seen = true; continue; } }
                if (u == "SET" && head == "UPDATE" && !seen) { seen = true; continue; }
                if (u == "INSERT" && head == "MERGE" || u == "UPDATE" && head == "MERGE" || u == "DELETE" && head == "MERGE") continue;
                if (u == "BEGIN" && head == "BEGIN") continue;
                return i;
            }
            return i;
        }

        // ---------- execution ----------
        void Run(IEnumerable<Node> nodes) { foreach (var n in nodes) Run(n); }

        void Run(Node n)
        {
            switch (n)
            {
                case Block b: Run(b.Body); break;
                case IfNode f:
                    if (!f.Loop) { if (Cond(f.Cond)) { if (f.Then != null) Run(f.Then); } else if (f.Else != null) Run(f.Else); break; }
                    while (Cond(f.Cond))
                    {
                        try { if (f.Then != null) Run(f.Then); }
                        catch (LoopSignal l) { if (l.Break) break; }
                    }
                    break;
                case TryNode tn:
                    {
                        var saved = pending; var mark = tw.Buffer.Length;
                        try { Run(tn.Try); }
                        catch (Exception ex) when (!(ex is ReturnSignal || ex is LoopSignal))
                        {
                            // Result sets and messages already written inside the TRY block are
                            // cut from the buffer, so the client never sees them; SQL Server sends
                            // them before the CATCH block runs. Only the message and number are
                            // kept for the CATCH block.
                            tw.Buffer.SetLength(mark); tw.Buffer.Position = mark; pending = saved;
                            var (number, msg, _) = Describe(ex);
                            vars["@__error_message"] = new Var { Value = msg, Type = NpgsqlDbType.Citext };
                            vars["@__error_number"] = new Var { Value = number, Type = NpgsqlDbType.Integer };
                            Run(tn.Catch);
                        }
                        break;
                    }
                case Stmt s: Statement(s.T); break;
            }
        }

        bool Cond(List<Tok> cond)
        {
            string sql = "SELECT CASE WHEN " + Tr(cond, out var tr) + " THEN 1 ELSE 0 END";
            using (var c = Command(sql, tr)) return Convert.ToInt32(InTx(() => c.ExecuteScalar())) == 1;
        }

        string Tr(List<Tok> t, out Translator tr)
        {
            // ERROR_MESSAGE() / ERROR_NUMBER() inside CATCH read the caught error
            for (int i = 0; i + 2 < t.Count; i++)
                if ((t[i].Is("ERROR_MESSAGE") || t[i].Is("ERROR_NUMBER")) && t[i + 1].Is("(") && t[i + 2].Is(")"))
                { t = new List<Tok>(t); t[i] = new Tok { Kind = K.Var, Text = "@__" + t[i].Text.ToLowerInvariant() }; t.RemoveRange(i + 1, 2); }
            return Translator.Run(t, out tr, tableVars);
        }

        NpgsqlCommand Command(string sql, Translator tr)
        {
            if (Trace) Console.WriteLine("pg> " + sql);
            var c = new NpgsqlCommand(sql, pg, tx);
            if (tr != null) foreach (var name in tr.Vars) c.Parameters.Add(Param(name));
            return c;
        }

        NpgsqlParameter Param(string name)
        {
            // @@TRANCOUNT is only ever 0 or 1 here, however many BEGIN TRANSACTION statements ran,
            // unlike SQL Server's nesting count.
            if (name == "@__rowcount" || name == "@__trancount") return new NpgsqlParameter(name.Substring(1), NpgsqlDbType.Integer) { Value = name == "@__rowcount" ? (object)(int)rowcount : tx == null ? 0 : 1 };
            if (!vars.TryGetValue(name, out var v)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
            return new NpgsqlParameter(name.Substring(1), v.Type) { Value = v.Value ?? DBNull.Value };
        }

        long rowcount;

        object Eval(List<Tok> t, Var target = null)
        {
            string e = Tr(t, out var tr);
            if (target != null) e = "CAST((" + e + ") AS " + PgTypeName(target.Type) + ")";
            var c = Command("SELECT " + e, tr);
            using (c) { var v = InTx(() => c.ExecuteScalar()); return v == DBNull.Value ? null : v; }
        }

        T InTx<T>(Func<T> f)
        {
            if (tx == null) return f();
            using (var s = new NpgsqlCommand("SAVEPOINT __s", pg, tx)) s.ExecuteNonQuery();
            try { var r = f(); using (var s = new NpgsqlCommand("RELEASE SAVEPOINT __s", pg, tx)) s.ExecuteNonQuery(); return r; }
            catch { using (var s = new NpgsqlCommand("ROLLBACK TO SAVEPOINT __s", pg, tx)) s.ExecuteNonQuery(); throw; }
        }

        void Statement(List<Tok> t)
        {
            string u = t[0].U, u1 = t.Count > 1 ? t[1].U : null;
            switch (u)
            {
                case "DECLARE": Declare(t); return;
                case "SET":
                    if (t.Count > 2 && t[1].Kind == K.Var)
                    {
                        var v = Lookup(t[1].Text);
                        var expr = t.GetRange(3, t.Count - 3);
                        if (t[2].Is("+=") || t[2].Is("-=")) expr.InsertRange(0, new[] { t[1], new Tok { Kind = K.Op, Text = t[2].Text.Substring(0, 1) }, new Tok { Kind = K.Op, Text = "(" } });
                        if (t[2].Is("+=") || t[2].Is("-=")) expr.Add(new Tok { Kind = K.Op, Text = ")" });
                        v.Value = Eval(expr, v); return;
                    }
                    if (u1 == "NOCOUNT") nocount = t[2].Is("ON");
                    if (u1 == "IDENTITY_INSERT" && t.Last().Is("OFF"))
                        using (var c = new NpgsqlCommand("SELECT sys.identity_resync(@t)", pg, tx)) { c.Parameters.AddWithValue("t", Translator.Run(t.GetRange(2, t.Count - 3), out _)); InTx(() => c.ExecuteScalar()); }
                    // Every other SET option, such as XACT_ABORT, ANSI_NULLS or TRANSACTION
                    // ISOLATION LEVEL, is accepted and ignored, so SET XACT_ABORT ON does not make
                    // an error roll back the transaction as it would in SQL Server.
                    return;
                case "PRINT": Flush(); tw.Message(false, 0, TdsType.Text(Eval(t.GetRange(1, t.Count - 1)))); return;
                case "RETURN": throw new ReturnSignal { Value = t.Count > 1 ? Eval(t.GetRange(1, t.Count - 1)) : 0 };
                case "BREAK": case "CONTINUE": throw new LoopSignal { Break = u == "BREAK" };
                // USE does not change the session's database, and GRANT, DENY and REVOKE change no
                // permissions. All of them succeed without effect, unlike in SQL Server.
                case "USE": case "GRANT": case "DENY": case "REVOKE": case "DEALLOCATE": return;
                case "RAISERROR":
                    {
                        int close = t.FindLastIndex(x => x.Is(")"));
                        var a = SplitArgs(t, 2, close < 0 ? t.Count : close);
                        string msg = TdsType.Text(Eval(a[0])); int sev = a.Count > 1 ? Convert.ToInt32(Eval(a[1])) : 16;
                        // Each %-placeholder, from the fourth argument on, is replaced by the
                        // whole text of the next argument, and the state argument is skipped.
                        // Width, precision and flags in the placeholder are dropped, though SQL
                        // Server applies them. WITH options after the closing parenthesis, such as
                        // NOWAIT or LOG, are not read.
                        for (int i = 3; i < a.Count; i++) { int at = msg.IndexOf('%'); if (at < 0) break; int e = at + 1; while (e < msg.Length && !char.IsLetter(msg[e])) e++; msg = msg.Substring(0, at) + TdsType.Text(Eval(a[i])) + msg.Substring(Math.Min(e + 1, msg.Length)); }
                        if (sev <= 10) { Flush(); tw.Message(false, 50000, msg); return; }
                        throw new SqlError(50000, msg, (byte)sev);
                    }
                case "THROW":
                    {
                        // A bare THROW raises the caught number and message again, but always at
                        // severity 16; SQL Server keeps the original severity and state. Before
                        // any error has been caught in the batch, it raises 50000 with an empty
                        // message instead of SQL Server's error 10704.
                        if (t.Count == 1) throw new SqlError(Convert.ToInt32(vars.TryGetValue("@__error_number", out var n) ? n.Value : 50000), vars.TryGetValue("@__error_message", out var m) ? (string)m.Value : "");
                        var a = SplitArgs(t, 1, t.Count);
                        // The state argument is not read.
                        throw new SqlError(Convert.ToInt32(Eval(a[0])), TdsType.Text(Eval(a[1])));
                    }
                case "BEGIN": Begin(tw); return;
                // A COMMIT with no open transaction is skipped silently here, while SQL Server
                // raises error 3902.
                case "COMMIT": if (tx != null) Commit(tw); return;
                case "ROLLBACK": Rollback(tw); return;
                // SAVE TRANSACTION sets no savepoint. A later ROLLBACK TRANSACTION with that name
                // ends the whole transaction, where SQL Server would undo only the work after the
                // savepoint.
                case "SAVE": return;
                case "EXEC": case "EXECUTE": Exec(t); return;
                case "INSERT":
                    {
                        // INSERT INTO t EXEC f: the rows of a set-returning routine (e.g. xp_fixeddrives)
                        int ex = t.FindIndex(x => x.Is("EXEC") || x.Is("EXECUTE"));
                        if (ex > 0) { var d = t.Take(ex).ToList(); d.Add(new Tok { Kind = K.Word, Text = "SELECT * FROM" }); d.AddRange(t.Skip(ex + 1)); if (!d.Last().Is(")")) d.Add(new Tok { Kind = K.Raw, Text = "()" }); t = d; }
                        break;
                    }
                case "BACKUP": case "RESTORE": BackupRestore(t, u == "BACKUP"); return;
                case "SELECT":
                    {
                        int i = 1; if (t[i].Is("DISTINCT")) i++;
                        if (t[i].Is("TOP")) i += t[i + 1].Is("(") ? 4 : 2;
                        if (t[i].Kind == K.Var && t.Count > i + 1 && t[i + 1].Is("=")) { SelectAssign(t, i); return; }
                        break;
                    }
                case "CREATE": case "ALTER": case "DROP":
                    if (u1 == "DATABASE")
                    {
                        if (tx != null) throw new SqlError(226, u + " DATABASE statement not allowed within multi-statement transaction.");
                        string db = DbName(t[2]);
                        int opt = t.FindIndex(x => x.Is("COLLATE") || x.Is("RECOVERY"));
                        if (u == "CREATE") Sql("CREATE DATABASE \"" + db + "\"", null);
                        else if (u == "DROP") Sql("DROP DATABASE \"" + db + "\" WITH (FORCE)", null);
                        int to = t.FindIndex(x => x.Is("MODIFY")) + 3;
                        if (u == "ALTER" && to > 2 && to < t.Count)
                        {
                            // ALTER DATABASE x MODIFY NAME = y: the other sessions on x are ended first, as PostgreSQL renames only an unused database
                            NpgsqlConnection.ClearAllPools();
                            // SQL Server fails the rename with error 5030 when it cannot lock the
                            // database exclusively. Here other connections are cut off, and the
                            // rename is retried up to 50 times, 100 ms apart, while PostgreSQL
                            // still reports the database in use.
                            for (int n = 0; ; n++)
                                try
                                {
                                    using (var c = new NpgsqlCommand("SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = @d AND pid <> pg_backend_pid()", pg)) { c.Parameters.AddWithValue("d", db); c.ExecuteNonQuery(); }
                                    Sql("ALTER DATABASE \"" + db + "\" RENAME TO \"" + DbName(t[to]) + "\"", null);
                                    using (var c = new NpgsqlConnection(Program.PgConnectionString + ";Database=" + DbName(t[to]) + ";Search Path=dbo,sys,public")) { c.Open(); c.ReloadTypes(); }
                                    break;
                                }
                                catch (PostgresException e) when (e.SqlState == "55006" && n < 50) { Thread.Sleep(100); }
                        }
                        // Only the first COLLATE or RECOVERY option in the statement is passed on.
                        // Every other database option is ignored.
                        if (opt > 0 && opt + 1 < t.Count)
                            using (var c = new NpgsqlCommand("SELECT sys.set_database_option(@d, @k, @v)", pg)) { c.Parameters.AddWithValue("d", db); c.Parameters.AddWithValue("k", t[opt].Text.ToLowerInvariant()); c.Parameters.AddWithValue("v", t[opt].Is("RECOVERY") ? t[opt + 1].Text.ToUpperInvariant() : t[opt + 1].Text); c.ExecuteNonQuery(); }
                        return;
                    }
                    if (t.Any(x => x.Kind == K.Raw)) { Sql(string.Join(" ", t.Select(x => x.Kind == K.Str ? "'" + x.Text.Replace("'", "''") + "'" : x.Text)), null); Translator.Run(t, out var rt); RememberNames(rt); return; }
                    if (u == "DROP" && (u1 == "VIEW" || u1 == "FUNCTION" || u1 == "TRIGGER"))
                        using (var c = new NpgsqlCommand("DELETE FROM sys.tsql_modules WHERE name = @n::citext", pg, tx)) { c.Parameters.AddWithValue("n", t.Last(x => x.IsName).Text); InTx(() => c.ExecuteNonQuery()); }
                    if (u == "DROP" && (u1 == "PROCEDURE" || u1 == "PROC") && DropProc(t)) return;
                    if (u == "DROP" && (u1 == "PROCEDURE" || u1 == "PROC" || u1 == "FUNCTION")) { var d = new List<Tok>(t); d[1] = new Tok { Kind = K.Word, Text = "ROUTINE" }; t = d; }
                    if (u == "ALTER" && u1 == "VIEW") { var d = new List<Tok>(t); d[0] = new Tok { Kind = K.Word, Text = "CREATE OR REPLACE" }; t = d; }
                    if ((u == "CREATE" || u == "ALTER") && t.Skip(1).Take(3).Any(x => x.Is("PROC") || x.Is("PROCEDURE"))) { CreateProc(t, u == "ALTER" || t[1].Is("OR")); return; }
                    if ((u == "CREATE" || u == "ALTER") && t.Skip(1).Take(3).Any(x => x.Is("FUNCTION"))) { CreateFunction(t, u == "ALTER" || t[1].Is("OR")); Module(t, "FUNCTION"); return; }
                    if ((u == "CREATE" || u == "ALTER") && t.Skip(1).Take(3).Any(x => x.Is("TRIGGER"))) { CreateTrigger(t, u == "ALTER" || t[1].Is("OR")); Module(t, "TRIGGER"); return; }
                    if (u == "DROP" && u1 == "TRIGGER") { DropTrigger(t); return; }
                    if (u == "CREATE" && u1 == "TYPE" && t.Count > 4 && t.FindIndex(x => x.Is("FROM")) is int from && from > 0)
                    {
                        // alias type: CREATE TYPE name FROM base [NOT NULL] -> a domain
                        var d = new List<Tok> { new Tok { Kind = K.Word, Text = "CREATE DOMAIN" } }; d.AddRange(t.GetRange(2, from - 2)); d.Add(new Tok { Kind = K.Word, Text = "AS" });
                        var rest = t.Skip(from + 1).ToList(); int close = rest.Count > 1 && rest[1].Is("(") ? rest.FindIndex(x => x.Is(")")) : 0;
                        d.Add(new Tok { Kind = K.Raw, Text = Translator.MapType(rest[0].Text, close > 0 ? string.Concat(rest.Skip(1).Take(close).Select(x => x.Text)) : "") + (rest.Any(x => x.Is("NOT")) ? " NOT NULL" : "") }); t = d;
                    }
                    break;
            }
            string sql = Tr(t, out var tr);
            Sql(sql, tr, t);
            if (u == "CREATE" || u == "ALTER") { RememberNames(tr); if (u1 == "VIEW" || (u1 == "OR" && t.Count > 3 && t[3].Is("VIEW"))) Module(t, "VIEW"); }
        }

        /// <summary>Keeps the T-SQL text of a view, function or trigger for OBJECT_DEFINITION.</summary>
        void Module(List<Tok> t, string kind)
        {
            int i = t.FindIndex(x => x.Is(kind)) + 1;
            while (i + 2 < t.Count && t[i + 1].Is(".")) i += 2;
            // The definition is rebuilt from tokens, so spacing, line breaks and an OR ALTER in
            // the head are lost, and string literals become N'...'. SQL Server keeps the text as
            // written.
            var sb = new StringBuilder("CREATE " + kind); Tok prev = t[t.FindIndex(y => y.Is(kind))];
            foreach (var x in t.Skip(t.FindIndex(y => y.Is(kind)) + 1))
            {
                if (!(x.Is(".") || x.Is(",") || x.Is(")") || prev.Is(".") || prev.Is("(") || (x.Is("(") && prev.IsName && !new[] { "AS", "RETURN", "IN", "VALUES", "AND", "OR", "ON", "EXISTS", "WHERE", "RETURNS", "TABLE" }.Contains(prev.U)))) sb.Append(' ');
                sb.Append(x.Kind == K.Str ? "N'" + x.Text.Replace("'", "''") + "'" : x.Kind == K.Id ? "[" + x.Text.Replace("]", "]]") + "]" : x.Text); prev = x;
            }
            string text = sb.ToString();
            using (var c = new NpgsqlCommand("INSERT INTO sys.tsql_modules(name, definition) VALUES (@n, @d) ON CONFLICT (name) DO UPDATE SET definition = excluded.definition", pg, tx))
            { c.Parameters.AddWithValue("n", t[i].Text); c.Parameters.AddWithValue("d", text); InTx(() => c.ExecuteNonQuery()); }
        }

        /// <summary>CREATE TRIGGER name ON table AFTER|FOR INSERT, UPDATE, DELETE AS body: a PL/pgSQL statement trigger per event whose
        /// transition tables are named inserted and deleted (the one an event lacks is an empty temporary table); the triggers after the first get the name name$event.</summary>
        void CreateTrigger(List<Tok> t, bool replace)
        {
            int i = t.FindIndex(x => x.Is("TRIGGER")) + 1;
            while (i + 2 < t.Count && t[i + 1].Is(".")) i += 2;
            string name = t[i].Text; int on = i + 1, at = t.FindIndex(on, x => x.Is("AFTER") || x.Is("FOR") || x.Is("INSTEAD")), asAt = t.FindIndex(at, x => x.Is("AS"));
            if (!t[on].Is("ON") || at < 0 || asAt < 0) throw new SqlError(102, "Incorrect syntax near the trigger's head.");
            if (t[at].Is("INSTEAD")) throw new SqlError(50000, "INSTEAD OF triggers are not supported by the stand-in.");
            string table = Translator.Run(t.GetRange(on + 1, at - on - 1), out _), fn = "dbo.\"tr$" + name.ToLowerInvariant() + "\"";
            var events = t.GetRange(at + 1, asAt - at - 1).Where(x => x.Is("INSERT") || x.Is("UPDATE") || x.Is("DELETE")).Select(x => x.U).ToList();
            var decls = new List<string>();
            string body = PlBody(Parse(t.GetRange(asAt + 1, t.Count - asAt - 1)), decls);
            if (replace) DropTrigger(new List<Tok> { new Tok { Kind = K.Word, Text = "EXISTS" }, t[i] });
            Sql("CREATE OR REPLACE FUNCTION " + fn + "() RETURNS trigger LANGUAGE plpgsql AS $tsql$" + (decls.Count > 0 ? " DECLARE " + string.Join(" ", decls) : "") + " BEGIN"
                + " IF TG_OP = 'INSERT' THEN CREATE TEMP TABLE IF NOT EXISTS deleted ON COMMIT DROP AS SELECT * FROM " + table + " LIMIT 0; END IF;"
                + " IF TG_OP = 'DELETE' THEN CREATE TEMP TABLE IF NOT EXISTS inserted ON COMMIT DROP AS SELECT * FROM " + table + " LIMIT 0; END IF; " + body + " RETURN NULL; END $tsql$", null);
            for (int k = 0; k < events.Count; k++)
                Sql("CREATE TRIGGER \"" + (k == 0 ? name : name + "$" + events[k].ToLowerInvariant()).Replace("\"", "\"\"") + "\" AFTER " + events[k] + " ON " + table
                    + (events[k] == "DELETE" ? " REFERENCING OLD TABLE AS deleted" : events[k] == "UPDATE" ? " REFERENCING NEW TABLE AS inserted OLD TABLE AS deleted" : " REFERENCING NEW TABLE AS inserted")
                    + " FOR EACH STATEMENT EXECUTE FUNCTION " + fn + "()", null);
        }

        void DropTrigger(List<Tok> t)
        {
            var name = t.Last(x => x.IsName).Text;
            using (var c = new NpgsqlCommand("SELECT string_agg(format('DROP TRIGGER %I ON %s', tgname, tgrelid::regclass), '; ') FROM pg_trigger WHERE NOT tgisinternal AND (lower(tgname) = lower(@n) OR lower(tgname) LIKE lower(@n) || '$%')", pg, tx))
            {
                c.Parameters.AddWithValue("n", name);
                if (InTx(() => c.ExecuteScalar()) is string drop) Sql(drop, null);
                else if (!t.Any(x => x.Is("EXISTS"))) throw new SqlError(3701, "Cannot drop the trigger '" + name + "', because it does not exist or you do not have permission.");
            }
        }

        void RememberNames(Translator tr)
        {
            var names = tr.Names.Values.Where(x => x != x.ToLowerInvariant()).ToArray();
            if (names.Length == 0) return;
            using (var c = new NpgsqlCommand("SELECT sys.remember_names(@n)", pg, tx)) { c.Parameters.AddWithValue("n", names); c.ExecuteNonQuery(); }
        }

        static List<List<Tok>> SplitArgs(List<Tok> t, int from, int to)
        {
            var res = new List<List<Tok>>(); int d = 0, st = from;
            for (int i = from; i < to; i++)
            {
                if (t[i].Is("(")) d++; else if (t[i].Is(")")) d--;
                else if (d == 0 && t[i].Is(",")) { res.Add(t.GetRange(st, i - st)); st = i + 1; }
            }
            if (to > st) res.Add(t.GetRange(st, to - st));
            return res;
        }

        Var Lookup(string name)
        {
            if (!vars.TryGetValue(name.ToLowerInvariant(), out var v)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
            return v;
        }

        void Declare(List<Tok> t)
        {
            foreach (var d in SplitArgs(t, 1, t.Count))
            {
                if (d.Count < 2 || d[0].Kind != K.Var) continue;
                int ti = d[1].Is("AS") ? 2 : 1;
                if (d[ti].Is("TABLE"))
                {
                    string tn = d[0].Text.ToLowerInvariant();
                    var def = new List<Tok> { new Tok { Kind = K.Word, Text = "CREATE TEMP TABLE" }, new Tok { Kind = K.Id, Text = tn } };
                    def.AddRange(d.Skip(ti + 1));
                    // A table variable becomes a temporary table created inside any open
                    // transaction, so a ROLLBACK undoes its rows and even its creation. SQL Server
                    // table variables are untouched by rollback.
                    Sql(Tr(def, out var dtr), dtr); tableVars.Add(tn);
                    continue;
                }
                // Declared length, precision and scale are dropped. NVARCHAR(5) becomes citext, so
                // a longer assigned string is not cut to 5 characters as SQL Server cuts it, and
                // DECIMAL(10,2) values are not rounded. TIME, DATETIMEOFFSET and other unlisted
                // types also become citext.
                var v = new Var { Type = NpgTypeFromName(d[ti].Text) };
                vars[d[0].Text.ToLowerInvariant()] = v;
                int eq = d.FindIndex(x => x.Is("="));
                if (eq > 0) v.Value = Eval(d.GetRange(eq + 1, d.Count - eq - 1), v);
            }
        }

        void SelectAssign(List<Tok> t, int at)
        {
            int end = End(t, at, "SELECT"), d = 0, fromAt = t.Count;
            for (int i = at; i < t.Count; i++)
            {
                if (t[i].Is("(")) d++; else if (t[i].Is(")")) d--;
                else if (d == 0 && (t[i].Is("FROM") || t[i].Is("WHERE") || t[i].Is("ORDER") || t[i].Is("GROUP"))) { fromAt = i; break; }
            }
            var items = SplitArgs(t, at, fromAt);
            var targets = new List<Var>();
            var q = new List<Tok>(t.Take(at));
            foreach (var it in items)
            {
                var v = Lookup(it[0].Text); targets.Add(v);
                if (q.Count > at) q.Add(new Tok { Kind = K.Op, Text = "," });
                q.Add(new Tok { Kind = K.Word, Text = "CAST" }); q.Add(new Tok { Kind = K.Op, Text = "(" }); q.Add(new Tok { Kind = K.Op, Text = "(" });
                q.AddRange(it.Skip(2));
                q.Add(new Tok { Kind = K.Op, Text = ")" }); q.Add(new Tok { Kind = K.Word, Text = "AS" }); q.Add(new Tok { Kind = K.Word, Text = "\u0001" + PgTypeName(v.Type) }); q.Add(new Tok { Kind = K.Op, Text = ")" });
            }
            q.AddRange(t.Skip(fromAt));
            string sql = Tr(q, out var tr).Replace("\u0001", "");
            var c = Command(sql, tr);
            using (c) InTx(() =>
            {
                using (var r = c.ExecuteReader())
                {
                    long n = 0;
                    while (r.Read()) { n++; for (int i = 0; i < targets.Count; i++) targets[i].Value = r.IsDBNull(i) ? null : r.GetValue(i); }
                    rowcount = n; return 0;
                }
            });
        }

        void Exec(List<Tok> t)
        {
            int i = 1;
            if (i < t.Count && t[i].Is("("))
            {
                // EXEC ('sql' + ...) / EXEC (@sql)
                var saved = vars; string code = TdsType.Text(Eval(t.GetRange(i, t.Count - i)));
                vars = new Dictionary<string, Var>(); try { Run(Parse(Lexer.Lex(code))); } finally { vars = saved; }
                return;
            }
            Var ret = null;
            if (t[i].Kind == K.Var && t[i + 1].Is("=")) { ret = Lookup(t[i].Text); i += 2; }
            var name = new StringBuilder();
            while (i < t.Count && (t[i].IsName || t[i].Is("."))) name.Append(t[i++].Text);
            if (name.ToString().Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var a = SplitArgs(t, i, t.Count);
                string code = TdsType.Text(Eval(a[0]));
                var inner = new Dictionary<string, Var>();
                foreach (var arg in a.Skip(2))
                {
                    var v = new Var(); var src = arg.Count > 2 && arg[1].Is("=") ? arg.Skip(2).ToList() : arg;
                    // The parameter-definition argument is skipped, and each parameter is typed
                    // from its value. Values of OUTPUT parameters are never copied back to the
                    // caller's variables, unlike in SQL Server.
                    v.Value = Eval(src.Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList()); v.Type = TypeOfValue(v.Value);
                    inner[arg[0].Text.ToLowerInvariant()] = v;
                }
                var saved = vars; vars = inner; try { Run(Parse(Lexer.Lex(code))); } finally { vars = saved; }
                return;
            }
            var args = new List<(string, Var)>();
            var outMap = new List<(Var inner, Var outer)>();
            foreach (var a in SplitArgs(t, i, t.Count))
            {
                string pname = null; var e = a;
                if (a.Count > 2 && a[0].Kind == K.Var && a[1].Is("=")) { pname = a[0].Text; e = a.Skip(2).ToList(); }
                bool output = e.Count > 1 && (e[e.Count - 1].Is("OUTPUT") || e[e.Count - 1].Is("OUT"));
                if (output) e = e.Take(e.Count - 1).ToList();
                if (e.Count == 1 && e[0].Is("DEFAULT")) continue;
                Var v;
                if (e.Count == 1 && e[0].Kind == K.Var && !e[0].Text.StartsWith("@@")) { var outer = Lookup(e[0].Text); v = new Var { Value = outer.Value, Type = outer.Type, Output = output }; if (output) outMap.Add((v, outer)); }
                else { var val = Eval(e); v = new Var { Value = val, Type = TypeOfValue(val) }; }
                args.Add((pname, v));
            }
            int status = CallProcedure(name.ToString(), args);
            foreach (var (inner, outer) in outMap) outer.Value = inner.Value;
            if (ret != null) ret.Value = status;
        }

        /// <summary>Calls a routine by T-SQL name: a PostgreSQL procedure through CALL, a function through SELECT * FROM.</summary>
        int CallProcedure(string name, List<(string name, Var v)> args)
        {
            var parts = Lexer.Lex(name).Where(x => x.IsName).Select(x => x.Text.ToLowerInvariant()).ToList();
            string bare = parts.Last(), schema = parts.Count > 1 ? parts[parts.Count - 2] : null;
            string def;
            using (var c = new NpgsqlCommand("SELECT definition FROM sys.tsql_procs WHERE name = @n::citext", pg, tx)) { c.Parameters.AddWithValue("n", bare); def = c.ExecuteScalar() as string; }
            if (def != null) return RunProc(def, args);
            char kind; bool set; string[] argNames, modes; string rettype, nsp; bool[] tiny;
            using (var c = new NpgsqlCommand(@"SELECT p.prokind, p.proretset, coalesce(p.proargnames, '{}'), coalesce(p.proargmodes::text[], array_fill('i'::text, ARRAY[p.pronargs])), p.prorettype::regtype::text, n.nspname,
                coalesce((SELECT array_agg(a.atttypid = to_regtype('tinyint') ORDER BY a.attnum) FROM pg_attribute a JOIN pg_type ty ON a.attrelid = ty.typrelid WHERE ty.oid = p.prorettype AND a.attnum > 0 AND NOT a.attisdropped),
                  (SELECT array_agg(x.t = to_regtype('tinyint') ORDER BY x.o) FROM unnest(p.proallargtypes, p.proargmodes) WITH ORDINALITY AS x(t, m, o) WHERE x.m = 't'), '{}')
                FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE p.proname = @n AND (@s IS NULL OR n.nspname = @s) AND n.nspname NOT IN ('pg_catalog', 'information_schema')
                ORDER BY n.nspname = 'dbo' DESC LIMIT 1", pg, tx))
            {
                c.Parameters.AddWithValue("n", bare); c.Parameters.AddWithValue("s", NpgsqlDbType.Text, (object)schema ?? DBNull.Value);
                using (var r = c.ExecuteReader())
                {
                    if (!r.Read()) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
                    kind = r.GetChar(0); set = r.GetBoolean(1); argNames = (string[])r.GetValue(2); modes = (string[])r.GetValue(3); rettype = r.GetString(4); nsp = r.GetString(5); tiny = (bool[])r.GetValue(6);
                }
            }
            var call = new List<string>(); var cmd = new NpgsqlCommand { Connection = pg, Transaction = tx };
            int pos = 0, pi = 0; var outs = new Dictionary<string, Var>(); bool hasOut = false, table = modes.Contains("t");
            for (int k = 0; k < modes.Length; k++)
            {
                string m = modes[k], an = k < argNames.Length ? argNames[k] : "";
                if (m == "t") continue;
                var sup = args.FirstOrDefault(a => a.name != null && a.name.TrimStart('@').Equals(an, StringComparison.OrdinalIgnoreCase));
                if (sup.v == null && pos < args.Count && args[pos].name == null) sup = args[pos];
                if (args.Count > pos && args[pos].name == null && sup.v == args[pos].v) pos++;
                if (m == "o" || m == "b") { hasOut = true; if (sup.v != null) outs[an.ToLowerInvariant()] = sup.v; }
                if (m == "o" && kind != 'p') continue;
                string arg = an == "" ? "" : "\"" + an + "\" => ";
                if (m == "o") { call.Add(arg + "NULL"); continue; }
                if (sup.v == null) continue;
                cmd.Parameters.Add(new NpgsqlParameter("__a" + pi, sup.v.Type) { Value = sup.v.Value ?? DBNull.Value });
                call.Add(arg + "@__a" + pi++);
            }
            string target = "\"" + nsp + "\".\"" + bare + "\"(" + string.Join(", ", call) + ")";
            cmd.CommandText = kind == 'p' ? "CALL " + target : "SELECT * FROM " + target;
            if (Trace) Console.WriteLine("pg> " + cmd.CommandText);
            int status = 0;
            Result res = null;
            using (cmd) InTx(() =>
            {
                using (var r = cmd.ExecuteReader())
                {
                    if (set || table || (!hasOut && rettype != "void" && rettype != "integer" && kind != 'p')) { res = Collect(r, null); return 0; }
                    if (!r.Read()) return 0;
                    for (int k = 0; k < r.FieldCount; k++)
                    {
                        string cn = r.GetName(k).ToLowerInvariant(); object val = r.IsDBNull(k) ? null : r.GetValue(k);
                        if (outs.TryGetValue(cn, out var ov)) ov.Value = val;
                        else if ((cn == "return_value" || cn == "return_status" || (!hasOut && rettype == "integer")) && val != null) status = Convert.ToInt32(val);
                    }
                }
                return 0;
            });
            if (res != null)
            {
                for (int k = 0; k < Math.Min(tiny.Length, res.Cols.Count); k++) if (tiny[k]) res.Cols[k] = new KeyValuePair<string, TdsType>(res.Cols[k].Key, TdsType.Int(1));
                Emit(res);
            }
            return status;
        }

        /// <summary>
        /// Databases are created and looked up under the lowercased name, where SQL Server keeps
        /// the case a database was created with.
        /// </summary>
        string DbName(Tok k) => (k.Kind == K.Var ? TdsType.Text(Lookup(k.Text).Value) : k.Text).ToLowerInvariant();

        /// <summary>BACKUP DATABASE x TO DISK = path / RESTORE DATABASE x FROM DISK = path [WITH REPLACE]: pg_dump and pg_restore.</summary>
        void BackupRestore(List<Tok> t, bool backup)
        {
            if (tx != null) throw new SqlError(3021, "Cannot perform a backup or restore operation within a transaction.");
            string db = DbName(t[2]);
            int eq = t.FindIndex(x => x.Is("=")), with = t.FindIndex(x => x.Is("WITH"));
            string path = TdsType.Text(Eval(t.GetRange(eq + 1, (with < 0 ? t.Count : with) - eq - 1))).Replace('\\', '/');
            var b = new NpgsqlConnectionStringBuilder(Program.PgConnectionString);
            string Run(string exe, string args)
            {
                var psi = new System.Diagnostics.ProcessStartInfo(exe, "-h " + b.Host + " -p " + b.Port + " -U " + b.Username + " " + args) { UseShellExecute = false, RedirectStandardError = true };
                psi.EnvironmentVariables["PGPASSWORD"] = b.Password;
                using (var p = System.Diagnostics.Process.Start(psi)) { string err = p.StandardError.ReadToEnd(); p.WaitForExit(); return p.ExitCode == 0 ? null : err; }
            }
            if (backup)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                // The backup file is a pg_dump custom-format archive, not a SQL Server backup; SQL
                // Server cannot restore it.
                string err = Run("pg_dump", "-Fc -f \"" + path + "\" \"" + db + "\"");
                if (err != null) throw new SqlError(3013, "BACKUP DATABASE is terminating abnormally. " + err);
                Flush(); tw.Message(false, 4035, "Processed database '" + db + "' into " + path + ".");
                return;
            }
            if (!File.Exists(path)) throw new SqlError(3201, "Cannot open backup device '" + path + "'. Operating system error 2(The system cannot find the file specified.).");
            bool exists;
            using (var c = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @d", pg)) { c.Parameters.AddWithValue("d", db); exists = Convert.ToInt32(c.ExecuteScalar()) > 0; }
            // Of the WITH options only REPLACE is read; MOVE, NORECOVERY and the others have no
            // effect.
            if (exists && !t.Skip(with < 0 ? t.Count : with).Any(x => x.Is("REPLACE"))) throw new SqlError(3154, "The backup set holds a backup of a database other than the existing '" + db + "' database. RESTORE DATABASE is terminating abnormally.");
            if (exists) Sql("DROP DATABASE \"" + db + "\" WITH (FORCE)", null);
            Sql("CREATE DATABASE \"" + db + "\"", null);
            using (var c = new NpgsqlConnection(Program.PgConnectionString + ";Database=" + db))
            {
                // the dump brings the compatibility layer along, but not its cast int -> boolean that bit defaults rely on
                c.Open();
                using (var cmd = new NpgsqlCommand("UPDATE pg_cast SET castcontext = 'i' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype", c)) cmd.ExecuteNonQuery();
            }
            string rerr = Run("pg_restore", "--no-owner -d \"" + db + "\" \"" + path + "\"");
            var fatal = (rerr ?? "").Split('\n').Where(l => l.Contains("ERROR:") && !l.Contains("already exists")).ToList();
            if (fatal.Count > 0) throw new SqlError(3013, "RESTORE DATABASE is terminating abnormally. " + string.Join(" ", fatal));
        }

        // ---------- T-SQL procedures: kept as text in sys.tsql_procs and run by this interpreter ----------
        static (string name, List<List<Tok>> ps, int body) ProcHead(List<Tok> t)
        {
            int i = 0; while (!(t[i].Is("PROC") || t[i].Is("PROCEDURE"))) i++;
            var name = new List<string>(); i++;
            name.Add(t[i++].Text);
            while (i + 1 < t.Count && t[i].Is(".")) { name.Add(t[i + 1].Text); i += 2; }
            int st = i, d = 0;
            for (; i < t.Count; i++)
            {
                if (t[i].Is("(")) d++; else if (t[i].Is(")")) d--;
                else if (d == 0 && t[i].Is("AS") && !(i > 0 && t[i - 1].Kind == K.Var)) break;
            }
            int end = i; while (end > st && (t[end - 1].Is("RECOMPILE") || t[end - 1].Is("ENCRYPTION") || t[end - 1].Is("WITH") || t[end - 1].Is(","))) end--;
            if (end > st && t[st].Is("(") && t[end - 1].Is(")")) { st++; end--; }
            return (name.Last(), SplitArgs(t, st, end).Where(a => a.Count > 0 && a[0].Kind == K.Var).ToList(), i + 1);
        }

        /// <summary>
        /// Only the head is parsed when a procedure is created, so a fault in the body surfaces
        /// only when the procedure runs, whereas SQL Server rejects a syntax error at CREATE.
        /// </summary>
        void CreateProc(List<Tok> t, bool replace)
        {
            var (name, _, _) = ProcHead(t);
            // The stored text joins tokens with single spaces, writes every string as N'...' and
            // turns CREATE OR ALTER into CREATE PROCEDURE, so the script's own layout is not kept
            // as in SQL Server.
            string text = string.Join(" ", t.Select(x => x.Kind == K.Str ? "N'" + x.Text.Replace("'", "''") + "'" : x.Kind == K.Id ? "[" + x.Text.Replace("]", "]]") + "]" : x.Text));
            text = "CREATE PROCEDURE" + text.Substring(text.IndexOf(t.First(x => x.Is("PROC") || x.Is("PROCEDURE")).Text, StringComparison.Ordinal) + (t.First(x => x.Is("PROC") || x.Is("PROCEDURE")).Text.Length));
            using (var c = new NpgsqlCommand(replace
                ? "INSERT INTO sys.tsql_procs(name, definition) VALUES (@n, @d) ON CONFLICT (name) DO UPDATE SET definition = excluded.definition, modified = now()"
                : "INSERT INTO sys.tsql_procs(name, definition) VALUES (@n, @d)", pg, tx))
            {
                c.Parameters.AddWithValue("n", name); c.Parameters.AddWithValue("d", text);
                try { InTx(() => c.ExecuteNonQuery()); }
                catch (PostgresException e) when (e.SqlState == "23505") { throw new SqlError(2714, "There is already an object named '" + name + "' in the database."); }
            }
        }

        bool DropProc(List<Tok> t)
        {
            // Only the last listed name is looked up, so DROP PROCEDURE a, b removes only b from
            // sys.tsql_procs, whereas SQL Server drops every listed procedure.
            var names = t.Skip(2).Where(x => x.IsName && !x.Is("IF") && !x.Is("EXISTS")).Select(x => x.Text).ToList();
            using (var c = new NpgsqlCommand("DELETE FROM sys.tsql_procs WHERE name = @n::citext", pg, tx))
            {
                c.Parameters.AddWithValue("n", names.Last());
                return c.ExecuteNonQuery() > 0;
            }
        }

        int RunProc(string def, List<(string name, Var v)> args)
        {
            var t = Lexer.Lex(def);
            var (_, ps, body) = ProcHead(t);
            var local = new Dictionary<string, Var>(); var outs = new List<(Var inner, Var outer)>();
            var saved = vars; bool savedNoCount = nocount; int pos = 0;
            for (int k = 0; k < ps.Count; k++)
            {
                var p = ps[k]; string pn = p[0].Text.ToLowerInvariant();
                int ti = p.Count > 1 && p[1].Is("AS") ? 2 : 1;
                var v = new Var { Type = NpgTypeFromName(p[ti].Text), Output = p.Any(x => x.Is("OUTPUT") || x.Is("OUT")) };
                var sup = args.FirstOrDefault(a => a.name != null && a.name.Equals(pn, StringComparison.OrdinalIgnoreCase));
                if (sup.v == null && pos < args.Count && args[pos].name == null) sup = args[pos++];
                if (sup.v != null) { v.Value = Coerce(sup.v.Value, v.Type); if (v.Output) outs.Add((v, sup.v)); }
                else
                {
                    int eq = p.FindIndex(x => x.Is("="));
                    if (eq < 0) throw new SqlError(201, "Procedure or function expects parameter '" + p[0].Text + "', which was not supplied.");
                    vars = local; v.Value = Eval(p.Skip(eq + 1).Where(x => !x.Is("OUTPUT") && !x.Is("OUT") && !x.Is("READONLY")).ToList(), v); vars = saved;
                }
                local[pn] = v;
            }
            int status = 0;
            vars = local;
            try { Run(Parse(t.GetRange(body, t.Count - body))); }
            catch (ReturnSignal r) { status = Convert.ToInt32(r.Value ?? 0); }
            finally { vars = saved; nocount = savedNoCount; }
            foreach (var (inner, outer) in outs) outer.Value = Coerce(inner.Value, outer.Type);
            return status;
        }

        // ---------- T-SQL functions: scalar ones become PL/pgSQL functions, inline table-valued ones SQL functions ----------
        static string Pl(string sql) => Translator.Run(Lexer.Lex(sql), out _, null, true);
        static string Pl(List<Tok> t) => Translator.Run(t, out _, null, true);

        void CreateFunction(List<Tok> t, bool replace)
        {
            int i = t.FindIndex(x => x.Is("FUNCTION")) + 1;
            var name = new List<string> { t[i++].Text };
            while (i + 1 < t.Count && t[i].Is(".")) { name.Add(t[i + 1].Text); i += 2; }
            string qname = (name.Count > 1 ? "\"" + name[name.Count - 2].ToLowerInvariant() + "\"." : "dbo.") + "\"" + name.Last().ToLowerInvariant() + "\"";
            int close = i; int d = 0;
            do { if (t[close].Is("(")) d++; else if (t[close].Is(")")) d--; close++; } while (d > 0 && close < t.Count);
            var ps = new List<string>(); var types = new List<(string, NpgsqlDbType)>();
            foreach (var p in SplitArgs(t, i + 1, close - 1).Where(a => a.Count > 1))
            {
                int ti = p[1].Is("AS") ? 2 : 1; int eq = p.FindIndex(x => x.Is("="));
                string type = Pl(p.GetRange(ti, (eq < 0 ? p.Count : eq) - ti).Where(x => !x.Is("READONLY")).ToList());
                ps.Add("\"" + p[0].Text.ToLowerInvariant() + "\" " + Translator.MapType(type.Split('(')[0].Trim(), type.Contains("(") ? type.Substring(type.IndexOf('(')) : "") + (eq < 0 ? "" : " DEFAULT " + Pl(p.Skip(eq + 1).ToList())));
                types.Add((p[0].Text.ToLowerInvariant(), NpgTypeFromName(p[ti].Text)));
            }
            i = close; if (!t[i].Is("RETURNS")) throw new SqlError(102, "Incorrect syntax near the function's parameter list.");
            int asAt = t.FindIndex(i, x => x.Is("AS"));
            string head = (replace ? "CREATE OR REPLACE FUNCTION " : "CREATE FUNCTION ") + qname + "(" + string.Join(", ", ps) + ")";
            if (replace) using (var c = new NpgsqlCommand("SELECT string_agg(format('DROP FUNCTION %s', p.oid::regprocedure), '; ') FROM pg_proc p WHERE p.proname = @n AND p.pronamespace = to_regnamespace(@s)", pg, tx))
            {
                c.Parameters.AddWithValue("n", name.Last().ToLowerInvariant()); c.Parameters.AddWithValue("s", name.Count > 1 ? name[name.Count - 2].ToLowerInvariant() : "dbo");
                if (c.ExecuteScalar() is string drop) Sql(drop, null);
            }
            string sql;
            if (t[i + 1].Is("TABLE"))
            {
                // inline table-valued: RETURNS TABLE AS RETURN (SELECT ...); the column list comes from running the query once with NULL arguments
                int r = t.FindIndex(asAt, x => x.Is("RETURN")) + 1;
                var q = t.GetRange(r, t.Count - r);
                string select = Translator.Run(q, out var qtr);
                var cols = new List<string>();
                using (var c = new NpgsqlCommand("SELECT * FROM (" + select + ") AS q LIMIT 0", pg, tx))
                {
                    foreach (var v in qtr.Vars) c.Parameters.Add(new NpgsqlParameter(v.Substring(1), types.FirstOrDefault(x => x.Item1 == v).Item2) { Value = DBNull.Value });
                    using (var rd = c.ExecuteReader()) for (int k = 0; k < rd.FieldCount; k++) cols.Add("\"" + (qtr.Names.TryGetValue(rd.GetName(k), out var n) ? n : rd.GetName(k)).ToLowerInvariant() + "\" " + rd.GetDataTypeName(k));
                }
                // a body in standard form records what it reads (for sys.sql_expression_dependencies); sent through EXECUTE as the client splits on ';'
                sql = "DO $do$ BEGIN EXECUTE $q$" + head + " RETURNS TABLE(" + string.Join(", ", cols) + ") LANGUAGE sql STABLE BEGIN ATOMIC SELECT * FROM (" + Pl(q) + ") AS q; END $q$; END $do$";
            }
            else if (t[i + 1].Kind == K.Var)
            {
                // multi-statement table-valued: RETURNS @t TABLE (columns) AS BEGIN ... RETURN END fills a temporary table @t that RETURN hands back
                string tv = "\"" + t[i + 1].Text.ToLowerInvariant() + "\"";
                var cols = SplitArgs(t, i + 4, asAt - 1).Select(c => "\"" + c[0].Text.ToLowerInvariant() + "\" " + Translator.MapType(c[1].Text, c.Count > 2 && c[2].Is("(") ? string.Concat(c.Skip(2).TakeWhile(x => !x.Is(")")).Select(x => x.Text)) + ")" : "")).ToList();
                var decls = new List<string>();
                var body = PlBody(Parse(t.GetRange(asAt + 1, t.Count - asAt - 1)), decls).Replace(" RETURN NULL;", " RETURN QUERY SELECT * FROM " + tv + "; RETURN;");
                sql = head + " RETURNS TABLE(" + string.Join(", ", cols) + ") LANGUAGE plpgsql AS $tsql$ #variable_conflict use_column" + (decls.Count > 0 ? " DECLARE " + string.Join(" ", decls) : "")
                    + " BEGIN CREATE TEMP TABLE IF NOT EXISTS " + tv + " (" + string.Join(", ", cols) + ") ON COMMIT DROP; TRUNCATE " + tv + ";" + body + " END $tsql$";
            }
            else
            {
                int ti = i + 1; string rtype = Translator.MapType(t[ti].Text, ti + 1 < asAt && t[ti + 1].Is("(") ? "(" + string.Concat(t.Skip(ti + 2).TakeWhile(x => !x.Is(")")).Select(x => x.Text)) + ")" : "");
                var decls = new List<string>();
                var body = PlBody(Parse(t.GetRange(asAt + 1, t.Count - asAt - 1)), decls);
                sql = head + " RETURNS " + rtype + " LANGUAGE plpgsql AS $tsql$" + (decls.Count > 0 ? " DECLARE " + string.Join(" ", decls) : "") + " BEGIN " + body + " END $tsql$";
            }
            Sql(sql, null);
            Translator.Run(t.GetRange(0, close), out var ntr); RememberNames(ntr);
        }

        static string PlBody(IEnumerable<Node> nodes, List<string> decls) => string.Concat(nodes.Select(n => PlNode(n, decls)));

        static string PlNode(Node n, List<string> decls)
        {
            switch (n)
            {
                case Block b: return PlBody(b.Body, decls);
                case IfNode f: return f.Loop ? " WHILE " + Pl(f.Cond) + " LOOP" + PlNode(f.Then, decls) + " END LOOP;"
                    : " IF " + Pl(f.Cond) + " THEN" + PlNode(f.Then, decls) + (f.Else != null ? " ELSE" + PlNode(f.Else, decls) : "") + " END IF;";
                case TryNode tn: return " BEGIN" + PlBody(tn.Try.Body, decls) + " EXCEPTION WHEN others THEN NULL;" + PlBody(tn.Catch.Body, decls) + " END;";
            }
            var t = ((Stmt)n).T; string u = t[0].U; var sb = new StringBuilder();
            if (u == "DECLARE")
            {
                foreach (var d in SplitArgs(t, 1, t.Count))
                {
                    int eq = d.FindIndex(x => x.Is("=")), ti = d[1].Is("AS") ? 2 : 1;
                    var type = d.GetRange(ti, (eq < 0 ? d.Count : eq) - ti);
                    decls.Add("\"" + d[0].Text.ToLowerInvariant() + "\" " + Translator.MapType(type[0].Text, type.Count > 1 ? string.Concat(type.Skip(1).Select(x => x.Text)) : "") + ";");
                    if (eq > 0) sb.Append(" \"" + d[0].Text.ToLowerInvariant() + "\" := (" + Pl(d.Skip(eq + 1).ToList()) + ");");
                }
                return sb.ToString();
            }
            if (u == "SET" && t.Count > 2 && t[1].Kind == K.Var)
            {
                string v = "\"" + t[1].Text.ToLowerInvariant() + "\"", e = Pl(t.Skip(3).ToList());
                return " " + v + " := " + (t[2].Is("=") ? "(" + e + ")" : v + " " + t[2].Text[0] + " (" + e + ")") + ";";
            }
            if (u == "SET") return "";
            if (u == "RETURN") return " RETURN " + (t.Count > 1 ? Pl(t.Skip(1).ToList()) : "NULL") + ";";
            if (u == "SELECT")
            {
                int at = 1; if (t[at].Is("TOP")) at += t[at + 1].Is("(") ? 4 : 2;
                if (t[at].Kind == K.Var && t.Count > at + 1 && t[at + 1].Is("="))
                {
                    int d = 0, fromAt = t.Count;
                    for (int k = at; k < t.Count; k++) { if (t[k].Is("(")) d++; else if (t[k].Is(")")) d--; else if (d == 0 && (t[k].Is("FROM") || t[k].Is("WHERE") || t[k].Is("ORDER"))) { fromAt = k; break; } }
                    var items = SplitArgs(t, at, fromAt);
                    var q = new List<Tok>(t.Take(at));
                    foreach (var it in items) { if (q.Count > at) q.Add(new Tok { Kind = K.Op, Text = "," }); q.AddRange(it.Skip(2)); }
                    q.Add(new Tok { Kind = K.Word, Text = "INTO " + string.Join(", ", items.Select(x => "\"" + x[0].Text.ToLowerInvariant() + "\"")) });
                    q.AddRange(t.Skip(fromAt));
                    return " " + Pl(q) + ";";
                }
            }
            return " " + Pl(t) + ";";
        }

        void Sql(string sql, Translator tr, List<Tok> src = null)
        {
            var c = Command(sql, tr); Result res = null;
            using (c) InTx(() =>
            {
                using (var r = c.ExecuteReader())
                {
                    if (r.FieldCount > 0) res = Collect(r, tr);
                    else
                    {
                        rowcount = Math.Max(r.RecordsAffected, 0);
                        string u = src?[0].U;
                        Done(0, u == "INSERT" || u == "UPDATE" || u == "DELETE" || u == "MERGE" ? r.RecordsAffected : -1, (ushort)(u == "INSERT" ? 0xC3 : u == "DELETE" ? 0xC4 : u == "UPDATE" ? 0xC5 : 0xC6));
                    }
                }
                return 0;
            });
            if (res != null) Emit(res);
        }

        class Result { public List<KeyValuePair<string, TdsType>> Cols = new List<KeyValuePair<string, TdsType>>(); public List<object[]> Rows = new List<object[]>(); public List<(int col, uint table, int attnum)> Small = new List<(int, uint, int)>(); public HashSet<int> Aliased = new HashSet<int>(); }

        void Emit(Result res)
        {
            if (res.Small.Count > 0)
            {
                // table columns: smallint of the tinyint domain goes out as tinyint; a name keeps the case its script gave it
                using (var c = new NpgsqlCommand("SELECT attrelid::bigint, attnum::int, atttypid = coalesce(to_regtype('tinyint'), 0), sys.colnm(attrelid, attnum, attname)::text FROM pg_attribute WHERE attrelid = ANY(@t) AND attnum > 0", pg, tx))
                {
                    c.Parameters.AddWithValue("t", res.Small.Select(x => (long)x.table).Distinct().ToArray());
                    var found = new Dictionary<(long, int), (bool, string)>();
                    using (var r = c.ExecuteReader()) while (r.Read()) found[(r.GetInt64(0), r.GetInt32(1))] = (r.GetBoolean(2), r.GetString(3));
                    foreach (var s in res.Small)
                        if (found.TryGetValue((s.table, s.attnum), out var f))
                        {
                            var col = res.Cols[s.col];
                            res.Cols[s.col] = new KeyValuePair<string, TdsType>(!res.Aliased.Contains(s.col) && f.Item2 != f.Item2.ToLowerInvariant() && col.Key.Equals(f.Item2, StringComparison.OrdinalIgnoreCase) ? f.Item2 : col.Key, f.Item1 && col.Value.Type == 0x26 && col.Value.Len == 2 ? TdsType.Int(1) : col.Value);
                        }
                }
            }
            Flush();
            tw.ColMetadata(res.Cols);
            foreach (var row in res.Rows) tw.Row(res.Cols, row);
            rowcount = res.Rows.Count;
            Done(0, res.Rows.Count, 0xC1);
        }

        Result Collect(NpgsqlDataReader r, Translator tr)
        {
            var res = new Result(); var rows = res.Rows; var cols = res.Cols;
            while (r.Read()) { var v = new object[r.FieldCount]; r.GetValues(v); rows.Add(v); }
            var schema = r.GetColumnSchema();
            for (int i = 0; i < r.FieldCount; i++)
            {
                string name = r.GetName(i); if (name == "?column?") name = "";
                if (tr != null && tr.Names.TryGetValue(name, out var orig)) { if (tr.Aliases.Contains(name)) res.Aliased.Add(i); name = orig; }
                var ft = r.GetFieldType(i); TdsType tt;
                int col = i;
                // Column types are reduced to a few TDS types. Every date and timestamp value,
                // including datetimeoffset, is described as datetime, a time value goes out as
                // nvarchar text, and real becomes a 4-byte float. SQL Server would describe date,
                // time and datetimeoffset columns by their own types.
                if (ft == typeof(int)) tt = TdsType.Int(4);
                else if (ft == typeof(short)) tt = TdsType.Int(2);
                else if (ft == typeof(long)) tt = TdsType.Int(8);
                else if (ft == typeof(byte)) tt = TdsType.Int(1);
                else if (ft == typeof(uint)) { tt = TdsType.Int(8); foreach (var row in rows) if (row[i] is uint u) row[i] = (long)u; }
                else if (ft == typeof(bool)) tt = new TdsType { Type = 0x68, Len = 1 };
                else if (ft == typeof(float)) tt = new TdsType { Type = 0x6D, Len = 4 };
                else if (ft == typeof(double)) tt = new TdsType { Type = 0x6D, Len = 8 };
                else if (ft == typeof(DateTime) || ft == typeof(DateTimeOffset)) tt = new TdsType { Type = 0x6F, Len = 8 };
                else if (ft == typeof(Guid)) tt = new TdsType { Type = 0x24, Len = 16 };
                else if (ft == typeof(decimal))
                {
                    int scale = schema[i].NumericScale ?? -1;
                    if (scale < 0 || schema[i].NumericPrecision == null) scale = rows.Select(x => x[col] is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max();
                    // Decimals always go out with precision 38 and a scale of at most 20, not the
                    // declared precision SQL Server reports. A decimal(10,2) column is described
                    // as decimal(38,2).
                    tt = new TdsType { Type = 0x6A, Prec = 38, Scale = (byte)Math.Min(scale, 20) };
                }
                else if (ft == typeof(byte[])) tt = new TdsType { Type = 0xA5, Len = rows.Any(x => x[col] is byte[] b && b.Length > 8000) || r.GetDataTypeName(i) == "bytea" ? 0xFFFF : 8000 };
                else
                {
                    foreach (var row in rows) if (row[i] != null && row[i] != DBNull.Value && !(row[i] is string)) row[i] = row[i] is char[] ca ? new string(ca) : TdsType.Text(row[i]);
                    int max = schema[i].ColumnSize ?? -1;
                    // Columns with a size above 4000 or no size become nvarchar(max) only when
                    // some value is longer than 4000 characters. Otherwise they are described as
                    // nvarchar(4000), even where SQL Server would report nvarchar(max).
                    tt = new TdsType { Type = 0xE7, Len = max > 0 && max <= 4000 ? max * 2 : rows.Any(x => x[col] is string s && s.Length > 4000) ? 0xFFFF : 8000 };
                }
                if (schema[i].TableOID != 0) res.Small.Add((i, schema[i].TableOID, schema[i].ColumnAttributeNumber ?? 0));
                cols.Add(new KeyValuePair<string, TdsType>(name, tt));
            }
            return res;
        }

        // ---------- types ----------
        static NpgsqlDbType NpgType(TdsType t)
        {
            switch (t.Type)
            {
                case 0x30: case 0x34: return NpgsqlDbType.Smallint;
                case 0x38: return NpgsqlDbType.Integer;
                case 0x7F: return NpgsqlDbType.Bigint;
                case 0x26: return t.Len == 8 ? NpgsqlDbType.Bigint : t.Len == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
                case 0x32: case 0x68: return NpgsqlDbType.Boolean;
                case 0x3B: return NpgsqlDbType.Real;
                case 0x3E: case 0x6D: return NpgsqlDbType.Double;
                case 0x6A: case 0x6C: case 0x6E: case 0x3C: case 0x7A: return NpgsqlDbType.Numeric;
                case 0x28: return NpgsqlDbType.Date;
                case 0x29: return NpgsqlDbType.Time;
                case 0x2B: return NpgsqlDbType.TimestampTz;
                case 0x3A: case 0x3D: case 0x6F: case 0x2A: return NpgsqlDbType.Timestamp;
                case 0x24: return NpgsqlDbType.Uuid;
                case 0xA5: case 0xAD: case 0x22: return NpgsqlDbType.Bytea;
                default: return NpgsqlDbType.Citext;
            }
        }

        static TdsType OutType(TdsType t)
        {
            switch (NpgType(t))
            {
                case NpgsqlDbType.Smallint: return TdsType.Int(t.Len == 1 ? 1 : 2);
                case NpgsqlDbType.Integer: return TdsType.Int(4);
                case NpgsqlDbType.Bigint: return TdsType.Int(8);
                case NpgsqlDbType.Boolean: return new TdsType { Type = 0x68, Len = 1 };
                // A real output parameter is returned as an 8-byte float, not as SQL Server's
                // 4-byte real.
                case NpgsqlDbType.Real: case NpgsqlDbType.Double: return new TdsType { Type = 0x6D, Len = 8 };
                case NpgsqlDbType.Numeric: return new TdsType { Type = 0x6A, Prec = (byte)(t.Prec == 0 ? 19 : t.Prec), Scale = t.Type == 0x6A || t.Type == 0x6C ? t.Scale : (byte)4 };
                case NpgsqlDbType.Date: case NpgsqlDbType.Timestamp: case NpgsqlDbType.TimestampTz: return new TdsType { Type = 0x6F, Len = 8 };
                case NpgsqlDbType.Uuid: return new TdsType { Type = 0x24, Len = 16 };
                case NpgsqlDbType.Bytea: return new TdsType { Type = 0xA5, Len = t.Len == 0xFFFF ? 0xFFFF : 8000 };
                default: return new TdsType { Type = 0xE7, Len = t.Len == 0xFFFF || t.Len > 8000 ? 0xFFFF : 8000 };
            }
        }

        static NpgsqlDbType NpgTypeFromName(string n)
        {
            switch (n.ToUpperInvariant())
            {
                case "INT": case "INTEGER": return NpgsqlDbType.Integer;
                case "BIGINT": return NpgsqlDbType.Bigint;
                case "SMALLINT": case "TINYINT": return NpgsqlDbType.Smallint;
                case "BIT": return NpgsqlDbType.Boolean;
                case "DECIMAL": case "NUMERIC": case "MONEY": case "SMALLMONEY": return NpgsqlDbType.Numeric;
                case "FLOAT": return NpgsqlDbType.Double;
                case "REAL": return NpgsqlDbType.Real;
                case "DATETIME": case "DATETIME2": case "SMALLDATETIME": return NpgsqlDbType.Timestamp;
                case "DATE": return NpgsqlDbType.Date;
                case "UNIQUEIDENTIFIER": return NpgsqlDbType.Uuid;
                case "VARBINARY": case "BINARY": case "IMAGE": return NpgsqlDbType.Bytea;
                default: return NpgsqlDbType.Citext;
            }
        }

        static string PgTypeName(NpgsqlDbType t)
        {
            switch (t)
            {
                case NpgsqlDbType.Integer: return "int";
                case NpgsqlDbType.Bigint: return "bigint";
                case NpgsqlDbType.Smallint: return "smallint";
                case NpgsqlDbType.Boolean: return "boolean";
                case NpgsqlDbType.Numeric: return "numeric";
                case NpgsqlDbType.Double: return "double precision";
                case NpgsqlDbType.Real: return "real";
                case NpgsqlDbType.Timestamp: return "timestamp";
                case NpgsqlDbType.TimestampTz: return "timestamptz";
                case NpgsqlDbType.Date: return "date";
                case NpgsqlDbType.Time: return "time";
                case NpgsqlDbType.Uuid: return "uuid";
                case NpgsqlDbType.Bytea: return "bytea";
                default: return "citext";
            }
        }

        static object Coerce(object v, NpgsqlDbType t)
        {
            if (v == null || v == DBNull.Value) return null;
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            switch (t)
            {
                case NpgsqlDbType.Boolean: return v is string s ? s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(v, ci);
                case NpgsqlDbType.Smallint: return Convert.ToInt16(v is bool b1 ? (b1 ? 1 : 0) : v, ci);
                case NpgsqlDbType.Integer: return Convert.ToInt32(v is bool b2 ? (b2 ? 1 : 0) : v, ci);
                case NpgsqlDbType.Bigint: return Convert.ToInt64(v is bool b3 ? (b3 ? 1 : 0) : v, ci);
                case NpgsqlDbType.Numeric: return Convert.ToDecimal(v, ci);
                case NpgsqlDbType.Double: return Convert.ToDouble(v, ci);
                case NpgsqlDbType.Real: return Convert.ToSingle(v, ci);
                case NpgsqlDbType.Timestamp: case NpgsqlDbType.Date: return v is DateTimeOffset o ? o.DateTime : Convert.ToDateTime(v, ci);
                case NpgsqlDbType.Uuid: return v is Guid ? v : Guid.Parse(v.ToString());
                case NpgsqlDbType.Citext: return v is string ? v : TdsType.Text(v);
                default: return v;
            }
        }

        static NpgsqlDbType TypeOfValue(object v) =>
            v is int ? NpgsqlDbType.Integer : v is long ? NpgsqlDbType.Bigint : v is short ? NpgsqlDbType.Smallint : v is bool ? NpgsqlDbType.Boolean : v is decimal ? NpgsqlDbType.Numeric
            : v is double ? NpgsqlDbType.Double : v is float ? NpgsqlDbType.Real : v is DateTime ? NpgsqlDbType.Timestamp : v is Guid ? NpgsqlDbType.Uuid : v is byte[] ? NpgsqlDbType.Bytea : NpgsqlDbType.Citext;
    }
}
