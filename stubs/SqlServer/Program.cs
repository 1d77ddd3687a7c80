// Stand-in for Microsoft SQL Server, used only so the site can run here: a TDS server on 127.0.0.1 that hands
// every statement to PostgreSQL. Usage: SqlServer.dll [--port 1433] [--pg "<npgsql conn string>"] [--db-prefix Pos]
// [--run-sql file.sql --database name]
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

static class Program
{
    public static string Pg = "Host=127.0.0.1;Port=5432;Username=sqlstub;Password=sqlstub;Database=postgres", Prefix = "";

    static int Main(string[] a)
    {
        int port = 1433; string file = null, db = "master";
        for (int i = 0; i + 1 < a.Length; i += 2)
            switch (a[i])
            {
                case "--port": port = int.Parse(a[i + 1]); break;
                case "--pg": Pg = a[i + 1]; break;
                case "--db-prefix": Prefix = a[i + 1]; break;
                case "--run-sql": file = a[i + 1]; break;
                case "--database": db = a[i + 1]; break;
            }
        if (file != null)
        {   // batches split on GO lines, as DB_Tool does
            using var e = new Engine(); e.Open(db);
            var batch = new StringBuilder(); int rc = 0;
            foreach (var line in File.ReadAllLines(file).Append("GO"))
            {
                if (!line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { batch.AppendLine(line); continue; }
                var err = batch.ToString().Trim() == "" ? null : e.Batch(batch.ToString(), null);
                if (err != null) { Console.Error.WriteLine(err); rc = 1; }
                batch.Clear();
            }
            return rc;
        }
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Console.WriteLine("listening");
        while (true)
        {
            var c = l.AcceptTcpClient();
            new Thread(() => new Session(c).Run()) { IsBackground = true }.Start();
        }
    }

    static readonly object dbLock = new();

    /// <summary>Connection to PostgreSQL database Prefix+name (lower case), created if missing.</summary>
    public static NpgsqlConnection Connect(string name)
    {
        var db = (Prefix + name).ToLowerInvariant();
        lock (dbLock)
        {
            using var c = new NpgsqlConnection(Pg); c.Open();
            using var q = new NpgsqlCommand("select 1 from pg_database where datname=$1", c);
            q.Parameters.Add(new NpgsqlParameter { Value = db });
            if (q.ExecuteScalar() == null) new NpgsqlCommand($"create database \"{db.Replace("\"", "")}\"", c).ExecuteNonQuery();
        }
        var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Pg) { Database = db }.ConnectionString);
        conn.Open();
        return conn;
    }
}
