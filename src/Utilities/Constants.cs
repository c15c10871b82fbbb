/*
 * Holds the app's shared constants and mutable static state: single-instance mutex names, registry
 * paths and value names, timer limits, power-setting index slots and brushes. It also has helpers
 * for registry value records, binary formatting and visual-tree lookup. Every non-const field is a
 * public static with no locking, so any code may replace it and readers see whatever was last
 * assigned.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Media;

namespace GarneVel.CleanYourDevice.Utilities
{
    public static class Constants
    {
        public const string currentMutexName = "GarneVel.CleanYourDevice";
        public const string oldMutexName1 = "Clean Your Device";
        public const string oldMutexName2 = "Lenovo Quick Clean";
        public const string RegistryKey = @"SYSTEM\CurrentControlSet\Services\IBMPMSVC\Parameters2\Type10\Notification";
        public const string RegistryKey_Type13 = "Type13";
        public const string RegistryKeyPath_QuickClean = @"SOFTWARE\Evritra\QuickClean";
        public const string RegistryKey_StartTime = "StartTime";
        public const string RegistryKey_TotalTime = "TotalTime";
        public const string RegistryKey_StopTime = "StopTime";
        public const string RegistryKey_IsDisableTouchPad = "IsDisableTouchPad";
        public const string RegistryKey_UsageTime = "NotTempData1";
        public const string RegistryKey_UsageCount = "NotTempData2";
        public const string RegistryKey_Again = "Again";
        public const int CLOSE_COUNTDOWN = 120;
        /// <summary>
        /// 30 minutes in seconds: (15 + 15) * 60 = 1800.
        /// </summary>
        public const int MAX_TIME = ((15 + 15) * 60);
        public const int MIN_TIME = 1;
        public const int RateInterval = 30;
        /// <summary>
        /// Starts equal to CLOSE_COUNTDOWN (120) but, unlike the const, can change at run time.
        /// </summary>
        public static int totaltimerSeconds = CLOSE_COUNTDOWN;
        public static int narrtaorInterval = RateInterval;
        public static bool PressCtrlAltDel_OR_WinL = false;
        /// <summary>
        /// Each Read*ValueIndex slot starts at 0 and is writable, so it holds the last value stored
        /// for the process.
        /// </summary>
        public static uint PowerReadACValueIndex = 0;
        public static uint PowerReadDCValueIndex = 0;
        public static uint LidReadACValueIndex = 0;
        public static uint LidReadDCValueIndex = 0;
        public static uint SbtnReadACValueIndex = 0;
        public static uint SbtnReadDCValueIndex = 0;
        public static uint SleepReadACValueIndex = 0;
        public static uint SleepReadDCValueIndex = 0;
        public static uint HibernateReadACValueIndex = 0;
        public static uint HibernateReadDCValueIndex = 0;
        public static uint ScreenReadACValueIndex = 0;
        public static uint ScreenReadDCValueIndex = 0;
        public static uint PMdrivermethodoutput = 0;
        public static Brush Red_Light = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B91C1C"));
        public static Brush Yellow_Light = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C2410C"));
        public static Brush Green_Light = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1D4ED8"));
        public static Brush Red_Dark = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F87171"));
        public static Brush Yellow_Dark = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FDBA74"));
        public static Brush Green_Dark = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#93C5FD"));
        /// <summary>
        /// Red, Yellow and Green begin as the _Dark brushes; as writable statics, assigning the
        /// _Light ones affects every reader that fetches them afterwards.
        /// </summary>
        public static Brush Red = Red_Dark;
        public static Brush Yellow = Yellow_Dark;
        public static Brush Green = Green_Dark;
        public static Brush White = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
        /// <summary>
        /// Unlike the other brushes, this is the system window-text brush, not a fixed color.
        /// </summary>
        public static Brush Black = SystemColors.WindowTextBrush;
        public static Brush RadialSegmentColor = Green_Dark;
        public static bool IsUnlockPress = false;
        public static int FnRightShiftCount = 0;

        /// <summary>
        /// Pairs a registry value name with its data and the RegistryValueKind to write it as;
        /// RegistryTools.RecordData takes an array of these.
        /// </summary>
        public struct RegistryKeyVlaue
        {
            public string ValueName { get; }
            public object Value { get; }
            public RegistryValueKind DataType { get; }
            public RegistryKeyVlaue(string ValueName, object Value, RegistryValueKind DataType)
            {
                this.ValueName = ValueName;
                this.Value = Value;
                this.DataType = DataType;
            }
            /// <summary>
            /// RegistryValueKind.Unknown lets SetValue pick the registry type from the value.
            /// </summary>
            public RegistryKeyVlaue(string ValueName, object Value) : this(ValueName, Value, RegistryValueKind.Unknown) { }
        }

        /// <summary>
        /// Parses regValue as a 32-bit signed integer and returns its base-2 digits left-padded
        /// with zeros to 32 characters, e.g. "5" gives 29 zeros then 101. A negative number already
        /// yields 32 two's-complement digits. Null, non-numeric or out-of-range text makes
        /// int.Parse throw; the message is logged and an empty string is returned.
        /// </summary>
        public static string ConvertToBinary(string regValue)
        {
            try
            {
                return Convert.ToString(int.Parse(regValue), 2).PadLeft(32, '0');
            }
            catch (Exception ex)
            {
                App.Log(ex.Message, Logger.Level.Error);
                return "";
            }
        }

        /// <summary>
        /// Depth-first search below obj for the first element of type T whose Name equals name
        /// exactly (case-sensitive). Each child is tested before its own descendants, and its
        /// descendants before later siblings. Returns null when nothing matches or when the walk
        /// throws.
        /// </summary>
        public static T FindChild<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if (child != null)
                    {
                        T lable = child as T;
                        if (lable != null && lable.Name.Equals(name))
                        {
                            return lable;
                        }
                    }

                    T childOfChild = FindChild<T>(child, name);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
