/*
 * String identifiers for device objects, grouped by the operation that uses them, so every caller
 * spells them the same way. The values take three forms: a bare number, a number with a suffix
 * such as ".1" or ".2", and a number ending in ".*". One entry in the device scan group is a plain
 * word instead. Two constants in different groups hold the same value.
 */
namespace WlanWizard.Lib.Common.Data.Pjl
{
    public class ObjaccId
    {
        // === AvailableWLan === //
        public const string BRPS_AVAILABLE_W_LAN_NAME = "458848.*";
        /// <summary>
        /// Every entry in this group ends in ".*". The order does not follow the numbers: BAND, at
        /// 459884, sits between 458849 and 458850.
        /// </summary>
        public const string BRPS_AVAILABLE_W_LAN_MODE = "458849.*";
        public const string BRPS_AVAILABLE_W_LAN_BAND = "459884.*";
        public const string BRPS_AVAILABLE_W_LAN_COMM_MODE = "458850.*";
        public const string BRPS_AVAILABLE_W_LAN_CHANNEL = "458851.*";
        public const string BRPS_AVAILABLE_W_LAN_POWER_LEVEL = "458852.*";
        public const string BRPS_AVAILABLE_W_LAN_AUTH_MODE = "458853.*";
        public const string BRPS_AVAILABLE_W_LAN_ENCRYPT_MODE = "458854.*";
        public const string BRPS_AVAILABLE_W_LAN_AUTH_MODE_DETAIL = "459713.*";
        public const string BRPS_AVAILABLE_W_LAN_ENCRYPT_MODE_DETAIL = "459714.*";

        // === AvailableWLanScan === //
        public const string BRPS_W_LAN_AVAILABLE_CHANNEL = "458843";

        // === WawCheck === //
        public const string BR_MULTI_IFTCPIP_UPDATE_2 = "458971.2";

        // === DeviceScan === //
        /// <summary>
        /// Unlike its neighbours this is a plain word and not a numeric ID.
        /// </summary>
        public const string BRPS_W_LAN_CAPABILITY_AUTH_MODE_SUPPRTED = "Auth";
        public const string BRPS_W_LAN_DOT11_SUPPORTED = "458842";

        // === Certification === //
        public const string BR_CERTIFICATE_CA_CERT_NUM = "459333";

        // === Certification Info === //
        public const string BR_CERTIFICATE_DEVICE_CERT_INFO_CERT_INDEX = "459331.*"; // index
        /// <summary>
        /// The certificate index and name IDs sit at the adjacent numbers 459331 and 459332, and
        /// both end in ".*".
        /// </summary>
        public const string BR_CERTIFICATE_DEVICE_CERT_INFO_CERT_NAME = "459332.*"; // cert name

        // === WlanAssociateResult === //
        public const string WLAN_ASSOCIATE_RESULT = "458867";

        // === WlanSetting === //
        public const string MULTI_IF_INTERFACE_ENABLE_IMMEDIATE2 = "459138.2";
        /// <summary>
        /// The same base ID is declared twice, with the suffixes ".2" and ".1". Keep the suffix
        /// when copying a value, because the base alone names neither constant.
        /// </summary>
        public const string MULTI_IF_INTERFACE_ENABLE_IMMEDIATE1 = "459138.1";

        public const string WLAN_MODE = "458876";
        public const string WLAN_NAME = "458877";
        public const string WLAN_COMM_MODE = "458878";
        public const string WLAN_CHANNEL = "458879";
        public const string WLAN_AUTH_MODE = "458881";
        public const string WLAN_INNER_AUTH_MODE = "459337";
        public const string WLAN_ENCRYPT_MODE = "458880";
        public const string WLAN_AUTH_USER_ID = "459377";
        public const string WLAN_AUTH_USER_PASS = "459378";

        /// <summary>
        /// The client certificate index, server certificate verification and server ID sit together
        /// at 459338 to 459340. The user ID and password above are at 459377 and 459378.
        /// </summary>
        public const string WLAN_AUTH_CLIENT_CERT_INDEX = "459340";
        public const string WLAN_SERVER_CERT_VERIFICATION = "459339";
        public const string WLAN_AUTH_SERVER_ID = "459338";

        /// <summary>
        /// Only the WEP key entries carry a ".1" suffix; the plain network key at 458890 has none.
        /// </summary>
        public const string WLAN_NETWORK_KEY_WEP = "458889.1";
        public const string WLAN_NETWORK_KEY = "458890";
        public const string WLAN_WEP_KEY_DEFAULT_INDEX = "458885";
        public const string WLAN_WEP_KEY_SIZE1 = "458887.1";
        public const string WLAN_WEP_KEY_TYPE1 = "458888.1";

        // === WlanTcpIp === //
        public const string TCP_IP_METHOD2 = "458970.2";
        /// <summary>
        /// This holds the same "458971.2" as BR_MULTI_IFTCPIP_UPDATE_2 in the first WawCheck group,
        /// so a change to one must be made to the other as well.
        /// </summary>
        public const string TCP_IP_UPDATE2 = "458971.2";

        // === WawCheck === //
        public const string WLAN_ASSOCIATE = "458865";
        /// <summary>
        /// Together with method and update above, the address, subnet mask and gateway form the run
        /// 458967.2 to 458971.2, all with the ".2" suffix.
        /// </summary>
        public const string BR_MULTI_IF_TCP_IP_ADDRESS2 = "458967.2";
        public const string BR_MULTI_IF_TCP_IP_SUBNET_MASK = "458968.2";
        public const string BR_MULTI_IF_TCP_IP_GATEWAY = "458969.2";
    }
}
