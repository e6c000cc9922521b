/*
 * Holds the fixed bytes that GetPjlCommandBytes places before and after every PJL command, plus
 * two string constants.
 */
namespace WlanWizard.Lib.Common.Data.Pjl
{
    class PjlSendData
    {
        // PJL (Printer Job Language) constant
        public const string PjlStrPrefix = "\x1b%-12345X@PJL";
        public const string PjlStrSuffix = "\x0d\x0a\x1b%-12345X";

        /// <summary>
        /// Each array is built once, and every getter call returns that same instance.
        /// </summary>
        public static byte[] PjlPrefix { get; } = { 0x1B, (byte)'%', (byte)'-', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'X', (byte)'@',
                                                    (byte)'P', (byte)'J', (byte)'L', 0x0D, 0x0A, (byte)'@', (byte)'P', (byte)'J', (byte)'L', (byte)' ' };
        public static byte[] PjlSuffix { get; } = { 0x0D, 0x0A, 0x1B, (byte)'%', (byte)'-', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'X' };
    }
}
