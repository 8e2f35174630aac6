/*
 * Builds small XML requests by joining strings, posts them as UTF-8 to service URLs held in
 * Services, and returns the raw reply text. SMSPaketi collects one send request: a constructor
 * fixes the opening smspack element with the account attributes, addSMS appends one mesaj element
 * per call, xml() joins the three parts and refuses an empty body, and gonder() posts the result.
 * The outer Smses class keeps the credentials and the outcome of the last send in properties.
 * SendSms fills a package from the rows of Sendsms.xml, posts it, and parses a reply that starts
 * with "$" into ProcessNo and ContorCount. The query methods each post a single-element request
 * and return "" on any exception.
 */
using System;
using System.Text;
using System.Net;
using System.Windows.Forms;

namespace SMSPROCESS.Classes
{
    /// <summary>
    /// Every public method overwrites CustUser and CustPass before it posts, so one instance only
    /// reflects its most recent request. Success, ProcessNo and ContorCount are set only by
    /// SendSms.
    /// </summary>
    class Smses
    {
        /// <summary>
        /// start, body and end are kept apart and joined only by xml(), so any number of messages
        /// can be added between construction and sending.
        /// </summary>
        public class SMSPaketi
        {
            private string start = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";      // xml versiyonu ve karakter kodlaması
            private string end = "</smspack>";                // </smspack>'e eşittir.
            /// <summary>
            /// Grows by one mesaj element per addSMS call. While it is still empty, xml() throws,
            /// so a package with no messages is never posted.
            /// </summary>
            private string body = "";

            // paket fabrikaları
            public SMSPaketi(string ka, string parola, string org)
            {
                // Appends the opening smspack tag after the XML declaration. The three caller
                // values are entity-escaped so that a quote or ampersand cannot break out of its
                // attribute, while bayiid and charset are fixed values.
                start = start + "<smspack ka=\"" + xmlEncode(ka) + "\" pwd=\"" + xmlEncode(parola) + "\" org=\"" + xmlEncode(org) + "\" bayiid=\"EBOSLTD\" charset=\"turkish\" >";
            }

            /// <summary>
            /// Same opening tag with an added tarih attribute. SendSms uses this overload only when
            /// a delayed send is requested.
            /// </summary>
            public SMSPaketi(string ka, string parola, string org, DateTime tarih)
            {
                start = start + "<smspack ka=\"" + xmlEncode(ka) + "\" pwd=\"" + xmlEncode(parola) + "\" org=\"" + xmlEncode(org) + "\" tarih=\"" + tarihStr(tarih) + "\" bayiid=\"EBOSLTD\" charset=\"turkish\" >";
            }
            /// <summary>
            /// Each number is escaped and followed by a comma, so { "a", "b" } gives "a,b," with a
            /// trailing comma. An empty array gives an empty nums element, and a null array throws.
            /// </summary>
            public void addSMS(string mesaj, string[] numaralar)
            {
                body += "<mesaj><metin>";
                body += xmlEncode(mesaj);
                body += "</metin><nums>";
                foreach (string n in numaralar)
                {
                    body += xmlEncode(n) + ",";
                }
                body += "</nums></mesaj>";
            }
            /// <summary>
            /// Throws ArgumentException when addSMS was never called. Inside SendSms this reaches
            /// its catch and is shown as a message box.
            /// </summary>
            public string xml()
            {
                if (body.Length == 0)
                {
                    throw new System.ArgumentException("SMS paketinede sms yok!");
                }
                return start + body + end;
            }

            /// <summary>
            /// Posts the full document to Services.SMSSEND and decodes the reply as UTF-8. Network
            /// and HTTP failures come out as WebClient exceptions to the caller, because nothing
            /// here catches them.
            /// </summary>
            public string gonder()
            {
                WebClient wc = new WebClient();
                string xml = this.xml();

                // The content-type header has to be on the client before UploadData, because the
                // request is built from the headers present at that call.
                wc.Headers.Add("Content-Type", "text/xml; charset=UTF-8");
                byte[] d1 = System.Text.Encoding.UTF8.GetBytes(xml);
                byte[] d2 = wc.UploadData(Services.SMSSEND, "POST", d1);
                string result = System.Text.Encoding.UTF8.GetString(d2);
                return result;
            }
            /// <summary>
            /// Static form of the report query. The long id is joined in directly because digits
            /// need no escaping, and unlike Smses.GetReport any exception propagates.
            /// </summary>
            public static string rapor(string ka, string parola, long id)
            {
                string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<smsrapor ka=\"" + xmlEncode(ka) + "\" pwd=\"" + xmlEncode(parola) + "\" id=\"" + id + "\" />";

                WebClient wc = new WebClient();
                wc.Headers.Add("Content-Type", "text/xml; charset=UTF-8");
                byte[] d1 = System.Text.Encoding.UTF8.GetBytes(xml);
                byte[] d2 = wc.UploadData(Services.SMSRAPOR, "POST", d1);
                string result = System.Text.Encoding.UTF8.GetString(d2);
                return result;
            }
            private static string tarihStr(DateTime d)
            {
                // Uses the custom pattern year-month-day, then 24-hour hours and minutes, with no
                // seconds. The result is escaped like every other attribute value.
                return xmlEncode(d.ToString("yyyy-MM-dd HH:mm"));
            }
            internal static string xmlEncode(string s)
            {
                // The ampersand is replaced first so that the ampersands added by the later
                // replacements are not escaped a second time, e.g. "<" becomes "&lt;" and not
                // "&amp;lt;". A null argument throws NullReferenceException.
                s = s.Replace("&", "&amp;");
                s = s.Replace("<", "&lt;");
                s = s.Replace(">", "&gt;");
                s = s.Replace("'", "&apos;");
                s = s.Replace("\"", "&quot;");
                return s;
            }
        }

        private string _custuser = string.Empty;
        private string _custpass = string.Empty;
        public string _guidkey = string.Empty;
        private string _orjname = string.Empty;

        /// <summary>
        /// Emptied at the start of each SendSms and set only from a reply that starts with "$".
        /// </summary>
        private string _processno = string.Empty;
        private string _processmessage = string.Empty;

        /// <summary>
        /// Kept as text: reset to "0" at each send and replaced by the count cut out of a
        /// successful reply.
        /// </summary>
        private string _contorcount = string.Empty;

        private bool _delay = false;
        private bool _success = false;

        public string CustUser
        {
            get { return _custuser; }
            set { _custuser = value; }
        }
        public string CustPass
        {
            get { return _custpass; }
            set { _custpass = value; }
        }
        public string GuidKey
        {
            get { return _guidkey; }
            set { _guidkey = value; }
        }
        public bool Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }
        public string OrjName
        {
            get { return _orjname; }
            set { _orjname = value; }
        }
        public bool Success
        {
            get { return _success; }
            set { _success = value; }
        }
        public string ProcessNo
        {
            get { return _processno; }
            set { _processno = value; }
        }
        public string ProcessMessage
        {
            get { return _processmessage; }
            set { _processmessage = value; }
        }
        public string ContorCount
        {
            get { return _contorcount; }
            set { _contorcount = value; }
        }
        /// <summary>
        /// Sends every row of Sendsms.xml from the working directory as one package and records the
        /// outcome in the properties. Nothing is returned and errors become message boxes rather
        /// than exceptions, so the caller must read Success afterwards.
        /// </summary>
        public void SendSms(string custuser, string custpass, string orjname, bool delay, DateTime dtDate)
        {
            // Clears the outcome first, so a failed call never leaves the previous send's Success
            // or ProcessNo visible.
            Success = false;
            ProcessNo = "";
            ProcessMessage = "";
            
            CustUser = custuser;
            CustPass = custpass;
            Delay = delay;
            OrjName = orjname;
            ContorCount = "0";
            string strOK = "";

            try
            {
                // Create SmsPaket
                SMSPaketi p;

                // dtDate matters only when delay is true. Otherwise the package carries no tarih
                // attribute.
                if (delay)
                {
                    p = new SMSPaketi(custuser, custpass, orjname,dtDate);
                }
                else
                {
                    p = new SMSPaketi(custuser, custpass, orjname);
                }

                // One single-element array is reused for every row. addSMS copies its text into
                // body at once, so overwriting element 0 on the next row does not change earlier
                // messages.
                string[] strrecipients = new string[1];
                // When the file is absent no message is added, xml() throws inside gonder, and the
                // catch below reports it.
                if (System.IO.File.Exists("Sendsms.xml"))
                {
                    System.Data.DataSet ds = new System.Data.DataSet();
                    ds.ReadXml("Sendsms.xml");
                    // Only the first table of the file is used. Every row needs Number and Body
                    // columns, or the indexer throws into the catch.
                    System.Data.DataTable dct = ds.Tables[0].Copy();
                    for (int i = 0; i < dct.Rows.Count; i++)
                    {
                        strrecipients[0] = dct.Rows[i]["Number"].ToString();
                        p.addSMS(dct.Rows[i]["Body"].ToString(), strrecipients);
                    }
                }

                strOK = p.gonder();

                // A reply that starts with "$" means success. For "$123#45.0", pos is 4, ProcessNo
                // becomes Substring(1, 3) = "123", and ContorCount becomes Substring(5, 9 - 7 = 2)
                // = "45", so the last two characters are dropped. An empty reply makes Substring
                // throw into the catch.
                if (strOK.Substring(0, 1) == "$")
                {
                    int pos = strOK.IndexOf("#");
                    string prcnos = strOK.Substring(1, pos - 1);
                    this.Success = true;
                    this.ProcessNo = prcnos;
                    this.ContorCount = strOK.Substring(pos + 1, strOK.Length - (pos + 3));
                }
                else
                {
                    // Any other reply is compared with the service's numeric codes, each with its
                    // own message. An unrecognised reply shows nothing and leaves Success false.
                    if (strOK == "20")
                    {
                        MessageBox.Show("Mesaj gönderilemedi, Post edilen xml eksik veya hatalı");
                    }
                    if (strOK == "21")
                    {
                        MessageBox.Show("Mesaj gönderilemedi, Kullanılan originatöre sahip değilsiniz");
                    }
                    if (strOK == "22")
                    {
                        MessageBox.Show("Mesaj gönderilemedi, Kontörünüz yetersiz");
                    }
                    if (strOK == "23")
                    {
                        MessageBox.Show("Bu kullanıcıyı RENBEVIK programlarında kullanamazsınız");
                    }
                    if (strOK == "24")
                    {
                        MessageBox.Show("Mesaj gönderilemedi, Şu anda size ait başka bir işlem aktif");
                    }
                    if (strOK == "25")
                    {
                        MessageBox.Show("Mesaj gönderilemedi, SMSC Stopped (işlemi 1-2 dk sonra tekrar deneyin)");
                    }
                    if (strOK == "30")
                    {
                        MessageBox.Show("Mesaj gönderilemedi, Hesap Aktivasyonu sağlanmamış");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Smses.cs-SendSms() Mesaj gönderiminde hata : " + ex.Message);
            }
        }
        /// <summary>
        /// Posts an smsorig request to Services.SMSSORGU and returns the raw reply. Every exception
        /// is turned into "", so an empty result cannot tell a network error from an empty reply.
        /// </summary>
        public string SorguOrj(string custuser, string custpass)
        {
            try
            {
                CustUser = custuser;
                CustPass = custpass;
                string xml =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<smsorig ka=\"" + SMSPaketi.xmlEncode(CustUser) + "\" pwd=\"" + SMSPaketi.xmlEncode(CustPass) + "\" />";

                WebClient wc = new WebClient();
                wc.Headers.Add("Content-Type", "text/xml; charset=UTF-8");
                byte[] d1 = System.Text.Encoding.UTF8.GetBytes(xml);
                byte[] d2 = wc.UploadData(Services.SMSSORGU, "POST", d1);
                string result = System.Text.Encoding.UTF8.GetString(d2);

                return result;
            }
            catch(Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Same pattern as SorguOrj, with an smskredi element posted to Services.SMSSORGUKONTOR.
        /// Program reads a reply that starts with "$" as the credit count.
        /// </summary>
        public string SorguKontor(string custuser, string custpass)
        {
            try
            {
                CustUser = custuser;
                CustPass = custpass;
                string xml =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<smskredi ka=\"" + SMSPaketi.xmlEncode(CustUser) + "\" pwd=\"" + SMSPaketi.xmlEncode(CustPass) + "\" />";

                WebClient wc = new WebClient();
                wc.Headers.Add("Content-Type", "text/xml; charset=UTF-8");
                byte[] d1 = System.Text.Encoding.UTF8.GetBytes(xml);
                byte[] d2 = wc.UploadData(Services.SMSSORGUKONTOR, "POST", d1);
                string result = System.Text.Encoding.UTF8.GetString(d2);
                
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Unlike the static rapor, id arrives as text and is escaped, and errors give "" instead
        /// of propagating.
        /// </summary>
        public string GetReport(string custuser, string custpass, string id)
        {
            try
            {
                CustUser = custuser;
                CustPass = custpass;

                string xml =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<smsrapor ka=\"" + SMSPaketi.xmlEncode(custuser) + "\" pwd=\"" + SMSPaketi.xmlEncode(custpass) + "\" id=\"" + SMSPaketi.xmlEncode(id) + "\" />";

                WebClient wc = new WebClient();
                wc.Headers.Add("Content-Type", "text/xml; charset=UTF-8");
                byte[] d1 = System.Text.Encoding.UTF8.GetBytes(xml);
                byte[] d2 = wc.UploadData(Services.SMSRAPOR, "POST", d1);
                string result = System.Text.Encoding.UTF8.GetString(d2);
                
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Posts a blacklist request to Services.SMSKARALISTE. Program splits the reply on newlines
        /// and compares each line with one number.
        /// </summary>
        public string GetKaraListe(string custuser, string custpass)
        {
            try
            {
                CustUser = custuser;
                CustPass = custpass;

                string xml =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<blacklist ka=\"" + SMSPaketi.xmlEncode(custuser) + "\" pwd=\"" + SMSPaketi.xmlEncode(custpass) + "\" />";

                WebClient wc = new WebClient();
                wc.Headers.Add("Content-Type", "text/xml; charset=UTF-8");
                byte[] d1 = System.Text.Encoding.UTF8.GetBytes(xml);
                byte[] d2 = wc.UploadData(Services.SMSKARALISTE, "POST", d1);
                string result = System.Text.Encoding.UTF8.GetString(d2);

                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
