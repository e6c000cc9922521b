using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace WlanWizard.Lib.Common
{
    /// <summary>
    /// Converts text to and from the printer's hex form of an OBJBRNET value: each byte as two
    /// lower-case hex digits joined by '-', e.g. "AB" gives "41-42".
    /// </summary>
    public static class StringUtil
    {
        public static string ConvAsciiString2Hex(string text)
        {
            return text == null ? null : ConvByte2Hex(Encoding.ASCII.GetBytes(text));
        }

        public static string ConvUtf82Hex(string text)
        {
            return ConvByte2Hex(Utf8String2Byte(text));
        }

        /// <summary>
        /// Text that is not in the hex form throws.
        /// </summary>
        public static string ConvHexString2Utf8String(string hex)
        {
            return Encoding.UTF8.GetString(hex.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToByte(x, 16)).ToArray());
        }

        /// <summary>
        /// "192.168.1.20" gives "c0-a8-01-14".
        /// </summary>
        public static string ConvStrIpAddressToHexAddress(string ipAddress)
        {
            return ConvByte2Hex(ipAddress.Split('.').Select(x => byte.Parse(x, CultureInfo.InvariantCulture)).ToArray());
        }

        public static byte[] Utf8String2Byte(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        private static string ConvByte2Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).ToLowerInvariant();
        }
    }
}
