/*
 * Tells whether settings come from the simple wizard or manual entry.
 */
namespace WlanWizard.Lib.Common.Data.Wlan
{
    public enum SubmitMethod
    {
        SimpleWizard,
        Manual,
    }
}
