using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace GarneVel.CleanYourDevice.Utilities.Settings
{
    /// <summary>
    /// Turns the precision touchpad off for cleaning and back on afterwards. The value
    /// IsDisableTouchPad under HKCU\SOFTWARE\Evritra\QuickClean records that this program turned it
    /// off, so a touchpad the user had switched off stays off.
    /// </summary>
    public class ToggleTouchpadHelper
    {
        private const uint SPI_GETTOUCHPADPARAMETERS = 0x00AE;
        private const uint SPI_SETTOUCHPADPARAMETERS = 0x00AF;
        private const uint SPIF_UPDATEINIFILE = 0x01;
        private const uint SPIF_SENDCHANGE = 0x02;
        private const uint TOUCHPAD_PARAMETERS_VERSION_1 = 1;

        /// <summary>
        /// Bits of the first bit-field word of TOUCHPAD_PARAMETERS.
        /// </summary>
        private const uint TouchpadPresentBit = 0x1;
        private const uint TouchpadEnabledBit = 0x8;

        private const string StatusKeyPath = @"Software\Microsoft\Windows\CurrentVersion\PrecisionTouchPad\Status";
        private const string StatusValueName = "Enabled";
        private static readonly TimeSpan RecheckInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Native TOUCHPAD_PARAMETERS (version 1); the two groups of BOOL bit fields are one uint each.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TOUCHPAD_PARAMETERS
        {
            public uint versionNumber;
            public uint maxSupportedContacts;
            public int legacyTouchpadFeatures;
            public uint deviceFlags;
            public uint settingFlags;
            public int sensitivityLevel;
            public uint cursorSpeed;
            public uint feedbackIntensity;
            public uint clickForceSensitivity;
            public uint rightClickZoneWidth;
            public uint rightClickZoneHeight;
        }

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref TOUCHPAD_PARAMETERS pvParam, uint fWinIni);

        private readonly object sync = new object();
        private CancellationTokenSource cancellation;

        /// <summary>
        /// True: turns the touchpad off on a background task, which checks every second until
        /// StopTask and turns it off again if it came back on. False: stops that task and turns the
        /// touchpad on only if this program turned it off.
        /// </summary>
        public void DisableTouchPad(bool disable)
        {
            StopTask();
            if (disable)
            {
                CancellationTokenSource source = new CancellationTokenSource();
                cancellation = source;
                CancellationToken token = source.Token;
                Task.Run(() => KeepDisabledAsync(token));
                return;
            }

            lock (sync)
            {
                try
                {
                    if (!IsMarkedDisabled())
                    {
                        return;
                    }
                    if (SetTouchpadEnabled(true))
                    {
                        SetMarkDisabled(false);
                        App.Log("Touchpad turned back on", Logger.Level.Debug);
                    }
                }
                catch (Exception ex)
                {
                    App.Log("Exception at enabling touchpad - " + ex.Message, Logger.Level.Error);
                }
            }
        }

        /// <summary>
        /// True when the touchpad is enabled. Without the touchpad parameters API (before Windows 11
        /// 24H2) the Settings registry value is read; a missing value counts as enabled.
        /// </summary>
        public bool GetTouchpadStatus()
        {
            try
            {
                if (TryGetParameters(out TOUCHPAD_PARAMETERS parameters))
                {
                    return (parameters.deviceFlags & TouchpadEnabledBit) != 0;
                }

                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StatusKeyPath, false))
                {
                    object value = key?.GetValue(StatusValueName);
                    return !(value is int enabled) || enabled != 0;
                }
            }
            catch (Exception ex)
            {
                App.Log("Exception at GetTouchpadStatus - " + ex.Message, Logger.Level.Error);
                return true;
            }
        }

        /// <summary>
        /// Cancels the task started by DisableTouchPad(true). The touchpad state is not changed.
        /// </summary>
        public void StopTask()
        {
            CancellationTokenSource source = Interlocked.Exchange(ref cancellation, null);
            if (source == null)
            {
                return;
            }
            try
            {
                source.Cancel();
            }
            catch (Exception ex)
            {
                App.Log("Exception at touchpad StopTask - " + ex.Message, Logger.Level.Error);
            }
            finally
            {
                source.Dispose();
            }
        }

        private async Task KeepDisabledAsync(CancellationToken token)
        {
            try
            {
                lock (sync)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    if (TryGetParameters(out TOUCHPAD_PARAMETERS parameters) && (parameters.deviceFlags & TouchpadPresentBit) == 0)
                    {
                        App.Log("No precision touchpad present", Logger.Level.Debug);
                        return;
                    }
                    if (!GetTouchpadStatus())
                    {
                        App.Log("Touchpad already off, left as it is", Logger.Level.Debug);
                        return;
                    }

                    // Marked before the change, so a crash in between still leads to a restore.
                    SetMarkDisabled(true);
                    if (!SetTouchpadEnabled(false))
                    {
                        SetMarkDisabled(false);
                        return;
                    }
                    App.Log("Touchpad turned off", Logger.Level.Debug);
                }

                while (true)
                {
                    await Task.Delay(RecheckInterval, token).ConfigureAwait(false);
                    lock (sync)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                        if (GetTouchpadStatus())
                        {
                            App.Log("Touchpad came back on while cleaning, turning it off again", Logger.Level.Verbose);
                            SetTouchpadEnabled(false);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                App.Log("Exception at disabling touchpad - " + ex.Message, Logger.Level.Error);
            }
        }

        private static bool TryGetParameters(out TOUCHPAD_PARAMETERS parameters)
        {
            parameters = new TOUCHPAD_PARAMETERS { versionNumber = TOUCHPAD_PARAMETERS_VERSION_1 };
            return SystemParametersInfo(SPI_GETTOUCHPADPARAMETERS, (uint)Marshal.SizeOf(typeof(TOUCHPAD_PARAMETERS)), ref parameters, 0);
        }

        /// <summary>
        /// Sets the enabled bit through SPI_SETTOUCHPADPARAMETERS, as Settings does. Where that API is
        /// missing or fails, the Settings registry value is written instead.
        /// </summary>
        private static bool SetTouchpadEnabled(bool enabled)
        {
            try
            {
                if (TryGetParameters(out TOUCHPAD_PARAMETERS parameters))
                {
                    parameters.deviceFlags = enabled ? parameters.deviceFlags | TouchpadEnabledBit : parameters.deviceFlags & ~TouchpadEnabledBit;
                    if (SystemParametersInfo(SPI_SETTOUCHPADPARAMETERS, (uint)Marshal.SizeOf(typeof(TOUCHPAD_PARAMETERS)), ref parameters, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE))
                    {
                        return true;
                    }
                    App.Log($"SPI_SETTOUCHPADPARAMETERS failed, error {Marshal.GetLastWin32Error()}", Logger.Level.Error);
                }

                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(StatusKeyPath, true))
                {
                    key.SetValue(StatusValueName, enabled ? 1 : 0, RegistryValueKind.DWord);
                }
                return true;
            }
            catch (Exception ex)
            {
                App.Log($"Exception at setting touchpad enabled {enabled} - {ex.Message}", Logger.Level.Error);
                return false;
            }
        }

        private static bool IsMarkedDisabled()
        {
            object value = RegistryTools.ReadData(Constants.RegistryKeyPath_QuickClean, Constants.RegistryKey_IsDisableTouchPad)[0];
            return value is int marked && marked != 0;
        }

        private static void SetMarkDisabled(bool marked)
        {
            RegistryTools.RecordData(Constants.RegistryKeyPath_QuickClean,
                new Constants.RegistryKeyVlaue(Constants.RegistryKey_IsDisableTouchPad, marked ? 1 : 0, RegistryValueKind.DWord));
        }
    }
}
