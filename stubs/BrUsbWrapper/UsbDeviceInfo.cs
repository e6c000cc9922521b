// Stand-in for the vendor's USB wrapper (Umbrella.BrUsbWrapper): one USB device as enumerated.
namespace Umbrella.BrUsbWrapper
{
    public class UsbDeviceInfo
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public string SerialNumber { get; set; }
        public string VendorName { get; set; }
        public string ModelName { get; set; }
        public bool PrintSupport { get; set; }
    }
}
