using GarneVel.CleanYourDevice.Utilities.Registry;
using System.Threading;

namespace GarneVel.CleanYourDevice.Utilities
{
    public partial class LaunchAgainMonitor
    {
        private const long HKEY_CLASSES_ROOT = RegistryNative.HKEY_CLASSES_ROOT;
        private const long HKEY_CURRENT_USER = RegistryNative.HKEY_CURRENT_USER;
        private const long HKEY_LOCAL_MACHINE = RegistryNative.HKEY_LOCAL_MACHINE;
        private const long HKEY_USERS = RegistryNative.HKEY_USERS;
        private const long HKEY_PERFORMANCE_DATA = RegistryNative.HKEY_PERFORMANCE_DATA;
        private const long HKEY_CURRENT_CONFIG = RegistryNative.HKEY_CURRENT_CONFIG;

        /// <summary>
        /// Only a new "Again" value is reported: each launch writes a unique timestamped value,
        /// while StartTime/StopTime writes to the same key must not count as a launch. The loop
        /// also ends once StartMonitor has replaced this thread.
        /// </summary>
        private void Monitor()
        {
            Thread self = Thread.CurrentThread;
            RegistryNative.Watch(RegistryKey, KeyPath, Name, RKey, () => IsAlive && thread == self, true,
                value => RegistryChanged?.Invoke(this, new RegistryChangeEventArgs(value)));
        }
    }
}
