using System;
using System.Windows.Data;
using System.Windows.Media.Animation;
namespace Quarafen.ImageEditor
{
    public class ScaleConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Value must be a boxed double and parameter a number parsed in the invariant culture, e.g.
        /// 200 with "0.5" gives 100.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = (double) value;
            double scale = double.Parse(parameter.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            return val*scale;
        }

        /// <summary>
        /// One-way only; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
