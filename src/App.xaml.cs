/*
 * Decides at startup whether this WPF process should run and, if so, shows the main window. It
 * exits early when setup (OOBE) is incomplete, when a matching installed package version is found,
 * when an older or current instance already holds its named mutex, or when the active console
 * session is not unlocked. Surviving launches own the current mutex, load the localized strings
 * into shared static state (LanguageInfo, language, _flowDirection) before MainWindow is built,
 * and queue an enclosure-type check that closes the app on anything other than a notebook or
 * laptop. Closed sets IsAppClose and shuts down, which runs Application_Exit to stop the monitors
 * and release the mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using Windows.Foundation.Metadata;
using Windows.Management.Deployment;
using GarneVel.CleanYourDevice.Utilities;
using Microsoft.Win32;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;
using Evritra.VantageService.Utilities.DeviceInformation.OS;
using Evritra.VantageService.Utilities.RegistryUtil;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;

namespace GarneVel.CleanYourDevice
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // The handler is removed again in Application_Exit, so exceptions are only swallowed
            // while the app is running.
            DispatcherUnhandledException+=new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }

        /// <summary>
        /// Set by PrepareLocalizationResources: RightToLeft for "ar" or "he", otherwise
        /// LeftToRight.
        /// </summary>
        public static FlowDirection _flowDirection = FlowDirection.LeftToRight;
        public static bool IsAppClose = false;

        private Mutex newInstanceMutex;

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;//avoid process exit after  an exception occurs.
            // Every swallowed dispatcher exception also releases the input devices through
            // CleaningProcess.
            CleaningProcess.ReleaseInputDevices();
        }

        public static void Closed()
        {
            // The flag is set before Shutdown is requested, so code that runs during shutdown can
            // already read it as true.
            IsAppClose = true;
            Application.Current?.Shutdown();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Log("Application Close/Shutdown", LogUtil.Logger.Level.Debug);
            DispatcherUnhandledException -= new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            FnRightShiftMonitor.GetInstance()?.StopMonitor();
            LaunchAgainMonitor.GetInstance()?.StopMonitor();
            try
            {
                // ReleaseMutex throws if this thread does not own the mutex, for example when
                // startup closed before creating it; the empty catch keeps shutdown going.
                newInstanceMutex?.ReleaseMutex();
            }
            catch
            { }
        }

        #region Import RPC methods
        [DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool AttachConsole(int id);

        [DllImport("Wtsapi32.dll", EntryPoint = "WTSQuerySessionInformationW", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool WTSQuerySessionInformationW(IntPtr hServer, uint SessionId, WTS_INFO_CLASS WTSInfoClass, ref IntPtr ppBuffer, ref uint pBytesReturned);

        [DllImport("Wtsapi32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern void WTSFreeMemory(IntPtr pMemory);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)] 
        public static extern uint WTSGetActiveConsoleSessionId();
        #endregion
        /// <summary>
        /// Marks a launch with no arguments or an empty first argument. The same value is passed to
        /// AttachConsole as the parent-process id.
        /// </summary>
        public const int LUANCH_FROM_DRIVER = -1;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            Win32Methods.OOBEComplete(out bool OOBEComplete);
            Log($"OOBE Complete status:{OOBEComplete}", LogUtil.Logger.Level.Debug);
            var IsVantage22 = VantageVersionIsRelease22();
            // Both checks run before anything else, so a failed setup check or a positive version
            // match ends the process before any mutex or window exists.
            if (!OOBEComplete||IsVantage22)
            {
                Closed();
                return;
            }
            Log($"------Get process state------", LogUtil.Logger.Level.Debug);
            // No arguments gives -1, "45" gives 45, and a non-numeric argument such as "abc" gives
            // 0, because int.TryParse writes 0 when it fails.
            int luanchModel = GetStartupParameter(e);
            #region Check process state
            // Older instances are only deferred to on an argument-less launch; a launch with a
            // numeric argument goes straight to the current-instance check.
            if (luanchModel == LUANCH_FROM_DRIVER&&IsOldAppExists())
            {
                Closed();
                return;
            }else if (IsNewAppExists())
            {
                Log($"------new app exist------", LogUtil.Logger.Level.Debug);
                // The stored value is the launch value, an underscore and a 12-hour timestamp,
                // e.g. "30_03:15:07:042". This records the request for the running instance and
                // then closes this one.
                RegistryTools.RecordData(Constants.RegistryKeyPath_QuickClean, new Constants.RegistryKeyVlaue(Constants.RegistryKey_Again, $"{luanchModel}_{DateTime.Now.ToString("hh:mm:ss:fff")}", RegistryValueKind.String));
                Closed();
                return;
            }
            #endregion
            PrepareLocalizationResources();
            // The queued check runs only after App_Startup returns, so the window below may
            // already be shown when a non-laptop enclosure triggers Closed.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                #region Check machine type
                Log("------Get Machine Type------", LogUtil.Logger.Level.Debug);
                ISmbInfo info = Evritra.VantageService.Utilities.DeviceInformation.Smbios.SmbInfoFactory.GenerateSmbInfo();
                var isNotebook = EnclosureType.Notebook == info.EvritraEnclosureType;
    	        var isLaptop = EnclosureType.Laptop == info.EvritraEnclosureType;
    	        if (!(isNotebook || isLaptop))
                {
                    Log($"Is Notebook: {isNotebook},Is Laptop: {isLaptop}", LogUtil.Logger.Level.Debug);
                    Closed();
                    return;
                }
                #endregion
            }));
            #region Create a single run mutex and show the main win
            // Created with initial ownership; later launches detect it through IsNewAppExists, and
            // a launch that lost the race to create it closes here.
            newInstanceMutex = new Mutex(true, Constants.currentMutexName, out bool createdNew);
            if (!createdNew)
            {
                Closed();
                return;
            }

            //Judge whether the current user's status is locked.
            WTSINFOEXW wtsinfoex;
            uint SessionId = 0;
            uint retLenHgt = 0;
            int sessionFlags = 0;//0–Locked 1–Unlocked(Available)
            IntPtr ppBugffer = IntPtr.Zero;
            // sessionFlags stays 0 if the query fails or the returned level is not 1, so those
            // cases are treated as locked and the app closes.
            SessionId = WTSGetActiveConsoleSessionId();
            if (WTSQuerySessionInformationW(System.IntPtr.Zero, SessionId, WTS_INFO_CLASS.WTSSessionInfoEx, ref ppBugffer, ref retLenHgt))
            {
                wtsinfoex = (WTSINFOEXW)Marshal.PtrToStructure(ppBugffer, typeof(WTSINFOEXW));
                // The structure was copied out by PtrToStructure, so the native buffer can be
                // freed before its fields are read.
                WTSFreeMemory(ppBugffer);
                if (wtsinfoex.Level == 1)
                {
                    sessionFlags = wtsinfoex.Data.WTSInfoExLevel1.SessionFlags;
                }
            }
            if (sessionFlags != 0)
            {
                try
                {
                    // The launch value becomes the countdown, clamped to MAX_TIME from above.
                    // Anything under MIN_TIME becomes CLOSE_COUNTDOWN, e.g. an argument-less
                    // launch (-1) whenever MIN_TIME is above -1.
                    Constants.totaltimerSeconds = luanchModel;
                    if (Constants.totaltimerSeconds >= Constants.MAX_TIME)
                    {
                        Constants.totaltimerSeconds = Constants.MAX_TIME;
                    }
                    else if (Constants.totaltimerSeconds < Constants.MIN_TIME)
                    {
                        Constants.totaltimerSeconds = Constants.CLOSE_COUNTDOWN;
                    }
                    MainWindow mainWindow = new MainWindow();
                    mainWindow.Show();
                }
                catch (UriFormatException ex)
                {
                    // This path closes without calling CleaningProcess.CleanComplete, unlike the
                    // general catch below.
                    Log("Unable to locate Resource Dictionary file" + ex.Message);
                    Closed();
                }
                catch (Exception ex)
                {
                    Log("Unable to locate Resource Dictionary file" + ex.Message);
                    // Any other startup failure ends the cleaning flow so blocked input is not
                    // left behind, then closes so the mutex does not block later launches.
                    CleaningProcess.CleanComplete();
                    Closed();
                }
            }
            else
            {
                Log("System is in locked state.");
                Closed();
            }
            #endregion
        }
        /// <summary>
        /// Returns true only if the current user has a package with the hard-coded family name and
        /// its four-part version string contains either hard-coded fragment. Contains matches
        /// substrings, so any longer version that includes a fragment also counts. No matching
        /// package, or any exception (which is logged), gives false.
        /// </summary>
        private bool VantageVersionIsRelease22()
	    {
		    string VANTAGE_Commercial_FamilyName = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";
		    string VANTAGE_Commercial_2_1= "10.2503";
		    string VANTAGE_Commercial_2_2 = "10.12503";
		    bool isVantage22 = false;
		    try
		    {
			    var instance = new Windows.Management.Deployment.PackageManager();
			    // An empty user security id asks PackageManager for packages of the current user.
			    var packages = instance.FindPackagesForUser(string.Empty);
			    var package = packages.FirstOrDefault(p => p.Id != null && p.Id.FamilyName == VANTAGE_Commercial_FamilyName);
			    if(package != null)
			    {
				    Version version = new Version(package.Id.Version.Major, package.Id.Version.Minor, package.Id.Version.Build, package.Id.Version.Revision);
				    if (version.ToString().Contains(VANTAGE_Commercial_2_1) || version.ToString().Contains(VANTAGE_Commercial_2_2))
				    {
					    isVantage22 = true;
				    }
				    else
				    {
					    isVantage22 = false;
				    }
			    }
		    }
		    catch (Exception ex)
		    {
			    Log("VantageVersionIsRelease22:" + ex.ToString());
		    }
		    return isVantage22;
	    }
        /// <summary>
        /// Takes the current locale, or the parent culture name of the Windows setting language
        /// when that is null, lower-cases it and maps it to a resource suffix.
        /// </summary>
        public static string GetLanguage()
        {
            var windowsInfo = new WindowsInfo(new RegistryHelper());
            var _lang = windowsInfo.CurrentLocale ?? Win32Methods.GetCurrentWindowsSettingLanguage().Parent.Name;
            string lang = _lang.ToLowerInvariant();

            Log("read windows language:" + lang);
            // Chinese region codes fold into script names, "no" becomes "nb" and the Serbian forms
            // become "sr-Latn". Every other tag keeps only its first segment, e.g. "pt-br" to "pt"
            // and "en-us" to "en".
            switch (lang)
            {
                case "zh-cn":
                case "zh-sg":
                case "zh-hans":
                    lang = "zh-Hans";
                    break;
                case "zh-tw":
                case "zh-hk":
                case "zh-mo":
                case "zh-hant":
                    lang = "zh-Hant";
                    break;
                case "no":
                    lang = "nb";
                    break;
                case "sr-latn":
                case "sr":
                case "sr-latn-rs":
                    lang = "sr-Latn";
                    break;
                default:
                    var langParts = lang.Split(new[] { '-' });
                    if (langParts.Length >= 1)
                    {
                        lang = langParts[0];
                    }
                    break;
            }
            return lang;
        }
        /// <summary>
        /// Filled by PrepareLocalizationResources from an embedded XML file, and is the English
        /// table whenever the detected language has no resource.
        /// </summary>
        public static Dictionary<string, string> LanguageInfo;
        public static string language = "en";
        public static void PrepareLocalizationResources()
        {
            System.IO.Stream resourceFileStream = null;
            string windowsDisplayLanguage = string.Empty;
            try
            {
                windowsDisplayLanguage = GetLanguage();
                // language keeps the detected code even when the resource lookup below falls back
                // to English, e.g. "xx" with no QuickClean-xx.xml leaves language "xx" and
                // LanguageInfo in English.
                language = windowsDisplayLanguage;

                Log("Current windows display language:" + windowsDisplayLanguage);
                Assembly exe = Assembly.GetExecutingAssembly();
                if (exe != null)
                {
                    resourceFileStream = exe.GetManifestResourceStream("GarneVel.CleanYourDevice.Resources.QuickClean-" + windowsDisplayLanguage + ".xml");
                    if (resourceFileStream == null)
                    {
                        windowsDisplayLanguage = "en";
                        resourceFileStream = exe.GetManifestResourceStream("GarneVel.CleanYourDevice.Resources.QuickClean-" + windowsDisplayLanguage + ".xml");
                    }
                    // Checked after the fallback, so a language without its own resource always
                    // gets LeftToRight.
                    if (string.Compare(windowsDisplayLanguage, "ar", true) == 0 || string.Compare(windowsDisplayLanguage, "he", true) == 0)
                    {
                        Log("Current windows display language: ar or he");
                        _flowDirection = FlowDirection.RightToLeft;
                    }
                    else
                    {
                        _flowDirection = FlowDirection.LeftToRight;
                    }
                    LanguageInfo = LanguageParser.ParseLanguageXML(resourceFileStream);

                    resourceFileStream.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the try block, including GetLanguage or the parser, reloads the
                // English resource.
                Assembly exe = Assembly.GetExecutingAssembly();
                if (exe != null)
                {
                    // Use en as local reource
                    resourceFileStream = exe.GetManifestResourceStream("GarneVel.CleanYourDevice.Resources.QuickClean-en.xml");
                    LanguageInfo = LanguageParser.ParseLanguageXML(resourceFileStream);
                    resourceFileStream.Close();
                    Log("Unable to set current culture" + ex.Message);
                }
            }
            // Runs after LanguageInfo is filled on both the success and the fallback path.
            MultiLanguage.init();
        }
        /// <summary>
        /// Only the first argument is read; any further arguments are ignored.
        /// </summary>
        private int GetStartupParameter(StartupEventArgs e)
        {
            int i = LUANCH_FROM_DRIVER;
            if(null != e.Args && e.Args.Length != 0)
            {
                AttachConsole(LUANCH_FROM_DRIVER);//ATTACH_PARENT_PROCESS
                if (e.Args[0] != string.Empty)
                {
                    int.TryParse(e.Args[0], out i);
                }
            }

            return i;
        }

        /// <summary>
        /// Returns true if either of the two older mutex names can be opened, checking the literal
        /// name first and oldMutexName1 only when that fails.
        /// </summary>
        public static bool IsOldAppExists()
        {
            bool isExists = false;
            Mutex mutex;
            isExists = Mutex.TryOpenExisting("Evritra Quick Clean", out mutex);
            if (isExists)
            {
                Log($"The Old App(Evritra Quick Clean) process already exists",LogUtil.Logger.Level.Debug);
            }
            else
            {
                isExists = Mutex.TryOpenExisting(Constants.oldMutexName1, out mutex);
                if (isExists)
                {
                    Log($"The Old App(Clean Your Device) process already exists", LogUtil.Logger.Level.Debug);
                }
            }
            return isExists;
        }
        /// <summary>
        /// Opening the mutex succeeds while any process holds a handle to currentMutexName, which
        /// App_Startup creates for the surviving instance.
        /// </summary>
        private bool IsNewAppExists()
        {
            Mutex mutex;
            bool isExists = Mutex.TryOpenExisting(Constants.currentMutexName, out mutex);
            if (isExists)
            {
                Log($"The new App process already exists", LogUtil.Logger.Level.Debug);
            }
            return isExists;
        }

        /// <summary>
        /// Writes to the console first, which is only visible after AttachConsole joined a parent
        /// console, then calls Logger.Setup on every call before logging at the given level.
        /// </summary>
        public static void Log(string message, LogUtil.Logger.Level level = LogUtil.Logger.Level.Debug)
        {
            System.Console.WriteLine(message);
            LogUtil.Logger.Setup(@"GarneVel.CleanYourDevice");
            Evritra.VantageService.Utilities.LogUtil.Logger.Log(level, message);
        }
    }
}
