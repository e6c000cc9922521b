/*
 * Enumerations that pin wireless, TCP/IP and link-report settings to fixed integer codes. Most
 * start at 1 or have explicit gaps, so a change must keep each member's number, not just its
 * position.
 */
using System.Text;

namespace WlanWizard.Lib.Common.Data.Pjl
{
    public class ObjaccValue
    {
        public enum WlanWepType
        {
            Hex = 1,
            Ascii
        }

        public enum WLanWepKeySize
        {
            Size40 = 1,
            Size104
        }

        public enum WlanOptionStatus
        {
            Disconnected = 0,
            Connected = 1,
            BuiltIn = 2,
            NotSupported = 99 // Not supported command
        }

        public enum WlanCommMode
        {
            Infrastructure = 1,
            Adhoc
        }

        /// <summary>
        /// A member without a value follows the one before it: Wep is 2 up to Ckip at 5, then
        /// TkipAes jumps to 8, leaving 6 and 7 unused.
        /// </summary>
        public enum WlanEncryptMode
        {
            None = 1,
            Wep,
            Tkip,
            Aes,
            Ckip,
            TkipAes = 8,
        }

        /// <summary>
        /// Implicit values count on from the last explicit one: Peap is 15, so EapTtls is 16,
        /// EapTls 17, Wpa3Sae 18 and WpaPersonal 19. No member has 4, 7 to 11 or 14.
        /// </summary>
        public enum WlanAuthMode
        {
            Open = 1,
            SharedKey,
            WpaPsk,
            Wpa = 5,
            Wpa2 = 6,
            Wpa2Psk = 12,
            EapFast = 13,
            Peap = 15,
            EapTtls,
            EapTls,
            Wpa3Sae,
            WpaPersonal,
        }

        /// <summary>
        /// NoSet takes 0 by position and None is 1, so default(WlanInnerAuthMode) reads as NoSet,
        /// not None.
        /// </summary>
        public enum WlanInnerAuthMode
        {
            NoSet,
            None = 1,
            Chap = 2,
            MsChap,
            MsChapV2,
            Pap,
            Gtc,
        }

        public enum WLanServerCertVerification
        {
            NoVerification,
            CaCert,
            CaCertServerId,
        }

        public enum TcpIpMethod
        {
            Auto = 0,
            Static = 7,
        }

        public enum WlanReportCode
        {
            None = 0,
            RepTsCodeError2 = 2,
            RepTsCodeError3 = 3,
            RepTsCodeError4 = 4,
            RepTsCodeError5 = 5,
            RepTsCodeError6 = 6,
            InternalError = -99,
        }

        public enum WlanAssociate
        {
            Associate = 1,
            SimpleWizard2 = 12 // Fix value
        }

        public enum WlanAssociateResult
        {
            Initial = 0,
            LinkOk,
            NoSuchNetwork,
            FailedToAssociate,
            WrongPassword
        }
    }
}
