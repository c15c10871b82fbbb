/*
 * Puts the device into a locked-down cleaning state and restores it afterwards through one shared
 * set of static hook, power-plan and touchpad helpers. CleanStarts records a start time, installs
 * the mouse and keyboard hooks, turns off the touchpad, Game Bar, edge gestures and accessibility
 * shortcuts, sets six power settings to 0 and starts a hot-key thread. CleanComplete undoes these
 * steps when IsCleanMode is set, and ReleaseInputDevices runs a similar restore without that
 * check. The two private flags pass progress between CleanStarts, CleanComplete and that thread.
 */
using GarneVel.CleanYourDevice.Utilities.Settings;
using GarneVel.CleanYourDevice.Utilities.Settings.Hooks;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using GarneVel.CleanYourDevice.ViewModel;
using Windows.Foundation.Metadata;

namespace GarneVel.CleanYourDevice.Utilities
{
    public static class CleaningProcess
    {
        /// <summary>
        /// Each helper is one static instance shared by the start, complete and release paths, so
        /// the object that installed a hook is the same one asked to remove it.
        /// </summary>
        public static WindowsEventHook windowsEventHook = new WindowsEventHook();
        public static KeyboardHook keyboardHook = new KeyboardHook();
        public static PowerPlan powerPlan = new PowerPlan();
        public static MouseHook mouseHook = new MouseHook();
        public static ToggleTouchpadHelper touchpad = new ToggleTouchpadHelper();
        
        /// <summary>
        /// Becomes true only after every step in CleanStarts has returned without an exception.
        /// </summary>
        private static bool IsCleanStartsEnd = false;
        /// <summary>
        /// Handshake with the thread started by EnableCleanMode(true): that thread waits for it to
        /// become true, and CleanComplete sets it so the wait ends early.
        /// </summary>
        private static bool IsDisableHotKeysEnd = false;
        public static bool IsCleanMode = false;

        public static void CleanStarts()
        {
            try
            {
                // Both flags are cleared first so true values left from a previous run cannot cut
                // short the hot-key thread's wait.
                IsCleanStartsEnd = false;
                IsDisableHotKeysEnd = false;
                RecordStartTime();

                HideStartMenu();

                mouseHook.Install();                

                touchpad.DisableTouchPad(true);
             
                EnableCleanMode(true);

                keyboardHook.Hook();

                keyboardHook.ChangeGameBarStatus(0);

                // Runs before the six setters below change each setting to 0 for AC and 0 for DC;
                // the restore paths later hand the Constants read values back to the same setters.
                powerPlan.GetCurrentPowerSleepandHibernateSettings();

                powerPlan.ChangePowerPlan(0, 0);
                powerPlan.ChangeLidPlan(0, 0);
                powerPlan.ChangeSleepButtonPlan(0, 0);
                powerPlan.SwitchSleepSettings(0, 0);
                powerPlan.SwitchHibernateSettings(0, 0);
                powerPlan.SwitchScreenSettings(0, 0);

                WindowsHelperAccessibilityKeys.AllowAccessibilityShortcutKeys(false);

                EdgeGestureUtil.DisableEdgeGestures(MainWindow.AppWindow, true);
                FnRightShiftMonitor.GetInstance().StartMonitor();
                IsCleanStartsEnd = true;
            }
            catch (Exception ex)
            {
                App.Log($"Exception at cleaning process CleaningStart() - { ex.Message}", Logger.Level.Verbose);
            }
            finally
            {
                // Set in finally so that after a partial start CleanComplete still passes its
                // IsCleanMode check and runs the restore steps.
                IsCleanMode = true;
            }
        }
        public static void CleanComplete()
        {
            try
            {
                if (!IsCleanMode)
               return;
                else
                {
                    if (!IsDisableHotKeysEnd)
                    {
                        // Setting this also releases the EnableCleanMode thread from its wait, so
                        // it sends its 65793 call without waiting out its timeout.
                        IsDisableHotKeysEnd = true;
                    }
                    int time=100;
                    while (!IsCleanStartsEnd && !IsDisableHotKeysEnd)
                    {
                        Thread.Sleep(100);
                        if (time-- == 0)
                        {
                            break;
                        }
                    }
                    touchpad.StopTask();
                    // Writes TotalTime 0, replacing the countdown length that RecordStartTime
                    // stored.
                    RecordStopTime();

                    keyboardHook.UnHook();

                    keyboardHook.ChangeGameBarStatus(1);

                    touchpad.DisableTouchPad(false);

                    powerPlan.ChangePowerPlan((int)Constants.PowerReadACValueIndex, (int)Constants.PowerReadDCValueIndex);
                    powerPlan.ChangeLidPlan((int)Constants.LidReadACValueIndex, (int)Constants.LidReadDCValueIndex);
                    powerPlan.ChangeSleepButtonPlan((int)Constants.SbtnReadACValueIndex, (int)Constants.SbtnReadDCValueIndex);
                    powerPlan.SwitchSleepSettings((int)Constants.SleepReadACValueIndex, (int)Constants.SleepReadDCValueIndex);
                    powerPlan.SwitchHibernateSettings((int)Constants.HibernateReadACValueIndex, (int)Constants.HibernateReadDCValueIndex);
                    powerPlan.SwitchScreenSettings((int)Constants.ScreenReadACValueIndex, (int)Constants.ScreenReadDCValueIndex);

                    EnableCleanMode(false);

                    // The edge-gesture change is queued on the UI dispatcher because
                    // MainWindow.AppWindow is a WPF window; with no Application or Dispatcher the
                    // call is skipped.
                    Application.Current?.Dispatcher?.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        EdgeGestureUtil.DisableEdgeGestures(MainWindow.AppWindow, false);
                    }));

                    WindowsHelperAccessibilityKeys.AllowAccessibilityShortcutKeys(true);
                    mouseHook.Uninstall();
                  
                }
            }
            catch (Exception ex)
            {
                App.Log($"Exception at cleaning complete CleanComplete() - {ex.Message}", Logger.Level.Verbose);
            }
            finally
            {
                // Always cleared, even when a restore step throws, so a second CleanComplete call
                // returns early.
                IsCleanMode = false;
            }
        }

        /// <summary>
        /// No IsCleanMode check and no try/catch, so an exception from any step reaches the caller
        /// and skips the remaining steps, including the IsCleanMode reset. Unlike CleanComplete it
        /// reads touchpad status before re-enabling it, switches hibernate before sleep, sends 257
        /// to EnableDisableTouchController, and leaves edge gestures, accessibility shortcuts and
        /// the touchpad task unchanged.
        /// </summary>
        public static void ReleaseInputDevices()
        {
            RecordStopTime();            
            keyboardHook.UnHook();
            keyboardHook.ChangeGameBarStatus(1);
            touchpad.GetTouchpadStatus();
            touchpad.DisableTouchPad(false);
            powerPlan.ChangePowerPlan((int)Constants.PowerReadACValueIndex, (int)Constants.PowerReadDCValueIndex);
            powerPlan.ChangeLidPlan((int)Constants.LidReadACValueIndex, (int)Constants.LidReadDCValueIndex);
            powerPlan.ChangeSleepButtonPlan((int)Constants.SbtnReadACValueIndex, (int)Constants.SbtnReadDCValueIndex);
            powerPlan.SwitchHibernateSettings((int)Constants.HibernateReadACValueIndex, (int)Constants.HibernateReadDCValueIndex);
            powerPlan.SwitchSleepSettings((int)Constants.SleepReadACValueIndex, (int)Constants.SleepReadDCValueIndex);
            powerPlan.SwitchScreenSettings((int)Constants.ScreenReadACValueIndex, (int)Constants.ScreenReadDCValueIndex);
            EnableCleanMode(false);
            powerPlan.EnableDisableTouchController(257);
            mouseHook.Uninstall();
            IsCleanMode = false;
        }

        /// <summary>
        /// Stores the start time as a string and TotalTime as a DWORD from
        /// Constants.totaltimerSeconds, which AgainAfterClosed in MainViewModel sets before
        /// creating a new cleaning model.
        /// </summary>
        private static void RecordStartTime()
        {
            RegistryTools.RecordData(Constants.RegistryKeyPath_QuickClean,
                new Constants.RegistryKeyVlaue(Constants.RegistryKey_StartTime, DateTime.Now, RegistryValueKind.String),
                new Constants.RegistryKeyVlaue(Constants.RegistryKey_TotalTime, Constants.totaltimerSeconds, RegistryValueKind.DWord));
        }
        private static void RecordStopTime()
        {
            RegistryTools.RecordData(Constants.RegistryKeyPath_QuickClean,
                new Constants.RegistryKeyVlaue(Constants.RegistryKey_StopTime, DateTime.Now, RegistryValueKind.String),
                new Constants.RegistryKeyVlaue(Constants.RegistryKey_TotalTime, 0, RegistryValueKind.DWord));
        }

        /// <summary>
        /// Enabling runs on a separate thread so CleanStarts does not block: it sends 256, waits
        /// until IsDisableHotKeysEnd is true or Delay runs out, then sends 65793 and sets the flag.
        /// From Delay 10, the check --Delay &lt; 0 fails ten times, so the wait lasts at most 10 ×
        /// 50 ms = 500 ms. Disabling sends 257 on the caller's thread.
        /// </summary>
        private static void EnableCleanMode(bool enable)
        {
            if (enable)
            {
                Thread th = new Thread(new ThreadStart(() => {
                    powerPlan.EnableDisableHotKeys(256);
                    int Delay = 10;
                    while (!IsDisableHotKeysEnd)
                    {
                        if (--Delay <0)
                        {
                            break;
                        }
                        Thread.Sleep(50);
                    }
                    powerPlan.EnableDisableHotKeys(65793);
                    IsDisableHotKeysEnd = true;
                }));
                th.Start();
            }
            else
            {
                powerPlan.EnableDisableHotKeys(257);
            }
        }

        /// <summary>
        /// Each call adds another subscription, so two calls without WindowsUnHook make every
        /// desktop event handled twice; MainViewModel's constructor calls this and its finalizer
        /// calls WindowsUnHook.
        /// </summary>
        public static void WindowsHook()
        {
            windowsEventHook.OnDesktopChangedEvent += WindowsEventHook_OnDesktopChangedEvent;
            windowsEventHook.Hook();
        }

        public static void WindowsUnHook()
        {
            windowsEventHook.OnDesktopChangedEvent -= WindowsEventHook_OnDesktopChangedEvent;
            windowsEventHook.UnHook();            
        }

        /// <summary>
        /// PressCtrlAltDel_OR_WinL becomes true on any event other than HideSecureDesktop and false
        /// again when that event arrives; the touchpad is then re-enabled whether or not
        /// IsCleanMode is set.
        /// </summary>
        private static void WindowsEventHook_OnDesktopChangedEvent(WindowsEventType type)
        {
            App.Log($"WindowsEventHook_OnDesktopChangedEvent - {type.ToString()}", Logger.Level.Verbose);
            App.Log($"MainWindow.AppWindow.Visibility - {MainWindow.AppWindow.Visibility.ToString()}", Logger.Level.Verbose);

            if(WindowsEventType.HideSecureDesktop == type)
            {
                Constants.PressCtrlAltDel_OR_WinL = false;
                touchpad.DisableTouchPad(false);

                object DataContext = MainWindow.AppWindow.DataContext;
                if (DataContext != null && MainWindow.AppWindow.Visibility != Visibility.Hidden)
                {
                    // A MainViewModel context gets ShowCloseDialog(false) and then
                    // ShowCloseDialog(true); other contexts are left alone.
                    if (DataContext is ViewModel.MainViewModel mainViewModel)
                    {
                        mainViewModel.CleaningModel.ShowCloseDialog(false);
                        mainViewModel.CleaningModel.ShowCloseDialog(true);
                    }
                }
            }
            else
            {
                Constants.PressCtrlAltDel_OR_WinL = true;
            }
        }


        public static void HideStartMenu()
        {
            Win32Methods.HideWinTabView();
            Win32Methods.MiddleClick();
        }

        public static void EnsureMaximized()
        {
            // Setting Normal first forces a real state change, since assigning Maximized to an
            // already maximized window changes nothing. Example: on a 1920 × 1080 primary screen,
            // a window 1040 high fails the height check and is toggled.
            if (MainWindow.AppWindow.Height < SystemParameters.PrimaryScreenHeight || MainWindow.AppWindow.Width < SystemParameters.PrimaryScreenWidth)
            {
                MainWindow.AppWindow.WindowState = WindowState.Normal;
                MainWindow.AppWindow.WindowState = WindowState.Maximized;
            }
        }
    }
}
