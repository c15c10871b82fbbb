/*
 * Keeps four text sizes and line heights for the dialog's bindings, scaled by the system text
 * scale factor read through UISettings. On Loaded, UpdateSize recomputes all four values and the
 * TextScaleFactorChanged handler is attached, and Unloaded detaches it. Each property setter
 * raises PropertyChanged, so bound text updates whenever UpdateSize runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Windows.UI.ViewManagement;

namespace GarneVel.CleanYourDevice.View
{
    public partial class InputUnlockedDialog : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Unscaled defaults, shown until the first UpdateSize on Loaded.
        /// </summary>
        private double _textSize_18 = 18;
        private double _textLineHeight_24 = 24;
        private double _textSize_14 = 14;
        private double _textLineHeight_20 = 20;

        /// <summary>
        /// One UISettings instance is kept so the same object is used to subscribe and unsubscribe.
        /// </summary>
        UISettings _uiSettings;
        public InputUnlockedDialog()
        {
            InitializeComponent();
            _uiSettings = new UISettings();
            Loaded += InputUnlockedDialog_Loaded;
            Unloaded += (sender, e) => _uiSettings.TextScaleFactorChanged -= OnTextSizeChanged;
        }

        private void InputUnlockedDialog_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateSize();
            // Subscribed after the first update, so the initial sizes are set even if no change
            // event ever fires; Unloaded detaches the handler.
            _uiSettings.TextScaleFactorChanged += OnTextSizeChanged;
        }

        void OnTextSizeChanged(UISettings uiSettings, object args)
        {
            UpdateSize();
        }

        private void UpdateSize()
        {
            // The size is floored to whole units and the line height keeps the 24:18 ratio; at a
            // factor of 1.25, 18*1.25 = 22.5 floors to 22, giving a line height of 22*24/18 ≈
            // 29.33.
            TextSize_18 = Math.Floor(18 * _uiSettings.TextScaleFactor);
            TextLineHeight_24 = TextSize_18 * 24 / 18;

            TextSize_14 = Math.Floor(14 * _uiSettings.TextScaleFactor);
            // At a factor of 1.25, 14*1.25 = 17.5 floors to 17 and the line height is 17*20/14 ≈
            // 24.29.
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
