/*
 * Feeds hand-written printer replies to PjlAnalysis and checks what it reads: the
 * available-networks reply with its device, certificate and network lines, that reply's error
 * codes, the associate result and the wireless option status.
 */
using System.Linq;
using WlanWizard.Lib.Common.Data.Device;
using WlanWizard.Lib.Common.Data.Pjl;
using WlanWizard.Lib.Control.Usb;
using Xunit;
using static WlanWizard.Lib.Common.Data.Pjl.ObjaccValue;

namespace WlanWizard.Lib.Tests
{
    public class PjlAnalysisTests
    {
        /// <summary>
        /// The label lines give the field order of the VDEV, VCE and VAP data lines, and they match
        /// those the simulated printer sends.
        /// </summary>
        private const string Labels = "LDEV,458971.2,Auth,459333\r\nLCE,459331.*,459332.*\r\n" +
            "LAP,458848.*,459884.*,458850.*,458851.*,459713.*,458852.*,459714.*,458853.*,458854.*\r\n";

        /// <summary>
        /// ResultData holds the raw reply text that the analysis parses.
        /// </summary>
        private static PjlData Reply(PjlIdContents.PjlId id, string text) => new PjlData(id) { ResultData = text };

        private static (int, System.Collections.Generic.List<Common.Data.Wlan.ApInfo>, DeviceData) Analyze(string text)
        {
            return PjlAnalysis.AnalyzeAvailableWlanPjlData(Reply(PjlIdContents.PjlId.AvailableWLan, text), new DeviceData());
        }

        [Fact]
        public void AvailableNetworksReplyIsRead()
        {
            // '$,' is an escaped comma, so "Home$,Net" reads as "Home,Net". The second VAP line
            // has "one" in a numeric field and is dropped. "zz" is not hex, so only certificate 3
            // ("43-41", which is "CA") remains.
            var (result, aps, dev) = Analyze("@PJL INFO AVAILABLEWLAN\r\n0\r\n" + Labels +
                "VDEV,00:11:22:33:44:55,15000,1\r\nVCE,3,43-41\r\nVCE,4,zz\r\n" +
                "VAP,Home$,Net,1,1,6,12,3,4,4,4\r\nVAP,Bad,1,one,6,12,3,4,4,4\r\n\f");

            Assert.Equal(0, result);
            Assert.Equal("Home,Net", Assert.Single(aps).WlanName);
            Assert.Equal(12, aps[0].WLanAuthModeDetail);
            Assert.Equal("00:11:22:33:44:55", dev.MacAddress);
            Assert.True(dev.IsEnterprise);
            Assert.Equal(1, dev.CaCertNum);
            Assert.Equal("CA", Assert.Single(dev.CertInfos).CertName);
        }

        /// <summary>
        /// -2 and -1 are returned as they are, and an unreadable VDEV auth value gives -99; no
        /// networks come back in any of these cases.
        /// </summary>
        [Theory]
        [InlineData("-2", "VDEV,00:11:22:33:44:55,0,0", -2)]
        [InlineData("-1", "VDEV,00:11:22:33:44:55,0,0", -1)]
        [InlineData("0", "VDEV,00:11:22:33:44:55,nothex,0", -99)]
        public void AvailableNetworksReplyErrors(string code, string vdev, int expected)
        {
            var (result, aps, _) = Analyze("@PJL INFO AVAILABLEWLAN\r\n" + code + "\r\n" + Labels + vdev + "\r\n\f");

            Assert.Equal(expected, result);
            Assert.Empty(aps);
        }

        [Fact]
        public void AssociateResultIsReadFromItsObject()
        {
            // Only object 458867 holds the associate result, and value 4 reads as WrongPassword; a
            // reply naming 459619 is not accepted.
            var reply = Reply(PjlIdContents.PjlId.WLanAssociateResult, "@PJL INQUIRE OBJBRNET\r\n\"458867:4\"\r\n\f");
            Assert.Equal((true, WlanAssociateResult.WrongPassword), PjlAnalysis.AnalyzeWlanAssociateResult(reply));

            var other = Reply(PjlIdContents.PjlId.WLanAssociateResult, "@PJL INQUIRE OBJBRNET\r\n\"459619:4\"\r\n\f");
            Assert.False(PjlAnalysis.AnalyzeWlanAssociateResult(other).Item1);
        }

        /// <summary>
        /// 0 reads as Disconnected and 2 as BuiltIn; 7, or a reply with no value line, reads as
        /// NotSupported.
        /// </summary>
        [Theory]
        [InlineData("@PJL DINQUIRE WLANOPTION\r\n0\r\n\f", WlanOptionStatus.Disconnected)]
        [InlineData("@PJL DINQUIRE WLANOPTION\r\n2\r\n\f", WlanOptionStatus.BuiltIn)]
        [InlineData("@PJL DINQUIRE WLANOPTION\r\n7\r\n\f", WlanOptionStatus.NotSupported)]
        [InlineData("@PJL DINQUIRE WLANOPTION\r\n\f", WlanOptionStatus.NotSupported)]
        public void OptionStatusIsReadFromTheSecondLine(string text, WlanOptionStatus expected)
        {
            Assert.Equal(expected, PjlAnalysis.AnalyzeWlanOptionStatus(Reply(PjlIdContents.PjlId.WlanOption, text)));
        }
    }
}
