using GarneVel.CleanYourDevice.Utilities.Registry;
using System.Threading;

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

        /// <summary>
        /// Every change notification on the key is reported, because the driver may write the
        /// same Type13 value again for each key press. The loop also ends once StartMonitor has
        /// replaced this thread, so a quick Stop/Start never leaves two watchers.
        /// </summary>
        private void Monitor()
        {
            Thread self = Thread.CurrentThread;
            RegistryNative.Watch(RegistryKey, KeyPath, Name, RKey, () => IsAlive && thread == self, false,
                value => RegistryChanged?.Invoke(this, new RegistryChangeEventArgs(value)));
        }
    }
}
