/*
 * Draws a circular progress arc and declares the control's bindable properties. Style1ArcConverter
 * turns width, height, value, stroke thickness and maximum into a path string and parses it into a
 * Geometry; any bad input yields Geometry.Empty. CircularProgressBar registers StrokeThickness,
 * Value, Maximum, TimeText, DescText and DescTextFontSize as dependency properties with their
 * defaults.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace GarneVel.CleanYourDevice.View
{
    public class Style1ArcConverter : IMultiValueConverter
    {

        /// <summary>
        /// Expects exactly five values in this order, each boxed as double; a missing or
        /// differently typed value throws in the casts and is caught below as Geometry.Empty.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var w = (double)values[0];
                var h = (double)values[1];
                var val = (double)values[2];
                var strokeThickness = (double)values[3];
                var maxVal = (double)values[4];
                if (w == 0d || h == 0d)
                {
                    return Geometry.Empty;
                }

                var pi2 = 2 * Math.PI;

                var centerX = w / 2d;
                var centerY = h / 2d;

                // The fraction of a full turn in radians, e.g. value 25 of maximum 100 gives π/2.
                var angle = val / maxVal * pi2;
                // Uses the shorter side so the stroke fits, e.g. 100 by 80 with thickness 5 gives
                // (80 − 5) / 2 = 37.5.
                var radius = ((w > h ? h : w) - strokeThickness) / 2d;

                var startX = Math.Sin(angle);
                var startY = Math.Cos(angle);

                var endX = Math.Sin(0);
                var endY = Math.Cos(0);

                // Subtracting sine and cosine puts angle 0 at top centre. With a square of side
                // 100, thickness 0 and angle π/2, start is (0, 50) on the left edge and end is top
                // centre (50, 0).
                var start = new Point(centerX - (radius * startX), centerY - (radius * startY));
                var end = new Point(centerX - (radius * endX), centerY - (radius * endY));
                var converter = TypeDescriptor.GetConverter(typeof(Geometry));
                string str;
                if (angle == 0)
                {
                    str = string.Empty;
                }
                else if (angle > 0 && angle < Math.PI)
                {
                    str = string.Format(CultureInfo.InvariantCulture, "M{0},{1} A{2},{2},0,0,1 {3},{4}", start.X, start.Y, radius, end.X, end.Y);
                }
                else if (angle >= Math.PI && angle < 2 * Math.PI)
                {
                    str = string.Format(CultureInfo.InvariantCulture, "M{0},{1} A{2},{2},0,1,1 {3},{4}", start.X, start.Y, radius, end.X, end.Y);
                }
                else
                {
                    str = string.Format(CultureInfo.InvariantCulture, "M{0},{1} A{2},{2},0,1,1 {3},{4} Z", start.X, start.Y, radius, end.X - 0.001, end.Y);
                }
                return converter != null ? converter.ConvertFrom(str) : Geometry.Empty;
            }
            catch (Exception)
            {
                return Geometry.Empty;
            }


        }
        /// <summary>
        /// Only the value-to-geometry direction is supported.
        /// </summary>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Defaults to 5.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(int), typeof(CircularProgressBar), new PropertyMetadata(5));

        public int StrokeThickness
        {
            get
            {
                if (GetValue(StrokeThicknessProperty) != null)
                {
                    return (int)GetValue(StrokeThicknessProperty);
                }
                else
                    return 0;
            }
            set
            {
                SetValue(StrokeThicknessProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 80, shown against the Maximum default of 100.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(CircularProgressBar), new PropertyMetadata(80));

        public int Value
        {
            get
            {
                if (GetValue(ValueProperty) != null)
                {
                    return (int)GetValue(ValueProperty);
                }
                else
                    return 0;
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 100; together with Value it sets how much of the circle is filled.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(int), typeof(CircularProgressBar), new PropertyMetadata(100));
        public int Maximum
        {
            get
            {
                if (GetValue(MaximumProperty) != null)
                {
                    return (int)GetValue(MaximumProperty);
                }
                else
                    return 0;
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        /// <summary>
        /// Defaults to an empty string, as does DescText.
        /// </summary>
        public static readonly DependencyProperty TimeTextProperty =
           DependencyProperty.Register("TimeText", typeof(string), typeof(CircularProgressBar), new PropertyMetadata(string.Empty));

        public string TimeText
        {
            get
            {
                if (GetValue(TimeTextProperty) != null)
                {
                    return (string)GetValue(TimeTextProperty);
                }
                else
                    return string.Empty;
            }
            set
            {
                SetValue(TimeTextProperty, value);
            }
        }

        public static readonly DependencyProperty DescTextProperty =
           DependencyProperty.Register("DescText", typeof(string), typeof(CircularProgressBar), new PropertyMetadata(string.Empty));

        public string DescText
        {
            get
            {
                if (GetValue(DescTextProperty) != null)
                {
                    return (string)GetValue(DescTextProperty);
                }
                else
                    return string.Empty;
            }
            set
            {
                SetValue(DescTextProperty, value);
            }
        }
        /// <summary>
        /// Defaults to 106.
        /// </summary>
        public static readonly DependencyProperty DescTextFontSizeProperty =
          DependencyProperty.Register("DescTextFontSize", typeof(int), typeof(CircularProgressBar), new PropertyMetadata(106));
        public int DescTextFontSize
        {
            get
            {
                if (GetValue(DescTextFontSizeProperty) != null)
                {
                    return (int)GetValue(DescTextFontSizeProperty);
                }
                else
                    return 0;
            }
            set
            {
                SetValue(DescTextFontSizeProperty, value);
            }
        }
    }
}
