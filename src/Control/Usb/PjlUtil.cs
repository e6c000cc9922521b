/*
 * Builds and exchanges printer PJL data over USB through PjlUsbWrapper. Get reads values for a
 * list of PJL ids, and the two Set overloads send either a single id or a prebuilt command buffer.
 * The two Create methods build wireless-LAN command buffers for the byte[] Set overload. Both
 * builders first collect id-to-value pairs in a dictionary, then ConvDictToPjlCommand renders them
 * into one string between PjlSendData's prefix and suffix, which is encoded to bytes. The settings
 * builder picks which ids to include from the SubmitData fields, and it logs a copy of the command
 * with key and password values masked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WlanWizard.Lib.Common;
using WlanWizard.Lib.Common.Data.Device;
using WlanWizard.Lib.Common.Data.Pjl;
using static WlanWizard.Lib.Common.Data.Pjl.ObjaccValue;
using static WlanWizard.Lib.Common.Data.Pjl.PjlIdContents;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Common.Logger;
using WlanWizard.Lib.Protocol;

namespace WlanWizard.Lib.Control.Usb
{
    /// <summary>
    /// PjlUtilの新規処理クラス
    /// </summary>
    public class PjlUtil
    {
        /// <summary>
        /// ログ出力時に値を伏せるPJLID(ネットワークキー, EAPパスワード)
        /// </summary>
        private static readonly string[] SecretPjlIds = { ObjaccId.WLAN_NETWORK_KEY_WEP, ObjaccId.WLAN_NETWORK_KEY, ObjaccId.WLAN_AUTH_USER_PASS };

        /// <summary>
        /// PJLの取得
        /// </summary>
        /// <param name="ids">PJLID</param>
        /// <param name="dev">デバイスデータ</param>
        /// <returns>PJreturnMessage</returns>
        public static Tuple<int, List<PjlData>> Get(List<PjlId> ids, DeviceData dev)
        {
            // string.Join renders each PjlId through its ToString, so the log shows the requested
            // ids. A null list throws here, before any device access.
            Logger.Debug(LogCategory.Usb, "Get PJL data (PJL Id : " + string.Join(", ", ids) + ")");
            // The third argument is passed through unchanged, and PjlUsbWrapper decides what it
            // means. Item1 is a status code, and only 0 is treated as success.
            Tuple<int, List<PjlData>> result = PjlUsbWrapper.GetCommandResponse(ids, dev, 30);
            // On a nonzero status the caller gets a new empty list instead of whatever Item2 held.
            // Callers such as WlanUtil can therefore call FirstOrDefault on Item2 without a null
            // check, and an empty list just means no data.
            if (result.Item1 != 0)
            {
                // 失敗
                return new Tuple<int, List<PjlData>>(result.Item1, new List<PjlData>());
            }
            else
            {
                // On success the wrapper's own list is handed back, repackaged in a new tuple with
                // the same status.
                return new Tuple<int, List<PjlData>>(result.Item1, result.Item2);
            }
        }

        /// <summary>
        /// PJLの設定
        /// <param name="pjl">pjlID</param>
        /// <param name="dev">デバイスデータ</param>
        /// <returns>PJreturnMessage</returns>
        /// </summary>
        public static int Set(PjlId pjl, DeviceData dev)
        {
            Logger.Debug(LogCategory.Usb, string.Format("Set PJL data (PJL Id : {0})", pjl));

            // The wrapper's status is returned unchanged. WlanUtil treats 0 as success and any
            // other value as an error code.
            return PjlUsbWrapper.SetCommand(pjl, dev);
        }

        /// <summary>
        /// PJLの設定
        /// </summary>
        /// <param name="sendCommand">sendCommand</param>
        /// <param name="dev">デバイスデータ</param>
        /// <returns>PJreturnMessage</returns>
        public static int Set(byte[] sendCommand, DeviceData dev)
        {
            //Set PJL data
            return PjlUsbWrapper.SetCommand(sendCommand, dev);
        }

        /// <summary>
        /// 無線LAN設定PJLのコマンド作成
        /// </summary>
        /// <param name="submitData">PJLパラメーター情報</param>
        /// <returns>作成したPJLデータ</returns>
        public static byte[] CreateWlanSettingPjlCommand(SubmitData submitData)
        {
            // Entries go in through Dictionary.Add, which throws on a repeated key, so each
            // ObjaccId may appear at most once on any path through this method. Every value must
            // also be non-null, because ConvDictToPjlCommand reads its Length.
            Dictionary<string, string> pjlSettingValues = new Dictionary<string, string>();

            // OBJBRWLANCNTLの設定値を格納
            // 接続結果(458867)
            // 初期値に戻す
            pjlSettingValues.Add(ObjaccId.WLAN_ASSOCIATE_RESULT, string.Format("{0}", (int)WlanAssociateResult.Initial));
            // 無線ON
            pjlSettingValues.Add(ObjaccId.MULTI_IF_INTERFACE_ENABLE_IMMEDIATE2, "1");
            // 無線が有効
            pjlSettingValues.Add(ObjaccId.MULTI_IF_INTERFACE_ENABLE_IMMEDIATE1, "0");

            // 無線BeginConnect
            pjlSettingValues.Add(ObjaccId.WLAN_MODE, "1");

            // OBJBRWLANの設定値を格納
            // SSID
            pjlSettingValues.Add(ObjaccId.WLAN_NAME, StringUtil.ConvAsciiString2Hex(submitData.WlanName));
            // 通信モード
            pjlSettingValues.Add(ObjaccId.WLAN_COMM_MODE, string.Format("{0}", (int)submitData.WlanCommMode));
            //チャネル
            if (submitData.WlanCommMode == WlanCommMode.Adhoc && submitData.SubmitMethod != SubmitMethod.SimpleWizard)
            {
                // The channel is sent only for ad hoc mode outside SimpleWizard. In infrastructure mode the
                // printer gets no channel entry at all.
                pjlSettingValues.Add(ObjaccId.WLAN_CHANNEL, string.Format("{0}", submitData.WlanChannel));
            }

            // AuthMode,WLanEncryptMode,WlanEapUserId,WlanEapPassword。認証方式毎の必要情報を格納
            if (WlanSettingUtil.IsEnterprise((int)submitData.WLanAuthMode) && submitData.SubmitMethod != SubmitMethod.SimpleWizard)
            {
                // 認証方式
                pjlSettingValues.Add(ObjaccId.WLAN_AUTH_MODE, string.Format("{0}", (int)submitData.WLanAuthMode));
                // 内部認証方式
                if (submitData.WLanInnerAuthMode != WlanInnerAuthMode.NoSet)
                {
                    // When the inner auth mode is NoSet, the entry is left out entirely rather
                    // than sent as a value.
                    pjlSettingValues.Add(ObjaccId.WLAN_INNER_AUTH_MODE, string.Format("{0}", (int)submitData.WLanInnerAuthMode));
                }
                // 暗号化方式
                pjlSettingValues.Add(ObjaccId.WLAN_ENCRYPT_MODE, string.Format("{0}", (int)submitData.WLanEncryptMode));
                // EAPユーザーID
                pjlSettingValues.Add(ObjaccId.WLAN_AUTH_USER_ID, StringUtil.ConvAsciiString2Hex(submitData.WLanEapUserId));
                // Inside the enterprise branch, the auth mode alone decides whether the password
                // entry is sent. The user id above is sent for every enterprise mode.
                if (WlanSettingUtil.IsNeedUserPassword((int)submitData.WLanAuthMode))
                {
                    // EAPパスワード
                    pjlSettingValues.Add(ObjaccId.WLAN_AUTH_USER_PASS, StringUtil.ConvAsciiString2Hex(submitData.WLanEapPassword));
                }
                // The auth mode also gates the certificate entries. The client certificate index
                // is added only when it is non-null, while the verification setting is always
                // added inside this block.
                if (WlanSettingUtil.IsNeedCertificateSetting((int)submitData.WLanAuthMode))
                {
                    // クライアント証明書のインデックス
                    if (submitData.WLanAuthClientCertIndex != null)
                    {
                        pjlSettingValues.Add(ObjaccId.WLAN_AUTH_CLIENT_CERT_INDEX, string.Format("{0}", submitData.WLanAuthClientCertIndex));
                    }
                    // サーバ証明書の検証
                    pjlSettingValues.Add(ObjaccId.WLAN_SERVER_CERT_VERIFICATION, string.Format("{0}", (int)submitData.WLanServerCertVerification));
                    // The server id is sent only for verification settings that IsNeedServerId
                    // accepts. Unlike the other text fields, it is encoded with ConvUtf82Hex
                    // rather than the ASCII converter.
                    if (WlanSettingUtil.IsNeedServerId((int)submitData.WLanServerCertVerification))
                    {
                        // 認証サーバのID
                        pjlSettingValues.Add(ObjaccId.WLAN_AUTH_SERVER_ID, StringUtil.ConvUtf82Hex(submitData.WLanAuthServerId));
                    }
                }
            }
            else
            {
                // 認証方式
                pjlSettingValues.Add(ObjaccId.WLAN_AUTH_MODE, string.Format("{0}", (int)submitData.WLanAuthMode));
                // 暗号化方式
                pjlSettingValues.Add(ObjaccId.WLAN_ENCRYPT_MODE, string.Format("{0}", (int)submitData.WLanEncryptMode));
                // SimpleWizard submissions land in this branch even with an enterprise auth mode, so they
                // never carry EAP user, password or certificate entries.
                if (submitData.WLanEncryptMode == WlanEncryptMode.Wep)
                {
                    // WlanKeyID
                    pjlSettingValues.Add(ObjaccId.WLAN_WEP_KEY_DEFAULT_INDEX, "1");

                    // Both values start at 0 and stay 0 when the key length matches none of the
                    // cases below. An 8-character key, for example, is still sent, with size and
                    // type entries of 0.
                    int formatType = 0;
                    int charType   = 0;

                    // The key length alone picks the size and the character form. 5 or 13
                    // characters are taken as ASCII for Size40 and Size104, and 10 or 26
                    // characters are taken as hex for the same two sizes, that is, two hex digits
                    // per ASCII character.
                    switch (submitData.WlanNetworkKey.Length)
                    {
                    case 5:
                        formatType = (int)WLanWepKeySize.Size40;
                        charType   = (int)WlanWepType.Ascii;
                        break;
                    case 10:
                        formatType = (int)WLanWepKeySize.Size40;
                        charType   = (int)WlanWepType.Hex;
                        break;
                    case 13:
                        formatType = (int)WLanWepKeySize.Size104;
                        charType   = (int)WlanWepType.Ascii;
                        break;
                    case 26:
                        formatType = (int)WLanWepKeySize.Size104;
                        charType   = (int)WlanWepType.Hex;
                        break;
                    default:
                        break;
                    }

                    // WlanNetworkKeyFormat
                    pjlSettingValues.Add(ObjaccId.WLAN_WEP_KEY_SIZE1, string.Format("{0}", formatType));

                    // The same charType value is tested just below, so the type entry sent always
                    // agrees with how the key value is encoded: dash-separated for hex,
                    // ConvAsciiString2Hex otherwise.
                    pjlSettingValues.Add(ObjaccId.WLAN_WEP_KEY_TYPE1, string.Format("{0}", charType));

                    // WlanNetworkKey
                    if (charType == (int)WlanWepType.Hex)
                    {
                        // 16進数
                        // 2文字ごとに"-"で区切って送信する。
                        //      ex)
                        //          "4142434445" -> "41-42-43-44-45"
                        //
                        List<string> work = new List<string>();
                        // Skip(i).Take(2) yields the pair that starts at index i, so a
                        // 10-character key gives five groups and a 26-character key gives
                        // thirteen.
                        for (int i=0; i < submitData.WlanNetworkKey.Length; i+=2)
                        {
                            work.Add(new string(submitData.WlanNetworkKey.Skip(i).Take(2).ToArray()));
                        }
                        // A 26-character key becomes 13 pairs joined by 12 dashes, 38 characters
                        // in all, which stays under the 95-character split limit in
                        // ConvDictToPjlCommand.
                        pjlSettingValues.Add(ObjaccId.WLAN_NETWORK_KEY_WEP, string.Join("-", work));
                    }
                    else
                    {
                        // ascii文字
                        pjlSettingValues.Add(ObjaccId.WLAN_NETWORK_KEY_WEP, StringUtil.ConvAsciiString2Hex(submitData.WlanNetworkKey) ?? "");
                    }
                }
                else if (submitData.WLanEncryptMode == WlanEncryptMode.Tkip ||
                         submitData.WLanEncryptMode == WlanEncryptMode.Aes  ||
                         submitData.WLanEncryptMode == WlanEncryptMode.TkipAes)
                {
                    // WlanNetworkKey
                    pjlSettingValues.Add(ObjaccId.WLAN_NETWORK_KEY, StringUtil.ConvAsciiString2Hex(submitData.WlanNetworkKey));
                }
            }
            // TcpIpMethod
            pjlSettingValues.Add(ObjaccId.TCP_IP_METHOD2, string.Format("{0}", (int)submitData.TcpIpMethod));
            // Address, mask and gateway are sent only for Static. For any other method, only the
            // method value itself is sent.
            if (submitData.TcpIpMethod == TcpIpMethod.Static)
            {
                // TcpIpAddress
                pjlSettingValues.Add(ObjaccId.BR_MULTI_IF_TCP_IP_ADDRESS2, StringUtil.ConvStrIpAddressToHexAddress(submitData.TcpIpAddress));
                // TcpIpSubnetMask
                pjlSettingValues.Add(ObjaccId.BR_MULTI_IF_TCP_IP_SUBNET_MASK, StringUtil.ConvStrIpAddressToHexAddress(submitData.TcpIpSubnetMask));
                // TcpIpGateway
                pjlSettingValues.Add(ObjaccId.BR_MULTI_IF_TCP_IP_GATEWAY, StringUtil.ConvStrIpAddressToHexAddress(submitData.TcpIpGateway));
            }
            // TcpIpUpdate2
            pjlSettingValues.Add(ObjaccId.TCP_IP_UPDATE2, submitData.TcpIpUpdate2 ?? "");

            // OBJBRWLANCNTLの設定値を格納

            if (submitData.SubmitMethod == SubmitMethod.SimpleWizard)
            {
                // CheckConnect
                pjlSettingValues.Add(ObjaccId.WLAN_ASSOCIATE, string.Format("{0}", (int)WlanAssociate.SimpleWizard2));
            }
            else
            {
                // BeginConfigure
                pjlSettingValues.Add(ObjaccId.WLAN_ASSOCIATE, string.Format("{0}", (int)WlanAssociate.Associate));
            }

            // Dictionaryの無線LAN設定PJLをbyte[]に変換する
            string pjlSettingCommands                  = ConvDictToPjlCommand(pjlSettingValues);
            // キーやパスワードはログに出力しない
            Dictionary<string, string> pjlLogValues    = pjlSettingValues.ToDictionary(kvp => kvp.Key, kvp => SecretPjlIds.Contains(kvp.Key) ? "********" : kvp.Value);
            // The masked copy goes through the same converter, so the log matches the sent command
            // except for the replaced values. A secret long enough to be split into two lines when
            // sent appears as one masked line here.
            Logger.Debug(LogCategory.Usb, "Send PJL Data is below\n" + ConvDictToPjlCommand(pjlLogValues));

            // The finished string is encoded with Utf8String2Byte. WlanUtil passes this array to
            // the byte[] overload of Set.
            return StringUtil.Utf8String2Byte(pjlSettingCommands);
        }

        /// <summary>
        /// 無線LAN OFF有線LAN ONのPJLデータを作成する
        /// </summary>
        /// <returns>送信用のPJLデータ</returns>
        public static byte[] CreateWlanOffLanOnPjlCommand()
        {
            // Only the two interface-enable entries are sent, holding the opposite values to those
            // CreateWlanSettingPjlCommand uses. No association or TCP/IP entries are included.
            Dictionary<string, string> pjlSettingValues = new Dictionary<string, string>();

            // OBJBRWLANCNTLの設定値を格納
            // 無線OFF
            pjlSettingValues.Add(ObjaccId.MULTI_IF_INTERFACE_ENABLE_IMMEDIATE2, "0");
            // WLANプロトコールの無効化
            pjlSettingValues.Add(ObjaccId.MULTI_IF_INTERFACE_ENABLE_IMMEDIATE1, "1");

            // Dictionaryの無線LAN設定PJLをbyte[]に変換する
            string pjlSettingCommands = ConvDictToPjlCommand(pjlSettingValues);
            // No masking is needed here, because neither entry carries a key or password.
            Logger.Debug(LogCategory.Usb, "Send PJL Data is below\n" + pjlSettingCommands);
            return StringUtil.Utf8String2Byte(pjlSettingCommands);
        }

        /// <summary>
        /// 無線LAN設定PJLの設定値情報のDictionaryをコマンド仕様の文字列に変換する
        /// </summary>
        /// <param name="dict">無線LAN設定PJLの設定値情報</param>
        /// <returns>無線LAN設定PJLの文字列</returns>
        private static string ConvDictToPjlCommand(Dictionary<string, string> dict)
        {
            // ユニバーサルイジェクションコマンドと@PJLコマンドから始める
            string pjlCommand = PjlSendData.PjlStrPrefix;
            // Each entry becomes one or two lines of the form @PJL DEFAULT OBJBRNET="id:value",
            // each preceded by CRLF, in the dictionary's enumeration order.
            foreach (KeyValuePair<string, string> kvp in dict)
            {
                string pjlId      = kvp.Key;
                string pjlContent = kvp.Value;
                // A value of up to 95 characters goes out as a single line. A longer value is
                // split into two lines under the same id, and the second part takes at most 96
                // characters. For example, a 120-character value gives a first line with
                // characters 0–94 followed by "=", then a second line with "=" followed by
                // characters 95–119.
                if (pjlContent.Length <= 95)
                {
                    pjlCommand = pjlCommand + "\r\n@PJL DEFAULT OBJBRNET=\"" + pjlId + ":" + pjlContent + "\"";
                }
                else
                {
                    // 値が95文字を超える場合は95文字目で区切る。
                    //      区切った後の余り文字は、"="を先頭につけて再度送信する
                    // 初回送信分の処理
                    string firstPjlContent = pjlContent.Substring(0, 95) + "=";

                    // 初回送信
                    pjlCommand = pjlCommand + "\r\n@PJL DEFAULT OBJBRNET=\"" + pjlId + ":" + firstPjlContent + "\"";

                    // 2回目送信文の処理
                    string secondPjlContent = "=" + pjlContent.Substring(95, Math.Min(pjlContent.Length - 95, 96));

                    // 2回目送信
                    pjlCommand = pjlCommand + "\r\n@PJL DEFAULT OBJBRNET=\"" + pjlId + ":" + secondPjlContent + "\"";
                }
            }
            // The suffix is appended once after all entries, so an empty dictionary still yields
            // the prefix followed by the suffix.
            pjlCommand += PjlSendData.PjlStrSuffix;


            return pjlCommand;
        }
    }
}
