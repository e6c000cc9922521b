/*
 * Records how a device is reached: the connection kind, the numeric vendor and product IDs, and
 * the port used for settings.
 */
namespace WlanWizard.Lib.Common.Data.Device
{
    public class DeviceInterface
    {
        public enum ConnectionType
        {
            USB,
            Network_IPv4,
            Network_IPv6,
            Bluetooth,
            Unknown,
        }
        public ConnectionType Connection { get; set; }
        public int VendorID { get; set; }
        public int ProductID { get; set; }
        public SettingCommunicationPort CommunicationPort { get; set; }
    }
}
