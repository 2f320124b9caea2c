/*
 * Turns a ListType value into a Brush by looking up the application resource named
 * "ColorTweetColumnTitle_" plus the value's enum name. It is one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace PeldeVia.UI
{
    /// <summary>
    /// ListType→Brush
    /// </summary>
    [ValueConversion(typeof(ListType), typeof(Brush))]
    internal class AXListColorLabelConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter メンバ

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var lt = (ListType)value;

            // Value X maps to the key "ColorTweetColumnTitle_X". FindResource throws if no such
            // key exists, and as Brush yields null if the resource is not a Brush.
            return System.Windows.Application.Current.FindResource("ColorTweetColumnTitle_" + value.ToString()) as Brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack always returns null.
            return null;
        }

        #endregion
    }
}
