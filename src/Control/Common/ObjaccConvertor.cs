/*
 * Maps scanned integers to ObjaccValue enums through ToEnum, which accepts only values that name a
 * declared member. WlanSettingConstants texts are mapped to auth and encryption modes by switches.
 * Any other input throws ArgumentException.
 */
using System;
using WlanWizard.Lib.Common.Data.Wlan;
using static WlanWizard.Lib.Common.Data.Pjl.ObjaccValue;

namespace WlanWizard.Lib.Control.Common
{
    /// <summary>
    /// Turns scanned values and WlanSettingConstants texts into ObjaccValue setting values; a
    /// value with no member throws an ArgumentException.
    /// </summary>
    public static class ObjaccConvertor
    {
        public static WlanCommMode GetObjaccWlanCommModeValue(int value) => ToEnum<WlanCommMode>(value);

        public static WlanAuthMode GetObjaccWlanAuthValue(int value) => ToEnum<WlanAuthMode>(value);

        public static WlanEncryptMode GetObjaccWlanEncValue(int value) => ToEnum<WlanEncryptMode>(value);

        /// <summary>
        /// Six texts are matched, case included; WPA_WPA2 maps to WpaPersonal. A null or unknown
        /// text falls to default and throws.
        /// </summary>
        public static WlanAuthMode GetObjaccAuthValue(string auth)
        {
            switch (auth)
            {
                case WlanSettingConstants.OPEN: return WlanAuthMode.Open;
                case WlanSettingConstants.SHARED: return WlanAuthMode.SharedKey;
                case WlanSettingConstants.WPA_PSK: return WlanAuthMode.WpaPsk;
                case WlanSettingConstants.WPA2_PSK: return WlanAuthMode.Wpa2Psk;
                case WlanSettingConstants.WPA_WPA2: return WlanAuthMode.WpaPersonal;
                case WlanSettingConstants.WPA3_SAE: return WlanAuthMode.Wpa3Sae;
                default: throw new ArgumentException($"Unknown auth: {auth}");
            }
        }

        /// <summary>
        /// Four texts are accepted; any other, such as "CKIP", throws.
        /// </summary>
        public static WlanEncryptMode GetObjaccEncValue(string enc)
        {
            switch (enc)
            {
                case WlanSettingConstants.NONE: return WlanEncryptMode.None;
                case WlanSettingConstants.WEP: return WlanEncryptMode.Wep;
                case WlanSettingConstants.TKIP: return WlanEncryptMode.Tkip;
                case WlanSettingConstants.AES: return WlanEncryptMode.Aes;
                default: throw new ArgumentException($"Unknown enc: {enc}");
            }
        }

        private static T ToEnum<T>(int value) where T : struct, Enum
        {
            // IsDefined checks exact member values, so an int with no member, such as comm mode 3
            // in the tests, throws instead of being cast.
            if (!Enum.IsDefined(typeof(T), value))
            {
                throw new ArgumentException($"Unknown {typeof(T).Name}: {value}");
            }
            // Enum.ToObject gives a boxed value of type T, which the cast unboxes.
            return (T)Enum.ToObject(typeof(T), value);
        }
    }
}
