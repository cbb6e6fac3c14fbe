// Stand-in for the Budget-KS SQL Server database: T-SQL text cut into tokens and statements,
// and the plain rewrites that let SQLite run it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BudgetKsServer;

/// <summary>
/// Cuts T-SQL into tokens and statements and rewrites each statement into SQLite text; only the
/// T-SQL forms handled below are rewritten, and the rest goes to SQLite as written.
/// </summary>
enum K { Space, Str, Name, Word, Num, Punct }

class Tok
{
    public K Kind; public string Text;
    public Tok(K k, string t) { Kind = k; Text = t; }
    public string Up { get { return Kind == K.Word ? Text.ToUpperInvariant() : Text; } }
    public bool Is(string w) { return Kind == K.Word ? string.Equals(Text, w, StringComparison.OrdinalIgnoreCase) : Kind == K.Punct && Text == w; }
    public bool IsVar { get { return Kind == K.Word && Text.StartsWith("@") && !Text.StartsWith("@@"); } }
    // A name with [ ] or " " taken off.
    public string Bare { get { return Kind == K.Name ? Text.Substring(1, Text.Length - 2) : Text; } }
    public override string ToString() { return Text; }
}

static class SqlText
{
    public static List<Tok> Tokenize(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i]; int st = i;
            if (char.IsWhiteSpace(c)) { while (i < n && char.IsWhiteSpace(s[i])) i++; r.Add(new Tok(K.Space, s.Substring(st, i - st))); }
            else if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; r.Add(new Tok(K.Space, " ")); }
            else if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; r.Add(new Tok(K.Space, " "));
            }
            else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                if (c != '\'') { i++; st = i; }
                i++;
                while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') i += 2; else break; } else i++; }
                i = Math.Min(i + 1, n); r.Add(new Tok(K.Str, s.Substring(st, i - st)));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                // A bracketed name ends at the first ], so a ]] inside it is not read as an
                // escaped ] as SQL Server reads it, and "..." is always a name, whatever
                // QUOTED_IDENTIFIER is set to.
                int e = s.IndexOf(close, i + 1); i = e < 0 ? n : e + 1; r.Add(new Tok(K.Name, s.Substring(st, i - st)));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                // A number ends where a word starts, as SQL Server reads it ("@n = 0SELECT ..."):
                // 0x... and an exponent e[+-]n are its own.
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; }
                else
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    int e = i + 1 < n && (s[i + 1] == '+' || s[i + 1] == '-') ? i + 2 : i + 1;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && e < n && char.IsDigit(s[e])) { i = e; while (i < n && char.IsDigit(s[i])) i++; }
                }
                r.Add(new Tok(K.Num, s.Substring(st, i - st)));
            }
            else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                r.Add(new Tok(K.Word, s.Substring(st, i - st)));
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "||") i += 2; else i++;
                r.Add(new Tok(K.Punct, s.Substring(st, i - st)));
            }
        }
        return r;
    }

    public static List<Tok> Sig(IEnumerable<Tok> t) { return t.Where(x => x.Kind != K.Space).ToList(); }

    static readonly HashSet<string> Starts = new HashSet<string> {
        "INSERT", "DELETE", "DECLARE", "EXEC", "EXECUTE", "RETURN", "PRINT", "USE", "TRUNCATE", "DROP", "ALTER",
        "CREATE", "IF", "WHILE", "BEGIN", "COMMIT", "ROLLBACK", "GOTO" };

    // Cuts a batch into statements: at ';' and where a statement keyword starts a new one.
    public static List<List<Tok>> Split(List<Tok> toks)
    {
        var res = new List<List<Tok>>();
        var cur = new List<Tok>();
        string k0 = null, prev = null;
        int depth = 0, cases = 0; bool sawValues = false, sawSet = false, sawRows = false;
        Action cut = () => { if (Sig(cur).Count > 0) res.Add(cur); cur = new List<Tok>(); k0 = null; prev = null; cases = 0; sawValues = sawSet = sawRows = false; };
        foreach (var t in toks)
        {
            if (t.Kind == K.Space) { cur.Add(t); continue; }
            if (t.Is(";") && depth == 0) { cut(); continue; }
            if (t.Is("(")) depth++;
            if (t.Is(")")) depth--;
            if (t.Kind == K.Word)
            {
                string w = t.Up;
                bool split = false;
                if (w == "CASE") cases++;
                else if (w == "END" && cases > 0) cases--;
                else if (depth == 0 && k0 != null)
                {
                    if (w == "END") split = true;
                    else if (w == "ELSE") split = cases == 0;
                    // INSERT [INTO] t[(cols)] EXEC proc: the procedure's rows go into t, one statement
                    // (a SELECT after it starts a statement, as after VALUES)
                    else if ((w == "EXEC" || w == "EXECUTE") && k0 == "INSERT" && !sawRows) sawValues = true;
                    else if (Starts.Contains(w)) split = !(w == "IF" && (prev == "TABLE" || prev == "INDEX" || prev == "VIEW" || prev == "TRIGGER"));
                    else if (w == "UPDATE") split = prev != "ON" && prev != "FOR" && prev != "OF";
                    else if (w == "SET") { if (k0 == "UPDATE" && !sawSet) sawSet = true; else split = true; }
                    else if (w == "SELECT")
                        split = prev != "UNION" && prev != "ALL" && prev != "EXCEPT" && prev != "INTERSECT" &&
                                !(k0 == "INSERT" && !sawValues) && k0 != "CREATE" && k0 != "ALTER" && k0 != "WITH";
                }
                if (split) cut();
                if (k0 == null) { k0 = w; if (w == "UPDATE") sawSet = false; }
                if (w == "VALUES") sawValues = true;
                if (w == "VALUES" || w == "SELECT" || w == "DEFAULT" || w == "EXEC" || w == "EXECUTE") sawRows = true;
            }
            cur.Add(t);
            prev = t.Up;
        }
        cut();
        return res;
    }

    static readonly HashSet<string> Hints = new HashSet<string> {
        "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX",
        "PAGLOCK", "XLOCK", "NOWAIT", "SERIALIZABLE", "READCOMMITTED", "REPEATABLEREAD" };

    static int Next(List<Tok> t, int i) { i++; while (i < t.Count && t[i].Kind == K.Space) i++; return i; }
    static bool At(List<Tok> t, int i, string w) { return i < t.Count && t[i].Is(w); }
    static bool NameLike(Tok x) { return x.Kind == K.Name || (x.Kind == K.Word && !x.Text.StartsWith("@")); }
    static bool IsDbo(Tok x) { return NameLike(x) && x.Bare.Equals("dbo", StringComparison.OrdinalIgnoreCase); }

    // Drops "db..", "db.dbo." and "dbo." before names.
    public static List<Tok> StripPrefixes(List<Tok> t)
    {
        // With the database and dbo dropped, a name in any database resolves to the one SQLite
        // table of that name, while a schema other than dbo is kept in the name.
        t = new List<Tok>(t);
        for (int i = 0; i < t.Count; i++)
        {
            if (!NameLike(t[i])) continue;
            int d1 = Next(t, i), x = Next(t, d1), d2 = Next(t, x);
            if (At(t, d1, ".") && At(t, x, ".")) { t.RemoveRange(i, x + 1 - i); i--; }
            else if (At(t, d1, ".") && x < t.Count && IsDbo(t[x]) && At(t, d2, ".")) { t.RemoveRange(i, d2 + 1 - i); i--; }
            else if (IsDbo(t[i]) && At(t, d1, ".")) { t.RemoveRange(i, d1 + 1 - i); i--; }
        }
        return t;
    }

    const string NewId = "lower(hex(randomblob(4))||'-'||hex(randomblob(2))||'-4'||substr(hex(randomblob(2)),2)||'-a'||substr(hex(randomblob(2)),2)||'-'||hex(randomblob(6)))";

    // The T-SQL to SQLite rewrites of one statement; returns SQLite text.
    public static string Rewrite(List<Tok> src)
    {
        // The tokens are copied: a procedure's body is rewritten again at each call.
        var t = StripPrefixes(src.Select(x => new Tok(x.Kind, x.Text)).ToList());
        // SELECT .. INTO #table ..: CREATE TABLE #table AS SELECT .. (made a temporary table below)
        int into = t.FindIndex(x => x.Is("INTO")), tn = Next(t, into);
        if (into > 0 && t.First(x => x.Kind != K.Space).Is("SELECT") && tn < t.Count && t[tn].Text.StartsWith("#"))
        { var tt = t[tn]; t.RemoveRange(into, tn + 1 - into); t.InsertRange(0, new[] { new Tok(K.Word, "CREATE"), new Tok(K.Space, " "), new Tok(K.Word, "TABLE"), new Tok(K.Space, " "), tt, new Tok(K.Space, " "), new Tok(K.Word, "AS"), new Tok(K.Space, " ") }); }
        string verb = t.Count > 0 ? t.First(x => x.Kind != K.Space).Up : "";
        for (int i = 0; i < t.Count; i++)
        {
            // Such columns hold floating point values, so sums and comparisons can lose the
            // exactness that SQL Server's decimal and money types keep.
            var x = t[i]; string u = x.Up; int p = Next(t, i);
            // a decimal/money column keeps its fractions: REAL storage, the declared type stays for TDS
            if ((verb == "CREATE" || verb == "ALTER") && x.Kind == K.Word && (u == "DECIMAL" || u == "NUMERIC" || u == "MONEY" || u == "SMALLMONEY")
                && Prev(t, i) != "(" && Prev(t, i) != "," && Prev(t, i) != "TABLE") x.Text += " real";
            if (x.Kind == K.Word && x.Text.StartsWith("#"))
            {
                // #table: a temporary table of the connection
                int b = i - 1; while (b >= 0 && t[b].Kind == K.Space) b--;
                x.Text = "\"" + x.Text + "\"";
                // SQL Server raises an error when a #table of that name already exists on the
                // connection; here the old one is dropped first.
                if (Prev(t, i) == "TABLE" && Prev(t, b) == "CREATE")
                {
                    // one made again replaces the old one
                    int c = b - 1; while (c >= 0 && t[c].Kind == K.Space) c--;
                    t.Insert(b, new Tok(K.Word, "TEMP")); i++;
                    t[c].Text = "DROP TABLE IF EXISTS temp." + x.Text + "; " + t[c].Text;
                }
            }
            else if (u == "TOP" && Prev(t, i) is string pv && (pv == "SELECT" || pv == "DISTINCT" || pv == "ALL")) Top(t, i);
            else if (x.Kind == K.Name && At(t, p, "=") && InSelectList(t, i)) { Alias(t, i, p); i--; }
            else if ((x.Kind == K.Word || (x.Kind == K.Name && Program.Funcs.ContainsKey(x.Bare.ToLowerInvariant()))) && At(t, p, "("))
            {
                int q = Next(t, p); bool empty = At(t, q, ")");
                string repl = null;
                // GETDATE and GETUTCDATE give text with whole seconds, not SQL Server's datetime
                // with fractions of a second; NEWID gives lower-case text, where SQL Server shows
                // a uniqueidentifier in upper case; USER_NAME gives the login name, not the
                // database user name SQL Server returns.
                if (u == "GETDATE" && empty) repl = "datetime('now','localtime')";
                else if (u == "GETUTCDATE" && empty) repl = "datetime('now')";
                else if (u == "SCOPE_IDENTITY" && empty) repl = "last_insert_rowid()";
                else if (u == "NEWID" && empty) repl = NewId;
                else if ((u == "SUSER_SNAME" || u == "USER_NAME") && empty) repl = "@__login";
                if (repl != null) { t.RemoveRange(i, q + 1 - i); t.Insert(i, new Tok(K.Word, repl)); continue; }
                // A table-valued function without arguments reads the view of its name.
                if (empty && (Prev(t, i) == "FROM" || Prev(t, i) == "JOIN")) { t.RemoveRange(p, q + 1 - p); continue; }
                ProcDef f;
                if (Program.Funcs.TryGetValue(x.Bare.ToLowerInvariant(), out f))
                {
                    int d = 0, e = p;
                    for (; e < t.Count; e++) { if (t[e].Is("(")) d++; if (t[e].Is(")") && --d == 0) break; }
                    var args = Commas(t.GetRange(p + 1, e - p - 1));
                    var call = new List<Tok> { new Tok(K.Punct, "(") };
                    foreach (var b in f.Body)
                    {
                        int k = b.IsVar ? f.Params.FindIndex(a => a.Name.Equals(b.Text, StringComparison.OrdinalIgnoreCase)) : -1;
                        if (k < 0) { call.Add(new Tok(b.Kind, b.Text)); continue; }
                        call.Add(new Tok(K.Punct, "("));
                        call.AddRange(k < args.Count ? args[k] : f.Params[k].Default ?? new List<Tok> { new Tok(K.Word, "NULL") });
                        call.Add(new Tok(K.Punct, ")"));
                    }
                    call.Add(new Tok(K.Punct, ")"));
                    t.RemoveRange(i, e + 1 - i); t.InsertRange(i, call); i--; continue;
                }
                // LEN becomes length, which counts the trailing spaces that SQL Server's LEN
                // leaves out; STR keeps a fixed format 10 wide with no decimals, and its own
                // length and decimal arguments come after the format string, where SQLite's printf
                // ignores them.
                if (u == "ISNULL") x.Text = "ifnull";
                else if (u == "STR") { x.Text = "printf"; t.Insert(p + 1, new Tok(K.Str, "'%10.0f'")); t.Insert(p + 2, new Tok(K.Punct, ",")); }
                else if (u == "LEN") x.Text = "length";
                else if (u == "LEFT") x.Text = "tsql_left";
                else if (u == "CONVERT" && q < t.Count && t[q].Kind == K.Word) t[q] = new Tok(K.Str, "'" + t[q].Text + "'");
                else if (u == "CAST")
                {
                    // CAST(binary AS varchar/char): the bytes read in the collation's code page (tsql_varchar)
                    int d = 0, e = p, a = -1;
                    for (; e < t.Count; e++) { if (t[e].Is("(")) d++; else if (t[e].Is(")") && --d == 0) break; else if (d == 1 && t[e].Is("AS")) a = e; }
                    int y = a < 0 ? t.Count : Next(t, a);
                    if (y < t.Count && (t[y].Is("VARCHAR") || t[y].Is("CHAR")))
                    {
                        t.Insert(a, new Tok(K.Punct, ")"));
                        t.InsertRange(p + 1, new[] { new Tok(K.Word, "tsql_varchar"), new Tok(K.Punct, "(") });
                    }
                }
                else if (u == "WITH" && q < t.Count && Hints.Contains(t[q].Up)) { RemoveGroup(t, p); t.RemoveAt(i); i--; }
            }
            else if (x.Is("(") && p < t.Count && Hints.Contains(t[p].Up)) { RemoveGroup(t, i); i--; }
            else if (u == "@@IDENTITY") x.Text = "last_insert_rowid()";
            else if (u == "@@ROWCOUNT") x.Text = "@__rowcount";
            else if (u == "@@ERROR") x.Text = "0";
            else if (x.Is("+") && (Prev(t, i) == "'" || (p < t.Count && t[p].Kind == K.Str) || (At(t, p, "CONVERT") && Next(t, Next(t, p)) is int c && c < t.Count && t[c].Up.EndsWith("CHAR")))) x.Text = "||";
            else if (Prev(t, i) == "" && ((u == "INSERT" && !At(t, p, "INTO")) || (u == "DELETE" && !At(t, p, "FROM")))) x.Text += u == "INSERT" ? " INTO" : " FROM";
        }
        var sb = new StringBuilder();
        Tok last = null;
        foreach (var x in t)
        {
            if (last != null && Wordish(last) && Wordish(x)) sb.Append(' ');
            sb.Append(x.Text); last = x;
        }
        return sb.ToString().Trim();
    }

    // The previous token: upper-cased word, "'" for a string literal.
    static string Prev(List<Tok> t, int i)
    {
        int b = i - 1; while (b >= 0 && t[b].Kind == K.Space) b--;
        return b < 0 ? "" : t[b].Kind == K.Str ? "'" : t[b].Up;
    }

    static bool Wordish(Tok x) { return x.Kind == K.Word || x.Kind == K.Num || x.Kind == K.Name || x.Kind == K.Str; }

    static void RemoveGroup(List<Tok> t, int open)
    {
        int d = 0, j = open;
        for (; j < t.Count; j++) { if (t[j].Is("(")) d++; if (t[j].Is(")") && --d == 0) break; }
        t.RemoveRange(open, Math.Min(j, t.Count - 1) + 1 - open);
    }

    // Whether the item at i starts an item of a SELECT list (after SELECT or a comma of it).
    static bool InSelectList(List<Tok> t, int i)
    {
        if (Prev(t, i) != "SELECT" && Prev(t, i) != ",") return false;
        for (int d = 0, b = i - 1; b >= 0; b--)
        {
            if (t[b].Is(")")) d++;
            else if (t[b].Is("(") && --d < 0) return false;
            else if (d == 0 && t[b].Kind == K.Word && new[] { "SELECT", "SET", "WHERE", "FROM", "ON", "BY", "VALUES" }.Contains(t[b].Up)) return t[b].Is("SELECT");
        }
        return false;
    }

    // SELECT [alias]=expr -> SELECT expr AS [alias] (the expression ends at the item's comma, FROM or INTO).
    static void Alias(List<Tok> t, int i, int eq)
    {
        int d = 0, e = eq + 1;
        for (; e < t.Count; e++)
        {
            if (t[e].Is("(")) d++;
            else if (t[e].Is(")") && --d < 0) break;
            else if (d == 0 && (t[e].Is(",") || t[e].Is("FROM") || t[e].Is("INTO"))) break;
        }
        t.Insert(e, new Tok(K.Space, " ")); t.Insert(e + 1, new Tok(K.Word, "AS")); t.Insert(e + 2, new Tok(K.Space, " ")); t.Insert(e + 3, t[i]); t.Insert(e + 4, new Tok(K.Space, " "));
        t.RemoveRange(i, eq + 1 - i);
    }

    // TOP n / TOP (n) [PERCENT] [WITH TIES] -> LIMIT n at the end of the same query level.
    static void Top(List<Tok> t, int i)
    {
        // PERCENT and WITH TIES are dropped, so TOP 10 PERCENT returns 10 rows, and rows tied with
        // the last one are left out.
        int a = Next(t, i), e;
        List<Tok> n;
        if (At(t, a, "("))
        {
            int d = 0; e = a;
            for (; e < t.Count; e++) { if (t[e].Is("(")) d++; if (t[e].Is(")") && --d == 0) break; }
            n = t.GetRange(a, e - a + 1);
        }
        else { e = a; n = new List<Tok> { t[a] }; }
        int f = Next(t, e);
        if (At(t, f, "PERCENT")) { e = f; f = Next(t, e); }
        if (At(t, f, "WITH") && At(t, Next(t, f), "TIES")) e = Next(t, f);
        t.RemoveRange(i, e + 1 - i);
        int depth = 0, k = i;
        for (; k < t.Count; k++)
        {
            if (t[k].Is("(")) depth++;
            if (t[k].Is(")") && --depth < 0) break;
        }
        var lim = new List<Tok> { new Tok(K.Space, " "), new Tok(K.Word, "LIMIT"), new Tok(K.Space, " ") };
        lim.AddRange(n); lim.Add(new Tok(K.Space, " "));
        t.InsertRange(k, lim);
    }

    // Splits tokens at commas outside parentheses.
    public static List<List<Tok>> Commas(List<Tok> t)
    {
        var r = new List<List<Tok>>(); var cur = new List<Tok>(); int d = 0;
        foreach (var x in t)
        {
            if (x.Is("(")) d++;
            if (x.Is(")")) d--;
            if (x.Is(",") && d == 0) { r.Add(cur); cur = new List<Tok>(); continue; }
            cur.Add(x);
        }
        if (Sig(cur).Count > 0 || r.Count > 0) r.Add(cur);
        return r;
    }

    public static string Flat(IEnumerable<Tok> t)
    {
        var sb = new StringBuilder();
        foreach (var x in t) sb.Append(x.Kind == K.Space ? " " : x.Text);
        return System.Text.RegularExpressions.Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
    }

    // Procedure name without [ ], "db.." / "dbo." prefixes, lower case.
    public static string ProcKey(string name)
    {
        var t = StripPrefixes(Sig(Tokenize(name)));
        return string.Concat(t.Select(x => x.Bare)).ToLowerInvariant();
    }
}

class ProcParam { public string Name, Type; public List<Tok> Default; public bool Output; }

class ProcDef
{
    public string Name; public List<ProcParam> Params = new List<ProcParam>(); public List<Tok> Body;

    // "CREATE PROC[EDURE] name [(] @a type [= default] [OUTPUT], ... [)] AS body"
    public static ProcDef Parse(string block)
    {
        var t = SqlText.Tokenize(block);
        var sig = SqlText.Sig(t);
        var p = new ProcDef();
        int i = 2;
        var name = new StringBuilder();
        while (i < sig.Count && (sig[i].Kind == K.Name || sig[i].Is(".") || (sig[i].Kind == K.Word && !sig[i].IsVar && !sig[i].Is("AS"))))
            name.Append(sig[i++].Text);
        p.Name = name.ToString();
        int start = i, asAt = -1, d = 0;
        for (; i < sig.Count; i++)
        {
            if (sig[i].Is("(")) d++;
            if (sig[i].Is(")")) d--;
            if (d == 0 && sig[i].Is("AS")) { asAt = i; break; }
        }
        if (asAt < 0) throw new Exception("procedure " + p.Name + ": no AS");
        var head = sig.GetRange(start, asAt - start);
        if (head.Count > 1 && head[0].Is("(") && head[head.Count - 1].Is(")")) head = head.GetRange(1, head.Count - 2);
        foreach (var part in SqlText.Commas(head))
        {
            var s = SqlText.Sig(part);
            if (s.Count == 0) continue;
            var pp = new ProcParam { Name = s[0].Text };
            int eq = s.FindIndex(x => x.Is("="));
            if (s.Count > 0 && (s[s.Count - 1].Is("OUTPUT") || s[s.Count - 1].Is("OUT"))) { pp.Output = true; s.RemoveAt(s.Count - 1); }
            if (s.Count > 0 && s[s.Count - 1].Is("READONLY")) s.RemoveAt(s.Count - 1);
            if (eq >= 0) pp.Default = s.GetRange(eq + 1, s.Count - eq - 1);
            pp.Type = SqlText.Flat(s.GetRange(1, (eq >= 0 ? eq : s.Count) - 1));
            p.Params.Add(pp);
        }
        // body: every token after the AS
        int seen = -1;
        for (int j = 0; j < t.Count; j++) if (t[j].Kind != K.Space && ++seen == asAt) { p.Body = t.GetRange(j + 1, t.Count - j - 1); break; }
        return p;
    }
}
