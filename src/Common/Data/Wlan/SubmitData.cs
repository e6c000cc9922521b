/*
 * Carries one set of wireless and TCP/IP values chosen for submission, from the SSID and key
 * through the EAP settings to a static address.
 */
using Newtonsoft.Json;
using WlanWizard.Lib.Common.Data.Pjl;

namespace WlanWizard.Lib.Common.Data.Wlan
{
    public class SubmitData
    {
        public SubmitMethod SubmitMethod { get; set; }
        public string WlanName { get; set; }
        /// <summary>
        /// Null, not 0, marks that no channel was chosen; WLanAuthClientCertIndex works the same
        /// way.
        /// </summary>
        public int? WlanChannel { get; set; } = null;
        public string WlanNetworkKey { get; set; }
        /// <summary>
        /// If never set, this enum stays 0, which matches no member because Open is 1;
        /// WLanEncryptMode likewise stays 0, with None at 1.
        /// </summary>
        public ObjaccValue.WlanAuthMode WLanAuthMode { get; set; }
        public ObjaccValue.WlanInnerAuthMode WLanInnerAuthMode { get; set; }
        public ObjaccValue.WlanEncryptMode WLanEncryptMode { get; set; }
        public int? WLanAuthClientCertIndex { get; set; } = null;
        public ObjaccValue.WLanServerCertVerification WLanServerCertVerification { get; set; }
        public string WLanAuthServerId { get; set; }
        public string WLanEapUserId { get; set; }
        public string WLanEapPassword { get; set; }
        public ObjaccValue.TcpIpMethod TcpIpMethod { get; set; }
        public string TcpIpAddress { get; set; }
        public string TcpIpSubnetMask { get; set; }
        public string TcpIpGateway { get; set; }
        public string TcpIpUpdate2 { get; set; }
        /// <summary>
        /// This is the only enum with an explicit default. The others start at 0, which is Auto for
        /// TcpIpMethod and NoSet for the inner mode.
        /// </summary>
        public ObjaccValue.WlanCommMode WlanCommMode { get; set; } = ObjaccValue.WlanCommMode.Infrastructure;
    }
}
