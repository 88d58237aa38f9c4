/*
 * Formats a bound value with a format string fixed at construction, using the current UI culture.
 * The result is cut to its first ten characters. A 16-character result yields its first 10. A
 * 6-character result makes Substring throw, and the catch returns the whole string. The converter
 * is one-way: ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValriLia
{
    public class StringFormatValueConverter : IValueConverter
    {
        private readonly string formatString;

        public StringFormatValueConverter(string formatString)
        {
            this.formatString = formatString;
        }

        public object Convert(object value, Type targetType, object parameter,
           CultureInfo culture)
        {
            try
            {
                return String.Format(CultureInfo.CurrentUICulture, this.formatString, value).Substring(0,10);
            }
            catch
            {
                // A format error thrown in the try is thrown again here and leaves the converter.
                return String.Format(CultureInfo.CurrentUICulture, this.formatString, value);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
