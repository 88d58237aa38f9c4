/*
 * Maps a bool to Visible or Collapsed for bindings and maps Visibility back to bool, with the
 * ConverterParameter deciding whether the mapping is flipped. Both directions ask
 * IsVisibilityInverted, so one parameter value gives consistent results each way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ValriLia
{
    /// <summary>
    /// A value coverter that converts from:
    /// 
    ///     true => Visibility.Visible
    ///     false => Visibility.Collapsed
    ///     
    /// and back from Visibility to bool.  You can also pass in a parameter
    /// to swap the Visibility values.
    /// </summary>
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source yields null, so only non-null values reach the unboxing below; a value
            // that is not a bool still throws there.
            if (value == null)
            {
                return null;
            }

            var isVisible = (bool)value;
            // Example: with parameter Collapsed, true is flipped to false and the result is
            // Collapsed; with no parameter, true gives Visible.
            if (IsVisibilityInverted(parameter))
                isVisible = !isVisible;
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any Visibility other than Visible counts as false before inversion.
            var isVisible = ((Visibility)value) == Visibility.Visible;
            if (IsVisibilityInverted(parameter))
                isVisible = !isVisible;
            return isVisible;
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Null means Visible, which does not invert; a Visibility is used as is; other values are
        /// parsed from ToString ignoring case, and a FormatException from that is rethrown with a
        /// message naming the valid choices.
        /// </summary>
        private static Visibility GetVisibilityMode(object parameter)
        {
            Visibility result = Visibility.Visible;
            if (parameter != null)
            {
                if (parameter is Visibility)
                    result = (Visibility)parameter;
                else
                {
                    try
                    {
                        result = (Visibility)Enum.Parse(typeof(Visibility), parameter.ToString(), true);
                    }
                    catch (FormatException ex)
                    {
                        throw new FormatException("Invalid Visibility specified as the ConverterParameter.  Use Visible or Collapsed.", ex);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only Collapsed inverts; any other mode leaves the bool as is.
        /// </summary>
        private static bool IsVisibilityInverted(object parameter)
        {
            return GetVisibilityMode(parameter) == Visibility.Collapsed;
        }
        #endregion
    }
}
