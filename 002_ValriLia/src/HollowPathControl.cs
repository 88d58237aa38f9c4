/*
 * Draws one shape from a path data string, with a fill and an outline that can sit outside, inside
 * or across the edge. Three stacked Path children (under-stroke, fill, over-stroke) are set up by
 * Rebuild on every property change. Rebuild reparses only when the string changed, gives each
 * child its own geometry, copies brushes, width and dashes, and picks which stroke child is shown.
 * For inside alignment the top stroke is clipped to the shape scaled to the render size, so the
 * clip is redone on each resize. Measure sizes the control to the shape's bounds, and arrange
 * stretches all three children over the whole area.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.ServiceModel.DomainServices.Client;
using System.Xml.Linq;
using System.IO;
using System.ServiceModel.DomainServices.Client.ApplicationServices;

namespace ValriLia
{
    public class HollowPathControl : Panel
    {
        /// <summary>
        /// Shows the fill; in Outside mode it also carries a transparent stroke.
        /// </summary>
        private readonly Path fillPath;
        /// <summary>
        /// Drawn beneath the fill and shown only for Outside alignment, so the fill covers the
        /// stroke's inner half.
        /// </summary>
        private readonly Path strokeUnder;
        /// <summary>
        /// Drawn above the fill; shown for every alignment except Outside, and clipped in Inside
        /// mode.
        /// </summary>
        private readonly Path strokeOver;
        /// <summary>
        /// Parsed result of DataString, or null when the string is empty or fails to parse.
        /// </summary>
        private Geometry geometry;
        /// <summary>
        /// The DataString value last parsed; Rebuild compares against it to skip reparsing when
        /// only brushes, width, dashes or alignment change.
        /// </summary>
        private string geometrySource;
        /// <summary>
        /// Set when geometry is replaced, so the children receive new Data in the same Rebuild
        /// pass.
        /// </summary>
        private bool geometryDirty;

        public HollowPathControl ()
        {
            fillPath = new Path { Stretch = Stretch.Fill };
            strokeUnder = new Path { Stretch = Stretch.Fill };
            strokeOver = new Path { Stretch = Stretch.Fill };

            // The add order fixes the drawing order: later children draw over earlier ones.
            Children.Add(strokeUnder);
            Children.Add(fillPath);
            Children.Add(strokeOver);

            // The Inside clip is scaled to RenderSize, so it has to be recomputed whenever the
            // control is resized.
            SizeChanged += HollowPathControl_SizeChanged;
        }

        private void HollowPathControl_SizeChanged (object sender, SizeChangedEventArgs e)
        {
            UpdateInsideClip();
        }

        public static readonly DependencyProperty DataStringProperty =
            DependencyProperty.Register(nameof(DataString), typeof(string), typeof(HollowPathControl),
                new PropertyMetadata(OnRenderPropsChanged));

        public string DataString
        {
            get => (string)GetValue(DataStringProperty);
            set => SetValue(DataStringProperty, value);
        }

        public static readonly DependencyProperty FillBrushProperty =
            DependencyProperty.Register(nameof(FillBrush), typeof(System.Windows.Media.Brush), typeof(HollowPathControl),
                new PropertyMetadata(OnRenderPropsChanged));

        public System.Windows.Media.Brush FillBrush
        {
            get => (System.Windows.Media.Brush)GetValue(FillBrushProperty);
            set => SetValue(FillBrushProperty, value);
        }

        public static readonly DependencyProperty StrokeBrushProperty =
            DependencyProperty.Register(nameof(StrokeBrush), typeof(System.Windows.Media.Brush), typeof(HollowPathControl),
                new PropertyMetadata(OnRenderPropsChanged));

        public System.Windows.Media.Brush StrokeBrush
        {
            get => (System.Windows.Media.Brush)GetValue(StrokeBrushProperty);
            set => SetValue(StrokeBrushProperty, value);
        }

        public static readonly DependencyProperty StrokeWidthProperty =
            DependencyProperty.Register(nameof(StrokeWidth), typeof(double), typeof(HollowPathControl),
                new PropertyMetadata(OnRenderPropsChanged));

        public double StrokeWidth
        {
            get => (double)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public static readonly DependencyProperty DashArrayStringProperty =
            DependencyProperty.Register(nameof(DashArrayString), typeof(string), typeof(HollowPathControl),
                new PropertyMetadata(OnRenderPropsChanged));

        public string DashArrayString
        {
            get => (string)GetValue(DashArrayStringProperty);
            set => SetValue(DashArrayStringProperty, value);
        }

        public static readonly DependencyProperty AlignmentProperty =
            DependencyProperty.Register(nameof(Alignment), typeof(StrokeAlignment), typeof(HollowPathControl),
                new PropertyMetadata(OnRenderPropsChanged));

        public StrokeAlignment Alignment
        {
            get => (StrokeAlignment)GetValue(AlignmentProperty);
            set => SetValue(AlignmentProperty, value);
        }

        /// <summary>
        /// Shared callback for all six properties; each change re-applies every setting, not only
        /// the one that changed.
        /// </summary>
        private static void OnRenderPropsChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HollowPathControl)d).Rebuild();
        }

        private void Rebuild ()
        {
            // Data が変わったときだけ Geometry を作り直す
            if (geometrySource != DataString) {
                geometrySource = DataString;

                Geometry g = null;
                try {
                    // Null or empty text leaves the geometry null, which clears every child's Data
                    // below.
                    if (!string.IsNullOrEmpty(DataString))
                        g = new StringToPathGeometryConverter().Convert(DataString);
                } catch {
                    g = null;
                }
                geometry = g;

                // Geometry が変わったので、子 Path にもう一度設定が必要
                geometryDirty = true;
            }

            if (geometryDirty) {
                // 子 Path に同じ Data を投入
                SetPathData(fillPath, geometry);
                // The strokes get separate copies rather than the fill's instance; a copy is null
                // when the source is not a PathGeometry or holds an unsupported segment, and that
                // stroke then draws nothing.
                SetPathData(strokeUnder, CloneGeometry(geometry));
                SetPathData(strokeOver, CloneGeometry(geometry));
                geometryDirty = false;
            }

            fillPath.Fill = FillBrush;
            // For the outside outline the fill carries an unseen stroke of the same width, so it
            // stretches into the same box as the under stroke and leaves its outer half visible.
            if (Alignment == StrokeAlignment.Outside) {
                fillPath.Stroke = new SolidColorBrush(Colors.Transparent);
                fillPath.StrokeThickness = StrokeWidth;
            } else {
                fillPath.Stroke = null;
                fillPath.ClearValue(Shape.StrokeThicknessProperty);
            }

            strokeUnder.Stroke = StrokeBrush;
            strokeUnder.StrokeThickness = StrokeWidth;
            // A null collection from ParseDash gives a solid line.
            strokeUnder.StrokeDashArray = ParseDash(DashArrayString);
            strokeUnder.StrokeLineJoin = PenLineJoin.Round;

            strokeOver.Stroke = StrokeBrush;
            strokeOver.StrokeThickness = StrokeWidth;
            strokeOver.StrokeDashArray = ParseDash(DashArrayString);
            strokeOver.StrokeLineJoin = PenLineJoin.Round;

            // Outside shows only the under-stroke, whose inner half the fill covers. Inside shows
            // only the over-stroke, clipped to the shape. Any other value shows the over-stroke
            // unclipped, on top of the fill.
            switch (Alignment) {
                case StrokeAlignment.Outside:
                    strokeUnder.Visibility = Visibility.Visible;
                    strokeOver.Visibility = Visibility.Collapsed;
                    strokeOver.Clip = null;
                    break;

                case StrokeAlignment.Inside:
                    strokeUnder.Visibility = Visibility.Collapsed;
                    strokeOver.Visibility = Visibility.Visible;
                    UpdateInsideClip();
                    break;

                default:
                    strokeUnder.Visibility = Visibility.Collapsed;
                    strokeOver.Visibility = Visibility.Visible;
                    strokeOver.Clip = null;
                    break;
            }
        }

        /// <summary>
        /// Assigns Data and, if that throws, tries to clear it, swallowing a second failure so one
        /// bad geometry cannot stop Rebuild.
        /// </summary>
        private static void SetPathData (Path path, Geometry geo)
        {
            try {
                path.Data = geo;
            } catch {
                // 念のためのフォールバック
                try {
                    path.Data = null;
                } catch {
                    // Data の設定に失敗しても詰まらせない
                }
            }
        }


        /// <summary>
        /// Rebuilds a PathGeometry figure by figure and segment by segment, copying the fill rule,
        /// start points, closed and filled flags and each segment's points. Line, cubic Bézier,
        /// quadratic Bézier and arc segments are the only kinds handled; any other kind yields null
        /// for the whole geometry, and so does a null or non-path source.
        /// </summary>
        private static PathGeometry CloneGeometry (Geometry src)
        {
            var p = src as PathGeometry;
            if (p == null) return null;

            var dst = new PathGeometry();
            dst.FillRule = p.FillRule;

            foreach (var fig in p.Figures) {
                var f = new PathFigure {
                    StartPoint = fig.StartPoint,
                    IsClosed = fig.IsClosed,
                    IsFilled = fig.IsFilled
                };

                foreach (var seg in fig.Segments) {
                    var ls = seg as LineSegment;
                    if (ls != null) { f.Segments.Add(new LineSegment { Point = ls.Point }); continue; }

                    var bs = seg as BezierSegment;
                    if (bs != null) { f.Segments.Add(new BezierSegment { Point1 = bs.Point1, Point2 = bs.Point2, Point3 = bs.Point3 }); continue; }

                    var qs = seg as QuadraticBezierSegment;
                    if (qs != null) { f.Segments.Add(new QuadraticBezierSegment { Point1 = qs.Point1, Point2 = qs.Point2 }); continue; }

                    var arc = seg as ArcSegment;
                    if (arc != null) {
                        f.Segments.Add(new ArcSegment {
                            Point = arc.Point,
                            Size = arc.Size,
                            RotationAngle = arc.RotationAngle,
                            IsLargeArc = arc.IsLargeArc,
                            SweepDirection = arc.SweepDirection
                        });
                        continue;
                    }

                    // 変換できない segment が混じっていたら、クローン失敗として null
                    // ここでフォールバック
                    return null;
                }

                dst.Figures.Add(f);
            }

            return dst;
        }

        /// <summary>
        /// Called from Rebuild and from SizeChanged; it leaves no clip unless alignment is Inside,
        /// DataString is non-empty and a copy of the geometry can be made.
        /// </summary>
        private void UpdateInsideClip ()
        {
            if (strokeOver == null) return;

            if (Alignment != StrokeAlignment.Inside) {
                strokeOver.Clip = null;
                return;
            }

            try {
                if (string.IsNullOrEmpty(DataString)) {
                    strokeOver.Clip = null;
                    return;
                }

                var geo = CloneGeometry(geometry);
                if (geo == null) {
                    strokeOver.Clip = null;
                    return;
                }

                // 表示サイズに合わせて Clip の形状を拡大縮小する
                var bounds = geo.Bounds;
                // The matrix maps the geometry's bounding box onto the render area. With bounds at
                // (10,20) sized 50×100 and a 200×200 render size, sx is 4 and sy is 2, so (10,20)
                // goes to (0,0) and (60,120) to (200,200). A zero width or height on either side
                // leaves that scale at 1.
                double sx = (bounds.Width > 0 && RenderSize.Width > 0) ? RenderSize.Width / bounds.Width : 1;
                double sy = (bounds.Height > 0 && RenderSize.Height > 0) ? RenderSize.Height / bounds.Height : 1;
                geo.Transform = new MatrixTransform {
                    Matrix = new Matrix(sx, 0, 0, sy, -bounds.X * sx, -bounds.Y * sy)
                };
                // The clip gets its own copy, separate from every child's Data.
                strokeOver.Clip = geo;
            } catch {
                strokeOver.Clip = null;
            }
        }

        /// <summary>
        /// Splits on commas, trims each part and keeps only values that parse and are positive, so
        /// "4, 2, x, -1" gives {4, 2}. A null or empty string, or one with no kept value, returns
        /// null.
        /// </summary>
        private static DoubleCollection ParseDash (string s)
        {
            if (string.IsNullOrEmpty(s)) return null;

            try {
                var parts = s.Split(',');
                var dc = new DoubleCollection();
                foreach (var p in parts) {
                    double v;
                    if (double.TryParse(p.Trim(), out v) && v > 0) dc.Add(v);
                }
                return dc.Count > 0 ? dc : null;
            } catch {
                return null;
            }
        }

        protected override Size MeasureOverride (Size availableSize)
        {
            // The desired size is the fill geometry's bounds, regardless of availableSize; with no
            // data or empty bounds it stays 0×0.
            Size desired = new Size(0, 0);

            try {
                var data = fillPath.Data;
                if (data != null) {
                    var b = data.Bounds;
                    if (!b.IsEmpty)
                        desired = new Size(Math.Max(0, b.Width), Math.Max(0, b.Height));
                }
            } catch {
                // Bounds 計算失敗はフォールバック
            }

            // Every child is measured with that same size.
            foreach (UIElement child in Children)
                child.Measure(desired);

            return desired;
        }

        protected override Size ArrangeOverride (Size finalSize)
        {
            foreach (UIElement child in Children) {
                // All three children share one rectangle covering the full area, so they overlap
                // exactly and Stretch.Fill scales each path to it.
                child.Arrange(new Rect(new Point(0, 0), finalSize));
            }
            return finalSize;
        }
    }
}
