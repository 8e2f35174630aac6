using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each mode of SMSPROCESS.exe, checked against what the stand-ins hold (stubs/accounts.txt, stubs/seed.sql).
    public class JobTests : IClassFixture<SmsProcess>
    {
        const string TwoMessages = "<NewDataSet>"
            + "<Table><Number>905321112233</Number><Body>Fiyat &amp; &lt;kampanya&gt; şimdi</Body></Table>"
            + "<Table><Number>905339998877</Number><Body>İkinci mesaj</Body></Table>"
            + "</NewDataSet>";

        readonly SmsProcess sms;

        public JobTests(SmsProcess sms) => this.sms = sms;

        string Send(string delayed, string date)
        {
            var (lines, box) = sms.Run("SmsSend.txt", TwoMessages, "2", "demo", "demo123", "RENBEVIK", delayed, date);
            Assert.False(box);
            // The second line is compared with itself, so any package id passes here. Only "True"
            // and the count of 2 are really checked, and the caller checks the id's form.
            Assert.Equal(new[] { "True", lines[1], "2" }, lines);
            return lines[1];
        }

        /// <summary>
        /// Mode 1 writes six lines, and the credit is the last one. Mode1_WritesOriginatorAndCredit
        /// checks that layout.
        /// </summary>
        int Credit() => int.Parse(sms.Run("SmsOrjinator.txt", null, "1", "demo", "demo123").Lines[5]);

        [Fact]
        public void NoArguments_ShowsBoxAndEnds()
        {
            Assert.True(sms.Run("SmsOrjinator.txt", null).Box);
        }

        [Fact]
        public async Task Mode1_WritesOriginatorAndCredit()
        {
            var (lines, box) = sms.Run("SmsOrjinator.txt", null, "1", "demo", "demo123");
            var answer = await new HttpClient().PostAsync("http://127.0.0.1:8781/smskredi",
                new StringContent("<smskredi ka=\"demo\" pwd=\"demo123\"/>", Encoding.UTF8, "text/xml"));
            string credit = await answer.Content.ReadAsStringAsync();
            Assert.False(box);
            // The gateway answers credit as "$" + number + ".0", so Substring(1, Length - 3)
            // strips both ends. For example, "$500.0" has length 6, which gives Substring(1, 3),
            // or "500", the form mode 1 writes.
            Assert.Equal(new[] { "RENBEVIK", "Demo Ticaret Ltd", "demo123", "prgdemo", "prg123", credit.Substring(1, credit.Length - 3) }, lines);
        }

        [Fact]
        public void Mode2_SendsPackageAndSpendsCredit()
        {
            int before = Credit();
            Assert.Matches("^[0-9]+$", Send("False", ""));
            // TwoMessages holds two numbers and the gateway charges one credit per number, so a
            // successful send lowers the credit by exactly 2.
            Assert.Equal(before - 2, Credit());
        }

        [Fact]
        public void Mode3_ReportsNumbersOfPackage()
        {
            string id = Send("False", "");
            var (lines, box) = sms.Run("SmsStatus.txt", null, "3", "demo", "demo123", id);
            Assert.False(box);
            // With no date given, the package is marked "Iletildi" rather than "Bekliyor", and the
            // numbers come back in the order they appear in TwoMessages.
            Assert.Equal(new[] { "905321112233\tIletildi", "905339998877\tIletildi" }, lines);
        }

        [Fact]
        public void Mode4_NumberOnBlacklist()
        {
            Assert.Equal(new[] { "Bu numara kara listede" }, sms.Run("SmsKaraliste.txt", null, "4", "demo", "demo123", "905339998877").Lines);
        }

        [Fact]
        public void Mode1_WrongPasswordPasifFirmOrCreditCode30_BoxThenHata()
        {
            foreach (var (user, pass) in new[] { ("demo", "yanlis"), ("pasif", "pasif123"), ("yeni", "yeni123") })
            {
                var (lines, box) = sms.Run("SmsOrjinator.txt", null, "1", user, pass);
                Assert.True(box);
                Assert.Equal(new[] { "HATA" }, lines);
            }
        }

        [Fact]
        public void Mode2_NoMessagesGivesFalse_DelayedSendWaits()
        {
            var (lines, box) = sms.Run("SmsSend.txt", null, "2", "demo", "demo123", "RENBEVIK", "False", "");
            Assert.True(box);
            Assert.Equal(new[] { "False" }, lines);

            // The date is set one day ahead, so the status report still sees the package as
            // waiting. The "$" between date and time is the form this test passes to the program.
            string id = Send("True", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd$HH:mm"));
            Assert.Equal(new[] { "905321112233\tBekliyor", "905339998877\tBekliyor" }, sms.Run("SmsStatus.txt", null, "3", "demo", "demo123", id).Lines);
        }

        [Fact]
        public void Mode4_NotOnBlacklistOrWrongPassword_SentenceWithoutBox()
        {
            foreach (var (pass, sentence) in new[] { ("demo123", "Bu numara kara listede yok"), ("yanlis", "Kullanici adi ya da parolaniz hatali.") })
            {
                var (lines, box) = sms.Run("SmsKaraliste.txt", null, "4", "demo", pass, "905551234567");
                Assert.False(box);
                Assert.Equal(new[] { sentence }, lines);
            }
        }
    }
}
