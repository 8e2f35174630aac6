// Starts the three stand-ins for SMSPROCESS's outside servers, on 127.0.0.1 only:
// the server-list web host (port 8780), SQL Server (port 14330) and the SMS gateway (port 8781).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    static class Program
    {
        static void Main()
        {
            string dir = AppContext.BaseDirectory;
            ServerList.Start("http://127.0.0.1:8780/", Path.Combine(dir, "RenbevikSfrnet.xml"));
            SqlServer.Start(14330, File.ReadAllText(Path.Combine(dir, "schema.sql")) + File.ReadAllText(Path.Combine(dir, "seed.sql")));
            Gateway.Start("http://127.0.0.1:8781/", Path.Combine(dir, "accounts.txt"));
            Console.WriteLine("Stand-ins ready: server list http://127.0.0.1:8780/RenbevikSfrnet.xml, SQL Server 127.0.0.1,14330, gateway http://127.0.0.1:8781/");
            Thread.Sleep(Timeout.Infinite);
        }

        // Answers each HTTP request to prefix with what answer gives for its path and its UTF-8 body.
        public static void Serve(string prefix, Func<string, string, string> answer)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var ctx = await listener.GetContextAsync();
                    string body;
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    byte[] data = Encoding.UTF8.GetBytes(answer(ctx.Request.Url.AbsolutePath.Trim('/'), body));
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
            });
        }
    }
}
