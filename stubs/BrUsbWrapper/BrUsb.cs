// Stand-in for the vendor's USB wrapper (Umbrella.BrUsbWrapper): enumerates the simulated printers.
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.BrUsbWrapper
{
    public class BrUsb
    {
        public List<UsbDeviceInfo> EnumerateDevices(List<int> vendorIds)
        {
            return new List<UsbDeviceInfo>();
        }
    }
}
