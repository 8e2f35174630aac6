// Stand-in for the SMS gateway: five XML-over-HTTP services (smsorig, smskredi, smspack,
// smsrapor, blacklist), each at the path of its root element, on the accounts of accounts.txt.
// Credit spent and packages sent are kept in memory while the stand-in runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Stubs
{
    static class Gateway
    {
        class Account
        {
            public string Password, Originator, CustomerName, ProgramUser, ProgramPassword;
            public bool Activated;
            public int Credit;
            public string[] Blacklist;
        }

        class Package
        {
            public Account Owner;
            public DateTime? Tarih;
            public List<string> Numbers = new List<string>();
        }

        static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        static readonly Dictionary<long, Package> packages = new Dictionary<long, Package>();
        static long lastId = 1000;

        public static void Start(string prefix, string file)
        {
            foreach (string line in File.ReadAllLines(file).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] f = line.Split('|');
                accounts[f[0]] = new Account
                {
                    Password = f[1], Activated = f[2] == "1", Originator = f[3], CustomerName = f[4],
                    ProgramUser = f[5], ProgramPassword = f[6], Credit = int.Parse(f[7]),
                    Blacklist = f[8].Split(',', StringSplitOptions.RemoveEmptyEntries)
                };
            }
            Program.Serve(prefix, (service, xml) => { lock (accounts) return Answer(service, xml); });
        }

        static string Answer(string service, string xml)
        {
            XElement root;
            try { root = XDocument.Parse(xml).Root; }
            catch (Exception) { return "20"; }
            if (root.Name.LocalName != service || root.Attribute("ka") == null || root.Attribute("pwd") == null) return "20";
            if (!accounts.TryGetValue((string)root.Attribute("ka"), out Account a) || a.Password != (string)root.Attribute("pwd")) return "23";
            switch (service)
            {
                case "smsorig":
                    return string.Join("\t", a.Originator, a.CustomerName, a.Password, a.ProgramUser, a.ProgramPassword);
            }
            if (!a.Activated) return "30";
            switch (service)
            {
                case "smskredi":
                    return "$" + a.Credit + ".0";
                case "smspack":
                    return Send(a, root);
                case "smsrapor":
                    if (!long.TryParse((string)root.Attribute("id"), out long id)) return "20";
                    if (!packages.TryGetValue(id, out Package p) || p.Owner != a) return "";
                    string state = p.Tarih > DateTime.Now ? "Bekliyor" : "Iletildi";
                    return string.Join("\n", p.Numbers.Select(n => n + "\t" + state));
                case "blacklist":
                    return string.Join("\n", a.Blacklist);
            }
            return "20";
        }

        static string Send(Account a, XElement root)
        {
            var p = new Package { Owner = a };
            if (root.Attribute("tarih") != null)
            {
                if (!DateTime.TryParseExact((string)root.Attribute("tarih"), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime tarih)) return "20";
                p.Tarih = tarih;
            }
            foreach (XElement mesaj in root.Elements("mesaj"))
            {
                if (mesaj.Element("metin") == null || mesaj.Element("nums") == null) return "20";
                p.Numbers.AddRange(((string)mesaj.Element("nums")).Split(',', StringSplitOptions.RemoveEmptyEntries));
            }
            if (p.Numbers.Count == 0) return "20";
            if ((string)root.Attribute("org") != a.Originator) return "21";
            if (p.Numbers.Count > a.Credit) return "22";
            a.Credit -= p.Numbers.Count;
            packages[++lastId] = p;
            return "$" + lastId + "#" + p.Numbers.Count + ".0";
        }
    }
}
