// Part of the SQL Server stand-in: reads T-SQL text into tokens, splits it into statements and rewrites a
// statement's syntax for PostgreSQL (names, literals, TOP, CONVERT, types, T-SQL functions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Lex turns T-SQL text into tokens: words, bracketed or double-quoted names, @ variables, N or
    /// plain strings, 0x binaries, numbers, dollar-quoted raw text and operators, dropping
    /// whitespace and both kinds of comment. Translator.Run copies the token list, turns name..name
    /// into dbo.name, and Range walks a token span to emit PostgreSQL text. Range calls itself on
    /// sub-spans for function arguments, TOP counts and IDENTITY seeds. Across those calls one
    /// instance shares its skip set and fills Vars, Names and Aliases.
    /// </summary>
    enum K { Word, Id, Var, Str, Num, Bin, Op, Raw }

    class Tok
    {
        public K Kind; public string Text;
        public string U => Kind == K.Word ? Text.ToUpperInvariant() : null;
        public bool Is(string s) => Kind == K.Word ? string.Equals(Text, s, StringComparison.OrdinalIgnoreCase) : Kind == K.Op && Text == s;
        public bool IsName => Kind == K.Word || Kind == K.Id;
        public string Name => Text.ToLowerInvariant();
        public override string ToString() => Text;
    }

    static class Lexer
    {
        public static List<Tok> Lex(string s)
        {
            var list = new List<Tok>(); int i = 0, n = s.Length;
            void Add(K k, string t) => list.Add(new Tok { Kind = k, Text = t });
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    do { if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; } else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; } else i++; } while (depth > 0 && i < n);
                    continue;
                }
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                    Add(K.Id, sb.ToString()); continue;
                }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    var sb = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                    Add(K.Str, sb.ToString()); continue;
                }
                if (c == '$' && i + 1 < n && (s[i + 1] == '$' || char.IsLetter(s[i + 1])))
                {
                    int e = s.IndexOf('$', i + 1);
                    if (e > 0) { string tag = s.Substring(i, e - i + 1); int end = s.IndexOf(tag, e + 1); if (end > 0) { Add(K.Raw, s.Substring(i, end + tag.Length - i)); i = end + tag.Length; continue; } }
                }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int st = i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                    Add(K.Bin, s.Substring(st, i - st)); continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i; while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                    Add(K.Num, s.Substring(st, i - st)); continue;
                }
                if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    int st = i++; while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
                    Add(c == '@' ? K.Var : K.Word, s.Substring(st, i - st)); continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "::" || two == "||" || two == "+=" || two == "-=" || two == "=>" || two == "!<" || two == "!>") { Add(K.Op, two); i += 2; continue; }
                Add(K.Op, c.ToString()); i++;
            }
            return list;
        }
    }

    /// <summary>Rewrites one T-SQL statement (a token range) into PostgreSQL text; collects the variables it uses.</summary>
    class Translator
    {
        static readonly HashSet<string> TypeWords = new HashSet<string> { "INT", "INTEGER", "BIGINT", "SMALLINT", "TINYINT", "BIT", "DECIMAL", "NUMERIC", "MONEY", "SMALLMONEY", "FLOAT", "REAL", "DATETIME", "DATETIME2", "SMALLDATETIME", "DATE", "TIME", "DATETIMEOFFSET", "CHAR", "VARCHAR", "NCHAR", "NVARCHAR", "TEXT", "NTEXT", "SYSNAME", "BINARY", "VARBINARY", "IMAGE", "UNIQUEIDENTIFIER", "XML", "ROWVERSION", "TIMESTAMP" };
        static readonly HashSet<string> NotTypeContext = new HashSet<string> { "SELECT", "WHERE", "AND", "OR", "ON", "BY", "FROM", "SET", "THEN", "ELSE", "WHEN", "NOT", "IS", "IN", "JOIN", "INTO", "VALUES", "UPDATE", "DISTINCT", "TOP", "RETURN", "CASE", "END", "AS", "EXISTS", "LIKE", "BETWEEN", "HAVING", "UNION", "ALL", "DESC", "ASC", "WITH", "INCLUDE", "TABLE", "PRINT", "DEFAULT", "NULL", "OUTPUT", "OUT", "EXEC", "EXECUTE", "KEY", "PRIMARY", "UNIQUE", "CHECK", "INDEX", "COLUMN", "DROP", "ADD", "ALTER" };
        static readonly HashSet<string> Hints = new HashSet<string> { "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "PAGLOCK", "READCOMMITTED", "READUNCOMMITTED", "SERIALIZABLE", "NOWAIT", "XLOCK", "INDEX", "FORCESEEK" };

        public readonly List<string> Vars = new List<string>();
        public readonly Dictionary<string, string> Names = new Dictionary<string, string>();
        public readonly HashSet<string> Aliases = new HashSet<string>();
        public HashSet<string> TableVars;
        public bool VarsAsNames;

        void Name(Tok k, Tok prev)
        {
            string l = k.Text.ToLowerInvariant();
            if (prev != null && prev.Is("AS")) { Aliases.Add(l); Names[l] = k.Text; }
            else if (!Aliases.Contains(l)) Names[l] = k.Text;
        }
        readonly List<Tok> t;

        Translator(List<Tok> toks) { t = toks; }

        public static string Run(List<Tok> toks, out Translator tr, HashSet<string> tableVars = null, bool varsAsNames = false)
        {
            toks = new List<Tok>(toks);
            for (int i = 0; i + 3 < toks.Count; i++)
                if (toks[i].IsName && toks[i + 1].Is(".") && toks[i + 2].Is(".") && toks[i + 3].IsName) { toks[i] = new Tok { Kind = K.Word, Text = "dbo" }; toks.RemoveAt(i + 2); }
            tr = new Translator(toks) { TableVars = tableVars, VarsAsNames = varsAsNames }; return tr.Range(0, toks.Count);
        }

        public static string MapType(string name, string args)
        {
            switch (name.ToUpperInvariant())
            {
                case "TINYINT": return "tinyint";
                case "BIT": return "boolean";
                case "MONEY": case "SMALLMONEY": return "numeric(19,4)";
                // FLOAT always becomes double precision because TypeAt drops its argument, while
                // SQL Server makes float(1) to float(24) a 4-byte real.
                case "FLOAT": return "double precision";
                case "DATETIME": case "SMALLDATETIME": return "timestamp(3)";
                case "DATETIME2": return "timestamp" + args;
                case "DATETIMEOFFSET": return "timestamptz";
                case "TIME": return "time";
                // Every character type becomes citext, and its length is kept only as an argument
                // of a type that ignores it. An overlong value is therefore stored whole, where
                // SQL Server rejects it with a truncation error.
                case "NVARCHAR": case "VARCHAR": case "NCHAR": case "CHAR": case "TEXT": case "NTEXT": case "SYSNAME": return "citext";
                case "XML": return "text";
                // TIMESTAMP and ROWVERSION become plain bytea, which nothing fills in. SQL Server
                // sets such a column itself on each insert and update.
                case "BINARY": case "VARBINARY": case "IMAGE": case "ROWVERSION": case "TIMESTAMP": return "bytea";
                case "UNIQUEIDENTIFIER": return "uuid";
                default: return name.ToLowerInvariant() + args;
            }
        }

        int Close(int i) { int d = 0; for (; i < t.Count; i++) { if (t[i].Is("(")) d++; else if (t[i].Is(")") && --d == 0) return i; } return t.Count - 1; }

        List<(int, int)> Args(int open, int close)
        {
            var res = new List<(int, int)>(); int d = 0, st = open + 1;
            for (int i = open + 1; i < close; i++)
            {
                if (t[i].Is("(")) d++; else if (t[i].Is(")")) d--;
                else if (d == 0 && t[i].Is(",")) { res.Add((st, i)); st = i + 1; }
            }
            res.Add((st, close)); return res;
        }

        string TypeAt(ref int i, int end)
        {
            string name = t[i].Text, args = "";
            if (i + 1 < end && t[i + 1].Is("(")) { int c = Close(i + 1); args = "(" + string.Concat(t.Skip(i + 2).Take(c - i - 2).Select(x => x.Text)) + ")"; i = c; }
            if (name.ToUpperInvariant() == "FLOAT" || name.ToUpperInvariant() == "VARBINARY" || name.ToUpperInvariant() == "BINARY") args = "";
            return MapType(name, args);
        }

        readonly HashSet<int> skip = new HashSet<int>();
        static bool TypeContext(Tok prev) => prev != null && (prev.Kind == K.Id || prev.Kind == K.Var || (prev.Kind == K.Word && !NotTypeContext.Contains(prev.U)) || prev.Is("RETURNS"));

        static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

        public string Range(int from, int to)
        {
            var o = new List<string>();
            var limits = new Dictionary<int, string>();
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (skip.Contains(i)) continue;
                var k = t[i]; string u = k.U;
                Tok prev = i > from ? t[i - 1] : null, next = i + 1 < to ? t[i + 1] : null;
                switch (k.Kind)
                {
                    case K.Str: o.Add(Quote(k.Text)); continue;
                    case K.Bin: o.Add("'\\x" + k.Text + "'::bytea"); continue;
                    case K.Num: case K.Raw: o.Add(k.Text); continue;
                    case K.Var:
                        {
                            string v = k.Text.ToUpperInvariant();
                            // @@ERROR always becomes 0 here and @@VERSION a fixed string. In SQL
                            // Server, @@ERROR holds the error number of the preceding statement.
                            if (v == "@@IDENTITY") o.Add("sys.scope_identity()");
                            else if (v == "@@ERROR") o.Add("0");
                            else if (v == "@@SPID") o.Add("pg_backend_pid()");
                            else if (v == "@@VERSION") o.Add("'Microsoft SQL Server 2012 (stand-in on PostgreSQL)'");
                            else if (v == "@@SERVERNAME") o.Add("'STANDIN'");
                            else if (VarsAsNames || (TableVars != null && TableVars.Contains(k.Text.ToLowerInvariant()))) o.Add("\"" + k.Text.ToLowerInvariant() + "\"");
                            else { string name = k.Text.StartsWith("@@") ? "@__" + k.Text.Substring(2).ToLowerInvariant() : k.Text.ToLowerInvariant(); if (!Vars.Contains(name)) Vars.Add(name); o.Add(name); }
                            continue;
                        }
                    case K.Op:
                        if (k.Text == "(") depth++;
                        else if (k.Text == ")") { if (limits.TryGetValue(depth, out var lim)) { o.Add("LIMIT " + lim); limits.Remove(depth); } depth--; }
                        else if (k.Text == "+" && (prev?.Kind == K.Str || next?.Kind == K.Str)) { o.Add("||"); continue; }
                        o.Add(k.Text); continue;
                    case K.Id:
                        Name(k, prev);
                        if (TypeWords.Contains(k.Text.ToUpperInvariant()) && TypeContext(prev)) { o.Add(TypeAt(ref i, to)); continue; }
                        if (prev != null && (prev.Is("ON") || prev.Is("TEXTIMAGE_ON")) && k.Text.ToUpperInvariant() == "PRIMARY") { o.RemoveAt(o.Count - 1); continue; }
                        if (Skip3Part(i, to)) { i += 1; continue; }
                        o.Add("\"" + k.Text.ToLowerInvariant().Replace("\"", "\"\"") + "\""); continue;
                }
                // words
                if (!NotTypeContext.Contains(u) && !TypeWords.Contains(u)) Name(k, prev);
                if (k.Text.StartsWith("#"))
                {
                    if (prev != null && prev.Is("TABLE") && i >= 2 && t[i - 2].Is("CREATE")) o[o.Count - 1] = "TEMP TABLE";
                    else if (prev != null && prev.Is("INTO") && t[from].Is("SELECT")) o.Add("TEMP");
                    o.Add("\"" + k.Text.ToLowerInvariant() + "\""); continue;
                }
                if (i == from && u == "INSERT" && next != null && !next.Is("INTO")) { o.Add("INSERT INTO"); continue; }
                if (i == from && u == "DELETE" && next != null && !next.Is("FROM")) { o.Add("DELETE FROM"); continue; }
                if (Skip3Part(i, to)) { i += 1; continue; }
                if (prev != null && prev.Is(".")) { o.Add(k.Text); continue; }
                if (u == "INFORMATION_SCHEMA" && next != null && next.Is(".")) { o.Add("information_schema_tsql"); continue; }
                bool call = next != null && next.Is("(");
                if (u == "TOP" && prev != null && (prev.Is("SELECT") || prev.Is("DISTINCT")))
                {
                    if (next.Is("(")) { int c = Close(i + 1); limits[depth] = "(" + Range(i + 2, c) + ")"; i = c; }
                    else { limits[depth] = next.Kind == K.Var ? Range(i + 1, i + 2) : next.Text; i++; }
                    // PERCENT is skipped, so TOP 10 PERCENT yields LIMIT 10, a row count, where
                    // SQL Server returns that percentage of the rows.
                    if (i + 1 < to && t[i + 1].Is("PERCENT")) i++;
                    continue;
                }
                // Table hints such as WITH (NOLOCK) are dropped with their parentheses, so they
                // have no effect here, whereas SQL Server applies them.
                if (u == "WITH" && call && i + 2 < to && (Hints.Contains(t[i + 2].U ?? "") || (i + 3 < to && t[i + 3].Is("=")))) { i = Close(i + 1); continue; }
                if (u == "CLUSTERED" || u == "NONCLUSTERED") continue;
                if ((u == "ON" || u == "TEXTIMAGE_ON") && next != null && next.Is("PRIMARY") && !(i + 2 < to && t[i + 2].Is("KEY"))) { i++; continue; }
                if (u == "IDENTITY" && prev != null && !prev.Is("SET"))
                {
                    o.Add("GENERATED BY DEFAULT AS IDENTITY");
                    if (call) { var a = Args(i + 1, Close(i + 1)); if (a.Count == 2) o.Add("(START WITH " + Range(a[0].Item1, a[0].Item2) + " INCREMENT BY " + Range(a[1].Item1, a[1].Item2) + ")"); i = Close(i + 1); }
                    continue;
                }
                if (u == "KEY" || u == "UNIQUE")
                {
                    int p = i + 1; while (p < to && (t[p].Is("CLUSTERED") || t[p].Is("NONCLUSTERED"))) p++;
                    if (p < to && t[p].Is("(")) { int c = Close(p); for (int j = p + 1; j < c; j++) if (t[j].Is("ASC") || t[j].Is("DESC")) skip.Add(j); }
                }
                if (TypeWords.Contains(u) && TypeContext(prev))
                {
                    o.Add(TypeAt(ref i, to)); continue;
                }
                if (call)
                {
                    int c = Close(i + 1); var a = Args(i + 1, c);
                    switch (u)
                    {
                        case "ISNULL": o.Add("COALESCE"); continue;
                        case "IIF": if (a.Count == 3) { o.Add("CASE WHEN " + Range(a[0].Item1, a[0].Item2) + " THEN " + Range(a[1].Item1, a[1].Item2) + " ELSE " + Range(a[2].Item1, a[2].Item2) + " END"); i = c; continue; } break;
                        case "NEWID": o.Add("gen_random_uuid"); continue;
                        case "COUNT": case "COUNT_BIG": o.Add((u == "COUNT" ? "CAST(count(" : "(count(") + Range(i + 2, c) + (u == "COUNT" ? ") AS int)" : "))")); i = c; continue;
                        case "CONVERT": case "TRY_CONVERT":
                            {
                                int ti = a[0].Item1; string type = TypeAt(ref ti, a[0].Item2);
                                string e = Range(a[1].Item1, a[1].Item2);
                                if (a.Count > 2) e = "sys.convert_style(" + e + ", " + Range(a[2].Item1, a[2].Item2) + ")";
                                o.Add("CAST(" + e + " AS " + type + ")"); i = c; continue;
                            }
                        case "CAST": case "TRY_CAST":
                            {
                                int asAt = -1, d = 0;
                                for (int j = i + 2; j < c; j++) { if (t[j].Is("(")) d++; else if (t[j].Is(")")) d--; else if (d == 0 && t[j].Is("AS")) asAt = j; }
                                if (asAt < 0) break;
                                int ti = asAt + 1; o.Add("CAST(" + Range(i + 2, asAt) + " AS " + TypeAt(ref ti, c) + ")"); i = c; continue;
                            }
                        case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME":
                            o.Add("sys." + k.Text.ToLowerInvariant() + "('" + t[i + 2].Text.ToLowerInvariant() + "'" + (a.Count > 1 ? ", " + Range(a[1].Item1, c) : "") + ")"); i = c; continue;
                    }
                    o.Add(k.Text); continue;
                }
                o.Add(k.Text);
            }
            foreach (var l in limits.Values) o.Add("LIMIT " + l);
            var sb = new StringBuilder();
            for (int j = 0; j < o.Count; j++)
            {
                if (j > 0 && o[j] != "." && o[j - 1] != "." && !(o[j] == "(" && o[j - 1].Length > 0 && char.IsLetterOrDigit(o[j - 1][o[j - 1].Length - 1]))) sb.Append(' ');
                sb.Append(o[j]);
            }
            return sb.ToString();
        }

        // db.schema.name or db..name: drop the database part
        bool Skip3Part(int i, int to) => i + 4 < to && t[i + 1].Is(".") && t[i + 2].IsName && t[i + 3].Is(".") && t[i + 4].IsName && (i == 0 || !t[i - 1].Is("."));
    }
}
