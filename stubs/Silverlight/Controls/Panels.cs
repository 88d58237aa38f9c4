// Stands in for Silverlight 5's System.Windows.Controls panels: Panel, UIElementCollection, Canvas, StackPanel, Grid
// and its row and column definitions. No layout is computed (no registry serves Silverlight).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        internal override void OnAdding(UIElement item)
        {
            if (item == null) throw new ArgumentNullException("value");
            if (Contains(item) || item.VisualParent != null) throw new InvalidOperationException("Element is already the child of another element.");
        }
        internal override void OnAdded(UIElement item) { owner.AttachChild(item); }
        internal override void OnRemoved(UIElement item) { owner.DetachChild(item); }
    }

    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);
        readonly UIElementCollection children;
        protected Panel() { children = new UIElementCollection(this); }
        public UIElementCollection Children { get { return children; } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        internal override IEnumerable<UIElement> VisualChildren { get { return children; } }

        /// <summary>With no Width/Height set, a panel is as large as what it holds (its children's extent).</summary>
        internal override Size AutoSize()
        {
            Size s = base.AutoSize();
            if (s.Width > 0 || s.Height > 0) return s;
            double w = 0, h = 0;
            foreach (var c in children)
            {
                var fe = c as FrameworkElement;
                if (fe == null || fe.Visibility == Visibility.Collapsed) continue;
                Point o = c.OffsetInParent();
                w = Math.Max(w, o.X + fe.ActualWidth + fe.Margin.Right);
                h = Math.Max(h, o.Y + fe.ActualHeight + fe.Margin.Bottom);
            }
            return new Size(w, h);
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }

        /// <summary>A Canvas does not size to its children.</summary>
        internal override Size AutoSize() { return AutoSizeArranged(); }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        /// <summary>Children are stacked one after the other.</summary>
        internal Point OffsetOf(UIElement child)
        {
            double pos = 0;
            foreach (var c in Children)
            {
                if (c == child) break;
                var fe = c as FrameworkElement;
                if (fe == null || fe.Visibility == Visibility.Collapsed) continue;
                pos += Orientation == Orientation.Vertical ? fe.ActualHeight + fe.Margin.Top + fe.Margin.Bottom : fe.ActualWidth + fe.Margin.Left + fe.Margin.Right;
            }
            return Orientation == Orientation.Vertical ? new Point(0, pos) : new Point(pos, 0);
        }

        internal override Size AutoSize()
        {
            Size s = AutoSizeArranged();
            if (s.Width > 0 || s.Height > 0) return s;
            double along = 0, across = 0;
            foreach (var c in Children)
            {
                var fe = c as FrameworkElement;
                if (fe == null || fe.Visibility == Visibility.Collapsed) continue;
                double w = fe.ActualWidth + fe.Margin.Left + fe.Margin.Right, h = fe.ActualHeight + fe.Margin.Top + fe.Margin.Bottom;
                if (Orientation == Orientation.Vertical) { along += h; across = Math.Max(across, w); }
                else { along += w; across = Math.Max(across, h); }
            }
            return Orientation == Orientation.Vertical ? new Size(across, along) : new Size(along, across);
        }
    }

    public sealed class RowDefinition : DependencyObject
    {
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public GridLength Height { get { return (GridLength)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        /// <summary>
        /// Only a pixel Height gives a value; star and Auto rows report 0, whereas Silverlight
        /// reports the height computed by layout. MinHeight and MaxHeight are never applied here.
        /// </summary>
        public double ActualHeight { get { return Height.IsAbsolute ? Height.Value : 0; } }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public GridLength Width { get { return (GridLength)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        /// <summary>
        /// As with rows, a star or Auto column reports 0 and MinWidth/MaxWidth are ignored, unlike
        /// Silverlight's laid-out width.
        /// </summary>
        public double ActualWidth { get { return Width.IsAbsolute ? Width.Value : 0; } }
    }

    public sealed class RowDefinitionCollection : PresentationFrameworkCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : PresentationFrameworkCollection<ColumnDefinition> { }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ShowGridLinesProperty = DependencyProperty.Register("ShowGridLines", typeof(bool), typeof(Grid), null);

        readonly RowDefinitionCollection rows = new RowDefinitionCollection();
        readonly ColumnDefinitionCollection columns = new ColumnDefinitionCollection();

        public RowDefinitionCollection RowDefinitions { get { return rows; } }
        public ColumnDefinitionCollection ColumnDefinitions { get { return columns; } }
        /// <summary>
        /// Stored only; no lines are drawn, whereas Silverlight draws dashed lines between the
        /// cells when this is true.
        /// </summary>
        public bool ShowGridLines { get { return (bool)GetValue(ShowGridLinesProperty); } set { SetValue(ShowGridLinesProperty, value); } }

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(FrameworkElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(FrameworkElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }

        /// <summary>A child's origin: the sum of the fixed (pixel) rows and columns before its own.</summary>
        internal Point OffsetOf(UIElement child)
        {
            int r = (int)child.GetValue(RowProperty), c = (int)child.GetValue(ColumnProperty);
            // Star and Auto sizes count as 0, so a child below a star row is placed as if that row
            // had no height. Spans and alignment are not considered, unlike Silverlight's arranged
            // position.
            double x = columns.Take(c).Sum(d => d.ActualWidth), y = rows.Take(r).Sum(d => d.ActualHeight);
            return new Point(x, y);
        }
    }
}
