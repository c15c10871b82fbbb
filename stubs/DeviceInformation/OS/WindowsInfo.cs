// Stand-in for the maker's utility library: Windows information (DeviceInformation.OS.WindowsInfo).
using System.Linq;
using Evritra.VantageService.Utilities.RegistryUtil;
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.DeviceInformation.OS
{
    public class WindowsInfo
    {
        private readonly RegistryHelper registry;

        public WindowsInfo(RegistryHelper registryHelper)
        {
            registry = registryHelper;
        }

        // The user's UI language tag, such as "fr-FR", or null; read anew on each get.
        public string CurrentLocale =>
            First(@"Control Panel\Desktop", "PreferredUILanguages")
            ?? First(@"Control Panel\International", "LocaleName");

        private string First(string key, string name)
        {
            object value = registry?.GetValue(RegistryHive.CurrentUser, key, name);
            string[] entries = value as string[] ?? new[] { value as string };
            return entries.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s))?.Trim();
        }
    }
}
