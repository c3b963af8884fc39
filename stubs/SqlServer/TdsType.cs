// Stand-in for SQL Server (not the real server): TYPE_INFO and values of the TDS data types that SqlClient sends.
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public sealed record TdsType(byte Code, int Length, byte Precision, byte Scale)
{
    public const ushort Plp = 0xFFFF;

    public static TdsType Read(BinaryReader r)
    {
        byte code = r.ReadByte();
        switch (code)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: // INTN BITN FLTN DATETIMN GUIDN
                return new TdsType(code, r.ReadByte(), 0, 0);
            case 0x6A: case 0x6C: // DECIMALN NUMERICN
                return new TdsType(code, r.ReadByte(), r.ReadByte(), r.ReadByte());
            // CHAR and VARCHAR values are later decoded as Latin1 whatever collation these five
            // skipped bytes name, unlike SQL Server, which uses the collation's code page.
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR NCHAR BIGVARCHAR BIGCHAR
                var t = new TdsType(code, r.ReadUInt16(), 0, 0);
                r.ReadBytes(5);
                return t;
            case 0xA5: case 0xAD: // BIGVARBINARY BIGBINARY
                return new TdsType(code, r.ReadUInt16(), 0, 0);
            case 0x28: // DATEN
                return new TdsType(code, 3, 0, 0);
            case 0x29: case 0x2A: case 0x2B: // TIMEN DATETIME2N DATETIMEOFFSETN
                return new TdsType(code, 0, 0, r.ReadByte());
            case 0x30: return new TdsType(code, -1, 0, 0);
            case 0x32: return new TdsType(code, -1, 0, 0);
            case 0x34: return new TdsType(code, -2, 0, 0);
            case 0x38: case 0x3B: case 0x3A: return new TdsType(code, -4, 0, 0);
            case 0x7F: case 0x3E: case 0x3D: return new TdsType(code, -8, 0, 0);
            // Types such as money, xml and text are refused here, though SQL Server accepts them.
            default: throw new NotSupportedException("TDS type 0x" + code.ToString("X2") + " is not served by the stand-in");
        }
    }

    /// <summary>A value of this type as a CLR value (null for NULL).</summary>
    public object ReadValue(BinaryReader r)
    {
        int len = Length < 0 ? -Length : 0;
        switch (Code)
        {
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                byte[] bytes = Length == Plp ? ReadPlp(r) : ReadShort(r);
                if (bytes == null) return null;
                if (Code is 0xA5 or 0xAD) return bytes;
                return Code is 0xE7 or 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
            case 0x29: case 0x2A: case 0x2B: case 0x28:
                len = r.ReadByte();
                if (len == 0) return null;
                byte[] raw = r.ReadBytes(len);
                // For DATETIMEOFFSET the two trailing offset bytes are dropped and the UTC date
                // and time come back as a plain DateTime, whereas SQL Server keeps the offset.
                int timeLen = Code == 0x28 ? 0 : Code == 0x2B ? len - 5 : len - 3;
                var time = new byte[8]; Array.Copy(raw, time, timeLen);
                long units = BitConverter.ToInt64(time);
                int days = raw[timeLen] | raw[timeLen + 1] << 8 | raw[timeLen + 2] << 16;
                return new DateTime(1, 1, 1).AddDays(days).AddTicks(units * (long)Math.Pow(10, 7 - Scale));
        }
        if (len == 0) len = r.ReadByte();
        if (len == 0) return null;
        switch (Code)
        {
            case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F:
                return len switch { 1 => (long)r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
            case 0x68: case 0x32: return r.ReadByte() != 0;
            case 0x6D: case 0x3B: case 0x3E: return len == 4 ? r.ReadSingle() : r.ReadDouble();
            case 0x6F: case 0x3A: case 0x3D:
                if (len == 4) return new DateTime(1900, 1, 1).AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16());
                return new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() * 10 / 3.0));
            case 0x6A: case 0x6C:
                bool positive = r.ReadByte() == 1;
                var mantissa = new BigInteger(r.ReadBytes(len - 1), isUnsigned: true);
                decimal value = (decimal)mantissa / (decimal)BigInteger.Pow(10, Scale);
                return positive ? value : -value;
            case 0x24: return new Guid(r.ReadBytes(16));
        }
        throw new NotSupportedException("TDS type 0x" + Code.ToString("X2"));
    }

    static byte[] ReadShort(BinaryReader r)
    {
        ushort len = r.ReadUInt16();
        return len == 0xFFFF ? null : r.ReadBytes(len);
    }

    static byte[] ReadPlp(BinaryReader r)
    {
        ulong total = r.ReadUInt64();
        if (total == ulong.MaxValue) return null;
        var data = new MemoryStream();
        for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
            data.Write(r.ReadBytes((int)chunk));
        return data.ToArray();
    }
}
