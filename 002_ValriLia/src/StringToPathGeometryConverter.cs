using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace ValriLia
{
    /// <summary>
    /// Reads the path mini-language that the paths and the text outlines are stored in
    /// ("F1 M 10,10 L 20,10 C ... Z") into a PathGeometry, which Silverlight cannot do from code.
    /// Commands M L H V C S Q T A Z, upper case absolute and lower case relative to the current
    /// point; a command letter may be left out when the same command repeats (after M, further
    /// pairs are lines). A leading F0 gives the even-odd fill rule, F1 non-zero.
    /// </summary>
    public class StringToPathGeometryConverter
    {
        string data;
        int pos;

        /// <summary>
        /// A null or empty string gives an empty geometry; a malformed one throws FormatException.
        /// </summary>
        public PathGeometry Convert(string path)
        {
            PathGeometry geometry = new PathGeometry();
            geometry.FillRule = FillRule.EvenOdd;
            if (string.IsNullOrEmpty(path))
            {
                return geometry;
            }
            data = path;
            pos = 0;

            PathFigure figure = null;
            Point start = new Point(), current = new Point();
            // The second control point of the last cubic (for S) and the control point of the
            // last quadratic (for T); they only count right after a segment of the same kind.
            Point lastCubic = new Point(), lastQuad = new Point();
            char previous = ' ';
            char command = ' ';

            SkipSeparators();
            if (pos + 1 < data.Length && (data[pos] == 'F' || data[pos] == 'f') && (data[pos + 1] == '0' || data[pos + 1] == '1'))
            {
                geometry.FillRule = data[pos + 1] == '1' ? FillRule.Nonzero : FillRule.EvenOdd;
                pos += 2;
            }

            while (SkipSeparators())
            {
                char c = data[pos];
                if (char.IsLetter(c) && c != 'e' && c != 'E')
                {
                    command = c;
                    pos++;
                }
                else if (command == ' ' || command == 'Z' || command == 'z')
                {
                    throw new FormatException("Path data: a command is expected at " + pos + ": " + data);
                }
                else if (command == 'M')
                {
                    // Further coordinate pairs after a move are lines.
                    command = 'L';
                }
                else if (command == 'm')
                {
                    command = 'l';
                }

                bool relative = char.IsLower(command);
                Point origin = relative ? current : new Point();
                switch (char.ToUpperInvariant(command))
                {
                    case 'M':
                        {
                            current = ReadPoint(origin);
                            start = current;
                            figure = new PathFigure { StartPoint = current, IsClosed = false };
                            geometry.Figures.Add(figure);
                            break;
                        }
                    case 'L':
                        {
                            Point p = ReadPoint(origin);
                            AddSegment(geometry, ref figure, current, new LineSegment { Point = p });
                            current = p;
                            break;
                        }
                    case 'H':
                        {
                            double x = ReadNumber() + (relative ? current.X : 0);
                            Point p = new Point(x, current.Y);
                            AddSegment(geometry, ref figure, current, new LineSegment { Point = p });
                            current = p;
                            break;
                        }
                    case 'V':
                        {
                            double y = ReadNumber() + (relative ? current.Y : 0);
                            Point p = new Point(current.X, y);
                            AddSegment(geometry, ref figure, current, new LineSegment { Point = p });
                            current = p;
                            break;
                        }
                    case 'C':
                        {
                            Point p1 = ReadPoint(origin);
                            Point p2 = ReadPoint(origin);
                            Point p3 = ReadPoint(origin);
                            AddSegment(geometry, ref figure, current, new BezierSegment { Point1 = p1, Point2 = p2, Point3 = p3 });
                            lastCubic = p2;
                            current = p3;
                            break;
                        }
                    case 'S':
                        {
                            char kind = char.ToUpperInvariant(previous);
                            Point p1 = (kind == 'C' || kind == 'S') ? Reflect(lastCubic, current) : current;
                            Point p2 = ReadPoint(origin);
                            Point p3 = ReadPoint(origin);
                            AddSegment(geometry, ref figure, current, new BezierSegment { Point1 = p1, Point2 = p2, Point3 = p3 });
                            lastCubic = p2;
                            current = p3;
                            break;
                        }
                    case 'Q':
                        {
                            Point p1 = ReadPoint(origin);
                            Point p2 = ReadPoint(origin);
                            AddSegment(geometry, ref figure, current, new QuadraticBezierSegment { Point1 = p1, Point2 = p2 });
                            lastQuad = p1;
                            current = p2;
                            break;
                        }
                    case 'T':
                        {
                            char kind = char.ToUpperInvariant(previous);
                            Point p1 = (kind == 'Q' || kind == 'T') ? Reflect(lastQuad, current) : current;
                            Point p2 = ReadPoint(origin);
                            AddSegment(geometry, ref figure, current, new QuadraticBezierSegment { Point1 = p1, Point2 = p2 });
                            lastQuad = p1;
                            current = p2;
                            break;
                        }
                    case 'A':
                        {
                            double rx = ReadNumber();
                            double ry = ReadNumber();
                            double angle = ReadNumber();
                            bool large = ReadFlag();
                            bool sweep = ReadFlag();
                            Point p = ReadPoint(origin);
                            AddSegment(geometry, ref figure, current, new ArcSegment
                            {
                                Point = p,
                                Size = new Size(Math.Abs(rx), Math.Abs(ry)),
                                RotationAngle = angle,
                                IsLargeArc = large,
                                SweepDirection = sweep ? SweepDirection.Clockwise : SweepDirection.Counterclockwise
                            });
                            current = p;
                            break;
                        }
                    case 'Z':
                        {
                            if (figure != null)
                            {
                                figure.IsClosed = true;
                            }
                            // A command after Z that is not a move starts a new figure at the
                            // start point of the closed one.
                            figure = null;
                            current = start;
                            break;
                        }
                    default:
                        throw new FormatException("Path data: unknown command '" + command + "': " + data);
                }
                previous = command;
            }
            return geometry;
        }

        /// <summary>
        /// A drawing command with no figure open (at the start, or after Z) opens one at the
        /// current point.
        /// </summary>
        static void AddSegment(PathGeometry geometry, ref PathFigure figure, Point current, PathSegment segment)
        {
            if (figure == null)
            {
                figure = new PathFigure { StartPoint = current, IsClosed = false };
                geometry.Figures.Add(figure);
            }
            figure.Segments.Add(segment);
        }

        static Point Reflect(Point control, Point about)
        {
            return new Point(2 * about.X - control.X, 2 * about.Y - control.Y);
        }

        Point ReadPoint(Point origin)
        {
            double x = ReadNumber();
            double y = ReadNumber();
            return new Point(origin.X + x, origin.Y + y);
        }

        /// <summary>Skips blanks and commas; false at the end of the data.</summary>
        bool SkipSeparators()
        {
            while (pos < data.Length && (char.IsWhiteSpace(data[pos]) || data[pos] == ','))
            {
                pos++;
            }
            return pos < data.Length;
        }

        /// <summary>An arc flag: a single 0 or 1, which may stand right before the next number.</summary>
        bool ReadFlag()
        {
            if (!SkipSeparators() || (data[pos] != '0' && data[pos] != '1'))
            {
                throw new FormatException("Path data: an arc flag (0 or 1) is expected at " + pos + ": " + data);
            }
            return data[pos++] == '1';
        }

        /// <summary>
        /// A number: sign, digits, one decimal point, exponent. "1.5.5" is 1.5 then .5 and
        /// "1-2" is 1 then -2, as the mini-language allows.
        /// </summary>
        double ReadNumber()
        {
            if (!SkipSeparators())
            {
                throw new FormatException("Path data: a number is expected at the end: " + data);
            }
            int begin = pos;
            if (data[pos] == '+' || data[pos] == '-')
            {
                pos++;
            }
            bool digits = false, dot = false;
            while (pos < data.Length)
            {
                char c = data[pos];
                if (c >= '0' && c <= '9')
                {
                    digits = true;
                }
                else if (c == '.' && !dot)
                {
                    dot = true;
                }
                else
                {
                    break;
                }
                pos++;
            }
            if (digits && pos < data.Length && (data[pos] == 'e' || data[pos] == 'E'))
            {
                int e = pos + 1;
                if (e < data.Length && (data[e] == '+' || data[e] == '-'))
                {
                    e++;
                }
                if (e < data.Length && data[e] >= '0' && data[e] <= '9')
                {
                    pos = e;
                    while (pos < data.Length && data[pos] >= '0' && data[pos] <= '9')
                    {
                        pos++;
                    }
                }
            }
            if (!digits)
            {
                throw new FormatException("Path data: a number is expected at " + begin + ": " + data);
            }
            return double.Parse(data.Substring(begin, pos - begin), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
