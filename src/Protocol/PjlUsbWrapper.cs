/*
 * Sends PJL commands to a device over its print port through a PrintPortController and, for
 * queries, reads back the reply. Each call builds a DeviceProfile from the DeviceData and forces
 * its port to PrintPort. It then connects, drains any bytes the device already has queued, and
 * writes the command in chunks. GetCommandResponse runs ReadWoDriver once per PJL id, opening a
 * new connection each time, and wraps each reply in a PjlData as raw bytes, UTF-8 text and hex.
 * SetCommand only writes. The code -3 marks an id with no command bytes, a failed connect or a
 * failed read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WlanWizard.Lib.Common.Data.Device;
using WlanWizard.Lib.Common.Data.Pjl;
using WlanWizard.Lib.Common.Logger;
using WlanWizard.Lib.Control.Usb;

namespace WlanWizard.Lib.Protocol
{
    public class PjlUsbWrapper
    {
        private const int DefaultTimeOutSec = 30; // 通信タイムアウト秒

        /// <summary>
        /// Item1 is always 0. A failure for one id shows up only as a PjlData with no result fields
        /// set, and the loop goes on to the next id.
        /// </summary>
        public static Tuple<int, List<PjlData>> GetCommandResponse(List<PjlIdContents.PjlId> pjls, DeviceData dev, int timeoutSec = DefaultTimeOutSec)
        {
            var resultList = new List<PjlData>();
            foreach (var pjl in pjls)
            {
                var result = new PjlData(pjl);
                var data = PjlIdContents.GetPjlCommandBytes(pjl);
                int ret;
                byte[] res;
                if (data == null)
                {
                    (ret, res) = Tuple.Create(-3, (byte[])null);
                }
                else
                {
                    (ret, res) = ReadWoDriver(dev, data, 10 * 1000, 10);
                }

                // An unknown id, a failed connection or read, a short write or an empty reply all
                // leave the PjlData empty. It is still added, so the output list matches pjls in
                // length and order.
                if (res == null || res.Length == 0)
                {
                    resultList.Add(result);
                    continue;
                }

                if (ret == 0)
                {
                    result.ResultByteData = res;
                    result.ResultData = Encoding.UTF8.GetString(res);
                    // For example, the bytes 40 50 4A 4C give "40-50-4A-4C" from BitConverter and
                    // "40504A4C" once the dashes are removed.
                    result.ResultHexData = BitConverter.ToString(res).Replace("-", string.Empty);
                }

                resultList.Add(result);
            }

            return Tuple.Create(0, resultList);
        }

        public static int SetCommand(PjlIdContents.PjlId pjl, DeviceData dev)
        {
            var bytes = PjlIdContents.GetPjlCommandBytes(pjl);
            // Nothing is sent for an id that has no command bytes.
            if (bytes == null) return -3;

            return WriteWoDriver(dev, bytes);
        }

        public static int SetCommand(byte[] sendCommand, DeviceData dev)
        {
            return WriteWoDriver(dev, sendCommand);
        }

        /// <summary>
        /// Wo ドライバーでListening及び通信を行います。
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="sendBytes"></param>
        /// <returns>正常系ならば 0</returns>
        private static int WriteWoDriver(DeviceData dev, byte[] sendBytes)
        {
            var devPro = DeviceProfile.ToDeviceProfile(dev);
            // 強制的にポートを変更。
            devPro.Interface.CommunicationPort = SettingCommunicationPort.PrintPort;
            using (var pc = new PrintPortController(CancellationToken.None))
            {
                // Short 100 ms timeouts keep each drain read and each write from blocking long.
                pc.ReadTimeout = 100;
                pc.WriteTimeout = 100;

                if (!pc.Connect(devPro, true)) return -3;

                // Reads and discards anything already queued until a read returns 0, so the reply
                // read later belongs only to this command. A negative count ends the call with -3.
                while (true)
                {
                    byte[] buf = new byte[1024];
                    var bufSize = pc.ReadData(buf, 0, buf.Length);
                    if (bufSize == 0) break;

                    if (bufSize < 0) return -3;

                    Task.Delay(100).Wait();
                }

                int index;
                // WriteData can accept fewer bytes than asked for, so the loop advances index by
                // each count. A negative count stops the loop, and the method then returns 0 as
                // well.
                for (index = 0; index < sendBytes.Length;)
                {
                    var rest = sendBytes.Length - index;
                    var writeSize = pc.WriteData(sendBytes, index, rest);
                    if (writeSize < 0) break;
                    index += writeSize;
                }
            }

            return 0;
        }

        /// <summary>
        /// Wo ドライバーでListening及び通信を行います。
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="sendBytes"></param>
        /// <returns>正常系(0)とTupleならば送信済み受信コマンド</returns>
        private static Tuple<int, byte[]> ReadWoDriver(DeviceData dev, byte[] sendBytes, int readTimeout = 10 * 1000, int readInterval = 10)
        {
            var devPro = DeviceProfile.ToDeviceProfile(dev);
            // 強制的にポートを変更。
            devPro.Interface.CommunicationPort = SettingCommunicationPort.PrintPort;
            byte[] receiveData = null;

            using (var pc = new PrintPortController(CancellationToken.None))
            {
                pc.ReadTimeout = 100;
                pc.WriteTimeout = 100;

                if (!pc.Connect(devPro, true))
                {
                    Logger.Error(LogCategory.Usb,
                        $"[UsbSwitcher.ReadWoDriver] Connection to {devPro} has failed");
                    return Tuple.Create(-3, (byte[])null);
                }

                while (true)
                {
                    byte[] buf = new byte[4000];
                    var bufSize = pc.ReadData(buf, 0, buf.Length);
                    if (bufSize == 0) break;

                    if (bufSize < 0)
                    {
                        Logger.Error(LogCategory.Usb,
                            $"[UsbSwitcher.ReadWoDriver] Read throw from {devPro} has failed");
                        return Tuple.Create(-3, (byte[])null);
                    }

                    Task.Delay(100).Wait();
                }

                int index;
                for (index = 0; index < sendBytes.Length;)
                {
                    var rest = sendBytes.Length - index;
                    var writeSize = pc.WriteData(sendBytes, index, rest);
                    if (writeSize < 0) break;
                    index += writeSize;
                }

                // A short write returns code 0 with null data, which GetCommandResponse handles
                // like an empty reply.
                if (index != sendBytes.Length)
                {
                    return Tuple.Create(0, (byte[])null);
                }

                // Waits one second so the device can start answering before polling begins.
                Task.Delay(1000).Wait();

                using (var ms = new MemoryStream())
                {
                    int size = 0;
                    byte[] resBytes = new byte[4000];
                    // Polls until the first read that returns data and then stops, so only that
                    // one read, up to 4000 bytes, is kept. With readTimeout 10000 and readInterval
                    // 10 this allows at most 1000 attempts.
                    for (int i = 0; size == 0 && i < (readTimeout / readInterval); i++)
                    {
                        size = pc.ReadData(resBytes, 0, resBytes.Length);
                        if (size < 0)
                        {
                            Logger.Error(LogCategory.Usb,
                                $"[UsbSwitcher.ReadWoDriver] Read from {devPro} has failed");
                            return Tuple.Create(-3, (byte[])null);
                        }

                        // A read of 0 adds nothing, so ms stays empty if the device never answers,
                        // and the caller gets an empty array.
                        ms.Write(resBytes, 0, size);
                        Task.Delay(readInterval).Wait();
                    }

                    receiveData = ms.ToArray();
                }
            }

            return Tuple.Create(0, receiveData);
        }

        /// <summary>
        /// 読み込んだデータの終了条件をチェックする。
        /// 受信行数が送信行数以上ならば true。
        /// </summary>
        /// <returns></returns>
        private static Func<byte[], byte[], bool> ReadDataEndCheckFunc()
        {
            // Compares line counts between reply and command. For example, a two-line command with
            // the reply "A\r\nB\r\n" gives 2 >= 2, which is true.
            return (received, sent) =>
            {
                int sentLines = GetNumberOfLines(sent);
                int receivedLines = GetNumberOfLines(received);

                return receivedLines >= sentLines;
            };
        }

        /// <summary>
        /// 指定したダータの行数を返します。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static int GetNumberOfLines(byte[] data)
        {
            // A form feed right after CRLF is dropped so it cannot become a line of its own, and
            // empty entries are not counted. For example, "A\r\n\x0CB\r\n" becomes "A\r\nB\r\n",
            // which gives 2 lines.
            var list = Encoding.UTF8.GetString(data).Replace("\r\n\x0C", "\r\n").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // This way a command framed by UEL lines is counted by its PJL lines alone.
            list.RemoveAll(x => x.StartsWith("\x1B%-12345X", StringComparison.Ordinal)); // UEL
            return list.Count;
        }
    }
}
