using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace GarneVel.CleanYourDevice.View
{
    /// <summary>
    /// Attached property that moves keyboard focus to an element when it becomes true.
    /// </summary>
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension),
                new PropertyMetadata(false, OnIsFocusedChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Deferred to Input priority so a dialog that has just become visible is laid out
            // before it is asked to take focus.
            if (d is UIElement element && e.NewValue is bool focused && focused)
            {
                element.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => element.Focus()));
            }
        }
    }

    /// <summary>
    /// Visible becomes Collapsed and anything else becomes Visible.
    /// </summary>
    public class VisibilityInverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    /// <summary>
    /// Boxes numbers as double, for converters such as Style1ArcConverter that cast to double.
    /// </summary>
    public class IntToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IConvertible convertible ? convertible.ToDouble(CultureInfo.InvariantCulture) : 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IConvertible convertible ? (int)Math.Round(convertible.ToDouble(CultureInfo.InvariantCulture)) : 0;
        }
    }
}
