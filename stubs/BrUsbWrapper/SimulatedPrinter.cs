// Stand-in for the printer behind the vendor's USB wrapper (Umbrella.BrUsbWrapper): a simulated
// USB printer that answers the library's PJL jobs from its own state. The printers are read from
// the JSON file named by BRUSB_DEVICES; every @PJL line received is appended to the file named by
// BRUSB_LOG, when set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Umbrella.BrUsbWrapper
{
    internal class SimulatedPrinter : UsbDeviceInfo
    {
        public class Certificate
        {
            public int Index { get; set; }
            public string Name { get; set; }
        }

        public class Network
        {
            public string Ssid { get; set; }
            public string Key { get; set; }
            public int Band { get; set; }
            public int CommMode { get; set; }
            public int Channel { get; set; }
            public int PowerLevel { get; set; }
            public int AuthMode { get; set; }
            public int EncryptMode { get; set; }
            public int AuthModeDetail { get; set; }
            public int EncryptModeDetail { get; set; }
        }

        /// <summary>
        /// The answer to the option inquiry: 0 option not connected, 1 connected, 2 built in.
        /// </summary>
        public int WlanOption { get; set; }
        public string MacAddress { get; set; }
        public string AuthSupport { get; set; }
        public List<Certificate> Certificates { get; set; } = new List<Certificate>();
        public List<Network> Networks { get; set; } = new List<Network>();

        private const string Uel = "\x1b%-12345X";
        private static readonly Regex ObjbrnetLine = new Regex("^@PJL DEFAULT OBJBRNET=\"([^\":]+)(?::(.*))?\"$");

        /// <summary>
        /// Read once: each printer's state lives for the process, across connections.
        /// </summary>
        private static readonly Lazy<List<SimulatedPrinter>> Printers = new Lazy<List<SimulatedPrinter>>(() =>
        {
            var path = Environment.GetEnvironmentVariable("BRUSB_DEVICES");
            return string.IsNullOrEmpty(path) ? new List<SimulatedPrinter>() : JsonSerializer.Deserialize<List<SimulatedPrinter>>(File.ReadAllText(path));
        });

        private readonly Dictionary<string, string> _objects = new Dictionary<string, string>();
        private readonly List<byte> _output = new List<byte>();
        private string _selectedId = string.Empty;

        public static List<SimulatedPrinter> All => Printers.Value;

        public static bool IsWholeJob(List<byte> job)
        {
            var text = Encoding.UTF8.GetString(job.ToArray());
            return text.Contains("@PJL") && text.EndsWith(Uel, StringComparison.Ordinal);
        }

        /// <summary>
        /// Hands over up to length bytes of the queued reply; 0 when nothing is queued.
        /// </summary>
        public int TakeOutput(byte[] buffer, int offset, int length)
        {
            lock (this)
            {
                int count = Math.Min(length, _output.Count);
                _output.CopyTo(0, buffer, offset, count);
                _output.RemoveRange(0, count);
                return count;
            }
        }

        public void HandleJob(byte[] job)
        {
            lock (this)
            {
                var lines = Encoding.UTF8.GetString(job).Split("\r\n").Select(l => l.Replace(Uel, string.Empty)).Where(l => l.StartsWith("@PJL", StringComparison.Ordinal)).ToList();
                var log = Environment.GetEnvironmentVariable("BRUSB_LOG");
                if (!string.IsNullOrEmpty(log))
                {
                    File.AppendAllLines(log, lines);
                }
                foreach (var line in lines)
                {
                    HandleLine(line);
                }
            }
        }

        private void HandleLine(string line)
        {
            var objbrnet = ObjbrnetLine.Match(line);
            if (line == "@PJL DINQUIRE WLANOPTION")
            {
                Reply(line, WlanOption.ToString());
            }
            else if (line == "@PJL INFO AVAILABLEWLAN")
            {
                Reply(line, AvailableWlan());
            }
            else if (line == "@PJL INQUIRE OBJBRNET")
            {
                Reply(line, $"\"{_selectedId}:{GetObject(_selectedId)}\"");
            }
            else if (objbrnet.Success && !objbrnet.Groups[2].Success)
            {
                _selectedId = objbrnet.Groups[1].Value;
            }
            else if (objbrnet.Success)
            {
                Store(objbrnet.Groups[1].Value, objbrnet.Groups[2].Value);
            }
        }

        private void Store(string id, string value)
        {
            // A value too long for one line arrives as "first=" then "=rest".
            _objects[id] = value.StartsWith("=", StringComparison.Ordinal) ? GetObject(id).TrimEnd('=') + value.Substring(1) : value;
            if (id == "458865")
            {
                Associate();
            }
        }

        /// <summary>
        /// Tries to join the network named by the stored SSID with the stored key, and sets the
        /// associate result (458867) and the report code (459619).
        /// </summary>
        private void Associate()
        {
            var ssid = FromHex(GetObject("458877"));
            var key = FromHex(GetObject(GetObject("458880") == "2" ? "458889.1" : "458890"));
            var network = Networks.FirstOrDefault(n => n.Ssid == ssid);
            var (result, report) = network == null ? ("2", "2") : !string.IsNullOrEmpty(network.Key) && network.Key != key ? ("4", "6") : ("1", "0");
            _objects["458867"] = result;
            _objects["459619"] = report;
        }

        private string AvailableWlan()
        {
            if (WlanOption == 0) return "-2";
            if (!_objects.ContainsKey("458845")) return "-1";

            var lines = new List<string>
            {
                "0",
                "LDEV,458971.2,Auth,459333",
                Fields("VDEV", MacAddress, AuthSupport, Certificates.Count.ToString()),
                "LCE,459331.*,459332.*",
            };
            lines.AddRange(Certificates.Select(c => Fields("VCE", c.Index.ToString(), ToHex(c.Name))));
            lines.Add("LAP,458848.*,459884.*,458850.*,458851.*,459713.*,458852.*,459714.*,458853.*,458854.*");
            lines.AddRange(Networks.Select(n => Fields("VAP", n.Ssid, n.Band, n.CommMode, n.Channel, n.AuthModeDetail, n.PowerLevel, n.EncryptModeDetail, n.AuthMode, n.EncryptMode)));
            return string.Join("\r\n", lines);
        }

        private static string Fields(string label, params object[] values)
        {
            return label + string.Concat(values.Select(v => "," + v.ToString().Replace("$", "$$").Replace(",", "$,")));
        }

        private void Reply(string echo, string body)
        {
            _output.AddRange(Encoding.UTF8.GetBytes(echo + "\r\n" + body + "\r\n\f\r\n"));
        }

        private string GetObject(string id)
        {
            return _objects.TryGetValue(id, out var value) ? value : string.Empty;
        }

        /// <summary>
        /// The printer's hex form: each byte as two hex digits joined by '-'.
        /// </summary>
        private static string ToHex(string text)
        {
            return BitConverter.ToString(Encoding.UTF8.GetBytes(text)).ToLowerInvariant();
        }

        private static string FromHex(string hex)
        {
            return Encoding.UTF8.GetString(hex.Split('-', StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToByte(x, 16)).ToArray());
        }
    }
}
