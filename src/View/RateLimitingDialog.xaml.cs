/*
 * Keeps the rate limiting dialog's two text sizes and line heights in step with the system text
 * scale factor, using the same Loaded, change-handler and Unloaded cycle as the other dialogs. The
 * constructor also narrows the dialog border to 90% of the primary screen width when the screen is
 * narrower than the border's XAML width. Property setters raise PropertyChanged for the bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarneVel.CleanYourDevice.Utilities;
using Windows.UI.ViewManagement;

namespace GarneVel.CleanYourDevice.View
{
    public partial class RateLimitingDialog : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Unscaled defaults, which apply until the first UpdateSize on Loaded.
        /// </summary>
        private double _textSize_18 = 18;
        private double _textLineHeight_24 = 24;
        private double _textSize_14 = 14;
        private double _textLineHeight_20 = 20;

        UISettings _uiSettings;
        public RateLimitingDialog()
        {
            InitializeComponent();
            _uiSettings = new UISettings();
            Loaded += RateLimitingDialog_Loaded;
            Unloaded += (sender, e) => _uiSettings.TextScaleFactorChanged -= OnTextSizeChanged;

            // 小于目标宽度则等比缩放
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            // Read right after InitializeComponent, so this is the width from XAML; if none is
            // set, Width is NaN, the comparison is false and nothing changes.
            double dialogWidth = LimitDialogBorder.Width;

            if (screenWidth < dialogWidth)
            {
                // For example, an 800-wide screen and a 900-wide border give 720.
                LimitDialogBorder.Width = screenWidth * 0.9;
            }
        }

        private void RateLimitingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizing runs before the handler is attached; Unloaded detaches it.
            UpdateSize();
            _uiSettings.TextScaleFactorChanged += OnTextSizeChanged;
        }

        void OnTextSizeChanged(UISettings uiSettings, object args)
        {
            UpdateSize();
        }

        private void UpdateSize()
        {
            // Sizes are floored and the line heights keep their 24:18 and 20:14 ratios; at a
            // factor of 1.5, the 18 size becomes 27 with a line height of 36, and the 14 size
            // becomes 21 with a line height of 30.
            TextSize_18 = Math.Floor(18 * _uiSettings.TextScaleFactor);
            TextLineHeight_24 = TextSize_18 * 24 / 18;

            TextSize_14 = Math.Floor(14 * _uiSettings.TextScaleFactor);
            TextLineHeight_20 = TextSize_14 * 20 / 14;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public double TextSize_18
        {
            get { return _textSize_18; }
            set { _textSize_18 = value; OnPropertyChanged("TextSize_18"); }
        }

        public double TextLineHeight_24
        {
            get { return _textLineHeight_24; }
            set { _textLineHeight_24 = value; OnPropertyChanged("TextLineHeight_24"); }
        }

        public double TextSize_14
        {
            get { return _textSize_14; }
            set { _textSize_14 = value; OnPropertyChanged("TextSize_14"); }
        }

        public double TextLineHeight_20
        {
            get { return _textLineHeight_20; }
            set { _textLineHeight_20 = value; OnPropertyChanged("TextLineHeight_20"); }
        }
    }
}
