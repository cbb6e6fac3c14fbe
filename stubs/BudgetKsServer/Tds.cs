// Stand-in for the Budget-KS SQL Server database: the TDS pieces (packets, tokens, types)
// that Mono's System.Data.SqlClient uses, written from the public MS-TDS specification.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BudgetKsServer;

// Packets: 8-byte header (type, status, big-endian length, spid, packet id, window).
class TdsPackets
{
    readonly Stream s;
    public int PacketSize = 4096;
    byte packetId;
    public TdsPackets(Stream s) { this.s = s; }

    void ReadExact(byte[] b, int off, int n)
    {
        while (n > 0)
        {
            int r = s.Read(b, off, n);
            if (r <= 0) throw new EndOfStreamException();
            off += r; n -= r;
        }
    }

    // Reads one whole message; status is the OR of its packets' status bits.
    public byte[] Read(out byte type, out byte status)
    {
        var ms = new MemoryStream();
        var h = new byte[8];
        type = 0; status = 0;
        while (true)
        {
            ReadExact(h, 0, 8);
            type = h[0]; status |= h[1];
            int len = (h[2] << 8) | h[3];
            if (len < 8) throw new IOException("bad TDS packet length");
            var body = new byte[len - 8];
            ReadExact(body, 0, body.Length);
            ms.Write(body, 0, body.Length);
            if ((h[1] & 1) != 0) return ms.ToArray();
        }
    }

    public void Write(byte type, byte[] data)
    {
        int max = PacketSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            var p = new byte[n + 8];
            p[0] = type; p[1] = (byte)(last ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
            // Bytes 4 and 5 (the SPID) and byte 7 (the window) stay zero in every packet sent,
            // whereas a real server puts the session's SPID in the header of its packets.
            p[6] = ++packetId;
            Buffer.BlockCopy(data, off, p, 8, n);
            s.Write(p, 0, p.Length);
            off += n;
        } while (off < data.Length);
        s.Flush();
    }
}

enum TKind { Int, Bit, Float, Money, Decimal, DateTime, Guid, NVarChar, VarBinary }

// The few TDS types answered; anything else is mapped onto one of them.
class TdsType
{
    public TKind Kind;
    public int Size;          // bytes for Int/Float/Money; 0xFFFF = (max) for NVarChar/VarBinary
    public byte Prec = 38, Scale;
    public TdsType(TKind k, int size = 0) { Kind = k; Size = size; }
    public override string ToString() { return Kind + (Size != 0 ? "(" + Size + ")" : ""); }

    public static readonly byte[] Collation = { 0x19, 0x04, 0xD0, 0x00, 0x00 }; // Cyrillic_General_CI_AS

    public void WriteInfo(TdsWriter w)
    {
        switch (Kind)
        {
            case TKind.Int: w.U8(0x26); w.U8((byte)Size); break;
            case TKind.Bit: w.U8(0x68); w.U8(1); break;
            case TKind.Float: w.U8(0x6D); w.U8((byte)Size); break;
            case TKind.Money: w.U8(0x6E); w.U8((byte)Size); break;
            // Every date and time kind is answered as an 8-byte DATETIMN, so date, smalldatetime
            // and datetime2 columns lose their own types and datetime2 precision drops to 1/300 s,
            // where a real server at TDS 7.3 or later sends DATEN or DATETIME2N.
            case TKind.DateTime: w.U8(0x6F); w.U8(8); break;
            case TKind.Guid: w.U8(0x24); w.U8(16); break;
            // The length byte is always 17 whatever the precision, whereas a real server sends 5,
            // 9, 13 or 17 depending on the precision (for example 9 for precision 18).
            case TKind.Decimal: w.U8(0x6A); w.U8(17); w.U8(Prec); w.U8(Scale); break;
            // Non-max NVarChar and VarBinary columns always claim an 8000-byte maximum, and every
            // NVarChar carries the one fixed collation above, instead of the declared length and
            // the column's own collation that a real server reports.
            case TKind.NVarChar: w.U8(0xE7); w.U16(Size == 0xFFFF ? 0xFFFF : 8000); w.Bytes(Collation); break;
            case TKind.VarBinary: w.U8(0xA5); w.U16(Size == 0xFFFF ? 0xFFFF : 8000); break;
        }
    }

    // Writes a value already converted by Convert(): null/DBNull is NULL.
    public void WriteValue(TdsWriter w, object v)
    {
        bool nul = v == null || v is DBNull;
        if (Kind < TKind.NVarChar)
        {
            if (nul) { w.U8(0); return; }
            w.U8((byte)(Kind == TKind.Decimal ? 17 : Size));
        }
        switch (Kind)
        {
            case TKind.Int: long l = (long)v; for (int i = 0; i < Size; i++) w.U8((byte)(l >> (8 * i))); break;
            case TKind.Bit: w.U8((bool)v ? (byte)1 : (byte)0); break;
            case TKind.Float: w.Bytes(Size == 4 ? BitConverter.GetBytes((float)(double)v) : BitConverter.GetBytes((double)v)); break;
            case TKind.Money:
                long m = (long)decimal.Round((decimal)v * 10000m);
                if (Size == 4) w.I32((int)m); else { w.I32((int)(m >> 32)); w.I32((int)m); }
                break;
            case TKind.DateTime: // days since 1900 and 1/300 s since midnight
                var dt = (DateTime)v;
                w.I32((dt.Date - new DateTime(1900, 1, 1)).Days);
                w.I32((int)Math.Min(25919999, Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond)));
                break;
            case TKind.Guid: w.Bytes(((Guid)v).ToByteArray()); break;
            case TKind.Decimal: // sign, then the value times 10^scale as a 128-bit integer
                decimal d = decimal.Round((decimal)v, Scale), ip = Math.Abs(d);
                for (int i = 0; i < Scale; i++) ip *= 10;
                int[] bits = decimal.GetBits(decimal.Truncate(ip));
                w.U8(d < 0 ? (byte)0 : (byte)1); w.I32(bits[0]); w.I32(bits[1]); w.I32(bits[2]); w.I32(0);
                break;
            default: // NVarChar, VarBinary: 2-byte length, or PLP (total length, one chunk, terminator) for (max)
                byte[] b = nul ? null : v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                if (Size != 0xFFFF) w.U16(b == null ? 0xFFFF : b.Length);
                else if (b == null) w.I64(-1);
                else { w.I64(b.Length); if (b.Length > 0) { w.I32(b.Length); w.Bytes(b); } w.I32(0); break; }
                if (b != null) w.Bytes(b);
                break;
        }
    }

    // Converts a value from SQLite or a variable to what WriteValue takes for this type.
    public object Convert(object v)
    {
        if (v == null || v is DBNull) return DBNull.Value;
        var ci = CultureInfo.InvariantCulture;
        var s = v as string;
        switch (Kind)
        {
            case TKind.Int:
                if (v is bool) return (bool)v ? 1L : 0L;
                return s != null ? (long)decimal.Parse(s, NumberStyles.Float, ci) : System.Convert.ToInt64(v, ci);
            case TKind.Bit:
                if (s != null) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
                return System.Convert.ToDouble(v, ci) != 0;
            case TKind.Float: return s != null ? double.Parse(s, NumberStyles.Float, ci) : System.Convert.ToDouble(v, ci);
            case TKind.Money:
            case TKind.Decimal:
                if (v is bool) return (bool)v ? 1m : 0m;
                return s != null ? decimal.Parse(s, NumberStyles.Float, ci) : System.Convert.ToDecimal(v, ci);
            case TKind.DateTime:
                if (v is DateTime) return v;
                return DateTime.Parse(s ?? System.Convert.ToString(v, ci), ci, DateTimeStyles.None);
            case TKind.Guid:
                if (v is Guid) return v;
                if (v is byte[]) return new Guid((byte[])v);
                return new Guid(s ?? v.ToString());
            case TKind.VarBinary:
                if (v is byte[]) return v;
                if (v is Guid) return ((Guid)v).ToByteArray();
                return Encoding.UTF8.GetBytes(System.Convert.ToString(v, ci));
            default:
                if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", ci);
                if (v is bool) return (bool)v ? "1" : "0";
                if (v is byte[]) return Encoding.UTF8.GetString((byte[])v);
                return System.Convert.ToString(v, ci);
        }
    }

    // Maps a declared SQL type name (from the seed's CREATE TABLE) onto a TDS type; null if unknown.
    public static TdsType FromDecl(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        decl = decl.Trim().ToLowerInvariant();
        int p = decl.IndexOf('(');
        string b = (p >= 0 ? decl.Substring(0, p) : decl).Trim();
        if (b.EndsWith(" real")) b = b.Substring(0, b.Length - 5).TrimEnd(); // decimal/money stored as REAL
        switch (b)
        {
            case "int": case "integer": return new TdsType(TKind.Int, 4);
            case "bigint": return new TdsType(TKind.Int, 8);
            case "smallint": return new TdsType(TKind.Int, 2);
            case "tinyint": return new TdsType(TKind.Int, 1);
            case "bit": case "boolean": return new TdsType(TKind.Bit, 1);
            case "float": case "double": return new TdsType(TKind.Float, 8);
            case "real": return new TdsType(TKind.Float, 4);
            case "money": return new TdsType(TKind.Money, 8);
            case "smallmoney": return new TdsType(TKind.Money, 4);
            case "datetime": case "smalldatetime": case "date": case "datetime2": return new TdsType(TKind.DateTime, 8);
            case "uniqueidentifier": return new TdsType(TKind.Guid, 16);
            case "binary": case "varbinary": case "image": case "blob": case "timestamp": case "rowversion":
                return new TdsType(TKind.VarBinary);
            case "decimal": case "numeric":
                var t = new TdsType(TKind.Decimal) { Prec = 18 };
                if (p >= 0)
                {
                    var parts = decl.Substring(p + 1).TrimEnd(')', ' ').Split(',');
                    byte.TryParse(parts[0].Trim(), out t.Prec);
                    if (parts.Length > 1) byte.TryParse(parts[1].Trim(), out t.Scale);
                    if (t.Prec == 0 || t.Prec > 38) t.Prec = 38;
                }
                return t;
        }
        if (b.Contains("char") || b.Contains("text") || b == "xml" || b == "sysname") return new TdsType(TKind.NVarChar);
        return null;
    }
}

// Little-endian writer of token streams.
class TdsWriter
{
    public readonly MemoryStream M = new MemoryStream();
    public void U8(byte b) { M.WriteByte(b); }
    public void U16(int v) { U8((byte)v); U8((byte)(v >> 8)); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Bytes(byte[] b) { M.Write(b, 0, b.Length); }
    public void BVarChar(string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); U8((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { s = s ?? ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public byte[] ToArray() { return M.ToArray(); }

    // A token with a 2-byte length: body written by f.
    void Sized(byte token, Action<TdsWriter> f)
    {
        var inner = new TdsWriter(); f(inner);
        U8(token); U16((int)inner.M.Length); Bytes(inner.ToArray());
    }

    public void EnvChange(byte type, string nv, string ov) { Sized(0xE3, w => { w.U8(type); w.BVarChar(nv); w.BVarChar(ov); }); }
    public void EnvChangeBytes(byte type, byte[] nv, byte[] ov)
    {
        Sized(0xE3, w => { w.U8(type); w.U8((byte)nv.Length); w.Bytes(nv); w.U8((byte)ov.Length); w.Bytes(ov); });
    }

    public void Message(bool error, int number, byte state, byte cls, string msg, string proc)
    {
        Sized(error ? (byte)0xAA : (byte)0xAB, w =>
        {
            w.I32(number); w.U8(state); w.U8(cls); w.UsVarChar(msg);
            // The server name is always "BUDGETKS" and the line number is always 1, whatever batch
            // raised the message, while a real server reports its own name and the line that
            // failed.
            w.BVarChar("BUDGETKS"); w.BVarChar(proc ?? ""); w.I32(1);
        });
    }

    public void LoginAck(uint tdsVersion)
    {
        Sized(0xAD, w =>
        {
            w.U8(1);
            w.U8((byte)(tdsVersion >> 24)); w.U8((byte)(tdsVersion >> 16)); w.U8((byte)(tdsVersion >> 8)); w.U8((byte)tdsVersion);
            w.BVarChar("Microsoft SQL Server");
            w.U8(11); w.U8(0); w.U8(0x08); w.U8(0x34); // 11.0.2100
        });
    }

    public void ColMetadata(IList<string> names, IList<TdsType> types)
    {
        U8(0x81); U16(names.Count);
        for (int i = 0; i < names.Count; i++)
        {
            // UserType is always 0 and every column is flagged nullable, including columns
            // declared NOT NULL, which a real server would mark as non-nullable.
            I32(0); U16(0x0009); // nullable, updateable unknown
            types[i].WriteInfo(this);
            string n = names[i] ?? ""; BVarChar(n.Length > 128 ? n.Substring(0, 128) : n);
        }
    }

    public void Row(object[] values, IList<TdsType> types)
    {
        U8(0xD1);
        for (int i = 0; i < values.Length; i++) types[i].WriteValue(this, values[i]);
    }

    public const int DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;
    public void Done(byte token, int status, int curCmd, long count)
    {
        U8(token); U16(status); U16(curCmd); I64(count);
    }

    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    public void ReturnValue(int ordinal, string name, TdsType t, object v)
    {
        // The status byte is always 1 (an output parameter) and UserType is always 0 for every
        // returned value.
        U8(0xAC); U16(ordinal); BVarChar(name); U8(1); I32(0); U16(0x0009);
        t.WriteInfo(this); t.WriteValue(this, v);
    }
}

// Reader of request payloads (LOGIN7, SQL batch, RPC).
class TdsReader
{
    readonly byte[] b; public int Pos;
    public TdsReader(byte[] b, int pos = 0) { this.b = b; Pos = pos; }
    public bool More { get { return Pos < b.Length; } }
    public byte Peek() { return b[Pos]; }
    public byte U8() { return b[Pos++]; }
    public int U16() { int v = b[Pos] | (b[Pos + 1] << 8); Pos += 2; return v; }
    public int I32() { int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
    public long I64() { long v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, n); Pos += n; return r; }
    public string Chars(int n) { string s = Encoding.Unicode.GetString(b, Pos, n * 2); Pos += n * 2; return s; }
    public string BVarChar() { return Chars(U8()); }
    /// <summary>
    /// The ALL_HEADERS block, including any transaction descriptor, is skipped without being read,
    /// whereas a real server applies those headers to the request.
    /// </summary>
    public void SkipAllHeaders() { int n = BitConverter.ToInt32(b, Pos); if (n >= 4 && n < b.Length - Pos) Pos += n; }
    public string RestAsText() { return Encoding.Unicode.GetString(b, Pos, b.Length - Pos); }

    // Reads TYPE_INFO and the value of an RPC parameter; the value comes back as what SQLite binds
    // (long, double, string, byte[], null) and the type as the one to answer an output value in.
    public object TypedValue(out TdsType type)
    {
        byte id = U8();
        int len;
        switch (id)
        {
            case 0x26: // INTN
                type = new TdsType(TKind.Int, U8()); len = U8();
                return len == 0 ? null : (object)IntValue(len);
            case 0x68: // BITN
                U8(); type = new TdsType(TKind.Bit, 1); len = U8(); return len == 0 ? null : (object)(long)U8();
            case 0x6D: // FLTN
                type = new TdsType(TKind.Float, U8()); len = U8();
                if (len == 0) return null;
                return len == 4 ? (double)BitConverter.ToSingle(Bytes(4), 0) : BitConverter.ToDouble(Bytes(8), 0);
            case 0x6E: // MONEYN
                type = new TdsType(TKind.Money, U8()); len = U8();
                if (len == 0) return null;
                return (double)((len == 4 ? I32() : ((long)I32() << 32) | (uint)I32()) / 10000m);
            case 0x6F: // DATETIMN
                {
                    U8(); type = new TdsType(TKind.DateTime, 8); len = U8();
                    if (len == 0) return null;
                    var b1900 = new DateTime(1900, 1, 1);
                    if (len == 4) return DateValue(b1900.AddDays(U16()).AddMinutes(U16()));
                    int d = I32(); uint t = (uint)I32();
                    return DateValue(b1900.AddDays(d).AddMilliseconds(Math.Round(t * 10 / 3.0)));
                }
            case 0x28: // DATEN
                type = new TdsType(TKind.DateTime, 8); len = U8();
                return len == 0 ? null : DateValue(new DateTime(1, 1, 1).AddDays(U24()));
            case 0x29: case 0x2A: case 0x2B: // TIMEN, DATETIME2N, DATETIMEOFFSETN
                {
                    int scale = U8(); len = U8();
                    type = id == 0x29 ? new TdsType(TKind.NVarChar) : new TdsType(TKind.DateTime, 8);
                    if (len == 0) return null;
                    long t = 0;
                    for (int i = 0; i < (scale <= 2 ? 3 : scale <= 4 ? 4 : 5); i++) t |= (long)U8() << (8 * i);
                    for (int i = scale; i < 7; i++) t *= 10;
                    if (id == 0x29) return new TimeSpan(t).ToString(@"hh\:mm\:ss");
                    var dt = new DateTime(1, 1, 1).AddDays(U24()).AddTicks(t);
                    return DateValue(id == 0x2B ? dt.AddMinutes((short)U16()) : dt);
                }
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                {
                    U8(); type = new TdsType(TKind.Decimal) { Prec = U8(), Scale = U8() };
                    len = U8(); if (len == 0) return null;
                    bool pos = U8() == 1;
                    var raw = Bytes(len - 1); var w = new int[3];
                    for (int i = 0; i < Math.Min(12, raw.Length); i++) w[i / 4] |= raw[i] << (8 * (i % 4));
                    return (double)new decimal(w[0], w[1], w[2], !pos, type.Scale);
                }
            case 0x24: // GUID
                U8(); type = new TdsType(TKind.Guid, 16); len = U8(); return len == 0 ? null : new Guid(Bytes(16)).ToString();
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, BIGVARCHAR, BIGCHAR
            case 0xA5: case 0xAD: // BIGVARBINARY, BIGBINARY
                {
                    int max = U16(); bool bin = id == 0xA5 || id == 0xAD;
                    var coll = bin ? null : Bytes(5);
                    type = new TdsType(bin ? TKind.VarBinary : TKind.NVarChar, max == 0xFFFF ? 0xFFFF : 0);
                    byte[] data = max == 0xFFFF ? Plp() : ShortLenBytes();
                    return bin || data == null ? data : (object)Text(data, id == 0xE7 || id == 0xEF, coll);
                }
            case 0x63: case 0x23: case 0x22: // NTEXT, TEXT, IMAGE
                {
                    I32(); byte[] coll = id == 0x22 ? null : Bytes(5);
                    type = new TdsType(id == 0x22 ? TKind.VarBinary : TKind.NVarChar, 0xFFFF);
                    len = I32(); if (len == -1) return null;
                    var data = Bytes(len);
                    return id == 0x22 ? (object)data : Text(data, id == 0x63, coll);
                }
        }
        // Types such as xml, sql_variant and table-valued parameters end the request with this
        // exception, where a real server accepts them.
        throw new NotSupportedException("parameter type 0x" + id.ToString("X2") + " is not supported by the stand-in");
    }

    int U24() { return U8() | (U8() << 8) | (U8() << 16); }
    long IntValue(int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)U8() << (8 * i); return n == 1 ? v : n == 2 ? (short)v : n == 4 ? (int)v : v; }
    public static string DateValue(DateTime d)
    {
        return d.ToString(d.Millisecond != 0 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
    byte[] ShortLenBytes() { int n = U16(); return n == 0xFFFF ? null : Bytes(n); }
    byte[] Plp()
    {
        long total = I64();
        if (total == -1) return null;
        var ms = new MemoryStream();
        while (true) { int n = I32(); if (n == 0) break; ms.Write(b, Pos, n); Pos += n; }
        return ms.ToArray();
    }
    static string Text(byte[] data, bool unicode, byte[] coll)
    {
        if (unicode) return Encoding.Unicode.GetString(data);
        int cp = 1252;
        try { if (coll != null) cp = new CultureInfo((coll[0] | (coll[1] << 8) | ((coll[2] & 0x0F) << 16))).TextInfo.ANSICodePage; } catch { }
        try { return Encoding.GetEncoding(cp).GetString(data); } catch { return Encoding.GetEncoding(28591).GetString(data); }
    }
}
