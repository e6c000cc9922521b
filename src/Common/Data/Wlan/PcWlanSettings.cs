namespace WlanWizard.Lib.Common.Data.Wlan
{
    /// <summary>
    /// The PC's wireless settings; Auth and Enc hold WlanSettingConstants values.
    /// </summary>
    public class PcWlanSettings
    {
        public string Ssid { get; set; }
        public string Key { get; set; }
        public string Auth { get; set; }
        public string Enc { get; set; }
    }
}
