/*
 * Collects the XAML value converters used by the editor's bindings: gradient brushes built from
 * stop collections, color-to-hex editing, enum and grid-length mappings, pixel/millimetre
 * conversions, a title string per container type, and visibility or text selectors driven by a
 * pipe- or backtick-separated ConverterParameter. None of the converters holds state. Converters
 * with no reverse throw NotImplementedException from ConvertBack, so they only work in one-way
 * bindings.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Browser;
using System.IO;
using System.Globalization;

namespace ValriLia
{
    /// <summary>
    /// Builds a new LinearGradientBrush on each call from the bound
    /// ObservableCollection&lt;MyStop&gt;, adding one gradient stop per item in collection order.
    /// The value must be that collection type, or the cast throws.
    /// </summary>
    public class StopsToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ObservableCollection<MyStop> Stops = (ObservableCollection<MyStop>)value;
            LinearGradientBrush g = new LinearGradientBrush();
            GradientStopCollection gs = new GradientStopCollection();
            foreach (MyStop stop in Stops)
            {
                gs.Add(stop.ConverToGradientStop());
            }
            g.GradientStops = gs;
            return g;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Same stop-to-brush conversion as StopsToBrushConverter, but it produces a
    /// RadialGradientBrush.
    /// </summary>
    public class StopsToBrushConverter1 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ObservableCollection<MyStop> Stops = (ObservableCollection<MyStop>)value;
            RadialGradientBrush g = new RadialGradientBrush();
            GradientStopCollection gs = new GradientStopCollection();
            foreach (MyStop stop in Stops)
            {
                gs.Add(stop.ConverToGradientStop());
            }
            g.GradientStops = gs;
            return g;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class RGBToHEXConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Alpha is dropped and only R, G and B are written, so R=16, G=171, B=5 gives "10AB05"
            // whatever the opacity.
            Color c = (Color)value;
            //转换字符串时一定要加{1:X2}
            //不加{1:X2}会导致程序运行不出错，但获得的值会由6位改为8位，然后和前面的8位1相连接，
            //导致ConvertBack时8位的值不能匹配提示“有效颜色值只能为6位”的问题
            return string.Format("{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            string hexColor = (string)value;
            // Any string that is not exactly six characters yields null. This length check also
            // makes the unanchored pattern below act as a whole-string check.
            if (hexColor.Length != 6)
            {
                return null;
            }
            if (System.Text.RegularExpressions.Regex.IsMatch(hexColor, "[0-9A-Fa-f]{6}"))
            {
                // Each channel is parsed from two hex digits, so "10AB05" gives R=16, G=171, B=5,
                // always with full opacity 255.
                Byte r = Byte.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                Byte g = Byte.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                Byte b = Byte.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                return Color.FromArgb(255, r, g, b);
            }
            else
            {
                // Non-hex input shows a message box and returns null, so the binding receives null
                // instead of a color.
                MessageBox.Show("无效的颜色值,只能是0123456789ABCDEF");
                return null;
            }
        }
    }

    public class StrokeAlignmentToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Maps the enum to its underlying integer; any other value gives index 0.
            if (value is StrokeAlignment)
            {
                return (int)(StrokeAlignment)value;
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Accepts a boxed int, or anything whose ToString parses as an integer. Indices 0 to 2
            // cast straight to the enum; everything else, including null or unparsable text, falls
            // back to Center. For example, "1" gives (StrokeAlignment)1.
            int index;
            if (value is int)
            {
                index = (int)value;
            }
            else if (value == null || !int.TryParse(value.ToString(), out index))
            {
                return StrokeAlignment.Center;
            }

            if (index >= 0 && index <= 2)
            {
                return (StrokeAlignment)index;
            }

            return StrokeAlignment.Center;
        }
    }

    public class ObjectToTitleStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null gets the page-settings title. Otherwise the type tests run top to bottom and
            // the first match wins, so a subclass tested after its base class would get the base
            // title. Unmatched types share the vector-layer title.
            if (value == null)
            {
                return "页面设置";
            }
            else
            {
                if (value is SpecialCharContainer)
                {
                    return "图形字符层设置";
                }
                else if (value is TextContainer)
                {
                    return "文本层设置";
                }
                else if (value is ImageContainer)
                {
                    // Image containers that have an AttachedText get the text-ink title instead of
                    // the plain image title.
                    if ((value as ImageContainer).AttachedText != null)
                    {
                        return "文字墨迹层设置";
                    }
                    else
                    {
                        return "图片层设置";
                    }
                }
                else if (value is QRCodeTextContainer)
                {
                    return "二维码层设置";
                }
                else if (value is GroupContainer)
                {
                    return "多层设置";
                }
                else if (value is FolderContainer)
                {
                    return "图层组设置";
                }
                else if (value is PaperContainer)
                {
                    return "索引页对象设置";
                }
                else if (value is TableContainer)
                {
                    return "表格层设置";
                }
                else if (value is MediaContainer)
                {
                    return "音视频设置";
                }
                else if (value is PathContainer)
                {
                    // IsHollowText picks the converted-to-curves text title over the ordinary
                    // vector title.
                    if ((value as PathContainer).IsHollowText)
                    {
                        return "转曲文字层设置";
                    }
                    else
                    {
                        return "矢量层设置";
                    }
                }
                else
                {
                    return "矢量层设置";
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class AuthVisibleStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConverterParameter has the form "Mode" or "Mode|1". Mode is Equal, NotEqual,
            // Contains or NotContains, and a trailing "1" makes an empty or null value show the
            // element instead of collapsing it. The parameter must be a string, or Split throws.
            string s = parameter as string;
            string[] para = s.Split('|');
            bool noGotNull = false;
            if (para.Length == 2)
            {
                if (para[1] == "1")
                {
                    noGotNull = true;
                }
            }

            if (para.Length == 0)
            {
                throw new Exception("参数不能为0个");
            }

            string valueString = value as string;
            // Compares against the signed-in user's name from WebContext. Equal and NotEqual
            // compare the whole bound string, while Contains and NotContains look for the name
            // inside it: value "u1;u2" with "Contains" shows the element for user "u2".
            string username = WebContext.Current.User.Name;
            string tobecomp = para[0];

            if (valueString == "" || valueString == null)
            {
                if (!noGotNull)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }

            if (tobecomp == "Equal")
            {
                if (username == valueString)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            else if (tobecomp == "NotEqual")
            {
                if (username == valueString)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }

            }
            else if (tobecomp == "Contains")
            {
                if (valueString.Contains(username))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            else if (tobecomp == "NotContains")
            {
                if (valueString.Contains(username))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            else
            {
                // Any other mode throws, so a misspelled parameter surfaces as an exception
                // instead of a silently hidden element.
                throw new Exception("参数错误");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    public class StringToVisibleStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter form is "Mode|Text" or "Mode|Text|1". Mode uses the same four names as
            // AuthVisibleStatusConverter, Text is the fixed string compared with the bound value,
            // and a trailing "1" shows the element for empty or null values. For example,
            // "NotEqual|Draft" with value "Draft" gives Collapsed.
            string s = parameter as string;
            string[] para = s.Split('|');
            bool noGotNull = false;
            if (para.Length == 3)
            {
                if (para[2] == "1")
                {
                    noGotNull = true;
                }
            }

            // A single-part parameter throws here, before para[1] is read.
            if (para.Length == 1)
            {
                throw new Exception("参数不能为1个");
            }

            string valueString = value as string;
            string tobecomp = para[1];
            string TobecompType = para[0];

            if (valueString == "" || valueString == null)
            {
                if (!noGotNull)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }

            if (TobecompType == "Equal")
            {
                if (tobecomp == valueString)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            else if (TobecompType == "NotEqual")
            {
                if (tobecomp == valueString)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }

            }
            else if (TobecompType == "Contains")
            {
                if (valueString.Contains(tobecomp))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            else if (TobecompType == "NotContains")
            {
                if (valueString.Contains(tobecomp))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            else
            {
                throw new Exception("参数错误");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class BoolToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Requires exactly three parts, "a|b|c": a for null, b for true and c for false; any
            // other count throws.
            string s = parameter as string;
            string[] para = s.Split('|');
            if (para.Length != 3)
            {
                throw new Exception("参数格式如a|b|c,a为null值,b为true值，c为false值");
            }

            // The as-cast turns any non-bool value into null, so such values also return the first
            // part.
            bool? valueB = value as bool?;

            if (!valueB.HasValue)
            {
                return para[0];
            }
            else if (valueB == true)
            {
                return para[1];
            }
            else
            {
                return para[2];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    public class GetStringPartConverter : IValueConverter
    {
        /// <summary>
        /// The parameter is "start`length", separated by a backtick; the second number is a length
        /// passed to Substring. A null parameter, or one without exactly two parts, passes the
        /// value through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(parameter==null)
            {
                return value;
            }
            string s = parameter as string;
            string[] para = s.Split('`');
            if (para.Length != 2)
            {
                return value;
            }

            string val = value.ToString();
            string result;
            try
            {
                int start = int.Parse(para[0]);
                int end = int.Parse(para[1]);
                // A start past the end resets to 0, and an over-long length is cut to what
                // remains. So "ABCDEFG" with "2`10" gets length 7-2=5 and returns "CDEFG".
                if(start> val.Length)
                {
                    start = 0;
                }
                if(start+end > val.Length)
                {
                    end = val.Length - start;
                }
                result = val.Substring(start, end);
            }
            catch
            {
                result = val;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ValueConverter
    {
    }

    public class GridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int. The single-argument GridLength is a pixel length, and
            // ConvertBack returns its Value as a double.
            int i = (int)value;
            return new GridLength(i);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((GridLength)value).Value;
        }
    }

    public class pxmmConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both directions round to a whole number after GlobalConfig's conversion, so a value
            // converted back lands on a whole pixel count.
            double i = (double)value;
            return Math.Round(GlobalConfig.PXTOMM(i), 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double i = (double)value;
            return Math.Round(GlobalConfig.MMTOPX(i), 0);
        }
    }

    public class pxtoprintmmConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Treats the value as 96-per-inch pixels: it divides by 96 to get inches, multiplies
            // by GlobalConfig.inchtomm and rounds to whole millimetres. For example, 192 px
            // becomes 2 × inchtomm, rounded.
            double i = (double)value;
            return Math.Round(i / 96.0 * GlobalConfig.inchtomm, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double i = (double)value;
            return Math.Round(i * 96.0 / GlobalConfig.inchtomm, 0);
        }
    }

    public class IsLoalImageExitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a non-null string. Names ending in ".png" show at once. Other
            // names are lower-cased and everything from the first dot on is replaced, so
            // "Logo.Big.JPG" becomes "logo.png".
            string name = ((string)value).ToLower();
            if (!name.EndsWith(".png"))
            {
                string[] s = name.Split('.');
                name = s[0] + ".png";
            }
            else
            {
                return Visibility.Visible;
            }

            string type="";
            if(parameter!=null)
            {
                type = (string)parameter;
            }
            else
            {
                // Without a parameter naming the subfolder there is nothing to check, so the
                // element stays visible.
                return Visibility.Visible;
            }

            string rootpath = Config.resourcePath;
            // The path joins Config.resourcePath, the parameter folder and the .png name with
            // backslashes. When that file exists the element collapses; otherwise it stays
            // visible.
            string path = rootpath + "\\" + type;
            string fullname = path + "\\" + name;
            if (File.Exists(fullname))
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
