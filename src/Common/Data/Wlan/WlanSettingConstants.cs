/*
 * Fixed text tokens for wireless authentication and encryption modes, plus "1" and "0" as enable
 * and disable flags.
 */
namespace WlanWizard.Lib.Common.Data.Wlan
{
    public static class WlanSettingConstants
    {
        public const string OPEN = "OPEN";
        public const string SHARED = "SHARED";
        public const string WPA_PSK = "WPAPSK";
        public const string WPA2_PSK = "WPA2PSK";
        public const string WPA_WPA2 = "WPAWPA2";
        public const string WPA3_SAE = "WPA3SAE";
        public const string NONE = "NONE";
        public const string WEP = "WEP";
        public const string TKIP = "TKIP";
        public const string AES = "AES";
        /// <summary>
        /// The flags are the strings "1" and "0", not booleans, so compare them as text.
        /// </summary>
        public const string ENABLE = "1";
        public const string DISABLE = "0";
    }
}
