/*
 * Holds application settings read from JSON: panel and model type, a vendor ID, feature switches
 * and driver installer names. JsonProperty attributes fix the JSON keys. DriverConfig and
 * NeedAdditionalMsi have no attribute, so Json.NET falls back to their property names.
 */
using Newtonsoft.Json;

namespace WlanWizard.Lib.Common.Data.Config
{
    public class Configuration
    {
        [JsonProperty("PanelType")]
        public PanelType PanelType { get; set; }
        [JsonProperty("WawSupport")]
        public bool WawSupport { get; set; }
        [JsonProperty("ModelType")]
        public ModelType ModelType { get; set; }
        [JsonProperty("Vid")]
        public string Vid { get; set; }
        /// <summary>
        /// The JSON key "5gSupport" starts with a digit, which a C# identifier cannot, so the
        /// attribute maps it onto Support5G.
        /// </summary>
        [JsonProperty("5gSupport")]
        public bool Support5G { get; set; }
        [JsonProperty("FirstSetup")]
        public FirstSetup FirstSetup { get; set; }
        public DriverConfig DriverConfig { get; set; }
    }

    public class DriverConfig
    {
        [JsonProperty("PrnMsi")]
        public string PrnMsi { get; set; }
        [JsonProperty("IPPMsi")]
        public string IppMsi { get; set; }
        [JsonProperty("ScnMsi")]
        public string ScnMsi { get; set; }
        [JsonProperty("RspMsi")]
        public string RspMsi { get; set; }
        [JsonProperty("DrvPath")]
        public string DrvPath { get; set; }
        public bool NeedAdditionalMsi { get; set; }
    }

    public class ConfigValues
    {
        public const string Yes = "yes";
        public const string No = "no";
        public const string Touch = "touch";
        public const string Cursor = "cursor";
        public const string Led = "led";
        public const string Lcd = "lcd";
        public const string Ink = "ink";
        public const string Laser = "laser";
    }

    /// <summary>
    /// Each enum here has its first member at 0, so a key missing from the JSON leaves the value at
    /// Default or None.
    /// </summary>
    public enum FirstSetup
    {
        Default,
        SetupStart,
    }

    public enum ModelType
    {
        None,
        Ink,
        Laser,
    }

    public enum PanelType
    {
        None,
        Touch,
        Cursor,
        Led,
        Lcd,
    }
}
