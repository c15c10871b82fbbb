using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GarneVel.CleanYourDevice.Utilities.Registry
{
    internal static class RegistryNative
    {
        internal const long HKEY_CLASSES_ROOT = 0x80000000;
        internal const long HKEY_CURRENT_USER = 0x80000001;
        internal const long HKEY_LOCAL_MACHINE = 0x80000002;
        internal const long HKEY_USERS = 0x80000003;
        internal const long HKEY_PERFORMANCE_DATA = 0x80000004;
        internal const long HKEY_CURRENT_CONFIG = 0x80000005;

        private const int KEY_QUERY_VALUE_NOTIFY = 0x0011;
        private const int REG_NOTIFY_CHANGE_LAST_SET = 0x0004;

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyExW", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool bWatchSubtree, int dwNotifyFilter, SafeWaitHandle hEvent, bool fAsynchronous);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// Runs until isAlive() returns false; a missing key is retried every second. The watch is
        /// re-armed before the value is read, so no write is missed. onlyNewValue reports only a
        /// value that differs from the last one seen (the first baseline is the value at start),
        /// otherwise every change on the key is reported. A missing value is never reported.
        /// </summary>
        internal static void Watch(long hive, string keyPath, string name, RegistryKey rKey, Func<bool> isAlive, bool onlyNewValue, Action<object> changed)
        {
            IntPtr hKey = IntPtr.Zero;
            try
            {
                using (AutoResetEvent signal = new AutoResetEvent(false))
                {
                    object last = ReadValue(rKey, keyPath, name);
                    bool signalled = false;
                    while (isAlive())
                    {
                        if (hKey == IntPtr.Zero && RegOpenKeyEx(new IntPtr(unchecked((int)hive)), keyPath, 0, KEY_QUERY_VALUE_NOTIFY, out hKey) != 0)
                        {
                            hKey = IntPtr.Zero;
                            Thread.Sleep(1000);
                            continue;
                        }
                        if (RegNotifyChangeKeyValue(hKey, false, REG_NOTIFY_CHANGE_LAST_SET, signal.SafeWaitHandle, true) != 0)
                        {
                            // Typically the key was deleted; reopen it once it is back.
                            RegCloseKey(hKey);
                            hKey = IntPtr.Zero;
                            Thread.Sleep(1000);
                            continue;
                        }
                        if (signalled || onlyNewValue)
                        {
                            object value = ReadValue(rKey, keyPath, name);
                            if (value != null && !(onlyNewValue && Equals(value, last)))
                            {
                                changed(value);
                            }
                            last = value;
                        }
                        signalled = false;
                        while (isAlive() && !signalled)
                        {
                            signalled = signal.WaitOne(500);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Log($"Exception at registry monitor {keyPath}\\{name} - {ex.Message}", Logger.Level.Error);
            }
            finally
            {
                if (hKey != IntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
        }

        private static object ReadValue(RegistryKey rKey, string keyPath, string name)
        {
            using (RegistryKey key = rKey.OpenSubKey(keyPath))
            {
                return key?.GetValue(name);
            }
        }
    }
}
