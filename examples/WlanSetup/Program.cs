/*
 * Reads a model configuration from a JSON file, finds USB printers by its vendor id, has the first
 * printer scan for wireless networks, and submits the scanned network whose name equals the
 * command-line SSID, together with the given key. When the configuration allows the companion, it
 * runs WawServer on a background task, connects over the pipe, runs first setup, sends the PC's
 * settings and then sends Exit. Each stage prints its result, and a missing printer or network
 * ends the run early.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Waw;
using WlanWizard.Lib.Common.Data.Config;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Scenario.Usb;
using WlanWizard.Lib.Scenario.Waw;

/// <summary>
/// Does a caller's part: reads the model's settings, finds the printer, sends it the network named
/// on the command line, then hands the same settings to the companion program.
/// Usage: WlanSetup model.json ssid [key]
/// </summary>
public static class Program
{
    public static async Task Main(string[] args)
    {
        var config = JsonConvert.DeserializeObject<Configuration>(File.ReadAllText(args[0]));
        string ssid = args[1];
        // The key is optional; an empty key later selects open authentication with no encryption.
        string key = args.Length > 2 ? args[2] : string.Empty;
        // Logger writes through Trace, so this listener shows its lines on the console.
        Trace.Listeners.Add(new ConsoleTraceListener());
        Console.WriteLine($"Model: {config.ModelType}, vendor id {config.Vid}, companion {config.WawSupport}");

        var devices = await UsbScenario.DiscoverUsbDeviceAsync(config.Vid);
        Console.WriteLine($"Printers found: {string.Join(", ", devices.Select(d => d.ModelName + " " + d.Serial))}");
        if (!devices.Any()) return;

        var (searchResult, networks, printer) = await UsbScenario.SearchAvailableWirelessNetworkInfosAsync(devices[0]);
        Console.WriteLine($"Search result {searchResult}, networks: {string.Join(", ", networks.Select(n => n.WlanName))}");
        // The name must match exactly, case included; if two scanned entries share a name, the
        // first one is used.
        var network = networks.FirstOrDefault(n => n.WlanName == ssid);
        if (network == null)
        {
            Console.WriteLine($"The printer does not see the network \"{ssid}\".");
            return;
        }

        var (filled, submitData) = UsbScenario.AddApInfoToSubmitData(network, new SubmitData());
        // The scan carries no key, so the key is set after the scanned values are copied in.
        submitData.WlanNetworkKey = key;
        Console.WriteLine($"Settings filled: {filled}");
        var (code, report) = await UsbScenario.SubmitWirelessNetworkSettingsAsync(printer, submitData);
        Console.WriteLine($"Submit result {code}, report {report}");

        if (!config.WawSupport) return;
        // On Windows WawScenario.Init launches the companion program; here its stand-in runs beside.
        var companion = Task.Run(WawServer.Run);
        var waw = new WawScenario();
        Console.WriteLine($"Companion connected: {await waw.ConnectNamedPipeAsync()}");
        Console.WriteLine($"First setup: {await waw.FirstSetupScenarioAsync()}");
        bool open = string.IsNullOrEmpty(key);
        var pcSettings = new PcWlanSettings
        {
            Ssid = ssid,
            Key = key,
            Auth = open ? WlanSettingConstants.OPEN : WlanSettingConstants.WPA2_PSK,
            Enc = open ? WlanSettingConstants.NONE : WlanSettingConstants.AES,
        };
        Console.WriteLine($"Send Wi-Fi settings: {await waw.SendWlanSettingsAsync(pcSettings)}");
        // WawServer.Run returns only after a client that sent Exit closes its end, so Exit must be
        // sent before the companion task is awaited.
        await waw.ExitScenarioAsync();
        await companion;
        Console.WriteLine("Companion ended.");
    }
}
