/*
 * Holds one certificate entry: its numeric index and its name.
 */
namespace WlanWizard.Lib.Common.Data.Certificate
{
    public class CertInfo
    {
        public int CertIndex { get; set; }
        public string CertName { get; set; }
    }
}
