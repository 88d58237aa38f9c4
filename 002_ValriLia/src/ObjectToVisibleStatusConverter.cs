using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ValriLia
{
    /// <summary>
    /// Shows a property section only for the selected objects it applies to: the parameter is a
    /// comma-separated list of type names ("PathContainer,PathTextContainer"), and the value is
    /// Visible when the object's own type name is in it. Derived types are not included unless
    /// listed. No object gives Collapsed.
    /// </summary>
    public class ObjectToVisibleStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = parameter as string;
            if (value == null || string.IsNullOrEmpty(s))
            {
                return Visibility.Collapsed;
            }
            string name = value.GetType().Name;
            return s.Split(',').Any(p => p.Trim() == name) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
