// Stand-in for Microsoft SQL Server, used only so the site can run here: one client connection (TDS 7.4).
using System.Net.Sockets;
using System.Text;

class Session
{
    readonly TcpClient client; readonly NetworkStream s;
    int packetSize = 4096, newSize, packetId; string loginDb = "master";
    Engine e;

    public Session(TcpClient c) { client = c; s = c.GetStream(); }

    public void Run()
    {
        try
        {
            for (var m = Read(); m != null; m = Read())
            {
                var (type, status, data) = m.Value;
                if (type == 0x12) { Send(PreLogin()); continue; }
                var w = new TdsWriter();
                try
                {
                    if ((status & 0x08) != 0 && e != null) e.Reset(loginDb);
                    var r = new TdsReader(data);
                    switch (type)
                    {
                        case 0x10: Login(r, w); break;
                        case 0x01: r.SkipHeaders(); e.Batch(Encoding.Unicode.GetString(data, r.Pos, data.Length - r.Pos), w); break;
                        case 0x03: r.SkipHeaders(); Rpc(r, w); break;
                        case 0x0E: r.SkipHeaders(); e.TxRequest(r, w); break;
                        case 0x07: e.BulkLoad(r, w); break;
                        // An attention only gets a DONE with its acknowledge bit and cancels
                        // nothing, since the previous request has already finished; SQL Server
                        // would stop the running request.
                        case 0x06: w.Done(0x20); break;
                        default: throw new NotSupportedException("packet type " + type);
                    }
                }
                catch (Exception ex) { w.Error(ex.Message); w.Done(2); }
                Send(w.Finish());
                if (type == 0x10 && newSize > 0) packetSize = newSize;
            }
        }
        catch (IOException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally { e?.Dispose(); client.Close(); }
    }

    (byte, byte, byte[])? Read()
    {
        var ms = new MemoryStream(); byte type = 0, status = 0; bool first = true;
        while (true)
        {
            var h = Exact(8); if (h == null) return null;
            if (first) { type = h[0]; status = h[1]; first = false; }
            var body = Exact((h[2] << 8 | h[3]) - 8); if (body == null) return null;
            ms.Write(body);
            if ((h[1] & 1) != 0) return (type, status, ms.ToArray());
        }
    }

    byte[] Exact(int n)
    {
        var b = new byte[n];
        for (int o = 0, k; o < n; o += k) if ((k = s.Read(b, o, n - o)) <= 0) return null;
        return b;
    }

    void Send(byte[] d)
    {
        int max = packetSize - 8, o = 0;
        do
        {
            int n = Math.Min(max, d.Length - o);
            var h = new byte[] { 4, (byte)(o + n == d.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x34, (byte)++packetId, 0 };
            s.Write(h); s.Write(d, o, n); o += n;
        } while (o < d.Length);
        s.Flush();
    }

    static byte[] PreLogin()
    {   // VERSION 15.0.2000, ENCRYPTION NOT_SUP, INSTOPT 0, MARS 0
        var b = new List<byte>();
        byte[][] opts = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] ids = { 0, 1, 2, 4 };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++) { b.AddRange(new[] { ids[i], (byte)(off >> 8), (byte)off, (byte)0, (byte)opts[i].Length }); off += opts[i].Length; }
        b.Add(0xFF);
        foreach (var o in opts) b.AddRange(o);
        return b.ToArray();
    }

    void Login(TdsReader r, TdsWriter w)
    {
        // No login name or password is checked, so every login succeeds, whereas SQL Server
        // rejects bad credentials.
        int size = BitConverter.ToInt32(r.Data, 8);
        int ib = BitConverter.ToUInt16(r.Data, 68), cch = BitConverter.ToUInt16(r.Data, 70);
        if (cch > 0) loginDb = Encoding.Unicode.GetString(r.Data, ib, cch * 2);
        e = new Engine(); e.Open(loginDb);
        w.Env(1, loginDb, "master");
        w.U8(0xE3); w.U16(8); w.U8(7); w.U8(5); w.Collation(); w.U8(0);
        const string prog = "Microsoft SQL Server";
        w.U8(0xAD); w.U16(1 + 4 + 1 + prog.Length * 2 + 4); w.U8(1);
        w.U8(0x74); w.U8(0); w.U8(0); w.U8(4); w.BVar(prog); w.U8(15); w.U8(0); w.U8(0x07); w.U8(0xD0);
        if (size >= 512 && size <= 32767) { w.Env(4, size.ToString(), "4096"); newSize = size; }
        w.Done(0);
    }

    void Rpc(TdsReader r, TdsWriter w)
    {
        while (r.More)
        {
            int nl = r.U16(); string name;
            // Only built-in procedure id 10 gets a name; other ids become "proc N", which Exec
            // does not find, whereas SQL Server runs them.
            if (nl == 0xFFFF) { int id = r.U16(); name = id == 10 ? "sp_executesql" : "proc " + id; }
            else name = r.Str(nl);
            r.U16();
            var ps = new List<(string, object)>();
            while (r.More && r.Data[r.Pos] != 0xFF && r.Data[r.Pos] != 0x80 && r.Data[r.Pos] != 0xFE)
            {
                var pn = r.BVar(); int flags = r.U8(); var c = r.TypeInfo(); var v = r.Value(c);
                ps.Add((pn.StartsWith('@') || pn == "" ? pn : "@" + pn, (flags & 2) != 0 ? null : v));
            }
            if (r.More) r.Pos++;
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var (n, v) in ps.Skip(2)) vars[n] = v;
                e.Batch((string)ps[0].Item2, w, vars);
            }
            else e.Batch(null, w, null, name, ps);
        }
    }
}
