// TDS 7.4 framing and value coding for the SQL Server stand-in (see Program.cs).
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn;

/// <summary>The type of a column or parameter, as the stand-in reports and reads it.</summary>
public sealed class SqlType
{
    public enum TypeKind { Int, BigInt, SmallInt, TinyInt, Bit, Decimal, Money, Float, Real, NVarChar, VarBinary, DateTime }
    public TypeKind Kind;
    public int Precision = 18, Scale;
    public bool Max, Nullable = true, Identity;
    public string Name = "";

    public static SqlType Of(TypeKind k) => new SqlType { Kind = k };

    /// <summary>Reads a declared column type such as "decimal(9,2)", "varchar(50)" or "int".</summary>
    public static SqlType Parse(string decl)
    {
        string d = (decl ?? "").Trim().ToLowerInvariant();
        string baseName = d.Split('(')[0].Trim();
        var t = new SqlType();
        var args = d.Contains('(') ? d[(d.IndexOf('(') + 1)..].TrimEnd(')').Split(',').Select(s => s.Trim()).ToArray() : Array.Empty<string>();
        switch (baseName)
        {
            case "int": case "integer": t.Kind = TypeKind.Int; break;
            case "bigint": t.Kind = TypeKind.BigInt; break;
            case "smallint": t.Kind = TypeKind.SmallInt; break;
            case "tinyint": t.Kind = TypeKind.TinyInt; break;
            case "bit": t.Kind = TypeKind.Bit; break;
            // Smallmoney gets the same 19,4 money type, so it is described and sent as 8-byte
            // money. SQL Server uses 4 bytes for smallmoney.
            case "money": case "smallmoney": t.Kind = TypeKind.Money; t.Scale = 4; t.Precision = 19; break;
            case "decimal": case "numeric":
                t.Kind = TypeKind.Decimal;
                t.Precision = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 18;
                t.Scale = args.Length > 1 && int.TryParse(args[1], out int s) ? s : 0;
                break;
            // Any float(n) becomes an 8-byte Float, although SQL Server stores float(1) to
            // float(24) as real.
            case "float": case "double": t.Kind = TypeKind.Float; break;
            case "real": t.Kind = TypeKind.Real; break;
            // Date, smalldatetime and datetime2 all become DateTime and go out as 8-byte datetime
            // (0x6F, length 8). SQL Server describes each of them with its own type.
            case "datetime": case "smalldatetime": case "date": case "datetime2": t.Kind = TypeKind.DateTime; break;
            case "varbinary": case "binary": case "image": case "blob": t.Kind = TypeKind.VarBinary; t.Max = true; break;
            default:
                t.Kind = TypeKind.NVarChar;
                // An unrecognized type name becomes nvarchar instead of an error, and char or
                // varchar lose their declared length.
                t.Max = args.Length > 0 && (args[0] == "max" || args[0] == "-1") || baseName == "text" || baseName == "ntext" || baseName == "" || args.Length == 0 && baseName != "char" && baseName != "nchar" && baseName != "varchar" && baseName != "nvarchar";
                break;
        }
        return t;
    }

    public bool IsText => Kind == TypeKind.NVarChar;
}

/// <summary>Reads the payload of client messages.</summary>
public sealed class TdsReader
{
    readonly byte[] b;
    public int Pos;
    public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
    public bool Eof => Pos >= b.Length;
    public byte U8() => b[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(Pos)); Pos += 4; return v; }
    public uint U32() => (uint)I32();
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = b.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
    public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Ucs2(U8());
    public string UsVarChar() => Ucs2(U16());
    public void SkipAllHeaders() { int len = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(Pos)); Pos += len; }

    /// <summary>TYPE_INFO of a parameter or bulk column.</summary>
    public (byte type, SqlType t, int len) TypeInfo()
    {
        byte ty = U8();
        var t = new SqlType();
        int len = 0;
        switch (ty)
        {
            case 0x26: len = U8(); t.Kind = len switch { 1 => SqlType.TypeKind.TinyInt, 2 => SqlType.TypeKind.SmallInt, 8 => SqlType.TypeKind.BigInt, _ => SqlType.TypeKind.Int }; break;
            case 0x30: t.Kind = SqlType.TypeKind.TinyInt; len = 1; break;
            case 0x34: t.Kind = SqlType.TypeKind.SmallInt; len = 2; break;
            case 0x38: t.Kind = SqlType.TypeKind.Int; len = 4; break;
            case 0x7F: t.Kind = SqlType.TypeKind.BigInt; len = 8; break;
            case 0x32: t.Kind = SqlType.TypeKind.Bit; len = 1; break;
            case 0x68: len = U8(); t.Kind = SqlType.TypeKind.Bit; break;
            case 0x3E: t.Kind = SqlType.TypeKind.Float; len = 8; break;
            case 0x3B: t.Kind = SqlType.TypeKind.Real; len = 4; break;
            case 0x6D: len = U8(); t.Kind = len == 4 ? SqlType.TypeKind.Real : SqlType.TypeKind.Float; break;
            case 0x3C: t.Kind = SqlType.TypeKind.Money; len = 8; break;
            case 0x7A: t.Kind = SqlType.TypeKind.Money; len = 4; break;
            case 0x6E: len = U8(); t.Kind = SqlType.TypeKind.Money; break;
            case 0x3D: t.Kind = SqlType.TypeKind.DateTime; len = 8; break;
            case 0x3A: t.Kind = SqlType.TypeKind.DateTime; len = 4; break;
            case 0x6F: len = U8(); t.Kind = SqlType.TypeKind.DateTime; break;
            case 0x28: t.Kind = SqlType.TypeKind.DateTime; break;
            case 0x29: case 0x2A: case 0x2B: t.Kind = SqlType.TypeKind.DateTime; t.Scale = U8(); break;
            case 0x6A: case 0x6C: case 0x37: case 0x3F: len = U8(); t.Kind = SqlType.TypeKind.Decimal; t.Precision = U8(); t.Scale = U8(); break;
            case 0x24: len = U8(); t.Kind = SqlType.TypeKind.NVarChar; break;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                len = U16(); Bytes(5); t.Kind = SqlType.TypeKind.NVarChar; t.Max = len == 0xFFFF; break;
            case 0xA5: case 0xAD: len = U16(); t.Kind = SqlType.TypeKind.VarBinary; t.Max = len == 0xFFFF; break;
            case 0x63: case 0x23: case 0x22: // ntext, text, image: as SqlClient sends a long RPC parameter
                I32(); if (ty != 0x22) Bytes(5);
                t.Kind = ty == 0x22 ? SqlType.TypeKind.VarBinary : SqlType.TypeKind.NVarChar; len = -1; break;
            default: throw new NotSupportedException($"TDS type 0x{ty:X2}");
        }
        return (ty, t, len);
    }

    /// <summary>Reads one value of the given TYPE_INFO; null for NULL.</summary>
    public object Value(byte ty, SqlType t, int len)
    {
        switch (ty)
        {
            case 0x30: return (long)U8();
            case 0x34: return (long)(short)U16();
            case 0x38: return (long)I32();
            case 0x7F: return I64();
            case 0x32: return U8() != 0;
            case 0x3E: return BitConverter.Int64BitsToDouble(I64());
            case 0x3B: return (double)BitConverter.Int32BitsToSingle(I32());
            case 0x3C: return ReadMoney8();
            case 0x7A: return I32() / 10000m;
            case 0x3D: return ReadDateTime8();
            case 0x3A: { int days = U16(); int mins = U16(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins); }
            case 0x63: case 0x23: case 0x22:
                {
                    int n = I32();
                    if (n == -1) return null;
                    var raw = Bytes(n); return ty == 0x22 ? raw : ty == 0x63 ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
                }
        }
        if (t.Kind == SqlType.TypeKind.NVarChar || t.Kind == SqlType.TypeKind.VarBinary)
        {
            if (ty == 0x24) { int gl = U8(); return gl == 0 ? null : new Guid(Bytes(gl)).ToString(); }
            byte[] raw;
            if (t.Max)
            {
                ulong total = (ulong)I64();
                if (total == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                for (int chunk = I32(); chunk != 0; chunk = I32()) ms.Write(Bytes(chunk));
                raw = ms.ToArray();
            }
            else
            {
                int n = U16();
                if (n == 0xFFFF) return null;
                raw = Bytes(n);
            }
            if (t.Kind == SqlType.TypeKind.VarBinary) return raw;
            return ty == 0xE7 || ty == 0xEF ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
        }
        if (ty == 0x28 || ty == 0x29 || ty == 0x2A || ty == 0x2B)
        {
            int n = U8();
            if (n == 0) return null;
            var raw = Bytes(n);
            int timeLen = ty == 0x28 ? 0 : t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
            long ticks = 0;
            for (int i = timeLen - 1; i >= 0; i--) ticks = ticks * 256 + raw[i];
            // For datetimeoffset (0x2B) the two offset bytes at the end of raw are never used, so
            // the offset is dropped from the result.
            int days = raw[timeLen] | raw[timeLen + 1] << 8 | raw[timeLen + 2] << 16;
            var dt = new DateTime(1, 1, 1).AddDays(days);
            if (timeLen > 0) dt = dt.AddTicks(ticks * (long)Math.Pow(10, 7 - t.Scale));
            return dt;
        }
        int l = U8();
        if (l == 0) return null;
        switch (t.Kind)
        {
            case SqlType.TypeKind.TinyInt: case SqlType.TypeKind.SmallInt: case SqlType.TypeKind.Int: case SqlType.TypeKind.BigInt:
                return l switch { 1 => (long)U8(), 2 => (long)(short)U16(), 4 => (long)I32(), _ => I64() };
            case SqlType.TypeKind.Bit: return U8() != 0;
            case SqlType.TypeKind.Float: case SqlType.TypeKind.Real:
                return l == 4 ? (double)BitConverter.Int32BitsToSingle(I32()) : BitConverter.Int64BitsToDouble(I64());
            case SqlType.TypeKind.Money: return l == 4 ? I32() / 10000m : ReadMoney8();
            case SqlType.TypeKind.DateTime:
                if (l == 4) { int days = U16(); int mins = U16(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins); }
                return ReadDateTime8();
            case SqlType.TypeKind.Decimal:
                {
                    bool positive = U8() == 1;
                    var mag = Bytes(l - 1);
                    var v = new System.Numerics.BigInteger(mag, isUnsigned: true);
                    decimal d = (decimal)v / (decimal)Math.Pow(10, t.Scale);
                    return positive ? d : -d;
                }
        }
        throw new NotSupportedException("value of " + t.Kind);
    }

    decimal ReadMoney8() { long hi = I32(); long lo = U32(); return ((hi << 32) | lo) / 10000m; }
    DateTime ReadDateTime8() { int days = I32(); uint ticks = U32(); return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10.0 / 3.0)); }
}

/// <summary>Builds a server message as a byte buffer; Session splits it into packets.</summary>
public sealed class TdsWriter
{
    public readonly MemoryStream Ms = new();
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public void U8(int v) => Ms.WriteByte((byte)v);
    public void U16(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); Ms.Write(s); }
    public void I32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); Ms.Write(s); }
    public void I64(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); Ms.Write(s); }
    public void Bytes(byte[] b) => Ms.Write(b);
    public void Ucs2(string s) => Ms.Write(Encoding.Unicode.GetBytes(s));
    public void BVarChar(string s) { U8(s.Length); Ucs2(s); }
    public void UsVarChar(string s) { U16(s.Length); Ucs2(s); }

    public void EnvChange(int type, string newValue, string oldValue)
    {
        var body = new TdsWriter();
        body.U8(type); body.BVarChar(newValue); body.BVarChar(oldValue);
        U8(0xE3); U16((int)body.Ms.Length); Bytes(body.Ms.ToArray());
    }

    public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
    {
        U8(0xE3); U16(3 + newValue.Length + oldValue.Length);
        U8(type); U8(newValue.Length); Bytes(newValue); U8(oldValue.Length); Bytes(oldValue);
    }

    public void Message(bool error, int number, int cls, string text, string server)
    {
        var body = new TdsWriter();
        // State, line number and procedure name are fixed at 1, 1 and empty for every message,
        // where SQL Server reports where the error arose.
        body.I32(number); body.U8(1); body.U8(cls); body.UsVarChar(text); body.BVarChar(server); body.BVarChar(""); body.I32(1);
        U8(error ? 0xAA : 0xAB); U16((int)body.Ms.Length); Bytes(body.Ms.ToArray());
    }

    public const int DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
    /// <summary>
    /// The current-command field carries the same value in every DONE token, whichever statement
    /// ran.
    /// </summary>
    public void Done(int token, int status, long rows) { U8(token); U16(status); U16(0xC1); I64(rows); }

    public void ColMetadata(IList<SqlType> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            I32(0);
            U16((c.Nullable ? 1 : 0) | 0x08 | (c.Identity ? 0x10 : 0));
            TypeInfo(c);
            BVarChar(c.Name ?? "");
        }
    }

    /// <summary>Always the widest form: SqlBulkCopy writes 17 bytes whatever length it was told.</summary>
    public static int DecimalLength(int precision) => 17;

    /// <summary>SQL Server's fixed-length type for a NOT NULL column, which has no length byte.</summary>
    static int Fixed(SqlType c) => c.Nullable ? 0 : c.Kind switch
    {
        SqlType.TypeKind.Int => 0x38, SqlType.TypeKind.BigInt => 0x7F, SqlType.TypeKind.SmallInt => 0x34, SqlType.TypeKind.TinyInt => 0x30, SqlType.TypeKind.Bit => 0x32,
        SqlType.TypeKind.Float => 0x3E, SqlType.TypeKind.Real => 0x3B, SqlType.TypeKind.Money => 0x3C, SqlType.TypeKind.DateTime => 0x3D, _ => 0
    };

    public void TypeInfo(SqlType c)
    {
        if (Fixed(c) != 0) { U8(Fixed(c)); return; }
        switch (c.Kind)
        {
            case SqlType.TypeKind.Int: U8(0x26); U8(4); break;
            case SqlType.TypeKind.BigInt: U8(0x26); U8(8); break;
            case SqlType.TypeKind.SmallInt: U8(0x26); U8(2); break;
            case SqlType.TypeKind.TinyInt: U8(0x26); U8(1); break;
            case SqlType.TypeKind.Bit: U8(0x68); U8(1); break;
            case SqlType.TypeKind.Float: U8(0x6D); U8(8); break;
            case SqlType.TypeKind.Real: U8(0x6D); U8(4); break;
            case SqlType.TypeKind.Money: U8(0x6E); U8(8); break;
            case SqlType.TypeKind.DateTime: U8(0x6F); U8(8); break;
            case SqlType.TypeKind.Decimal: U8(0x6A); U8(DecimalLength(c.Precision)); U8(c.Precision); U8(c.Scale); break;
            case SqlType.TypeKind.VarBinary: U8(0xA5); U16(0xFFFF); break;
            // Varchar and char columns are described as nvarchar (0xE7) and sent as UCS-2. SQL
            // Server describes varchar as 0xA7 with single-byte data.
            default: U8(0xE7); U16(c.Max ? 0xFFFF : 8000); Bytes(Collation); break;
        }
    }

    /// <summary>Writes a value already converted to the column's .NET type (see Convert in Engine).</summary>
    public void Value(SqlType c, object v)
    {
        bool isNull = v == null || v is DBNull;
        if (Fixed(c) != 0)
        {
            // The same bytes as the nullable form without its length byte.
            var w = new TdsWriter();
            w.Value(new SqlType { Kind = c.Kind, Nullable = true }, v);
            Ms.Write(w.Ms.ToArray(), 1, (int)w.Ms.Length - 1);
            return;
        }
        switch (c.Kind)
        {
            case SqlType.TypeKind.Int: case SqlType.TypeKind.BigInt: case SqlType.TypeKind.SmallInt: case SqlType.TypeKind.TinyInt:
                {
                    int len = c.Kind switch { SqlType.TypeKind.Int => 4, SqlType.TypeKind.BigInt => 8, SqlType.TypeKind.SmallInt => 2, _ => 1 };
                    if (isNull) { U8(0); return; }
                    long l = System.Convert.ToInt64(v); U8(len);
                    if (len == 8) I64(l); else if (len == 4) I32((int)l); else if (len == 2) U16((int)l); else U8((int)l);
                    return;
                }
            case SqlType.TypeKind.Bit: if (isNull) U8(0); else { U8(1); U8(System.Convert.ToBoolean(v) ? 1 : 0); } return;
            case SqlType.TypeKind.Float: if (isNull) U8(0); else { U8(8); I64(BitConverter.DoubleToInt64Bits(System.Convert.ToDouble(v))); } return;
            case SqlType.TypeKind.Real: if (isNull) U8(0); else { U8(4); I32(BitConverter.SingleToInt32Bits(System.Convert.ToSingle(v))); } return;
            case SqlType.TypeKind.Money:
                if (isNull) { U8(0); return; }
                {
                    long m = (long)Math.Round(System.Convert.ToDecimal(v) * 10000m);
                    U8(8); I32((int)(m >> 32)); I32((int)(m & 0xFFFFFFFF));
                    return;
                }
            case SqlType.TypeKind.DateTime:
                if (isNull) { U8(0); return; }
                {
                    var d = (DateTime)v;
                    var baseDate = new DateTime(1900, 1, 1);
                    int days = (int)(d.Date - baseDate).TotalDays;
                    uint ticks = (uint)Math.Round((d - d.Date).TotalMilliseconds * 0.3);
                    U8(8); I32(days); I32((int)ticks);
                    return;
                }
            case SqlType.TypeKind.Decimal:
                {
                    if (isNull) { U8(0); return; }
                    decimal d = Math.Round(System.Convert.ToDecimal(v), c.Scale);
                    int len = DecimalLength(c.Precision);
                    var mag = new System.Numerics.BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, c.Scale));
                    var bytes = new byte[len - 1];
                    var mb = mag.ToByteArray(isUnsigned: true);
                    Array.Copy(mb, bytes, Math.Min(mb.Length, bytes.Length));
                    U8(len); U8(d < 0 ? 0 : 1); Bytes(bytes);
                    return;
                }
            case SqlType.TypeKind.VarBinary:
                Plp(isNull ? null : (byte[])v);
                return;
            default:
                {
                    byte[] raw = isNull ? null : Encoding.Unicode.GetBytes(v.ToString());
                    if (c.Max) { Plp(raw); return; }
                    if (raw == null) { U16(0xFFFF); return; }
                    if (raw.Length > 8000) raw = raw.AsSpan(0, 8000).ToArray();
                    U16(raw.Length); Bytes(raw);
                    return;
                }
        }
    }

    void Plp(byte[] raw)
    {
        if (raw == null) { I64(-1); return; }
        I64(raw.Length);
        if (raw.Length > 0) { I32(raw.Length); Bytes(raw); }
        I32(0);
    }
}
