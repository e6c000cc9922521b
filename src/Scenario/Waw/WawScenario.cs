/*
 * Drives an external waw.exe through a named pipe by exchanging JSON WawCommand messages. Init
 * launches the executable after verifying its signature, then connects the pipe, trying up to
 * three times one second apart, and registers RcvAsync as the receive callback. Each request
 * method resets its result to Failed, creates a token source that cancels itself after 300000 ms,
 * writes its command, and blocks a thread-pool thread on that token's wait handle. When RcvAsync
 * gets the matching reply, it stores the reply's Result and cancels the source early, which wakes
 * the waiter. A timeout therefore surfaces as Failed. The pipe client is static and shared by all
 * instances, while results and token sources belong to each instance.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WlanWizard.Lib.Common.Data.Command;
using WlanWizard.Lib.Common.Data.Config;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Common.Logger;
using WlanWizard.Lib.Common.Signature;
using WlanWizard.Lib.Control.Waw;

/// <summary>
/// WAW シナリオ実行用クラスを提供します。
/// </summary>
namespace WlanWizard.Lib.Scenario.Waw
{
    /// <summary>
    /// WAW シナリオ実行用クラスです。
    /// </summary>
    public class WawScenario
    {
        /// <summary>
        /// 名前付きパイプ
        /// </summary>
        private static readonly NamedPipeClient CmdPipe = new NamedPipeClient();

        /// <summary>
        /// タイムアウト時間
        /// </summary>
        private const Int32 TimeOut = 300000;

        /// <summary>
        /// リトライ回数
        /// </summary>
        private const Int32 MaxRetryCount = 3;

        /// <summary>
        /// WAW1 設定結果
        /// </summary>
        private WawResult _firstSetupResult;

        /// <summary>
        /// WAW2 設定結果
        /// </summary>
        private WawResult _userSetupResult;

        /// <summary>
        /// WAW2 WLAN 情報送信結果
        /// </summary>
        private WawResult _sendWlanSettingsResult;

        /// <summary>
        /// キャンセル用
        /// </summary>
        private CancellationTokenSource _firstSetupCancelTokenSource;
        /// <summary>
        /// Token source for the WAW2 request; replaced on each call and cancelled by RcvAsync when
        /// the reply arrives or by its own timeout.
        /// </summary>
        private CancellationTokenSource _userSetupCancelTokenSource;
        /// <summary>
        /// Token source for the WLAN-settings request, following the same reply-or-timeout pattern.
        /// </summary>
        private CancellationTokenSource _sendWlanSettingsCancelTokenSource;

        /// <summary>
        /// WAW シナリオ初期化です。
        /// </summary>
        /// <param name="firstSetup">セッティング数</param>
        /// <returns>処理結果</returns>
        public async Task<Boolean> Init(FirstSetup firstSetup)
        {
            Logger.Inform(LogCategory.Waw3, "Start Init");

            // ExecuteWaw3 reports no failure, so the connection is attempted even if the launch
            // did not happen; in that case the retries fail and Init returns false.
            await ExecuteWaw3(firstSetup).ConfigureAwait(false);
            // Init's result reflects only whether the pipe connected.
            Boolean result = await ConnectNamedPipeAsync().ConfigureAwait(false);

            Logger.Inform(LogCategory.Waw3, $"Result:{result}");
            Logger.Inform(LogCategory.Waw3, "End Init");

            return result;
        }

        /// <summary>
        /// Wide-Angle Wizard 3（WAW）の実行を行います。
        /// </summary>
        /// <param name="firstSetup">セッティング数</param>
        /// <returns>処理結果</returns>
        public async Task ExecuteWaw3(FirstSetup firstSetup)
        {
            try
            {
                Logger.Inform(LogCategory.Waw3, "Start ExecuteWaw3");

                //WAW3 を起動する。
                String args = $"-nogui -firstSetup={(Int32)firstSetup}";
                String exePath = Process.GetCurrentProcess().MainModule?.FileName;
                // Without a path nothing is launched; Init still goes on to try the pipe.
                if (string.IsNullOrEmpty(exePath))
                {
                    Logger.Error(LogCategory.Waw3, "Failed to get WAW3 directory.");
                    return;
                }
                // The executable path is the running executable's directory joined with a fixed
                // relative path.
                var pi = new ProcessStartInfo
                {
                    FileName = Path.GetDirectoryName(exePath) + @"\Exe\Waw\waw.exe",
                    Arguments = args
                };
                Logger.Debug(LogCategory.Basic, $"Start waw3 (args : {args})");
                try
                {
                    // A false verification result is raised as an exception so it shares the exit
                    // path with exceptions thrown by the verifier.
                    if (!WinVerifyTrustClass.VerifySignatureOfFileList(new List<string> { pi.FileName }).Item1)
                    {
                        throw new Exception("-1");
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(LogCategory.Basic, $"Internal Error. {e.Message}");
                    Logger.Error(LogCategory.Basic, "----WlanSetup Wizard End (0)----");
                    // Environment.Exit terminates the whole process instead of returning an error
                    // to the caller.
                    Environment.Exit(0);
                }
                // The process is started without waiting for it to exit; disposing the Process
                // object releases only this side's handle, and waw.exe keeps running.
                await Task.Run(() =>
                {
                    using (var p = new Process())
                    {
                        p.StartInfo = pi;
                        p.Start();
                    }
                });
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Waw3, e.Message);
            }
            finally
            {
                Logger.Inform(LogCategory.Waw3, "End ExecuteWaw3");
            }
        }

        /// <summary>
        /// 名前付きパイプに非同期で接続を行います。
        /// </summary>
        /// <returns>処理結果</returns>
        public async Task<Boolean> ConnectNamedPipeAsync()
        {
            Logger.Inform(LogCategory.Waw3, "Start ConnectNamedPipeAsync");

            // Declared outside the lambda so the finally block logs the value the lambda set.
            Boolean result = false;

            try
            {
                return await Task.Run(async () =>
                {
                    // Attempts are made at i = 0, 1 and 2, each failure followed by a one-second
                    // delay, so an unreachable pipe costs about three seconds plus connect time.
                    for (Int32 i = 0; i < MaxRetryCount; i++)
                    {
                        Logger.Debug(LogCategory.Waw3, $"RetryCount = {i}");

                        if (CmdPipe.Connect())
                        {
                            // The callback is assigned only after a successful connect; because
                            // CmdPipe is static, this replaces any callback another instance
                            // registered.
                            CmdPipe.RcvFunc = RcvAsync;
                            result = true;
                            return result;
                        }

                        await Task.Delay(1000);
                    }

                    return result;
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Waw3, ex.Message);
                return result;
            }
            finally
            {
                Logger.Inform(LogCategory.Waw3, $"Result:{result}");
                Logger.Inform(LogCategory.Waw3, "End ConnectNamedPipeAsync");
            }
        }

        /// <summary>
        /// WAW3の終了処理を行います。
        /// </summary>
        public async Task ExitScenarioAsync()
        {
            Logger.Inform(LogCategory.Waw3, "Start ExitScenarioAsync");
            try
            {
                await Task.Run(() =>
                {
                    // The Exit command carries only the command field.
                    String jsonString = JsonConvert.SerializeObject(
                        new WawCommand
                        {
                            Command = Command.Exit,
                        }
                    );
                    CmdPipe.Write(jsonString);
                }).ConfigureAwait(false);

                // Disconnect runs only after the write has finished on the thread-pool thread.
                CmdPipe.Disconnect();

                return;
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Waw3, e.Message);
            }
            finally
            {
                Logger.Inform(LogCategory.Waw3, "End ExitScenarioAsync");
            }
        }

        /// <summary>
        /// WAW1 の実行を行います。
        /// </summary>
        /// <returns>処理結果</returns>
        public async Task<WawResult> FirstSetupScenarioAsync()
        {
            Logger.Inform(LogCategory.Waw3, "Start FirstSetupScenarioAsync");
            try
            {
                // A new source is created per call, so RcvAsync cancels the one belonging to the
                // current request.
                _firstSetupCancelTokenSource = new CancellationTokenSource();
                // 300000 ms is five minutes, the longest wait for a WAW1 reply.
                _firstSetupCancelTokenSource.CancelAfter(TimeOut);
                // Preset to Failed so that a timeout, with no reply, returns Failed.
                _firstSetupResult = WawResult.Failed;

                return await Task.Run(() =>
                {
                    String jsonString = JsonConvert.SerializeObject(
                        new WawCommand
                        {
                            Command = Command.FirstSetup,
                        }
                    );
                    CmdPipe.Write(jsonString);

                    // Blocks this pool thread until the token is cancelled, either by the matching
                    // reply in RcvAsync or by the timeout.
                    WaitHandle.WaitAny(new[] { _firstSetupCancelTokenSource.Token.WaitHandle });
                    Logger.Inform(LogCategory.Waw3, $"Result:{_firstSetupResult}");

                    Logger.Inform(LogCategory.Waw3, "End FirstSetupScenarioAsync");
                    // Holds the value RcvAsync stored before it cancelled, or Failed after a
                    // timeout.
                    return _firstSetupResult;
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Waw3, e.Message);
                return WawResult.Failed;
            }
        }

        /// <summary>
        /// WAW2 の実行を行います。
        /// </summary>
        /// <returns>処理結果</returns>
        public async Task<WawResult> UserSetupScenarioAsync()
        {
            Logger.Inform(LogCategory.Waw3, "Start UserSetupScenarioAsync");
            try
            {
                _userSetupCancelTokenSource = new CancellationTokenSource();
                _userSetupCancelTokenSource.CancelAfter(TimeOut);
                // Preset to Failed so that a timeout without a UserSetup reply returns Failed.
                _userSetupResult = WawResult.Failed;

                return await Task.Run(() =>
                {
                    String jsonString = JsonConvert.SerializeObject(
                        new WawCommand
                        {
                            Command = Command.UserSetup
                        }
                    );
                    CmdPipe.Write(jsonString);

                    // Woken by a UserSetup reply or by the five-minute timeout.
                    WaitHandle.WaitAny(new[] { _userSetupCancelTokenSource.Token.WaitHandle });
                    Logger.Inform(LogCategory.Waw3, $"Result:{_userSetupResult}");

                    Logger.Inform(LogCategory.Waw3, "End UserSetupScenarioAsync");
                    return _userSetupResult;
                });
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Waw3, e.Message);
                return WawResult.Failed;
            }
        }

        /// <summary>
        /// WAW2のキャンセル処理を行います。
        /// </summary>
        public async Task UserSetupCancelScenarioAsync()
        {
            Logger.Inform(LogCategory.Waw3, "Start UserSetupCancelScenarioAsync");
            try
            {
                await Task.Run(() =>
                {
                    String jsonString = JsonConvert.SerializeObject(
                        new WawCommand
                        {
                            Command = Command.UserSetupCancel
                        }
                    );
                    // Only the cancel command is sent; nothing waits for a reply, and a pending
                    // UserSetupScenarioAsync still ends on a UserSetup reply or its timeout.
                    CmdPipe.Write(jsonString);
                });

                return;
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Waw3, e.Message);
            }
            finally
            {
                Logger.Inform(LogCategory.Waw3, "End UserSetupCancelScenarioAsync");
            }
        }

        /// <summary>
        /// WAW2へのWLAN情報送信を行います。
        /// </summary>
        /// <param name="wlan">PCのWLAN情報</param>
        /// <returns>処理結果</returns>
        public async Task<WawResult> SendWlanSettingsAsync(PcWlanSettings wlan)
        {
            Logger.Inform(LogCategory.Waw3, "Start SendWlanSettingsAsync");
            try
            {
                _sendWlanSettingsCancelTokenSource = new CancellationTokenSource();
                _sendWlanSettingsCancelTokenSource.CancelAfter(TimeOut);
                // Preset to Failed so that a timeout without a reply returns Failed.
                _sendWlanSettingsResult = WawResult.Failed;

                return await Task.Run(() =>
                {
                    // The PC's SSID, key, authentication and encryption values are copied into the
                    // command; a null wlan throws inside the task, and the catch returns Failed.
                    String jsonString = JsonConvert.SerializeObject(
                        new WawCommand
                        {
                            Command = Command.SendWlanSettings,
                            Ssid = wlan.Ssid,
                            Key = wlan.Key,
                            Auth = wlan.Auth,
                            Enc = wlan.Enc
                        }
                    );
                    CmdPipe.Write(jsonString);

                    // Woken by a SendWlanSettings reply or by the five-minute timeout.
                    WaitHandle.WaitAny(new[] { _sendWlanSettingsCancelTokenSource.Token.WaitHandle });
                    Logger.Inform(LogCategory.Waw3, $"Result:{_sendWlanSettingsResult}");

                    Logger.Inform(LogCategory.Waw3, "End SendWlanSettingsAsync");
                    return _sendWlanSettingsResult;
                });
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Waw3, e.Message);
                return WawResult.Failed;
            }
        }

        /// <summary>
        /// 名前付きパイプに非同期で受信を行います。
        /// </summary>
        /// <param name="rcvBuf">受信データ</param>
        /// <returns>非同期タスク</returns>
        private async Task RcvAsync(Byte[] rcvBuf)
        {
            try
            {
                await Task.Run(() =>
                {
                    // The entire received buffer is decoded as ASCII JSON; a null deserialization
                    // result is ignored.
                    var command = JsonConvert.DeserializeObject<WawCommand>(Encoding.ASCII.GetString(rcvBuf));
                    if (command == null) return;

                    // Only the three request replies are handled; any other command value is
                    // ignored.
                    switch (command.Command)
                    {
                        case Command.FirstSetup:                //WAW1
                            // The result is stored before Cancel so the woken waiter reads the
                            // reply's value and not the Failed preset.
                            _firstSetupResult = command.Result;
                            _firstSetupCancelTokenSource.Cancel();
                            break;

                        case Command.UserSetup:                //WAW2
                            // Store first, then cancel, so UserSetupScenarioAsync returns this
                            // reply's result.
                            _userSetupResult = command.Result;
                            _userSetupCancelTokenSource.Cancel();
                            break;

                        case Command.SendWlanSettings:          //WAW2 への WLAN 情報送信
                            // Store first, then cancel, so SendWlanSettingsAsync returns this
                            // reply's result.
                            _sendWlanSettingsResult = command.Result;
                            _sendWlanSettingsCancelTokenSource.Cancel();
                            break;
                    }
                });
            }
            catch (Exception e)
            {
                // Errors while decoding or dispatching are logged and not rethrown into the pipe's
                // receive path.
                Logger.Error(LogCategory.Waw3, e.Message);
            }
        }
    }
}
