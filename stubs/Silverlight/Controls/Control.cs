// Stands in for Silverlight 5's System.Windows.Controls.Control, ControlTemplate, ContentControl, ContentPresenter,
// UserControl and Border. A template is applied only if it was read with content; a control with no Template takes the
// default style of its DefaultStyleKey type from that type's assembly's themes/generic.xaml; content that is not an
// element is shown through ContentTemplate or the implicit DataTemplate for its type (no registry serves Silverlight).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;

namespace System.Windows.Controls
{
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public sealed class ItemsPanelTemplate : FrameworkTemplate { }

    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), new PropertyMetadata(new FontFamily("Portable User Interface")));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Control), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(Control), new PropertyMetadata(FontStretches.Normal));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), new PropertyMetadata(HorizontalAlignment.Center));
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), new PropertyMetadata(VerticalAlignment.Center));
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, OnIsEnabledChanged));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty TabIndexProperty = DependencyProperty.Register("TabIndex", typeof(int), typeof(Control), new PropertyMetadata(int.MaxValue));
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);
        public static readonly DependencyProperty CharacterSpacingProperty = DependencyProperty.Register("CharacterSpacing", typeof(int), typeof(Control), null);
        public static readonly DependencyProperty DefaultStyleKeyProperty = DependencyProperty.Register("DefaultStyleKey", typeof(object), typeof(Control), null);

        FrameworkElement templateRoot;

        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public FontStretch FontStretch { get { return (FontStretch)GetValue(FontStretchProperty); } set { SetValue(FontStretchProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public HorizontalAlignment HorizontalContentAlignment { get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); } set { SetValue(HorizontalContentAlignmentProperty, value); } }
        public VerticalAlignment VerticalContentAlignment { get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); } set { SetValue(VerticalContentAlignmentProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public bool IsTabStop { get { return (bool)GetValue(IsTabStopProperty); } set { SetValue(IsTabStopProperty, value); } }
        public int TabIndex { get { return (int)GetValue(TabIndexProperty); } set { SetValue(TabIndexProperty, value); } }
        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }
        public int CharacterSpacing { get { return (int)GetValue(CharacterSpacingProperty); } set { SetValue(CharacterSpacingProperty, value); } }
        protected object DefaultStyleKey { get { return GetValue(DefaultStyleKeyProperty); } set { SetValue(DefaultStyleKeyProperty, value); } }
        public FontSource FontSource { get; set; }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var h = ((Control)d).IsEnabledChanged;
            if (h != null) h(d, e);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return templateRoot == null ? Enumerable.Empty<UIElement>() : new UIElement[] { templateRoot }; }
        }

        // ---- template ----

        /// <summary>Builds the template's tree once (when the template was read with content) and calls OnApplyTemplate; a control
        /// with no Template first takes the default style of its DefaultStyleKey.</summary>
        public bool ApplyTemplate()
        {
            // The default style is looked up only while the control has neither a Template nor a
            // tree. In Silverlight the default style applies to every control with a
            // DefaultStyleKey, so here a control given a Template in markup never gets the style's
            // other setters.
            if (templateRoot == null && Template == null) ApplyDefaultStyle();
            // Once a tree is built, a Template set later is ignored and the old tree stays.
            // Silverlight drops the old tree and applies the new template on its next layout pass.
            if (templateRoot != null || Template == null) return false;
            templateRoot = Template.Factory == null ? null : Template.Factory() as FrameworkElement;
            if (templateRoot == null) return false;
            AttachChild(templateRoot);
            templateRoot.SizeChanged += delegate { QueueSizeChanged(); };
            OnApplyTemplate();
            return true;
        }

        static readonly Dictionary<Assembly, ResourceDictionary> themes = new Dictionary<Assembly, ResourceDictionary>();

        /// <summary>The Style kept under the DefaultStyleKey type in its assembly's themes/generic.xaml (read once); its setters
        /// apply to the properties that have no value or binding of their own.</summary>
        void ApplyDefaultStyle()
        {
            var key = DefaultStyleKey as Type;
            if (key == null) return;
            ResourceDictionary theme;
            lock (themes)
                if (!themes.TryGetValue(key.Assembly, out theme))
                {
                    var uri = new Uri("/" + key.Assembly.GetName().Name + ";component/themes/generic.xaml", UriKind.Relative);
                    var found = Application.GetResourceStream(uri);
                    if (found != null)
                    {
                        found.Stream.Dispose();
                        Application.LoadComponent(theme = new ResourceDictionary(), uri);
                    }
                    themes[key.Assembly] = theme;
                }
            var style = theme == null ? null : theme[key] as Style;
            if (style == null) return;
            // The setters go in through SetValue, as an assignment would, so they count as the
            // control's own values. A Style set later cannot override them, and ClearValue removes
            // them. In Silverlight, default-style values rank below both local values and the
            // Style.
            foreach (var setter in style.Setters.OfType<Setter>())
                if (setter.Property != null && ReadLocalValue(setter.Property) == DependencyProperty.UnsetValue
                    && (Bindings == null || !Bindings.Any(b => b.TargetProperty == setter.Property)))
                    SetValue(setter.Property, setter.Value);
        }

        /// <summary>A control with no size of its own takes its template's, and is measured again when that changes.</summary>
        internal override Size AutoSize()
        {
            Size s = base.AutoSize();
            // Unlike a Silverlight measure pass, the size comes from the template root's last
            // laid-out size plus its margin. For example, a root of 80 by 20 with a margin of 2 on
            // every side gives 84 by 24. Whenever the base size has a positive width or height,
            // that size is kept as it is.
            if (s.Width > 0 || s.Height > 0 || templateRoot == null) return s;
            var m = templateRoot.Margin;
            return new Size(templateRoot.ActualWidth + m.Left + m.Right, templateRoot.ActualHeight + m.Top + m.Bottom);
        }

        public virtual void OnApplyTemplate() { }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return templateRoot == null ? null : templateRoot.FindName(childName) as DependencyObject;
        }

        internal override void OnLoading() { ApplyTemplate(); }

        // ---- focus ----

        public bool Focus()
        {
            if (!IsEnabled || !IsTabStop || Visibility != Visibility.Visible) return false;
            var old = FocusManager.Focused as UIElement;
            if (old == this) return true;
            FocusManager.Focused = this;
            if (old != null) old.RaiseEvent(LostFocusEvent, new RoutedEventArgs());
            RaiseEvent(GotFocusEvent, new RoutedEventArgs());
            return true;
        }

        // ---- class handlers of the routed events ----

        internal override void OnRoutedEvent(RoutedEvent ev, RoutedEventArgs e)
        {
            if (ev == MouseLeftButtonDownEvent) OnMouseLeftButtonDown((MouseButtonEventArgs)e);
            else if (ev == MouseLeftButtonUpEvent) OnMouseLeftButtonUp((MouseButtonEventArgs)e);
            else if (ev == MouseRightButtonDownEvent) OnMouseRightButtonDown((MouseButtonEventArgs)e);
            else if (ev == MouseRightButtonUpEvent) OnMouseRightButtonUp((MouseButtonEventArgs)e);
            else if (ev == MouseMoveEvent) OnMouseMove((MouseEventArgs)e);
            else if (ev == MouseEnterEvent) OnMouseEnter((MouseEventArgs)e);
            else if (ev == MouseLeaveEvent) OnMouseLeave((MouseEventArgs)e);
            else if (ev == MouseWheelEvent) OnMouseWheel((MouseWheelEventArgs)e);
            else if (ev == KeyDownEvent) OnKeyDown((KeyEventArgs)e);
            else if (ev == KeyUpEvent) OnKeyUp((KeyEventArgs)e);
            else if (ev == GotFocusEvent) OnGotFocus(e);
            else if (ev == LostFocusEvent) OnLostFocus(e);
            else if (ev == LostMouseCaptureEvent) OnLostMouseCapture((MouseEventArgs)e);
            else if (ev == TextInputEvent) OnTextInput((TextCompositionEventArgs)e);
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseRightButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseRightButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseMove(MouseEventArgs e) { }
        protected virtual void OnMouseEnter(MouseEventArgs e) { }
        protected virtual void OnMouseLeave(MouseEventArgs e) { }
        protected virtual void OnMouseWheel(MouseWheelEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }
        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }
        protected virtual void OnLostMouseCapture(MouseEventArgs e) { }
        protected virtual void OnTextInput(TextCompositionEventArgs e) { }
    }

    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, OnContentPropertyChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(null, OnContentPropertyChanged));

        UIElement shown;

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ContentControl)d;
            c.Show();
            if (e.Property == ContentProperty) c.OnContentChanged(e.OldValue, e.NewValue);
        }

        /// <summary>A UIElement content is the child; other content is shown through ContentTemplate (else the implicit
        /// template for its type), with the content as its DataContext.</summary>
        void Show()
        {
            var old = shown;
            shown = null;
            DetachChild(old);
            // The content becomes a child of the control itself, next to the template's root. In
            // Silverlight, a ContentControl's content is shown inside its template, by the
            // template's ContentPresenter.
            shown = ContentPresenter.Build(this, Content, ContentTemplate);
            AttachChild(shown);
        }

        /// <summary>Content that found no template before the element joined the tree looks again when it is loaded.</summary>
        internal override void OnLoading()
        {
            base.OnLoading();
            if (shown == null && Content != null) Show();
        }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return shown == null ? base.VisualChildren : base.VisualChildren.Concat(new[] { shown }); }
        }

        internal override Size AutoSize()
        {
            Size s = base.AutoSize();
            var fe = shown as FrameworkElement;
            if (s.Width > 0 || s.Height > 0 || fe == null) return s;
            var m = fe.Margin; var p = Padding;
            // The size is taken from the shown content, not the template. For example, content of
            // 100 by 30 with a margin of 5 and a Padding of 2 on every side gives 114 by 44.
            return new Size(fe.ActualWidth + m.Left + m.Right + p.Left + p.Right, fe.ActualHeight + m.Top + m.Bottom + p.Top + p.Bottom);
        }
    }

    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, OnContentChanged));

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var u = (UserControl)d;
            u.DetachChild(e.OldValue as UIElement);
            u.AttachChild(e.NewValue as UIElement);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Content == null ? base.VisualChildren : base.VisualChildren.Concat(new[] { Content }); }
        }

        internal override Size AutoSize()
        {
            Size s = base.AutoSize();
            var fe = Content as FrameworkElement;
            if (s.Width > 0 || s.Height > 0 || fe == null) return s;
            return new Size(fe.ActualWidth + fe.Margin.Left + fe.Margin.Right, fe.ActualHeight + fe.Margin.Top + fe.Margin.Bottom);
        }
    }

    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null, OnContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(null, OnContentChanged));

        UIElement shown;

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        /// <summary>As ContentControl: an element content is the child, other content is shown through ContentTemplate,
        /// else the implicit template for its type.</summary>
        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (ContentPresenter)d;
            var old = p.shown;
            p.shown = null;
            p.DetachChild(old);
            p.shown = Build(p, p.Content, p.ContentTemplate);
            p.AttachChild(p.shown);
        }

        internal override void OnLoading()
        {
            if (shown == null && Content != null) OnContentChanged(this, null);
        }

        /// <summary>The element that shows content: the content itself, or the root of its template with the content as DataContext.</summary>
        internal static UIElement Build(FrameworkElement host, object content, DataTemplate template)
        {
            var element = content as UIElement;
            if (element != null || content == null) return element;
            // Content that is not an element and finds no template gives null and shows nothing.
            // Silverlight's ContentPresenter shows such content's ToString() in a TextBlock.
            var fe = (template ?? DataTemplate.ImplicitFor(host, content))?.LoadContent() as FrameworkElement;
            if (fe != null) fe.DataContext = content;
            return fe;
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return shown == null ? base.VisualChildren : new[] { shown }; }
        }

        internal override Size AutoSize()
        {
            Size s = base.AutoSize();
            var fe = shown as FrameworkElement;
            if (s.Width > 0 || s.Height > 0 || fe == null) return s;
            return new Size(fe.ActualWidth + fe.Margin.Left + fe.Margin.Right, fe.ActualHeight + fe.Margin.Top + fe.Margin.Bottom);
        }
    }

    public sealed class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, OnChildChanged));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }

        static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var b = (Border)d;
            b.DetachChild(e.OldValue as UIElement);
            b.AttachChild(e.NewValue as UIElement);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Child == null ? Enumerable.Empty<UIElement>() : new[] { Child }; }
        }

        internal override Size AutoSize()
        {
            Size s = base.AutoSize();
            var fe = Child as FrameworkElement;
            if (s.Width > 0 || s.Height > 0 || fe == null) return s;
            var m = fe.Margin; var p = Padding; var t = BorderThickness;
            return new Size(fe.ActualWidth + m.Left + m.Right + p.Left + p.Right + t.Left + t.Right,
                fe.ActualHeight + m.Top + m.Bottom + p.Top + p.Bottom + t.Top + t.Bottom);
        }
    }
}
