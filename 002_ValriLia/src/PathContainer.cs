/*
 * A canvas element whose shape comes from SVG-style path markup held in a PathResource. The
 * PathResource is found through FileName and cached in the data field by the Data getter. The
 * element carries a stroke brush and a fore-fill brush, and it normalizes a comma-separated dash
 * list. It can flatten path figures into point lists for anchor editing, rebuild its outline from
 * text when TextInfo holds text (hollow text), and report and count the images, path data and font
 * it references. Changes to TextInfo reach RebuildHollowPathCore through TextInfo_PropertyChanged
 * unless hollowBatchUpdate is set. Dispose sets _isContainerDisposed, which turns the Data getter
 * off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
namespace ValriLia
{
    /// <summary>
    /// Only the members marked DataMember are serialized: StrokeDashArray, FileName,
    /// StrokeThickness, StrokeAlignment, TextInfo, Stroke and ForeFill. Path data is not one of
    /// them. After loading, it is found again from FileName by the Data getter.
    /// </summary>
    [DataContract]
    public class PathContainer : ContainerBase
    {
        /// <summary>
        /// Sets up a plain path element: a transparent Fill, a new fore-fill brush, and a red
        /// stroke aligned inside the outline. All of this is done between two
        /// UndoManager.IsUndoEnable assignments, so the flag is false while these properties are
        /// set and true once the constructor ends.
        /// </summary>
        public PathContainer()
        {
            UndoManager.IsUndoEnable = false;

            Fill.TypeBrush = TypeBrush.TransParent;
            foreFill = new CustomerBrush(true, Visibility.Collapsed, false);

            stroke = new CustomerBrush(true, Visibility.Collapsed,true);
            stroke.SolidColor = System.Windows.Media.Colors.Red;
            strokeAlignment = StrokeAlignment.Inside;
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// Builds a path element from a rectangle. It takes over the rectangle's position, size,
        /// padding, rotation, skew, flip, mask, effect and brush settings. It then creates a new
        /// rectangular path resource to act as its shape. Effect data and brushes are passed
        /// through Helps.DeepClone. Mask and dash settings are assigned directly.
        /// </summary>
        public PathContainer(RectangleContainer cb)
        {
            UndoManager.IsUndoEnable = false;
            this.BlurData = Helps.DeepClone(cb.BlurData);
            this.BorderBrush = Helps.DeepClone(cb.BorderBrush);
            this.BorderThickness = cb.BorderThickness;
            this.CanvasLeft = cb.CanvasLeft;
            this.CanvasTop = cb.CanvasTop;
            this.CornerRadius = cb.CornerRadius;
            this.Height = cb.Height;
            this.Fill = Helps.DeepClone(cb.Fill);
            this.PaddingBottom = cb.PaddingBottom;
            this.PaddingLeft = cb.PaddingLeft;
            this.PaddingTop = cb.PaddingTop;
            this.PaddingRight = cb.PaddingRight;
            this.OutLighterEffectData = Helps.DeepClone(cb.OutLighterEffectData);
            this.RotateAngle = cb.RotateAngle;
            this.RotateX = cb.RotateX;
            this.RotateY = cb.RotateY;
            this.ShadowEffectData = Helps.DeepClone(cb.ShadowEffectData);
            this.showBlured = cb.showBlured;
            this.showOutLighter = cb.showOutLighter;
            this.showShadowed = cb.showShadowed;
            this.Opacity = cb.Opacity;
            this.SkewX = cb.SkewX;
            this.SkewY = cb.SkewY;
            this.width = cb.Width;
            this.foreFill = Helps.DeepClone(cb.ForeFill);
            this.ShowMask = cb.ShowMask;
            this.ShowMaskImage = cb.ShowMaskImage;
            this.MaskImageBrush = cb.MaskImageBrush;
            this.Mask = cb.Mask;
            this.showXFlip = cb.ShowXFlip;
            this.showYFlip = cb.ShowYFlip;
            this.stroke = Helps.DeepClone(cb.Stroke);
            this.StrokeDashArray = cb.StrokeDashArray;
            this.StrokeThickness = cb.StrokeThickness;
            // The outline is a closed rectangle from the origin, built from the width and height
            // fields. For example, a width of 100 and a height of 50 give "M0,0 L100,0 L100,50
            // L0,50 z".
            PathResource pr = new PathResource() { Data = string.Format("M0,0 L{0},0 L{0},{1} L0,{1} z", width, height) };
            MainPage.viewModel.PathResources.Add(pr);
            // FileName takes the new resource's ID. The Data getter compares this ID with the
            // cached resource's ID and also passes it to GetPath.
            this.FileName = pr.ID;
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// The base class is checked first. After that come the fore-fill image brush and then the
        /// stroke image brush, and the first one whose ImageBrushValue equals the given brush
        /// decides the result. A brush only counts while its TypeBrush is ImageBrush.
        /// </summary>
        public override ImageType GetImageType(ImageBrushValue imagebrush)
        {
            var v = base.GetImageType(imagebrush);
            if (v != ImageType.NotFoundImage) return v;
            if (foreFill != null && foreFill.ImageBrushValue != null && foreFill.TypeBrush == TypeBrush.ImageBrush && foreFill.ImageBrushValue == imagebrush)
                return ImageType.ForeFillBrushImage;
            if (Stroke != null && Stroke.ImageBrushValue != null && Stroke.TypeBrush == TypeBrush.ImageBrush && Stroke.ImageBrushValue == imagebrush)
                return ImageType.StrokeBrushImage;
            return ImageType.NotFoundImage;
        }
        #region StrokeDashArray
        /// <summary>
        /// The backing value is kept as a normalized list of numbers joined by commas. "0" is the
        /// form stored when there are no usable numbers.
        /// </summary>
        string strokeDashArray = "0";

        public string StrokeDashArray1
        {
            get
            {
                // Returns an empty string for "0", for "0," and for null. Any other value is
                // returned exactly as stored.
                if (strokeDashArray == "0" || strokeDashArray == "0," || strokeDashArray == null)
                    return "";
                else return strokeDashArray;
            }
        }
        [DataMember]
        public string StrokeDashArray
        {
            // Never returns null. A null field is reported as "0".
            get { if (strokeDashArray != null)        return  strokeDashArray;   return "0";      }
            // Normalizes any input into numbers separated by commas. Full-width commas and spaces
            // both act as separators. Tokens that fail double.TryParse are dropped, and each kept
            // number is written back with num.ToString(). For example, "4， 2 x" becomes "4,,2,x",
            // which splits into "4", "", "2" and "x", leaving "4,2". Null, empty, or input with no
            // number at all stores "0".
            set
            {
                if (value == null || value == "")
                    value = "0";
                //过滤掉其他符号
                value = value.Replace("，", ",");
                value = value.Replace(" ", ",");
                var strs = value.Split(new char[] { ',' });
                string strdeasharr = "";
                double num;
                foreach (var s in strs)
                {
                    num = 0;
                    if (double.TryParse(s, out num))
                    {
                        strdeasharr = strdeasharr + num.ToString() + ",";
                    }
                }
                if (strdeasharr.Length == 0)
                    strdeasharr = "0";
                else if (strdeasharr.EndsWith(","))
                    strdeasharr = strdeasharr.Remove(strdeasharr.Length - 1);
                strokeDashArray = strdeasharr;
                // Both notifications are raised because StrokeDashArray1 is derived from the same
                // field.
                RaisePropertyChanged("StrokeDashArray");
                RaisePropertyChanged("StrokeDashArray1");
            }

        }
        #endregion
        #region Data
        /// <summary>
        /// Holds the ID of the PathResource that supplies the geometry.
        /// </summary>
        string fileName;
        [DataMember]
        public string FileName
        {
            get { return fileName; }
            // The setter raises "Data" and not "FileName". Anything bound to Data reads the getter
            // again, and the getter fetches a new resource when the cached one's ID no longer
            // matches.
            set { fileName = value; RaisePropertyChanged("Data"); }
        }

        #endregion

        #region ChangeCommand
        /// <summary>
        /// Created on first access. It wraps ChangePath, which hands this element to the view
        /// model.
        /// </summary>
        ICommand changeCommand;
        public ICommand ChangeCommand
        {
            get
            {
                if (changeCommand == null)
                    changeCommand = new RelayCommand(ChangePath);
                return changeCommand;
            }
        }
        #endregion

        #region Format
        /// <summary>
        /// Returns true when the base format test is true or the stroke has a non-zero thickness.
        /// Only if both are false is the fore-fill brush checked through IsFormatForeground.
        /// </summary>
        public override bool IsFormatFirst()
        {
            var r = base.IsFormatFirst() || this.strokeThickness != 0;
            if (r) return r;
            if (IsFormatForeground()) r = true;
            return r;
        }
        public override bool IsFormatForeground()
        {
            return ForeFill.IsFormatFirst();
        }
        #endregion

        #region 修改路径
        public void ChangePath()
        {
            MainPage.viewModel.ChangePath(this);
        }
        #endregion

        #region 设值和清空数据
        /// <summary>
        /// Runs the base step, then builds the stroke brush and finally the fore-fill brush. The
        /// dash field is reset to "0" first, because an instance created by DataContract
        /// deserialization skips field initializers and can hold null when the member was absent.
        /// </summary>
        public override void MakeBrush()
        {
            base.MakeBrush();
            if(strokeDashArray==null)strokeDashArray="0";
            Stroke.MakeBrush();
            // IsText is set on the fore-fill brush every time, before its MakeBrush call.
            foreFill.IsText = true;
            foreFill.MakeBrush(); 
        }
        public override void ClearData()
        {
            base.ClearData();
            Stroke.ClearData();
            foreFill.ClearData(); 
        }
        /// <summary>
        /// Counts as empty when the base says so. It is also empty when the path data is missing or
        /// is exactly "M0,0" and the border thickness is zero.
        /// </summary>
        public override bool IsEmpty()
        {
            return base.IsEmpty() || ((this.Data == null || this.Data.Data == "M0,0") && BorderThickness == 0);
        }
        #endregion

        #region 将Path图形数据，解析为折线

        /// <summary>
        /// Parses the current path data and keeps only the figure with the largest end-point
        /// bounding box. It then flattens that figure with FigureToPoints. A missing string, a
        /// parse without figures, or any exception gives null.
        /// </summary>
        List<Point> getPoint(bool istrim)
        {
            try
            {
                if (this.Data == null || string.IsNullOrEmpty(this.Data.Data)) return null;
                PathGeometry geo = new StringToPathGeometryConverter().Convert(this.Data.Data);
                if (geo == null || geo.Figures == null || geo.Figures.Count == 0) return null;
                PathFigure figure = SelectLargestFigure(geo);
                if (figure == null || figure.Segments == null) return null;
                List<Point> points = FigureToPoints(figure);
                // Trimming moves the points so that the smallest X and the smallest Y both become
                // 0. For example, (10,20) and (30,25) become (0,0) and (20,5).
                if (istrim)
                {
                    var xmin = points.Min(p => p.X);
                    var ymin = points.Min(p => p.Y);
                    var newp = new List<Point>();
                    foreach (var p in points)
                    {
                        newp.Add(new Point(p.X - xmin, p.Y - ymin));
                    }
                    return newp;
                }
                else
                {
                    return  points;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 将图形内部线段转为点组成的List：起点之后每一段追加三个点（直线/折线重复终点，贝塞尔曲线为两个控制点加终点，圆弧采样成线段），
        /// 封闭图形末尾补回起点
        /// </summary>
        /// <param name="figure"></param>
        /// <returns></returns>
        private List<Point> FigureToPoints(PathFigure figure)
        {
            // The list holds the start point followed by groups of three points, so its count is
            // always 1 + 3k. Each group reads as control point, control point, end point. current
            // tracks the pen position, which the quadratic and arc conversions need as their
            // start. For example, "M0,0 L100,0 L100,50 L0,50 z" gives 1 + 9 points, and closing
            // adds 3 more, for 13. Any other segment type adds nothing and leaves current
            // unchanged.
            List<Point> points = new List<Point>();
            points.Add(figure.StartPoint);
            Point current = figure.StartPoint;
            foreach (PathSegment segment in figure.Segments)
            {
                if (segment is LineSegment)
                {
                    // 线段
                    Point p = ((LineSegment)segment).Point;
                    points.Add(p);
                    points.Add(p);
                    points.Add(p);
                    current = p;
                }
                else if (segment is PolyLineSegment)
                {
                    // 多段折线
                    foreach (Point p in ((PolyLineSegment)segment).Points)
                    {
                        points.Add(p);
                        points.Add(p);
                        points.Add(p);
                        current = p;
                    }
                }
                else if (segment is BezierSegment) 
                {
                    BezierSegment bs = (BezierSegment)segment;
                    points.Add(bs.Point1); 
                    points.Add(bs.Point2);
                    points.Add(bs.Point3);
                    current = bs.Point3;
                }
                else if (segment is PolyBezierSegment)
                {
                    PointCollection pc = ((PolyBezierSegment)segment).Points;   
                    // Only complete triples are read. One or two points left over at the end of
                    // the collection are ignored.
                    for (int i = 0; i + 2 < pc.Count; i += 3)
                    {
                        points.Add(pc[i]);
                        points.Add(pc[i + 1]);
                        points.Add(pc[i + 2]);
                        current = pc[i + 2];
                    }
                }
                else if (segment is QuadraticBezierSegment)
                {
                    QuadraticBezierSegment qs = (QuadraticBezierSegment)segment;
                    AppendQuadraticAsCubic(points, current, qs.Point1, qs.Point2);
                    current = qs.Point2;
                }
                else if (segment is PolyQuadraticBezierSegment)
                {
                    PointCollection pc = ((PolyQuadraticBezierSegment)segment).Points;
                    // Points are read as control and end-point pairs. An odd point left at the end
                    // is ignored.
                    for (int i = 0; i + 1 < pc.Count; i += 2)
                    {
                        AppendQuadraticAsCubic(points, current, pc[i], pc[i + 1]);
                        current = pc[i + 1];
                    }
                }
                else if (segment is ArcSegment)
                {
                    // 椭圆弧参数化采样成线段
                    AppendArcAsLines(points, (ArcSegment)segment, current);
                    // The pen moves to the arc's end point, the same point that AppendArcAsLines
                    // appended last.
                    current = ((ArcSegment)segment).Point;
                }
            }
            // The closing triple is added only when the last point differs from the start point in
            // X or Y. This stops a figure that already ends on its start from getting a duplicate
            // group.
            if (figure.IsClosed && points.Last() != points.First())
            {
                // 生成封闭线段
                points.Add(figure.StartPoint);
                points.Add(figure.StartPoint);
                points.Add(figure.StartPoint);
            }
            return points;
        }
        /// <summary>
        /// Flattens every figure of the path with no trimming and no figure selection. It returns
        /// one point list per figure. editpath relies on this, and it treats both null and an empty
        /// list as nothing to edit. Missing data, a parse without figures, or any exception gives
        /// null.
        /// </summary>
        List<List<Point>> getPoints()
        {
            try
            {
                if (this.Data == null || string.IsNullOrEmpty(this.Data.Data)) return null;
                PathGeometry geo = new StringToPathGeometryConverter().Convert(this.Data.Data);
                if (geo == null || geo.Figures == null || geo.Figures.Count == 0) return null;
                List<List<Point>> allfigures = new List<List<Point>>();
                List<Point> points;
                foreach (PathFigure figure in geo.Figures)
                {
                    if (figure != null && figure.Segments != null)
                    {
                        points = FigureToPoints(figure);
                        if (points.Count > 0)
                        {
                            allfigures.Add(points);
                        }
                    }
                }
                return allfigures;
            }
            catch
            {
                return null;
            }
        }


        // 二次贝塞尔(p0, ctrl, p2) → 等价三次贝塞尔 (b1 = p0+2/3·(ctrl−p0), b2 = p2+2/3·(ctrl−p2))，用于统一 ABCD 点组
        private void AppendQuadraticAsCubic(List<Point> ps, Point p0, Point c, Point p2)
        {
            // Elevates a quadratic curve to a cubic one so it fits the triple layout. For example,
            // p0 = (0,0), control = (3,3) and p2 = (6,0) give b1 = (2,2) and b2 = (4,2), followed
            // by (6,0).
            Point b1 = new Point(p0.X + (c.X - p0.X) * 2 / 3.0, p0.Y + (c.Y - p0.Y) * 2 / 3.0);
            Point b2 = new Point(p2.X + (c.X - p2.X) * 2 / 3.0, p2.Y + (c.Y - p2.Y) * 2 / 3.0);
            ps.Add(b1); ps.Add(b2); ps.Add(p2);
        }

        // 取包围面积最大的 Figure 作外框
        private PathFigure SelectLargestFigure(PathGeometry geo)
        {
            // Because bestArea starts at -1, a figure whose area is zero can still win. The strict
            // comparison keeps the earlier figure when two areas tie. If every figure is null, the
            // fallback is Figures[0].
            PathFigure best = null; double bestArea = -1;
            foreach (var f in geo.Figures)
            {
                if (f == null) continue;
                double a = FigureBoundsArea(f);
                if (best == null || a > bestArea) { best = f; bestArea = a; }
            }
            return best ?? geo.Figures[0];
        }
        private double FigureBoundsArea(PathFigure f)
        {
            // The box spans the start point and the segment end points only. Bezier control points
            // and the bulge of an arc are not included. For example, a start at (0,0) with ends
            // (10,0) and (10,5) gives 10 × 5 = 50.
            double minX = f.StartPoint.X, maxX = f.StartPoint.X, minY = f.StartPoint.Y, maxY = f.StartPoint.Y;
            foreach (var p in GetFigureEndPoints(f))
            {
                if (p.X < minX) minX = p.X; if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y; if (p.Y > maxY) maxY = p.Y;
            }
            return (maxX - minX) * (maxY - minY);
        }
        private List<Point> GetFigureEndPoints(PathFigure f)
        {
            List<Point> ends = new List<Point>();
            foreach (PathSegment s in f.Segments)
            {
                // Only on-curve points are collected. Poly Bezier collections contribute indices
                // 2, 5, 8 and so on, and poly quadratic collections contribute indices 1, 3, 5 and
                // so on.
                if (s is LineSegment) ends.Add(((LineSegment)s).Point);
                else if (s is PolyLineSegment) foreach (Point p in ((PolyLineSegment)s).Points) ends.Add(p);
                else if (s is BezierSegment) ends.Add(((BezierSegment)s).Point3);
                else if (s is PolyBezierSegment) { var pc = ((PolyBezierSegment)s).Points; for (int i = 2; i < pc.Count; i += 3) ends.Add(pc[i]); }
                else if (s is QuadraticBezierSegment) ends.Add(((QuadraticBezierSegment)s).Point2);
                else if (s is PolyQuadraticBezierSegment) { var pc = ((PolyQuadraticBezierSegment)s).Points; for (int i = 1; i < pc.Count; i += 2) ends.Add(pc[i]); }
                else if (s is ArcSegment) ends.Add(((ArcSegment)s).Point);
            }
            return ends;
        }
        // 圆弧按参数化采样为 16 段线段
        private void AppendArcAsLines(List<Point> ps, ArcSegment arc, Point start)
        {
            // Converts the arc from its endpoint form into a center, radii and start angle, then
            // samples it into 16 straight steps. Each step is tripled so it fits the point layout
            // of FigureToPoints.
            Point p1 = arc.Point;
            double rx = Math.Abs(arc.Size.Width), ry = Math.Abs(arc.Size.Height);
            // A radius close to zero makes the arc a straight line to its end point, which is
            // added as a single triple.
            if (rx < 0.0001 || ry < 0.0001) { ps.Add(p1); ps.Add(p1); ps.Add(p1); return; }
            double rot = arc.RotationAngle * Math.PI / 180.0;
            double cosR = Math.Cos(rot), sinR = Math.Sin(rot);
            // Takes half the chord between start and end and rotates it into the ellipse's own
            // axes. All later center math happens in that frame.
            double dx = (start.X - p1.X) / 2.0, dy = (start.Y - p1.Y) / 2.0;
            double x1p = cosR * dx + sinR * dy, y1p = -sinR * dx + cosR * dy;
            double lambda = (x1p * x1p) / (rx * rx) + (y1p * y1p) / (ry * ry);
            // A lambda above 1 means the radii are too small to connect the two points, so both
            // are scaled up together until they just fit. For example, going from (0,0) to (10,0)
            // with radii of 2 gives x1p = -5 and lambda = 6.25, and the radii grow by 2.5 to 5.
            if (lambda > 1) { double s = Math.Sqrt(lambda); rx *= s; ry *= s; }
            double rx2 = rx * rx, ry2 = ry * ry, x1p2 = x1p * x1p, y1p2 = y1p * y1p;
            double num = rx2 * ry2 - rx2 * y1p2 - ry2 * x1p2;
            double den = rx2 * y1p2 + ry2 * x1p2;
            bool largeArc = arc.IsLargeArc; bool sweepClockwise = (arc.SweepDirection == SweepDirection.Clockwise);
            // Two ellipses pass through both points. The large-arc and sweep flags decide which
            // center is used.
            double signCoeff = (largeArc == sweepClockwise) ? -1 : 1;
            // Math.Max(0, …) keeps the square root defined when rounding pushes num slightly below
            // zero, as can happen right after the radii were scaled up. In the example above num
            // is 0, so the center is the chord midpoint (5,0).
            double coef = signCoeff * Math.Sqrt(Math.Max(0, num / den));
            double cxp = coef * (rx * y1p / ry), cyp = coef * (-ry * x1p / rx);
            double cx = cosR * cxp - sinR * cyp + (start.X + p1.X) / 2.0;
            double cy = sinR * cxp + cosR * cyp + (start.Y + p1.Y) / 2.0;
            double ang1 = Math.Atan2((y1p - cyp) / ry, (x1p - cxp) / rx);
            double ang2 = Math.Atan2((-y1p - cyp) / ry, (-x1p - cxp) / rx);
            double sweep = ang2 - ang1;
            // Moves the sweep by a full turn so that its sign matches the direction: positive for
            // clockwise and negative otherwise. In the example, ang1 = π and ang2 = 0 give a raw
            // sweep of -π, which becomes π when the arc is clockwise.
            if (!sweepClockwise && sweep > 0) sweep -= 2 * Math.PI;
            else if (sweepClockwise && sweep < 0) sweep += 2 * Math.PI;
            // Samples are taken at fractions 1/16 to 16/16 of the sweep. The exact end point is
            // then appended as a final triple, so a non-degenerate arc adds 51 points.
            const int divisions = 16;
            for (int i = 1; i <= divisions; i++)
            {
                double a = ang1 + sweep * i / divisions;
                double cosA = Math.Cos(a), sinA = Math.Sin(a);
                Point pp = new Point(cx + rx * cosA * cosR - ry * sinA * sinR,
                                     cy + rx * cosA * sinR + ry * sinA * cosR);
                ps.Add(pp); ps.Add(pp); ps.Add(pp);
            }
            // 圆弧终点
            ps.Add(p1); ps.Add(p1); ps.Add(p1);
        }

        #endregion
        #region Edit

        /// <summary>
        /// Double-click handling. Hollow text opens the text editor, and a fore-fill that is an
        /// image brush opens the choice window. Every other case goes straight to anchor editing.
        /// </summary>
        public override void Edit()
        {
            if (IsHollowText)
            {
                EditHollowText();
                return;
            }
            if (ForeFill != null && ForeFill.TypeBrush == TypeBrush.ImageBrush)//图片填充时弹出编辑选择窗口
            {
                EditConfirmWindow ecw = new EditConfirmWindow(true, true, true,true);
                ecw.Closed += new EventHandler(editeconfirm_Closed);
                ecw.Show();
            }
            else
            {
                editpath();
            }
        }

        /// <summary>
        /// 双击镂空字进入编辑：弹出文本编辑面板，点应用后重新转曲
        /// </summary>
        private void EditHollowText()
        {
            // The undo flag is turned off just before the dialog opens. It is turned back on by
            // the apply callback and also by the callback shared by cancel and close. Apply then
            // calls TextEditor.ApplyTo on this element.
            TextEditor te = new TextEditor(this);
            OnSubmit submitCB = new OnSubmit(delegate(System.Windows.Controls.UserControl p)
            {
                UndoManager.IsUndoEnable = true;//开启撤销
                TextEditor t = p as TextEditor;
                //应用编辑结果
                if (t != null)
                    t.ApplyTo(this);
            });
            OnSubmit cancelC = new OnSubmit(delegate(System.Windows.Controls.UserControl p) { UndoManager.IsUndoEnable = true; });
            UndoManager.IsUndoEnable = false;//关闭撤销
            ValriLia.Loader.ShowOpDialog("编辑文本", te, OPDialogButtons.SubmitCancel, "应用", submitCB, "取消", cancelC, "关闭", cancelC, false);
        }

        /// <summary>
        /// 由 TextEditor 调用：批量更新镂空字的文字属性（仅更新有值的参数），最后按新文字重新转曲
        /// </summary>
        public void ApplyHollowText(string text, string fontFamily, double? fontSizePT, bool? isBold, bool? isItalic, bool? isUnderline, TextAlignment? textAlign, TextAlignment? textOrientation, double? lineHeightPT, int? characterSpacing)
        {
            // Does nothing when TextInfo is null. A null argument or one without a value leaves
            // that font setting unchanged. The settings are applied while hollowBatchUpdate is
            // set, so TextInfo_PropertyChanged does not rebuild after each one. The finally block
            // clears the flag even when a setter throws.
            if (TextInfo == null) return;
            hollowBatchUpdate = true;
            try
            {
                if (fontFamily != null) TextInfo.FontFamily = fontFamily;
                if (fontSizePT.HasValue) TextInfo.FontSizePT = fontSizePT.Value;
                if (isBold.HasValue) TextInfo.IsBold = isBold.Value;
                if (isItalic.HasValue) TextInfo.IsItalic = isItalic.Value;
                if (isUnderline.HasValue) TextInfo.IsUnderline = isUnderline.Value;
                if (textAlign.HasValue) TextInfo.TextAlign = textAlign.Value;
                if (textOrientation.HasValue) TextInfo.TextOrientation = textOrientation.Value;
                if (lineHeightPT.HasValue) TextInfo.LineHeightPT = lineHeightPT.Value;
                if (characterSpacing.HasValue) TextInfo.CharacterSpacing = characterSpacing.Value;
                // Text is not stored here; the rebuild below checks it and stores it only once
                // the new outline has been built, so blank text keeps the old text and outline.
            }
            finally
            {
                hollowBatchUpdate = false;
            }
            // A null text argument becomes "" and not the stored text. The rebuild then rejects it
            // as blank and shows the error message.
            RebuildHollowPath(text ?? "");
        }

        /// <summary>
        /// 编辑路径锚点
        /// </summary>
        public void EditAnchors()
        {
            // Goes straight to anchor editing. It skips the hollow-text and image-fill branches
            // that Edit would take.
            editpath();
        }
        public ICommand EditPathCommand
        {
            get
            {
                if (editPathCommand == null)
                    editPathCommand = new RelayCommand(EditAnchors);
                return editPathCommand;
            }
        }

        /// <summary>
        /// Created on first access. It wraps ChangeToTextLayer.
        /// </summary>
        public ICommand ChangeToPathCommand
        {
            get
            {
                if (changeToPathCommand == null)
                    changeToPathCommand = new RelayCommand(ChangeToTextLayer);
                return changeToPathCommand;
            }
        }

        /// <summary>
        /// 把镂空文字形状转为文字图层
        /// </summary>
        private void ChangeToTextLayer()
        {
            // Does nothing unless the element currently holds hollow text.
            if (!IsHollowText) return;
            MainPage.viewModel.ConvertHollowToText(this, false);
        }
        ICommand editPathCommand;
        ICommand changeToPathCommand;
        #endregion
        #region EditConfirmWindow
        /// <summary>
        /// Unhooks itself so that it runs only once for each window. It acts only when DialogResult
        /// is true. Choices 0, 1 and 3 act on the fore-fill image brush, and any other value opens
        /// anchor editing.
        /// </summary>
        void editeconfirm_Closed(object sender, EventArgs e)
        {
            EditConfirmWindow win = sender as EditConfirmWindow;
            win.Closed -= new EventHandler(editeconfirm_Closed);
            if (win.DialogResult == true)
            {
                if (win.moldseleced == 0)//打开ps编辑图像素材
                {
                    this.foreFill.ImageBrushValue.EidtImageBrush();
                }
                else if (win.moldseleced == 1)//打开jpg编辑图像素材
                {
                    this.foreFill.ImageBrushValue.ChangeImageBrush(true);
                }
                else if (win.moldseleced == 3)//打开手机从相册选择图片
                {
                    this.foreFill.ImageBrushValue.ChangeImageFromMobile();
                }
                else//编辑轮廓
                {
                    editpath();
                }
            }
        }

        /// <summary>
        /// Maps every flattened figure from path space onto the canvas. The geometry's bounds
        /// origin is subtracted, the result is scaled by element size over resource size, and the
        /// canvas position is added. For example, a bounds Left of 10, a Width of 200 over a
        /// Data.Width of 100 (rw = 2) and a CanvasLeft of 50 place X = 60 at (60 - 10) × 2 + 50 =
        /// 150.
        /// </summary>
        private void editpath()
        {
            var ps = getPoints();
            if (ps == null || ps.Count == 0)//图形为空时
            {
                MessageBox.Show("无法编辑");
                return;
            }
            {
                var g1 = new StringToPathGeometryConverter().Convert(this.Data.Data);
                var b = g1.Bounds;
                var rw = this.Width / this.Data.Width;
                var rh = this.Height / this.Data.Height;
                var pointslist = new List<List<Point>>();
                List<Point> temp;
                foreach (var vx in ps)
                {
                    temp = new List<Point>();
                    foreach (Point px in vx)
                    {
                        temp.Add(new Point((px.X - b.Left) * rw + this.CanvasLeft, (px.Y - b.Top) * rh + this.CanvasTop));
                    }
                    pointslist.Add(temp);
                }
                {
                    // The element is hidden while App.ChangeToEditPath takes the point lists. Its
                    // earlier visibility is restored by the UIHelper.SetTimeout callback after
                    // 4000, not when editing ends.
                    var oldvisibility = IsVisibleInPaper;
                    this.IsVisibleInPaper = Visibility.Collapsed;
                    App.ChangeToEditPath(pointslist);
                    UIHelper.SetTimeout(4000, delegate()
                    {
                        this.IsVisibleInPaper = oldvisibility;
                    }); 
                }
            }   
        }
        #endregion

        #region 通知容器更换素材图像后的操作，素材图像重置为新的素材图像
        /// <summary>
        /// 处理大张素材替换的素材数据源更新(更换从pool中加过来的素材，素材图像是拼版图像)
        /// 需求：在替换蒙版素材的时候，需要替换蒙版图片素材
        /// </summary>
        public override void ReplaceImage(BaseImage oldimage, BaseImage newimage, bool isunloadimg)
        {
            // Only a fore-fill image brush whose ImageBrushUrl equals the old image's ID is
            // swapped. The stroke brush is left alone.
            if (foreFill.TypeBrush != TypeBrush.ImageBrush || foreFill.ImageBrushValue == null ||
                foreFill.ImageBrushValue.ImageBrushUrl != oldimage.ID)
                return;
            foreFill.ImageBrushValue.ChangeImage(newimage, isunloadimg);
        }
        #endregion

        #region SetUsed
        /// <summary>
        /// 设置图片被使用过
        /// </summary>
        public override void SetUsedTime()
        {
            // Records usage for each brush whose image has a source image. When that source is in
            // MoldViewModel.LayouterImages, it also adds a CutInfo sized to this element. The path
            // resource's UserCount goes up by one, which the Data getter lowers when it switches
            // resources. For hollow text, the font's count also goes up. Errors in that font step
            // are swallowed.
            base.SetUsedTime();
            if (Stroke != null && Stroke.ImageBrushValue != null && Stroke.ImageBrushValue.ImageFrom != null)
            {
                Stroke.SetUsedTime();
                if (MoldViewModel.LayouterImages.Contains(Stroke.ImageBrushValue.ImageFrom))
                    Stroke.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(Stroke.ImageBrushValue, new Size(width, height)));
            }
            if (foreFill != null && foreFill.ImageBrushValue != null && foreFill.ImageBrushValue.ImageFrom != null)
            {
                foreFill.SetUsedTime();
                if (MoldViewModel.LayouterImages.Contains(foreFill.ImageBrushValue.ImageFrom))
                    foreFill.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(foreFill.ImageBrushValue, new Size(width, height)));
            }
            if (Data != null) Data.UserCount += 1;
            // 镂空文字库字族引用计数（字族被镂空文字图元引用一次）
            try { if (IsHollowText && !string.IsNullOrEmpty(TextInfo.FontFamily)) { var f = MoldViewModel.GetFontByID(TextInfo.FontFamily); if (f != null) f.UserCount += 1; } } catch { }
        }

        /// <summary>
        /// Forwards the image ID together with the element's width and height to both brushes, as
        /// long as each brush exists.
        /// </summary>
        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            if (Stroke != null)
                Stroke.SetUsedTime(imageid, width, height);//处理图片素材画笔属性设置被引用
            if (foreFill != null)
                foreFill.SetUsedTime(imageid, width, height);
        }
        #endregion

        #region GetImageNameList

        /// <summary>
        /// 得到印章里面素材的名称，再加上文件扩展名
        /// </summary>
        /// <returns></returns>
        public override List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            // A failure while reading either brush's file name is ignored. The list then keeps
            // only non-null names that contain a dot, with duplicates removed. For example,
            // "a.png", null, "a.png" and "x" become just "a.png".
            var namelist = base.GetImageNameList(isincludeBrushTypeNotImage);
            try { namelist.Add(foreFill.getfilename(isincludeBrushTypeNotImage)); }
            catch { }
            try { namelist.Add(Stroke.getfilename(isincludeBrushTypeNotImage)); }
            catch { }
            namelist = namelist.Where(p => p != null && p.Contains(".")).Distinct().ToList();
            return namelist;
        }

        /// <summary>
        /// 得到印章内所有素材图像
        /// </summary>
        /// <returns></returns>
        public override List<BaseImage> GetImages()
        {
            // Adds only the fore-fill image, and only when it is not already in the list. The
            // stroke image is not added here.
            var images = base.GetImages();
            var b = foreFill.GetImage();
            if (b != null && !images.Contains(b)) images.Add(b);
            return images;
        }

        /// <summary>
        /// 得到印章中所有可以更新的图片素材原图
        /// </summary>
        /// <returns></returns>
        public override void GetImagesForReplace(List<BaseImage> images)
        {
            //图形填充内容作为图形蒙版素材
            if (foreFill!= null && foreFill.TypeBrush == TypeBrush.ImageBrush && foreFill.ImageBrushValue != null
                && foreFill.ImageBrushValue.ImageFrom != null && !images.Contains(foreFill.ImageBrushValue.ImageFrom))
            {
                // Only the fore-fill's source image is offered for replacement, and only when it
                // is not already listed.
                images.Add(foreFill.ImageBrushValue.ImageFrom);
            }
        }
        #endregion

        #region 大小调整后是否充满

        public override void resetsize()
        {
            // Reads the data field directly, not the Data getter, so no lookup happens here. If no
            // resource has been loaded, the size stays as it is.
            if (data == null) return;
            this.Width = data.Width;
            this.Height = data.Height;            
        }
        public override void resetFitSize()
        {
            if (data == null) return;
            // The size comes from Helps.FitTosize, using the resource's natural size and the
            // element's current size.
            Size s = Helps.FitTosize(new Size(data.Width, data.Height), new Size(Width, Height));
            this.Width = s.Width;
            this.Height = s.Height;
        }
        #endregion
        #region Data
        PathResource data;
        
        /// <summary>
        /// 图形源数据
        /// </summary>
        public PathResource Data
        {
            get
            {
                // After Dispose the getter always returns null and clears the cache. If the cached
                // resource's ID still equals fileName, it is returned without a lookup.
                if(this._isContainerDisposed){data=null;return null;}
                if (data != null)
                {
                    //比较是否是相同的路径图形源数据，如果是相同的就直接返回data
                    if (data != null && data.ID == fileName) return data;               
                    // When switching to another resource, the old one's UserCount is lowered if it
                    // is positive. This balances the increment made in SetUsedTime.
                    if (data.UserCount > 0) data.UserCount -= 1;
                    data = MainPage.viewModel.GetPath(fileName, false);                    
                    return data;
                }
                else
                {
                    // When GetPath returns null, the field stays null and the next read tries the
                    // lookup again.
                    data = MainPage.viewModel.GetPath(fileName, false);
                }
                return data;
            }
            set { 
                // FileName is not changed here. If the new resource's ID differs from fileName,
                // the next get replaces it with the result of a lookup.
                data = value; 
            }
        }
        #endregion
        #region StrokeThickness
        double strokeThickness;//轮廓线条宽度
        [DataMember]
        public double StrokeThickness
        {
            get { return strokeThickness; }
            set { strokeThickness = value; RaisePropertyChanged("StrokeThickness"); }
        }
        #endregion

        #region StrokeAlignment
        StrokeAlignment strokeAlignment;
        [DataMember]
        public StrokeAlignment StrokeAlignment
        {
            get { return strokeAlignment; }
            set { strokeAlignment = value; RaisePropertyChanged("StrokeAlignment"); }
        }
        #endregion

        #region 几何体包围盒 GetGeometryBounds
        /// <summary>
        /// 包围盒缓存对应的图形数据
        /// </summary>
        string _geoBoundsKey;
        /// <summary>
        /// Holds the bounds for the path string stored in _geoBoundsKey. The key is the string
        /// content, so a different resource with an identical string reuses the cache.
        /// </summary>
        Rect _geoBoundsCache = Rect.Empty;
        /// <summary>
        /// 返回当前 Path 图形源数据几何体的包围盒；数据为空/解析失败返回 Rect.Empty。
        /// 包围盒在 Data 变化时重算（按字符串内容作缓存键）。
        /// </summary>
        public Rect GetGeometryBounds()
        {
            try
            {
                // A missing resource, an empty string or any exception gives Rect.Empty.
                var pr = Data;
                if (pr == null || string.IsNullOrEmpty(pr.Data)) return Rect.Empty;
                if (_geoBoundsKey != pr.Data)
                {
                    _geoBoundsKey = pr.Data;
                    var geo = new StringToPathGeometryConverter().Convert(pr.Data);
                    _geoBoundsCache = geo != null ? geo.Bounds : Rect.Empty;
                }
                return _geoBoundsCache;
            }
            catch { return Rect.Empty; }
        }
        #endregion

        #region TextInfo（镂空字 用户文字信息）

        // 改动这些字体属性时需要重新转曲更新几何图形
        static readonly HashSet<string> hollowRebuildProps = new HashSet<string> { "FontFamily", "FontSize", "IsBold", "IsItalic", "IsUnderline", "CharacterSpacing", "LineHeight", "TextAlign" };

        TextContainer textInfo;
        /// <summary>
        /// 当前 Path 图元为镂空字时存放其用户文字信息（字体/字号/粗细等），便于改字；普通 Path 图元为 null
        /// </summary>
        [DataMember]
        public TextContainer TextInfo
        {
            get { return textInfo; }
            set
            {
                // Assigning the same instance does nothing. Otherwise the handler moves from the
                // old object to the new one, so only the current TextInfo can start rebuilds. The
                // derived IsHollowText and panel visibility are notified as well.
                if (textInfo == value) return;
                if (textInfo != null) textInfo.PropertyChanged -= TextInfo_PropertyChanged;
                textInfo = value;
                if (textInfo != null) textInfo.PropertyChanged += TextInfo_PropertyChanged;
                RaisePropertyChanged("TextInfo");
                RaisePropertyChanged("IsHollowText");
                RaisePropertyChanged("HollowTextPanelVisibility");
            }
        }

        /// <summary>
        /// 是否是镂空字（可改字）：仅镂空字图元存有 TextInfo 信息
        /// </summary>
        public bool IsHollowText
        {
            // A TextInfo with empty Text does not count. Edit, ChangeToTextLayer and the rebuild
            // then all treat the element as a plain path.
            get { return TextInfo != null && !string.IsNullOrEmpty(TextInfo.Text); }
        }

        /// <summary>
        /// 镂空字图元在属性面板中显示文字/样式设置
        /// </summary>
        public Visibility HollowTextPanelVisibility
        {
            get { return IsHollowText ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// 镂空字文字对象属性改变时，重新转曲（失败不提示）
        /// </summary>
        void TextInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rebuilds are skipped while ApplyHollowText is changing several settings. A live
            // rebuild passes null, so the stored text is reused, and it shows no messages.
            if (hollowBatchUpdate) return;
            if (hollowRebuildProps.Contains(e.PropertyName))
            {
                RebuildHollowPathCore(null, false);
            }
        }

        /// <summary>
        /// 按当前 TextInfo 的字体属性以及指定文字内容，重新转曲并更新 Path 几何。
        /// </summary>
        public void RebuildHollowPath(string newText)
        {
            RebuildHollowPathCore(newText, true);
        }

        /// <summary>
        /// 改字/重建路径的实际实现。showErrors=false 时失败静默（属性改变的实时重建使用，避免弹窗刷屏）。
        /// </summary>
        bool RebuildHollowPathCore(string newText, bool showErrors)
        {
            // Returns false without a message unless the element is hollow text. A null newText
            // falls back to TextInfo.Text.
            if (!IsHollowText) return false;
            if (newText == null) newText = TextInfo.Text;
            // "\r\n" is replaced before a single "\r", so a Windows line break becomes one newline
            // and not two. Tabs become two spaces. For example, "a\r\nb\tc" becomes "a\nb  c".
            newText = (newText ?? "").Replace("\r\n", "\n").Replace("\r", "\n").Replace("\t", "  ");
            // The blank test removes only newlines, ASCII spaces and U+3000 ideographic spaces.
            // Any other character counts as content.
            if (string.IsNullOrEmpty(newText.Replace("\n", "").Replace(" ", "").Replace("\u3000", "")))//去除换行和空格后为空则不转曲，保留原路径
            {
                if (showErrors) MessageBox.Show("文字不能为空");
                return false;
            }
            FontClass fc = null;
            // An exception from the font lookup is treated the same as a missing font.
            try { fc = MoldViewModel.GetFontByID(TextInfo.FontFamily); }
            catch { }
            if (fc == null)
            {
                if (showErrors) MessageBox.Show("找不到原字体（字体未随文档保存），无法改字");
                return false;
            }
            try
            {
                MainPage.RegisterFontToPool(fc);//自定义字体先注册到 FontPool
                // Families whose names start with "Source Han" are never passed as bold, whatever
                // TextInfo.IsBold says.
                bool isBold = TextInfo.IsBold && //自身带粗体版的字族不需要指定粗体
                    !fc.FontFamily.StartsWith("Source Han");
                double baseOffset = fc.BaseLineOffset;
                string ninstr = Helps.ResetText(newText, TextInfo.TextOrientation);
                // The converted outline comes back as a path string. Null or empty counts as
                // failure, and in that case nothing has been changed yet.
                string xx = GetPathHelper.GetTextPath1(ninstr,fc.FontFamily, fc.FontName, (int)TextInfo.TextAlign,
                         TextInfo.LineHeight, TextInfo.CharacterSpacing, 400, isBold,
                        TextInfo.IsItalic, TextInfo.IsUnderline, baseOffset, fc.IsCustomerFont, 0, fc.ID);
                if (string.IsNullOrEmpty(xx))
                {
                    if (showErrors) MessageBox.Show("文字转曲失败，未修改");
                    return false;
                }
                // The string is parsed only to measure it. A result with zero width or zero height
                // is rejected before any stored data is changed.
                Geometry tmpgeo = new StringToPathGeometryConverter().Convert(xx);
                var newb = tmpgeo.Bounds;
                if (newb.Width == 0 || newb.Height == 0)
                {
                    if (showErrors) MessageBox.Show("文字转曲失败（空几何），未修改");
                    return false;
                }
                //更新图元Data几何图形（同时更新显示区大小）
                var data = Data;
                if (data == null) { if (showErrors) MessageBox.Show("路径资源缺失，未修改"); return false; }
                // The old bounds are read before data.Data changes. The element's current stretch
                // ratio is then applied to the new outline. For example, old bounds of 100×50
                // shown at 200×50 give scales of 2 and 1, so a new 120×40 outline is shown at
                // 240×40. Empty or zero-sized old bounds use a scale of 1.
                var oldb = GetGeometryBounds();
                double scaleW = !oldb.IsEmpty && oldb.Width > 0 ? Width / oldb.Width : 1;
                double scaleH = !oldb.IsEmpty && oldb.Height > 0 ? Height / oldb.Height : 1;
                // Writing the new string changes the bounds cache key, so the next call to
                // GetGeometryBounds parses it again.
                data.Data = xx;
                data.Width = newb.Width;
                data.Height = newb.Height;
                Width = newb.Width * scaleW;
                Height = newb.Height * scaleH;
                //同步更新文字内容
                if (TextInfo.Text != newText) TextInfo.Text = newText;
                return true;
            }
            catch (Exception ex)
            {
                if (showErrors) MessageBox.Show("改字失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Read by TextInfo_PropertyChanged. Only ApplyHollowText sets it, and it clears it in a
        /// finally block.
        /// </summary>
        bool hollowBatchUpdate = false;//ApplyHollowText 批量更新标志，避免逐个属性变化触发多次重建

        #endregion
        #region 轮廓线宽
        /// <summary>
        /// 将ReSize清空的轮廓线宽、轮廓虚线重新按比例还原，保持轮廓线宽与填色内容、图层同步调整
        /// </summary>
        /// <param name="startLeftFrom"></param>
        /// <param name="startTopFrom"></param>
        /// <param name="widthscaleValue"></param>
        /// <param name="heightscaleValue"></param>
        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            // The base resize runs first. After that, each dash length is divided by the larger of
            // the two scale factors and written straight to the field, without going through the
            // setter. For example, "4,2" with scales of 2 and 1.5 becomes "2,1". Tokens that are
            // not numbers are dropped, and "0" is stored if none remain.
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);

            /*
             * 字段需求：strokeThickness,strokeDashArray的值不随拉伸而发生变化
             * 但是strokeDashArray字段值的数字比重strokeThickness值要大，所以要跟着重新缩放
             * 
             * 需要求虚线比值参数，由于是双向等比缩放，是用哪个比率与原数据比较都可以
             * 
             * 每个数字*比率
             * 
             * 
             **/


            double scaleValue = Math.Max(widthscaleValue, heightscaleValue);
            var dashes = this.strokeDashArray.Split(new char[] { ',' });
            string shu = "";
            double numdd;
            foreach (var n in dashes)
            {
                numdd = 0;
                if (double.TryParse(n, out numdd))
                {
                    numdd /= scaleValue;
                    shu = shu + numdd + ",";
                }
            }
            if (shu.Length == 0)
                shu = "0";
            else
                shu = shu.Remove(shu.Length - 1);

            strokeDashArray = shu;
            RaisePropertyChanged("StrokeDashArray");
            RaisePropertyChanged("StrokeDashArray1");
        }
        #endregion

        #region Stroke
        /// <summary>
        /// The outline brush. Several methods here dereference it without a null check, so it is
        /// expected to exist until Dispose.
        /// </summary>
        CustomerBrush stroke;
        [DataMember]
        public CustomerBrush Stroke
        {
            get { return stroke; }
            set { stroke = value; RaisePropertyChanged("Stroke"); }
        }
        #endregion
        #region ForeFill


        /// <summary>
        /// 通知填色画笔已更新
        /// </summary>
        public void updateForeFill()
        {
            // Raises the notification without replacing the brush. Callers use it after changing
            // the existing fore-fill brush in place.
            RaisePropertyChanged("ForeFill");
        }

        /// <summary>
        /// The brush for the path interior. GetImages, ReplaceImage and GetImagesForReplace look
        /// only at this brush's image.
        /// </summary>
        CustomerBrush foreFill;
        [DataMember]
        public CustomerBrush ForeFill
        {
            get { return foreFill; }
            set { foreFill = value; RaisePropertyChanged("ForeFill"); }
        }

        /// <summary>
        /// 所有图片选择控件只使用路径填色画笔属性
        /// </summary>
        public override bool ShowAllPictureCheckBox
        {
            // True only when the fore-fill exists and is an image brush.
            get { if (ForeFill == null || foreFill.TypeBrush != TypeBrush.ImageBrush) return false; return true; }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Set at the end of every Dispose call, even when disposing is false. Once set, later
        /// calls skip all cleanup, and the Data getter returns null.
        /// </summary>
        bool _isContainerDisposed;
        protected override void Dispose(bool disposing)
        {
             if (!_isContainerDisposed)
            {
                if (disposing)
                {
                    if (ForeFill != null)
                        ForeFill.Dispose();
                    // The brushes are cleared through their properties, so "ForeFill" and "Stroke"
                    // change notifications are raised. The cached path resource is dropped before
                    // the base class disposes.
                    ForeFill = null;

                    if (stroke != null)
                    { stroke.Dispose(); }
                    Stroke = null;
                    data = null;
                    base.Dispose(disposing);
                }
            }
            _isContainerDisposed=true;
        }
        #endregion
    }
}
