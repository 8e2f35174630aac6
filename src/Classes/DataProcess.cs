/*
 * Builds a SQL Server connection for intAlan 1 or 2 from a text file downloaded from the URL in
 * the ServerListUrl app setting. It takes the text between that value's tag pair, drops a
 * fixed-length prefix, and maps each character through two lookup tables. It then adjusts the
 * result and passes it through SqlConnectionStringBuilder. The connection is returned unopened,
 * and any failure gives null.
 */
using System;
using System.Net;
using System.IO;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace SMSPROCESS.Classes
{
    class DataProcess
    {
        public SqlConnection GetServerConnection(int intAlan)
        {
            try
            {
                string pUrl = System.Configuration.ConfigurationManager.AppSettings["ServerListUrl"];
                WebClient wc = new WebClient();
                Stream strWC = wc.OpenRead(pUrl);
                StreamReader srWC = new StreamReader(strWC);

                String s = srWC.ReadToEnd();
                strWC.Close();
                srWC.Close();

                // If intAlan is neither 1 nor 2, strEnc stays empty and the builder receives an
                // empty string.
                int iStart = -1;
                int iEnd = -1;
                string strEnc = "";
                if (intAlan == 1)
                {
                    iStart = s.IndexOf("<Alan1>");
                    iEnd = s.IndexOf("</Alan1>");
                    // The 7 is the length of "<Alan1>", so the text starts just after the opening
                    // tag. If a tag is missing, IndexOf gives -1 and Substring throws, which leads
                    // to null. The first 15 characters are then dropped: a 40-character body keeps
                    // 25.
                    strEnc = s.Substring(iStart + 7, iEnd - (iStart + 7));
                    strEnc = strEnc.Substring(15, strEnc.Length - 15);
                }
                if (intAlan == 2)
                {
                    iStart = s.IndexOf("<Alan2>");
                    iEnd = s.IndexOf("</Alan2>");
                    strEnc = s.Substring(iStart + 7, iEnd - (iStart + 7));
                    // Same extraction for the second tag, but with a 20-character prefix removed.
                    strEnc = strEnc.Substring(20, strEnc.Length - 20);
                }

                // Decode start
                string sReturnVal = "";
                string c1 = "WK8>$#?*03/%=Y+6A<C!E()[];GH:1IJfdsaBmMNO2PRSuytrew9qi.lkjhgXQ-,L4po&nbvcxzFD7TU5VZ";
                string c2 = "0123456789BiEFGHIsaKLMdmNOPRSTUVYZWXQ-poACuyDtre>wqlkJjhgfnbvcxz()[]:;?!/&%=.,+<$#*";

                string another = "";

                char[] ca = new char[c1.Length];
                ca = c1.ToCharArray();
                char[] ca2 = new char[c2.Length];
                ca2 = c2.ToCharArray();
                char[] ca3 = new char[strEnc.Length];
                ca3 = strEnc.ToCharArray();

                // Each character is replaced by the c2 character at the index of its first match
                // in c1. Characters absent from c1 pass through unchanged.
                for (int i = 0; i < ca3.Length; i++)
                {
                    another = ca3[i].ToString();
                    for (int j = 0; j < ca.Length; j++)
                    {
                        if (another == ca[j].ToString())
                        {
                            another = ca2[j].ToString();
                            break;
                        }
                    }
                    sReturnVal += another;
                }

                // Applied after mapping, so "!" characters produced by c2 become backslashes.
                sReturnVal = sReturnVal.Replace("!", @"\");

                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                
                // SqlConnectionStringBuilder rejects the OLE DB Provider keyword as unsupported,
                // so it is removed first.
                sReturnVal = sReturnVal.Replace("Provider=SQLOLEDB.1;", "");
                builder.ConnectionString = sReturnVal;

                SqlConnection conn = new SqlConnection(builder.ConnectionString);

                return conn;
            }
            catch (Exception)
            {
                // Callers must handle null for any failed download, missing tag or malformed
                // string.
                return null;
            }
        }
    }
}
