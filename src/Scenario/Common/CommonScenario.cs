/*
 * Runs a bundled checker executable to collect the PC's wireless settings and returns them parsed
 * from JSON. A named shared memory block is created or opened before the child starts, so it
 * already exists when the checker runs. The checker's signature is verified, then it is run with
 * "-nofile" and optionally "-5gsupport", and it is given up to 10 seconds. Only exit code 1 counts
 * as success, after which 1024 bytes of the mapping are read as ASCII and deserialized into
 * PcWlanSettings. Every other failure returns (false, null), except a failed signature check,
 * which ends the whole process.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Common.Logger;
using WlanWizard.Lib.Common.Signature;

/// <summary>
/// 汎用的なシナリオを提供します。
/// </summary>
namespace WlanWizard.Lib.Scenario.Common
{
    /// <summary>
    /// 汎用的なシナリオです。
    /// </summary>
    public class CommonScenario
    {
        /// <summary>
        /// 共有メモリ名
        /// </summary>
        private const string SharedMemoryName = "WlanSettingMemory";

        /// <summary>
        /// 共有メモリサイズ
        /// </summary>
        private const int SharedMemorySize = 1024;

        /// <summary>
        /// PC のワイヤレス設定を取得するシナリオです。
        /// </summary>
        /// <returns>処理結果</returns>
        public static async Task<(bool, PcWlanSettings)> GetPcWlanSettingsScenarioAsync(Boolean support5G = false)
        {
            // Exceptions from any step are turned into (false, null), and the finally block logs
            // the end on every path.
            try
            {
                Logger.Inform(LogCategory.Basic, "Start GetPcWlanSettingsScenarioAsync");

                using MemoryMappedFile sharedMem = CreateOrOpenSharedMemory(SharedMemoryName, SharedMemorySize * 10);

                // With support5G true the arguments become "-nofile -5gsupport".
                var args = "-nofile";
                if (support5G)
                {
                    args += " -5gsupport";
                }
                // The checker is located relative to the running executable's directory;
                // MainModule can be null, which the null-conditional turns into a null path that
                // the next check rejects.
                String exePath = Process.GetCurrentProcess().MainModule?.FileName;
                if (string.IsNullOrEmpty(exePath))
                {
                    Logger.Error(LogCategory.Basic, "Failed to get Setup Checker directory.");
                    return (false, null);
                }
                var pi = new ProcessStartInfo
                {
                    FileName = Path.GetDirectoryName(exePath) + @"\Exe\Checker\WirelessSetupChecker.exe",
                    Arguments = args
                };

                try
                {
                    // Item1 of the returned tuple carries the verification outcome; a false result
                    // is raised as an exception so it and any exception thrown by the verifier
                    // take the same exit below.
                    if (!WinVerifyTrustClass.VerifySignatureOfFileList(new List<string> { pi.FileName }).Item1)
                    {
                        throw new Exception("-1");
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(LogCategory.Basic, $"Internal Error. {e.Message}");
                    Logger.Error(LogCategory.Basic, "----WlanSetup Wizard End (0)----");
                    // Environment.Exit ends the entire process here, so this method never returns
                    // to its caller on this path.
                    Environment.Exit(0);
                }

                Logger.Debug(LogCategory.Basic, $"Start Wireless Setup Checker(args : {args})");

                // The blocking start-and-wait runs on a thread-pool thread so the awaiting caller
                // is not held.
                Int32 exitCode = await Task.Run(() =>
                {
                    using (var p = new Process())
                    {
                        p.StartInfo = pi;
                        p.Start();

                        // The bool returned by WaitForExit is ignored; if the child is still
                        // running after 10000 ms, reading ExitCode throws, and the outer catch
                        // returns (false, null).
                        p.WaitForExit(10000);
                        return p.ExitCode;
                    }
                });

                Logger.Debug(LogCategory.Basic, $"End Wireless Setup Checker(Error code : {exitCode})");

                // Exit code 0 is treated as failure like any other value; only 1 means the checker
                // wrote its settings.
                if (exitCode != 1)
                {
                    Logger.Error(LogCategory.Basic, "Failed to get PC Wlan Settings.");
                    return (false, null);
                }

                // Only SharedMemorySize (1024) bytes are read, although the mapping was sized at
                // ten times that.
                string read = ReadSharedMemory(sharedMem, SharedMemorySize);

                Logger.Debug(LogCategory.Basic, $"PC Wlan Settings is below.\n {read}");

                var settings = JsonConvert.DeserializeObject<PcWlanSettings>(read);

                return (true, settings);
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Basic, e.Message ?? "");
                return (false, null);
            }
            finally
            {
                Logger.Inform(LogCategory.Basic, "End GetPcWlanSettingsScenarioAsync");
            }
        }

        /// <summary>
        /// 共有メモリが存在しない場合は作成し、存在する場合はそれを開きます。
        /// </summary>
        /// <param name="name">メモリ名</param>
        /// <param name="capacity">メモリサイズ</param>
        /// <returns>処理結果</returns>
        private static MemoryMappedFile CreateOrOpenSharedMemory(string name, int capacity)
        {
            // CreateOrOpen opens an existing mapping of this name or creates one with the given
            // capacity; the caller's using keeps it alive across the child's run.
            return MemoryMappedFile.CreateOrOpen(name, capacity);
        }

        /// <summary>
        /// 共有メモリの値を返却します。
        /// </summary>
        /// <param name="mem">共有メモリ</param>
        /// <param name="memSize">メモリサイズ</param>
        /// <returns>処理結果</returns>
        private static String ReadSharedMemory(MemoryMappedFile mem, int memSize)
        {
            // A single Read may return fewer than memSize bytes.
            using MemoryMappedViewStream stream = mem.CreateViewStream();
            // The array starts zero-filled, so bytes the stream does not fill decode as '\0'
            // characters at the end of the string.
            byte[] outputBytes = new byte[memSize];
            stream.Read(outputBytes, 0, memSize);
            // ASCII decoding turns any byte above 127 into '?', so non-ASCII content does not come
            // through unchanged.
            return Encoding.ASCII.GetString(outputBytes);
        }
    }
}
