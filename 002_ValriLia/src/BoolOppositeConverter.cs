using System;
using System.Windows.Data;

namespace ValriLia
{
    /// <summary>
    /// Turns a bool round, both ways (a focused cell, IsFocused true, takes no hits). A value that
    /// is not a bool passes through unchanged.
    /// </summary>
    public class BoolOppositeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool ? !(bool)value : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool ? !(bool)value : value;
        }
    }
}
