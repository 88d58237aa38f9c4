// Stands in for Silverlight 5's XAML reader (no registry serves Silverlight): attribute strings converted to the property's type.
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static class XamlValues
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static object FromString(string s, Type type, XElement scope)
        {
            if (type == typeof(string) || type == typeof(object)) return s;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (s.Trim().Length == 0) return null;
                type = underlying;
            }
            s = s.Trim();
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(double)) return Double(s);
            if (type == typeof(float)) return (float)Double(s);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(s, type, Inv);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (type == typeof(Type)) return XamlLoader.ResolveType(scope, s);
            double[] n;
            switch (type.Name)
            {
                case "Thickness":
                case "CornerRadius":
                    n = Numbers(s);
                    return n.Length == 1 ? New(type, n[0]) : n.Length == 2 ? New(type, n[0], n[1], n[0], n[1]) : New(type, n[0], n[1], n[2], n[3]);
                case "Point":
                case "Size":
                    n = Numbers(s);
                    return New(type, n[0], n[1]);
                case "Rect":
                    n = Numbers(s);
                    return New(type, n[0], n[1], n[2], n[3]);
                case "Color":
                    return Color(s, type);
                case "Brush":
                case "SolidColorBrush":
                    return New(StandIn("System.Windows.Media.SolidColorBrush"), Color(s, StandIn("System.Windows.Media.Color")));
                case "GridLength":
                    if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return Static(type, "Auto");
                    if (s.EndsWith("*")) return New(type, s == "*" ? 1.0 : Double(s.TrimEnd('*')), Enum.Parse(StandIn("System.Windows.GridUnitType"), "Star"));
                    return New(type, Double(s));
                case "Duration":
                    if (s == "Automatic" || s == "Forever") return Static(type, s);
                    return New(type, TimeSpan.Parse(s, Inv));
                case "KeyTime":
                    if (s == "Uniform" || s == "Paced") return Static(type, s);
                    return type.GetMethod("FromTimeSpan").Invoke(null, new object[] { TimeSpan.Parse(s, Inv) });
                case "RepeatBehavior":
                    if (s == "Forever") return Static(type, s);
                    if (s.EndsWith("x")) return New(type, Double(s.TrimEnd('x')));
                    return New(type, TimeSpan.Parse(s, Inv));
                case "ImageSource":
                case "BitmapSource":
                case "BitmapImage":
                    return New(StandIn("System.Windows.Media.Imaging.BitmapImage"), new Uri(s, UriKind.RelativeOrAbsolute));
                case "Geometry":
                case "PathGeometry":
                    return PathData.Parse(s);
                case "Transform":
                case "MatrixTransform":
                    object transform = Activator.CreateInstance(StandIn("System.Windows.Media.MatrixTransform"));
                    transform.GetType().GetProperty("Matrix").SetValue(transform, FromString(s, StandIn("System.Windows.Media.Matrix"), scope), null);
                    return transform;
                case "Matrix":
                    if (s == "Identity") return Static(type, "Identity");
                    n = Numbers(s);
                    return New(type, n[0], n[1], n[2], n[3], n[4], n[5]);
                case "DoubleCollection":
                case "PointCollection":
                    object list = Activator.CreateInstance(type);
                    n = Numbers(s);
                    bool points = type.Name == "PointCollection";
                    for (int i = 0; i + (points ? 1 : 0) < n.Length; i += points ? 2 : 1)
                        Add(list, points ? (object)new Point(n[i], n[i + 1]) : n[i]);
                    return list;
                case "TextDecorationCollection":
                    return Static(StandIn("System.Windows.TextDecorations"), s);
            }
            // the named values of a companion class: FontWeights.Bold, FontStyles.Italic, FontStretches.Condensed, Cursors.Hand
            foreach (string companion in new[] { type.Name + "s", type.Name + "es" })
            {
                Type values = type.Assembly.GetType(type.Namespace + "." + companion);
                PropertyInfo named = values == null ? null : values.GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (named != null) return named.GetValue(null, null);
            }
            MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null) return parse.Invoke(null, new object[] { s });
            if (type.GetConstructor(new[] { typeof(string) }) != null) return New(type, s);
            throw new FormatException("Cannot convert '" + s + "' to " + type.Name);
        }

        internal static double Double(string s)
        {
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return double.NaN;
            if (s == "Infinity") return double.PositiveInfinity;
            if (s == "-Infinity") return double.NegativeInfinity;
            return double.Parse(s, NumberStyles.Float, Inv);
        }

        static double[] Numbers(string s)
        {
            return s.Split(new[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(Double).ToArray();
        }

        static object Color(string s, Type colorType)
        {
            if (s.StartsWith("#"))
            {
                string hex = s.Substring(1);
                if (hex.Length <= 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
                uint v = uint.Parse(hex, NumberStyles.HexNumber, Inv);
                if (hex.Length == 6) v |= 0xFF000000;
                return colorType.GetMethod("FromArgb").Invoke(null, new object[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
            }
            Type colors = colorType.Assembly.GetType(colorType.Namespace + ".Colors");
            PropertyInfo named = colors == null ? null : colors.GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null) throw new FormatException("Unknown colour '" + s + "'");
            return named.GetValue(null, null);
        }

        /// <summary>A type of the stand-in by its full name.</summary>
        internal static Type StandIn(string fullName)
        {
            Type t = typeof(XamlValues).Assembly.GetType(fullName);
            if (t == null) throw new TypeLoadException("The stand-in has no " + fullName);
            return t;
        }

        internal static object New(Type type, params object[] args) { return Activator.CreateInstance(type, args); }

        static object Static(Type type, string name)
        {
            return type.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null, null);
        }

        /// <summary>Adds item to a collection through its Add method (or IList).</summary>
        internal static void Add(object list, object item)
        {
            MethodInfo add = list.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1
                && (item == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(item)));
            if (add != null) add.Invoke(list, new[] { item });
            else if (list is IList) ((IList)list).Add(item);
            else throw new InvalidOperationException("Cannot add " + (item == null ? "null" : item.GetType().Name) + " to " + list.GetType().Name);
        }
    }
}
