// Stand-in for SQL Server (not the real server): the tokens of the server's replies.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public sealed class TdsWriter
{
    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // case-insensitive Latin1 General
    const int DecimalScale = 10;

    readonly MemoryStream _buffer = new();
    readonly BinaryWriter _w;

    public TdsWriter() => _w = new BinaryWriter(_buffer);

    public byte[] ToArray() => _buffer.ToArray();

    public void Raw(byte[] bytes) => _w.Write(bytes);

    void BVarChar(string s) { _w.Write((byte)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }

    void UsVarChar(string s) { _w.Write((ushort)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }

    /// <summary>A token whose USHORT length prefix is filled in after its body.</summary>
    void Sized(byte token, Action body)
    {
        _w.Write(token);
        long at = _buffer.Position;
        _w.Write((ushort)0);
        body();
        long end = _buffer.Position;
        _buffer.Position = at;
        _w.Write((ushort)(end - at - 2));
        _buffer.Position = end;
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) => Sized(0xE3, () =>
    {
        _w.Write(type);
        _w.Write((byte)newValue.Length); _w.Write(newValue);
        _w.Write((byte)oldValue.Length); _w.Write(oldValue);
    });

    public void EnvChange(byte type, string newValue, string oldValue) => Sized(0xE3, () =>
    {
        _w.Write(type);
        BVarChar(newValue);
        BVarChar(oldValue);
    });

    public void LoginAck() => Sized(0xAD, () =>
    {
        _w.Write((byte)1);
        _w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar("SQLite stand-in");
        _w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
    });

    public void Collations(string database)
    {
        EnvChange(1, database, "master");
        EnvChange(7, Collation, Array.Empty<byte>());
    }

    public void Done(byte token, ushort status, long count)
    {
        _w.Write(token);
        _w.Write(status);
        // The current-command field is always 0xC1 (SELECT), also after inserts, updates and
        // deletes. SQL Server names the statement that ran.
        _w.Write((ushort)0xC1);
        _w.Write((ulong)count);
    }

    public void ReturnStatus(int value) { _w.Write((byte)0x79); _w.Write(value); }

    public void Error(string message, int number = 50000) => Sized(0xAA, () =>
    {
        _w.Write(number);
        _w.Write((byte)1);
        _w.Write((byte)16);
        UsVarChar(message.Length > 4000 ? message[..4000] : message);
        BVarChar("standin");
        BVarChar("");
        _w.Write(1);
    });

    /// <summary>COLMETADATA and ROW tokens of a result; every column flagged nullable.</summary>
    public void Rows(ResultSet result)
    {
        var longText = result.Columns.Select((c, i) => c.Type == ColumnType.NVarChar
            && result.Rows.Any(r => Convert.ToString(r[i], CultureInfo.InvariantCulture)?.Length > 4000)).ToArray();
        _w.Write((byte)0x81);
        _w.Write((ushort)result.Columns.Count);
        for (int i = 0; i < result.Columns.Count; i++)
        {
            _w.Write(0u);
            _w.Write((ushort)0x0001);
            switch (result.Columns[i].Type)
            {
                case ColumnType.Int: _w.Write((byte)0x26); _w.Write((byte)4); break;
                case ColumnType.BigInt: _w.Write((byte)0x26); _w.Write((byte)8); break;
                case ColumnType.Bit: _w.Write((byte)0x68); _w.Write((byte)1); break;
                case ColumnType.Float: _w.Write((byte)0x6D); _w.Write((byte)8); break;
                // Every decimal column is declared decimal(38,10) and its values are rounded to
                // ten places, whatever precision and scale the column has on SQL Server.
                case ColumnType.Decimal: _w.Write((byte)0x6A); _w.Write((byte)17); _w.Write((byte)38); _w.Write((byte)DecimalScale); break;
                case ColumnType.DateTime: _w.Write((byte)0x6F); _w.Write((byte)8); break;
                // Text columns turn into nvarchar(max) only when some value in this result is
                // longer than 4000 characters. SQL Server types the column by its declaration.
                default: _w.Write((byte)0xE7); _w.Write(longText[i] ? TdsType.Plp : (ushort)8000); _w.Write(Collation); break;
            }
            BVarChar(result.Columns[i].Name);
        }
        foreach (var row in result.Rows)
        {
            _w.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++)
                Value(result.Columns[i].Type, row[i] is DBNull ? null : row[i], longText[i]);
        }
    }

    void Value(ColumnType type, object v, bool plp)
    {
        var inv = CultureInfo.InvariantCulture;
        switch (type)
        {
            case ColumnType.Int: if (v == null) _w.Write((byte)0); else { _w.Write((byte)4); _w.Write(Convert.ToInt32(v, inv)); } break;
            case ColumnType.BigInt: if (v == null) _w.Write((byte)0); else { _w.Write((byte)8); _w.Write(Convert.ToInt64(v, inv)); } break;
            case ColumnType.Bit: if (v == null) _w.Write((byte)0); else { _w.Write((byte)1); _w.Write((byte)(Truth(v) ? 1 : 0)); } break;
            case ColumnType.Float: if (v == null) _w.Write((byte)0); else { _w.Write((byte)8); _w.Write(Convert.ToDouble(v, inv)); } break;
            case ColumnType.Decimal:
                if (v == null) { _w.Write((byte)0); break; }
                decimal m = Math.Round(Convert.ToDecimal(v, inv), DecimalScale);
                int[] parts = decimal.GetBits(m);
                var mantissa = new BigInteger((uint)parts[0]) | new BigInteger((uint)parts[1]) << 32 | new BigInteger((uint)parts[2]) << 64;
                var scaled = mantissa * BigInteger.Pow(10, DecimalScale - ((parts[3] >> 16) & 0xFF));
                _w.Write((byte)17); _w.Write((byte)(m < 0 ? 0 : 1));
                var bytes = new byte[16]; scaled.TryWriteBytes(bytes, out _, isUnsigned: true); _w.Write(bytes);
                break;
            case ColumnType.DateTime:
                DateTime? d = Dates.Read(v);
                if (d == null) { _w.Write((byte)0); break; }
                long ticks = (long)Math.Round(d.Value.TimeOfDay.TotalMilliseconds * 0.3);
                int days = (d.Value.Date - new DateTime(1900, 1, 1)).Days;
                if (ticks >= 25920000) { days++; ticks = 0; }
                _w.Write((byte)8); _w.Write(days); _w.Write((uint)ticks);
                break;
            default:
                byte[] text = v == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, inv));
                if (!plp) { _w.Write(text == null ? (ushort)0xFFFF : (ushort)text.Length); if (text != null) _w.Write(text); }
                else if (text == null) _w.Write(ulong.MaxValue);
                else { _w.Write((ulong)text.Length); if (text.Length > 0) { _w.Write((uint)text.Length); _w.Write(text); } _w.Write(0u); }
                break;
        }
    }

    static bool Truth(object v) => v switch
    {
        string s => s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase),
        _ => Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0
    };
}
