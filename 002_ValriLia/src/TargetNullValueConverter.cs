/*
 * Passes non-empty strings through unchanged. Null, empty or non-string values become the
 * converter parameter read as a string, or null when there is no parameter. ConvertBack maps null
 * to an empty string and returns anything else as is.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ValriLia
{
    public class TargetNullValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value gives a null strValue, so it is replaced just like an empty
            // string.
            string strValue = value as string; if (parameter != null)
            {
                if (!string.IsNullOrEmpty(strValue))
                {
                    return value;
                }
                else
                {
                    // A parameter that is not a string also yields null here.
                    return parameter as string;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(strValue))
                {
                    return value;
                }
                else { return null; }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ?? string.Empty;
        }
    }
}
