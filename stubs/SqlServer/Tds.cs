// A stand-in for SQL Server that forwards to PostgreSQL: TDS packets and tokens (MS-TDS 7.4), only
// what System.Data.SqlClient needs: messages in, token streams out, typed values both ways.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

static class Tds
{
    public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransMgr = 0x0E, Login7 = 0x10, PreLogin = 0x12;
    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
    /// <summary>Collation sent with character columns and at login: Latin1_General, code page 1252.</summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    public static readonly DateTime Epoch1900 = new(1900, 1, 1);

    /// <summary>Reads one whole message (all its packets). Returns false at end of stream.</summary>
    public static bool ReadMessage(Stream s, out byte type, out byte status, out byte[] payload)
    {
        type = status = 0; payload = null;
        var ms = new MemoryStream();
        var head = new byte[8];
        bool first = true;
        while (true)
        {
            if (!ReadExactly(s, head, 8)) return false;
            if (first) { type = head[0]; status = head[1]; first = false; }
            int len = BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2));
            var body = new byte[len - 8];
            if (!ReadExactly(s, body, body.Length)) return false;
            ms.Write(body);
            if ((head[1] & 0x01) != 0) break;
        }
        payload = ms.ToArray();
        return true;
    }

    static bool ReadExactly(Stream s, byte[] buf, int n)
    {
        int got = 0;
        while (got < n) { int r = s.Read(buf, got, n - got); if (r <= 0) return false; got += r; }
        return true;
    }

    /// <summary>Sends a message as packets of at most packetSize bytes.</summary>
    public static void Send(Stream s, byte type, byte[] data, int packetSize)
    {
        int max = packetSize - 8, off = 0;
        byte id = 1;
        var ms = new MemoryStream();
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            var head = new byte[8];
            head[0] = type; head[1] = (byte)(last ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(head.AsSpan(2), (ushort)(n + 8));
            // Every packet carries the same fixed SPID in header bytes 4 and 5, whatever the
            // session; SQL Server puts each connection's own session id there.
            BinaryPrimitives.WriteUInt16BigEndian(head.AsSpan(4), 0x0033);
            head[6] = id++;
            ms.Write(head);
            ms.Write(data, off, n);
            off += n;
        } while (off < data.Length);
        ms.WriteTo(s);
        s.Flush();
    }
}

/// <summary>Builds a token stream.</summary>
sealed class TokenWriter
{
    readonly MemoryStream ms = new();
    public byte[] ToArray() => ms.ToArray();
    public int Length => (int)ms.Length;

    public void B(byte v) => ms.WriteByte(v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); ms.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }
    public void Bytes(byte[] v) => ms.Write(v);
    public void Str(string v) => ms.Write(Encoding.Unicode.GetBytes(v));
    public void BVarchar(string v) { B((byte)v.Length); Str(v); }
    public void UsVarchar(string v) { U16(v.Length); Str(v); }

    public void EnvChange(byte type, string nv, string ov)
    {
        B(0xE3); U16(1 + 1 + 2 * nv.Length + 1 + 2 * ov.Length); B(type); BVarchar(nv); BVarchar(ov);
    }

    public void EnvChange(byte type, byte[] nv, byte[] ov)
    {
        B(0xE3); U16(1 + 1 + nv.Length + 1 + ov.Length); B(type); B((byte)nv.Length); Bytes(nv); B((byte)ov.Length); Bytes(ov);
    }

    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        B(0xAD); U16(1 + 4 + 1 + 2 * prog.Length + 4);
        // The acknowledgement always reports one fixed TDS version and one fixed server version,
        // whatever the client sent in LOGIN7; SQL Server negotiates the TDS version and reports
        // its own build.
        B(1); Bytes([0x74, 0x00, 0x00, 0x04]); BVarchar(prog); Bytes([15, 0, 0x07, 0xD0]);
    }

    public void Done(byte token, ushort status, ushort cmd, long count)
    {
        B(token); U16(status); U16(cmd); I64(count);
    }

    public void Message(bool error, int number, byte cls, string msg)
    {
        if (msg.Length > 4000) msg = msg[..4000];
        const string server = "SqlServerStandIn";
        B(error ? (byte)0xAA : (byte)0xAB);
        U16(4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 2 * server.Length + 1 + 4);
        // State and line number always go out as 1 and the procedure name empty; SQL Server sends
        // the real state, the procedure that raised the message and its line in it.
        I32(number); B(1); B(cls); UsVarchar(msg); BVarchar(server); BVarchar(""); I32(1);
    }

    // ---------------------------------------------------------------- result sets

    public void ColMetadata(IReadOnlyList<Column> cols)
    {
        B(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            // UserType 0 and one fixed flag word go out for every column, so nullability, identity
            // and the other column flags never follow the real column as they do in SQL Server.
            U32(0); U16(0x0009);
            switch (c.Type)
            {
                case ColType.Int: B(0x26); B(4); break;
                case ColType.BigInt: B(0x26); B(8); break;
                case ColType.Bit: B(0x68); B(1); break;
                // Decimals always claim precision 38, whatever the column was declared with; SQL
                // Server sends the column's own precision.
                case ColType.Decimal: B(0x6A); B(17); B(38); B((byte)c.Scale); break;
                case ColType.Float: B(0x6D); B(8); break;
                case ColType.Real: B(0x6D); B(4); break;
                case ColType.DateTime: B(0x6F); B(8); break;
                case ColType.Guid: B(0x24); B(16); break;
                case ColType.Binary: B(0xA5); U16(0xFFFF); break;
                default: B(0xE7); U16(c.Max ? 0xFFFF : 8000); Bytes(Tds.Collation); break;
            }
            var name = c.Name.Length > 128 ? c.Name[..128] : c.Name;
            BVarchar(name);
        }
    }

    public void Row(IReadOnlyList<Column> cols, object[] vals)
    {
        B(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], vals[i]);
    }

    void Value(Column c, object v)
    {
        bool nul = v == null || v is DBNull;
        switch (c.Type)
        {
            case ColType.Int: if (nul) B(0); else { B(4); I32(Convert.ToInt32(v)); } break;
            case ColType.BigInt: if (nul) B(0); else { B(8); I64(Convert.ToInt64(v)); } break;
            case ColType.Bit: if (nul) B(0); else { B(1); B((byte)(v is bool bb ? (bb ? 1 : 0) : Convert.ToInt64(v) != 0 ? 1 : 0)); } break;
            case ColType.Float: if (nul) B(0); else { B(8); I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); } break;
            case ColType.Real: if (nul) B(0); else { B(4); I32(BitConverter.SingleToInt32Bits(Convert.ToSingle(v))); } break;
            case ColType.Decimal:
                if (nul) { B(0); break; }
                {
                    var d = Math.Round((decimal)v, c.Scale);
                    var bits = decimal.GetBits(d);
                    int sc = (bits[3] >> 16) & 0xFF;
                    var mag = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
                    mag *= BigInteger.Pow(10, c.Scale - sc);
                    var raw = mag.ToByteArray(isUnsigned: true, isBigEndian: false);
                    var buf = new byte[16];
                    Array.Copy(raw, buf, Math.Min(16, raw.Length));
                    B(17); B((byte)(d < 0 ? 0 : 1)); Bytes(buf);
                }
                break;
            case ColType.DateTime:
                if (nul) { B(0); break; }
                {
                    var dt = (DateTime)v;
                    // Values before 1753 are raised to 1753-01-01 instead of being refused, since
                    // SQL Server's datetime type has no earlier dates.
                    if (dt < new DateTime(1753, 1, 1)) dt = new DateTime(1753, 1, 1);
                    int days = (dt.Date - Tds.Epoch1900).Days;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    B(8); I32(days); U32((uint)ticks);
                }
                break;
            case ColType.Guid: if (nul) B(0); else { B(16); Bytes(((Guid)v).ToByteArray()); } break;
            case ColType.Binary: Plp(nul ? null : (byte[])v); break;
            default:
                {
                    var bytes = nul ? null : Encoding.Unicode.GetBytes(Column.Text(v));
                    if (c.Max) Plp(bytes);
                    else if (bytes == null) U16(0xFFFF);
                    else { U16(bytes.Length); Bytes(bytes); }
                }
                break;
        }
    }

    void Plp(byte[] b)
    {
        if (b == null) { I64(-1); return; }
        I64(b.Length);
        if (b.Length > 0) { U32((uint)b.Length); Bytes(b); }
        U32(0);
    }
}

enum ColType { Int, BigInt, Bit, Decimal, Float, Real, DateTime, Guid, Binary, NVarChar }

sealed class Column
{
    public string Name = "";
    public ColType Type;
    public int Scale;
    public bool Max;

    public static string Text(object v) => v switch
    {
        string s => s,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        TimeSpan t => t.ToString("c", CultureInfo.InvariantCulture),
        bool b => b ? "1" : "0",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        Array a => "{" + string.Join(",", a.Cast<object>().Select(x => x == null ? "NULL" : Text(x))) + "}",
        _ => v.ToString()
    };
}

/// <summary>Reads little-endian values out of a request payload.</summary>
sealed class PayloadReader(byte[] d, int pos = 0)
{
    public int Pos = pos;
    public bool More => Pos < d.Length;
    public byte Peek => d[Pos];
    public byte B() => d[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(Pos)); Pos += 4; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(Pos)); Pos += 4; return v; }
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(d.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = d.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
    public string Str(int chars) { var v = Encoding.Unicode.GetString(d, Pos, chars * 2); Pos += chars * 2; return v; }
    public string BVarchar() => Str(B());
    public void SkipAllHeaders() { if (d.Length >= 4) { int n = BinaryPrimitives.ReadInt32LittleEndian(d); if (n >= 4 && n <= d.Length) Pos = n; } }

    byte[] Plp()
    {
        ulong total = (ulong)I64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true) { int n = (int)U32(); if (n == 0) break; ms.Write(Bytes(n)); }
        return ms.ToArray();
    }

    /// <summary>Reads TYPE_INFO and then the value of an RPC parameter; returns a SQL literal node.</summary>
    public Node Param()
    {
        byte t = B();
        switch (t)
        {
            case 0x1F: return Null;                                       // NULLTYPE
            case 0x30: return Int(B());                                   // tinyint
            case 0x32: return Bit(B());                                   // bit
            case 0x34: return Int((short)U16());
            case 0x38: return Int(I32());
            case 0x7F: return Int(I64());
            case 0x3B: return Float(BitConverter.Int32BitsToSingle(I32()));
            case 0x3E: return Float(BitConverter.Int64BitsToDouble(I64()));
            case 0x3D: return DateTime8();
            case 0x3C: { long hi = I32(), lo = U32(); return Dec(new BigInteger((hi << 32) | lo), 4); }
            case 0x7A: return Dec(new BigInteger(I32()), 4);
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E:    // INTN BITN FLTN DATETIMN MONEYN
                {
                    B();
                    int n = B();
                    if (n == 0) return Null;
                    if (t == 0x68) return Bit(B());
                    if (t == 0x26) return n switch { 1 => Int(B()), 2 => Int((short)U16()), 4 => Int(I32()), _ => Int(I64()) };
                    if (t == 0x6D) return n == 4 ? Float(BitConverter.Int32BitsToSingle(I32())) : Float(BitConverter.Int64BitsToDouble(I64()));
                    if (t == 0x6F)
                    {
                        if (n == 8) return DateTime8();
                        int days = U16(), mins = U16();
                        return Ts(Tds.Epoch1900.AddDays(days).AddMinutes(mins));
                    }
                    if (n == 8) { long hi = I32(), lo = U32(); return Dec(new BigInteger((hi << 32) | lo), 4); }
                    return Dec(new BigInteger(I32()), 4);
                }
            case 0x6A: case 0x6C:                                         // DECIMALN NUMERICN
                {
                    B(); B(); int scale = B();
                    int n = B();
                    if (n == 0) return Null;
                    bool pos = B() == 1;
                    var mag = new BigInteger(Bytes(n - 1), isUnsigned: true);
                    return Dec(pos ? mag : -mag, scale);
                }
            case 0x24:                                                    // GUIDN
                {
                    B(); int n = B();
                    return n == 0 ? Null : Node.S(new Guid(Bytes(16)).ToString());
                }
            case 0x28:                                                    // DATEN
                {
                    int n = B();
                    return n == 0 ? Null : Node.R("DATE '" + Date3().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'");
                }
            case 0x29: case 0x2A: case 0x2B:                              // TIMEN DATETIME2N DATETIMEOFFSETN
                {
                    int scale = B(); int n = B();
                    if (n == 0) return Null;
                    int tlen = n - (t == 0x29 ? 0 : 3) - (t == 0x2B ? 2 : 0);
                    var tb = new byte[8]; Array.Copy(Bytes(tlen), tb, tlen);
                    long units = BitConverter.ToInt64(tb);
                    var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                    if (t == 0x29) return Node.R("TIME '" + time.ToString("c", CultureInfo.InvariantCulture) + "'");
                    var dt = Date3().Add(time);
                    // TDS sends a datetimeoffset's date and time in UTC, so the "+00" keeps the
                    // instant; the offset read here is dropped, where SQL Server keeps it with the
                    // value.
                    if (t == 0x2B) { int off = (short)U16(); return Node.R("TIMESTAMPTZ '" + dt.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "+00'"); }
                    return Ts(dt);
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:                   // NVARCHAR NCHAR VARCHAR CHAR
                {
                    int max = U16(); Bytes(5);
                    var b = max == 0xFFFF ? Plp() : Short();
                    if (b == null) return Null;
                    return Node.S(t is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b));
                }
            case 0xA5: case 0xAD:                                         // VARBINARY BINARY
                {
                    int max = U16();
                    var b = max == 0xFFFF ? Plp() : Short();
                    return b == null ? Null : Node.R("'\\x" + Convert.ToHexString(b) + "'::bytea");
                }
            case 0x63: case 0x23: case 0x22:                              // NTEXT TEXT IMAGE
                {
                    I32(); if (t != 0x22) Bytes(5);
                    int n = I32();
                    if (n < 0) return Null;
                    var b = Bytes(n);
                    if (t == 0x22) return Node.R("'\\x" + Convert.ToHexString(b) + "'::bytea");
                    return Node.S(t == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b));
                }
            case 0xF1:                                                    // XML
                {
                    if (B() != 0) { BVarchar(); BVarchar(); Str(U16()); }
                    var b = Plp();
                    return b == null ? Null : Node.S(Encoding.Unicode.GetString(b));
                }
        }
        // Type codes not listed above, sql_variant and table-valued parameters among them, end
        // here with an error, where SQL Server accepts them.
        throw new SqlError($"The stand-in cannot read a parameter of TDS type 0x{t:X2}.");
    }

    byte[] Short() { int n = U16(); return n == 0xFFFF ? null : Bytes(n); }

    DateTime Date3() { var b = Bytes(3); int days = b[0] | (b[1] << 8) | (b[2] << 16); return DateTime.MinValue.AddDays(days); }

    Node DateTime8()
    {
        int days = I32(); uint ticks = U32();
        return Ts(Tds.Epoch1900.AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0))));
    }

    static readonly Node Null = new(K.Word, "NULL");
    // a bit is a smallint here (bit columns are smallint; a smallint result goes back as bit)
    static Node Bit(byte v) => Node.R(v != 0 ? "1::smallint" : "0::smallint");
    static Node Int(long v) => v < 0 ? Node.R("(" + v.ToString(CultureInfo.InvariantCulture) + ")") : new Node(K.Num, v.ToString(CultureInfo.InvariantCulture));
    static Node Float(double v) =>
        double.IsFinite(v) ? (v < 0 ? Node.R("(" + v.ToString("R", CultureInfo.InvariantCulture) + ")") : new Node(K.Num, v.ToString("R", CultureInfo.InvariantCulture)))
                           : Node.R("'" + (double.IsNaN(v) ? "NaN" : v > 0 ? "Infinity" : "-Infinity") + "'::float8");
    static Node Ts(DateTime d) => Node.R("TIMESTAMP '" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'");

    static Node Dec(BigInteger v, int scale)
    {
        var s = BigInteger.Abs(v).ToString(CultureInfo.InvariantCulture).PadLeft(scale + 1, '0');
        if (scale > 0) s = s[..^scale] + "." + s[^scale..];
        return v.Sign < 0 ? Node.R("(-" + s + ")") : new Node(K.Num, s);
    }
}
