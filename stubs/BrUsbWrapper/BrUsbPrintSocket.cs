// Stand-in for the vendor's USB wrapper (Umbrella.BrUsbWrapper): the print port of a simulated printer.
namespace Umbrella.BrUsbWrapper
{
    public class BrUsbPrintSocket
    {
        public bool Connect(int vendorId, int productId, string serial)
        {
            return false;
        }

        public int Read(byte[] buffer, int offset, int length)
        {
            return -1;
        }

        public int Write(byte[] buffer, int offset, int length)
        {
            return -1;
        }

        public void Close()
        {
        }
    }
}
