/*
 * Drives the main cleaning window and decides, from a usage record kept in the registry, whether a
 * session may start. MainViewModel's constructor asks RateLimingViewModel.GetVisible for a
 * verdict, then either records the use and builds a CleaningModeViewModel with true, or builds it
 * with false and shows the rate-limit dialog once the window loads. It also subscribes to
 * accessibility, display and relaunch-registry events; a relaunch signal reaches AgainAfterClosed,
 * which repeats the same check and replaces the cleaning model when allowed. RateLimingViewModel
 * stores the last use time and a use count as binary values encrypted through DPAPIHelper and
 * sorts them into the three UseFnRightShift states.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GarneVel.CleanYourDevice.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using GarneVel.CleanYourDevice.Utilities.Registry;
using GarneVel.CleanYourDevice.Utilities.Settings;
using GarneVel.CleanYourDevice.ViewModel;
using GarneVel.Installer;
using Microsoft.Win32;
using GarneVel.CleanYourDevice.Utilities.Settings.Hooks;

namespace GarneVel.CleanYourDevice.ViewModel
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// True only when the constructor got UseFnRightShift.Within30S; LoadedWindowCommand then
        /// shows the close and rate-limit dialogs.
        /// </summary>
        private bool notEnterCleanMode = false;

        private string _narrtaorDesc = "";

        private RateLimingViewModel _rateLimitingModel;
        private CleaningModeViewModel _cleaningModeViewModel;
        private bool _isTopMost = true;
        private Visibility _isPortraitMode = Visibility.Collapsed;

        /// <summary>
        /// SetResource assigns one of these four pack URIs as the source of the first merged
        /// dictionary; an exact string match with the current source skips the reload.
        /// </summary>
        private readonly string blackHighContrastStylePath = "Pack://application:,,,/View/Themes/BlackColorHighContrastStyles.xaml";
        private readonly string blackStylePath = "Pack://application:,,,/View/Themes/BlackColorStyles.xaml";
        private readonly string whiteHighContrastStylePath = "Pack://application:,,,/View/Themes/WhiteColorHighContrastStyles.xaml";
        private readonly string whiteStylePath = "Pack://application:,,,/View/Themes/WhiteColorStyles.xaml";
        /// <summary>
        /// ChangeLanguage runs first, and RateLimingModel must exist before GetVisible because the
        /// verdict comes from it. Any verdict other than Within30S counts as a use: RecordUsage
        /// updates the registry before the cleaning model is built with true. Within30S builds it
        /// with false and writes nothing to the registry.
        /// </summary>
        public MainViewModel(FrameworkElement narrtaorControl)
        {
            ChangeLanguage();

            NarrtaorControl = narrtaorControl;

            GridOrientation = App._flowDirection;

            RateLimingModel = new RateLimingViewModel(this);
            RateLimingViewModel.UseFnRightShift useFnRightShift;
            useFnRightShift = RateLimingModel.GetVisible();
            if (RateLimingViewModel.UseFnRightShift.Within30S != useFnRightShift)
            {
                RateLimingModel.HideDialog();
                RecordUsage(useFnRightShift);
                CleaningModel = new CleaningModeViewModel(this, true);
            }
            else
            {
                CleaningModel = new CleaningModeViewModel(this, false);
                notEnterCleanMode = true;
            }

            ForceLandscape();
            SystemEvents.UserPreferenceChanging += SystemEvents_UserPreferenceChanging;
            // Recomputed from the primary screen on every display change: 1080 wide by 1920 high
            // gives Visible, 1920 by 1080 gives Collapsed.
            SystemEvents.DisplaySettingsChanged += (object o, EventArgs e) => {
                IsPortraitMode = SystemParameters.PrimaryScreenHeight > SystemParameters.PrimaryScreenWidth ? Visibility.Visible : Visibility.Collapsed;
            };
            LaunchAgainMonitor.GetInstance().RegistryChanged += MainViewModel_RegistryChanged;
            LaunchAgainMonitor.GetInstance().StartMonitor();
            // Subscribes the shared desktop-event handler in CleaningProcess; in this class only
            // the finalizer removes it.
            CleaningProcess.WindowsHook();
        }


        ~MainViewModel()
        {
            CleaningProcess.WindowsUnHook();
        }

        /// <summary>
        /// Two guards consume a relaunch signal without acting: a true result from
        /// IsNullForRegistryChanged, or a pending IsUnlockPress; both clear IsUnlockPress and
        /// decrement FnRightShiftCount. Otherwise the part of e.Value before the first '_' is read
        /// as seconds, so "90_x" gives AgainAfterClosed(90). A value of -1 relaunches with
        /// CLOSE_COUNTDOWN and no dialog only when FnRightShiftCount is 0; any other count is
        /// decremented instead.
        /// </summary>
        private void MainViewModel_RegistryChanged(object sender, RegistryChangeEventArgs e)
        {
            try
            {
                App.Log($"====launch again [IsUnlockPress]={Constants.IsUnlockPress},[FnRightShiftAgainCount]={ Constants.FnRightShiftCount}"
                    , Logger.Level.Verbose);
                if (FnRightShiftMonitor.GetInstance().IsNullForRegistryChanged()==true)
                {
                    App.Log($"FnRightShiftMonitor:NULL", Logger.Level.Verbose);
                    Constants.IsUnlockPress = false;
                    Constants.FnRightShiftCount--;
                    return;
                }
                else if (Constants.IsUnlockPress==true)
                {
                    Constants.IsUnlockPress = false;
                    App.Log($"IsUnlockPress=FALSE", Logger.Level.Verbose);
                    Constants.FnRightShiftCount--;
                    return;
                }
                App.Log("====launch again====", Logger.Level.Verbose);
                var againtime = Convert.ToInt32(e.Value.ToString().Split('_')[0]);
                if (againtime != -1)
                {
                    AgainAfterClosed(againtime);
                }
                else
                {
                    if (Constants.FnRightShiftCount == 0)
                    {
                        AgainAfterClosed(Constants.CLOSE_COUNTDOWN, false);
                    }
                    else
                    {
                        Constants.FnRightShiftCount--;
                    }
                }
            }
            catch
            {
                // A null e.Value or a first part that is not an integer ends here and falls back
                // to the CLOSE_COUNTDOWN relaunch without the dialog.
                App.Log($"Convert error:vlaue={e.Value}", Logger.Level.Verbose);

                AgainAfterClosed(Constants.CLOSE_COUNTDOWN, false);
            }
        }

        private void SystemEvents_UserPreferenceChanging(object sender, UserPreferenceChangingEventArgs e)
        {
            // Only the Accessibility category re-runs SetColor; every other preference category is
            // ignored.
            if (e.Category == UserPreferenceCategory.Accessibility)
            {
                SetColor();
            }
        }

        public void ForceLandscape()
        {
            // Queued at Render priority and run later on the UI thread; both landscape
            // orientations give Collapsed, both portrait ones Visible, and any other value leaves
            // IsPortraitMode as it was.
            Application.Current?.Dispatcher?.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                var orientation = DisplayMethods.GetDisplayState();
                switch (orientation)
                {
                    //Default(Landscape)
                    case DisplayMethods.DisplayOrientation.Default:
                    case DisplayMethods.DisplayOrientation.Landscape_Flipped:
                        IsPortraitMode = Visibility.Collapsed;
                        break;
                    //Portrait
                    case DisplayMethods.DisplayOrientation.Portrait:
                    case DisplayMethods.DisplayOrientation.Portrait_Flipped:
                        IsPortraitMode = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }));
        }
        public void SetColor()
        {
            // High contrast takes precedence over the app theme: a white high-contrast scheme gets
            // three black brushes with the white high-contrast styles, and any other scheme gets
            // the light brushes with the black high-contrast styles. Without high contrast, Dark
            // or Light from VantageTheme picks the set, and any other value falls back to
            // GetIsDarkTheme.
            Application.Current?.Dispatcher?.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                if (SystemParameters.HighContrast)
                {
                    var highContrast = WindowsHelperAccessibilityKeys.GetHighContrastTheme();
                    if (WindowsHelperAccessibilityKeys.HighContrast.White == highContrast)
                    {
                        SetResource(Constants.Black, Constants.Black, Constants.Black, whiteHighContrastStylePath);
                    }
                    else
                    {
                        SetResource(Constants.Red_Light, Constants.Green_Light, Constants.Yellow_Light, blackHighContrastStylePath);
                    }
                }
                else
                {
                    switch (CleaningModeViewModel.VantageTheme)
                    {
                        case CleaningModeViewModel.Theme.Dark:
                            SetResource(Constants.Red_Dark, Constants.Green_Dark, Constants.Yellow_Dark, blackStylePath);
                            break;
                        case CleaningModeViewModel.Theme.Light:
                            SetResource(Constants.Red_Light, Constants.Green_Light, Constants.Yellow_Light, whiteStylePath);
                            break;
                        default:
                            {
                                if (CleaningModeViewModel.GetIsDarkTheme())
                                {
                                    SetResource(Constants.Red_Dark, Constants.Green_Dark, Constants.Yellow_Dark, blackStylePath);
                                }
                                else
                                {
                                    SetResource(Constants.Red_Light, Constants.Green_Light, Constants.Yellow_Light, whiteStylePath);
                                }
                                break;
                            }

                    }
                }
            }));
        }
        /// <summary>
        /// The brushes in Constants are replaced on every call; the first merged dictionary is
        /// reloaded only when its source string differs, so repeated calls with the same theme keep
        /// the loaded styles. Needs at least one merged dictionary with a Source, otherwise the
        /// index or OriginalString access throws.
        /// </summary>
        private void SetResource(Brush red, Brush green, Brush yellow, string stylePath)
        {
            Constants.Red = red;
            Constants.Green = green;
            Constants.Yellow = yellow;
            if (!stylePath.Equals(Application.Current.Resources.MergedDictionaries[0].Source.OriginalString))
            {
                Application.Current.Resources.MergedDictionaries[0].Source = new Uri(stylePath);
            }
        }
        /// <summary>
        /// Does nothing while a cleaning session runs. Within30S only calls
        /// CleaningModel.ShowDialog, and only when notShowDialog is true. Any other verdict shows
        /// the main view, records a use, disposes the old model, stores seconds in
        /// Constants.totaltimerSeconds, which RecordStartTime later writes as TotalTime, and builds
        /// the new model.
        /// </summary>
        public void AgainAfterClosed(int seconds, bool notShowDialog = true)
        {
            if(!CleaningProcess.IsCleanMode)
            { 
                var useFnRightShift = RateLimingModel.GetVisible();
                if (RateLimingViewModel.UseFnRightShift.Within30S == useFnRightShift)
                {
                    if (notShowDialog)
                    {
                        CleaningModel.ShowDialog();
                    }
                }
                else
                {
                    CleaningModel.ShowMianView();
                    RateLimingModel.HideDialog();
                    RecordUsage(useFnRightShift);

                    CleaningModel.Dispose();
                    Constants.totaltimerSeconds = seconds;
                    // The replacement is queued, so until the dispatcher runs it CleaningModel
                    // still refers to the disposed model.
                    Application.Current?.Dispatcher?.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        CleaningModel = new CleaningModeViewModel(this, true);
                    }));
                }
            }
        }

        public void RecordUsage(RateLimingViewModel.UseFnRightShift status)
        {
            // MoreThanOneHour restarts the count at 1 with the current time; any other status adds
            // one to the stored count. Example: a stored count of 2 becomes 3, after which
            // GetVisible also applies its RateInterval check.
            if (RateLimingViewModel.UseFnRightShift.MoreThanOneHour == status)
            {
                RateLimingModel.ReRecord();
            }
            else
            {
                RateLimingModel.RecordUsageTimeAndCount(false);
            }
        }

        private void ChangeLanguage()
        {
            CleanYourDevice = MultiLanguage.CleanYourDevice;
            OnPropertyChanged("CleanYourDevice");
        }

        /// <summary>
        /// Static, so every instance shares this text; it is set from MultiLanguage when a
        /// MainViewModel is constructed.
        /// </summary>
        public static string CleanYourDevice { get; private set; }

        public ICommand LoadedWindowCommand
        {
            get
            {
                // Each read builds a new RelayCommand. On load the window is maximized, and the
                // dialogs appear only when the constructor held back the session.
                return new RelayCommand(() =>
                {
                    MainWindow.AppWindow.WindowState = WindowState.Maximized;
                    if (notEnterCleanMode)
                    {
                        CleaningModel.ShowCloseDialog(true);
                        RateLimingModel.ShowDialog();
                    }
                });
            }
        }

        public RelayCommand<CancelEventArgs> ClosingCommand
        {
            get
            {
                // Every close request is cancelled here; when App.IsAppClose is false the request
                // goes to the cleaning model, and when it is true this handler does nothing more.
                return new RelayCommand<System.ComponentModel.CancelEventArgs>((e) =>
                {
                    e.Cancel = true;
                    if (!App.IsAppClose)
                    {
                        CleaningModel.App_AppCloseEvent();
                    }
                });
            }
        }
        public CleaningModeViewModel CleaningModel
        {
            get { return _cleaningModeViewModel; }
            set
            {
                _cleaningModeViewModel = value;
                OnPropertyChanged("CleaningModel");
            }
        }

        public bool IsTopMost
        {
            get { return _isTopMost; }
            set
            {
                _isTopMost = value;
                OnPropertyChanged("IsTopMost");
            }
        }

        public string NarrtaorDesc
        {
            get { return _narrtaorDesc; }
            set
            {
                _narrtaorDesc = value;
                OnPropertyChanged("NarrtaorDesc");
            }
        }

        public Visibility IsPortraitMode
        {
            get { return _isPortraitMode; }
            set
            {
                _isPortraitMode = value;
                OnPropertyChanged("IsPortraitMode");
            }
        }

        /// <summary>
        /// rate limiting
        /// </summary>
        public RateLimingViewModel RateLimingModel
        {
            get { return _rateLimitingModel; }
            set
            {
                _rateLimitingModel = value;
                OnPropertyChanged("RateLimingModel");
            }
        }
        public FrameworkElement NarrtaorControl
        {
            get;
            set;
        }
    }

    public class RateLimingViewModel : BaseViewModel
    {
        public enum UseFnRightShift
        {
            Within30S,
            NotMoreThanOneHour,
            MoreThanOneHour
        }

        /// <summary>
        /// Back-reference used only by OkClickEx to move focus to the cleaning model's close
        /// button.
        /// </summary>
        private MainViewModel mainViewModel;

        private int _remainingInterval;

        private Visibility _rateLimitingDialogVisibility = Visibility.Collapsed;

        //using "yyyy MM dd HH mm ss" format 
        private string DateFormat = "yyyy MM dd HH mm ss";
        /// <summary>
        /// At or above this count GetVisible also applies the RateInterval check; below it only the
        /// one-hour reset is tested.
        /// </summary>
        private readonly int MaxCount = 3;

        private bool _okButtonFocus;

        public RateLimingViewModel(MainViewModel ObjmainViewModel)
        {
            mainViewModel = ObjmainViewModel;
            _remainingInterval = Constants.RateInterval;
        }

        public int RemainingInterval
        {
            get { return _remainingInterval; }
            set
            {
                _remainingInterval = value;
                OnPropertyChanged("RemainingInterval");
            }
        }

        public Visibility RateLimitingDialogVisibility
        {
            get { return _rateLimitingDialogVisibility; }
            set
            {
                _rateLimitingDialogVisibility = value;
                OnPropertyChanged("RateLimitingDialogVisibility");
            }
        }

        public bool OkButtonFocus
        {
            get { return _okButtonFocus; }
            set
            {
                _okButtonFocus = value;
                OnPropertyChanged("OkButtonFocus");
            }
        }

        private RelayCommand _okRelayCommand;
        public RelayCommand OkRelayCommand
        {
            get
            {
                return _okRelayCommand ??
                    (_okRelayCommand = new RelayCommand(() => OkClickEx(), () => true));
            }
            set
            {
                _okRelayCommand = value;
                OnPropertyChanged("OkRelayCommand");
            }
        }
        private void OkClickEx()
        {
            HideDialog();
            mainViewModel.CleaningModel.SetCloseButtonFocus(true);
        }
        public void HideDialog()
        {
            RateLimitingDialogVisibility = Visibility.Collapsed;
            OkButtonFocus = false;
        }

        public void ShowDialog()
        {
            RateLimitingDialogVisibility = Visibility.Visible;
            // The dialog becomes visible at once; OkButtonFocus is set to true about 50 ms later
            // from a background task, separate from the visibility change.
            Task.Factory.StartNew(() => { Thread.CurrentThread.IsBackground = true; Thread.Sleep(50); OkButtonFocus = true; });
        }

        /// <summary>
        /// With a count of 3 or more: over 3600 s gives MoreThanOneHour, over
        /// Constants.RateInterval gives NotMoreThanOneHour, otherwise Within30S. With fewer than 3
        /// uses, only the hour is checked. Example: a missing time reads as one day, 86400 s, and
        /// gives MoreThanOneHour whatever the count; a count of 1 with 100 s elapsed gives
        /// NotMoreThanOneHour.
        /// </summary>
        public UseFnRightShift GetVisible()
        {
            if (GetCount() >= MaxCount)
            {
                if (MoreThanOneHour())
                {
                    //reset flag
                    return UseFnRightShift.MoreThanOneHour;
                }
                else if (MoreThan30S())
                {
                    //donot show ratelimiting
                    return UseFnRightShift.NotMoreThanOneHour;
                }
                return UseFnRightShift.Within30S;
            }
            else if (MoreThanOneHour())
            {
                //reset flag
                return UseFnRightShift.MoreThanOneHour;
            }
            //donot show ratelimiting
            return UseFnRightShift.NotMoreThanOneHour;
        }
        public bool MoreThanOneHour()
        {
            // Elapsed seconds are truncated to int before the comparison, so 3600.9 s is not more
            // than an hour.
            return (int)GetRemainingInterval().TotalSeconds > 3600;
        }
        public bool MoreThan30S()
        {
            return (int)GetRemainingInterval().TotalSeconds > Constants.RateInterval;
        }

        /// <summary>
        /// A missing, empty or undecryptable value returns one day, so it always counts as more
        /// than an hour. A string that does not match DateFormat is overwritten with the current
        /// time and an interval of 0 is returned.
        /// </summary>
        public TimeSpan GetRemainingInterval()
        {
            string strTime = EncryptedDataToString(RegistryTools.ReadData(Constants.RegistryKeyPath_QuickClean, Constants.RegistryKey_UsageTime)[0]);
            if (DPAPIHelper.ERROR.Equals(strTime) || string.Empty.Equals(strTime))
            {
                return new TimeSpan(1, 0, 0, 0);
            }
            else
            {
                DateTime time = DateTime.Now;
                try
                {
                    time = DateTime.ParseExact(strTime, DateFormat, System.Globalization.CultureInfo.CurrentCulture);
                }
                catch (FormatException)
                {
                    RecordUsageTime();
                    return new TimeSpan(0);
                }
                DateTime dt = strTime != string.Empty ? time : DateTime.Now;
                return DateTime.Now - dt;
            }
        }

        public int GetCount()
        {
            // Element 0 of ReadData's result holds the stored value; missing, empty or
            // undecryptable data counts as 0 uses.
            string count = EncryptedDataToString(RegistryTools.ReadData(Constants.RegistryKeyPath_QuickClean, Constants.RegistryKey_UsageCount)[0]);
            if (DPAPIHelper.ERROR.Equals(count) || string.Empty.Equals(count))
            {
                return 0;
            }
            else
            {
                return count != string.Empty ? Convert.ToInt32(count) : 0;
            }
        }

        public void ReRecord()
        {
            RecordUsageTimeAndCount(true);
        }

        /// <summary>
        /// (Over 1 hour)reuse 1;(Within 1 hour)set cout+1
        /// </summary>
        public void RecordUsageTimeAndCount(bool reset = false)
        {
            // The current count is read first so the time and the incremented count go out in one
            // RecordData call; a stored 2 is written back as 3.
            if (!reset)
            {
                int count = GetCount();
                RegistryTools.RecordData(Constants.RegistryKeyPath_QuickClean, new Constants.RegistryKeyVlaue(Constants.RegistryKey_UsageTime, Encrypt(DateTime.Now.ToString(DateFormat)), RegistryValueKind.Binary),
                    new Constants.RegistryKeyVlaue(Constants.RegistryKey_UsageCount, Encrypt((++count).ToString()), RegistryValueKind.Binary));
            }
            else
            {
                RegistryTools.RecordData(Constants.RegistryKeyPath_QuickClean, new Constants.RegistryKeyVlaue(Constants.RegistryKey_UsageTime, Encrypt(DateTime.Now.ToString(DateFormat)), RegistryValueKind.Binary),
                    new Constants.RegistryKeyVlaue(Constants.RegistryKey_UsageCount, Encrypt((1).ToString()), RegistryValueKind.Binary));
            }
        }
        /// <summary>
        /// Rewrites only the time and leaves the count unchanged; GetRemainingInterval calls it
        /// when the stored time cannot be parsed.
        /// </summary>
        public void RecordUsageTime()
        {
            RegistryTools.RecordData(Constants.RegistryKeyPath_QuickClean, 
                new Constants.RegistryKeyVlaue(Constants.RegistryKey_UsageTime, Encrypt(DateTime.Now.ToString(DateFormat)), RegistryValueKind.Binary));
        }


        public void RecordUsageCount(int count)
        {
            RegistryTools.RecordData(Constants.RegistryKeyPath_QuickClean, 
                new Constants.RegistryKeyVlaue(Constants.RegistryKey_UsageCount, Encrypt(count.ToString()), RegistryValueKind.Binary));
        }

        /// <summary>
        /// A null value becomes an empty array and then an empty string, and any exception,
        /// including a value that is not a byte array, also gives an empty string; callers treat
        /// empty the same as DPAPIHelper.ERROR.
        /// </summary>
        private string EncryptedDataToString(object obj)
        {
            try
            {
                byte[] datas = obj != null ? (byte[])obj : new byte[] { };

                string dataString = string.Empty;
                if (datas.Length != 0)
                {
                    dataString = Decrypt(datas);
                }
                
                return dataString;
            }
            catch
            {
                return string.Empty;
            }
        }

        private byte[] Encrypt(string str)
        {
            return DPAPIHelper.Encrypt(str);
        }

        private string Decrypt(byte[] data)
        {
            return DPAPIHelper.Decrypt(data);
        }
    }
}
