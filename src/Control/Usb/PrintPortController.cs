/*
 * Wraps a USB print-port socket from BrUsbWrapper so callers can connect to a printer, read and
 * write raw bytes with timeouts, and abort I/O through a CancellationToken. Connect opens a
 * BrUsbPrintSocket, wraps it in the nested BrUsbConnection, applies ReadTimeout and WriteTimeout,
 * and registers a cancel callback that marks the connection as shut down. ReadData and WriteData
 * forward to that connection and turn every exception into -1, including cancellation and use
 * before a successful Connect. BrUsbConnection turns a zero-byte socket result into short polling
 * up to the timeout, and Dispose unregisters the callback and closes the connection.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.BrUsbWrapper;
using WlanWizard.Lib.Common.Data.Device;

namespace WlanWizard.Lib.Control.Usb
{
    /// <summary>
    /// プリントポートの接続と通信を仲介する
    /// </summary>
    public class PrintPortController : IDisposable
    {
        /// <summary>
        /// キャンセル要求通知オブジェクト
        /// </summary>
        private readonly CancellationToken _cancelToken;
        /// <summary>
        /// プリンタとの接続を表すオブジェクト
        /// </summary>
        private IBrConnection _connection;
        /// <summary>
        /// キャンセル要求時のコールバック登録
        /// </summary>
        private CancellationTokenRegistration _cancelRegistration;
        /// <summary>
        /// 破棄済みフラグ
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// 読み取りのタイムアウト設定値を取得または設定する。
        /// </summary>
        public int ReadTimeout { get; set; } = 100;

        /// <summary>
        /// 書き込みのタイムアウト設定値を取得または設定する。
        /// </summary>
        public int WriteTimeout { get; set; } = 100;

        /// <summary>
        /// PrintPortController を初期化する。
        /// </summary>
        /// <param name="token">キャンセル要求通知オブジェクト</param>
        public PrintPortController(CancellationToken token)
        {
            // The token is only stored here, and nothing is registered until Connect succeeds.
            // Cancelling before then just makes Connect, ReadData and WriteData fail straight
            // away.
            _cancelToken = token;
        }

        /// <summary>
        /// プリンタに接続を試みる
        /// </summary>
        /// <param name="device">プリンタのデバイス情報</param>
        /// <param name="networkCheckSerial">シリアルチェック要否ﾌﾗｸﾞ</param>
        /// <returns>接続に成功した場合はtrue。それ以外はfalse。</returns>
        public bool Connect(DeviceProfile device, bool networkCheckSerial = true)
        {
            // Every failure ends in the false at the bottom: a null device or interface, a non-USB
            // connection type, cancellation, or an exception from the socket.
            try
            {
                // The null-conditional covers both a null device and a null Interface. The
                // exception only serves to reach the catch, which turns it into false.
                if (device?.Interface == null) throw new ArgumentNullException();

                // プリントポートの種類確認
                if (DeviceInterface.ConnectionType.USB == device.Interface.Connection)
                {
                    // USBポート設定の場合
                    BrUsbPrintSocket socket = new BrUsbPrintSocket();
                    // This check comes after the socket object is created but before the connect
                    // attempt. If it throws, the catch returns false.
                    _cancelToken.ThrowIfCancellationRequested();

                    // プリントポートの接続を試みる。
                    if (socket.Connect(device.Interface.VendorID, device.Interface.ProductID, device.SerialNumber))
                    {
                        // Any previous connection is closed before being replaced, so calling
                        // Connect again reconnects instead of leaving the old socket open.
                        _connection?.Close();
                        _connection = new BrUsbConnection(socket);
                        // The timeouts are copied from the properties at this moment. Changing
                        // ReadTimeout or WriteTimeout later only affects the next successful
                        // Connect.
                        _connection.SetTimeout(ReadTimeout, BrConnectionDirection.Input);
                        _connection.SetTimeout(WriteTimeout, BrConnectionDirection.Output);

                        // キャンセルが要求された時は、
                        // 通信中のスレッドがI/OからブロックされないようIOをShutDownする
                        _cancelRegistration.Dispose();
                        // The old registration is disposed first, so repeated Connect calls leave
                        // a single callback; disposing the default registration on the first call
                        // does nothing. If the token is already cancelled, Register runs the
                        // callback at once. The callback only sets shutdown flags, so the next
                        // Read or Write on the connection throws.
                        _cancelRegistration = _cancelToken.Register(() => { _connection?.Shutdown(BrConnectionDirection.Both); });
                        return true;
                    }
                    // The socket is closed here only on failure. On success it is owned by the
                    // BrUsbConnection and closed through it.
                    socket.Close();
                }
            }
            catch (Exception)
            {
                // 何もしない
            }

            return false;
        }

        /// <summary>
        /// 指定したバイト数の受信を要求する。
        /// </summary>
        /// <param name="data">受信バイト列を保存するバッファ</param>
        /// <param name="offset">バッファの書き込み開始位置</param>
        /// <param name="length">受信を要求するバイト数</param>
        /// <returns>受信したバイト数</returns>
        public int ReadData(byte[] data, int offset, int length)
        {
            try
            {
                _cancelToken.ThrowIfCancellationRequested();
                // Before any successful Connect, _connection is null, so this throws and the catch
                // reports -1. A return of 0 means BrUsbConnection polled until its timeout without
                // getting data.
                return _connection.Read(data, offset, length);
            }
            catch (Exception)
            {
                // -1 covers every failure alike: cancellation, shutdown, a missing connection and
                // socket errors.
                return -1;
            }
        }

        /// <summary>
        /// 指定したバイト数の送信を要求する。
        /// </summary>
        /// <param name="data">送信するバイト列</param>
        /// <param name="offset">送信開始位置</param>
        /// <param name="length">送信を要求するバイト数</param>
        /// <returns>送信したバイト数</returns>
        public int WriteData(byte[] data, int offset, int length)
        {
            try
            {
                _cancelToken.ThrowIfCancellationRequested();
                // Same contract as ReadData: 0 means the write timed out without sending, and any
                // exception becomes -1 below.
                return _connection.Write(data, offset, length);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// PrintPortController が使用しているリソースを解放する。
        /// </summary>
        public void Dispose()
        {
            // Both the explicit call and the finalizer go through Dispose(bool), which does its
            // work at most once.
            Dispose(true);
            // After an explicit Dispose the finalizer is no longer needed, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// PrintPortController が使用しているリソースを解放する。
        /// </summary>
        /// <param name="isDisposing">マネージド・リソースの解放要求フラグ</param>
        private void Dispose(bool isDisposing)
        {
            // The flag makes every Dispose call after the first do nothing.
            if (!_disposed)
            {
                // From the finalizer isDisposing is false, so the registration and connection are
                // left alone and only the flag is set.
                if (isDisposing)
                {
                    // The registration is disposed before the connection is closed, so a
                    // cancellation arriving afterwards no longer calls Shutdown on it.
                    _cancelRegistration.Dispose();
                    if (_connection != null)
                    {
                        _connection.Close();
                        _connection = null;
                    }
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// PrintPortController が使用しているリソースをガベージコレクションで解放する。
        /// </summary>
        ~PrintPortController()
        {
            // Passes false so that no managed objects are touched during finalization.
            Dispose(false);
        }

        /// <summary>
        /// USBポート接続を表すプリンタとの接続情報。
        /// </summary>
        private class BrUsbConnection : IBrConnection
        {
            /// <summary>
            /// Poll step in milliseconds for Read and Write. A timeout becomes timeout /
            /// BASE_IO_WAITTIME retries, so the default 100 ms gives 10 retries 10 ms apart.
            /// </summary>
            private static readonly int BASE_IO_WAITTIME = 10;

            /// <summary>
            /// USBのプリンタポートに接続したソケット情報
            /// </summary>
            private readonly BrUsbPrintSocket _socket;
            /// <summary>
            /// Read()のshutdown状態
            /// </summary>
            private bool _readShutdown;
            /// <summary>
            /// Write()のshutdown状態
            /// </summary>
            private bool _writeShutdown;
            /// <summary>
            /// 読み取りタイムアウト時間
            /// </summary>
            private int _readTimeout = 100;
            /// <summary>
            /// 書き込みタイムアウト時間
            /// </summary>
            private int _writeTimeout = 100;

            /// <summary>
            /// BrUsbConnection を初期化する。
            /// </summary>
            /// <param name="sock">USBのプリンタポート情報</param>
            public BrUsbConnection(BrUsbPrintSocket sock)
            {
                // A null socket is rejected here, so the other members can use _socket without
                // checks.
                _socket = sock ?? throw new ArgumentNullException();
            }

            /// <summary>
            /// プリンタとの接続を切る。
            /// </summary>
            public void Close()
            {
                // Closes the underlying socket. Shutdown, by contrast, only sets flags and leaves
                // the socket open.
                _socket.Close();
            }

            /// <summary>
            /// I/Oタイムアウト時間を設定する。
            /// </summary>
            /// <param name="mSec">タイムアウト時間（ミリ秒）</param>
            /// <param name="connection">data送信の有無</param>
            public void SetTimeout(int mSec, BrConnectionDirection connection)
            {
                // Direction values other than the three listed are ignored, leaving both timeouts
                // unchanged.
                switch (connection)
                {
                case BrConnectionDirection.Input:
                    _readTimeout = mSec;
                    break;
                case BrConnectionDirection.Output:
                    _writeTimeout = mSec;
                    break;
                case BrConnectionDirection.Both:
                    _readTimeout = mSec;
                    _writeTimeout = mSec;
                    break;
                default:
                    break;
                }
            }

            /// <summary>
            /// 強制的にプリンタとの接続を遮断する。
            /// </summary>
            /// <param name="connection">shutdown対象</param>
            public void Shutdown(BrConnectionDirection connection)
            {
                // Shutdown never touches the socket. It only makes later Read or Write calls throw
                // SocketException, and nothing in this class clears the flags again.
                switch (connection)
                {
                case BrConnectionDirection.Input:
                    _readShutdown = true;
                    break;
                case BrConnectionDirection.Output:
                    _writeShutdown = true;
                    break;
                case BrConnectionDirection.Both:
                    _readShutdown = true;
                    _writeShutdown = true;
                    break;
                default:
                    break;
                }
            }

            /// <summary>
            /// 指定したバイト数の受信を要求する。
            /// </summary>
            /// <param name="buffer">受信バイト列を保存するバッファ</param>
            /// <param name="offset">buffer 内の、受信したデータの格納を開始する位置</param>
            /// <param name="length">受信を要求するバイト数</param>
            /// <returns>受信したバイト数</returns>
            public int Read(byte[] buffer, int offset, int length)
            {
                // The flag is checked only on entry, so a shutdown during the polling loop below
                // takes effect on the next call.
                if (_readShutdown)
                {
                    throw new SocketException();
                }

                // A positive result is a byte count and is returned at once. Zero means no data
                // yet, and a negative value is an error.
                int result = _socket.Read(buffer, offset, length);
                if (result > 0)
                {
                    return result;
                }
                else if (result == 0 && _readTimeout > BASE_IO_WAITTIME)
                {
                    // ブロッキングモードでは、えらーしかかえってこないので
                    // at32uc3対応のため、ループでデータ待ち検出を行う
                    for (int i = _readTimeout / BASE_IO_WAITTIME; i > 0; i--)
                    {
                        // Each retry blocks the calling thread for BASE_IO_WAITTIME ms. With
                        // _readTimeout at 100 there are 10 retries, so a silent printer gives 0
                        // after about 100 ms plus the time spent in the reads.
                        Task.Delay(BASE_IO_WAITTIME).Wait();
                        result = _socket.Read(buffer, offset, length);
                        if (result > 0)
                        {
                            return result;
                        }
                        else if (result < 0)
                        {
                            throw new SocketException();
                        }
                    }
                    // 0 tells the caller that the timeout passed without data, not that an error
                    // happened.
                    return 0;
                }
                else
                {
                    // Reached for a negative first result, and also for 0 when _readTimeout is 10
                    // ms or less. With such a short timeout, "no data yet" becomes an exception
                    // instead of 0.
                    throw new SocketException();
                }
            }

            /// <summary>
            /// 指定したバイト数の送信を要求する。
            /// </summary>
            /// <param name="buffer">送信するバイト列</param>
            /// <param name="offset">送信開始位置</param>
            ///<param name="length">送信を要求するバイト数</param>
            /// <returns>送信したバイト数</returns>
            public int Write(byte[] buffer, int offset, int length)
            {
                // Mirrors Read: the shutdown flag is checked only once, on entry.
                if (_writeShutdown)
                {
                    throw new SocketException();
                }

                // A positive result is the number of bytes accepted and may be less than length.
                // The caller has to send the rest itself.
                int result = _socket.Write(buffer, offset, length);
                if (result > 0)
                {
                    return result;
                }
                else if (result == 0 && _writeTimeout > BASE_IO_WAITTIME)
                {
                    // ブロッキングモードでは、えらーしかかえってこないので
                    // at32uc3対応のため、ループでデータ待ち検出を行う
                    for (int i = _writeTimeout / BASE_IO_WAITTIME; i > 0; i--)
                    {
                        // Same polling as Read, using _writeTimeout, so the default 100 ms allows
                        // up to 10 more attempts.
                        Task.Delay(BASE_IO_WAITTIME).Wait();
                        result = _socket.Write(buffer, offset, length);
                        if (result > 0)
                        {
                            return result;
                        }
                        else if (result < 0)
                        {
                            throw new SocketException();
                        }
                    }
                    // 0 means nothing could be written before the timeout passed.
                    return 0;
                }
                else
                {
                    // Reached for a negative first result, or for 0 when _writeTimeout is 10 ms or
                    // less.
                    throw new SocketException();
                }
            }
        }
    }
}
