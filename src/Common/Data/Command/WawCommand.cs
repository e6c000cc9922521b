/*
 * Defines a JSON message that carries a command, its result and the wireless SSID, key,
 * authentication and encryption text under short lower-case keys.
 */
using Newtonsoft.Json;

namespace WlanWizard.Lib.Common.Data.Command
{
    public class WawCommand
    {
        [JsonProperty("command")]
        public Command Command { get; set; }
        [JsonProperty("result")]
        public WawResult Result { get; set; }
        [JsonProperty("ssid")]
        public string Ssid { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("auth")]
        public string Auth { get; set; }
        [JsonProperty("enc")]
        public string Enc { get; set; }
    }

    /// <summary>
    /// Json.NET writes enums as numbers by default, so these members go out as 0 to 4 by position,
    /// and reordering them changes what the message carries.
    /// </summary>
    public enum Command
    {
        /// <summary>
        /// 初回起動
        /// </summary>
        FirstSetup,
        /// <summary>
        /// ユーザー起動
        /// </summary>
        UserSetup,
        /// <summary>
        /// 送信
        /// </summary>
        SendWlanSettings,
        /// <summary>
        /// 終了
        /// </summary>
        Exit,
        /// <summary>
        /// ユーザー起動の取り消し
        /// </summary>
        UserSetupCancel,
    }

    public enum WawResult
    {
        Success,
        Failed,
        Canceled,
    }
}
