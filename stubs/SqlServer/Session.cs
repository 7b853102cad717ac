// One client connection of the SQL Server stand-in: TDS packets in, tokens out.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Serves one TDS connection. Run reads each whole message and dispatches on its packet type. Login
/// must come first, because it sets the Db the other handlers use, and a bulk-load message needs
/// PendingBulk set earlier.
/// </summary>
public sealed class Session : IDisposable
{
    const int PacketSize = 4096;
    readonly NetworkStream stream;
    readonly Engine engine;
    public Database Db;
    public BulkTarget PendingBulk;
    public int Spid;

    public Session(TcpClient client, Engine engine, int spid)
    {
        stream = client.GetStream();
        this.engine = engine;
        Spid = spid;
    }

    public void Run()
    {
        while (true)
        {
            var (type, data) = ReadMessage();
            if (data == null) return;
            var w = new TdsWriter();
            try
            {
                switch (type)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10: if (!Login(new TdsReader(data), w)) { Send(w); return; } break;
                    case 0x01: Batch(data, w); break;
                    case 0x03: Rpc(data, w); break;
                    case 0x0E: TransactionManager(data, w); break;
                    case 0x07: BulkLoad(data, w); break;
                    case 0x06: w.Done(0xFD, TdsWriter.DoneAttn, 0); break;
                    default: throw new NotSupportedException($"packet type {type}");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"session {Spid}: {ex}");
                w = new TdsWriter();
                // Every failure goes out as error 50000, class 16, whatever went wrong. SQL Server
                // sends the specific error number.
                w.Message(true, 50000, 16, ex.Message, "standin");
                w.Done(0xFD, TdsWriter.DoneError, 0);
            }
            Send(w);
        }
    }

    (int, byte[]) ReadMessage()
    {
        var ms = new MemoryStream();
        int type = 0;
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header)) return (0, null);
            type = header[0];
            int len = header[2] << 8 | header[3];
            var body = new byte[len - 8];
            if (!ReadExactly(body)) return (0, null);
            ms.Write(body);
            if ((header[1] & 1) != 0) break;
        }
        return (type, ms.ToArray());
    }

    bool ReadExactly(byte[] buf)
    {
        int off = 0;
        while (off < buf.Length)
        {
            int n;
            try { n = stream.Read(buf, off, buf.Length - off); } catch (IOException) { return false; }
            if (n == 0) return false;
            off += n;
        }
        return true;
    }

    void Send(TdsWriter w)
    {
        var data = w.Ms.ToArray();
        int off = 0, id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - off);
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(off + n >= data.Length ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
            packet[4] = (byte)(Spid >> 8); packet[5] = (byte)Spid; packet[6] = (byte)id++;
            Array.Copy(data, off, packet, 8, n);
            stream.Write(packet);
            off += n;
        } while (off < data.Length);
        stream.Flush();
    }

    static void PreLogin(TdsWriter w)
    {
        // VERSION 15.0.2000, ENCRYPTION not supported, INSTOPT, THREADID, MARS off.
        byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.U8(i); w.U8(offset >> 8); w.U8(offset); w.U8(options[i].Length >> 8); w.U8(options[i].Length);
            offset += options[i].Length;
        }
        w.U8(0xFF);
        foreach (var o in options) w.Bytes(o);
    }

    bool Login(TdsReader r, TdsWriter w)
    {
        int Field(int at, out int len) { r.Pos = at; int off = r.U16(); len = r.U16(); return off; }
        // Only the database name is read from LOGIN7. User name and password are never checked,
        // where SQL Server would refuse a bad login.
        int dbOff = Field(68, out int dbLen);
        r.Pos = dbOff;
        string database = r.Ucs2(dbLen);
        if (string.IsNullOrEmpty(database)) database = "master";
        Db = engine.Open(database);
        if (Db == null)
        {
            w.Message(true, 4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.", "standin");
            w.Done(0xFD, TdsWriter.DoneError, 0);
            return false;
        }
        w.EnvChange(1, Db.Name, "master");
        w.EnvChangeBytes(7, TdsWriter.Collation, Array.Empty<byte>());
        // The packet size is reported as 4096 both new and old, whatever size the client asked
        // for. SQL Server takes the client's requested size.
        w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
        var ack = new TdsWriter();
        ack.U8(1); ack.Bytes(new byte[] { 0x74, 0, 0, 4 }); ack.BVarChar("Microsoft SQL Server"); ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.U8(0xAD); w.U16((int)ack.Ms.Length); w.Bytes(ack.Ms.ToArray());
        w.Done(0xFD, 0, 0);
        return true;
    }

    void Batch(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        string sql = Encoding.Unicode.GetString(data, r.Pos, data.Length - r.Pos);
        var ctx = new ExecContext(this, w, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), false);
        engine.ExecuteBatch(ctx, sql);
        ctx.Finish();
    }

    void Rpc(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        int nameLen = r.U16();
        string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "unknown") : r.Ucs2(nameLen);
        r.U16();
        var parameters = new List<(string, object)>();
        while (!r.Eof)
        {
            string name = r.BVarChar();
            r.U8();
            var (ty, t, len) = r.TypeInfo();
            parameters.Add((name, r.Value(ty, t, len)));
        }
        var ctx = new ExecContext(this, w, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), true);
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var (name, value) in parameters.Skip(2)) ctx.Variables[name] = value;
            engine.ExecuteBatch(ctx, parameters[0].Item2?.ToString() ?? "");
        }
        else
        {
            foreach (var (name, value) in parameters) if (name.Length > 0) ctx.Variables[name] = value;
            engine.ExecuteProcedure(ctx, proc);
        }
        ctx.FinishProc();
    }

    void TransactionManager(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        int request = r.U16();
        var descriptor = BitConverter.GetBytes((long)Spid);
        switch (request)
        {
            case 5:
                Db.Begin();
                w.EnvChangeBytes(8, descriptor, Array.Empty<byte>());
                break;
            case 7:
                Db.Commit();
                w.EnvChangeBytes(9, Array.Empty<byte>(), descriptor);
                break;
            case 8:
                Db.Rollback();
                w.EnvChangeBytes(10, Array.Empty<byte>(), descriptor);
                break;
            default: throw new NotSupportedException($"transaction request {request}");
        }
        w.Done(0xFD, 0, 0);
    }

    void BulkLoad(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        var target = PendingBulk ?? throw new InvalidOperationException("no insert bulk");
        PendingBulk = null;
        if (r.U8() != 0x81) throw new InvalidDataException("bulk load without COLMETADATA");
        int count = r.U16();
        var cols = new List<(string name, byte ty, SqlType t, int len)>();
        for (int i = 0; i < count; i++)
        {
            r.I32(); r.U16();
            var (ty, t, len) = r.TypeInfo();
            cols.Add((r.BVarChar(), ty, t, len));
        }
        var rows = new List<object[]>();
        while (!r.Eof)
        {
            int token = r.U8();
            if (token != 0xD1) break;
            var row = new object[count];
            for (int i = 0; i < count; i++) row[i] = r.Value(cols[i].ty, cols[i].t, cols[i].len);
            rows.Add(row);
        }
        long n = engine.BulkInsert(Db, target, cols.Select(c => c.name).ToList(), rows);
        w.Done(0xFD, TdsWriter.DoneCount, n);
    }

    public void Dispose() => Db?.Close();
}

public sealed class BulkTarget
{
    public string Table;
    public bool KeepNulls;
}
