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
        private const uint SPI_GETHIGHCONTRAST = 0x0042;
        // SKF_HOTKEYACTIVE, TKF_HOTKEYACTIVE and FKF_HOTKEYACTIVE share this bit.
        private const uint HOTKEYACTIVE = 0x4;

        /// <summary>
        /// Get and set actions and size in uints of STICKYKEYS, TOGGLEKEYS and FILTERKEYS. Each
        /// structure starts with cbSize and dwFlags.
        /// </summary>
        private static readonly (uint Get, uint Set, int Length)[] Features = { (0x003A, 0x003B, 2), (0x0034, 0x0035, 2), (0x0032, 0x0033, 6) };
        private static readonly uint[][] saved = new uint[3][];

        public enum HighContrast
        {
            White,
            Black,
            Contrast1,
            Contrast2,
            Other
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HIGHCONTRAST
        {
            public uint cbSize;
            public uint dwFlags;
            public IntPtr lpszDefaultScheme;
        }

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, [In, Out] uint[] pvParam, uint fWinIni);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref HIGHCONTRAST pvParam, uint fWinIni);

        /// <summary>
        /// False saves the three structures and clears their shortcut flags; true puts the saved
        /// ones back. The changes are not persisted, so a new logon has the user's settings.
        /// </summary>
        public static void AllowAccessibilityShortcutKeys(bool allow)
        {
            for (int i = 0; i < Features.Length; i++)
            {
                if (allow)
                {
                    if (saved[i] != null)
                    {
                        SystemParametersInfo(Features[i].Set, saved[i][0], saved[i], 0);
                        saved[i] = null;
                    }
                    continue;
                }
                uint[] value = new uint[Features[i].Length];
                value[0] = (uint)(value.Length * sizeof(uint));
                if (SystemParametersInfo(Features[i].Get, value[0], value, 0))
                {
                    saved[i] = (uint[])value.Clone();
                    value[1] &= ~HOTKEYACTIVE;
                    SystemParametersInfo(Features[i].Set, value[0], value, 0);
                }
            }
        }

        public static HighContrast GetHighContrastTheme()
        {
            HIGHCONTRAST highContrast = new HIGHCONTRAST { cbSize = (uint)Marshal.SizeOf<HIGHCONTRAST>() };
            SystemParametersInfo(SPI_GETHIGHCONTRAST, highContrast.cbSize, ref highContrast, 0);
            string scheme = Marshal.PtrToStringUni(highContrast.lpszDefaultScheme) ?? string.Empty;
            // Desert is the light theme of Windows 11.
            if (scheme.Contains("White", StringComparison.OrdinalIgnoreCase) || scheme.Contains("Desert", StringComparison.OrdinalIgnoreCase))
            {
                return HighContrast.White;
            }
            if (scheme.Contains("Black", StringComparison.OrdinalIgnoreCase))
            {
                return HighContrast.Black;
            }
            return scheme.Contains("#1") ? HighContrast.Contrast1 : scheme.Contains("#2") ? HighContrast.Contrast2 : HighContrast.Other;
        }
    }
}
