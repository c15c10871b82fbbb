// Stand-in for the maker's utility library: registry reading helper (RegistryUtil.RegistryHelper).
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.RegistryUtil
{
    public class RegistryHelper
    {
        // The value under hive\keyPath (default view), or null when absent or unreadable; never throws.
        public object GetValue(RegistryHive hive, string keyPath, string valueName)
        {
            try
            {
                using RegistryKey hiveKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
                using RegistryKey key = hiveKey.OpenSubKey(keyPath);
                return key?.GetValue(valueName);
            }
            catch
            {
                return null;
            }
        }
    }
}
