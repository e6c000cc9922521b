/*
 * Exercises the USB scenario against a simulated printer, and the mapping of access-point and PC
 * wireless settings into submit data. PrinterFixture sets two process-wide environment variables:
 * one for the printer list beside the test binaries and one for a temporary log of the PJL
 * commands sent. Every test class in the "Usb printer" collection shares that one fixture, so
 * these tests run one after another and write to the same log. The tests discover the single
 * printer first, then search or submit. SubmitDataTests only checks how settings are mapped.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WlanWizard.Lib.Common.Data.Device;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Scenario.Usb;
using Xunit;
using static WlanWizard.Lib.Common.Data.Pjl.ObjaccValue;

namespace WlanWizard.Lib.Tests
{
    /// <summary>
    /// Points the USB wrapper stand-in at the shipped printers and at a log of the PJL it receives.
    /// </summary>
    public class PrinterFixture
    {
        /// <summary>
        /// GetTempFileName creates the file empty, so reading the log later cannot fail because the
        /// file is missing.
        /// </summary>
        public string Log { get; } = Path.GetTempFileName();

        public PrinterFixture()
        {
            // These variables must be set before any UsbScenario call. xUnit builds the collection
            // fixture before the first test in the collection runs.
            Environment.SetEnvironmentVariable("BRUSB_DEVICES", Path.Combine(AppContext.BaseDirectory, "printers.json"));
            Environment.SetEnvironmentVariable("BRUSB_LOG", Log);
        }
    }

    /// <summary>
    /// This name must match the Collection attribute on the test class, or the fixture is not
    /// injected.
    /// </summary>
    [CollectionDefinition("Usb printer")]
    public class PrinterCollection : ICollectionFixture<PrinterFixture>
    {
    }

    /// <summary>
    /// Through the simulated printer; the scan waits 20 s and the result poll 15 s.
    /// </summary>
    [Collection("Usb printer")]
    public class UsbScenarioTests
    {
        private readonly PrinterFixture _printer;

        public UsbScenarioTests(PrinterFixture printer)
        {
            _printer = printer;
        }

        /// <summary>
        /// Each access builds a new instance, so no test sees changes made by another.
        /// </summary>
        private static ApInfo HomeNet => new ApInfo { WlanName = "HomeNet", WLanCommMode = 1, WLanAuthModeDetail = 12, WLanEncryptModeDetail = 4 };

        /// <summary>
        /// Assert.Single fails the test unless discovery returns exactly one device.
        /// </summary>
        private static async Task<DeviceData> Printer() => Assert.Single(await UsbScenario.DiscoverUsbDeviceAsync("1234"));

        [Fact]
        public async Task DiscoverFindsThePrintersThatPrint()
        {
            var printer = await Printer();

            Assert.Equal("Example WL-200", printer.ModelName);
            Assert.Equal(("4660", "513", "SIM0000001"), (printer.VendorId, printer.ProductId, printer.Serial));
            Assert.Empty(await UsbScenario.DiscoverUsbDeviceAsync("not hex"));
        }

        [Fact]
        public async Task SearchGivesThePrintersNetworks()
        {
            var (result, aps, dev) = await UsbScenario.SearchAvailableWirelessNetworkInfosAsync(await Printer());

            Assert.Equal(0, result);
            Assert.Equal(new[] { "HomeNet", "Cafe, Guest", "Office 5G" }, aps.Select(a => a.WlanName));
            // Index 2 is "Office 5G", so this checks the band, channel and auth detail of that
            // network.
            Assert.Equal((2, 36, 18), (aps[2].WlanBand, aps[2].WlanChannel, aps[2].WLanAuthModeDetail));
            Assert.Equal("02:00:00:00:02:01", dev.MacAddress);
            Assert.Equal("Office CA", Assert.Single(dev.CertInfos).CertName);
            Assert.True(dev.IsEnterprise);
        }

        [Fact]
        public async Task SearchWithoutWirelessOptionGivesMinusTwo()
        {
            // The device is built from ids alone, without discovery, and the search must answer -2
            // with an empty list.
            var noOption = new DeviceData { VendorId = "4660", ProductId = "514", Serial = "SIM0000002" };

            var (result, aps, _) = await UsbScenario.SearchAvailableWirelessNetworkInfosAsync(noOption);

            Assert.Equal(-2, result);
            Assert.Empty(aps);
        }

        [Fact]
        public async Task SubmitWithTheRightKeyLinks()
        {
            var (_, data) = UsbScenario.AddApInfoToSubmitData(HomeNet, new SubmitData());
            data.WlanNetworkKey = "home-pass-1";

            Assert.Equal((0, WlanReportCode.None), await UsbScenario.SubmitWirelessNetworkSettingsAsync(await Printer(), data));
        }

        [Fact]
        public async Task SubmitWithAWrongKeyReportsAndFallsBackToWiredLan()
        {
            var (_, data) = UsbScenario.AddApInfoToSubmitData(HomeNet, new SubmitData(), SubmitMethod.SimpleWizard);
            data.WlanNetworkKey = "wrong";

            // With the wrong key the submit returns -3 together with a report code, instead of
            // throwing.
            Assert.Equal((-3, WlanReportCode.RepTsCodeError6), await UsbScenario.SubmitWirelessNetworkSettingsAsync(await Printer(), data));
            // Last picks the final log line that mentions this object, so earlier writes to it
            // during the submit don't count. It throws if no line matches.
            Assert.Equal("@PJL DEFAULT OBJBRNET=\"459138.2:0\"", File.ReadLines(_printer.Log).Last(l => l.Contains("459138.2")));
        }
    }

    public class SubmitDataTests
    {
        [Fact]
        public void ApInfoFillsTheSettings()
        {
            var ap = new ApInfo { WlanName = "Office 5G", WLanCommMode = 1, WLanAuthModeDetail = 18, WLanEncryptModeDetail = 4 };

            // The Static method passed in comes back as Auto, so the mapping overwrites it. Detail
            // 18 maps to Wpa3Sae, 4 to Aes and comm mode 1 to Infrastructure.
            var (ok, data) = UsbScenario.AddApInfoToSubmitData(ap, new SubmitData { TcpIpMethod = TcpIpMethod.Static });

            Assert.True(ok);
            Assert.Equal(("Office 5G", SubmitMethod.SimpleWizard, WlanCommMode.Infrastructure), (data.WlanName, data.SubmitMethod, data.WlanCommMode));
            Assert.Equal((WlanAuthMode.Wpa3Sae, WlanEncryptMode.Aes, TcpIpMethod.Auto), (data.WLanAuthMode, data.WLanEncryptMode, data.TcpIpMethod));
        }

        [Fact]
        public async Task PcSettingsFillTheSettings()
        {
            var pc = new PcWlanSettings { Ssid = "HomeNet", Key = "home-pass-1", Auth = "WPAWPA2", Enc = "TKIP" };

            var (ok, data) = await UsbScenario.AddPcWlanSettingsToSubmitDataAsync(new DeviceData(), pc, new SubmitData());

            Assert.True(ok);
            Assert.Equal(("HomeNet", "home-pass-1", WlanAuthMode.WpaPersonal, WlanEncryptMode.Tkip), (data.WlanName, data.WlanNetworkKey, data.WLanAuthMode, data.WLanEncryptMode));
            // With "WPA2EAP" as the auth value, the mapping reports failure in Item1.
            pc.Auth = "WPA2EAP";
            Assert.False((await UsbScenario.AddPcWlanSettingsToSubmitDataAsync(new DeviceData(), pc, new SubmitData())).Item1);
        }
    }
}
