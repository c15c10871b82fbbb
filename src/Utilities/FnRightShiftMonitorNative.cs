using GarneVel.CleanYourDevice.Utilities.Registry;

namespace GarneVel.CleanYourDevice.Utilities
{
    public partial class FnRightShiftMonitor
    {
        private const long HKEY_CLASSES_ROOT = RegistryNative.HKEY_CLASSES_ROOT;
        private const long HKEY_CURRENT_USER = RegistryNative.HKEY_CURRENT_USER;
        private const long HKEY_LOCAL_MACHINE = RegistryNative.HKEY_LOCAL_MACHINE;
        private const long HKEY_USERS = RegistryNative.HKEY_USERS;
        private const long HKEY_PERFORMANCE_DATA = RegistryNative.HKEY_PERFORMANCE_DATA;
        private const long HKEY_CURRENT_CONFIG = RegistryNative.HKEY_CURRENT_CONFIG;

        private void Monitor()
        {
            RegistryNative.Watch(RegistryKey, KeyPath, Name, RKey, () => IsAlive, false,
                value => RegistryChanged?.Invoke(this, new RegistryChangeEventArgs(value)));
        }
    }
}
