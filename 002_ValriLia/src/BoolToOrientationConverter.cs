/*
 * Turns a bool into a horizontal or vertical Orientation for bindings and back again, with an
 * optional ConverterParameter that flips the mapping. Both directions pass the parameter through
 * GetOrientationMode and IsHInverted, so the same parameter gives a round trip that returns the
 * original bool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ValriLia
{
    /// <summary>
    /// A value coverter that converts from:
    /// 
    ///     true => Orientation.Horizontal
    ///     false => Orientation.Vertical
    ///     
    /// and back from Orientation to bool.  You can also pass in a parameter
    /// to swap the Orientation values.
    /// </summary>
    public sealed class BoolToOrientationConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// The value must be a non-null bool, or unboxing throws. Example with no parameter: the
        /// mode defaults to Vertical, so the bool is flipped, true becomes false, and the final
        /// pick yields Horizontal; with parameter Horizontal, true stays true and yields Vertical.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var isHorizontal = (bool)value;
            if (IsHInverted(parameter))
                isHorizontal = !isHorizontal;
            return isHorizontal ? Orientation.Vertical : Orientation.Horizontal;
        }

        /// <summary>
        /// Mirrors Convert: with no parameter, Horizontal compares unequal to Vertical giving
        /// false, and the default inversion turns it back into true.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var isHorizontal = ((Orientation)value) == Orientation.Vertical;
            if (IsHInverted(parameter))
                isHorizontal = !isHorizontal;
            return isHorizontal;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A null parameter means Vertical, an Orientation is used as is, and anything else is
        /// parsed from its ToString text ignoring case.
        /// </summary>
        private static Orientation GetOrientationMode(object parameter)
        {
            Orientation result = Orientation.Vertical;
            if (parameter != null)
            {
                if (parameter is Orientation)
                {
                    result = (Orientation)parameter;
                }
                else
                {
                    try
                    {
                        result = (Orientation)Enum.Parse(typeof(Orientation), parameter.ToString(), true);
                    }
                    catch (FormatException ex)
                    {
                        throw new FormatException(".", ex);
                    }
                }
            }
            return result;
        }

        private static bool IsHInverted(object parameter)
        {
            return GetOrientationMode(parameter) == Orientation.Vertical;
        }

        #endregion
    }
}
