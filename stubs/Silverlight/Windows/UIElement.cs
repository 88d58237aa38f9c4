// Stands in for Silverlight 5's System.Windows.UIElement: the element tree (parent and children), Loaded/Unloaded,
// routed mouse and key events that bubble to the parents, mouse capture, and transforms to other elements.
// Nothing is drawn and there is no layout engine (no registry serves Silverlight).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register("Effect", typeof(Effect), typeof(UIElement), null);
        public static readonly DependencyProperty ProjectionProperty = DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);
        public static readonly DependencyProperty CacheModeProperty = DependencyProperty.Register("CacheMode", typeof(CacheMode), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityMaskProperty = DependencyProperty.Register("OpacityMask", typeof(Brush), typeof(UIElement), null);
        public static readonly DependencyProperty AllowDropProperty = DependencyProperty.Register("AllowDrop", typeof(bool), typeof(UIElement), null);
        public static readonly DependencyProperty UseLayoutRoundingProperty = DependencyProperty.Register("UseLayoutRounding", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        public static readonly RoutedEvent KeyDownEvent = new RoutedEvent("KeyDown", true);
        public static readonly RoutedEvent KeyUpEvent = new RoutedEvent("KeyUp", true);
        public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent("MouseLeftButtonDown", true);
        public static readonly RoutedEvent MouseLeftButtonUpEvent = new RoutedEvent("MouseLeftButtonUp", true);
        public static readonly RoutedEvent MouseRightButtonDownEvent = new RoutedEvent("MouseRightButtonDown", true);
        public static readonly RoutedEvent MouseRightButtonUpEvent = new RoutedEvent("MouseRightButtonUp", true);
        public static readonly RoutedEvent MouseWheelEvent = new RoutedEvent("MouseWheel", true);
        public static readonly RoutedEvent TextInputEvent = new RoutedEvent("TextInput", true);
        public static readonly RoutedEvent MouseMoveEvent = new RoutedEvent("MouseMove", true);
        public static readonly RoutedEvent MouseEnterEvent = new RoutedEvent("MouseEnter", false);
        public static readonly RoutedEvent MouseLeaveEvent = new RoutedEvent("MouseLeave", false);
        public static readonly RoutedEvent GotFocusEvent = new RoutedEvent("GotFocus", true);
        public static readonly RoutedEvent LostFocusEvent = new RoutedEvent("LostFocus", true);
        public static readonly RoutedEvent LostMouseCaptureEvent = new RoutedEvent("LostMouseCapture", false);
        public static readonly RoutedEvent DropEvent = new RoutedEvent("Drop", true);
        public static readonly RoutedEvent DragEnterEvent = new RoutedEvent("DragEnter", true);
        public static readonly RoutedEvent DragLeaveEvent = new RoutedEvent("DragLeave", true);
        public static readonly RoutedEvent DragOverEvent = new RoutedEvent("DragOver", true);

        sealed class Handler
        {
            public Delegate Delegate;
            public bool HandledEventsToo;
        }

        readonly Dictionary<RoutedEvent, List<Handler>> handlers = new Dictionary<RoutedEvent, List<Handler>>();
        Size desiredSize;

        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }
        public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }
        public Point RenderTransformOrigin { get { return (Point)GetValue(RenderTransformOriginProperty); } set { SetValue(RenderTransformOriginProperty, value); } }
        public Effect Effect { get { return (Effect)GetValue(EffectProperty); } set { SetValue(EffectProperty, value); } }
        public Projection Projection { get { return (Projection)GetValue(ProjectionProperty); } set { SetValue(ProjectionProperty, value); } }
        public Geometry Clip { get { return (Geometry)GetValue(ClipProperty); } set { SetValue(ClipProperty, value); } }
        public CacheMode CacheMode { get { return (CacheMode)GetValue(CacheModeProperty); } set { SetValue(CacheModeProperty, value); } }
        public Brush OpacityMask { get { return (Brush)GetValue(OpacityMaskProperty); } set { SetValue(OpacityMaskProperty, value); } }
        public bool AllowDrop { get { return (bool)GetValue(AllowDropProperty); } set { SetValue(AllowDropProperty, value); } }
        public bool UseLayoutRounding { get { return (bool)GetValue(UseLayoutRoundingProperty); } set { SetValue(UseLayoutRoundingProperty, value); } }

        // ---- the tree ----

        internal UIElement VisualParent { get; private set; }

        internal virtual IEnumerable<UIElement> VisualChildren { get { return Enumerable.Empty<UIElement>(); } }

        /// <summary>True once Loaded has been raised for this element and it has not left the tree since.</summary>
        internal bool IsLoadedInTree { get; private set; }

        /// <summary>Whether this element is the root of a shown tree (RootVisual, an open Popup's child).</summary>
        internal virtual bool IsLiveRoot { get { var app = Application.Current; return app != null && app.RootVisual == this; } }

        internal bool IsLive
        {
            get
            {
                for (UIElement e = this; e != null; e = e.VisualParent)
                    if (e.IsLiveRoot) return true;
                return false;
            }
        }

        /// <summary>Makes child a child of this element (Children, Content, Child, Items); a child has one parent.</summary>
        internal void AttachChild(UIElement child)
        {
            if (child == null) return;
            if (child.VisualParent == this) return;
            if (child.VisualParent != null) throw new InvalidOperationException("Element is already the child of another element.");
            if (IsAncestorOrSelf(child)) throw new InvalidOperationException("Element is already the child of another element.");
            child.VisualParent = this;
            var fe = child as FrameworkElement;
            if (fe != null) fe.RefreshBindings();
            if ((IsLoadedInTree || IsLive) && VisualChildren.Contains(child)) child.JoinTree();
        }

        internal void DetachChild(UIElement child)
        {
            if (child == null || child.VisualParent != this) return;
            child.VisualParent = null;
            child.LeaveTree();
            var fe = child as FrameworkElement;
            if (fe != null) fe.RefreshBindings();
        }

        bool IsAncestorOrSelf(UIElement e)
        {
            for (UIElement p = this; p != null; p = p.VisualParent)
                if (p == e) return true;
            return false;
        }

        internal IEnumerable<UIElement> SelfAndDescendants()
        {
            var stack = new Stack<UIElement>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                yield return e;
                foreach (var c in e.VisualChildren.Reverse())
                    if (c != null) stack.Push(c);
            }
        }

        /// <summary>The element and its children joined the shown tree: Loaded is raised for each (through the dispatcher).</summary>
        internal void JoinTree()
        {
            var joined = new HashSet<UIElement>();
            foreach (var e in SelfAndDescendants().ToList())
            {
                if (e.IsLoadedInTree) continue;
                e.IsLoadedInTree = true;
                e.OnJoinedTree();
                joined.Add(e);
            }
            // Loaded comes to the children before their parent, as in Silverlight.
            var order = new List<UIElement>();
            ChildrenFirst(this, joined, order);
            if (order.Count > 0) Dispatcher.BeginInvoke(() => { foreach (var e in order) e.OnLoadedInTree(); });
        }

        static void ChildrenFirst(UIElement e, HashSet<UIElement> joined, List<UIElement> order)
        {
            foreach (var c in e.VisualChildren.ToList()) if (c != null) ChildrenFirst(c, joined, order);
            if (joined.Contains(e)) order.Add(e);
        }

        internal virtual void OnLoadedInTree() { }

        internal void LeaveTree()
        {
            foreach (var e in SelfAndDescendants().ToList())
            {
                if (!e.IsLoadedInTree) continue;
                e.IsLoadedInTree = false;
                e.OnLeftTree();
            }
        }

        internal virtual void OnJoinedTree() { }
        internal virtual void OnLeftTree() { }

        // ---- routed events ----

        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            if (handler == null) return;
            List<Handler> list;
            if (!handlers.TryGetValue(routedEvent, out list)) handlers[routedEvent] = list = new List<Handler>();
            list.Add(new Handler { Delegate = handler, HandledEventsToo = handledEventsToo });
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            List<Handler> list;
            if (handler == null || !handlers.TryGetValue(routedEvent, out list)) return;
            int i = list.FindLastIndex(h => h.Delegate.Equals(handler));
            if (i >= 0) list.RemoveAt(i);
        }

        /// <summary>Raises a routed event on this element as the user's action would (the host and tests call it):
        /// the class handlers (OnMouseLeftButtonDown ...) and the handlers run here, then on each parent while the event bubbles.</summary>
        public void RaiseEvent(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            // Silverlight's UIElement has no public RaiseEvent, so its input events come only from
            // the runtime; this stub makes it public so the host and tests can raise mouse, key
            // and focus events themselves.
            if (e.OriginalSource == null) e.OriginalSource = this;
            for (UIElement el = this; el != null; el = routedEvent.Bubbles ? el.VisualParent : null)
            {
                el.OnRoutedEvent(routedEvent, e);
                List<Handler> list;
                if (!el.handlers.TryGetValue(routedEvent, out list)) continue;
                foreach (var h in list.ToArray())
                    if (!e.HandledCore || h.HandledEventsToo) h.Delegate.DynamicInvoke(el, e);
            }
        }

        /// <summary>The class handler of a routed event (Control calls its OnXxx methods from here).</summary>
        internal virtual void OnRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs e) { }

        public event KeyEventHandler KeyDown { add { AddHandler(KeyDownEvent, value, false); } remove { RemoveHandler(KeyDownEvent, value); } }
        public event KeyEventHandler KeyUp { add { AddHandler(KeyUpEvent, value, false); } remove { RemoveHandler(KeyUpEvent, value); } }
        public event MouseButtonEventHandler MouseLeftButtonDown { add { AddHandler(MouseLeftButtonDownEvent, value, false); } remove { RemoveHandler(MouseLeftButtonDownEvent, value); } }
        public event MouseButtonEventHandler MouseLeftButtonUp { add { AddHandler(MouseLeftButtonUpEvent, value, false); } remove { RemoveHandler(MouseLeftButtonUpEvent, value); } }
        public event MouseButtonEventHandler MouseRightButtonDown { add { AddHandler(MouseRightButtonDownEvent, value, false); } remove { RemoveHandler(MouseRightButtonDownEvent, value); } }
        public event MouseButtonEventHandler MouseRightButtonUp { add { AddHandler(MouseRightButtonUpEvent, value, false); } remove { RemoveHandler(MouseRightButtonUpEvent, value); } }
        public event MouseWheelEventHandler MouseWheel { add { AddHandler(MouseWheelEvent, value, false); } remove { RemoveHandler(MouseWheelEvent, value); } }
        public event MouseEventHandler MouseMove { add { AddHandler(MouseMoveEvent, value, false); } remove { RemoveHandler(MouseMoveEvent, value); } }
        public event MouseEventHandler MouseEnter { add { AddHandler(MouseEnterEvent, value, false); } remove { RemoveHandler(MouseEnterEvent, value); } }
        public event MouseEventHandler MouseLeave { add { AddHandler(MouseLeaveEvent, value, false); } remove { RemoveHandler(MouseLeaveEvent, value); } }
        public event RoutedEventHandler GotFocus { add { AddHandler(GotFocusEvent, value, false); } remove { RemoveHandler(GotFocusEvent, value); } }
        public event RoutedEventHandler LostFocus { add { AddHandler(LostFocusEvent, value, false); } remove { RemoveHandler(LostFocusEvent, value); } }
        public event MouseEventHandler LostMouseCapture { add { AddHandler(LostMouseCaptureEvent, value, false); } remove { RemoveHandler(LostMouseCaptureEvent, value); } }
        public event TextCompositionEventHandler TextInput { add { AddHandler(TextInputEvent, value, false); } remove { RemoveHandler(TextInputEvent, value); } }
        public event DragEventHandler Drop { add { AddHandler(DropEvent, value, false); } remove { RemoveHandler(DropEvent, value); } }
        public event DragEventHandler DragEnter { add { AddHandler(DragEnterEvent, value, false); } remove { RemoveHandler(DragEnterEvent, value); } }
        public event DragEventHandler DragLeave { add { AddHandler(DragLeaveEvent, value, false); } remove { RemoveHandler(DragLeaveEvent, value); } }
        public event DragEventHandler DragOver { add { AddHandler(DragOverEvent, value, false); } remove { RemoveHandler(DragOverEvent, value); } }

        // ---- mouse capture ----

        internal static UIElement MouseCaptured { get; private set; }

        public bool CaptureMouse()
        {
            if (MouseCaptured != null && MouseCaptured != this) return false;
            MouseCaptured = this;
            return true;
        }

        public void ReleaseMouseCapture()
        {
            if (MouseCaptured != this) return;
            MouseCaptured = null;
            RaiseEvent(LostMouseCaptureEvent, new MouseEventArgs(new Point()));
        }

        // ---- layout (none: sizes follow what the code set) ----

        public Size DesiredSize { get { return desiredSize; } }
        /// <summary>
        /// RenderSize of an element that is not a FrameworkElement is always an empty size here.
        /// Otherwise it simply mirrors ActualWidth and ActualHeight, while Silverlight sets
        /// RenderSize in its arrange pass.
        /// </summary>
        public Size RenderSize { get { var fe = this as FrameworkElement; return fe == null ? new Size() : new Size(fe.ActualWidth, fe.ActualHeight); } }

        /// <summary>
        /// The base MeasureCore returns an empty size, so DesiredSize stays 0 by 0 unless a
        /// subclass overrides it. Silverlight computes DesiredSize through its layout system
        /// instead.
        /// </summary>
        public void Measure(Size availableSize) { desiredSize = MeasureCore(availableSize); }
        internal virtual Size MeasureCore(Size availableSize) { return new Size(); }
        /// <summary>
        /// Arrange only hands the rectangle to ArrangeCore, and the base version does nothing with
        /// it. Silverlight's Arrange also fixes the element's RenderSize and position from the
        /// rectangle.
        /// </summary>
        public void Arrange(Rect finalRect) { ArrangeCore(finalRect); }
        internal virtual void ArrangeCore(Rect finalRect) { }
        /// <summary>
        /// UpdateLayout, InvalidateMeasure and InvalidateArrange do nothing in this stub, while
        /// Silverlight runs or schedules a measure and arrange pass. Sizes and positions here
        /// change only when code sets them.
        /// </summary>
        public void UpdateLayout() { }
        public void InvalidateMeasure() { }
        public void InvalidateArrange() { }

        // ---- transforms ----

        /// <summary>This element's own transform into its parent: RenderTransform about RenderTransformOrigin, then its offset.</summary>
        internal Matrix LocalToParent()
        {
            Matrix m = Matrix.Identity;
            var t = RenderTransform;
            if (t != null)
            {
                var fe = this as FrameworkElement;
                double ox = 0, oy = 0;
                if (fe != null) { ox = RenderTransformOrigin.X * fe.ActualWidth; oy = RenderTransformOrigin.Y * fe.ActualHeight; }
                m = Matrix.Multiply(Matrix.Multiply(new Matrix(1, 0, 0, 1, -ox, -oy), t.Value), new Matrix(1, 0, 0, 1, ox, oy));
            }
            Point off = OffsetInParent();
            return Matrix.Multiply(m, new Matrix(1, 0, 0, 1, off.X, off.Y));
        }

        /// <summary>Where the element's origin lies in its parent: Canvas.Left/Top in a Canvas, and the Margin.</summary>
        internal virtual Point OffsetInParent()
        {
            double x = 0, y = 0;
            // Only Canvas, StackPanel, Grid and ScrollViewer parents add an offset here, and under
            // any other parent only the Margin counts. Silverlight places every child where its
            // parent's arrange pass put it, so transforms under other panels differ from
            // Silverlight's.
            if (VisualParent is Canvas)
            {
                double l = Canvas.GetLeft(this), t = Canvas.GetTop(this);
                if (!double.IsNaN(l)) x += l;
                if (!double.IsNaN(t)) y += t;
            }
            else if (VisualParent is StackPanel) { var o = ((StackPanel)VisualParent).OffsetOf(this); x = o.X; y = o.Y; }
            else if (VisualParent is Grid) { var o = ((Grid)VisualParent).OffsetOf(this); x = o.X; y = o.Y; }
            else if (VisualParent is ScrollViewer) { var o = ((ScrollViewer)VisualParent).ContentOffset; x = o.X; y = o.Y; }
            var fe = this as FrameworkElement;
            if (fe != null) { x += fe.Margin.Left; y += fe.Margin.Top; }
            return new Point(x, y);
        }

        internal Matrix ToRoot()
        {
            Matrix m = Matrix.Identity;
            for (UIElement e = this; e != null; e = e.VisualParent)
                m = Matrix.Multiply(m, e.LocalToParent());
            return m;
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Matrix m = ToRoot();
            if (visual != null)
            {
                Matrix inv;
                if (visual.ToRoot().TryInvert(out inv)) m = Matrix.Multiply(m, inv);
            }
            return new MatrixTransform { Matrix = m };
        }
    }
}
