using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace GarneVel.CleanYourDevice.Utilities.Settings
{
    /// <summary>
    /// Turns the touchpad off for cleaning. IsDisableTouchPad under HKCU QuickClean marks that this
    /// program turned it off, so a touchpad the user had switched off stays off.
    /// </summary>
    public class ToggleTouchpadHelper
    {
        private const uint SPI_GETTOUCHPADPARAMETERS = 0x00AE;
        private const uint SPI_SETTOUCHPADPARAMETERS = 0x00AF;
        private const uint SPIF_UPDATEINIFILE_SENDCHANGE = 0x03;
        private const uint TouchpadEnabledBit = 0x8;
        private const string StatusKeyPath = @"Software\Microsoft\Windows\CurrentVersion\PrecisionTouchPad\Status";

        /// <summary>
        /// Native TOUCHPAD_PARAMETERS version 1; each group of BOOL bit fields is one uint.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TOUCHPAD_PARAMETERS
        {
            public uint versionNumber, maxSupportedContacts, legacyTouchpadFeatures, deviceFlags, settingFlags, sensitivityLevel,
                cursorSpeed, feedbackIntensity, clickForceSensitivity, rightClickZoneWidth, rightClickZoneHeight;
        }

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref TOUCHPAD_PARAMETERS pvParam, uint fWinIni);

        private CancellationTokenSource cancellation;

        /// <summary>
        /// True: turns the touchpad off and keeps it off, checking every second, until StopTask.
        /// False: turns it back on if this program turned it off.
        /// </summary>
        public void DisableTouchPad(bool disable)
        {
            StopTask();
            if (disable)
            {
                cancellation = new CancellationTokenSource();
                CancellationToken token = cancellation.Token;
                Task.Run(() =>
                {
                    if (!GetTouchpadStatus())
                    {
                        return;
                    }
                    // Marked first, so a crash before the change still leads to a restore.
                    SetMark(1);
                    do
                    {
                        if (GetTouchpadStatus())
                        {
                            SetEnabled(false);
                        }
                    }
                    while (!token.WaitHandle.WaitOne(1000));
                });
            }
            else if (RegistryTools.ReadData(Constants.RegistryKeyPath_QuickClean, Constants.RegistryKey_IsDisableTouchPad)[0] is int marked && marked != 0)
            {
                SetEnabled(true);
                SetMark(0);
            }
        }

        /// <summary>
        /// Without SPI_GETTOUCHPADPARAMETERS (before Windows 11 24H2) the Settings registry value is
        /// read; a missing value counts as enabled.
        /// </summary>
        public bool GetTouchpadStatus()
        {
            if (TryGetParameters(out TOUCHPAD_PARAMETERS parameters))
            {
                return (parameters.deviceFlags & TouchpadEnabledBit) != 0;
            }
            using RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StatusKeyPath);
            return !(key?.GetValue("Enabled") is int enabled) || enabled != 0;
        }

        public void StopTask()
        {
            cancellation?.Cancel();
        }

        private static bool TryGetParameters(out TOUCHPAD_PARAMETERS parameters)
        {
            parameters = new TOUCHPAD_PARAMETERS { versionNumber = 1 };
            return SystemParametersInfo(SPI_GETTOUCHPADPARAMETERS, (uint)Marshal.SizeOf<TOUCHPAD_PARAMETERS>(), ref parameters, 0);
        }

        private static void SetEnabled(bool enabled)
        {
            if (TryGetParameters(out TOUCHPAD_PARAMETERS parameters))
            {
                parameters.deviceFlags = enabled ? parameters.deviceFlags | TouchpadEnabledBit : parameters.deviceFlags & ~TouchpadEnabledBit;
                if (SystemParametersInfo(SPI_SETTOUCHPADPARAMETERS, (uint)Marshal.SizeOf<TOUCHPAD_PARAMETERS>(), ref parameters, SPIF_UPDATEINIFILE_SENDCHANGE))
                {
                    return;
                }
            }
            using RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(StatusKeyPath);
            key.SetValue("Enabled", enabled ? 1 : 0, RegistryValueKind.DWord);
        }

        private static void SetMark(int value)
        {
            RegistryTools.RecordData(Constants.RegistryKeyPath_QuickClean, new Constants.RegistryKeyVlaue(Constants.RegistryKey_IsDisableTouchPad, value, RegistryValueKind.DWord));
        }
    }
}
