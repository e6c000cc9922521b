/*
 * Enumerates USB devices for one vendor through the USB wrapper and hands each print-capable
 * device to a caller-supplied callback as a DeviceData. The public entry moves the search onto the
 * thread pool. SearchUsb2 runs the enumeration on another pool task, then logs and swallows any
 * failure. Both methods always yield 0, so results reach the caller only through the callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using WlanWizard.Lib.Common.Data.Device;
using WlanWizard.Lib.Common.Logger;

namespace WlanWizard.Lib.Control.Usb
{
    public static class DiscoverUsb
    {
        public static Task<int> SearchUsbDevicesWoDriverAsync(Action<DeviceData> callbackAction, string vendorId)
        {
            return Task.Run(async () =>
            {
                await SearchUsb2(callbackAction, vendorId).ConfigureAwait(false);
                return 0;
            });
        }

        public static async Task<int> SearchUsb2(Action<DeviceData> deviceFoundCallback, string vendorId)
        {
            var t = Task.Run(() =>
            {
                // vendorId is read as hexadecimal, so "1A2B" gives 6699; text that is not hex
                // throws here and is caught by the await below.
                int vendorIdInt = Convert.ToInt32(vendorId, 16);
                Logger.Debug(LogCategory.Usb, $"Vendor id is {vendorIdInt}.");
                var devices = new Umbrella.BrUsbWrapper.BrUsb().EnumerateDevices(new List<int> { vendorIdInt });
                if (devices == null)
                {
                    return;
                }

                foreach (var info in devices)
                {
                    if (!info.PrintSupport)
                    {
                        Logger.Error(LogCategory.Usb, "Does not support Print. (" + info.ModelName + ", " + info.SerialNumber + ")");
                        continue;
                    }

                    var deviceData = CreateDeviceData(info);
                    // The callback runs on a thread-pool thread, once per device; if it throws,
                    // the remaining devices are not reported.
                    deviceFoundCallback(deviceData);
                }
            });

            try
            {
                await t.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Failures are only logged and the caller still gets 0.
                Logger.Error(LogCategory.Usb, ex.Message);
            }

            return 0;
        }

        private static DeviceData CreateDeviceData(Umbrella.BrUsbWrapper.UsbDeviceInfo devInfo)
        {
            // IDs become decimal strings, not hex, and the model name is the vendor name, a space,
            // then the model.
            return new DeviceData()
            {
                VendorId = devInfo.VendorId.ToString(CultureInfo.InvariantCulture),
                ProductId = devInfo.ProductId.ToString(CultureInfo.InvariantCulture),
                Serial = devInfo.SerialNumber,
                ModelName = devInfo.VendorName + " " + devInfo.ModelName
            };
        }
    }
}
