/*
 * Lazily created singleton that watches the Again value under the QuickClean path in
 * HKEY_CURRENT_USER on a background thread and raises RegistryChanged. GetInstance builds the one
 * instance, and the constructor stores the hive, handle, path and value name. StartMonitor and
 * StopMonitor toggle IsAlive around the Monitor thread.
 */
using Evritra.VantageService.Utilities.LogUtil;
using GarneVel.CleanYourDevice.Utilities.Registry;
using Microsoft.Win32;
using System;
using System.Threading;

namespace GarneVel.CleanYourDevice.Utilities
{
    public partial class LaunchAgainMonitor : IRegistryMonitor
    {
        private static readonly Object obj = new object();
        /// <summary>
        /// volatile backs the double-checked lock in GetInstance, so a thread reading rm outside
        /// the lock sees the fully created instance.
        /// </summary>
        private static volatile LaunchAgainMonitor rm;
        private Thread thread;
        private bool IsAlive;
        /// <summary>
        /// Holds the HKEY_* handle value matching the hive; left at 0 if the hive matches none of
        /// the six compared.
        /// </summary>
        private long RegistryKey
        {
            get;
            set;
        }
        private RegistryKey RKey
        {
            get;
            set;
        }
        private string KeyPath
        {
            get;
            set;
        }
        private string Name
        {
            get;
            set;
        }

        public event EventHandler<RegistryChangeEventArgs> RegistryChanged;

        public static LaunchAgainMonitor GetInstance()
        {
            if (rm == null)
            {
                lock (obj)
                {
                    if (rm == null)
                    {
                        rm = new LaunchAgainMonitor();
                    }
                }
            }

            return rm;
        }

        // Getting Again key only from Current User.
        private LaunchAgainMonitor() : this(Microsoft.Win32.Registry.CurrentUser, Constants.RegistryKeyPath_QuickClean, Constants.RegistryKey_Again)
        {

        }

        private LaunchAgainMonitor(RegistryKey hive, string keyPath, string name)
        {
            RKey = hive;

            // Hives are compared by reference against the static Registry fields, so only those
            // exact instances map to a handle.
            if (hive == Microsoft.Win32.Registry.ClassesRoot)
            {
                RegistryKey = HKEY_CLASSES_ROOT;
            }
            else if (hive == Microsoft.Win32.Registry.CurrentUser)
            {
                RegistryKey = HKEY_CURRENT_USER;
            }
            else if (hive == Microsoft.Win32.Registry.LocalMachine)
            {
                RegistryKey = HKEY_LOCAL_MACHINE;
            }
            else if (hive == Microsoft.Win32.Registry.Users)
            {
                RegistryKey = HKEY_USERS;
            }
            else if (hive == Microsoft.Win32.Registry.PerformanceData)
            {
                RegistryKey = HKEY_PERFORMANCE_DATA;
            }
            else if (hive == Microsoft.Win32.Registry.CurrentConfig)
            {
                RegistryKey = HKEY_CURRENT_CONFIG;
            }
            
            KeyPath = keyPath;
            Name = name;
        }

        public void StartMonitor()
        {
            // Starting twice without a stop does nothing, because IsAlive is already true.
            if (!IsAlive)
            {
                IsAlive = true;
                thread = new Thread(Monitor)
                {
                    IsBackground = true
                };
                thread.Start();
            }
        }

        /// <summary>
        /// Leaves the running thread untouched apart from clearing the flag.
        /// </summary>
        public void StopMonitor()
        {
            IsAlive = false;
        }
    }
}
