// Stand-in for Microsoft SQL Server, used only so the site can run here: TDS token reading and writing.
using System.Text;

/// <summary>A column or parameter type as TDS describes it (TYPE_INFO).</summary>
class Col { public string Name = ""; public byte Type; public int Len; public int Scale; }

/// <summary>Reads a client message: ALL_HEADERS, TYPE_INFO and values of RPC parameters and bulk rows.</summary>
class TdsReader
{
    public byte[] Data; public int Pos;
    public TdsReader(byte[] b) { Data = b; }
    public bool More => Pos < Data.Length;
    public int U8() => Data[Pos++];
    public int U16() { Pos += 2; return BitConverter.ToUInt16(Data, Pos - 2); }
    public int I32() { Pos += 4; return BitConverter.ToInt32(Data, Pos - 4); }
    public long I64() { Pos += 8; return BitConverter.ToInt64(Data, Pos - 8); }
    public byte[] Bytes(int n) { var r = Data.AsSpan(Pos, n).ToArray(); Pos += n; return r; }
    public string Str(int chars) { var s = Encoding.Unicode.GetString(Data, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVar() => Str(U8());
    public void SkipHeaders() => Pos += BitConverter.ToInt32(Data, Pos);

    static readonly Dictionary<int, int> Fixed = new() { [0x30] = 1, [0x32] = 1, [0x34] = 2, [0x38] = 4, [0x3A] = 4, [0x3B] = 4, [0x3C] = 8, [0x3D] = 8, [0x3E] = 8, [0x7A] = 4, [0x7F] = 8 };

    public Col TypeInfo()
    {
        var c = new Col { Type = (byte)U8() };
        if (Fixed.TryGetValue(c.Type, out var f)) c.Len = f;
        else switch (c.Type)
        {
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: c.Len = U8(); break;
            case 0x6A: case 0x6C: c.Len = U8(); U8(); c.Scale = U8(); break;
            // The collation sent with VARCHAR and CHAR values is skipped, and Value always decodes
            // them with code page 936, whereas SQL Server uses the collation the client sends.
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: c.Len = U16(); Pos += 5; break;
            case 0xA5: case 0xAD: c.Len = U16(); break;
            // date, time, datetime2, datetimeoffset, xml and other unlisted types throw here,
            // though SQL Server accepts them.
            default: throw new NotSupportedException("TDS type 0x" + c.Type.ToString("X2") + " is not supported by this stand-in");
        }
        return c;
    }

    public object Value(Col c)
    {
        byte[] d;
        if (Fixed.ContainsKey(c.Type)) d = Bytes(c.Len);
        else if (c.Type >= 0xA5)
        {
            if (c.Len == 0xFFFF)
            {   // PLP: total length, then chunks ended by a zero length
                if (I64() == -1) return null;
                var ms = new MemoryStream();
                for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
                d = ms.ToArray();
            }
            else { int n = U16(); if (n == 0xFFFF) return null; d = Bytes(n); }
            return c.Type switch { 0xE7 or 0xEF => Encoding.Unicode.GetString(d), 0xA7 or 0xAF => Tds.Ansi.GetString(d), _ => d };
        }
        else { int n = U8(); if (n == 0) return null; d = Bytes(n); }
        int l = d.Length;
        switch (c.Type)
        {
            case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                return l == 1 ? d[0] : l == 2 ? BitConverter.ToInt16(d) : l == 4 ? BitConverter.ToInt32(d) : BitConverter.ToInt64(d);
            case 0x32: case 0x68: return d[0] != 0;
            case 0x3B: case 0x3E: case 0x6D: return l == 4 ? BitConverter.ToSingle(d) : BitConverter.ToDouble(d);
            case 0x3C: case 0x7A: case 0x6E:
                return (l == 4 ? BitConverter.ToInt32(d) : ((long)BitConverter.ToInt32(d) << 32) | BitConverter.ToUInt32(d, 4)) / 10000m;
            case 0x3A: case 0x3D: case 0x6F:
                return l == 4 ? Tds.Epoch.AddDays(BitConverter.ToUInt16(d)).AddMinutes(BitConverter.ToUInt16(d, 2))
                    : Tds.Epoch.AddDays(BitConverter.ToInt32(d)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, 4) / 0.3));
            case 0x6A: case 0x6C:
                var m = new int[3]; for (int i = 1; i < l && i < 13; i++) m[(i - 1) / 4] |= d[i] << (8 * ((i - 1) % 4));
                return new decimal(m[0], m[1], m[2], d[0] == 0, (byte)c.Scale);
            case 0x24: return new Guid(d);
        }
        throw new NotSupportedException();
    }
}

/// <summary>Builds the tokens of one server response.</summary>
class TdsWriter
{
    public MemoryStream Buffer = new();
    long lastDone = -1;
    public void U8(int v) => Buffer.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Uni(string s) => Buffer.Write(Encoding.Unicode.GetBytes(s));
    public void BVar(string s) { U8(s.Length); Uni(s); }

    public void Done(int status, int curCmd = 0, long count = 0, int token = 0xFD)
    { lastDone = Buffer.Position; U8(token); U16(status | 1); U16(curCmd); I64(count); }

    /// <summary>The response's last DONE loses its MORE bit.</summary>
    public byte[] Finish()
    {
        var b = Buffer.ToArray();
        if (lastDone >= 0) b[lastDone + 1] &= 0xFE;
        return b;
    }

    public void Error(string msg, int number = 50000)
    {
        U8(0xAA); U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + 2 * 9 + 1 + 4);
        I32(number); U8(1); U8(16); U16(msg.Length); Uni(msg); BVar("SqlServer"); BVar(""); I32(1);
    }

    public void Env(int type, string nv, string ov)
    { U8(0xE3); U16(3 + 2 * (nv.Length + ov.Length)); U8(type); BVar(nv); BVar(ov); }

    /// <summary>ENVCHANGE begin (8), commit (9) or rollback (10) of transaction descriptor id.</summary>
    public void EnvTx(int type, long id)
    {
        U8(0xE3); U16(11); U8(type);
        if (type == 8) { U8(8); I64(id); U8(0); } else { U8(0); U8(8); I64(id); }
    }

    /// <summary>
    /// Every NVARCHAR column and the login report this one collation, whatever the database
    /// defines.
    /// </summary>
    public void Collation() => Buffer.Write(Tds.CollationBytes);

    /// <summary>COLMETADATA and ROW tokens for one result set; types are INTN, BITN, FLTN, DATETIMN or NVARCHAR.</summary>
    public void Rows(Col[] cols, List<object[]> rows)
    {
        U8(0x81); U16(cols.Length);
        foreach (var c in cols)
        {
            I32(0); U16(0x0009); U8(c.Type);
            if (c.Type == 0xE7) { U16(c.Len); Collation(); } else U8(c.Len);
            BVar(c.Name);
        }
        foreach (var r in rows)
        {
            U8(0xD1);
            for (int i = 0; i < cols.Length; i++)
            {
                var c = cols[i]; var v = r[i];
                if (c.Type == 0xE7)
                {
                    if (c.Len == 0xFFFF)
                    {
                        if (v == null) { I64(-1); continue; }
                        var b = Encoding.Unicode.GetBytes((string)v);
                        I64(b.Length); if (b.Length > 0) { I32(b.Length); Buffer.Write(b); } I32(0);
                    }
                    else if (v == null) U16(0xFFFF);
                    else { var b = Encoding.Unicode.GetBytes((string)v); U16(b.Length); Buffer.Write(b); }
                    continue;
                }
                if (v == null) { U8(0); continue; }
                U8(c.Len);
                switch (c.Type)
                {
                    case 0x26: if (c.Len == 4) I32(Convert.ToInt32(v)); else I64(Convert.ToInt64(v)); break;
                    case 0x68: U8((bool)v ? 1 : 0); break;
                    case 0x6D: Buffer.Write(BitConverter.GetBytes(Convert.ToDouble(v))); break;
                    case 0x6F:
                        var d = (DateTime)v; int days = (d.Date - Tds.Epoch).Days;
                        long t = (long)Math.Round((d - d.Date).Ticks / 10000.0 * 0.3);
                        if (t >= 25920000) { days++; t = 0; }
                        I32(days); I32((int)t); break;
                }
            }
        }
    }
}

static class Tds
{
    public static readonly DateTime Epoch = new(1900, 1, 1);
    // Chinese_PRC_CI_AS: LCID 0x0804, code page 936, for VARCHAR/CHAR values the client sends.
    public static readonly byte[] CollationBytes = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
    public static readonly Encoding Ansi;
    static Tds() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); Ansi = Encoding.GetEncoding(936); }
}
