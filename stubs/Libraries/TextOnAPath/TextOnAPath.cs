// Stands in for the TextOnAPath control for Silverlight (assembly TextOnAPathSilverlight; no registry serves it): it
// lays Text out along TextPath, one TextBlock per character on a Canvas, each turned to the path's direction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TextOnAPath
{
    public class TextOnAPath : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextOnAPath), new PropertyMetadata(null, Changed));
        public static readonly DependencyProperty TextPathProperty = DependencyProperty.Register("TextPath", typeof(Geometry), typeof(TextOnAPath), new PropertyMetadata(null, Changed));

        readonly Canvas layoutRoot = new Canvas();

        public TextOnAPath()
        {
            Content = layoutRoot;
        }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public Geometry TextPath { get { return (Geometry)GetValue(TextPathProperty); } set { SetValue(TextPathProperty, value); } }

        /// <summary>Lays the text out again along the path's current points.</summary>
        public void Update()
        {
            layoutRoot.Children.Clear();
            var points = Points(TextPath);
            var text = Text;
            if (string.IsNullOrEmpty(text) || points.Count < 2)
                return;
            int segment = 0;
            double along = 0, start = 0;
            foreach (char c in text)
            {
                var glyph = new TextBlock { Text = c.ToString(), FontSize = FontSize, FontFamily = FontFamily, Foreground = Foreground };
                double advance = glyph.ActualWidth, middle = start + advance / 2;
                while (segment < points.Count - 2 && along + Length(points, segment) < middle)
                {
                    along += Length(points, segment);
                    segment++;
                }
                double length = Length(points, segment);
                if (middle > along + length)
                    break;
                Point a = points[segment], b = points[segment + 1];
                double t = length == 0 ? 0 : (middle - along) / length;
                double angle = Math.Atan2(b.Y - a.Y, b.X - a.X) * 180 / Math.PI;
                Canvas.SetLeft(glyph, a.X + (b.X - a.X) * t - advance / 2);
                Canvas.SetTop(glyph, a.Y + (b.Y - a.Y) * t - glyph.ActualHeight);
                glyph.RenderTransformOrigin = new Point(0.5, 1);
                glyph.RenderTransform = new RotateTransform { Angle = angle };
                layoutRoot.Children.Add(glyph);
                start += advance;
            }
        }

        /// <summary>Takes the path and text anew from their sources and lays them out.</summary>
        public void UpdateSource()
        {
            Update();
        }

        static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextOnAPath)d).Update();
        }

        static double Length(List<Point> points, int i)
        {
            double dx = points[i + 1].X - points[i].X, dy = points[i + 1].Y - points[i].Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>The path as one polyline: its figures' start points and segment end points, in order.</summary>
        static List<Point> Points(Geometry geometry)
        {
            var result = new List<Point>();
            var path = geometry as PathGeometry;
            if (path == null)
                return result;
            foreach (var figure in path.Figures)
            {
                result.Add(figure.StartPoint);
                foreach (var segment in figure.Segments)
                {
                    if (segment is LineSegment) result.Add(((LineSegment)segment).Point);
                    else if (segment is PolyLineSegment) result.AddRange(((PolyLineSegment)segment).Points);
                    else if (segment is BezierSegment) result.Add(((BezierSegment)segment).Point3);
                    else if (segment is PolyBezierSegment) result.AddRange(((PolyBezierSegment)segment).Points.Where((p, i) => i % 3 == 2));
                    else if (segment is QuadraticBezierSegment) result.Add(((QuadraticBezierSegment)segment).Point2);
                    else if (segment is ArcSegment) result.Add(((ArcSegment)segment).Point);
                }
            }
            return result;
        }
    }
}
