namespace WlanWizard.Lib.Control.Usb
{
    /// <summary>
    /// A raw byte stream to a USB device, with read, write, shutdown and timeout for each
    /// direction.
    /// </summary>
    public interface IBrConnection
    {
        /// <summary>
        /// Writes the specified number of bytes to a stream using data from a buffer.
        /// 指定したバイト数を、databufferからstreamに書き込みます。
        /// </summary>
        /// <param name="buffer">The buffer that supplies the data to be written to the stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        /// <param name="offset">The zero-based index in byffer at which to begin reading bytes to be written to the stream.</param>
        /// <returns>Number of bytes count actually written.</returns>
        int Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Reads up to the specified number of bytes from the system's buffers into the buffer, starting at the specified offset.
        /// システムのバッファより、指定したバイト数を指定バッファに、指定したオフセットから読み込みます。
        /// </summary>
        /// <param name="buffer">Contains the specified bytes when it return.</param>
        /// <param name="byteOffset">(Input) A byte offset relative to the buffer at which to begin storing the data read from the stream.
        /// (Output) Incremented byteOffset value.</param>
        /// <param name="byteCount">The maximum number of bytes to be read.
        /// Incremented byteCount value</param>
        /// <returns>The number of bytes read. A return value of 0 bytes indicates the end of the stream.</returns>
        int Read(byte[] buffer, int byteOffset, int byteCount);

        /// <summary>
        /// Closes the communications port.
        /// </summary>
        void Close();

        /// <summary>
        /// Denies the sending or receiving of data.
        /// その方向のデータの送受信を拒否します。
        /// </summary>
        /// <param name="connection"></param>
        void Shutdown(BrConnectionDirection connection);

        /// <summary>
        /// Gets or sets the amount of time a read operation can be blocked. 
        /// 指定した操作をブロックし続ける時間（ミリ秒単位）を取得または設定します。
        /// The mSec value.
        /// </summary>
        /// <param name="mSec"></param>
        /// <param name="connection"></param>
        void SetTimeout(int mSec, BrConnectionDirection connection);
    }

    /// <summary>
    /// Both is 0, so a direction left at its default value affects both directions.
    /// </summary>
    public enum BrConnectionDirection
    {
        Both = 0,
        Input = 1,
        Output = 2,
    }
}
