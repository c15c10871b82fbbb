/*
 * Lazily created singleton that watches the Type13 value under the Constants.RegistryKey path in
 * HKEY_LOCAL_MACHINE on a background thread and exposes a RegistryChanged event. The constructor
 * records the hive, its numeric handle, the key path and the value name. StartMonitor launches
 * Monitor on a thread, and StopMonitor clears the flag it started under.
 */
using Evritra.VantageService.Utilities.LogUtil;
using GarneVel.CleanYourDevice.Utilities;
using GarneVel.CleanYourDevice.Utilities.Registry;
using Microsoft.Win32;
using System;
using System.Threading;


namespace GarneVel.CleanYourDevice.Utilities
{
    public partial class FnRightShiftMonitor : IRegistryMonitor
    {
        private static readonly Object obj = new object();
        /// <summary>
        /// volatile supports the double-checked lock in GetInstance.
        /// </summary>
        private static volatile FnRightShiftMonitor rm;
        private Thread thread;
        private bool IsAlive;
        /// <summary>
        /// Numeric handle value of the chosen hive, one of the HKEY_* constants; it stays 0 if the
        /// hive matches none of those compared.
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

        public static FnRightShiftMonitor GetInstance()
        {
            // The outer check skips the lock once the instance exists; the inner one stops two
            // threads that both passed the outer check from creating two instances.
            if (rm == null)
            {
                lock (obj)
                {
                    if (rm == null)
                    {
                        rm = new FnRightShiftMonitor();
                    }
                }
            }

            return rm;
        }

        private FnRightShiftMonitor() : this(Microsoft.Win32.Registry.LocalMachine, Constants.RegistryKey, Constants.RegistryKey_Type13)
        {

        }

        private FnRightShiftMonitor(RegistryKey hive, string keyPath, string name)
        {
            RKey = hive;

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
            // IsAlive prevents a second thread while the first counts as running; as a background
            // thread it does not keep the process alive at exit.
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
        /// Only clears the flag; the thread is neither joined nor aborted here.
        /// </summary>
        public void StopMonitor()
        {
            IsAlive = false;
        }


        /// <summary>
        /// True when no handler is attached to RegistryChanged.
        /// </summary>
        public bool IsNullForRegistryChanged()
        {
            return RegistryChanged == null;
        }
    }



}
