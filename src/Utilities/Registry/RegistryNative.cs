using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

namespace GarneVel.CleanYourDevice.Utilities.Registry
{
    /// <summary>
    /// Native registry calls and the watch loop shared by the registry monitors.
    /// </summary>
    internal static class RegistryNative
    {
        internal const long HKEY_CLASSES_ROOT = 0x80000000;
        internal const long HKEY_CURRENT_USER = 0x80000001;
        internal const long HKEY_LOCAL_MACHINE = 0x80000002;
        internal const long HKEY_USERS = 0x80000003;
        internal const long HKEY_PERFORMANCE_DATA = 0x80000004;
        internal const long HKEY_CURRENT_CONFIG = 0x80000005;

        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_NOTIFY = 0x0010;
        private const int KEY_WOW64_64KEY = 0x0100;
        private const int REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_FILE_NOT_FOUND = 2;

        /// <summary>
        /// How long to wait before trying again to open a key that does not exist (yet).
        /// </summary>
        private const int RetryDelayMilliseconds = 1000;
        /// <summary>
        /// Longest wait for a notification before the alive flag is checked again.
        /// </summary>
        private const int PollMilliseconds = 500;

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyExW", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, [MarshalAs(UnmanagedType.Bool)] bool bWatchSubtree, int dwNotifyFilter, SafeWaitHandle hEvent, [MarshalAs(UnmanagedType.Bool)] bool fAsynchronous);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// Runs on the monitor thread until isAlive() returns false. A key that is missing (or
        /// deleted while watched) is retried about once a second. The notification is re-armed
        /// before the value is read, so no write can fall between reading and watching.
        /// With onlyNewValue false, every change notification on the key raises changed with the
        /// current value. With onlyNewValue true, changed is raised only when the value differs
        /// from the last one seen (the first baseline is the value at start); this ignores writes
        /// to other values in the same key. A missing value is never reported.
        /// </summary>
        internal static void Watch(long hive, string keyPath, string name, RegistryKey rKey, Func<bool> isAlive, bool onlyNewValue, Action<object> changed)
        {
            if (hive == 0 || rKey == null || string.IsNullOrEmpty(keyPath))
            {
                App.Log($"Registry monitor not started: unsupported hive or empty path '{keyPath}'", Logger.Level.Error);
                return;
            }

            IntPtr hiveHandle = new IntPtr(unchecked((int)hive));
            int access = KEY_NOTIFY | KEY_QUERY_VALUE | (hive == HKEY_LOCAL_MACHINE ? KEY_WOW64_64KEY : 0);
            IntPtr hKey = IntPtr.Zero;
            int lastError = ERROR_SUCCESS;

            try
            {
                using (AutoResetEvent signal = new AutoResetEvent(false))
                {
                    object lastValue = ReadValue(rKey, keyPath, name);
                    bool signalled = false;
                    App.Log($"Registry monitor started on {keyPath}\\{name}", Logger.Level.Verbose);

                    while (isAlive())
                    {
                        if (hKey == IntPtr.Zero)
                        {
                            int openResult = RegOpenKeyEx(hiveHandle, keyPath, 0, access, out hKey);
                            if (openResult != ERROR_SUCCESS)
                            {
                                hKey = IntPtr.Zero;
                                if (openResult != ERROR_FILE_NOT_FOUND && openResult != lastError)
                                {
                                    App.Log($"Registry monitor: RegOpenKeyEx {keyPath} failed, error {openResult}", Logger.Level.Error);
                                }
                                lastError = openResult;
                                Thread.Sleep(RetryDelayMilliseconds);
                                continue;
                            }
                        }

                        int notifyResult = RegNotifyChangeKeyValue(hKey, false, REG_NOTIFY_CHANGE_LAST_SET, signal.SafeWaitHandle, true);
                        if (notifyResult != ERROR_SUCCESS)
                        {
                            // Typically the key was deleted; reopen it once it is back.
                            if (notifyResult != lastError)
                            {
                                App.Log($"Registry monitor: RegNotifyChangeKeyValue {keyPath} failed, error {notifyResult}", Logger.Level.Error);
                            }
                            lastError = notifyResult;
                            CloseKey(ref hKey);
                            Thread.Sleep(RetryDelayMilliseconds);
                            continue;
                        }
                        lastError = ERROR_SUCCESS;

                        if (signalled || onlyNewValue)
                        {
                            object value = ReadValue(rKey, keyPath, name);
                            bool isNew = !StructuralComparisons.StructuralEqualityComparer.Equals(value, lastValue);
                            if (value != null && (onlyNewValue ? isNew : signalled))
                            {
                                Raise(changed, value, name);
                            }
                            lastValue = value;
                        }

                        signalled = false;
                        while (isAlive() && !signalled)
                        {
                            signalled = signal.WaitOne(PollMilliseconds);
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
                CloseKey(ref hKey);
                App.Log($"Registry monitor stopped on {keyPath}\\{name}", Logger.Level.Verbose);
            }
        }

        /// <summary>
        /// A failing subscriber is logged and does not end the watch loop.
        /// </summary>
        private static void Raise(Action<object> changed, object value, string name)
        {
            try
            {
                changed?.Invoke(value);
            }
            catch (Exception ex)
            {
                App.Log($"Exception in registry change handler for {name} - {ex.Message}", Logger.Level.Error);
            }
        }

        /// <summary>
        /// Returns null when the key or value is missing or cannot be read.
        /// </summary>
        private static object ReadValue(RegistryKey rKey, string keyPath, string name)
        {
            try
            {
                using (RegistryKey key = rKey.OpenSubKey(keyPath))
                {
                    return key?.GetValue(name);
                }
            }
            catch (Exception ex)
            {
                App.Log($"Registry monitor: reading {keyPath}\\{name} failed - {ex.Message}", Logger.Level.Error);
                return null;
            }
        }

        private static void CloseKey(ref IntPtr hKey)
        {
            if (hKey != IntPtr.Zero)
            {
                RegCloseKey(hKey);
                hKey = IntPtr.Zero;
            }
        }
    }
}
