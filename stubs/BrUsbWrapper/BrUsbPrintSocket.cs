// Stand-in for the vendor's USB wrapper (Umbrella.BrUsbWrapper): the print port of a simulated
// printer. A job is handed to the printer once it has arrived whole (it ends with the UEL).
using System.Collections.Generic;
using System.Linq;

namespace Umbrella.BrUsbWrapper
{
    public class BrUsbPrintSocket
    {
        private SimulatedPrinter _printer;
        private readonly List<byte> _job = new List<byte>();

        public bool Connect(int vendorId, int productId, string serial)
        {
            _printer = SimulatedPrinter.All.FirstOrDefault(p => p.VendorId == vendorId && p.ProductId == productId && p.SerialNumber == serial);
            return _printer != null;
        }

        public int Read(byte[] buffer, int offset, int length)
        {
            return _printer == null ? -1 : _printer.TakeOutput(buffer, offset, length);
        }

        public int Write(byte[] buffer, int offset, int length)
        {
            if (_printer == null) return -1;

            _job.AddRange(buffer.Skip(offset).Take(length));
            if (SimulatedPrinter.IsWholeJob(_job))
            {
                _printer.HandleJob(_job.ToArray());
                _job.Clear();
            }
            return length;
        }

        public void Close()
        {
            _printer = null;
        }
    }
}
