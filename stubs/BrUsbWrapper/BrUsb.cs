// Stand-in for the vendor's USB wrapper (Umbrella.BrUsbWrapper): enumerates the simulated printers
// read from the file named by BRUSB_DEVICES.
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.BrUsbWrapper
{
    public class BrUsb
    {
        public List<UsbDeviceInfo> EnumerateDevices(List<int> vendorIds)
        {
            return SimulatedPrinter.All.Where(p => vendorIds.Contains(p.VendorId)).Cast<UsbDeviceInfo>().ToList();
        }
    }
}
