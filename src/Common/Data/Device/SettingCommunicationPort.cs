/*
 * Lists the ports that device settings can use; NotChecked, at 0, is the default.
 */
namespace WlanWizard.Lib.Common.Data.Device
{
    public enum SettingCommunicationPort
    {
        NotChecked,
        PrintPort,
        PhoenixSettingPort,
        PhoenixDataPort,
    }
}
