// Stand-in for the maker's utility library: registry reading helper (RegistryUtil.RegistryHelper).
using System;
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.RegistryUtil
{
    public class RegistryHelper
    {
        public RegistryHelper()
        {
        }

        /// <summary>
        /// Returns the value valueName under hive\keyPath in the default registry view, or null
        /// when the key or value is absent or reading fails. Never throws.
        /// </summary>
        public object GetValue(RegistryHive hive, string keyPath, string valueName)
        {
            if (keyPath == null)
            {
                return null;
            }

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (RegistryKey key = baseKey.OpenSubKey(keyPath, false))
                {
                    return key?.GetValue(valueName);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
