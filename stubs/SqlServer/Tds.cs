// Stands in for Microsoft SQL Server for this project's tests and runs:
// the TDS wire format (packets, pre-login, login, SQL batch, RPC and transaction requests, result tokens).
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

record Message(byte Type, byte Status, byte[] Data);

class Column
{
    public string Name;
    public string Type; // SQL Server type text: int, bigint, decimal(p,s), float, datetime, nvarchar, bit, varbinary
}

class TdsStream
{
    readonly Stream s;
    public int PacketSize = 4096;
    byte packetId;

    public TdsStream(Stream stream) { s = stream; }

    public Message Read()
    {
        var data = new MemoryStream();
        var h = new byte[8];
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            if (!Fill(h)) return null;
            int len = BinaryPrimitives.ReadUInt16BigEndian(h.AsSpan(2));
            var body = new byte[len - 8];
            if (!Fill(body)) return null;
            if (first) { type = h[0]; status = h[1]; first = false; }
            data.Write(body);
            if ((h[1] & 1) != 0) break;
        }
        return new Message(type, status, data.ToArray());
    }

    bool Fill(byte[] b)
    {
        int n = 0;
        while (n < b.Length)
        {
            int r = s.Read(b, n, b.Length - n);
            if (r <= 0) return false;
            n += r;
        }
        return true;
    }

    public void Write(byte type, byte[] payload)
    {
        int max = PacketSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, payload.Length - off);
            var h = new byte[8];
            h[0] = type;
            h[1] = (byte)(off + n >= payload.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(h.AsSpan(2), (ushort)(n + 8));
            h[6] = ++packetId;
            s.Write(h);
            s.Write(payload, off, n);
            off += n;
        } while (off < payload.Length);
        s.Flush();
    }
}

/// <summary>Reads the little-endian fields of a request.</summary>
class Reader
{
    public readonly byte[] B;
    public int P;
    public Reader(byte[] b, int p = 0) { B = b; P = p; }
    public bool End => P >= B.Length;
    public byte U8() => B[P++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(B.AsSpan(P)); P += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(B.AsSpan(P)); P += 4; return v; }
    public uint U32() => (uint)I32();
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(B.AsSpan(P)); P += 8; return v; }
    public byte[] Bytes(int n) { var r = B.AsSpan(P, n).ToArray(); P += n; return r; }
    public string Ucs2(int chars) { var r = Encoding.Unicode.GetString(B, P, chars * 2); P += chars * 2; return r; }

    public void SkipAllHeaders() { int total = BinaryPrimitives.ReadInt32LittleEndian(B.AsSpan(P)); P += total; }

    /// <summary>One RPC parameter value read by its TYPE_INFO; sets isDefault when sent without a value.</summary>
    public object Value(out string name, out bool missing)
    {
        name = Ucs2(U8());
        byte status = U8();
        missing = (status & 2) != 0;
        byte t = U8();
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: // INTN BITN FLTN MONEYN DATETIMN GUID
            {
                U8();
                int len = U8();
                if (len == 0) return null;
                var v = Bytes(len);
                return t switch
                {
                    0x26 => len switch { 1 => (long)v[0], 2 => (long)BitConverter.ToInt16(v), 4 => (long)BitConverter.ToInt32(v), _ => BitConverter.ToInt64(v) },
                    0x68 => v[0] != 0,
                    0x6D => len == 4 ? (double)BitConverter.ToSingle(v) : BitConverter.ToDouble(v),
                    0x6E => (len == 4 ? BitConverter.ToInt32(v) : ((long)BitConverter.ToInt32(v) << 32) | BitConverter.ToUInt32(v, 4)) / 10000m,
                    0x6F => len == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2))
                                     : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3)),
                    _ => new Guid(v).ToString()
                };
            }
            case 0x6A: case 0x6C: // DECIMALN NUMERICN
            {
                U8(); U8(); byte scale = U8();
                int len = U8();
                if (len == 0) return null;
                bool pos = U8() == 1;
                var mag = new BigInteger(Bytes(len - 1), isUnsigned: true);
                decimal d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                d = decimal.Round(d, scale);
                return pos ? d : -d;
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (N)VARCHAR (N)CHAR VARBINARY BINARY
            {
                int max = U16();
                if (t != 0xA5 && t != 0xAD) Bytes(5);
                byte[] raw;
                if (max == 0xFFFF)
                {
                    long total = I64();
                    if (total == -1) return null;
                    var ms = new MemoryStream();
                    for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
                    raw = ms.ToArray();
                }
                else
                {
                    int len = U16();
                    if (len == 0xFFFF) return null;
                    raw = Bytes(len);
                }
                // varchar and char parameters are always decoded as Latin-1, and the five
                // collation bytes skipped above are ignored; SQL Server decodes them with the code
                // page of the collation that was sent.
                return t is 0xE7 or 0xEF ? Encoding.Unicode.GetString(raw) : t is 0xA7 or 0xAF ? Encoding.Latin1.GetString(raw) : raw;
            }
            case 0x63: case 0x23: // NTEXT TEXT
            {
                I32(); Bytes(5);
                int len = I32();
                if (len == -1) return null;
                var raw = Bytes(len);
                return t == 0x63 ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
            }
            case 0x28: // DATEN
            {
                int len = U8();
                if (len == 0) return null;
                var v = Bytes(3);
                return new DateTime(1, 1, 1).AddDays(v[0] | v[1] << 8 | v[2] << 16);
            }
            case 0x2A: // DATETIME2N
            {
                int scale = U8(), len = U8();
                if (len == 0) return null;
                var v = Bytes(len);
                long time = 0;
                for (int i = len - 4; i >= 0; i--) time = time << 8 | v[i];
                for (int i = scale; i < 7; i++) time *= 10;
                return new DateTime(1, 1, 1).AddDays(v[len - 3] | v[len - 2] << 8 | v[len - 1] << 16).AddTicks(time);
            }
        }
        // Parameters of any other type fail here with error 50000, whereas SQL Server accepts
        // them. This includes time, datetimeoffset, sql_variant and table-valued parameters.
        throw new SqlError(50000, $"Parameter type 0x{t:X2} is not carried by this stand-in.");
    }
}

/// <summary>Builds the token stream of one response.</summary>
class Writer
{
    readonly MemoryStream m = new();
    public byte[] ToArray() => m.ToArray();
    public void U8(int v) => m.WriteByte((byte)v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); m.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); m.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); m.Write(b); }
    public void Raw(byte[] b) => m.Write(b);
    public void BVarchar(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void UsVarchar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public void EnvChange(int type, string now, string was)
    {
        var w = new Writer();
        w.U8(type); w.BVarchar(now); w.BVarchar(was);
        Token(0xE3, w);
    }

    public void EnvChange(int type, byte[] now, byte[] was)
    {
        var w = new Writer();
        w.U8(type); w.U8(now.Length); w.Raw(now); w.U8(was.Length); w.Raw(was);
        Token(0xE3, w);
    }

    void Token(int token, Writer body)
    {
        var b = body.ToArray();
        U8(token); U16(b.Length); Raw(b);
    }

    public void LoginAck(uint tdsVersion)
    {
        var w = new Writer();
        w.U8(1);
        var v = new byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(v, tdsVersion);
        w.Raw(v);
        w.BVarchar("Microsoft SQL Server");
        w.Raw(new byte[] { 11, 0, 0x0B, 0xB8 });
        Token(0xAD, w);
        EnvChange(7, Collation, Array.Empty<byte>());
    }

    public void Message(bool error, int number, string text, int cls = 16)
    {
        var w = new Writer();
        w.I32(number); w.U8(1); w.U8(error ? cls : 0);
        // The server name is always "stub", the procedure name empty, the state 1 and the line
        // number 1. SQL Server sends its own server name, the procedure that raised the message
        // and the line in the batch.
        w.UsVarchar(text); w.BVarchar("stub"); w.BVarchar(""); w.I32(1);
        Token(error ? 0xAA : 0xAB, w);
    }

    public const int More = 1, Error = 2, Count = 0x10, Attn = 0x20;

    public void Done(int token, int status, int curCmd, long rows)
    {
        U8(token); U16(status); U16(curCmd); I64(rows);
    }

    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    public void Metadata(List<Column> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            I32(0); U16(0x09); // nullable, updatable unknown
            string t = c.Type;
            // Text columns other than nvarchar(max) are described as nvarchar with a maximum of
            // 8000 bytes, whatever length they declare. This includes varchar columns and
            // unrecognised types. varbinary also always gets 8000. Every decimal gets length 17
            // whatever its precision, and Row writes each value in the same 17 bytes. SQL Server
            // sends the declared type and length, and 5, 9, 13 or 17 bytes for a decimal by its
            // precision.
            if (t == "int") { U8(0x26); U8(4); }
            else if (t == "bigint") { U8(0x26); U8(8); }
            else if (t == "smallint") { U8(0x26); U8(2); }
            else if (t == "tinyint") { U8(0x26); U8(1); }
            else if (t == "bit") { U8(0x68); U8(1); }
            else if (t == "float") { U8(0x6D); U8(8); }
            else if (t == "real") { U8(0x6D); U8(4); }
            else if (t == "datetime") { U8(0x6F); U8(8); }
            else if (t.StartsWith("decimal")) { var (p, s) = PrecScale(t); U8(0x6C); U8(17); U8(p); U8(s); }
            else if (t == "varbinary") { U8(0xA5); U16(8000); }
            else if (t == "nvarchar(max)") { U8(0xE7); U16(0xFFFF); Raw(Collation); }
            else { U8(0xE7); U16(8000); Raw(Collation); }
            BVarchar(c.Name);
        }
    }

    public static (int, int) PrecScale(string t)
    {
        var parts = t.Substring(t.IndexOf('(') + 1).TrimEnd(')').Split(',');
        int p = Math.Clamp(int.Parse(parts[0]), 1, 38), s = parts.Length > 1 ? int.Parse(parts[1]) : 0;
        return (p, Math.Min(s, p));
    }

    /// <summary>A ROW token; values are already converted to the column's CLR type (or null).</summary>
    public void Row(List<Column> cols, object[] vals)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            string t = cols[i].Type;
            object v = vals[i];
            if (t == "nvarchar(max)")
            {
                if (v == null) { I64(-1); continue; }
                var b = Encoding.Unicode.GetBytes((string)v);
                I64(b.Length);
                if (b.Length > 0) { I32(b.Length); Raw(b); }
                I32(0);
                continue;
            }
            if (t.Contains("char") || t == "varbinary")
            {
                if (v == null) { U16(0xFFFF); continue; }
                var b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                U16(b.Length); Raw(b);
                continue;
            }
            if (v == null) { U8(0); continue; }
            switch (t)
            {
                case "int": U8(4); I32((int)(long)v); break;
                case "bigint": U8(8); I64((long)v); break;
                case "smallint": U8(2); U16((short)(long)v); break;
                case "tinyint": U8(1); U8((byte)(long)v); break;
                case "bit": U8(1); U8((bool)v ? 1 : 0); break;
                case "float": U8(8); I64(BitConverter.DoubleToInt64Bits((double)v)); break;
                case "real": U8(4); I32(BitConverter.SingleToInt32Bits((float)(double)v)); break;
                case "datetime":
                    var d = (DateTime)v;
                    long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                    int days = (d.Date - new DateTime(1900, 1, 1)).Days;
                    if (ticks >= 25920000) { ticks = 0; days++; }
                    U8(8); I32(days); I32((int)ticks);
                    break;
                default: // decimal(p,s)
                    var (_, s) = PrecScale(t);
                    decimal dv = decimal.Round((decimal)v, s, MidpointRounding.AwayFromZero);
                    var mag = BigInteger.Abs(new BigInteger(dv * (decimal)BigInteger.Pow(10, s)));
                    var bytes = new byte[16];
                    mag.TryWriteBytes(bytes, out _, isUnsigned: true);
                    U8(17); U8(dv >= 0 ? 1 : 0); Raw(bytes);
                    break;
            }
        }
    }
}
