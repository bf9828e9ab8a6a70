/*
 * Binds UwpPackageHelper's install check and launch to the single package family name held in
 * _mirivoUwpName.
 */
namespace MIRIVO.Bg.BiosWmiEventHandler
{
    public static class MirivoLaunchHelper
    {
        internal const string _mirivoUwpName = "AD2F1837.HPThermalControl";
        public static bool IsInstalled()
        {
            return UwpPackageHelper.IsInstalled(_mirivoUwpName);
        }

        public static bool Launch()
        {
            return UwpPackageHelper.Launch(_mirivoUwpName);
        }
    }
}
