/*
 * Runs the wireless-LAN steps on a USB-connected printer by pairing PjlUtil reads and writes with
 * PjlAnalysis parsing. A scan is started with a PJL set and its results are polled every 20
 * seconds. Settings are built from a SubmitData, which the two Add methods fill from a scanned
 * access point or from PC settings; they are sent as one command buffer and then polled every 15
 * seconds until a final association result appears. Other methods read the option status and
 * report code, or send the command from CreateWlanOffLanOnPjlCommand. Waits use an awaited delay
 * for the scan and a blocking sleep for the association poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WlanWizard.Lib.Common.Data.Device;
using static WlanWizard.Lib.Common.Data.Pjl.PjlIdContents;
using static WlanWizard.Lib.Common.Data.Pjl.ObjaccValue;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Common.Logger;
using WlanWizard.Lib.Common;
using WlanWizard.Lib.Common.Data.Pjl;
using WlanWizard.Lib.Control.Common;


namespace WlanWizard.Lib.Control.Usb
{
    /// <summary>
    /// Every member is static, and the only shared state is the scan retry constant.
    /// </summary>
    public class WlanUtil
    {
        /// <summary>
        /// 無線LAN AP検索最大リトライ回数
        /// </summary>
        private const int ScanRetryCount = 3;

        /// <summary>
        ///  PjlUtil(プリンタ接続 EAI_API.USBClient.dllラッパー)を使って無線LAN AP検索を行い, 検索情報を返す
        /// </summary>
        /// <param name="dev">デバイス情報</param>
        /// <returns></returns>
        public static async Task<(int, List<ApInfo>, DeviceData)> GetWirelessNetworkInfos(DeviceData dev)
        {
            // 無線LAN AP検索
            int setResult = PjlUtil.Set(PjlId.AvailableWLanScan, dev);

            // Any nonzero status becomes -1 for the caller. The actual code only appears in the
            // log.
            if (setResult != 0)
            {
                Logger.Error(LogCategory.Usb, string.Format("Pjl set failed.(PJL id : AvailableWLanScan, error code : {0})", setResult));
                return (-1, new List<ApInfo>(), dev);
            }

            // With ScanRetryCount at 3 the method waits at most 60 seconds. The delay comes before
            // each read, so even a finished scan is read no earlier than 20 seconds after it
            // starts.
            for (int i = 0; i < ScanRetryCount; i++)
            {
                // AP検索完了待ち
                await Task.Delay(20000); // 20秒ごとに取りに行く

                Tuple<int, List<PjlData>> getResult = PjlUtil.Get(new List<PjlId>
                {
                    PjlId.AvailableWLan
                }, dev);

                // A read failure ends the method at once instead of using a remaining retry.
                if (getResult.Item1 != 0)
                {
                    Logger.Error(LogCategory.Usb, string.Format("Pjl get failed.(PJL id : AvailableWLan, error code : {0})", getResult.Item1));
                    return (-1, new List<ApInfo>(), dev);
                }

                // The status was already checked and Get returns an empty list on failure, so null
                // here means the printer sent no entry for this id.
                PjlData availableWLanPjlData = getResult.Item2.FirstOrDefault();
                // 検索利用情報取得
                if (availableWLanPjlData == null)
                {
                    Logger.Error(LogCategory.Usb, "Pjl get failed.(PJL id : AvailableWLan)");
                    return (-1, new List<ApInfo>(), dev);
                }

                // On success the analyser's DeviceData is what gets returned. Every failure path
                // returns the original dev instead.
                var (analyzeErrorCode, aps, deviceData) = PjlAnalysis.AnalyzeAvailableWlanPjlData(availableWLanPjlData, dev);

                // 検索完了待ち追加
                if (analyzeErrorCode == -1)
                {
                    
                    // A code of -1 is taken as the scan still running, and it is the only case
                    // that uses another retry.
                    Logger.Debug(LogCategory.Usb, string.Format("Retry available wireless network search.({0})", i));
                    continue;
                }
                // 検索完了
                else if (analyzeErrorCode != 0)
                {
                    // Any other nonzero code is final and is not retried.
                    Logger.Error(LogCategory.Usb, "Failed to find available wireless network.");
                    return (-1, new List<ApInfo>(), dev);
                }
                else
                {
                    return (0, aps, deviceData);
                }
            }

            // Reached only when all three reads returned the still-running code.
            Logger.Error(LogCategory.Usb, string.Format("Failed to find available wireless network. Max retry count :{0}", ScanRetryCount));
            return (-1, new List<ApInfo>(), dev);
        }

        /// <summary>
        ///  WLAN状態チェック
        /// </summary>
        /// <param name="dev">デバイス情報</param>
        /// <returns></returns>
        public static WlanOptionStatus ConfirmWlanOptionStatus(DeviceData dev)
        {
            Tuple<int, List<PjlData>> result = PjlUtil.Get(new List<PjlId>
                {
                    PjlId.WlanOption
                }, dev);

            // A bad status and a missing entry both map to NotSupported, so callers cannot tell a
            // read error from a printer that reports the option as absent.
            if (result.Item1 != 0)
            {
                return WlanOptionStatus.NotSupported;
            }

            // 無線LAN情報取得
            PjlData wlanOptionData = result.Item2.FirstOrDefault();
            if (wlanOptionData == null)
            {
                return WlanOptionStatus.NotSupported;
            }

            // Only when an entry was read does the status come from parsing it.
            return PjlAnalysis.AnalyzeWlanOptionStatus(wlanOptionData);
        }

        /// <summary>
        /// PjlUtilを使って無線LAN設定を行い, 設定結果を返す。
        /// </summary>
        /// <param name="dev">デバイス情報</param>
        /// <param name="submitData">PJLパラメーター情報</param>
        /// <param name="associateResult">無線LAN設定結果</param>
        /// <returns>true：成功, false：失敗</returns>
        public static bool SubmitWirelessNetworkSettings(DeviceData dev, SubmitData submitData, out WlanAssociateResult associateResult)
        {
            // The out parameter must be assigned on every path. It starts as FailedToAssociate and
            // keeps that value when sending the settings fails.
            associateResult = WlanAssociateResult.FailedToAssociate;
            
            // 初期化
            if (SetWirelessNetworkSettings(dev, submitData) != 0)
            {
                Logger.Error(LogCategory.Usb, "Failed to set wireless network settings.");
                return false;
            }
            
            // 結果待ち
            if (GetWirelessNetworkSettingsResult(dev, out associateResult))
            {
                // True only means a final result was read into associateResult. The caller still
                // has to inspect that value to learn whether association succeeded.
                return true;
            }
            Logger.Error(LogCategory.Usb, "Failed to get wireless network settings associate result.");
            return false;
        }

        /// <summary>
        /// 無線LAN設定
        /// </summary>
        /// <param name="dev">デバイス情報</param>
        /// <param name="submitData">PJLパラメーター情報</param>
        /// <returns></returns>
        public static int SetWirelessNetworkSettings(DeviceData dev, SubmitData submitData)
        {
            // The caller's SubmitData is changed in place: TcpIpUpdate2 is overwritten with the
            // device MAC address. CreateWlanSettingPjlCommand then sends it as the TCP_IP_UPDATE2
            // entry, or an empty string if the address is null.
            submitData.TcpIpUpdate2     = dev.MacAddress;
            // 無線LAN設定PJLコマンドを作成
            var  wlanSettingPjlCommands = PjlUtil.CreateWlanSettingPjlCommand(submitData);

            // PJLで無線LAN設定
            int setResult               = PjlUtil.Set(wlanSettingPjlCommands, dev);
            // Nonzero wrapper codes become -1 here, so callers see only 0 or -1.
            if (setResult != 0)
            {
                Logger.Debug(LogCategory.Usb, string.Format("Failed to set pjl data. error code : {0}", setResult));
                return -1;
            }
            return setResult;
        }

        /// <summary>
        /// 無線LAN設定結果取得
        /// </summary>
        /// <param name="dev">デバイス情報</param>
        /// <param name="associateResult">無線LAN設定結果</param>
        /// <returns>true：成功, false：失敗 </returns>
        public static bool GetWirelessNetworkSettingsResult(DeviceData dev, out WlanAssociateResult associateResult, int retryMaxCount = 12)
        {
            // By default there are 12 rounds with a 15-second sleep before each read, up to 180
            // seconds in all, and the first read comes only after 15 seconds. Thread.Sleep blocks
            // the calling thread the whole time, so this method should not run on a UI thread.
            associateResult = WlanAssociateResult.FailedToAssociate;
            for (int i = 0; i < retryMaxCount; i++)
            {
                // 結果待ち
                Thread.Sleep(15000);

                // 無線LAN結果取得
                Tuple<int, List<PjlData>> getResult = PjlUtil.Get(new List<PjlId>
                {
                    PjlId.WLanAssociateResult
                }, dev);

                // A failed read ends polling at once with false, instead of using a remaining
                // round.
                if (getResult.Item1 != 0)
                {
                    Logger.Debug(LogCategory.Usb, string.Format("Failed to get pjl data. (PjlId : WLanAssociateResult, error code : {0}", getResult.Item1));
                    return false;
                }

                PjlData wlanResultPjlData = getResult.Item2.FirstOrDefault();
                if (wlanResultPjlData == null)
                {
                    Logger.Debug(LogCategory.Usb, string.Format("Failed to get pjl data. (PjlId : WLanAssociateResult, error code : {0}", getResult.Item1));
                    return false;
                }

                var (analyzeSuccess, wlanAssociateResult) = PjlAnalysis.AnalyzeWlanAssociateResult(wlanResultPjlData);

                // Initial, or a failed analysis, means no decision yet, and the loop
                // keeps polling. Any other result ends it with true, so true only means a final
                // result was read, not that the association succeeded.
                if (analyzeSuccess && wlanAssociateResult != WlanAssociateResult.Initial)
                {
                    // Only a successfully parsed result other than Initial is copied out.
                    associateResult = wlanAssociateResult;
                    return true;
                }
            }
            // Every round gave Initial or an unparsable value, so associateResult is still
            // FailedToAssociate.
            return false;
        }

        /// <summary>
        /// 無線LAN OFF有線LAN ONのPJLデータを作成し送信する
        /// </summary>
        /// <param name="dev">デバイス情報</param>
        /// <returns>true：成功, false：失敗</returns>
        public static bool SetWlanOffWiredLanOn(DeviceData dev)
        {
            // 無線LANをOFFにするPJLを作成
            byte[] wlanOffLanOnPjlCommands = PjlUtil.CreateWlanOffLanOnPjlCommand();

            // 無線LANをOFFにするPJLを送信
            int setResult                  = PjlUtil.Set(wlanOffLanOnPjlCommands, dev);
            // Only the send status is checked. Nothing is read back to confirm the interface
            // change.
            if (setResult != 0)
            {
                Logger.Debug(LogCategory.Usb, string.Format("Failed to set pjl data. error code : {0}", setResult));
                return false;
            }
            return true;
        }

        /// <summary>
        /// WLAN AP情報から、カウンタースレッドへのパラメータ設定用変数に、設定を行う。
        /// </summary>
        /// <param name="apInfo">WLAN AP情報</param>
        /// <param name="submitMethod">送信方法</param>
        /// <returns>(true：成功, false：失敗, 戻り値情報)</returns>
        public static (bool, SubmitData) AddApInfoToSubmitData(ApInfo apInfo, SubmitData submitData, SubmitMethod submitMethod)
        {
            // The same object is changed in place and also returned. If a converter throws, fields
            // assigned before it keep their new values and the tuple carries false.
            try
            {
                // SubmitMethod steers CreateWlanSettingPjlCommand: SimpleWizard skips the channel
                // and enterprise entries and uses a different WLAN_ASSOCIATE value.
                submitData.SubmitMethod       = submitMethod;                                                        //送信方法
                submitData.WlanName           = apInfo.WlanName;                                                     //Wi-Fiネットワーク名
                submitData.WlanCommMode       = ObjaccConvertor.GetObjaccWlanCommModeValue(apInfo.WLanCommMode);     //通信モード
                submitData.WLanAuthMode       = ObjaccConvertor.GetObjaccWlanAuthValue(apInfo.WLanAuthModeDetail);   //認証(互換)情報
                submitData.WLanEncryptMode    = ObjaccConvertor.GetObjaccWlanEncValue(apInfo.WLanEncryptModeDetail); //暗号化(互換)情報
                // The IP method is always set to Auto, so no static address entries are sent for
                // these submissions. WlanNetworkKey is not set here and keeps whatever value it
                // had.
                submitData.TcpIpMethod        = TcpIpMethod.Auto;                                                    //IPアドレス取得方法
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Usb, ex.Message);
                return (false, submitData);
            }

            return (true, submitData);
        }

        /// <summary>
        /// WLAN AP情報から、カウンタースレッドへのパラメータ設定用変数に、設定を行う。
        /// </summary>
        /// <param name="pcWlanSettings">PC WLAN 設定情報</param>
        /// <returns>(true：成功, false：失敗, 戻り値情報)</returns>
        public static (bool, SubmitData) AddPcWlanSettingsToSubmitData(
            PcWlanSettings pcWlanSettings, SubmitData submitData)
        {
            try
            {
                // SubmitMethod is not touched here, unlike in AddApInfoToSubmitData, so it keeps
                // the caller's value.
                submitData.WlanName        = pcWlanSettings.Ssid;                                              // SSID
                // Infrastructure is fixed, so the ad hoc channel entry is never sent for these
                // settings.
                submitData.WlanCommMode    = WlanCommMode.Infrastructure;                                      // 通信モード        
                submitData.TcpIpMethod     = TcpIpMethod.Auto;                                                 // IPアドレス取得方法
                // The key is copied unchanged. For WEP, its length later picks the size and type
                // entries in CreateWlanSettingPjlCommand.
                submitData.WlanNetworkKey  = pcWlanSettings.Key;                                               // 暗号化キー

                // 認証(互換値)情報
                submitData.WLanAuthMode    = ObjaccConvertor.GetObjaccAuthValue(pcWlanSettings.Auth);
                // 暗号化(互換値)情報
                submitData.WLanEncryptMode = ObjaccConvertor.GetObjaccEncValue(pcWlanSettings.Enc);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Usb, ex.Message);
                return (false, submitData);
            }

            return (true, submitData);
        }

        /// <summary>
        /// 無線LANのレポートを取得する(機器が対応していない場合は，その旨のコードを返す)
        /// </summary>
        /// <param name="dev">デバイス情報</param>
        /// <returns>報告コード結果</returns>
        public static WlanReportCode GetWlanReport(DeviceData dev)
        {
            // InternalError is both the starting value and the answer for every failure below: a
            // bad status, a missing entry or failed parsing.
            WlanReportCode result = WlanReportCode.InternalError;

            Tuple<int, List<PjlData>> getResult = PjlUtil.Get(new List<PjlId>
            {
                PjlId.BrWlanRepTsCode
            }, dev);

            if (getResult.Item1 != 0)
            {
                Logger.Error(LogCategory.Usb, string.Format("Pjl get failed.(PJL id : BrWlanRepTsCode, error code : {0})", getResult.Item1));
                return result;
            }

            PjlData pjlData = getResult.Item2.FirstOrDefault();
            if (pjlData == null)
            {
                Logger.Error(LogCategory.Usb, string.Format("Pjl get failed.(PJL id : BrWlanRepTsCode, error code : {0})", getResult.Item1));
                return result;
            }

            var (analyzeSuccess, wlanReportType) = PjlAnalysis.AnalyzeWlanReportCode(pjlData);


            // If parsing fails, the range check below is skipped and InternalError is returned.
            if (!analyzeSuccess)
            {
                Logger.Error(LogCategory.Usb, "Pjl analysis failed.");
                return result;
            }
            result = (wlanReportType >= (int)WlanReportCode.RepTsCodeError2 && wlanReportType <= (int)WlanReportCode.RepTsCodeError6) ?
                (WlanReportCode)wlanReportType : WlanReportCode.InternalError; //レポートが2～6に含まれていない場合は、2(内部エラー)のレポートを返す

            // The raw parsed value is logged, so an out-of-range value still shows here even
            // though InternalError is returned.
            Logger.Debug(LogCategory.Usb, string.Format("WlanReportCode is {0}", wlanReportType));
            return result;
        }
    }
}
