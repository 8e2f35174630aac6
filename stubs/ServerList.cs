// Stand-in for the server-list web host: answers every request with the server-list XML file
// (RenbevikSfrnet.xml, whose <Alan1> and <Alan2> lead to the SQL Server stand-in).
using System.IO;

namespace Stubs
{
    static class ServerList
    {
        public static void Start(string prefix, string file)
        {
            Program.Serve(prefix, (path, body) => File.ReadAllText(file));
        }
    }
}
