// Stands in for Silverlight 5's System.Windows.FrameworkElement: sizes without a layout engine (ActualWidth/ActualHeight
// follow Width/Height or the size the code arranged), Loaded/Unloaded/LayoutUpdated/SizeChanged, name scopes and FindName,
// Resources, DataContext inherited from the parents, and bindings (no registry serves Silverlight).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows
{
    /// <summary>
    /// ActualWidth and ActualHeight are computed on each read rather than stored by a layout pass.
    /// Setting Width to 100 therefore gives ActualWidth 100 at once, whereas Silverlight reports
    /// the new size only after its next layout pass.
    /// </summary>
    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, SizePropertyChanged));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, SizePropertyChanged));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0, SizePropertyChanged));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0, SizePropertyChanged));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity, SizePropertyChanged));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity, SizePropertyChanged));
        /// <summary>
        /// Nothing ever sets this property or ActualHeightProperty. GetValue on either one gives
        /// the default 0, not the computed ActualWidth or ActualHeight that Silverlight would
        /// report.
        /// </summary>
        public static readonly DependencyProperty ActualWidthProperty = DependencyProperty.Register("ActualWidth", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty ActualHeightProperty = DependencyProperty.Register("ActualHeight", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null, DataContextPropertyChanged));
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), null);
        public static readonly DependencyProperty FlowDirectionProperty = DependencyProperty.Register("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), null);

        ResourceDictionary resources;
        Dictionary<string, object> nameScope;
        Size arrangedSize, reportedSize;
        bool sizeQueued;

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public Cursor Cursor { get { return (Cursor)GetValue(CursorProperty); } set { SetValue(CursorProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        public FlowDirection FlowDirection { get { return (FlowDirection)GetValue(FlowDirectionProperty); } set { SetValue(FlowDirectionProperty, value); } }

        /// <summary>The value set here or, failing that, on the nearest parent that has one.</summary>
        public object DataContext
        {
            // Inheritance exists only in this getter. GetValue(DataContextProperty) sees just a
            // value set on this element, where Silverlight's GetValue also returns the value
            // inherited from a parent.
            get
            {
                for (FrameworkElement e = this; e != null; e = e.Parent as FrameworkElement)
                {
                    object v = e.ReadLocalValue(DataContextProperty);
                    if (v != DependencyProperty.UnsetValue) return v;
                }
                return null;
            }
            set { SetValue(DataContextProperty, value); }
        }

        public DependencyObject Parent { get { return VisualParent; } }

        internal bool HasResources { get { return resources != null; } }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        // ---- sizes ----

        public double ActualWidth { get { return Clamp(double.IsNaN(Width) ? AutoSize().Width : Width, MinWidth, MaxWidth); } }
        /// <summary>
        /// A set Height is clamped by MinHeight and MaxHeight at once, so Height 50 with MinHeight
        /// 80 reads 80. With no Height and no Arrange call, the value is 0, as in Silverlight
        /// before layout.
        /// </summary>
        public double ActualHeight { get { return Clamp(double.IsNaN(Height) ? AutoSize().Height : Height, MinHeight, MaxHeight); } }

        static double Clamp(double v, double min, double max) { return Math.Max(min, Math.Min(max, v)); }

        /// <summary>The size of an element whose Width/Height is not set: what the code arranged it to (Arrange), else its content's.</summary>
        internal virtual Size AutoSize() { return arrangedSize; }
        internal Size AutoSizeArranged() { return arrangedSize; }

        internal override Size MeasureCore(Size availableSize)
        {
            var m = Margin;
            Size own = MeasureOverride(new Size(Math.Max(0, availableSize.Width - m.Left - m.Right), Math.Max(0, availableSize.Height - m.Top - m.Bottom)));
            double w = double.IsNaN(Width) ? Math.Max(own.Width, ActualWidth) : Width, h = double.IsNaN(Height) ? Math.Max(own.Height, ActualHeight) : Height;
            return new Size(Math.Max(0, w + m.Left + m.Right), Math.Max(0, h + m.Top + m.Bottom));
        }

        internal override void ArrangeCore(Rect finalRect)
        {
            var m = Margin;
            arrangedSize = ArrangeOverride(new Size(Math.Max(0, finalRect.Width - m.Left - m.Right), Math.Max(0, finalRect.Height - m.Top - m.Bottom)));
            QueueSizeChanged();
        }

        protected virtual Size MeasureOverride(Size availableSize) { return new Size(); }
        protected virtual Size ArrangeOverride(Size finalSize) { return finalSize; }

        static void SizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((FrameworkElement)d).QueueSizeChanged(); }

        /// <summary>After the element joins the tree or its size changes, Silverlight's layout pass runs again: here through the
        /// dispatcher, raising LayoutUpdated, then SizeChanged when the actual size differs from the last one reported.</summary>
        internal void QueueSizeChanged()
        {
            if (!IsLoadedInTree || sizeQueued) return;
            sizeQueued = true;
            Dispatcher.BeginInvoke(() =>
            {
                sizeQueued = false;
                if (!IsLoadedInTree) return;
                var layout = LayoutUpdated;
                if (layout != null) layout(this, EventArgs.Empty);
                var size = new Size(Math.Max(0, ActualWidth), Math.Max(0, ActualHeight));
                if (size == reportedSize) return;
                var old = reportedSize;
                reportedSize = size;
                var h = SizeChanged;
                if (h != null) h(this, new SizeChangedEventArgs(old, size) { OriginalSource = this });
            });
        }

        // ---- Loaded / Unloaded ----

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        internal override void OnJoinedTree()
        {
            RefreshBindings();
        }

        /// <summary>As in Silverlight, Loaded follows the layout pass of the element joining the tree (LayoutUpdated).</summary>
        internal override void OnLoadedInTree()
        {
            if (!IsLoadedInTree) return;
            OnLoading();
            var layout = LayoutUpdated;
            if (layout != null) layout(this, EventArgs.Empty);
            var h = Loaded;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
            QueueSizeChanged();
        }

        internal override void OnLeftTree()
        {
            reportedSize = new Size();
            Dispatcher.BeginInvoke(() =>
            {
                var h = Unloaded;
                if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
            });
        }

        /// <summary>Runs just before Loaded is raised (Control applies its template here).</summary>
        internal virtual void OnLoading() { }

        // ---- names ----

        /// <summary>Registers a name in this element's name scope (the root of a XAML tree holds one).</summary>
        public void RegisterName(string name, object scopedElement)
        {
            if (nameScope == null) nameScope = new Dictionary<string, object>();
            nameScope[name] = scopedElement;
        }

        internal bool HasNameScope { get { return nameScope != null; } }

        /// <summary>Searches the name scope this element belongs to: that of the nearest parent (or itself) holding one;
        /// elements added to its tree in code are found by their Name.</summary>
        public object FindName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            FrameworkElement root = this;
            for (FrameworkElement e = this; e != null; e = e.Parent as FrameworkElement)
            {
                root = e;
                if (e.nameScope != null) break;
            }
            object found;
            if (root.nameScope != null && root.nameScope.TryGetValue(name, out found)) return found;
            return FindByName(root, name);
        }

        static object FindByName(FrameworkElement scopeRoot, string name)
        {
            var stack = new Stack<UIElement>();
            stack.Push(scopeRoot);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                var fe = e as FrameworkElement;
                if (fe != null && fe.Name == name) return fe;
                if (fe != null && fe != scopeRoot && fe.nameScope != null) continue;
                foreach (var c in e.VisualChildren.Reverse())
                    if (c != null) stack.Push(c);
            }
            return null;
        }

        // ---- data context and bindings ----

        static void DataContextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((FrameworkElement)d).RefreshBindings(); }

        object knownDataContext;

        public event DependencyPropertyChangedEventHandler DataContextChanged;

        /// <summary>The data context or the tree changed: each element below whose DataContext is now another raises
        /// DataContextChanged, and the bindings are read again.</summary>
        internal void RefreshBindings()
        {
            foreach (var el in SelfAndDescendants().ToList())
            {
                var fe = el as FrameworkElement;
                if (fe == null) continue;
                object dc = fe.DataContext, old = fe.knownDataContext;
                if (!ReferenceEquals(dc, old))
                {
                    fe.knownDataContext = dc;
                    var h = fe.DataContextChanged;
                    if (h != null) h(fe, new DependencyPropertyChangedEventArgs(DataContextProperty, old, dc));
                }
                if (fe.Bindings != null)
                    foreach (var b in fe.Bindings.ToArray()) b.Refresh();
                foreach (var held in fe.LocalValues.OfType<DependencyObject>().Where(o => o.Owner == fe && o.Bindings != null).ToList())
                    foreach (var b in held.Bindings.ToArray()) b.Refresh();
            }
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return BindingOperations.SetBinding(this, dp, binding) as BindingExpression;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            return Bindings == null ? null : Bindings.FirstOrDefault(b => b.TargetProperty == dp);
        }
    }
}
