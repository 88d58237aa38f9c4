/*
 * Turns a SharedStatusEnum into a Chinese sharing-status label for one-way display bindings; null
 * and statuses not listed in the switch get the not-uploaded label.
 */
using System;
using System.Globalization;

namespace ValriLia
{
    public class SharedStatusConverter : System.Windows.Data.IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return "未上传";
            Web.Models.SharedStatusEnum enumValue = (Web.Models.SharedStatusEnum)value;
            string result = "未上传";
            switch (enumValue)
            {
                // Both deletion states share one label.
                case Web.Models.SharedStatusEnum.DeletInfoing:
                case Web.Models.SharedStatusEnum.Deleted:
                    result = "已删除";
                    break;
                // Both rejection states show the same label, unlike SaleStatusConverter, which
                // tells them apart.
                case Web.Models.SharedStatusEnum.FirstRejected:
                case Web.Models.SharedStatusEnum.Rejected:
                    result = "未通过分享审核";
                    break;
                // Sharing, SharedSuggessed and ReUpload all read as under review.
                case Web.Models.SharedStatusEnum.Sharing:
                case Web.Models.SharedStatusEnum.SharedSuggessed:
                case Web.Models.SharedStatusEnum.ReUpload:
                    result = "分享审核中";
                    break;
                case Web.Models.SharedStatusEnum.UnShared:
                    result = "未分享";
                    break;
                case Web.Models.SharedStatusEnum.Shared:
                    result = "已分享";
                    break;

                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// There is no mapping from a label back to a status, so this always throws.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
