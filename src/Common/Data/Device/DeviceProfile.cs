/*
 * Describes a device for setup and can build such a profile from a DeviceData record.
 */
namespace WlanWizard.Lib.Common.Data.Device
{
    public class DeviceProfile
    {
        public static readonly bool HasRtcDefault = true;

        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public string Manufacturer { get; set; }
        public string Location { get; set; }
        public string FirmwareInformation { get; set; }
        public DeviceInterface Interface { get; set; }
        public string DevicePassword { get; set; } = string.Empty;
        public bool? HasRtc { get; set; } = HasRtcDefault;
        public bool? PasswordProtected { get; set; }

        /// <summary>
        /// Always sets the connection to USB. VendorId and ProductId are parsed as decimal, so
        /// "1234" gives 1234, while hex text such as "04F9" fails and gives 0. Only the model name
        /// and serial are copied, so the password stays empty, HasRtc stays true and
        /// PasswordProtected stays null.
        /// </summary>
        public static DeviceProfile ToDeviceProfile(DeviceData device)
        {
            DeviceInterface deviceInterface = new DeviceInterface()
            {
                Connection = DeviceInterface.ConnectionType.USB,
                VendorID = int.TryParse(device.VendorId, out int iVid) ? iVid : 0x00,
                ProductID = int.TryParse(device.ProductId, out int iPid) ? iPid : 0x00,
            };
            return new DeviceProfile()
            {
                ModelName = device.ModelName,
                SerialNumber = device.Serial,
                Interface = deviceInterface
            };
        }
    }
}
