// Stand-in for SQL Server (not the real server): one client connection, its TDS messages and its SQLite session.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public sealed class TdsSession
{
    const byte Batch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, BulkLoad = 0x07, Transaction = 0x0E, Login = 0x10, PreLogin = 0x12;
    const byte TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF;

    static long _transactions;
    readonly Stream _stream;
    readonly SqlEngine _engine;
    int _packetSize = 4096;
    byte _packetId;
    byte[] _transaction = new byte[8];

    public TdsSession(Stream stream, SqlEngine engine)
    {
        _stream = stream;
        _engine = engine;
    }

    public void Run()
    {
        using (_engine)
            while (Read() is var (type, reset, payload) && payload != null)
            {
                // A reset request only rolls back the open transaction here. SQL Server resets the
                // whole session state, and for the skip-transaction reset flag (0x10) it keeps the
                // transaction, which this stub rolls back all the same.
                if (reset) _engine.Rollback();
                var w = new TdsWriter();
                try
                {
                    Handle(type, payload, w);
                }
                catch (Exception ex)
                {
                    w = new TdsWriter();
                    w.Error(ex is Microsoft.Data.Sqlite.SqliteException s ? s.Message : ex.Message);
                    w.Done(type == Rpc ? TokenDoneProc : TokenDone, TdsWriter.DoneError, 0);
                }
                Send(w.ToArray());
            }
    }

    void Handle(byte type, byte[] payload, TdsWriter w)
    {
        var r = new BinaryReader(new MemoryStream(payload, 0, payload.Length, false, true), Encoding.Unicode);
        switch (type)
        {
            case PreLogin:
                WritePreLogin(w);
                break;
            case Login:
                // The login's user name and password are never read, so any credentials are
                // accepted, unlike SQL Server, which authenticates them.
                r.BaseStream.Position = 8;
                _packetSize = (int)Math.Clamp(r.ReadUInt32(), 512, 32767);
                w.Collations("standin");
                w.LoginAck();
                w.EnvChange(4, _packetSize.ToString(), "4096");
                w.Done(TokenDone, 0, 0);
                break;
            case Batch:
                SkipHeaders(r);
                string sql = Encoding.Unicode.GetString(payload, (int)r.BaseStream.Position, payload.Length - (int)r.BaseStream.Position);
                Results(_engine.Execute(sql, new Dictionary<string, object>()), w, TokenDone);
                w.Done(TokenDone, 0, 0);
                break;
            case Rpc:
                RunRpc(r, w);
                break;
            case Transaction:
                SkipHeaders(r);
                ushort request = r.ReadUInt16();
                // Only begin (5), commit (7) and rollback (8) do anything. Other
                // transaction-manager requests, such as a save point, get an empty DONE here,
                // where SQL Server carries them out.
                if (request == 5)
                {
                    _engine.Begin();
                    _transaction = BitConverter.GetBytes(Interlocked.Increment(ref _transactions));
                    w.EnvChange(8, _transaction, Array.Empty<byte>());
                }
                else if (request == 7 || request == 8)
                {
                    if (request == 7) _engine.Commit(); else _engine.Rollback();
                    w.EnvChange((byte)(request == 7 ? 9 : 10), Array.Empty<byte>(), _transaction);
                }
                w.Done(TokenDone, 0, 0);
                break;
            case BulkLoad:
                w.Done(TokenDone, TdsWriter.DoneCount, LoadBulk(r));
                break;
            case Attention:
                w.Done(TokenDone, TdsWriter.DoneAttention, 0);
                break;
            default:
                throw new NotSupportedException("TDS message type " + type + " is not served by the stand-in");
        }
    }

    /// <summary>sp_executesql (ProcID 10) with its statement and values, or a procedure by its name.</summary>
    void RunRpc(BinaryReader r, TdsWriter w)
    {
        SkipHeaders(r);
        ushort nameLength = r.ReadUInt16();
        // Only ProcID 10 is known. Any other ProcID, such as the prepare family, gets an empty
        // name here instead of being run as SQL Server would run it.
        string name = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : new string(r.ReadChars(nameLength));
        r.ReadUInt16();
        var values = new List<(string Name, object Value)>();
        while (r.BaseStream.Position < r.BaseStream.Length && NextByte(r) is not (0x80 or 0xFF))
        {
            string parameter = new string(r.ReadChars(r.ReadByte()));
            r.ReadByte();
            values.Add((parameter, TdsType.Read(r).ReadValue(r)));
        }
        var parameters = values.Where(v => v.Name.StartsWith('@')).ToDictionary(v => v.Name, v => v.Value, StringComparer.OrdinalIgnoreCase);
        var results = name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)
            ? _engine.Execute((string)values[0].Value, parameters)
            : _engine.ExecuteProcedure(name, parameters);
        Results(results, w, TokenDoneInProc);
        // The return status is always 0, not the value the procedure returned as on SQL Server.
        w.ReturnStatus(0);
        w.Done(TokenDoneProc, 0, 0);
    }

    static void Results(List<ResultSet> results, TdsWriter w, byte done)
    {
        foreach (var result in results)
        {
            if (result.Columns != null) w.Rows(result);
            w.Done(done, (ushort)(TdsWriter.DoneMore | (result.HasCount ? TdsWriter.DoneCount : 0)), result.Count);
        }
    }

    /// <summary>The COLMETADATA and ROW tokens SqlBulkCopy sends after INSERT BULK.</summary>
    long LoadBulk(BinaryReader r)
    {
        var names = new List<string>();
        var types = new List<TdsType>();
        var rows = new List<object[]>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            byte token = r.ReadByte();
            if (token == 0x81)
            {
                int count = r.ReadUInt16();
                for (int i = 0; i < count; i++)
                {
                    r.ReadUInt32();
                    r.ReadUInt16();
                    types.Add(TdsType.Read(r));
                    names.Add(new string(r.ReadChars(r.ReadByte())));
                }
            }
            else if (token == 0xD1)
                rows.Add(types.Select(t => t.ReadValue(r)).ToArray());
            else
                break;
        }
        return _engine.BulkInsert(names, rows);
    }

    static int NextByte(BinaryReader r) => r.BaseStream is MemoryStream m ? m.GetBuffer()[m.Position] : -1;

    static void SkipHeaders(BinaryReader r)
    {
        uint total = r.ReadUInt32();
        r.BaseStream.Position = total;
    }

    static void WritePreLogin(TdsWriter w)
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, then the terminator and the data.
        var options = new (byte Token, byte[] Data)[]
        {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[4]), (4, new byte[] { 0 })
        };
        var head = new List<byte>();
        var data = new List<byte>();
        int offset = options.Length * 5 + 1;
        foreach (var (token, bytes) in options)
        {
            head.AddRange(new[] { token, (byte)((offset + data.Count) >> 8), (byte)(offset + data.Count), (byte)0, (byte)bytes.Length });
            data.AddRange(bytes);
        }
        head.Add(0xFF);
        w.Raw(head.Concat(data).ToArray());
    }

    /// <summary>One whole message: its type, whether the client asked for a session reset, its payload.</summary>
    (byte Type, bool Reset, byte[] Payload) Read()
    {
        var payload = new MemoryStream();
        var header = new byte[8];
        byte type = 0;
        bool reset = false;
        while (true)
        {
            if (!Fill(header)) return (0, false, null);
            type = header[0];
            reset |= (header[1] & 0x18) != 0;
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!Fill(body)) return (0, false, null);
            payload.Write(body);
            if ((header[1] & 0x01) != 0) return (type, reset, payload.ToArray());
        }
    }

    bool Fill(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n;
            try { n = _stream.Read(buffer, read, buffer.Length - read); }
            catch (IOException) { return false; }
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    void Send(byte[] message)
    {
        int chunk = _packetSize - 8, sent = 0;
        do
        {
            int size = Math.Min(chunk, message.Length - sent);
            bool last = sent + size == message.Length;
            var packet = new byte[size + 8];
            packet[0] = Reply;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            packet[6] = _packetId++;
            Array.Copy(message, sent, packet, 8, size);
            _stream.Write(packet);
            sent += size;
        } while (sent < message.Length);
        _stream.Flush();
    }
}
