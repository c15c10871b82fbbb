/*
 * Reads the current display's orientation through the Win32 display-settings API and maps it onto
 * a small enum. GetDisplayState fills a DEVMODE with EnumDisplaySettings and translates its
 * orientation field, falling back to Default on failure or on an unknown value.
 */
using System.Runtime.InteropServices;

namespace GarneVel.CleanYourDevice.Utilities
{
    public class DisplayMethods
    {
        /// <summary>
        /// Passed as iModeNum to ask for the mode in use now rather than an enumerated mode index.
        /// </summary>
        private const int ENUM_CURRENT_SETTINGS = -1;

        /// <summary>
        /// Field order and sizes must match the native DEVMODE layout because it is marshalled by
        /// reference; each ByValTStr string occupies 32 characters.
        /// </summary>
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public short dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
        /// CharSet.Ansi makes each ByValTStr field marshal as 32 single-byte characters.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern int EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);


        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        public static extern int ChangeDisplaySettings(ref DEVMODE lpDevMode, int dwFlags);

        public static DisplayOrientation GetDisplayState()
        {
            DEVMODE dm = new DEVMODE();
            dm.dmDeviceName = new string(new char[32]);
            dm.dmFormName = new string(new char[32]);
            // dmSize must hold the marshalled structure size before the call.
            dm.dmSize = (short)Marshal.SizeOf(dm);
            // A zero return means the call failed, and the method then reports Default.
            if (0 != EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref dm))
            {
                // Landscape shares the value 0 with Default, so the Default case also covers
                // landscape and no separate case can exist. For example, 3 returns
                // Portrait_Flipped, while 7 falls to default.
                switch (dm.dmDisplayOrientation)
                {
                    case (int)DisplayOrientation.Default:
                        return DisplayOrientation.Default;
                    case (int)DisplayOrientation.Portrait:
                        return DisplayOrientation.Portrait;
                    case (int)DisplayOrientation.Landscape_Flipped:
                        return DisplayOrientation.Landscape_Flipped;
                    case (int)DisplayOrientation.Portrait_Flipped:
                        return DisplayOrientation.Portrait_Flipped;
                    default:
                        return DisplayOrientation.Default;
                }
            }
            else
            {
                return DisplayOrientation.Default;
            }
        }

        /// <summary>
        /// Default and Landscape are the same value, so callers cannot tell them apart.
        /// </summary>
        public enum DisplayOrientation
        {
            Default = 0,
            Landscape = 0,
            Portrait = 1,
            Landscape_Flipped = 2,
            Portrait_Flipped = 3
        }
    }
}
