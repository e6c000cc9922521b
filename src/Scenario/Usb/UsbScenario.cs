/*
 * Wraps USB-side helpers (DiscoverUsb, WlanUtil, DriverController) in static async methods. Most
 * methods log start and end under the Usb category and turn exceptions into failure values instead
 * of throwing. The integer results share one convention: 0 is success, -1 is an error or
 * exception, -2 means the device's WLAN option reports Disconnected, and -3 means association
 * failed and a device report code is attached. Blocking helper calls are moved onto thread-pool
 * threads with Task.Run. InstallDriver has no catch block and no logging, so its exceptions reach
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WlanWizard.Lib.Common.Data.Config;
using WlanWizard.Lib.Common.Data.Device;
using WlanWizard.Lib.Common.Data.Pjl;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Common.Logger;
using WlanWizard.Lib.Control.Usb;
using ObjaccValue = WlanWizard.Lib.Common.Data.Pjl.ObjaccValue;

/// <summary>
/// USB シナリオ実行用クラスを提供します。
/// </summary>
namespace WlanWizard.Lib.Scenario.Usb
{
    /// <summary>
    /// USB シナリオ実行用クラスです。
    /// </summary>
    public class UsbScenario
    {
        /// <summary>
        /// USB デバイスの検索を行います。
        /// </summary>
        /// <returns>処理結果</returns>
        /// <param name="vendorId">Vendor ID</param>
        public static async Task<List<DeviceData>> DiscoverUsbDeviceAsync(string vendorId)
        {
            // Any exception yields an empty list, and the finally block logs the end on every
            // path.
            try
            {
                Logger.Inform(LogCategory.Usb, $"Start {nameof(DiscoverUsbDeviceAsync)}");
                var devices = new List<DeviceData>();
                // The callback is invoked for each device the search reports; the Contains check
                // drops repeats, as judged by DeviceData's equality.
                await DiscoverUsb.SearchUsbDevicesWoDriverAsync(device =>
                {
                    if (!devices.Contains(device))
                    {
                        devices.Add(device);
                    }
                }, vendorId).ConfigureAwait(false);
                // ConfigureAwait(false) lets the continuation run without returning to the
                // caller's context.
                return devices;
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Usb, e.Message);
                // A fresh empty list is returned, so devices collected before the exception are
                // discarded.
                return new List<DeviceData>();
            }
            finally
            {
                Logger.Inform(LogCategory.Usb, $"End {nameof(DiscoverUsbDeviceAsync)}");
            }
        }

        /// <summary>
        /// 機器に対して検出可能な接続先情報の取得を行います。
        /// </summary>
        /// <param name="dev">接続デバイス情報</param>
        /// <returns>処理結果</returns>
        public static async Task<(int, List<ApInfo>, DeviceData)> SearchAvailableWirelessNetworkInfosAsync(DeviceData dev)
        {
            try
            {
                Logger.Inform(LogCategory.Usb, $"Start {nameof(SearchAvailableWirelessNetworkInfosAsync)}");

                // The option status is checked before scanning so a disconnected WLAN option is
                // reported as -2, separate from the -1 used for exceptions.
                if (WlanUtil.ConfirmWlanOptionStatus(dev) == ObjaccValue.WlanOptionStatus.Disconnected)
                {
                    return (-2, new List<ApInfo>(), dev);
                }

                // The helper's tuple is passed through unchanged, including its own result code
                // and device data.
                return await WlanUtil.GetWirelessNetworkInfos(dev).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Usb, e.Message);
                // The device passed in is returned as is, with an empty network list.
                return (-1, new List<ApInfo>(), dev);
            }
            finally
            {
                Logger.Inform(LogCategory.Usb, $"End {nameof(SearchAvailableWirelessNetworkInfosAsync)}");
            }
        }

        /// <summary>
        /// 無線ネットワーク設定の設定送信を行います。
        /// </summary>
        /// <param name="dev">接続デバイス情報</param>
        /// <param name="submitData">無線ネットワーク設定</param>
        /// <returns>処理結果</returns>
        public static async Task<(int, ObjaccValue.WlanReportCode)> SubmitWirelessNetworkSettingsAsync(DeviceData dev, SubmitData submitData)
        {
            try
            {
                Logger.Inform(LogCategory.Usb, $"Start {nameof(SubmitWirelessNetworkSettingsAsync)}");

                // The whole exchange with the device runs on a thread-pool thread because the
                // WlanUtil calls it makes are synchronous.
                return await Task.Run(() =>
                {
                    if (WlanUtil.ConfirmWlanOptionStatus(dev) == ObjaccValue.WlanOptionStatus.Disconnected)
                    {
                        return (-2, ObjaccValue.WlanReportCode.None);
                    }

                    ObjaccValue.WlanAssociateResult result;
                    // The association outcome comes back through the out parameter.
                    WlanUtil.SubmitWirelessNetworkSettings(dev, submitData, out result);
                    // Only LinkOk counts as success (0); every other outcome goes on to fetch the
                    // device's report.
                    if (result == ObjaccValue.WlanAssociateResult.LinkOk)
                    {
                        return (0, ObjaccValue.WlanReportCode.None);
                    }
                    var report = WlanUtil.GetWlanReport(dev);
                    // An InternalError report is returned as -1 with report None, like an
                    // exception, instead of as -3.
                    if (report == ObjaccValue.WlanReportCode.InternalError)
                    {
                        return (-1, ObjaccValue.WlanReportCode.None);
                    }
                    // For non-manual submissions the device is switched back to WLAN off and wired
                    // LAN on before the failure is reported; if that switch fails the result is -1
                    // instead of -3, and manual submissions skip the switch.
                    if (submitData.SubmitMethod != SubmitMethod.Manual &&
                        !WlanUtil.SetWlanOffWiredLanOn(dev))
                    {
                        return (-1, ObjaccValue.WlanReportCode.None);
                    }
                    // -3 carries the device's report code so the caller can show why association
                    // failed.
                    return (-3, report);
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Usb, e.Message);
                return (-1, ObjaccValue.WlanReportCode.None);
            }
            finally
            {
                Logger.Inform(LogCategory.Usb, $"End {nameof(SubmitWirelessNetworkSettingsAsync)}");
            }
        }

        /// <summary>
        /// 接続先情報を無線ネットワーク設定に追加を行います。
        /// </summary>
        /// <param name="apInfo">接続先情報</param>
        /// <param name="submitData">無線ネットワーク設定</param>
        /// <param name="submitMethod">自動（ボタン押下）か、SimpleWizarの場合にSubmitMethod.SimpleWizardを指定。手動の場合はSubmitMethod.Manualを指定。</param>
        /// <returns>処理結果</returns>
        public static (bool, SubmitData) AddApInfoToSubmitData(ApInfo apInfo, SubmitData submitData, SubmitMethod submitMethod = SubmitMethod.SimpleWizard)
        {
            try
            {
                Logger.Inform(LogCategory.Usb, $"Start AddApInfoToSubmitDataAsync");

                // WlanUtil's tuple is returned directly; on an exception the submitData that was
                // passed in is returned with false.
                return WlanUtil.AddApInfoToSubmitData(apInfo, submitData, submitMethod);
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Usb, e.Message);
                return (false, submitData);
            }
            finally
            {
                Logger.Inform(LogCategory.Usb, $"End AddApInfoToSubmitDataAsync");
            }
        }

        /// <summary>
        /// PCの無線ネットワーク設定を無線ネットワーク設定に追加を行います。
        /// </summary>
        /// <param name="dev">接続デバイス情報</param>
        /// <param name="pcWlanSettings">PCの無線ネットワーク設定</param>
        /// <param name="submitData">無線ネットワーク設定</param>
        /// <returns>処理結果</returns>
        public static async Task<(bool, SubmitData)> AddPcWlanSettingsToSubmitDataAsync(DeviceData dev, PcWlanSettings pcWlanSettings, SubmitData submitData)
        {
            try
            {
                Logger.Inform(LogCategory.Usb, $"Start {nameof(AddPcWlanSettingsToSubmitDataAsync)}");

                // The merge runs on a thread-pool thread; on an exception the submitData that was
                // passed in comes back with false.
                return await Task.Run(() =>
                {
                    return WlanUtil.AddPcWlanSettingsToSubmitData(pcWlanSettings, submitData);
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Usb, e.Message);
                return (false, submitData);
            }
            finally
            {
                Logger.Inform(LogCategory.Usb, $"End {nameof(AddPcWlanSettingsToSubmitDataAsync)}");
            }
        }

        /// <summary>
        /// ドライバのインストールを行います。
        /// </summary>
        /// <param name="config">ドライバ設定</param>
        /// <returns>処理結果</returns>
        public static async Task<bool> InstallDriver(DriverConfig config)
        {
            // Unlike the other methods there is no catch here, so an exception from DoInstall
            // reaches the awaiting caller.
            return await Task.Run(() =>
            {
                return DriverController.DoInstall(config);
            });
        }
    }
}
