/*
 * Formats a number of seconds as a short label in seconds, minutes or hours, and formats any value
 * that is not a double as an empty string.
 */
using System;
using System.Windows.Data;

namespace PeldeVia.UI
{
    /// <summary>
    /// Double→String
    /// </summary>
    [ValueConversion(typeof(Double), typeof(string))]
    internal class AXTimeLabelConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter メンバ

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double?)
            {
                double? dValue = value as double?;
                // Below 120 the raw value is shown, so 90 gives "90 Sec.".
                if (dValue.Value < 120)
                {
                    return dValue.Value.ToString() + " Sec.";
                }
                // Up to and including 3600, minutes are rounded to one decimal: 300 gives "5 Min."
                // and 3600 gives "60 Min.".
                if (dValue.Value <= 3600)
                {
                    return Math.Round(dValue.Value / 60,1).ToString() + " Min.";
                }

                // Above 3600 the value is shown in hours: 5400 gives "1.5 Hour.".
                return Math.Round(dValue.Value / 3600,1).ToString() + " Hour.";
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack always returns 0.
            return 0;
        }

        #endregion
    }
}
