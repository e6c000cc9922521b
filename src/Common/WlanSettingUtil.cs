using WlanWizard.Lib.Common.Data.Pjl;

namespace WlanWizard.Lib.Common
{
    /// <summary>
    /// Which settings an authentication mode needs, on the int values of ObjaccValue's enums.
    /// </summary>
    public static class WlanSettingUtil
    {
        public static bool IsEnterprise(int authMode)
        {
            return IsNeedUserPassword(authMode) || authMode == (int)ObjaccValue.WlanAuthMode.EapTls;
        }

        /// <summary>
        /// EAP-TLS signs in with a client certificate, so it needs no password.
        /// </summary>
        public static bool IsNeedUserPassword(int authMode)
        {
            return authMode == (int)ObjaccValue.WlanAuthMode.EapFast ||
                   authMode == (int)ObjaccValue.WlanAuthMode.Peap ||
                   authMode == (int)ObjaccValue.WlanAuthMode.EapTtls;
        }

        public static bool IsNeedCertificateSetting(int authMode)
        {
            return authMode == (int)ObjaccValue.WlanAuthMode.Peap ||
                   authMode == (int)ObjaccValue.WlanAuthMode.EapTtls ||
                   authMode == (int)ObjaccValue.WlanAuthMode.EapTls;
        }

        public static bool IsNeedServerId(int serverCertVerification)
        {
            return serverCertVerification == (int)ObjaccValue.WLanServerCertVerification.CaCertServerId;
        }
    }
}
