/*
 * Holds the fixed name of the application's INI settings file.
 */
namespace WlanWizard.Lib.Common.Data.App
{
    public class AppInfo
    {
        public const string INI_FILE_NAME = "WlanWiz.ini";
    }
}
