// Stand-in for the maker's utility library: Windows information (DeviceInformation.OS.WindowsInfo).
using Evritra.VantageService.Utilities.RegistryUtil;
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.DeviceInformation.OS
{
    public class WindowsInfo
    {
        private const string DesktopKeyPath = @"Control Panel\Desktop";
        private const string PreferredUILanguagesValue = "PreferredUILanguages";
        private const string InternationalKeyPath = @"Control Panel\International";
        private const string LocaleNameValue = "LocaleName";

        private readonly RegistryHelper registryHelper;

        public WindowsInfo(RegistryHelper registryHelper)
        {
            this.registryHelper = registryHelper;
        }

        /// <summary>
        /// The current user's Windows UI language tag, such as "fr-FR": the first entry of
        /// HKCU\Control Panel\Desktop PreferredUILanguages, else HKCU\Control Panel\International
        /// LocaleName. Null when neither is set. Read anew on each get.
        /// </summary>
        public string CurrentLocale
        {
            get
            {
                if (registryHelper == null)
                {
                    return null;
                }

                string preferred = FirstEntry(registryHelper.GetValue(RegistryHive.CurrentUser, DesktopKeyPath, PreferredUILanguagesValue));
                if (preferred != null)
                {
                    return preferred;
                }

                return FirstEntry(registryHelper.GetValue(RegistryHive.CurrentUser, InternationalKeyPath, LocaleNameValue));
            }
        }

        private static string FirstEntry(object value)
        {
            string[] entries = value as string[];
            if (entries != null)
            {
                foreach (string entry in entries)
                {
                    if (!string.IsNullOrWhiteSpace(entry))
                    {
                        return entry.Trim();
                    }
                }

                return null;
            }

            string text = value as string;
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text.Trim();
            }

            return null;
        }
    }
}
