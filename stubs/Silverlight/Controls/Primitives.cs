// Stands in for Silverlight 5's System.Windows.Controls range and scroll controls and primitives: RangeBase, Slider,
// ProgressBar, ScrollBar, ScrollViewer, Popup, Thumb and its drag events, ToolTip, ToolTipService, Viewbox
// (no registry serves Silverlight).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// Imitates the range, scroll, popup, drag and tooltip controls as holders of dependency
    /// properties, with no template or drawing. RangeBase's change callbacks keep Value within
    /// Minimum..Maximum and raise ValueChanged, and Slider and ProgressBar only set their own
    /// defaults on top of it. Popup keeps a shared list of open popups and joins its child to the
    /// tree when it opens. Thumb turns a mouse press, move and release into drag events.
    /// ScrollViewer clamps its offsets against the content's size, and Viewbox passes its child's
    /// size through unscaled.
    /// </summary>
    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnRangeChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0, OnRangeChanged));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnValuePropertyChanged));
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(double), typeof(RangeBase), new PropertyMetadata(0.1));
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));

        bool coercing;

        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public double SmallChange { get { return (double)GetValue(SmallChangeProperty); } set { SetValue(SmallChangeProperty, value); } }
        public double LargeChange { get { return (double)GetValue(LargeChangeProperty); } set { SetValue(LargeChangeProperty, value); } }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        /// <summary>Value stays within Minimum..Maximum, and Maximum not below Minimum.</summary>
        static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var r = (RangeBase)d;
            if (r.coercing) return;
            r.coercing = true;
            try
            {
                if (r.Maximum < r.Minimum) r.Maximum = r.Minimum;
                if (e.Property == MinimumProperty) r.OnMinimumChanged((double)e.OldValue, (double)e.NewValue);
                else r.OnMaximumChanged((double)e.OldValue, (double)e.NewValue);
            }
            finally { r.coercing = false; }
            double v = Math.Max(r.Minimum, Math.Min(r.Maximum, r.Value));
            if (v != r.Value) r.Value = v;
        }

        static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var r = (RangeBase)d;
            double v = (double)e.NewValue;
            double c = Math.Max(r.Minimum, Math.Min(r.Maximum, v));
            if (c != v) { r.Value = c; return; }
            if ((double)e.OldValue == c) return;
            r.OnValueChanged((double)e.OldValue, c);
        }

        protected virtual void OnMinimumChanged(double oldMinimum, double newMinimum) { }
        protected virtual void OnMaximumChanged(double oldMaximum, double newMaximum) { }

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            var h = ValueChanged;
            if (h != null) h(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue) { OriginalSource = this });
        }
    }

    public enum ScrollEventType { SmallDecrement, SmallIncrement, LargeDecrement, LargeIncrement, ThumbPosition, ThumbTrack, First, Last, EndScroll }

    public sealed class ScrollEventArgs : RoutedEventArgs
    {
        public ScrollEventArgs(ScrollEventType scrollEventType, double newValue) { ScrollEventType = scrollEventType; NewValue = newValue; }
        public double NewValue { get; private set; }
        public ScrollEventType ScrollEventType { get; private set; }
    }

    public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);

    public sealed class ScrollBar : RangeBase
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ScrollBar), null);
        public static readonly DependencyProperty ViewportSizeProperty = DependencyProperty.Register("ViewportSize", typeof(double), typeof(ScrollBar), null);
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public double ViewportSize { get { return (double)GetValue(ViewportSizeProperty); } set { SetValue(ViewportSizeProperty, value); } }
        /// <summary>
        /// Scroll is never raised in this stub, since nothing here handles input or has a track,
        /// unlike Silverlight's ScrollBar, which raises it as its parts are clicked or dragged.
        /// </summary>
        public event ScrollEventHandler Scroll;
    }

    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(null, OnChildChanged));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(false, OnIsOpenChanged));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } set { SetValue(HorizontalOffsetProperty, value); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } set { SetValue(VerticalOffsetProperty, value); } }

        public event EventHandler Opened;
        public event EventHandler Closed;

        /// <summary>The popups now open, in the order they opened (VisualTreeHelper.GetOpenPopups).</summary>
        internal static readonly List<Popup> Open = new List<Popup>();

        /// <summary>The child is shown (and loaded) while the popup is open.</summary>
        internal override IEnumerable<UIElement> VisualChildren { get { return IsOpen && Child != null ? new[] { Child } : Enumerable.Empty<UIElement>(); } }
        internal override bool IsLiveRoot { get { return IsOpen && VisualParent == null; } }

        internal override Point OffsetInParent()
        {
            var p = base.OffsetInParent();
            return new Point(p.X + HorizontalOffset, p.Y + VerticalOffset);
        }

        static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (Popup)d;
            p.DetachChild(e.OldValue as UIElement);
            var c = e.NewValue as UIElement;
            if (c == null) return;
            if (c.VisualParent != null) throw new InvalidOperationException("Element is already the child of another element.");
            p.AttachChild(c);
        }

        static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (Popup)d;
            var c = p.Child;
            lock (Open) { Open.Remove(p); if ((bool)e.NewValue) Open.Add(p); }
            if ((bool)e.NewValue)
            {
                if (c != null && (p.IsLive || p.IsLoadedInTree)) c.JoinTree();
                var h = p.Opened;
                if (h != null) h(p, EventArgs.Empty);
            }
            else
            {
                if (c != null) c.LeaveTree();
                var h = p.Closed;
                if (h != null) h(p, EventArgs.Empty);
            }
        }
    }

    public class DragStartedEventArgs : RoutedEventArgs
    {
        public DragStartedEventArgs(double horizontalOffset, double verticalOffset) { HorizontalOffset = horizontalOffset; VerticalOffset = verticalOffset; }
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
    }

    public class DragDeltaEventArgs : RoutedEventArgs
    {
        public DragDeltaEventArgs(double horizontalChange, double verticalChange) { HorizontalChange = horizontalChange; VerticalChange = verticalChange; }
        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
    }

    public class DragCompletedEventArgs : RoutedEventArgs
    {
        public DragCompletedEventArgs(double horizontalChange, double verticalChange, bool canceled) { HorizontalChange = horizontalChange; VerticalChange = verticalChange; Canceled = canceled; }
        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
        public bool Canceled { get; private set; }
    }

    public delegate void DragStartedEventHandler(object sender, DragStartedEventArgs e);
    public delegate void DragDeltaEventHandler(object sender, DragDeltaEventArgs e);
    public delegate void DragCompletedEventHandler(object sender, DragCompletedEventArgs e);

    /// <summary>Dragged with the mouse: press starts, each move reports its change from the press, release completes.</summary>
    public sealed class Thumb : Control
    {
        Point start, last;

        public bool IsDragging { get; private set; }
        public event DragStartedEventHandler DragStarted;
        public event DragDeltaEventHandler DragDelta;
        public event DragCompletedEventHandler DragCompleted;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (IsDragging || !IsEnabled) return;
            e.Handled = true;
            CaptureMouse();
            IsDragging = true;
            start = last = e.GetPosition(null);
            var p = e.GetPosition(this);
            var h = DragStarted;
            if (h != null) h(this, new DragStartedEventArgs(p.X, p.Y) { OriginalSource = this });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsDragging) return;
            var p = e.GetPosition(null);
            if (p == last) return;
            last = p;
            var h = DragDelta;
            if (h != null) h(this, new DragDeltaEventArgs(p.X - start.X, p.Y - start.Y) { OriginalSource = this });
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!IsDragging) return;
            e.Handled = true;
            IsDragging = false;
            ReleaseMouseCapture();
            var p = e.GetPosition(null);
            var h = DragCompleted;
            if (h != null) h(this, new DragCompletedEventArgs(p.X - start.X, p.Y - start.Y, false) { OriginalSource = this });
        }

        public void CancelDrag()
        {
            if (!IsDragging) return;
            IsDragging = false;
            ReleaseMouseCapture();
            var h = DragCompleted;
            if (h != null) h(this, new DragCompletedEventArgs(last.X - start.X, last.Y - start.Y, true) { OriginalSource = this });
        }
    }

    public enum PlacementMode { Bottom = 2, Right = 4, Mouse = 7, Left = 9, Top = 10 }
}

namespace System.Windows.Controls
{
    public class Slider : RangeBase
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(Slider), new PropertyMetadata(Orientation.Horizontal));
        public static readonly DependencyProperty IsDirectionReversedProperty = DependencyProperty.Register("IsDirectionReversed", typeof(bool), typeof(Slider), null);
        public Slider() { Maximum = 10; SmallChange = 0.1; LargeChange = 1; }
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public bool IsDirectionReversed { get { return (bool)GetValue(IsDirectionReversedProperty); } set { SetValue(IsDirectionReversedProperty, value); } }
    }

    public class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), null);
        public ProgressBar() { Maximum = 100; }
        public bool IsIndeterminate { get { return (bool)GetValue(IsIndeterminateProperty); } set { SetValue(IsIndeterminateProperty, value); } }
    }

    /// <summary>Scrolls its content: the offsets are kept within what the content's size exceeds the viewport by.</summary>
    public sealed class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ScrollViewer), null);

        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }
        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } }

        public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element) { return (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty); }
        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value) { element.SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element) { return (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty); }
        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value) { element.SetValue(VerticalScrollBarVisibilityProperty, value); }

        FrameworkElement ContentElement { get { return Content as FrameworkElement; } }
        /// <summary>
        /// The viewport here is the whole ActualWidth and ActualHeight, with nothing taken off for
        /// scroll bars, border or padding, unlike Silverlight, where the viewport is only the area
        /// left to the content presenter.
        /// </summary>
        public double ViewportWidth { get { return ActualWidth; } }
        public double ViewportHeight { get { return ActualHeight; } }
        public double ExtentWidth { get { var c = ContentElement; return c == null ? 0 : c.ActualWidth + c.Margin.Left + c.Margin.Right; } }
        public double ExtentHeight { get { var c = ContentElement; return c == null ? 0 : c.ActualHeight + c.Margin.Top + c.Margin.Bottom; } }
        public double ScrollableWidth { get { return Math.Max(0, ExtentWidth - ViewportWidth); } }
        public double ScrollableHeight { get { return Math.Max(0, ExtentHeight - ViewportHeight); } }

        public void ScrollToHorizontalOffset(double offset) { SetValue(HorizontalOffsetProperty, Math.Max(0, Math.Min(ScrollableWidth, offset))); }
        public void ScrollToVerticalOffset(double offset) { SetValue(VerticalOffsetProperty, Math.Max(0, Math.Min(ScrollableHeight, offset))); }

        /// <summary>The content is shifted by the offsets.</summary>
        internal Point ContentOffset { get { return new Point(-HorizontalOffset, -VerticalOffset); } }
    }

    public class ToolTip : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ToolTip), null);
        /// <summary>
        /// IsOpen is only stored in this stub, and setting it shows nothing, unlike Silverlight,
        /// where setting it to true opens the tooltip in a popup.
        /// </summary>
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
    }

    public static class ToolTipService
    {
        /// <summary>
        /// Setting a tooltip only stores it here and attaches no mouse handlers, so hovering never
        /// opens one, unlike Silverlight's ToolTipService, which shows it when the mouse rests over
        /// the element.
        /// </summary>
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);
        public static readonly DependencyProperty PlacementProperty = DependencyProperty.RegisterAttached("Placement", typeof(PlacementMode), typeof(ToolTipService), new PropertyMetadata(PlacementMode.Mouse));
        public static object GetToolTip(DependencyObject element) { return element.GetValue(ToolTipProperty); }
        public static void SetToolTip(DependencyObject element, object value) { element.SetValue(ToolTipProperty, value); }
        public static PlacementMode GetPlacement(DependencyObject element) { return (PlacementMode)element.GetValue(PlacementProperty); }
        public static void SetPlacement(DependencyObject element, PlacementMode value) { element.SetValue(PlacementProperty, value); }
    }

    public sealed class Viewbox : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Viewbox), new PropertyMetadata(null, OnChildChanged));
        /// <summary>
        /// Stretch is stored but never applied, since this stub gives the child no scaling and it
        /// keeps its own size, unlike Silverlight's Viewbox, which scales the child to fill the
        /// space by the Stretch mode.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Viewbox), new PropertyMetadata(Stretch.Uniform));
        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }

        static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var v = (Viewbox)d;
            v.DetachChild(e.OldValue as UIElement);
            v.AttachChild(e.NewValue as UIElement);
        }

        internal override IEnumerable<UIElement> VisualChildren { get { return Child == null ? Enumerable.Empty<UIElement>() : new[] { Child }; } }

        /// <summary>With no size set or arranged, a Viewbox takes its child's size (nothing to stretch it to).</summary>
        internal override Size AutoSize()
        {
            Size s = base.AutoSize();
            var fe = Child as FrameworkElement;
            if (s.Width > 0 || s.Height > 0 || fe == null) return s;
            return new Size(fe.ActualWidth, fe.ActualHeight);
        }
    }
}
