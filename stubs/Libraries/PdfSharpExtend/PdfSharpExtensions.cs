// Stands in for the maker's extensions to PDFsharp (FJ.Common.PdfSharpExtend, built into the silverPDF port; no
// registry serves them): the XGraphics overloads that take Silverlight's Rect, an opacity, and the 7-argument text
// layout of XTextFormatter (alignment, character spacing in 1/1000 em, line height), drawn or set as the clip.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf.Advanced;

namespace PdfSharp.Drawing
{
    public static class XGraphicsExtensions
    {
        /// <summary>Sets the alpha of what is stroked and filled after it (until the state is restored).</summary>
        public static void SetOpacity(this XGraphics gfx, double opacity)
        {
            var page = gfx.PdfPage;
            if (page == null)
                return;
            var state = new PdfExtGState(page.Owner) { StrokeAlpha = opacity, NonStrokeAlpha = opacity };
            page.Owner.Internals.AddObject(state);
            var name = page.Resources.AddExtGState(state);
            gfx.Internals.ContentStringBuilder.Append(name + " gs\n");
        }

        public static void DrawImage(this XGraphics gfx, XImage image, Rect rect)
        {
            gfx.DrawImage(image, ToXRect(rect));
        }

        /// <summary>Draws the image (or form) into rect at the given opacity.</summary>
        public static void DrawImage(this XGraphics gfx, XImage image, XRect rect, double opacity)
        {
            if (opacity >= 1)
            {
                gfx.DrawImage(image, rect);
                return;
            }
            var saved = gfx.Save();
            gfx.SetOpacity(opacity);
            gfx.DrawImage(image, rect);
            gfx.Restore(saved);
        }

        public static void DrawRectangle(this XGraphics gfx, XBrush brush, Rect rect)
        {
            gfx.DrawRectangle(brush, ToXRect(rect));
        }

        public static void DrawRectangle(this XGraphics gfx, XPen pen, Rect rect)
        {
            gfx.DrawRectangle(pen, ToXRect(rect));
        }

        public static void AddRectangle(this XGraphicsPath path, Rect rect)
        {
            path.AddRectangle(ToXRect(rect));
        }

        public static void IntersectClip(this XGraphics gfx, Rect rect)
        {
            gfx.IntersectClip(ToXRect(rect));
        }

        /// <summary>A Silverlight colour with its alpha multiplied by opacity (0..1).</summary>
        public static XColor ToXColor(this Color color, double opacity)
        {
            return XColor.FromArgb((int)Math.Round(color.A * Math.Max(0, Math.Min(1, opacity))), color.R, color.G, color.B);
        }

        /// <summary>The path geometry's figures as an XGraphicsPath (curves as Béziers, arcs flattened).</summary>
        public static XGraphicsPath ToXGraphicsPath(this PathGeometry geometry)
        {
            var path = new XGraphicsPath { FillMode = geometry.FillRule == FillRule.Nonzero ? XFillMode.Winding : XFillMode.Alternate };
            foreach (var figure in geometry.Figures)
            {
                path.StartFigure();
                var current = figure.StartPoint;
                foreach (var segment in figure.Segments)
                {
                    if (segment is LineSegment)
                        current = Line(path, current, ((LineSegment)segment).Point);
                    else if (segment is PolyLineSegment)
                        foreach (var p in ((PolyLineSegment)segment).Points) current = Line(path, current, p);
                    else if (segment is BezierSegment)
                    {
                        var b = (BezierSegment)segment;
                        current = Bezier(path, current, b.Point1, b.Point2, b.Point3);
                    }
                    else if (segment is PolyBezierSegment)
                    {
                        var ps = ((PolyBezierSegment)segment).Points;
                        for (int i = 0; i + 2 < ps.Count; i += 3) current = Bezier(path, current, ps[i], ps[i + 1], ps[i + 2]);
                    }
                    else if (segment is QuadraticBezierSegment)
                    {
                        var q = (QuadraticBezierSegment)segment;
                        current = Quadratic(path, current, q.Point1, q.Point2);
                    }
                    else if (segment is PolyQuadraticBezierSegment)
                    {
                        var ps = ((PolyQuadraticBezierSegment)segment).Points;
                        for (int i = 0; i + 1 < ps.Count; i += 2) current = Quadratic(path, current, ps[i], ps[i + 1]);
                    }
                    else if (segment is ArcSegment)
                    {
                        var a = (ArcSegment)segment;
                        path.AddArc(ToXPoint(current), ToXPoint(a.Point), new XSize(a.Size.Width, a.Size.Height), a.RotationAngle, a.IsLargeArc,
                            a.SweepDirection == SweepDirection.Clockwise ? XSweepDirection.Clockwise : XSweepDirection.Counterclockwise);
                        current = a.Point;
                    }
                }
                if (figure.IsClosed)
                    path.CloseFigure();
            }
            return path;
        }

        internal static XRect ToXRect(Rect rect)
        {
            return rect.IsEmpty ? new XRect() : new XRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        static XPoint ToXPoint(Point p) { return new XPoint(p.X, p.Y); }

        static Point Line(XGraphicsPath path, Point from, Point to)
        {
            path.AddLine(ToXPoint(from), ToXPoint(to));
            return to;
        }

        static Point Bezier(XGraphicsPath path, Point from, Point c1, Point c2, Point to)
        {
            path.AddBezier(ToXPoint(from), ToXPoint(c1), ToXPoint(c2), ToXPoint(to));
            return to;
        }

        static Point Quadratic(XGraphicsPath path, Point from, Point c, Point to)
        {
            var c1 = new Point(from.X + 2.0 / 3 * (c.X - from.X), from.Y + 2.0 / 3 * (c.Y - from.Y));
            var c2 = new Point(to.X + 2.0 / 3 * (c.X - to.X), to.Y + 2.0 / 3 * (c.Y - to.Y));
            return Bezier(path, from, c1, c2, to);
        }
    }
}

namespace PdfSharp.Drawing.Layout
{
    public static class XTextFormatterExtensions
    {
        /// <summary>Lays text out in layoutRectangle: lines broken at '\n' and where the width is full, each aligned,
        /// characterSpacing in 1/1000 em between characters, lineHeight between line tops (0: the font's line spacing).</summary>
        public static void DrawString(this XTextFormatter formatter, string text, XFont font, XBrush brush, XRect layoutRectangle,
            TextAlignment alignment, double characterSpacing, double lineHeight)
        {
            var gfx = Graphics(formatter);
            foreach (var run in Layout(gfx, text, font, layoutRectangle, alignment, characterSpacing, lineHeight))
                gfx.DrawString(run.Text, font, brush, run.Position, XStringFormats.TopLeft);
        }

        /// <summary>Lays text out as DrawString does and makes the outlines of its glyphs the clip.</summary>
        public static void DrawStringAsClip(this XTextFormatter formatter, string text, XFont font, XRect layoutRectangle,
            TextAlignment alignment, double characterSpacing, double lineHeight)
        {
            var gfx = Graphics(formatter);
            var path = new XGraphicsPath { FillMode = XFillMode.Winding };
            foreach (var run in Layout(gfx, text, font, layoutRectangle, alignment, characterSpacing, lineHeight))
                path.AddString(run.Text, font.FontFamily, font.Style, font.Size, run.Position, XStringFormats.TopLeft);
            gfx.IntersectClip(path);
        }

        struct Run
        {
            public string Text;
            public XPoint Position;
        }

        /// <summary>The graphics the formatter draws on (the formatter keeps it in a private field).</summary>
        static XGraphics Graphics(XTextFormatter formatter)
        {
            var field = typeof(XTextFormatter).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).First(f => f.FieldType == typeof(XGraphics));
            return (XGraphics)field.GetValue(formatter);
        }

        static List<Run> Layout(XGraphics gfx, string text, XFont font, XRect rect, TextAlignment alignment, double characterSpacing, double lineHeight)
        {
            double spacing = characterSpacing * font.Size / 1000;
            double step = lineHeight > 0 && !double.IsNaN(lineHeight) ? lineHeight : font.GetHeight();
            var lines = new List<List<Tuple<string, double>>>();
            foreach (var paragraph in (text ?? "").Replace("\r", "").Split('\n'))
            {
                var line = new List<Tuple<string, double>>();
                double width = 0;
                foreach (char c in paragraph)
                {
                    double advance = gfx.MeasureString(c.ToString(), font).Width + spacing;
                    if (line.Count > 0 && rect.Width > 0 && width + advance - spacing > rect.Width)
                    {
                        lines.Add(line);
                        line = new List<Tuple<string, double>>();
                        width = 0;
                    }
                    line.Add(Tuple.Create(c.ToString(), advance));
                    width += advance;
                }
                lines.Add(line);
            }
            var runs = new List<Run>();
            for (int i = 0; i < lines.Count; i++)
            {
                double width = lines[i].Sum(g => g.Item2) - (lines[i].Count > 0 ? spacing : 0);
                double x = rect.X;
                if (alignment == TextAlignment.Right) x = rect.X + rect.Width - width;
                else if (alignment == TextAlignment.Center) x = rect.X + (rect.Width - width) / 2;
                double y = rect.Y + i * step;
                if (spacing == 0)
                {
                    var whole = string.Concat(lines[i].Select(g => g.Item1));
                    if (whole.Length > 0)
                        runs.Add(new Run { Text = whole, Position = new XPoint(x, y) });
                    continue;
                }
                foreach (var glyph in lines[i])
                {
                    runs.Add(new Run { Text = glyph.Item1, Position = new XPoint(x, y) });
                    x += glyph.Item2;
                }
            }
            return runs;
        }
    }
}
