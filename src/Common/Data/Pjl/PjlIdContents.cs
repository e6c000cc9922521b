/*
 * Maps each PjlId to a two-part PJL command, a verb plus its argument, and turns that pair into
 * the bytes to send. GetPjlCommandBytes and CanGetUnsupported both go through GetPjlCommand, which
 * reads the static table Id2PjlDict.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WlanWizard.Lib.Common.Data.Pjl
{
    public class PjlIdContents
    {
        /// <summary>
        /// pjlIdに応じたコマンド取得
        /// </summary>
        /// <param name="pjlId"></param>
        /// <returns></returns>
        public static byte[] GetPjlCommandBytes(PjlId pjlId)
        {
            // For example, WlanOption gives "DINQUIRE" and "WLANOPTION", sent as UTF-8 "DINQUIRE
            // WLANOPTION" between PjlPrefix and PjlSuffix. A list of any other length returns
            // null, though every table entry has two items.
            var command = GetPjlCommand(pjlId);
            if (command.Count != 2) return null;
            return PjlSendData.PjlPrefix
            .Concat(Encoding.UTF8.GetBytes(command[0] + " "))
            .Concat(Encoding.UTF8.GetBytes(command[1]))
            .Concat(PjlSendData.PjlSuffix)
            .ToArray();
        }

        public static List<string> GetPjlCommand(PjlId id)
        {
            // The dictionary indexer throws KeyNotFoundException for an id missing from the table,
            // so each new PjlId member needs an entry.
            return Id2PjlDict[id];
        }

        public static bool CanGetUnsupported(PjlId pjlId)
        {
            var command = GetPjlCommand(pjlId);
            if (command.Count != 2) return false;
            // Returns true only for the SET and DEFAULT verbs. In the table those are
            // AvailableWLanScan, WLanAssociateResult and BrWlanRepTsCode, while INFO and DINQUIRE
            // give false.
            return command[0] == "SET" || command[0] == "DEFAULT";
        }

        public enum PjlId
        {
            AvailableWLanScan,
            AvailableWLan,
            WLanAssociateResult,
            BrWlanRepTsCode,
            WlanOption,
        }

        private static readonly Dictionary<PjlId, List<string>> Id2PjlDict = new Dictionary<PjlId, List<string>>
        {
            {
                PjlId.AvailableWLanScan, new List<string> { "DEFAULT", "OBJBRNET=\"458845:31-3a\"" }
            },
            {
                PjlId.AvailableWLan, new List<string> { "INFO", "AVAILABLEWLAN" }
            },
            {
                PjlId.WLanAssociateResult,  new List<string> {  "DEFAULT", "OBJBRNET=\"458867\"\r\n@PJL INQUIRE OBJBRNET\r\n", }
            },
            {
                PjlId.BrWlanRepTsCode, new List<string> { "DEFAULT", "OBJBRNET=\"459619\"\r\n@PJL INQUIRE OBJBRNET\r\n" }
            },
            {
                PjlId.WlanOption, new List<string> { "DINQUIRE", "WLANOPTION" }
            },
        };
    }
}
