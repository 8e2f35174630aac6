// Stand-in for SQL Server: the part of TDS 7.4 that System.Data.SqlClient uses (PRELOGIN without
// encryption, LOGIN7, SQL batch, sp_executesql RPC with NVARCHAR parameters). Every statement is
// run on one in-memory SQLite database, shared by all connections and made at start from
// sql/schema.sql and seed.sql. Results go back as NVARCHAR, INTN and BITN columns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    static class SqlServer
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static SqliteConnection db;

        public static void Start(int port, string script)
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (var cmd = db.CreateCommand()) { cmd.CommandText = script; cmd.ExecuteNonQuery(); }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        var (type, msg) = Read(stream);
                        if (msg == null) return;
                        var reply = new MemoryStream();
                        if (type == 0x12) reply.Write(new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
                        else if (type == 0x10) Login(reply);
                        else if (type == 0x01) Query(reply, Encoding.Unicode.GetString(msg, Headers(msg), msg.Length - Headers(msg)), new List<(string, string)>());
                        else if (type == 0x03) Rpc(reply, msg);
                        Send(stream, reply.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        // One message: packets up to the one whose status has bit 0x01.
        static (int, byte[]) Read(Stream s)
        {
            var msg = new MemoryStream();
            var head = new byte[8];
            int type;
            do
            {
                if (s.ReadAtLeast(head, 8, false) < 8) return (0, null);
                type = head[0];
                var body = new byte[(head[2] << 8 | head[3]) - 8];
                s.ReadExactly(body);
                msg.Write(body);
            } while ((head[1] & 0x01) == 0);
            return (type, msg.ToArray());
        }

        static void Send(Stream s, byte[] data)
        {
            int at = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(4088, data.Length - at);
                bool last = at + n == data.Length;
                s.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
                s.Write(data, at, n);
                at += n;
            } while (at < data.Length);
        }

        static int Headers(byte[] msg) => BitConverter.ToInt32(msg, 0);

        static void Login(MemoryStream r)
        {
            // Every login succeeds here, whatever user name and password arrive, unlike SQL
            // Server, which checks them and refuses a wrong login.
            r.WriteByte(0xE3); Short(r, 8); r.WriteByte(7); r.WriteByte(5); r.Write(Collation); r.WriteByte(0);
            byte[] name = Encoding.Unicode.GetBytes("stub");
            r.WriteByte(0xAD); Short(r, 1 + 4 + 1 + name.Length + 4);
            r.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) }); r.Write(name);
            r.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            Done(r, 0, 0);
        }

        // sp_executesql: the statement, the declarations, then the named values.
        static void Rpc(MemoryStream r, byte[] m)
        {
            // Any RPC is run as sp_executesql. The first value is taken as the statement and the
            // first two values are dropped as parameters, whatever procedure the request names,
            // whereas SQL Server runs the procedure it is asked for.
            int p = Headers(m) + 6;
            var values = new List<(string, string)>();
            while (p < m.Length)
            {
                string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 1 + m[p] * 2 + 1;
                int max = BitConverter.ToUInt16(m, p + 1);
                p += 8;
                var text = new MemoryStream();
                if (max == 0xFFFF)
                {
                    p += 8;
                    for (int n; (n = BitConverter.ToInt32(m, p)) > 0; p += n) { p += 4; text.Write(m, p, n); }
                    p += 4;
                }
                else
                {
                    int n = BitConverter.ToUInt16(m, p);
                    p += 2;
                    if (n != 0xFFFF) { text.Write(m, p, n); p += n; }
                }
                values.Add((name, Encoding.Unicode.GetString(text.ToArray())));
            }
            Query(r, values[0].Item2, values.GetRange(2, values.Count - 2));
        }

        static void Query(MemoryStream r, string sql, List<(string, string)> values)
        {
            lock (db)
            {
                using var cmd = db.CreateCommand();
                cmd.CommandText = sql;
                foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value);
                using var reader = cmd.ExecuteReader();
                long rows = 0;
                if (reader.FieldCount > 0)
                {
                    // Each column's TDS type, from the table's declared type: BITN, INTN or NVARCHAR.
                    var types = new byte[reader.FieldCount];
                    r.WriteByte(0x81); Short(r, reader.FieldCount);
                    for (int i = 0; i < types.Length; i++)
                    {
                        string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                        types[i] = declared.StartsWith("BIT") ? (byte)0x68 : declared.Contains("INT") ? (byte)0x26 : (byte)0xE7;
                        r.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00, types[i] });
                        if (types[i] == 0x68) r.WriteByte(1);
                        else if (types[i] == 0x26) r.WriteByte(4);
                        else { r.Write(new byte[] { 0x40, 0x1F }); r.Write(Collation); }
                        byte[] name = Encoding.Unicode.GetBytes(reader.GetName(i));
                        r.WriteByte((byte)(name.Length / 2)); r.Write(name);
                    }
                    for (; reader.Read(); rows++)
                    {
                        r.WriteByte(0xD1);
                        for (int i = 0; i < types.Length; i++)
                        {
                            bool nul = reader.IsDBNull(i);
                            if (types[i] == 0x68) { r.WriteByte((byte)(nul ? 0 : 1)); if (!nul) r.WriteByte((byte)(reader.GetInt64(i) != 0 ? 1 : 0)); }
                            else if (types[i] == 0x26) { r.WriteByte((byte)(nul ? 0 : 4)); if (!nul) r.Write(BitConverter.GetBytes(reader.GetInt32(i))); }
                            else if (nul) Short(r, 0xFFFF);
                            else { byte[] v = Encoding.Unicode.GetBytes(reader.GetString(i)); Short(r, v.Length); r.Write(v); }
                        }
                    }
                }
                Done(r, 0x10, rows);
            }
        }

        static void Done(MemoryStream r, int status, long rows)
        {
            r.WriteByte(0xFD); Short(r, status); Short(r, 0); r.Write(BitConverter.GetBytes(rows));
        }

        static void Short(MemoryStream r, int v) { r.WriteByte((byte)v); r.WriteByte((byte)(v >> 8)); }
    }
}
