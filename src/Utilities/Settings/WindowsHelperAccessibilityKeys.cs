using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Runtime.InteropServices;

namespace GarneVel.CleanYourDevice.Utilities.Settings
{
    /// <summary>
    /// Turns off the Sticky Keys, Toggle Keys and Filter Keys shortcuts while cleaning, and reads the
    /// high contrast theme.
    /// </summary>
    public static class WindowsHelperAccessibilityKeys
    {
        private const uint SPI_GETFILTERKEYS = 0x0032;
        private const uint SPI_SETFILTERKEYS = 0x0033;
        private const uint SPI_GETTOGGLEKEYS = 0x0034;
        private const uint SPI_SETTOGGLEKEYS = 0x0035;
        private const uint SPI_GETSTICKYKEYS = 0x003A;
        private const uint SPI_SETSTICKYKEYS = 0x003B;
        private const uint SPI_GETHIGHCONTRAST = 0x0042;

        private const uint SKF_STICKYKEYSON = 0x00000001;
        private const uint SKF_HOTKEYACTIVE = 0x00000004;
        private const uint TKF_TOGGLEKEYSON = 0x00000001;
        private const uint TKF_HOTKEYACTIVE = 0x00000004;
        private const uint FKF_FILTERKEYSON = 0x00000001;
        private const uint FKF_HOTKEYACTIVE = 0x00000004;

        private const int COLOR_WINDOW = 5;

        public enum HighContrast
        {
            White,
            Black,
            Contrast1,
            Contrast2,
            /// <summary>
            /// Any other dark theme.
            /// </summary>
            Other
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct STICKYKEYS
        {
            public uint cbSize;
            public uint dwFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct TOGGLEKEYS
        {
            public uint cbSize;
            public uint dwFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FILTERKEYS
        {
            public uint cbSize;
            public uint dwFlags;
            public uint iWaitMSec;
            public uint iDelayMSec;
            public uint iRepeatMSec;
            public uint iBounceMSec;
        }

        /// <summary>
        /// lpszDefaultScheme is read as a pointer: the string belongs to the system and must not be
        /// freed by the marshaller.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct HIGHCONTRAST
        {
            public uint cbSize;
            public uint dwFlags;
            public IntPtr lpszDefaultScheme;
        }

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref STICKYKEYS pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref TOGGLEKEYS pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref FILTERKEYS pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref HIGHCONTRAST pvParam, uint fWinIni);

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern uint GetSysColor(int nIndex);

        private static readonly object Sync = new object();
        private static STICKYKEYS savedStickyKeys;
        private static TOGGLEKEYS savedToggleKeys;
        private static FILTERKEYS savedFilterKeys;
        private static bool stickyKeysChanged;
        private static bool toggleKeysChanged;
        private static bool filterKeysChanged;

        /// <summary>
        /// False: saves the three structures and clears the shortcut flag of each feature that is
        /// off. True: puts back the saved structures that were changed. Changes are not persisted
        /// (fWinIni 0), so a new logon restores the user's settings even if the program ends early.
        /// </summary>
        public static void AllowAccessibilityShortcutKeys(bool allow)
        {
            lock (Sync)
            {
                try
                {
                    if (allow)
                    {
                        Restore();
                    }
                    else
                    {
                        Disable();
                    }
                }
                catch (Exception ex)
                {
                    App.Log($"Exception at AllowAccessibilityShortcutKeys({allow}) - {ex.Message}", Logger.Level.Error);
                }
            }
        }

        /// <summary>
        /// The high contrast theme in use, from its scheme name. A name that is not recognised is
        /// judged by the window background colour: light gives White, dark gives Other.
        /// </summary>
        public static HighContrast GetHighContrastTheme()
        {
            string scheme = string.Empty;
            try
            {
                HIGHCONTRAST highContrast = new HIGHCONTRAST { cbSize = (uint)Marshal.SizeOf(typeof(HIGHCONTRAST)) };
                if (SystemParametersInfo(SPI_GETHIGHCONTRAST, highContrast.cbSize, ref highContrast, 0) && highContrast.lpszDefaultScheme != IntPtr.Zero)
                {
                    scheme = Marshal.PtrToStringUni(highContrast.lpszDefaultScheme) ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                App.Log("Exception at GetHighContrastTheme - " + ex.Message, Logger.Level.Error);
            }

            if (scheme.IndexOf("White", StringComparison.OrdinalIgnoreCase) >= 0 || scheme.IndexOf("Desert", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return HighContrast.White;
            }
            if (scheme.IndexOf("Black", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return HighContrast.Black;
            }
            if (scheme.IndexOf("#1", StringComparison.Ordinal) >= 0)
            {
                return HighContrast.Contrast1;
            }
            if (scheme.IndexOf("#2", StringComparison.Ordinal) >= 0)
            {
                return HighContrast.Contrast2;
            }

            // COLORREF is 0x00BBGGRR.
            uint color = GetSysColor(COLOR_WINDOW);
            double luminance = 0.299 * (color & 0xFF) + 0.587 * ((color >> 8) & 0xFF) + 0.114 * ((color >> 16) & 0xFF);
            App.Log($"High contrast scheme '{scheme}', window luminance {luminance:F0}", Logger.Level.Debug);
            return luminance > 127 ? HighContrast.White : HighContrast.Other;
        }

        private static void Disable()
        {
            // Already saved and not yet restored: saving again would store the cleared flags.
            if (stickyKeysChanged || toggleKeysChanged || filterKeysChanged)
            {
                return;
            }

            STICKYKEYS stickyKeys = new STICKYKEYS { cbSize = (uint)Marshal.SizeOf(typeof(STICKYKEYS)) };
            if (SystemParametersInfo(SPI_GETSTICKYKEYS, stickyKeys.cbSize, ref stickyKeys, 0))
            {
                savedStickyKeys = stickyKeys;
                if ((stickyKeys.dwFlags & SKF_STICKYKEYSON) == 0 && (stickyKeys.dwFlags & SKF_HOTKEYACTIVE) != 0)
                {
                    stickyKeys.dwFlags &= ~SKF_HOTKEYACTIVE;
                    stickyKeysChanged = Set("STICKYKEYS", SystemParametersInfo(SPI_SETSTICKYKEYS, stickyKeys.cbSize, ref stickyKeys, 0));
                }
            }
            else
            {
                LogFailure("SPI_GETSTICKYKEYS");
            }

            TOGGLEKEYS toggleKeys = new TOGGLEKEYS { cbSize = (uint)Marshal.SizeOf(typeof(TOGGLEKEYS)) };
            if (SystemParametersInfo(SPI_GETTOGGLEKEYS, toggleKeys.cbSize, ref toggleKeys, 0))
            {
                savedToggleKeys = toggleKeys;
                if ((toggleKeys.dwFlags & TKF_TOGGLEKEYSON) == 0 && (toggleKeys.dwFlags & TKF_HOTKEYACTIVE) != 0)
                {
                    toggleKeys.dwFlags &= ~TKF_HOTKEYACTIVE;
                    toggleKeysChanged = Set("TOGGLEKEYS", SystemParametersInfo(SPI_SETTOGGLEKEYS, toggleKeys.cbSize, ref toggleKeys, 0));
                }
            }
            else
            {
                LogFailure("SPI_GETTOGGLEKEYS");
            }

            FILTERKEYS filterKeys = new FILTERKEYS { cbSize = (uint)Marshal.SizeOf(typeof(FILTERKEYS)) };
            if (SystemParametersInfo(SPI_GETFILTERKEYS, filterKeys.cbSize, ref filterKeys, 0))
            {
                savedFilterKeys = filterKeys;
                if ((filterKeys.dwFlags & FKF_FILTERKEYSON) == 0 && (filterKeys.dwFlags & FKF_HOTKEYACTIVE) != 0)
                {
                    filterKeys.dwFlags &= ~FKF_HOTKEYACTIVE;
                    filterKeysChanged = Set("FILTERKEYS", SystemParametersInfo(SPI_SETFILTERKEYS, filterKeys.cbSize, ref filterKeys, 0));
                }
            }
            else
            {
                LogFailure("SPI_GETFILTERKEYS");
            }
        }

        private static void Restore()
        {
            if (stickyKeysChanged)
            {
                STICKYKEYS stickyKeys = savedStickyKeys;
                stickyKeysChanged = !Set("STICKYKEYS", SystemParametersInfo(SPI_SETSTICKYKEYS, stickyKeys.cbSize, ref stickyKeys, 0));
            }
            if (toggleKeysChanged)
            {
                TOGGLEKEYS toggleKeys = savedToggleKeys;
                toggleKeysChanged = !Set("TOGGLEKEYS", SystemParametersInfo(SPI_SETTOGGLEKEYS, toggleKeys.cbSize, ref toggleKeys, 0));
            }
            if (filterKeysChanged)
            {
                FILTERKEYS filterKeys = savedFilterKeys;
                filterKeysChanged = !Set("FILTERKEYS", SystemParametersInfo(SPI_SETFILTERKEYS, filterKeys.cbSize, ref filterKeys, 0));
            }
        }

        /// <summary>
        /// Logs the outcome of a SystemParametersInfo set call and returns it.
        /// </summary>
        private static bool Set(string name, bool succeeded)
        {
            if (succeeded)
            {
                App.Log($"{name} written", Logger.Level.Debug);
            }
            else
            {
                LogFailure($"setting {name}");
            }
            return succeeded;
        }

        private static void LogFailure(string what)
        {
            App.Log($"SystemParametersInfo {what} failed, error {Marshal.GetLastWin32Error()}", Logger.Level.Error);
        }
    }
}
