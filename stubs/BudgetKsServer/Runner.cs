// Stand-in for the Budget-KS SQL Server database: runs T-SQL statements and procedure calls on
// SQLite for one connection, writing result sets, counts, return values and errors as TDS tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace BudgetKsServer;

class SqlError : Exception
{
    public int Number; public byte Class, State;
    public SqlError(int number, string msg, byte cls = 16, byte state = 1) : base(msg) { Number = number; Class = cls; State = state; }
}

class Arg { public string Name; public object Value; public bool Output; public TdsType Type; public string Target; }

class Runner
{
    public SqliteConnection Db;
    public TdsWriter W;
    public bool NoCount;
    public string Login;
    long rowCount;
    int lastDone = -1;
    bool returned; object returnValue;
    // Variables declared bit: a SELECT of one answers a bit, as SQL Server does.
    readonly HashSet<string> bits = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    // Statements prepared by sp_prepare on this connection; the handle is the place in the list + 1.
    readonly List<string> prepared = new List<string>();
    // The rows of the result sets of a procedure run by INSERT ... EXEC, kept for the insert.
    List<object[]> captured;
    // The statements run are a client's text given to sp_executesql: they are answered as a batch's.
    bool clientText;

    static readonly Regex Licence = new Regex(@"xp_checkkey01|xp_logindbconnect|xp_logindbdisconnect|xp_logincomplex", RegexOptions.IgnoreCase);
    static readonly Regex DateLike = new Regex(@"^\d{4}-\d{2}-\d{2}( \d{2}:\d{2}(:\d{2}(\.\d+)?)?)?$");

    public static void CheckLicence(string text)
    {
        var m = Licence.Match(text ?? "");
        if (m.Success)
            throw new SqlError(2812, "Could not find stored procedure '" + m.Value + "' (licence module not available in the stand-in).", 16, 62);
    }

    // Clears DONE_MORE on the last DONE written, so the response ends there.
    volatile bool cancelled;

    public void Begin(TdsWriter w) { W = w; lastDone = -1; returned = false; cancelled = false; }

    // An attention: stops the running SQLite statement (Mono.Data.Sqlite keeps its interrupt internal).
    public void Interrupt()
    {
        cancelled = true;
        try
        {
            var sql = typeof(SqliteConnection).GetField("_sql", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Db);
            sql.GetType().GetMethod("Cancel", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(sql, null);
        }
        catch (Exception) { }
    }

    public void EndResponse()
    {
        if (lastDone >= 0) { var b = W.M.GetBuffer(); b[lastDone + 1] &= 0xFE; }
        else W.Done(0xFD, 0, 0, 0);
        lastDone = -1;
    }

    void Done(bool inProc, int status, int cmd, long count)
    {
        lastDone = (int)W.M.Length;
        W.Done(inProc ? (byte)0xFF : (byte)0xFD, status | TdsWriter.DoneMore | (NoCount || cmd == 0 ? 0 : TdsWriter.DoneCount), cmd, count);
    }

    public void Error(SqlError e, string proc)
    {
        W.Message(true, e.Number, e.State, e.Class, e.Message, proc);
    }

    // A SQL batch: statements at the top level.
    public void Batch(string text)
    {
        CheckLicence(text);
        returned = false;
        var stmts = SqlText.Split(SqlText.Tokenize(text));
        // A batch may start with a procedure's name alone: that is a call, as EXEC.
        var first = stmts.Count > 0 ? SqlText.Sig(stmts[0]) : null;
        string firstKey = first != null && first.Count > 0 && !first[0].IsVar ? SqlText.ProcKey(SqlText.Flat(first.TakeWhile(x => x.Kind == K.Name || x.Is(".") || (x.Kind == K.Word && !x.IsVar)))) : null;
        if (firstKey != null && (Program.Procs.ContainsKey(firstKey) || firstKey == "sp_execute"))
            stmts[0].InsertRange(0, new[] { new Tok(K.Word, "EXEC"), new Tok(K.Space, " ") });
        Run(stmts, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), false);
    }

    void Run(List<List<Tok>> stmts, Dictionary<string, object> vars, bool inProc)
    {
        bool skip = false, held = false;
        foreach (var st in stmts)
        {
            if (returned) return;
            if (cancelled) throw new SqlError(3617, "Query cancelled by an attention.");
            if (skip) { skip = false; continue; }
            var sig = SqlText.Sig(st);
            // IF <condition>: the one statement after it runs only when the condition holds.
            if (sig[0].Is("IF"))
            {
                var test = SqlText.Tokenize("CASE WHEN 1 THEN 1 ELSE 0 END");
                int w = test.FindIndex(x => x.Is("WHEN"));
                test.RemoveRange(w + 1, 2);
                test.InsertRange(w + 1, new[] { new Tok(K.Space, " ") }.Concat(st.Skip(st.IndexOf(sig[0]) + 1)).Concat(new[] { new Tok(K.Space, " ") }));
                skip = !(held = Equals(Convert.ToString(Eval(test, vars)), "1"));
                continue;
            }
            // ELSE: the one statement after it runs only when the preceding IF's condition did not hold.
            if (sig[0].Is("ELSE")) { skip = held; continue; }
            Statement(st, vars, inProc);
        }
    }

    void Statement(List<Tok> st, Dictionary<string, object> vars, bool inProc)
    {
        var sig = SqlText.Sig(st);
        string k0 = sig[0].Up;
        string k1 = sig.Count > 1 ? sig[1].Up : "";
        switch (k0)
        {
            case "SETUSER": // impersonation: the stand-in answers every user from the same data
            case "SET":
                if (sig.Count > 2 && sig[1].IsVar && sig[2].Is("="))
                {
                    Need(vars, sig[1].Text);
                    vars[sig[1].Text] = Eval(sig.GetRange(3, sig.Count - 3), vars);
                }
                else if (k1 == "NOCOUNT") NoCount = sig.Count > 2 && sig[2].Is("ON");
                return;
            case "DECLARE":
                foreach (var part in SqlText.Commas(sig.GetRange(1, sig.Count - 1)))
                {
                    var p = SqlText.Sig(part);
                    if (p.Count < 2 || !p[0].IsVar) throw new SqlError(102, "Incorrect syntax near 'DECLARE'.");
                    if (p[1].Is("TABLE") || p[1].Is("CURSOR")) throw new SqlError(50000, "DECLARE " + p[1].Text + " is not supported by the stand-in.");
                    int eq = p.FindIndex(x => x.Is("="));
                    vars[p[0].Text] = eq > 0 ? Eval(p.GetRange(eq + 1, p.Count - eq - 1), vars) : null;
                    if (p[1].Is("bit")) bits.Add(p[0].Text); else bits.Remove(p[0].Text);
                }
                return;
            case "EXEC":
            case "EXECUTE":
                Exec(sig, vars, inProc);
                return;
            case "RETURN":
                returned = true;
                returnValue = sig.Count > 1 ? Eval(sig.GetRange(1, sig.Count - 1), vars) : 0L;
                return;
            case "BEGIN":
                // SQL Server treats a BEGIN ... END block as one statement. Here a BEGIN without
                // TRAN does nothing, and the statements inside the block run one by one at the
                // current level.
                if (k1 == "TRAN" || k1 == "TRANSACTION") Sqlite("BEGIN", vars, inProc);
                return;
            case "COMMIT":
            case "ROLLBACK":
                Sqlite(k0, vars, inProc);
                return;
            case "END":
            // SQL Server switches to another database on USE and sends the text of PRINT to the
            // client as an informational message. Here USE keeps the same SQLite database, and
            // PRINT sends nothing.
            case "USE":
            case "PRINT":
                return;
            case "WHILE":
            case "GOTO":
                throw new SqlError(50000, k0 + " is not supported by the stand-in: " + SqlText.Flat(st));
            case "SELECT":
                int a = 1;
                if (a < sig.Count && sig[a].Is("DISTINCT")) a++;
                if (a + 1 < sig.Count && sig[a].IsVar && sig[a + 1].Is("=")) { SelectAssign(sig, a, vars); return; }
                // SELECT f(args) [AS name] / SELECT * FROM f(args): a seed procedure of the same name stands for the user function.
                var fn = Regex.Match(SqlText.Flat(SqlText.StripPrefixes(st)), @"^SELECT (?:\* FROM )?(\w+) ?\((.*)\) ?(?:AS \w+ ?)?;?$", RegexOptions.IgnoreCase);
                if (fn.Success && Program.Procs.ContainsKey(SqlText.ProcKey(fn.Groups[1].Value)))
                {
                    Exec(SqlText.Sig(SqlText.Tokenize("EXEC " + fn.Groups[1].Value + " " + fn.Groups[2].Value)), vars, inProc);
                    return;
                }
                break;
        }
        // INSERT [INTO] t[(cols)] EXEC proc args: the procedure's rows go into t.
        int ex = sig.FindIndex(x => x.Is("EXEC") || x.Is("EXECUTE"));
        if (k0 == "INSERT" && ex > 0) { InsertExec(sig.GetRange(0, ex), sig.GetRange(ex, sig.Count - ex), vars, inProc); return; }
        // A batch (or sp_executesql's text) that starts with a procedure's name calls it, as EXEC would.
        if ((!inProc || clientText) && sig[0].Kind == K.Word && Program.Procs.ContainsKey(SqlText.ProcKey(sig[0].Text)))
        { sig.Insert(0, new Tok(K.Word, "EXEC")); Exec(sig, vars, inProc); return; }
        // A parameter holding a #table's name stands for that table (the real procedures build such SQL dynamically).
        st = st.Select(x => x.IsVar && vars.TryGetValue(x.Text, out var v) && v is string n && n.StartsWith("#") ? new Tok(K.Word, n) : x).ToList();
        string sql = SqlText.Rewrite(st);
        // A batch's (or sp_executesql's text's) INSERT into a table whose trigger answers the new row (stub_insert_answers of the seed) answers it too.
        var ins = Regex.Match(sql, @"^INSERT INTO\s+(\w+)", RegexOptions.IgnoreCase);
        if ((!inProc || clientText) && ins.Success)
        {
            var answer = Query("SELECT answer FROM stub_insert_answers WHERE table_name = @__table", new Dictionary<string, object> { { "@__table", ins.Groups[1].Value } });
            if (answer.Rows.Count > 0) sql += " RETURNING " + answer.Rows[0][0];
        }
        Sqlite(sql, vars, inProc);
    }

    // Runs the procedure with its result sets kept instead of answered, then inserts their rows.
    void InsertExec(List<Tok> head, List<Tok> exec, Dictionary<string, object> vars, bool inProc)
    {
        var w = W; int done = lastDone; var outer = captured; var rows = new List<object[]>();
        W = new TdsWriter(); captured = rows;
        try { Exec(exec, vars, inProc); }
        finally { W = w; lastDone = done; captured = outer; }
        string into = SqlText.Rewrite(head);
        foreach (var row in rows)
        {
            var values = new Dictionary<string, object>(vars, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < row.Length; i++) values["@__v" + i] = row[i];
            Query(into + " VALUES (" + string.Join(", ", row.Select((v, i) => "@__v" + i)) + ")", values);
        }
        rowCount = rows.Count;
        Done(inProc, 0, 0xC3, rowCount);
    }

    static void Need(Dictionary<string, object> vars, string name)
    {
        if (!vars.ContainsKey(name)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15, 2);
    }

    SqliteCommand Command(string sql, Dictionary<string, object> vars)
    {
        var cmd = Db.CreateCommand();
        cmd.CommandText = sql;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var t in SqlText.Tokenize(sql))
        {
            if (!t.IsVar || !seen.Add(t.Text)) continue;
            object v;
            if (t.Text.Equals("@__rowcount", StringComparison.OrdinalIgnoreCase)) v = rowCount;
            else if (t.Text.Equals("@__login", StringComparison.OrdinalIgnoreCase)) v = Login;
            else { Need(vars, t.Text); v = vars[t.Text]; }
            cmd.Parameters.Add(new SqliteParameter(t.Text, v ?? DBNull.Value));
        }
        return cmd;
    }

    class Result { public List<string> Names = new List<string>(); public List<string> Decls = new List<string>(); public List<object[]> Rows = new List<object[]>(); public int Affected; }

    Result Query(string sql, Dictionary<string, object> vars)
    {
        var res = new Result();
        try
        {
            using (var cmd = Command(sql, vars))
            using (var r = cmd.ExecuteReader())
            {
                for (int i = 0; i < r.FieldCount; i++) { res.Names.Add(r.GetName(i)); res.Decls.Add(r.GetDataTypeName(i)); }
                while (r.FieldCount > 0 && r.Read())
                {
                    if (cancelled) throw new SqlError(3617, "Query cancelled by an attention.");
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        try { row[i] = r.GetValue(i); }
                        catch (Exception) { row[i] = r.GetString(i); }
                    }
                    res.Rows.Add(row);
                }
                r.Close();
                res.Affected = r.RecordsAffected;
            }
        }
        catch (SqliteException e) { throw new SqlError(50000, "SQLite: " + e.Message.Replace("\r", "").Replace("\n", " ") + " [" + sql + "]"); }
        return res;
    }

    // Runs one rewritten statement and answers its result set or row count.
    void Sqlite(string sql, Dictionary<string, object> vars, bool inProc)
    {
        var res = Query(sql, vars);
        if (captured != null && res.Names.Count > 0) { captured.AddRange(res.Rows); rowCount = res.Rows.Count; return; }
        string verb = Regex.Match(sql, @"^\s*\(*\s*(\w+)").Groups[1].Value.ToUpperInvariant();
        if (res.Names.Count > 0)
        {
            var types = new List<TdsType>();
            for (int c = 0; c < res.Names.Count; c++)
            {
                var t = TdsType.FromDecl(res.Decls[c]) ?? (bits.Contains(res.Names[c]) ? new TdsType(TKind.Bit, 1) : Infer(res.Rows, c));
                foreach (var row in res.Rows)
                {
                    try { row[c] = t.Convert(row[c]); }
                    catch (Exception e) { throw new SqlError(245, "Conversion failed for column '" + res.Names[c] + "' value '" + row[c] + "' to " + t + ": " + e.Message); }
                    if (t.Kind == TKind.NVarChar && row[c] is string && ((string)row[c]).Length > 4000) t.Size = 0xFFFF;
                    if (t.Kind == TKind.VarBinary && row[c] is byte[] && ((byte[])row[c]).Length > 8000) t.Size = 0xFFFF;
                }
                types.Add(t);
            }
            W.ColMetadata(res.Names, types);
            foreach (var row in res.Rows) W.Row(row, types);
            rowCount = res.Rows.Count;
            Done(inProc, 0, 0xC1, rowCount);
        }
        else
        {
            int cmd = verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : verb == "UPDATE" ? 0xC5 : 0;
            rowCount = cmd == 0 ? 0 : Math.Max(0, res.Affected);
            Done(inProc, 0, cmd, rowCount);
        }
    }

    /// <summary>
    /// SQL Server answers each column with its declared type. Here a column whose SQLite
    /// declaration TdsType.FromDecl does not map takes its type from its values. No non-null value
    /// gives nvarchar, and any byte array gives varbinary. Strings that all look like dates give
    /// datetime, and any other string gives nvarchar. Floating or decimal values give decimal(38,
    /// s), where s is the largest scale seen, capped at 10. Integers give a 4-byte int, or an
    /// 8-byte one when a value lies outside the int range (for example 3000000000).
    /// </summary>
    static TdsType Infer(List<object[]> rows, int c)
    {
        bool any = false, str = false, dates = true, bin = false, dbl = false, big = false;
        int scale = 0;
        foreach (var row in rows)
        {
            var v = row[c];
            if (v == null || v is DBNull) continue;
            any = true;
            if (v is string) { str = true; dates &= DateLike.IsMatch((string)v); }
            else if (v is byte[]) bin = true;
            else if (v is double || v is float || v is decimal)
            {
                dbl = true;
                decimal d = Convert.ToDecimal(v, CultureInfo.InvariantCulture) / 1.000000000000000000000000000m;
                scale = Math.Max(scale, Math.Min(10, (decimal.GetBits(d)[3] >> 16) & 0xFF));
            }
            else { long l = Convert.ToInt64(v); big |= l > int.MaxValue || l < int.MinValue; }
        }
        if (!any) return new TdsType(TKind.NVarChar);
        if (bin) return new TdsType(TKind.VarBinary);
        if (str) return dates ? new TdsType(TKind.DateTime, 8) : new TdsType(TKind.NVarChar);
        if (dbl) return new TdsType(TKind.Decimal) { Prec = 38, Scale = (byte)scale };
        return new TdsType(TKind.Int, big ? 8 : 4);
    }

    // The value of an expression: SELECT expr, first column of the first row.
    object Eval(List<Tok> expr, Dictionary<string, object> vars)
    {
        var sig = SqlText.Sig(expr);
        if (sig.Count == 1 && sig[0].IsVar) { Need(vars, sig[0].Text); return vars[sig[0].Text]; }
        var res = Query("SELECT " + SqlText.Rewrite(expr), vars);
        return res.Rows.Count > 0 ? Plain(res.Rows[0][0]) : null;
    }

    // Values kept in variables are what SQLite binds.
    static object Plain(object v)
    {
        if (v == null || v is DBNull) return null;
        if (v is DateTime) return TdsReader.DateValue((DateTime)v);
        if (v is Guid) return v.ToString();
        if (v is bool) return (bool)v ? 1L : 0L;
        if (v is decimal || v is float) return Convert.ToDouble(v, CultureInfo.InvariantCulture);
        if (v is int || v is short || v is byte) return Convert.ToInt64(v);
        return v;
    }

    // SELECT @a = e1, @b = e2 [FROM ...]: variables take the last row's values; where an expression
    // reads its own variable (SELECT @s = @s + ...), the rows are taken one by one, as T-SQL does.
    void SelectAssign(List<Tok> sig, int a, Dictionary<string, object> vars)
    {
        int end = a, d = 0;
        for (; end < sig.Count; end++)
        {
            if (sig[end].Is("(")) d++;
            if (sig[end].Is(")")) d--;
            if (d == 0 && (sig[end].Is("FROM") || sig[end].Is("WHERE") || sig[end].Is("ORDER") || sig[end].Is("GROUP"))) break;
        }
        var names = new List<string>();
        var text = new List<Tok>(sig.GetRange(0, a));
        foreach (var item in SqlText.Commas(sig.GetRange(a, end - a)))
        {
            var s = SqlText.Sig(item);
            if (s.Count < 3 || !s[0].IsVar || !s[1].Is("=")) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 15);
            Need(vars, s[0].Text);
            names.Add(s[0].Text);
            if (text.Count > a) text.Add(new Tok(K.Punct, ","));
            text.Add(new Tok(K.Space, " ")); text.AddRange(s.GetRange(2, s.Count - 2));
        }
        foreach (var x in sig.GetRange(end, sig.Count - end)) { text.Add(new Tok(K.Space, " ")); text.Add(x); }
        string sql = SqlText.Rewrite(text);
        var res = Query(sql, vars);
        bool byRow = sig.GetRange(a, end - a).Count(t => t.IsVar && names.Contains(t.Text)) > names.Count;
        for (int r = byRow ? 0 : res.Rows.Count - 1; r >= 0 && r < res.Rows.Count; r++)
        {
            var row = byRow ? Query("SELECT * FROM (" + sql + ") LIMIT 1 OFFSET " + r, vars).Rows[0] : res.Rows[r];
            for (int i = 0; i < names.Count; i++) vars[names[i]] = Plain(row[i]);
        }
        rowCount = res.Rows.Count;
    }

    static readonly string[] DbTypes = { "bigint", "binary", "bit", "char", "datetime", "decimal", "float", "image", "int", "money",
        "nchar", "ntext", "nvarchar", "real", "uniqueidentifier", "smalldatetime", "smallint", "smallmoney", "text", "timestamp",
        "tinyint", "varbinary", "varchar", "sql_variant", "", "xml", "", "", "", "", "", "date", "time", "datetime2", "datetimeoffset" };

    // What SqlCommandBuilder.DeriveParameters reads (sys.sp_procedure_params_100_managed) for a seed procedure.
    void DescribeParams(ProcDef p)
    {
        var names = new[] { "PARAMETER_NAME", "PARAMETER_TYPE", "MANAGED_DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH", "NUMERIC_PRECISION", "NUMERIC_SCALE", "TYPE_NAME" };
        var small = new TdsType(TKind.Int, 2);
        var types = new[] { new TdsType(TKind.NVarChar), small, small, new TdsType(TKind.Int, 4), small, small, new TdsType(TKind.NVarChar) };
        var rows = new List<object[]> { new object[] { "@RETURN_VALUE", 4L, 8L, DBNull.Value, 10L, 0L, "int" } };
        foreach (var pp in p.Params)
        {
            var m = Regex.Match(pp.Type ?? "", @"^\s*(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+))?\s*\))?");
            string tn = m.Groups[1].Value.ToLowerInvariant();
            if (tn == "numeric") tn = "decimal";
            long code = Array.IndexOf(DbTypes, tn); if (code < 0) code = 12;
            string a = m.Groups[2].Value, b = m.Groups[3].Value;
            bool dec = tn == "decimal";
            object size = !dec && a != "" ? (object)(a.ToLowerInvariant() == "max" ? 0L : long.Parse(a)) : DBNull.Value;
            rows.Add(new object[] { pp.Name, pp.Output ? 2L : 1L, code, size, dec ? (a != "" ? long.Parse(a) : 18L) : 0L, dec && b != "" ? long.Parse(b) : 0L, tn });
        }
        W.ColMetadata(names, types);
        foreach (var r in rows) W.Row(r, types);
        Done(true, 0, 0xC1, rows.Count);
    }

    // EXEC [@ret =] name [@p =] value [OUTPUT], ...
    void Exec(List<Tok> sig, Dictionary<string, object> vars, bool inProc)
    {
        int i = 1; string retVar = null;
        if (sig.Count > 3 && sig[1].IsVar && sig[2].Is("=")) { retVar = sig[1].Text; Need(vars, retVar); i = 3; }
        // EXEC (string): the string runs as a batch of its own.
        if (i < sig.Count && sig[i].Is("(")) { Batch(Convert.ToString(Eval(sig.GetRange(i + 1, sig.Count - i - 2), vars), CultureInfo.InvariantCulture)); return; }
        if (i >= sig.Count) throw new SqlError(102, "Incorrect syntax near 'EXEC'.");
        string name = sig[i++].Text;
        while (i < sig.Count && sig[i].Is("."))
        {
            name += "."; i++;
            if (i < sig.Count && (sig[i].Kind == K.Name || (sig[i].Kind == K.Word && !sig[i].Text.StartsWith("@")))) name += sig[i++].Text;
        }
        var args = new List<Arg>();
        if (i < sig.Count)
            foreach (var part in SqlText.Commas(sig.GetRange(i, sig.Count - i)))
            {
                var s = SqlText.Sig(part);
                var arg = new Arg();
                if (s.Count > 2 && s[0].IsVar && s[1].Is("=")) { arg.Name = s[0].Text; s = s.GetRange(2, s.Count - 2); }
                if (s.Count > 1 && (s[s.Count - 1].Is("OUTPUT") || s[s.Count - 1].Is("OUT"))) { arg.Output = true; s.RemoveAt(s.Count - 1); }
                if (arg.Output && s.Count == 1 && s[0].IsVar) arg.Target = s[0].Text;
                // A bare word is a string, as SQL Server takes it (EXEC p AUTOMAT_OPER).
                arg.Value = s.Count == 1 && s[0].Kind == K.Word && !s[0].Text.StartsWith("@") && !s[0].Is("NULL") ? s[0].Text : Eval(s, vars);
                args.Add(arg);
            }
        int status = Call(name, args);
        foreach (var arg in args) if (arg.Target != null) vars[arg.Target] = arg.Value;
        if (retVar != null) vars[retVar] = (long)status;
    }

    // Runs a procedure (a seed procedure or sp_executesql) with its arguments; sets the output
    // arguments' values, writes RETURNSTATUS and the DONEPROC, and returns the return status.
    public int Call(string name, List<Arg> args, Action<List<Arg>> writeOutputs = null)
    {
        CheckLicence(name);
        string key = SqlText.ProcKey(name);
        var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        List<List<Tok>> body;
        if (key == "sp_executesql")
        {
            if (args.Count == 0 || !(args[0].Value is string)) throw new SqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
            string text = (string)args[0].Value;
            CheckLicence(text);
            // Arguments given without names take the names of @params in their order.
            var declared = args.Count > 1 && args[1].Name == null && args[1].Value is string ps
                ? SqlText.Commas(SqlText.Sig(SqlText.Tokenize(ps))).Select(d => SqlText.Sig(d)[0].Text).ToList() : new List<string>();
            for (int i = 2; i < args.Count; i++)
                if (args[i].Name == null && i - 2 < declared.Count) args[i].Name = declared[i - 2];
            for (int i = 1; i < args.Count; i++)
                if (args[i].Name != null && !args[i].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)) vars[args[i].Name] = args[i].Value;
            body = SqlText.Split(SqlText.Tokenize(text));
        }
        else if (key == "sp_prepare")
        {
            // sp_prepare @handle OUTPUT, @params, @stmt [, @options]: keeps the statement, answers its handle.
            if (args.Count < 3 || !(args[2].Value is string)) throw new SqlError(214, "Procedure expects parameter '@stmt' of type 'ntext/nchar/nvarchar'.");
            prepared.Add((string)args[2].Value);
            args[0].Name = args[0].Name ?? "@handle";
            vars[args[0].Name] = (long)prepared.Count;
            body = new List<List<Tok>>();
        }
        else if (key == "sp_execute")
        {
            // SQL Server's sp_execute binds the values given after the handle to the prepared
            // statement's parameters. Here those values are ignored and the statement runs with no
            // variables, so any @name in it fails with error 137.
            int handle = args.Count > 0 ? Convert.ToInt32(args[0].Value, CultureInfo.InvariantCulture) : 0;
            if (handle < 1 || handle > prepared.Count) throw new SqlError(8179, "Could not find prepared statement with handle " + handle + ".");
            body = SqlText.Split(SqlText.Tokenize(prepared[handle - 1]));
        }
        else if (key.EndsWith("sp_procedure_params_100_managed"))
        {
            ProcDef p;
            string pn = args.Count > 0 ? args[0].Value as string : null;
            if (pn == null || !Program.Procs.TryGetValue(SqlText.ProcKey(pn), out p)) throw new SqlError(2812, "Could not find stored procedure '" + pn + "'.", 16, 62);
            DescribeParams(p);
            body = new List<List<Tok>>();
        }
        else
        {
            ProcDef p;
            if (!Program.Procs.TryGetValue(key, out p)) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.", 16, 62);
            int pos = 0;
            foreach (var a in args)
            {
                // SQL Server rejects a positional argument that follows a named one. Here such an
                // argument is accepted and takes the parameter at its position, counting the named
                // arguments before it.
                if (a.Name == null) { if (pos >= p.Params.Count) throw new SqlError(8144, "Procedure or function " + p.Name + " has too many arguments specified."); a.Name = p.Params[pos].Name; }
                pos++;
                if (!a.Name.StartsWith("@")) a.Name = "@" + a.Name;
                a.Name = a.Name.TrimEnd(); // SQL Server ignores trailing spaces of a parameter's name
                if (!p.Params.Any(x => x.Name.Equals(a.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(8145, a.Name + " is not a parameter for procedure " + p.Name + ".");
                vars[a.Name] = a.Value;
            }
            foreach (var pp in p.Params.Where(x => !vars.ContainsKey(x.Name)))
            {
                if (pp.Default == null) throw new SqlError(201, "Procedure or function '" + p.Name + "' expects parameter '" + pp.Name + "', which was not supplied.");
                vars[pp.Name] = Eval(pp.Default, vars);
            }
            body = SqlText.Split(p.Body);
        }
        bool outerNoCount = NoCount;
        returned = false; returnValue = 0L;
        bool outerClientText = clientText;
        clientText = key == "sp_executesql";
        Run(body, vars, true);
        clientText = outerClientText;
        returned = false;
        NoCount = outerNoCount;
        int status = Convert.ToInt32(returnValue ?? 0L, CultureInfo.InvariantCulture);
        foreach (var a in args) if (a.Output && a.Name != null) a.Value = vars.ContainsKey(a.Name) ? vars[a.Name] : null;
        W.ReturnStatus(status);
        if (writeOutputs != null) writeOutputs(args);
        lastDone = (int)W.M.Length;
        W.Done(0xFE, TdsWriter.DoneMore, 0xE0, 0);
        return status;
    }
}
