/*
 * Command-line entry point that performs one SMS operation per run and reports the result by
 * writing a text file in the working directory. args[0] picks the operation (1 sender and credit
 * query, 2 send, 3 delivery report, 4 blacklist check), args[1] and args[2] carry the account user
 * and password, and later arguments depend on the operation. Every run first loads the service
 * URLs from the Services table on connection 2 into the static Classes.Services fields, which the
 * Smses methods then post to. Failures are shown as message boxes, and operation 1 also writes a
 * single HATA line into its output file.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace SMSPROCESS
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // When fewer arguments are given than the chosen operation reads, the array indexer
            // throws and the outer catch at the end shows the message.
            try
            {
                // Application.Exit does not stop Main by itself. Each branch that has to end early
                // therefore also returns or runs on to the end of the method.
                if (args.Length == 0)
                {
                    MessageBox.Show("Parametre hatalı");
                    Application.Exit();
                }
                else
                {
                    // Positions 1 and 2 hold the same kind of value for every operation: the
                    // account user and password passed to each Smses call.
                    string sCustUser = args[1];
                    string sCustPass = args[2];

                    Classes.DataProcess prc = new Classes.DataProcess();

                    try
                    {
                        // Connection 2 holds the URL table, while connection 1, used later for
                        // operation 1, holds FirmSms.
                        using (SqlConnection sqlconn = prc.GetServerConnection(2))
                        {
                            sqlconn.Open();
                            DataTable dtservice = new DataTable();
                            string strSelect = @"SELECT Servicename, Url FROM Services";
                            SqlCommand sqlcmd = new SqlCommand(strSelect, sqlconn);
                            SqlDataAdapter sqldap = new SqlDataAdapter();
                            sqldap.SelectCommand = sqlcmd;
                            dtservice.Clear();
                            sqldap.Fill(dtservice);

                            // Rows are matched by exact service name. A name that never appears
                            // leaves its Services field unchanged, and a repeated name keeps the
                            // URL from its last row.
                            for (int i = 0; i < dtservice.Rows.Count; i++)
                            {
                                if (dtservice.Rows[i]["Servicename"].ToString() == "MUTLUSMSSORGUORJ")
                                {
                                    Classes.Services.SMSSORGU = dtservice.Rows[i]["Url"].ToString();
                                }
                                if (dtservice.Rows[i]["Servicename"].ToString() == "MUTLUSMSSORGUKONTOR")
                                {
                                    Classes.Services.SMSSORGUKONTOR = dtservice.Rows[i]["Url"].ToString();
                                }
                                if (dtservice.Rows[i]["Servicename"].ToString() == "MUTLUSMSRAPOR")
                                {
                                    Classes.Services.SMSRAPOR = dtservice.Rows[i]["Url"].ToString();
                                }
                                if (dtservice.Rows[i]["Servicename"].ToString() == "MUTLUSMSSEND")
                                {
                                    Classes.Services.SMSSEND = dtservice.Rows[i]["Url"].ToString();
                                }
                                if (dtservice.Rows[i]["Servicename"].ToString() == "MUTLUKARALISTE")
                                {
                                    Classes.Services.SMSKARALISTE = dtservice.Rows[i]["Url"].ToString();
                                }
                            }
                            sqlconn.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Without the URLs no request can be made, so a failure here ends the run
                        // before any operation and writes no output file.
                        MessageBox.Show("(1) Servise bağlanamadı. Hata : " + ex.Message);
                        Application.Exit();
                        return;
                    }

                    // Sorgulama orjinatör
                    if (args[0] == "1")
                    {
                        // Values the reply does not supply stay empty and are written as empty
                        // lines.
                        string OrjID = ""; 
                        string CustName = "";
                        string CustPass = "";
                        string prgUser = "";
                        string prgPass = "";
                        int intCredit = 0;

                        // A new Smses is created per operation; its properties only record the
                        // credentials of the call made on it.
                        Classes.Smses s = new Classes.Smses();
                        string sorg = s.SorguOrj(sCustUser, sCustPass);

                        // An empty reply covers both an exception inside SorguOrj and an empty
                        // body from the service. Every failure branch of this operation deletes
                        // and rewrites SmsOrjinator.txt with one HATA line, so no earlier
                        // successful result remains in it.
                        if (string.IsNullOrEmpty(sorg))
                        {
                            MessageBox.Show("Orjinatör bilgisi tanımlanmamış,\nRENBEVIK u arayınız.");
                            if (File.Exists("SmsOrjinator.txt"))
                            {
                                File.Delete("SmsOrjinator.txt");
                            }
                            TextWriter tw4 = new StreamWriter("SmsOrjinator.txt");
                            tw4.WriteLine("HATA");
                            tw4.Flush();
                            tw4.Close();
                            Application.Exit();
                            return;
                        }
                        else if (sorg == "20")
                        {
                            MessageBox.Show("Post edilen xml eksik veya hatalı");
                            if (File.Exists("SmsOrjinator.txt"))
                            {
                                File.Delete("SmsOrjinator.txt");
                            }
                            TextWriter tw4 = new StreamWriter("SmsOrjinator.txt");
                            tw4.WriteLine("HATA");
                            tw4.Flush();
                            tw4.Close();
                            Application.Exit();
                            return;
                        }
                        else if (sorg == "23")
                        {
                            MessageBox.Show("Kullanıcı adı ya da parolanız hatalı");
                            if (File.Exists("SmsOrjinator.txt"))
                            {
                                File.Delete("SmsOrjinator.txt");
                            }
                            TextWriter tw4 = new StreamWriter("SmsOrjinator.txt");
                            tw4.WriteLine("HATA");
                            tw4.Flush();
                            tw4.Close();
                            Application.Exit();
                            return;
                        }
                        
                        #region Orjinatör data

                        // The reply is tab-separated. Fields past the fifth are ignored and empty
                        // ones keep their default, e.g. "A\tB" sets OrjID to A and CustName to B
                        // and leaves the other three empty.
                        string[] sarray = null;
                        sarray = sorg.Split('\t');
                        if (sarray.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(sarray[0]))
                            {
                                OrjID = sarray[0];
                            }
                        }
                        if (sarray.Length > 1)
                        {
                            if (!string.IsNullOrEmpty(sarray[1]))
                            {
                                CustName = sarray[1];
                            }
                        }
                        if (sarray.Length > 2)
                        {
                            if (!string.IsNullOrEmpty(sarray[2]))
                            {
                                // This CustPass is a local filled from the third reply field. It
                                // is what gets written to the file, not the sCustPass argument.
                                CustPass = sarray[2];
                            }
                        }
                        if (sarray.Length > 3)
                        {
                            if (!string.IsNullOrEmpty(sarray[3]))
                            {
                                prgUser = sarray[3];
                            }
                        }
                        if (sarray.Length > 4)
                        {
                            if (!string.IsNullOrEmpty(sarray[4]))
                            {
                                prgPass = sarray[4];
                            }
                        }

                        // Firma sms yetkisi
                        using (SqlConnection sqlconn = prc.GetServerConnection(1))
                        {
                            sqlconn.Open();
                            DataTable dtservice = new DataTable();
                            // The user name goes in as a command parameter rather than being
                            // spliced into the SQL text.
                            string strSelect = @"SELECT * FROM FirmSms WHERE SmsUser=@SmsUser";
                            SqlCommand sqlcmd = new SqlCommand(strSelect, sqlconn);
                            sqlcmd.Parameters.AddWithValue("@SmsUser", sCustUser);
                            SqlDataAdapter sqldap = new SqlDataAdapter();
                            sqldap.SelectCommand = sqlcmd;
                            dtservice.Clear();
                            sqldap.Fill(dtservice);

                            // Only the first matching row is checked. The run stops only when that
                            // row's Pasif is non-null and true, so no row or a null Pasif lets it
                            // continue.
                            if (dtservice != null && dtservice.Rows.Count > 0 && dtservice.Rows[0]["Pasif"] != DBNull.Value && Convert.ToBoolean(dtservice.Rows[0]["Pasif"]))
                            {
                                MessageBox.Show("RENBEVIK SMS programını kullanamazsınız");
                                if (File.Exists("SmsOrjinator.txt"))
                                {
                                    File.Delete("SmsOrjinator.txt");
                                }
                                TextWriter tw4 = new StreamWriter("SmsOrjinator.txt");
                                tw4.WriteLine("HATA");
                                tw4.Flush();
                                tw4.Close();
                                Application.Exit();
                                return;
                            }

                            sqlconn.Close();
                        }
                        

                        // Kontör bilgisi alımı
                        string skredi = s.SorguKontor(sCustUser, sCustPass);

                        // The run goes on only for "20", "23" or a reply starting with "$".
                        // Anything else, including "", is reported as missing credit.
                        // IsNullOrEmpty is tested first so that Substring never runs on an empty
                        // string.
                        if (string.IsNullOrEmpty(skredi) || (skredi != "20" && skredi != "23" && skredi.Substring(0, 1) != "$"))
                        {
                            MessageBox.Show("Kontör bilgisi bulunamadı.");
                            if (File.Exists("SmsOrjinator.txt"))
                            {
                                File.Delete("SmsOrjinator.txt");
                            }
                            TextWriter tw4 = new StreamWriter("SmsOrjinator.txt");
                            tw4.WriteLine("HATA");
                            tw4.Flush();
                            tw4.Close();
                            Application.Exit();
                            return;
                        }
                        else if (skredi == "20")
                        {
                            MessageBox.Show("Post edilen xml eksik veya hatalı");
                            if (File.Exists("SmsOrjinator.txt"))
                            {
                                File.Delete("SmsOrjinator.txt");
                            }
                            TextWriter tw4 = new StreamWriter("SmsOrjinator.txt");
                            tw4.WriteLine("HATA");
                            tw4.Flush();
                            tw4.Close();
                            Application.Exit();
                            return;
                        }
                        else if (skredi == "23")
                        {
                            MessageBox.Show("Kullanıcı adı ya da parolanız hatalı");
                            if (File.Exists("SmsOrjinator.txt"))
                            {
                                File.Delete("SmsOrjinator.txt");
                            }
                            TextWriter tw4 = new StreamWriter("SmsOrjinator.txt");
                            tw4.WriteLine("HATA");
                            tw4.Flush();
                            tw4.Close();
                            Application.Exit();
                            return;
                        }

                        // Strips the leading "$" and a trailing ".0" if present: "$150.0" gives
                        // Substring(1, 6 - 3 = 3) = "150", and "$150" gives "150". Any other
                        // decimal part, such as "$150.5", makes Convert.ToInt32 throw into the
                        // outer catch, and no file is written.
                        if (skredi.Substring(0, 1) == "$")
                        {
                            if (skredi.Substring(skredi.Length - 2, 2) == ".0")
                            {
                                intCredit = Convert.ToInt32(skredi.Substring(1, skredi.Length - 3));
                            }
                            else
                            {
                                intCredit = Convert.ToInt32(skredi.Substring(1));
                            }

                            if (File.Exists("SmsOrjinator.txt"))
                            {
                                File.Delete("SmsOrjinator.txt");
                            }
                            // On success the file holds six lines in this fixed order: sender id,
                            // name, the third reply field, program user, program password, credit.
                            TextWriter tw = new StreamWriter("SmsOrjinator.txt");
                            tw.WriteLine(OrjID);
                            tw.WriteLine(CustName);
                            tw.WriteLine(CustPass);
                            tw.WriteLine(prgUser);
                            tw.WriteLine(prgPass);
                            tw.WriteLine(intCredit.ToString());
                            tw.Flush();
                            tw.Close();
                            Application.Exit();
                            return;
                        }
                        #endregion
                    }

                    // Sms gönder
                    if (args[0] == "2")
                    {
                        // Every "$" in the sender name becomes a space, e.g. "AB$CD" gives "AB
                        // CD". The date in args[5] is converted the same way.
                        string strOrjName = args[3].Replace("$", " ");
                        // Convert.ToBoolean accepts "True" or "False" in any letter case. Any
                        // other text throws into the outer catch, and then no SmsSend.txt is
                        // written.
                        bool blnDelay = Convert.ToBoolean(args[4]);
                        DateTime dtDate = DateTime.Now;
                        try
                        {
                            // An unparsable or missing date is swallowed and the current time is
                            // kept. It only takes effect when blnDelay is true.
                            dtDate = Convert.ToDateTime(args[5].Replace("$", " "));
                        }
                        catch { }
                        // The previous result is removed before sending, so a run that fails
                        // before the writes below leaves no SmsSend.txt.
                        if (File.Exists("SmsSend.txt"))
                        {
                            File.Delete("SmsSend.txt");
                        }
                        Classes.Smses s = new Classes.Smses();
                        try
                        {
                            s.SendSms(sCustUser, sCustPass, strOrjName, blnDelay, dtDate);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("(2) Mesaj gönderme işleminde hata : " + ex.Message);
                            Application.Exit();
                            return;
                        }
                        // Success writes three lines (True, process number, count). Any failure
                        // writes only False, even when SendSms showed no message.
                        if (s.Success)
                        {
                            TextWriter tw = new StreamWriter("SmsSend.txt");
                            tw.WriteLine(Boolean.TrueString);
                            tw.WriteLine(s.ProcessNo);
                            tw.WriteLine(s.ContorCount);
                            tw.Flush();
                            tw.Close();
                        }
                        else
                        {
                            TextWriter tw = new StreamWriter("SmsSend.txt");
                            tw.WriteLine(Boolean.FalseString);
                            tw.Flush();
                            tw.Close();
                        }
                        Application.Exit();
                    }

                    // Gönderilen Sms raporlama durum sorgulama
                    if (args[0] == "3")
                    {
                        // args[3] is passed unchanged to GetReport as the report id.
                        string strID = args[3];
                        try
                        {
                            Classes.Smses s = new Classes.Smses();
                            string result = s.GetReport(sCustUser, sCustPass, strID);

                            // The writer is opened before the reply is checked, so SmsStatus.txt
                            // is created or overwritten on every run of this operation. An empty
                            // reply from a failed GetReport leaves the file empty, because its
                            // only split line is shorter than 14.
                            TextWriter tw = new StreamWriter("SmsStatus.txt");
                            // For these three codes the message box is shown and the code itself
                            // becomes the file's only line.
                            if (result == "20" || result == "23" || result == "30")
                            {
                                if(result == "20")
                                {
                                    MessageBox.Show("Mesaj gönderim durumu sorgulanamadı, Post edilen xml eksik veya hatalı");
                                }
                                if(result == "23")
                                {
                                    MessageBox.Show("Mesaj gönderim durumu sorgulanamadı, Kullanıcı adı ya da parolanız hatalı");
                                }
                                if(result == "30")
                                {
                                    MessageBox.Show("Mesaj gönderim durumu sorgulanamadı, Hesap Aktivasyonu sağlanmamış");
                                }
                                tw.WriteLine(result);
                                tw.Flush();
                                tw.Close();
                            }
                            else
                            {
                                string[] sarray = null;
                                // Lines shorter than 14 characters are dropped, which removes
                                // blank lines and the empty piece after a final newline. Longer
                                // lines are copied unchanged.
                                sarray = result.Split('\n');

                                for (int i = 0; i < sarray.Length; i++)
                                {
                                    if (sarray[i].Length >= 14)
                                    {
                                        tw.WriteLine(sarray[i]);
                                    }
                                }
                                tw.Flush();
                                tw.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("(3) Mesaj gönderim durumu sorgulamada hata : " + ex.Message);
                        }

                        Application.Exit();
                    }

                    // Kara liste kontrolü
                    if (args[0] == "4")
                    {
                        // args[3] is the number looked up. It is compared with whole reply lines
                        // by exact string equality.
                        string numb = args[3];
                        string result = "";
                        try
                        {
                            Classes.Smses s = new Classes.Smses();
                            string res = s.GetKaraListe(sCustUser, sCustPass);
                            // Default message, which stays in place when the reply has no line
                            // long enough to count as an entry.
                            result = "Kara listeye kaydedilmis numara bulunamadi";
                            if (res == "20")
                            {
                                result = "Post edilen xml eksik veya hatali.";
                            }
                            else if (res == "23")
                            {
                                result = "Kullanici adi ya da parolaniz hatali.";
                            }
                            else if (res == "30")
                            {
                                result = "Hesap Aktivasyonu saglanmamis.";
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(res))
                                { 
                                    result = "Kara listeye kaydedilmis numara bulunamadi"; 
                                }
                                else
                                {
                                    // Number check
                                    string[] sarray = null;
                                    sarray = res.Split('\n');

                                    for (int i = 0; i < sarray.Length; i++)
                                    {
                                        // Only lines of at least 10 characters count as list
                                        // entries. The first such line switches the default to the
                                        // not-on-list message. An exact match sets the on-list
                                        // message and moves i to the end, which ends the loop so
                                        // later lines cannot overwrite it.
                                        if (sarray[i].Length >= 10)
                                        {
                                            if (result == "Kara listeye kaydedilmis numara bulunamadi")
                                            {
                                                result = "Bu numara kara listede yok";
                                            }
                                            if (sarray[i] == numb)
                                            {
                                                result = "Bu numara kara listede";
                                                i = sarray.Length;
                                            }
                                        }
                                    }
                                }
                            }

                            // File open
                            TextWriter tw = new StreamWriter("SmsKaraliste.txt");
                            // Exactly one line is written: whichever message the checks above left
                            // in result.
                            tw.WriteLine(result);
                            tw.Flush();
                            tw.Close();
                            Application.Exit();
                        }
                        catch (Exception ex)
                        {
                            // After an exception here no SmsKaraliste.txt is written, and Main
                            // simply returns.
                            MessageBox.Show("(4) Kara liste kontrolü yapılamadı hata : " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything the inner handlers let through, such as a missing argument, a
                // failed FirmSms query or a non-integer credit value in operation 1.
                MessageBox.Show("(5) Hata : " + ex.Message);
            }
        }
    }
}
