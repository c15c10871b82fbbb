/*
 * Sizes the landscape cleaning screen's text in two ways. UpdateSize scales three sizes and line
 * heights by the system text scale factor and publishes them through PropertyChanged; it runs on
 * Loaded and on each scale change until Unloaded. AdjustAllFontSizes runs only on Loaded and sets
 * the fonts of two named TextBlocks directly from the primary screen size. The control also
 * returns SkipAutomationPeer, so UI automation sees it without children.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using GarneVel.CleanYourDevice.Utilities;
using Windows.UI.ViewManagement;

namespace GarneVel.CleanYourDevice.View
{
    public partial class LandscapeCleaningMode : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Unscaled defaults, used by bindings until the first UpdateSize runs.
        /// </summary>
        private double _textSize_42 = 42;
        private double _textLineHeight_52 = 52;
        private double _textSize_28 = 28;
        private double _textLineHeight_32 = 32;
        private double _textSize_20 = 20;
        private double _textLineHeight_28 = 28;

        UISettings _uiSettings;
        public LandscapeCleaningMode()
        {
            InitializeComponent();
            _uiSettings = new UISettings();
            Loaded += LandscapeCleaningMode_Loaded;
            Unloaded += (sender, e) => _uiSettings.TextScaleFactorChanged -= OnTextSizeChanged;
        }

        /// <summary>
        /// Sizing runs first on Loaded, then the handler is attached; Unloaded detaches it.
        /// </summary>
        private void LandscapeCleaningMode_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateSize();
            _uiSettings.TextScaleFactorChanged += OnTextSizeChanged;
            // Runs once per Loaded, after the scale-based sizing; a later text scale change does
            // not run it again.
            AdjustAllFontSizes();
        }

        void OnTextSizeChanged(UISettings uiSettings, object args)
        {
            UpdateSize();
        }

        private void UpdateSize()
        {
            TextSize_42 = Math.Floor(42 * _uiSettings.TextScaleFactor);
            // Above a factor of 1.5 the line height equals the font size, with no extra spacing;
            // at a factor of 2 both are 84, while at 1.25 the size is 52 and the line height is
            // 52*52/42 ≈ 64.38.
            TextLineHeight_52 = _uiSettings.TextScaleFactor > 1.5 ? TextSize_42 : TextSize_42 * 52 / 42;
            TextSize_28 = Math.Floor(28 * _uiSettings.TextScaleFactor);
            TextLineHeight_32 = _uiSettings.TextScaleFactor > 1.5 ? TextSize_28 : TextSize_28 * 32 / 28;
            TextSize_20 = Math.Floor(20 * _uiSettings.TextScaleFactor);
            TextLineHeight_28 = _uiSettings.TextScaleFactor > 1.5 ? TextSize_20 : TextSize_20 * 28 / 20;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public double TextSize_42
        {
            get { return _textSize_42; }
            set { _textSize_42 = value; OnPropertyChanged("TextSize_42"); }
        }

        public double TextLineHeight_52
        {
            get { return _textLineHeight_52; }
            set { _textLineHeight_52 = value; OnPropertyChanged("TextLineHeight_52"); }
        }

        public double TextSize_28
        {
            get { return _textSize_28; }
            set { _textSize_28 = value; OnPropertyChanged("TextSize_28"); }
        }

        public double TextLineHeight_32
        {
            get { return _textLineHeight_32; }
            set { _textLineHeight_32 = value; OnPropertyChanged("TextLineHeight_32"); }
        }

        public double TextSize_20
        {
            get { return _textSize_20; }
            set { _textSize_20 = value; OnPropertyChanged("TextSize_20"); }
        }

        public double TextLineHeight_28
        {
            get { return _textLineHeight_28; }
            set { _textLineHeight_28 = value; OnPropertyChanged("TextLineHeight_28"); }
        }

        /// <summary>
        /// Its GetChildrenCore returns an empty list, so automation clients find no child elements.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SkipAutomationPeer(this);
        }

        private void AdjustAllFontSizes()
        {
            // 获取机器主屏幕分辨率
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;

            // Area estimate built from 30% of the screen width and the height minus 200; for
            // 1920x1080 this is 576*880/300 = 1689.6, and its square root is about 41.1, so the
            // check below is skipped.
            double pixels = (screenWidth * 0.3) * (screenHeight - 200.0) / 300.0;
            double x = Math.Sqrt(pixels);

            // If either lookup yields null, the method changes nothing.
            TextBlock textBlockTips = Constants.FindChild<TextBlock>(LeftUpGrid, "leftUpTips");
            TextBlock textBlockTitle = Constants.FindChild<TextBlock>(LeftUpGrid, "leftUpTitle");

            // Only screens whose root value is under 30 get these sizes. For 1280x720, x ≈ 25.8,
            // and the even-rounded base (int)x/2*2 is 24.
            if (x < 30 && textBlockTips != null && textBlockTitle != null)
            {

                // Tips use base−4 (20 for a base of 24), with a floor of 18, and a line height
                // equal to the base (24), with a floor of 24.
                textBlockTips.FontSize = ((((int)x) / 2) * 2 - 4);
                textBlockTips.FontSize = textBlockTips.FontSize >= 18 ? textBlockTips.FontSize : 18;
                textBlockTips.LineHeight = (((int)x) / 2) * 2;
                textBlockTips.LineHeight = textBlockTips.LineHeight >= 24 ? textBlockTips.LineHeight : 24;

                // The title uses base+10 (34), with a floor of 32, and a line height of base+12
                // (36), which the floor below lifts to 48.
                textBlockTitle.FontSize = ((((int)x) / 2) * 2 + 10);
                textBlockTitle.FontSize = textBlockTitle.FontSize >= 32 ? textBlockTitle.FontSize : 32;
                textBlockTitle.LineHeight = (((int)x) / 2) * 2 + 12;
                textBlockTitle.LineHeight = textBlockTitle.LineHeight >= 48 ? textBlockTitle.LineHeight : 48;
            }
        }
    }

}
