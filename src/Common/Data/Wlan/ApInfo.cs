namespace WlanWizard.Lib.Common.Data.Wlan
{
    /// <summary>
    /// One wireless network that the printer's scan reported, with the scan's numeric values.
    /// </summary>
    public class ApInfo
    {
        public string WlanName { get; set; }
        public int WlanBand { get; set; }
        public int WLanCommMode { get; set; }
        public int WlanChannel { get; set; }
        public int WLanPowerLevel { get; set; }
        public int WLanAuthMode { get; set; }
        public int WLanEncryptMode { get; set; }
        public int WLanAuthModeDetail { get; set; }
        public int WLanEncryptModeDetail { get; set; }
    }
}
