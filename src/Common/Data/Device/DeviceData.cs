using System.Collections.Generic;
using System.Linq;
using WlanWizard.Lib.Common.Data.Certificate;
using WlanWizard.Lib.Common.Data.Wlan;

namespace WlanWizard.Lib.Common.Data.Device
{
    /// <summary>
    /// Device data storage
    /// </summary>
    public class DeviceData
    {
        /// <summary>
        /// Identity, authentication support and certificate data read from one printer.
        /// </summary>
        public string MacAddress { get; set; }
        /// <summary>
        /// Vender ID
        /// </summary>
        public string VendorId { get; set; } = string.Empty;
        /// <summary>
        /// Product ID
        /// </summary>
        public string ProductId { get; set; } = string.Empty;
        /// <summary>
        /// Serial no
        /// </summary>
        public string Serial { get; set; } = string.Empty;
        /// <summary>
        /// Device model name (full)
        /// </summary>
        public string ModelName { get; set; } = string.Empty;
        /// <summary>
        /// Authentication support storage
        /// </summary>
        public AuthSupportInfo AuthSupportInfo { get; set; }
        /// <summary>
        /// Number of CA certs
        /// </summary>
        public int CaCertNum { get; set; }
        /// <summary>
        /// Cert info
        /// </summary>
        public List<CertInfo> CertInfos { get; set; }

        public bool IsEnterprise
        {
            get
            {
                // Throws NullReferenceException if AuthSupportInfo has not been set.
                return IsSupportEnterprise();
            }
        }

        /// <summary>
        /// Set CA Cert num from json asking information
        /// </summary>
        /// <param name="strNum">Need num str</param>
        public bool SetCertNum(string strNum)
        {
            int certNum;
            // Text that is not a number returns false and leaves CaCertNum unchanged.
            if (!int.TryParse(strNum, out certNum)) { return false; }
            // A negative count is stored as 0 but still counts as success.
            if (certNum >= 0)
            {
                CaCertNum = certNum;
            }
            else
            {
                CaCertNum = 0;
            }
            return true;
        }

        private bool IsSupportEnterprise()
        {
            // Any one of the four EAP modes makes the device count as enterprise-capable.
            return AuthSupportInfo.EapFast || AuthSupportInfo.Peap || AuthSupportInfo.EapTtls || AuthSupportInfo.EapTls;
        }
    }
}
