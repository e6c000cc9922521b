using System;
using WlanWizard.Lib.Common.Data.Device;
using WlanWizard.Lib.Common.Data.Pjl;
using WlanWizard.Lib.Common.Data.Wlan;
using WlanWizard.Lib.Common.Logger;
using WlanWizard.Lib.Control.Usb;


/// <summary>
/// BRLM プロトコルの呼び出しを行うクラスを含む名前空間です。
/// </summary>
namespace WlanWizard.Lib.Protocol
{
    /// <summary>
    /// BRLM プロトコルの呼び出しを行うクラスです。
    /// </summary>
    public class Brlm03aCaller
    {
        /// <summary>
        /// 成功（複数FF受信）のコード
        /// </summary>
        public const Int32 SuccessMultiFf = 1;

        /// <summary>
        /// 成功（正常受信終了）のコード
        /// </summary>
        public const Int32 Success = 0;

        /// <summary>
        /// 失敗のコード
        /// </summary>
        public const Int32 ErrBrOpenLmPrinter = -1;

        /// <summary>
        /// 失敗のコード
        /// </summary>
        public const Int32 ErrBrGetLmPort = -2;

        /// <summary>
        /// 失敗のコード
        /// </summary>
        public const Int32 ErrBrReadPort = -3;

        /// <summary>
        /// 失敗のコード
        /// </summary>
        public const Int32 ErrTimeout = -5;
    }
}
