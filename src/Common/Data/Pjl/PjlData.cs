/*
 * Holds one PJL request's id, fixed at construction, and its result as text, hex text and bytes;
 * the text starts empty.
 */
namespace WlanWizard.Lib.Common.Data.Pjl
{
    public class PjlData
    {
        public PjlIdContents.PjlId ContentsId { get; }
        public string ResultData { get; set; }
        public string ResultHexData { get; set; }
        public byte[] ResultByteData { get; set; }

        public PjlData(PjlIdContents.PjlId id)
        {
            ContentsId = id;
            ResultData = string.Empty;
        }
    }
}
