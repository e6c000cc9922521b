using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using WlanWizard.Lib.Common.Logger;

namespace WlanWizard.Lib.Control.Waw
{
    /// <summary>
    /// Client end of the local "wlanpipe" pipe. After Connect it keeps one read pending and passes
    /// each received block to RcvFunc.
    /// </summary>
    public class NamedPipeClient : IDisposable
    {
        private const string PipeName = "wlanpipe";
        private byte[] _receiveBuffer;
        private NamedPipeClientStream _client;

        public delegate Task Rcv(byte[] rcvBuf);

        /// <summary>
        /// Called on the read callback thread; its task is not awaited, so the next read starts as
        /// soon as the call returns.
        /// </summary>
        public Rcv RcvFunc { get; set; }

        ~NamedPipeClient()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool Connect()
        {
            // Waits up to 3 s for the server. A timeout or other failure is logged and gives
            // false.
            _client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);

            try
            {
                _client.Connect(3000);
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Waw3, e.Message);
                return false;
            }

            if (_client.IsConnected)
            {
                BeginRead();
            }

            return true;
        }

        public bool Write(string mess)
        {
            if (_client.IsConnected)
            {
                // Characters outside ASCII become '?'. True only means the write was started.
                var toSend = Encoding.ASCII.GetBytes(mess);
                _client.BeginWrite(toSend, 0, toSend.Length, WriteCallback, null);
                return true;
            }

            return false;
        }

        public void Disconnect()
        {
            if (!_client.IsConnected) return;

            Logger.Inform(LogCategory.Waw3, "NamedPipe: DisConnect.");
            _client.Dispose();
        }

        private void Dispose(bool disposing)
        {
            if (disposing) _client?.Close();
        }

        private void BeginRead()
        {
            // A new array for each read lets the handler keep the previous one. The handler always
            // gets all 1024 bytes, not just the count read.
            _receiveBuffer = new byte[1024];
            _client.BeginRead(_receiveBuffer, 0, _receiveBuffer.Length, ReceiveCallback, null);
            Logger.Inform(LogCategory.Waw3, "NamedPipe: Now waiting.");
        }

        private void ReceiveCallback(IAsyncResult result)
        {
            int size;
            try
            {
                size = _client.EndRead(result);
            }
            catch (Exception e)
            {
                // Disconnect disposed the pipe, or the pipe broke, while this read was pending; the
                // read loop ends here.
                Logger.Inform(LogCategory.Waw3, "NamedPipe: Read ended. " + e.Message);
                return;
            }
            // The server closing the pipe (a read of 0 bytes) ends the read loop here.
            if (size == 0 || !_client.IsConnected)
            {
                Logger.Error(LogCategory.Waw3, "NamedPipe: DisConnect.");
                _client.Dispose();
                return;
            }

            RcvFunc?.Invoke(_receiveBuffer);

            BeginRead();
        }

        private void WriteCallback(IAsyncResult result)
        {
            try
            {
                _client.EndWrite(result);
            }
            catch (Exception e)
            {
                // The pipe broke or was disconnected while this write was in flight.
                Logger.Error(LogCategory.Waw3, "NamedPipe: Send failed. " + e.Message);
                return;
            }
            Logger.Inform(LogCategory.Waw3, "NamedPipe: Send.");
        }
    }
}
