/*
 * Converts an int to a bool that is true only for -1, and back from true to -1 and false to 0, so
 * an int other than -1 or 0 does not survive a round trip.
 */
using System;
using System.Windows.Data;

namespace ValriLia
{
    public sealed class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var theValue = (int)value;
            return theValue == -1;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var theValue = (bool)value;
            return theValue ? -1 : 0;
        }
    }
}
