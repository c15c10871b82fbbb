/*
 * Gives the portrait cleaning screen three text sizes and line heights scaled by the system text
 * scale factor, published through PropertyChanged for bindings. UpdateSize runs on Loaded and on
 * every TextScaleFactorChanged event until Unloaded detaches the handler. The control returns
 * SkipAutomationPeer, which hides its children from UI automation. The same file also declares
 * BaseViewModel, a notifying base with a single GridOrientation property.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using GarneVel.CleanYourDevice.Utilities;
using GarneVel.CleanYourDevice.ViewModel;
using Windows.UI.ViewManagement;

namespace GarneVel.CleanYourDevice.View
{
    public partial class PortraitCleaningMode : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Unscaled defaults, which stay in place until Loaded runs UpdateSize.
        /// </summary>
        private double _textSize_42 = 42;
        private double _textLineHeight_52 = 52;
        private double _textSize_28 = 28;
        private double _textLineHeight_32 = 32;
        private double _textSize_20 = 20;
        private double _textLineHeight_28 = 28;

        UISettings _uiSettings;
        public PortraitCleaningMode()
        {
            InitializeComponent();
            _uiSettings = new UISettings();
            Loaded += PortraitCleaningMode_Load;
            Unloaded += (sender, e) => _uiSettings.TextScaleFactorChanged -= OnTextSizeChanged;
        }

        /// <summary>
        /// Automation clients see this control as having no children, because the peer's child list
        /// is empty.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SkipAutomationPeer(this);
        }

        private void PortraitCleaningMode_Load(object sender, RoutedEventArgs e)
        {
            // Initial sizing must happen before subscription so the bindings have scaled values on
            // first display; Unloaded detaches the handler.
            UpdateSize();
            _uiSettings.TextScaleFactorChanged += OnTextSizeChanged;
        }

        void OnTextSizeChanged(UISettings uiSettings, object args)
        {
            UpdateSize();
        }

        private void UpdateSize()
        {
            TextSize_42 = Math.Floor(42 * _uiSettings.TextScaleFactor);
            // Past a factor of 1.5 the line height drops to the font size itself. At exactly 1.5
            // the ratio still applies, giving 63 and 63*52/42 = 78.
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
    }
}

namespace GarneVel.CleanYourDevice.ViewModel
{
    /// <summary>
    /// Base for view models, holding GridOrientation for bindings that flip layout direction.
    /// </summary>
    public class BaseViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as the enum's zero value, LeftToRight, until it is set.
        /// </summary>
        System.Windows.FlowDirection _gridOrientation;
        public BaseViewModel()
        {
        }

        /// <summary>
        /// Any exception thrown by a PropertyChanged handler is caught and dropped here, so a
        /// failing subscriber does not stop the setter.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            try
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
            catch (System.Exception)
            {
            }
        }

        public System.Windows.FlowDirection GridOrientation
        {
            get { return _gridOrientation; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set { _gridOrientation = value; OnPropertyChanged("GridOrientation"); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
