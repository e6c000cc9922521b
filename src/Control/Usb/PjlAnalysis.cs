/*
 * Parses the text responses that a device returns for PJL object queries into status codes and
 * typed data. AnalyzeAvailableWlanPjlData splits a response into lines and checks the numeric
 * status on the second line. It then takes the label lines (LDEV, LCE, LAP) and the value lines
 * (VDEV, VCE, VAP), and SetSeparator turns each of them into Separator-delimited fields. The VDEV,
 * VCE and VAP analyzers pair labels with values by position and switch on the label to fill
 * DeviceData, CertInfo and ApInfo. The other public methods read a single integer, either from a
 * line tagged with an object id or from a fixed three-line layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WlanWizard.Lib.Common;
using WlanWizard.Lib.Common.Data.Certificate;
using WlanWizard.Lib.Common.Data.Device;
using WlanWizard.Lib.Common.Data.Pjl;
using static WlanWizard.Lib.Common.Data.Pjl.ObjaccValue;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Common.Logger;

namespace WlanWizard.Lib.Control.Usb
{
    /// <summary>
    /// Wireless network information class.
    /// </summary>
    public class PjlAnalysis
    {
        /// <summary>
        /// Placeholder that hides escaped commas ("$,") while plain commas are replaced, and is
        /// then turned back into a literal comma; any occurrence of it in the input also becomes a
        /// comma.
        /// </summary>
        private const string LabelComma = @"--LABEL-COMMA--";

        /// <summary>
        /// Field delimiter that SetSeparator puts in place of unescaped commas and that every
        /// analyzer splits on.
        /// </summary>
        private const string Separator = @"--SEPARATOR--";

        /// <summary>
        /// Analyzes the available wireless pjl data.
        /// </summary>
        /// <param name="pjl">pjl data.</param>
        /// <param name="dev">Device information.</param>
        /// <returns>
        /// result,
        /// APinfo,
        /// DeviceData
        /// </returns>
        public static (int, List<ApInfo>, DeviceData) AnalyzeAvailableWlanPjlData(PjlData pjl, DeviceData dev)
        {
            List<ApInfo> apInfoList = new List<ApInfo>();
            var resultDataList = new List<string>();

            Logger.Debug(LogCategory.Usb, "Available wireless network pjl data is below.\n" + pjl.ResultData);

            // ReadLine strips the CR/LF endings, so each entry is one response line without its
            // terminator; a null ResultData makes the StringReader constructor throw.
            var stringReader = new StringReader(pjl.ResultData);
            while (stringReader.Peek() > -1)
            {
                resultDataList.Add(stringReader.ReadLine());
            }

            // -99 is this method's generic failure code, used for empty, malformed or unparsable
            // responses.
            if (!resultDataList.Any())
            {
                Logger.Error(LogCategory.Usb, @"PJL data is empty.");
                return (-99, apInfoList, dev);
            }

            /*
            * "@PJL INFO OBJECT"
            * "Object","nid=OBJACC  [1.3.6.1.4.1.11.2.4.1.1.10]\r"
            * "version=010908b\r"
            * "called=prnsgvw\r"
            * "log=off\r"
            * "790406127\r"
            * "0\r"
            * "\f"
            */
            if (resultDataList.Count < 2 || !int.TryParse(resultDataList[1], out int result))
            {
                Logger.Error(LogCategory.Usb, @"Failed to analyze wireless network pjl data. Invalid pjl data.");
                return (-99, apInfoList, dev);
            }

            // The status on the second line decides the outcome. -2 (no wireless network found,
            // logged) and -1 are passed back unchanged, any other negative value becomes -99, and
            // zero or above continues parsing.
            switch (result)
            {
                // wlan settings not available
                case -2:
                    Logger.Error(LogCategory.Usb, @"Failed to find available wireless network.");
                    return (-2, apInfoList, dev);
                case -1:
                    return (-1, apInfoList, dev);
            }

            if (result < 0)
            {
                Logger.Error(LogCategory.Usb, @"Failed to analyze wireless network pjl data. Invalid pjl data.");
                return (-99, apInfoList, dev);
            }

            /*
            * "@BDC ECHO \" LDEV$,458970$,458971.1$,458971.2$,Auth$,458843$,459333\r"
            * "@BDC ECHO \" LCE$,459331$,459332\r"
            * "@BDC ECHO \" LAP$$,458848$$,459884$$,458850$$,458851$$,459713$$,458852$$,459714$$,458853$$,458854\r"
            * "@BDC ECHO \" VDEV,Vendor    $,Vendor WLAN-D$,XX00XX000000,FF:FF:FF:FF:FF:FF,FF,FF,1,2,0-2,3-7\r"
            * "@BDC ECHO \" VCE,0,-\r"
            * "@BDC ECHO \" VAP,,\r"
            * "@BDC ECHO \" READY\r"
            * 
            * 458970 = PJL_OBJID_WLAN_SEARCH_SUPPORT
            * 458971 = PJL_OBJID_WLAN_SEARCH_OUTPUT
            * 458843 = PJL_OBJID_WLAN_CERT_SUPPORT
            * 459333 = PJL_OBJID_WLAN_CERT_NUM
            * 459331 = PJL_OBJID_WLAN_CERT_INDEX
            * 459332 = PJL_OBJID_WLAN_CERT_NAME
            * 458848 = PJL_OBJID_WLAN_NWNAME
            * 459884 = PJL_OBJID_WLAN_AP_BAND
            * 458850 = PJL_OBJID_WLAN_COMM
            * 458851 = PJL_OBJID_WLAN_CH
            * 459713 = PJL_OBJID_WLAN_AUTH_MODE
            * 458852 = PJL_OBJID_WLAN_POWER
            * 459714 = PJL_OBJID_WLAN_ENCRYPT_MODE
            * 458853 = PJL_OBJID_WLAN_EAP_MODE
            * 458854 = PJL_OBJID_WLAN_EAP_ENC_MODE
            */
            var vdevDeviceIdList = SetSeparator(resultDataList.FirstOrDefault(x => x.StartsWith(@"LDEV")));
            // Like LDEV, only the first LCE, LAP and VDEV lines are used. A missing one becomes an
            // empty string, which fails the call for LDEV or VDEV but yields an empty list for LCE
            // or LAP.
            var ceDeviceIdList = SetSeparator(resultDataList.FirstOrDefault(x => x.StartsWith(@"LCE")));
            var apDeviceIdList = SetSeparator(resultDataList.FirstOrDefault(x => x.StartsWith(@"LAP")));
            var vdevDataList = SetSeparator(resultDataList.FirstOrDefault(x => x.StartsWith(@"VDEV")));
            // Every VCE and VAP line is kept, one per certificate or access point, and all of them
            // share the single label line.
            var ceValueList = resultDataList.Where(x => x.StartsWith(@"VCE")).Select(SetSeparator).ToList();
            var apValueList = resultDataList.Where(x => x.StartsWith(@"VAP")).Select(SetSeparator).ToList();

            /*
            * Analyzing VDEV line.
            * "@BDC ECHO \" LDEV$,458970$,458971.1$,458971.2$,Auth$,458843$,459333\r"
            * "@BDC ECHO \" VDEV,Vendor    $,Vendor WLAN-D$,XX00XX000000,FF:FF:FF:FF:FF:FF,FF,FF,1,2,0-2,3-7\r"
            */
            var (isSuccess, deviceData) = AnalyzeVdevLine(vdevDeviceIdList, vdevDataList, dev);
            // dev is replaced even on failure, so the returned device keeps whatever VDEV fields
            // were set before the failing one.
            dev = deviceData;
            if (!isSuccess)
            {
                Logger.Error(LogCategory.Usb, @"Failed to analyze VDEV line.");
                return (-99, apInfoList, dev);
            }

            /*
            * Analyzing VCE line.
            * "@BDC ECHO \" LCE$,459331$,459332\r"
            * "@BDC ECHO \" VCE,0,TestCert-1\r"
            */
            var (isCertSuccess, certInfoList) = AnalyzeVceLine(ceDeviceIdList, ceValueList);
            if (!isCertSuccess)
            {
                Logger.Error(LogCategory.Usb, @"Failed to analyze VCE line.");
                return (-99, apInfoList, dev);
            }

            // CertInfos is overwritten with the parsed list, which is empty when there is no LCE
            // line.
            dev.CertInfos = certInfoList;

            /*
            * Analyzing VAP line.
            * "@BDC ECHO \" LAP$$,458848$$,459884$$,458850$$,458851$$,459713$$,458852$$,459714$$,458853$$,458854\r"
            * "@BDC ECHO \" VAP,,\r"   ( SSID = ""/ACCESS POINT = 0 )
            * "@BDC ECHO \" VAP,TEST1$,TYPE$AP$,COMM$IBSS,CH$1,NULL$LA,POWER$2,ENC1$(null),AUTH$02020100,ENC2$02020200\r"
            * "@BDC ECHO \" VAP,TEST-SHARE SSID11$,ACCESS-POINT$03020000,COMM$INFRA,CH$46,NULL$CA,POWER$3,ENC1$WEP,AUTH$01000000,ENC2$03010102\r" (SSID = "TEST-SHARE SSID11" / ACCESS POINT = 3)
            */
            (var isApSuccess, apInfoList) = AnalyzeVapLine(apDeviceIdList, apValueList);
            if (!isApSuccess)
            {
                Logger.Error(LogCategory.Usb, @"Failed to analyze VAP line.");
                return (-99, apInfoList, dev);
            }

            // 0 means the device, certificate and access-point data were all parsed and validated.
            return (0, apInfoList, dev);
        }

        /// <summary>
        /// Analyzes the wireless network association result data.
        /// </summary>
        /// <param name="pjl">PjlData</param>
        /// <returns>
        /// bool result,
        /// WlanAssociateResult association result
        /// </returns>
        public static (bool, WlanAssociateResult) AnalyzeWlanAssociateResult(PjlData pjl)
        {
            Logger.Debug(LogCategory.Usb, "WlanAssociateResult PJL Data is below\n" + pjl.ResultData);
            // If no line carries this id, the -99 failure value is cast to the enum as well, so
            // callers must check the bool first.
            var (result, associateResult) = AnalyzePjlIntResponse(pjl, ObjaccId.WLAN_ASSOCIATE_RESULT);
            return (result, (WlanAssociateResult)associateResult);
        }

        /// <summary>
        /// Analyzes the Report result data.
        /// </summary>
        /// <param name="pjl">PjlData</param>
        /// <returns>
        /// bool result,
        /// int report code
        /// </returns>
        public static (bool, int) AnalyzeWlanReportCode(PjlData pjl)
        {
            Logger.Debug(LogCategory.Usb, "WlanReportCode PJL Data is below\n" + pjl.ResultData);
            // The same tagged-line lookup as the association result, for a different id; a value
            // that is not an integer throws from Convert.ToInt32 instead of returning false.
            return AnalyzePjlIntResponse(pjl, @"459619");
        }

        /// <summary>
        /// Analyzes the Wlan option data.
        /// </summary>
        /// <param name="pjl">PjlData</param>
        /// <returns>
        /// WlanOptionStatus
        /// </returns>
        public static WlanOptionStatus AnalyzeWlanOptionStatus(PjlData pjl)
        {
            Logger.Debug(LogCategory.Usb, "WlanOption PJL Data is below\n" + pjl.ResultData);
            /*
             * "@PJL INFO OBJECT"
             * "Object","nid=OBJACC  [1.3.6.1.4.1.11.2.4.1.1.10]\r"
             * "version=010908b\r"
             * "called=prnsgvw\r"
             * "log=off\r"
             * "790406127\r"
             * "0\r"
             * "\f"
             */
            var values = pjl.ResultData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Blank entries are dropped, so exactly three non-empty lines are required and the
            // middle one holds the status. For example, "X\r\n1\r\n\f" splits into X, 1 and a form
            // feed, giving Connected; any other count means NotSupported.
            if (values.Length != 3)
            {
                return WlanOptionStatus.NotSupported;
            }

            // Non-numeric text and values outside 0 to 2 also map to NotSupported.
            if (int.TryParse(values[1], out var result))
            {
                return result switch
                {
                    0 => WlanOptionStatus.Disconnected,
                    1 => WlanOptionStatus.Connected,
                    2 => WlanOptionStatus.BuiltIn,
                    _ => WlanOptionStatus.NotSupported,
                };
            }

            return WlanOptionStatus.NotSupported;
        }

        /// <summary>
        /// Returns the value from the first line that starts with a double quote, the id and a
        /// colon, reading the text between the first and second colon with quotes removed. For the
        /// line "ID:12" in quotes, Split(':')[1] is 12 plus a quote, which converts to 12. With no
        /// matching line the result is (false, -99), and a conversion exception is not caught here.
        /// </summary>
        private static (bool, int) AnalyzePjlIntResponse(PjlData pjl, string id)
        {
            var resultDataList = new List<string>();
            var stringReader = new StringReader(pjl.ResultData);

            while (stringReader.Peek() > -1)
            {
                resultDataList.Add(stringReader.ReadLine());
            }

            if (!resultDataList.Any())
            {
                Logger.Error(LogCategory.Usb, @"Invalid pjl data.");
                return (false, -99);
            }

            foreach (var i in resultDataList)
            {
                if (i.StartsWith($@"""{id}:"))
                {
                    var result = Convert.ToInt32(i.Split(':')[1].Replace("\"", string.Empty));
                    return (true, result);
                }
            }

            Logger.Error(LogCategory.Usb, @"Invalid pjl data.");
            return (false, -99);
        }

        /// <summary>
        /// Analyzes the VDEV line.
        /// </summary>
        /// <param name="devLabel">The dev label.</param>
        /// <param name="devValue">The dev value.</param>
        /// <param name="dev">DeviceData</param>
        /// <returns></returns>
        private static (bool, DeviceData) AnalyzeVdevLine(string devLabel, string devValue, DeviceData dev)
        {
            if (string.IsNullOrEmpty(devLabel) || string.IsNullOrEmpty(devValue))
            {
                Logger.Error(LogCategory.Usb, @"Device information is null or empty.");
                return (false, dev);
            }

            // Labels and values are paired by position, and Zip stops at the shorter list, so
            // extra fields are ignored. All stops at the first false, so fields after a failing
            // label stay unassigned. dev is filled as the pairs are read, and labels without a
            // case below are accepted unchanged.
            return (devLabel.Split(new[] { Separator }, StringSplitOptions.None).Zip(devValue.Split(new[] { Separator }, StringSplitOptions.None), (label, value) =>
            {
                switch (label)
                {
                    case ObjaccId.BR_MULTI_IFTCPIP_UPDATE_2:
                        /*
                        * "@BDC ECHO \" VDEV,Vendor    $,Vendor WLAN-D$,XX00XX000000,FF:FF:FF:FF:FF:FF,FF,FF,1,2,0-2,3-7\r"
                        */
                        dev.MacAddress = value;
                        break;
                    case ObjaccId.BRPS_W_LAN_CAPABILITY_AUTH_MODE_SUPPRTED:
                        // SetAuthSupport parses the value; if it returns false, the whole VDEV
                        // line fails and dev.AuthSupportInfo is left as it was.
                        var authSupportInfo = new AuthSupportInfo(value);
                        if (!authSupportInfo.SetAuthSupport())
                        {
                            return false;
                        }

                        dev.AuthSupportInfo = authSupportInfo;
                        break;
                    case ObjaccId.BR_CERTIFICATE_CA_CERT_NUM:
                        // SetCertNum returns false for a value it cannot use, which fails the VDEV
                        // line.
                        if (!dev.SetCertNum(value))
                        {
                            return false;
                        }

                        break;
                    case ObjaccId.BRPS_W_LAN_AVAILABLE_CHANNEL:
                        break;
                }

                return true;
            }).All(x => x), dev);
        }

        private static (bool, List<ApInfo>) AnalyzeVapLine(string apLabel, List<string> apValueList)
        {
            List<ApInfo> apInfoList = new List<ApInfo>();
            // With no LAP label line the result is a successful empty list, whatever VAP lines
            // exist.
            if (string.IsNullOrEmpty(apLabel))
            {
                return (true, apInfoList);
            }

            // Each VAP line becomes one ApInfo from its fields, paired by position with the
            // labels. A line in which any conversion throws is left out of the list instead of
            // failing the call.
            apInfoList = apValueList.Select(apVal =>
            {
                ApInfo apInfo = new ApInfo();
                return (apLabel.Split(new[] { Separator }, StringSplitOptions.None)
                    .Zip(apVal.Split(new[] { Separator }, StringSplitOptions.None), (label, value) => AnalyzeWirelessNetworkLine(label, value, apInfo))
                    .All(x => x), apInfo);
            }).ToList().Where(x => x.Item1).Select(x => x.apInfo).ToList();

            // Every kept entry needs a name and a positive comm mode, channel, power level, auth
            // and encrypt mode and their detail values. One bad entry fails the whole result,
            // though the list is still returned, and WlanBand is not checked.
            if (apInfoList.Any(apInfo => string.IsNullOrEmpty(apInfo.WlanName) ||
                                         apInfo.WLanCommMode <= 0 ||
                                         apInfo.WlanChannel <= 0 ||
                                         apInfo.WLanPowerLevel <= 0 ||
                                         apInfo.WLanAuthMode <= 0 ||
                                         apInfo.WLanEncryptMode <= 0 ||
                                         apInfo.WLanAuthModeDetail <= 0 ||
                                         apInfo.WLanEncryptModeDetail <= 0))
            {
                return (false, apInfoList);
            }

            return (true, apInfoList);
        }

        private static (bool, List<CertInfo>) AnalyzeVceLine(string ceLabel, List<string> ceValList)
        {
            List<CertInfo> certInfoList = new List<CertInfo>();
            // With no LCE label line the result is a successful empty list.
            if (string.IsNullOrEmpty(ceLabel))
            {
                return (true, certInfoList);
            }

            // Each VCE line yields one CertInfo. A line with a failing field is dropped, and the
            // method reports success regardless, so an unparsable certificate only shrinks the
            // list.
            certInfoList = ceValList.Select(ceVal =>
            {
                CertInfo certInfo = new CertInfo();
                return (ceLabel.Split(new[] { Separator }, StringSplitOptions.None)
                    .Zip(ceVal.Split(new[] { Separator }, StringSplitOptions.None), (label, value) => AnalyzeCertLine(label, value, certInfo))
                    .All(x => x), certInfo);
            }).ToList().Where(x => x.Item1).Select(x => x.certInfo).ToList();

            return (true, certInfoList);
        }

        private static bool AnalyzeCertLine(string label, string value, CertInfo cert)
        {
            try
            {
                // Exceptions from either conversion are logged and turned into false, which drops
                // this certificate in AnalyzeVceLine; other labels are ignored.
                switch (label)
                {
                    case ObjaccId.BR_CERTIFICATE_DEVICE_CERT_INFO_CERT_INDEX:
                        /*
                        * "@BDC ECHO \" LCE$,459331$,459332\r"
                        * "@BDC ECHO \" VCE,0,TestCert-1\r"
                        */
                        cert.CertIndex = Convert.ToInt32(value);
                        break;
                    case ObjaccId.BR_CERTIFICATE_DEVICE_CERT_INFO_CERT_NAME:
                        // The name is stored after StringUtil.ConvHexString2Utf8String converts
                        // it, not as received.
                        cert.CertName = StringUtil.ConvHexString2Utf8String(value);
                        break;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Usb, ex.Message);
                return false;
            }
        }

        private static bool AnalyzeWirelessNetworkLine(string label, string value, ApInfo apInfo)
        {
            try
            {
                // Numeric fields go through Convert.ToInt32, so text such as "abc" or an empty
                // field throws. The catch then returns false, which drops this access point;
                // unknown labels are ignored.
                switch (label)
                {
                    case ObjaccId.BRPS_AVAILABLE_W_LAN_NAME:
                        apInfo.WlanName = value;
                        break;
                    case ObjaccId.BRPS_AVAILABLE_W_LAN_BAND:
                        apInfo.WlanBand = Convert.ToInt32(value);
                        break;
                    case ObjaccId.BRPS_AVAILABLE_W_LAN_COMM_MODE:
                        apInfo.WLanCommMode = Convert.ToInt32(value);
                        break;
                    case ObjaccId.BRPS_AVAILABLE_W_LAN_CHANNEL:
                        apInfo.WlanChannel = Convert.ToInt32(value);
                        break;
                    case ObjaccId.BRPS_AVAILABLE_W_LAN_POWER_LEVEL:
                        apInfo.WLanPowerLevel = Convert.ToInt32(value);
                        break;
                    case ObjaccId.BRPS_AVAILABLE_W_LAN_AUTH_MODE:
                        apInfo.WLanAuthMode = Convert.ToInt32(value);
                        break;
                    case ObjaccId.BRPS_AVAILABLE_W_LAN_ENCRYPT_MODE:
                        apInfo.WLanEncryptMode = Convert.ToInt32(value);
                        break;
                    case ObjaccId.BRPS_AVAILABLE_W_LAN_AUTH_MODE_DETAIL:
                        apInfo.WLanAuthModeDetail = Convert.ToInt32(value);
                        break;
                    case ObjaccId.BRPS_AVAILABLE_W_LAN_ENCRYPT_MODE_DETAIL:
                        apInfo.WLanEncryptModeDetail = Convert.ToInt32(value);
                        break;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Usb, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Loops all separator.
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <returns>Converted input data.</returns>
        /// <remarks>
        /// This method change to separate label and value two pieces from one line.
        /// '--LABEL-COMMA--' is temporarily for ",'.
        /// </remarks>
        private static string SetSeparator(string input)
        {
            // A label or value line that was not found arrives as null and becomes empty, which
            // the analyzers treat as absent.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // Order matters: escaped commas are hidden first so the comma replacement skips them,
            // and "$$" collapses to "$" before commas become Separator. For example, "A$,B,C$$D"
            // becomes "A,B--SEPARATOR--C$D", which splits into "A,B" and "C$D". Because "$," is
            // handled first, "x$$,y" ends as the single field "x$,y".
            input = input.Replace(@"$,", LabelComma);
            input = input.Replace(@"$$", @"$");
            input = input.Replace(@",", Separator);
            input = input.Replace(LabelComma, @",");

            return input;
        }
    }
}
