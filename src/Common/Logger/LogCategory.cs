/*
 * Lists the categories a log entry can be filed under.
 */
namespace WlanWizard.Lib.Common.Logger
{
    public enum LogCategory
    {
        Basic,
        Waw3,
        Usb,
        Panel,
    }
}
