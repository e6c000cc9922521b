/*
 * Builds setting jobs with PjlUtil.CreateWlanSettingPjlCommand and checks the OBJBRNET lines in
 * them: the WEP key form, the enterprise objects for each submit method, static addressing, and
 * the splitting of long values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Control.Usb;
using Xunit;
using static WlanWizard.Lib.Common.Data.Pjl.ObjaccValue;

namespace WlanWizard.Lib.Tests
{
    public class PjlUtilTests
    {
        private static List<string> Lines(SubmitData data)
        {
            // Splitting at CRLF makes each element one whole line, so Line can match it exactly.
            return Encoding.UTF8.GetString(PjlUtil.CreateWlanSettingPjlCommand(data)).Split("\r\n").ToList();
        }

        private static string Line(string id, string value) => $"@PJL DEFAULT OBJBRNET=\"{id}:{value}\"";

        /// <summary>
        /// The key's length picks its form. 5 characters give format 1 and type 2, 26 hex digits
        /// are sent as 13 raw bytes with format 2 and type 1, and 8 characters give 0 and 0; text
        /// is sent as the hex of its bytes.
        /// </summary>
        [Theory]
        [InlineData("ABCDE", "1", "2", "41-42-43-44-45")]
        [InlineData("0102030405060708090a0b0c0d", "2", "1", "01-02-03-04-05-06-07-08-09-0a-0b-0c-0d")]
        [InlineData("ABCDEFGH", "0", "0", "41-42-43-44-45-46-47-48")]
        public void WepKeyFormDependsOnItsLength(string key, string format, string charType, string sent)
        {
            var lines = Lines(new SubmitData { WlanName = "net", WlanNetworkKey = key, WLanAuthMode = WlanAuthMode.Open, WLanEncryptMode = WlanEncryptMode.Wep });

            Assert.Contains(Line("458887.1", format), lines);
            Assert.Contains(Line("458888.1", charType), lines);
            Assert.Contains(Line("458889.1", sent), lines);
        }

        [Fact]
        public void EnterpriseFieldsAreSentForManualOnly()
        {
            // The same PEAP data each time, differing only in submit method.
            SubmitData Peap(SubmitMethod method) => new SubmitData
            {
                SubmitMethod = method, WlanName = "corp", WLanAuthMode = WlanAuthMode.Peap, WLanEncryptMode = WlanEncryptMode.Aes,
                WLanInnerAuthMode = WlanInnerAuthMode.MsChapV2, WLanEapUserId = "u", WLanEapPassword = "p", WlanNetworkKey = "k",
                WLanServerCertVerification = WLanServerCertVerification.CaCertServerId, WLanAuthServerId = "s",
            };

            var manual = Lines(Peap(SubmitMethod.Manual));
            Assert.Contains(Line("459337", "4"), manual);
            Assert.Contains(Line("459377", "75"), manual);
            Assert.Contains(Line("459378", "70"), manual);
            Assert.Contains(Line("459339", "2"), manual);
            Assert.Contains(Line("459338", "73"), manual);
            Assert.Contains(Line("458865", "1"), manual);

            var wizard = Lines(Peap(SubmitMethod.SimpleWizard));
            // The simple wizard sends no 4593… object, only the network key on 458890 ("k" is 6b).
            Assert.DoesNotContain(wizard, l => l.Contains("\"4593"));
            Assert.Contains(Line("458890", "6b"), wizard);
            // 458865 is the second-to-last element of the split, after the other objects; the
            // simulated printer tries to associate as soon as it stores 458865, using the SSID and
            // key already stored.
            Assert.Equal(Line("458865", "12"), wizard[wizard.Count - 2]);
        }

        [Fact]
        public void StaticAddressingSendsAddressMaskAndGateway()
        {
            var lines = Lines(new SubmitData
            {
                WlanName = "net", WLanAuthMode = WlanAuthMode.Open, WLanEncryptMode = WlanEncryptMode.None, TcpIpMethod = TcpIpMethod.Static,
                TcpIpAddress = "192.168.1.20", TcpIpSubnetMask = "255.255.255.0", TcpIpGateway = "192.168.1.1",
            });

            Assert.Contains(Line("458970.2", "7"), lines);
            Assert.Contains(Line("458967.2", "c0-a8-01-14"), lines);
            Assert.Contains(Line("458968.2", "ff-ff-ff-00"), lines);
            Assert.Contains(Line("458969.2", "c0-a8-01-01"), lines);
        }

        [Fact]
        public void ValueOver95CharactersIsSplitInTwoLines()
        {
            var key = new string('a', 64);
            var lines = Lines(new SubmitData { WlanName = "net", WlanNetworkKey = key, WLanAuthMode = WlanAuthMode.Wpa2Psk, WLanEncryptMode = WlanEncryptMode.Aes });

            // 64 'a' bytes give 64 "61" pairs and 63 dashes, 191 characters in all. The first line
            // carries 95 of them plus a trailing '='. The second carries '=' and the other 96,
            // which start with '-'. The simulated printer strips the '=' marks and joins the two
            // parts back together.
            var hex = string.Join("-", Enumerable.Repeat("61", 64));
            Assert.Contains(Line("458890", hex.Substring(0, 95) + "="), lines);
            Assert.Contains(Line("458890", "=" + hex.Substring(95)), lines);
        }
    }
}
