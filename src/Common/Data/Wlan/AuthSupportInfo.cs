/*
 * Decodes a hex bit mask of supported authentication methods into boolean flags. The constructor
 * only stores the text, so SetAuthSupport must run before the flags mean anything.
 * DeviceData.IsEnterprise reads the four EAP flags.
 */
using Newtonsoft.Json;

namespace WlanWizard.Lib.Common.Data.Wlan
{
    public class AuthSupportInfo
    {
        public bool OpenSystem { get; set; }
        public bool SharedKey { get; set; }
        public bool WpaPersonal { get; set; }
        public bool Wpa3Sae { get; set; }
        public bool EapFast { get; set; }
        public bool Peap { get; set; }
        public bool EapTtls { get; set; }
        public bool EapTls { get; set; }

        private string HexSupportInfo { get; set; }

        public AuthSupportInfo(string hex)
        {
            HexSupportInfo = hex;
        }

        public bool SetAuthSupport()
        {
            // NumberStyles.HexNumber rejects a "0x" prefix; null, empty or non-hex text returns
            // false and leaves every flag as it was.
            if (!long.TryParse(HexSupportInfo, System.Globalization.NumberStyles.HexNumber, null, out long hexNum))
            {
                return false;
            }
            OpenSystem = true;
            SharedKey = true;
            WpaPersonal = true;
            Wpa3Sae = true;
            // For example, "5000" is 0x5000, which sets bits 12 and 14: EapFast and Peap become
            // true, EapTtls and EapTls false.
            EapFast = (hexNum & 0x1000) >> 12 != 0;
            Peap = (hexNum & 0x4000) >> 14 != 0;
            EapTtls = (hexNum & 0x8000) >> 15 != 0;
            EapTls = (hexNum & 0x10000) >> 16 != 0;

            return true;
        }
    }
}
