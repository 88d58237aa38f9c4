/*
 * Holds two binding converters. SaleStatusConverter turns a SharedStatusEnum into a Chinese
 * listing-status label for display only, and VisibilityToBoolConverter maps Visibility to bool and
 * back, flipped whenever a ConverterParameter is given.
 */
using System;
using System.Globalization;

namespace ValriLia
{
    public class SaleStatusConverter : System.Windows.Data.IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and any status without a case below, such as SharedSuggessed or ReUpload, yield
            // the same not-uploaded label.
            if (value == null) return "未上传";
            Web.Models.SharedStatusEnum saleStatus = (Web.Models.SharedStatusEnum)value;
            string result = "未上传";
            switch (saleStatus)
            {
                // Both deletion states share one label; Rejected and FirstRejected get separate
                // labels here, unlike in SharedStatusConverter.
                case Web.Models.SharedStatusEnum.DeletInfoing:
                case Web.Models.SharedStatusEnum.Deleted:
                    result = "已删除";
                    break;
                case Web.Models.SharedStatusEnum.Rejected:
                    result = "禁止申请上架";
                    break;
                case Web.Models.SharedStatusEnum.FirstRejected:
                    result = "未通过审核";
                    break;
                case Web.Models.SharedStatusEnum.Sharing:
                    result = "上架申请中";
                    break;
                case Web.Models.SharedStatusEnum.UnShared:
                    result = "未上架";
                    break;
                case Web.Models.SharedStatusEnum.Shared:
                    result = "已上架";
                    break;

                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// One-way only: a binding that writes back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
    /// <summary>
    /// The parameter's value is never read; only whether it is null decides inversion, so even a
    /// parameter of false inverts.
    /// </summary>
    public class VisibilityToBoolConverter : System.Windows.Data.IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var invert = 0;
            if (parameter != null)
            {
                invert = 1;
            }
            // value must be a non-null Visibility, and anything other than Visible counts as not
            // visible. Example: Visible with no parameter gives true, Visible with a parameter
            // gives false, Collapsed with a parameter gives true.
            System.Windows.Visibility visibility = (System.Windows.Visibility)value;

            if (visibility == System.Windows.Visibility.Visible)
            {
                if (invert == 1)
                    return false;
                return true;
            }
            else
            {
                if (invert == 1)
                    return true;
                return false;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var invert = 0;
            if (parameter != null)
            {
                invert = 1;
            }
            // Mirrors Convert, so with a parameter false converts back to Visible, just as Visible
            // converted to false.
            bool isEnable = (bool)value;

            if (isEnable)
            {
                if (invert == 1)
                    return System.Windows.Visibility.Collapsed;
                return System.Windows.Visibility.Visible;
            }
            else
            {
                if (invert == 1)
                    return System.Windows.Visibility.Visible;
                return System.Windows.Visibility.Collapsed;
            }
        }

        #endregion
    }
}
