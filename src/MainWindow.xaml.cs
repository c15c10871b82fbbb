using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GarneVel.CleanYourDevice.Utilities;
using GarneVel.CleanYourDevice.View;
using GarneVel.CleanYourDevice.ViewModel;
using Microsoft.Win32;

namespace GarneVel.CleanYourDevice
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region API handle power/lid state notification

        /// <summary>
        /// Mirrors the native structure; Data is read as one byte, the lid state, where nonzero
        /// means open.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }

        /// <summary>
        /// Registers the specified window so that it receives power setting change notifications
        /// </summary>
        /// <param name="hRecipient">Handle for window receiving power setting change notifications</param>
        /// <param name="PowerSettingGuid">Power setting which notifications will be sent</param>
        /// <param name="Flags">
        /// DEVICE_NOTIFY_WINDOW_HANDLE – hRecipient will be treated as a window handle
        /// DEVICE_NOTIFY_SERVICE_HANDLE – hRecipient will be treated as a service status handle
        /// </param>
        /// <returns>
        /// Returns a notification handle for un-registering later on. If an error occured, the return will be zero (null)
        /// </returns>
        [DllImport(@"User32", EntryPoint = "RegisterPowerSettingNotification", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);
        /*Get the UUID from the following link
        https://msdn.microsoft.com/en-us/library/windows/desktop/aa372685(v=vs.85).aspx 
        */
        private Guid GUID_LIDSWITCH_STATE_CHANGE = new Guid("{BA3E0F4D-B817-4094-A2D1-D56379E6A0F3}");

        /// <summary>
        /// Cues windows of power setting changes
        /// </summary>
        private const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        /// <summary>
        /// Windows Message Notification of power setting change
        /// </summary>
        private const Int32 WM_POWERBROADCAST = 0x0218;

        private const Int32 PBT_POWERSETTINGCHANGE = 0x8013;

        MainViewModel _mainViewModel;

        public static MainWindow AppWindow;

        /// <summary>
        /// Null until the first notification, which only records the state, because Windows reports
        /// the current state right after registration.
        /// </summary>
        private bool? _previousLidState;

        public bool IsFirstLaunch = true;
        public MainWindow()
        {
            InitializeComponent();
            AppWindow = this;
            _mainViewModel = new MainViewModel(txt_narrtaor);
            DataContext = _mainViewModel;
            Title = MainViewModel.CleanYourDevice;
            Loaded += (sender, e) => _mainViewModel.LoadedWindowCommand.Execute(null);
            Closing += (sender, e) => _mainViewModel.ClosingCommand.Execute(e);
            SourceInitialized += MainWindow_SourceInitialized;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // Needs a window handle, which exists only once SourceInitialized fires.
            RegisterForPowerNotifications();
            //Hook.
            IntPtr MainHwnd = new WindowInteropHelper(this).Handle;
            App.Log("Hwnd - " + MainHwnd.ToString());
            if (HwndSource.FromHwnd(MainHwnd) != null)
            {
                App.Log("Hwnd1 - " + MainHwnd.ToString());
                // The hook is what receives WM_POWERBROADCAST; without it the registration has no
                // effect.
                HwndSource.FromHwnd(MainHwnd).AddHook(new HwndSourceHook(WndProc));
            }
        }
        private void RegisterForPowerNotifications()
        {
            if (Application.Current != null && Application.Current.Windows != null)
            {
                // Registers the first application window, which is this window while it is the
                // only one open.
                IntPtr handle = new WindowInteropHelper(Application.Current.Windows[0]).Handle;
                App.Log("handle - " + handle.ToString());
                RegisterPowerSettingNotification(handle, ref GUID_LIDSWITCH_STATE_CHANGE, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
        }
        #endregion API handle power/lid state notification
        #region API handle lid open/closed notification
        /// <summary>
        /// Define WndProc Hook method to handle Lid Open/Closed
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_POWERBROADCAST:
                    #region Handle Lid state change only
                    OnPowerBroadcast(wParam, lParam);
                    break;
                #endregion
                default:
                    break;
            }
            // Returns zero without setting handled, so other handlers still see every message.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handle Lid state change
        /// </summary>
        /// <param name="wParam">WParam message</param>
        /// <param name="lParam">LParam message</param>
        private void OnPowerBroadcast(IntPtr wParam, IntPtr lParam)
        {
            try
            {
                if (wParam.ToInt32() == PBT_POWERSETTINGCHANGE)
                {
                    POWERBROADCAST_SETTING posParams = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));

                    var value = Marshal.ReadInt32(lParam, (int)Marshal.OffsetOf(typeof(POWERBROADCAST_SETTING), "Data"));

                    if (posParams.PowerSetting == GUID_LIDSWITCH_STATE_CHANGE)
                    {
                        // Acts only on a real change after the first report, so repeated identical
                        // notifications are ignored.
                        if ((_previousLidState != null) && ((Convert.ToBoolean(posParams.Data) != (Convert.ToBoolean(_previousLidState)))))
                        {
                            LidStatusChanged(Convert.ToBoolean(posParams.Data));
                        }
                        _previousLidState = Convert.ToBoolean(posParams.Data);
                    }
                }

            }
            catch (Exception ex)
            {
                App.Log("Exception at Power Broadcast method - " + ex.Message);
            }
        }

        /// <summary>
        /// Handle the event after receiving the LidOpen/Closed event message
        /// </summary>
        /// <param name="isLidOpen"></param>
        private void LidStatusChanged(Boolean isLidOpen)
        {
            try
            {
                if (isLidOpen)
                {
                    App.Log($"{ DateTime.Now}: Lid opened!");
                    //Refresh the MainWindow
                    this.WindowState = WindowState.Normal;
                    Application.Current.Dispatcher.BeginInvoke(
                    new Action(() => { this.WindowState = WindowState.Maximized; }),
                    DispatcherPriority.Send);
                }
                else
                {
                    App.Log($"{ DateTime.Now}: Lid closed!");
                    this.WindowState = WindowState.Normal;
                    // Always true right after setting Normal, so the window is re-maximized on lid
                    // close as well.
                    if (this.WindowState != WindowState.Maximized)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.WindowState = WindowState.Maximized;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                App.Log("Exception at Lid Status Changed - " + ex.Message);
            }
        }
        #endregion
    }
}
