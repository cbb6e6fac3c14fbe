// Stand-in for the Budget-KS SQL Server database: the program's start. It makes an SQLite database
// from the seed, keeps the seed's procedure bodies and serves TDS on 127.0.0.1 (a thread a connection).
//   mono BudgetKsServer.exe --port <p> --seed stubs/BudgetKsServer/seed.sql --log <file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace BudgetKsServer;

static class Program
{
    public static readonly Dictionary<string, ProcDef> Procs = new Dictionary<string, ProcDef>();
    // Scalar functions of the seed ("CREATE FUNCTION name @a type, ... RETURNS type AS SELECT ..."):
    // a call is replaced by the body's SELECT as a subquery, the arguments put in for the parameters.
    public static readonly Dictionary<string, ProcDef> Funcs = new Dictionary<string, ProcDef>();
    static string dbPath, connString;
    static TextWriter log;
    static readonly object logLock = new object();

    static int Main(string[] args)
    {
        int port = 0; string seed = null, logPath = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--seed") seed = args[i + 1];
            else if (args[i] == "--log") logPath = args[i + 1];
        }
        if (port <= 0 || seed == null)
        {
            Console.Error.WriteLine("usage: mono BudgetKsServer.exe --port <p> --seed <seed.sql> [--log <file>]");
            return 2;
        }
        log = logPath != null ? (TextWriter)new StreamWriter(logPath, true) : Console.Out;
        dbPath = Path.Combine(Path.GetTempPath(), "budgetks-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".db");
        foreach (var f in Directory.GetFiles(Path.GetTempPath(), "budgetks-*.db*")) // left by a killed run
        {
            var pid = Regex.Match(Path.GetFileName(f), @"\d+").Value;
            if (!Directory.Exists("/proc/" + pid)) try { File.Delete(f); } catch (Exception) { }
        }
        Cleanup();
        connString = "Data Source=" + dbPath + ";Version=3";
        AppDomain.CurrentDomain.ProcessExit += (s, e) => Cleanup();
        Console.CancelKeyPress += (s, e) => Cleanup();
        SqliteFunction.RegisterFunction(typeof(ConvertFunction));
        SqliteFunction.RegisterFunction(typeof(LeftFunction));
        SqliteFunction.RegisterFunction(typeof(Md5Function));
        SqliteFunction.RegisterFunction(typeof(VarcharFunction));
        try { LoadSeed(seed); }
        catch (Exception e) { Console.Error.WriteLine("seed " + seed + ": " + e.Message); Cleanup(); return 1; }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Log("listening on 127.0.0.1:" + port + " (seed " + seed + ", " + Procs.Count + " procedures)");
        Console.WriteLine("BudgetKsServer listening on 127.0.0.1:" + port);
        int n = 0;
        while (true)
        {
            var c = listener.AcceptTcpClient();
            var s = new Session(c, Interlocked.Increment(ref n));
            new Thread(s.Serve) { IsBackground = true }.Start();
        }
    }

    static void Cleanup()
    {
        foreach (var f in new[] { dbPath, dbPath + "-wal", dbPath + "-shm", dbPath + "-journal" })
            try { File.Delete(f); } catch (Exception) { }
    }

    public static SqliteConnection Open()
    {
        var c = new SqliteConnection(connString);
        c.Open();
        using (var cmd = c.CreateCommand()) { cmd.CommandText = "PRAGMA busy_timeout=10000"; cmd.ExecuteScalar(); }
        return c;
    }

    public static void Log(string s)
    {
        lock (logLock) { log.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + s.Replace("\r", " ").Replace("\n", " ")); log.Flush(); }
    }

    // Blocks split by GO lines: CREATE PROCEDURE blocks are kept, the rest run on SQLite as written.
    static void LoadSeed(string path)
    {
        using (var db = Open())
        {
            using (var cmd = db.CreateCommand()) { cmd.CommandText = "PRAGMA journal_mode=WAL"; cmd.ExecuteScalar(); }
            foreach (var block in Regex.Split(File.ReadAllText(path), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                var sig = SqlText.Sig(SqlText.Tokenize(block));
                if (sig.Count == 0) continue;
                if (sig.Count > 2 && sig[0].Is("CREATE") && (sig[1].Is("PROC") || sig[1].Is("PROCEDURE")))
                {
                    var p = ProcDef.Parse(block);
                    Runner.CheckLicence(p.Name);
                    Procs[SqlText.ProcKey(p.Name)] = p;
                    continue;
                }
                if (sig.Count > 2 && sig[0].Is("CREATE") && sig[1].Is("FUNCTION"))
                {
                    var f = ProcDef.Parse(block);
                    Funcs[SqlText.ProcKey(f.Name)] = f;
                    continue;
                }
                using (var cmd = db.CreateCommand()) { cmd.CommandText = block; cmd.ExecuteNonQuery(); }
            }
        }
    }

    public static bool CheckLogin(string user, string password)
    {
        using (var db = Open())
        using (var cmd = db.CreateCommand())
        {
            cmd.CommandText = "SELECT count(*) FROM stub_logins WHERE lower(name) = lower(@n) AND password = @p";
            cmd.Parameters.Add(new SqliteParameter("@n", user));
            cmd.Parameters.Add(new SqliteParameter("@p", password ?? ""));
            return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
        }
    }
}

// T-SQL LEFT(text, n) (SqlText.Rewrite renames it, LEFT being a keyword of SQLite): the first n characters.
[SqliteFunction(Name = "tsql_left", Arguments = 2, FuncType = FunctionType.Scalar)]
class LeftFunction : SqliteFunction
{
    public override object Invoke(object[] args)
    {
        if (args[0] == null || args[0] is DBNull) return null;
        string s = Convert.ToString(args[0]);
        int n = Convert.ToInt32(args[1]);
        return s.Length > n ? s.Substring(0, n) : s;
    }
}

// tsql_varchar(value) (SqlText.Rewrite puts it in a CAST to varchar or char): binary read as
// text in the code page of the database's collation (Cyrillic_General_CI_AS: windows-1251), as SQL
// Server reads it; other values as they are, for the CAST.
[SqliteFunction(Name = "tsql_varchar", Arguments = 1, FuncType = FunctionType.Scalar)]
class VarcharFunction : SqliteFunction
{
    public override object Invoke(object[] args)
    {
        if (args[0] == null || args[0] is DBNull) return null;
        return args[0] is byte[] b ? System.Text.Encoding.GetEncoding(1251).GetString(b) : args[0];
    }
}

// md5(text): the MD5 hash of the text's ASCII bytes in lower-case hex (seed procedures compare the
// password hashes that the pages send with those of the stored passwords).
[SqliteFunction(Name = "md5", Arguments = 1, FuncType = FunctionType.Scalar)]
class Md5Function : SqliteFunction
{
    public override object Invoke(object[] args)
    {
        if (args[0] == null || args[0] is DBNull) return null;
        using (var md5 = System.Security.Cryptography.MD5.Create())
            return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(Convert.ToString(args[0])))).Replace("-", "").ToLowerInvariant();
    }
}

// T-SQL CONVERT(type, value [, style]) (the type is passed quoted by SqlText.Rewrite): a date as
// 'YYYY-MM-DD HH:MM:SS' for the datetime types, as yyyymmdd for style 112; other values as they are.
[SqliteFunction(Name = "convert", Arguments = -1, FuncType = FunctionType.Scalar)]
class ConvertFunction : SqliteFunction
{
    public override object Invoke(object[] args)
    {
        if (args.Length < 2 || args[1] == null || args[1] is DBNull) return null;
        DateTime d;
        string s = Convert.ToString(args[1], System.Globalization.CultureInfo.InvariantCulture);
        bool date = DateTime.TryParseExact(s, new[] { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFF" },
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d);
        if (date && args.Length > 2 && Convert.ToString(args[2]) == "112") return d.ToString("yyyyMMdd");
        if (date && Convert.ToString(args[0]).StartsWith("datetime", StringComparison.OrdinalIgnoreCase)) return d.ToString("yyyy-MM-dd HH:mm:ss");
        return args[1];
    }
}
