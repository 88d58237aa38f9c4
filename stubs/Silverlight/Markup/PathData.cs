// Stands in for Silverlight 5's XAML reader (no registry serves Silverlight): the path mini-language (M L H V C Q S T A Z, F0/F1) read into a PathGeometry.
using System.Globalization;
using System.Reflection;

namespace System.Windows.Markup
{
    internal sealed class PathData
    {
        readonly string s;
        int i;

        PathData(string s) { this.s = s; }

        /// <summary>The PathGeometry that the path data draws.</summary>
        public static object Parse(string data)
        {
            return new PathData(data).Read();
        }

        object Read()
        {
            object geometry = Create("PathGeometry");
            object figures = List(geometry, "Figures", "PathFigureCollection");
            object figure = null, segments = null;
            Point start = new Point(), current = new Point(), control = new Point();
            char last = ' ';
            SkipSpace();
            if (i + 1 < s.Length && s[i] == 'F')
            {
                Set(geometry, "FillRule", Enum.Parse(XamlValues.StandIn("System.Windows.Media.FillRule"), s[i + 1] == '1' ? "Nonzero" : "EvenOdd"));
                i += 2;
            }
            while (SkipSpace())
            {
                char cmd = char.IsLetter(s[i]) ? s[i++] : last == 'M' ? 'L' : last == 'm' ? 'l' : last;
                if (cmd == ' ') throw new FormatException("Path data must start with a command: " + s);
                bool rel = char.IsLower(cmd);
                char up = char.ToUpperInvariant(cmd);
                Point origin = rel ? current : new Point();
                if (up == 'M')
                {
                    start = current = Pt(origin);
                    figure = Create("PathFigure", "StartPoint", start);
                    segments = List(figure, "Segments", "PathSegmentCollection");
                    XamlValues.Add(figures, figure);
                    last = cmd;
                    continue;
                }
                if (up == 'Z')
                {
                    if (figure != null) Set(figure, "IsClosed", true);
                    figure = null;
                    current = start;
                    last = cmd;
                    continue;
                }
                if (figure == null)
                {
                    start = current;
                    figure = Create("PathFigure", "StartPoint", start);
                    segments = List(figure, "Segments", "PathSegmentCollection");
                    XamlValues.Add(figures, figure);
                }
                char previous = char.ToUpperInvariant(last);
                switch (up)
                {
                    case 'L':
                        current = Pt(origin);
                        XamlValues.Add(segments, Create("LineSegment", "Point", current));
                        break;
                    case 'H':
                        current = new Point(Num() + origin.X, current.Y);
                        XamlValues.Add(segments, Create("LineSegment", "Point", current));
                        break;
                    case 'V':
                        current = new Point(current.X, Num() + origin.Y);
                        XamlValues.Add(segments, Create("LineSegment", "Point", current));
                        break;
                    case 'C':
                    case 'S':
                        Point p1 = up == 'C' ? Pt(origin) : previous == 'C' || previous == 'S' ? new Point(2 * current.X - control.X, 2 * current.Y - control.Y) : current;
                        control = Pt(origin);
                        current = Pt(origin);
                        XamlValues.Add(segments, Create("BezierSegment", "Point1", p1, "Point2", control, "Point3", current));
                        break;
                    case 'Q':
                    case 'T':
                        control = up == 'Q' ? Pt(origin) : previous == 'Q' || previous == 'T' ? new Point(2 * current.X - control.X, 2 * current.Y - control.Y) : current;
                        current = Pt(origin);
                        XamlValues.Add(segments, Create("QuadraticBezierSegment", "Point1", control, "Point2", current));
                        break;
                    case 'A':
                        double rx = Num(), ry = Num(), angle = Num();
                        bool large = Num() != 0, sweep = Num() != 0;
                        current = Pt(origin);
                        XamlValues.Add(segments, Create("ArcSegment", "Point", current, "Size", new Size(Math.Abs(rx), Math.Abs(ry)), "RotationAngle", angle,
                            "IsLargeArc", large, "SweepDirection", Enum.Parse(XamlValues.StandIn("System.Windows.Media.SweepDirection"), sweep ? "Clockwise" : "Counterclockwise")));
                        break;
                    default:
                        throw new FormatException("Unknown path command '" + cmd + "' in " + s);
                }
                last = cmd;
            }
            return geometry;
        }

        bool SkipSpace()
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
            return i < s.Length;
        }

        Point Pt(Point origin)
        {
            double x = Num();
            return new Point(origin.X + x, origin.Y + Num());
        }

        double Num()
        {
            SkipSpace();
            int from = i;
            if (i < s.Length && (s[i] == '-' || s[i] == '+')) i++;
            bool dot = false;
            while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.' && !dot))
            {
                if (s[i] == '.') dot = true;
                i++;
            }
            if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
            {
                i++;
                if (i < s.Length && (s[i] == '-' || s[i] == '+')) i++;
                while (i < s.Length && char.IsDigit(s[i])) i++;
            }
            if (from == i) throw new FormatException("A number is missing at " + i + " in path data: " + s);
            return double.Parse(s.Substring(from, i - from), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static object Create(string name, params object[] properties)
        {
            object o = Activator.CreateInstance(XamlValues.StandIn("System.Windows.Media." + name));
            for (int k = 0; k < properties.Length; k += 2) Set(o, (string)properties[k], properties[k + 1]);
            return o;
        }

        static void Set(object o, string name, object value)
        {
            o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance).SetValue(o, value, null);
        }

        /// <summary>The collection property of o, created where it is still null.</summary>
        static object List(object o, string name, string collectionType)
        {
            PropertyInfo p = o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            object list = p.GetValue(o, null);
            if (list == null) p.SetValue(o, list = Activator.CreateInstance(XamlValues.StandIn("System.Windows.Media." + collectionType)), null);
            return list;
        }
    }
}
