// Stand-in for the Budget-KS SQL Server database: one client connection (pre-login, LOGIN7,
// SQL batches, RPC, transaction requests, attention), served on its own thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BudgetKsServer;

/// <summary>
/// Serves one client connection on its own thread in place of SQL Server, and answers every request
/// from a SQLite database rather than from SQL Server's engine.
/// </summary>
class Session
{
    readonly TcpClient client;
    readonly int id;
    TdsPackets io;
    string user = "-";
    readonly Runner run = new Runner();
    long tranId;
    readonly object gate = new object();
    bool busy, attention;

    static readonly string[] ProcIds = { null, "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute",
        "sp_cursorprepexec", "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose",
        "sp_executesql", "sp_prepare", "sp_execute", "sp_prepexec", "sp_prepexecrpc", "sp_unprepare" };

    public Session(TcpClient c, int id) { client = c; this.id = id; }

    void Log(string s) { Program.Log("#" + id + " " + user + " " + s); }

    public void Serve()
    {
        try
        {
            client.NoDelay = true;
            io = new TdsPackets(client.GetStream());
            byte type, status;
            var msg = io.Read(out type, out status);
            if (type == 0x12) { io.Write(4, PreLogin()); msg = io.Read(out type, out status); }
            if (type != 0x10 || !Login(msg)) return;
            // A reader thread takes the client's messages, so that an attention can stop a running statement.
            var queue = new BlockingCollection<Tuple<byte, byte, byte[]>>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        byte t, st;
                        var m = io.Read(out t, out st);
                        if (t == 6) lock (gate) if (busy) { attention = true; run.Interrupt(); continue; }
                        queue.Add(Tuple.Create(t, st, m));
                    }
                }
                catch (Exception) { }
                queue.Add(null);
            }) { IsBackground = true }.Start();
            while (true)
            {
                var item = queue.Take();
                if (item == null) break;
                type = item.Item1; status = item.Item2; msg = item.Item3;
                if ((status & 0x02) != 0 && type != 6) continue; // message the client asked to ignore
                var w = new TdsWriter();
                lock (gate) { busy = true; attention = false; }
                run.Begin(w);
                if ((status & 0x18) != 0) Reset(w);
                switch (type)
                {
                    case 0x01: Batch(msg); break;
                    case 0x03: Rpc(msg); break;
                    case 0x0E: Transaction(msg); break;
                    case 0x06: attention = true; break;
                    // A bulk load message gets this error here, like every other type not listed,
                    // although SQL Server accepts bulk load.
                    default: w.Message(true, 50000, 1, 16, "TDS message type " + type + " is not supported by the stand-in", ""); w.Done(0xFD, TdsWriter.DoneError, 0, 0); break;
                }
                lock (gate)
                {
                    busy = false;
                    if (attention) { Log("attention"); w = new TdsWriter(); w.Done(0xFD, TdsWriter.DoneAttn, 0, 0); }
                }
                io.Write(4, w.ToArray());
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        catch (Exception e) { Log("closed on " + e); }
        finally
        {
            if (run.Db != null) run.Db.Dispose();
            client.Close();
        }
    }

    // PRELOGIN answer: version, no encryption, no instance, no MARS.
    static byte[] PreLogin()
    {
        var w = new TdsWriter();
        byte[][] opts = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            w.U8((byte)i); w.U8((byte)(off >> 8)); w.U8((byte)off); w.U8(0); w.U8((byte)opts[i].Length);
            off += opts[i].Length;
        }
        w.U8(0xFF);
        foreach (var o in opts) w.Bytes(o);
        return w.ToArray();
    }

    bool Login(byte[] m)
    {
        uint tds = BitConverter.ToUInt32(m, 4);
        int packet = BitConverter.ToInt32(m, 8);
        Func<int, string> field = o => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, o), BitConverter.ToUInt16(m, o + 2) * 2);
        user = field(40);
        var pw = new byte[BitConverter.ToUInt16(m, 46) * 2];
        Buffer.BlockCopy(m, BitConverter.ToUInt16(m, 44), pw, 0, pw.Length);
        for (int i = 0; i < pw.Length; i++) { int b = pw[i] ^ 0xA5; pw[i] = (byte)(((b >> 4) | (b << 4)) & 0xFF); }
        string password = Encoding.Unicode.GetString(pw);
        // Any database name is accepted and only echoed back, and every session opens the same
        // SQLite file, whereas SQL Server fails the login when the database does not exist.
        string db = field(68);
        if (db == "") db = "Budget-KS";
        var w = new TdsWriter();
        if (!Program.CheckLogin(user, password))
        {
            Log("login failed (app '" + field(48) + "', host '" + field(36) + "')");
            w.Message(true, 18456, 1, 14, "Login failed for user '" + user + "'.", "");
            w.Done(0xFD, TdsWriter.DoneError, 0, 0);
            io.Write(4, w.ToArray());
            return false;
        }
        run.Db = Program.Open();
        run.Login = user;
        Log("login ok (database '" + db + "', app '" + field(48) + "')");
        if ((tds >> 24) < 0x72 || (tds >> 24) > 0x74) tds = 0x74000004;
        w.EnvChange(1, db, "master");
        w.Message(false, 5701, 2, 0, "Changed database context to '" + db + "'.", "");
        w.EnvChangeBytes(7, TdsType.Collation, new byte[0]);
        w.EnvChange(2, "us_english", "");
        w.LoginAck(tds);
        if (packet < 512 || packet > 32767) packet = 4096;
        w.EnvChange(4, packet.ToString(CultureInfo.InvariantCulture), "4096");
        w.Done(0xFD, 0, 0, 0);
        io.Write(4, w.ToArray());
        io.PacketSize = packet;
        return true;
    }

    // sp_reset_connection: a pooled connection taken again.
    void Reset(TdsWriter w)
    {
        // Only NOCOUNT, the open transaction and the temporary tables are reset here, while SQL
        // Server's sp_reset_connection also restores the other SET options.
        run.NoCount = false;
        try { using (var c = run.Db.CreateCommand()) { c.CommandText = "ROLLBACK"; c.ExecuteNonQuery(); } } catch (Exception) { }
        var temp = new List<string>(); // #tables go with the connection that made them
        using (var c = run.Db.CreateCommand()) { c.CommandText = "SELECT name FROM sqlite_temp_master WHERE type = 'table'"; using (var r = c.ExecuteReader()) while (r.Read()) temp.Add(r.GetString(0)); }
        foreach (var n in temp) using (var c = run.Db.CreateCommand()) { c.CommandText = "DROP TABLE temp.\"" + n + "\""; c.ExecuteNonQuery(); }
        w.EnvChangeBytes(18, new byte[0], new byte[0]);
    }

    void Fail(Exception e, byte doneToken)
    {
        // Errors that are not a SqlError all go out as number 50000, not as the number SQL Server
        // would give for that failure.
        var err = e as SqlError ?? new SqlError(50000, "Stand-in: " + e.Message);
        Log("error " + err.Number + ": " + err.Message);
        run.Error(err, "");
        run.W.Done(doneToken, TdsWriter.DoneError, 0, 0);
    }

    void Batch(byte[] m)
    {
        var r = new TdsReader(m);
        r.SkipAllHeaders();
        string text = r.RestAsText();
        Log("batch: " + OneLine(text));
        try
        {
            run.Batch(text);
            run.EndResponse();
        }
        catch (Exception e) { Fail(e, 0xFD); }
    }

    static string OneLine(string s) { return System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim(); }

    static string Show(object v)
    {
        if (v == null) return "NULL";
        if (v is string) { var t = (string)v; return "'" + (t.Length > 200 ? t.Substring(0, 200) + "..." : t).Replace("'", "''") + "'"; }
        if (v is byte[]) return "0x" + BitConverter.ToString((byte[])v).Replace("-", "");
        return Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    void Rpc(byte[] m)
    {
        var r = new TdsReader(m);
        r.SkipAllHeaders();
        try
        {
            while (r.More)
            {
                int nl = r.U16();
                string name;
                if (nl == 0xFFFF) { int pid = r.U16(); name = pid < ProcIds.Length ? ProcIds[pid] : "proc id " + pid; }
                else name = r.Chars(nl);
                r.U16(); // option flags
                var args = new List<Arg>();
                while (r.More && r.Peek() < 0x80)
                {
                    var a = new Arg();
                    string pn = r.BVarChar();
                    a.Name = pn == "" ? null : pn;
                    a.Output = (r.U8() & 1) != 0;
                    a.Value = r.TypedValue(out a.Type);
                    args.Add(a);
                }
                string shown = string.Join(", ", args.Select(a => (a.Name ?? "") + (a.Name != null ? "=" : "") + Show(a.Value) + (a.Output ? " OUTPUT" : "")));
                if (name == "sp_executesql" && args.Count > 0 && args[0].Value is string)
                    shown = OneLine((string)args[0].Value) + " | " +
                            string.Join(", ", args.Skip(1).Where(a => a.Name != null && a.Name != "@params").Select(a => a.Name + "=" + Show(a.Value) + (a.Output ? " OUTPUT" : "")));
                Log("rpc " + name + ": " + shown);
                run.Call(name, args, list =>
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var a = list[i];
                        if (!a.Output) continue;
                        object v = a.Type.Convert(a.Value);
                        if (a.Type.Kind == TKind.NVarChar && v is string && ((string)v).Length > 4000) a.Type.Size = 0xFFFF;
                        run.W.ReturnValue(i, a.Name ?? "", a.Type, v);
                    }
                });
                if (r.More && r.Peek() >= 0x80) r.U8(); // next RPC of a batch
            }
            run.EndResponse();
        }
        catch (Exception e) { Fail(e, 0xFE); }
    }

    // Transaction manager requests of SqlTransaction: begin, commit, rollback.
    void Transaction(byte[] m)
    {
        var r = new TdsReader(m);
        r.SkipAllHeaders();
        int req = r.U16();
        var w = run.W;
        var desc = BitConverter.GetBytes(tranId);
        // A save point request and any other request run nothing and get only a DONE, where SQL
        // Server makes the save point.
        string sql = req == 5 ? "BEGIN" : req == 7 ? "COMMIT" : req == 8 ? "ROLLBACK" : null;
        Log("transaction " + (sql ?? "request " + req));
        try
        {
            if (sql != null) using (var c = run.Db.CreateCommand()) { c.CommandText = sql; c.ExecuteNonQuery(); }
            if (req == 5) w.EnvChangeBytes(8, BitConverter.GetBytes(++tranId), new byte[0]);
            else if (req == 7) w.EnvChangeBytes(9, new byte[0], desc);
            else if (req == 8) w.EnvChangeBytes(10, new byte[0], desc);
            w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e) { Fail(new SqlError(3902, "SQLite: " + e.Message.Replace("\n", " ")), 0xFD); }
    }
}
