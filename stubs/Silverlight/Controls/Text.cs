// Stands in for Silverlight 5's System.Windows.Controls text elements: TextBlock, TextBox, PasswordBox and their events.
// Nothing is drawn; a TextBlock with no Width/Height is given the size its text would take (no registry serves Silverlight).
using System.Linq;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Imitates the text controls as holders of their dependency properties, without drawing any
    /// glyphs. TextBlock keeps Text in step with an Inlines collection that is made only when first
    /// asked for. Any change to the text, or to a property that affects size, queues a size change,
    /// and AutoSize estimates the size from character counts. TextBox keeps its selection clamped
    /// to its text and replaces it with typed text, honoring IsReadOnly, AcceptsReturn and
    /// MaxLength, then raises TextChanged and SelectionChanged. PasswordBox only stores its
    /// password and raises PasswordChanged.
    /// </summary>
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public sealed class TextChangedEventArgs : RoutedEventArgs { }

    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata("", OnTextChanged));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(11.0, SizePropertyChanged));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), new PropertyMetadata(new FontFamily("Portable User Interface")));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextBlock), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(TextBlock), new PropertyMetadata(FontStretches.Normal));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap, SizePropertyChanged));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), null);
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(TextBlock), null);
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(TextBlock), new PropertyMetadata(SizePropertyChanged));
        public static readonly DependencyProperty LineStackingStrategyProperty = DependencyProperty.Register("LineStackingStrategy", typeof(LineStackingStrategy), typeof(TextBlock), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(TextBlock), new PropertyMetadata(SizePropertyChanged));
        public static readonly DependencyProperty CharacterSpacingProperty = DependencyProperty.Register("CharacterSpacing", typeof(int), typeof(TextBlock), new PropertyMetadata(SizePropertyChanged));

        InlineCollection inlines;
        bool syncing;

        public string Text
        {
            get { return inlines != null && inlines.Count > 0 ? inlines.Text : (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value ?? ""); }
        }

        /// <summary>The runs of the text; setting Text replaces them with one Run.</summary>
        public InlineCollection Inlines
        {
            get
            {
                if (inlines == null)
                {
                    inlines = new InlineCollection();
                    string t = (string)GetValue(TextProperty);
                    if (!string.IsNullOrEmpty(t)) inlines.Add(new Run { Text = t });
                    inlines.Changed = QueueSizeChanged;
                }
                return inlines;
            }
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tb = (TextBlock)d;
            if (tb.inlines != null && !tb.syncing)
            {
                tb.inlines.Clear();
                if (!string.IsNullOrEmpty((string)e.NewValue)) tb.inlines.Add(new Run { Text = (string)e.NewValue });
            }
            tb.QueueSizeChanged();
        }

        static void SizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((TextBlock)d).QueueSizeChanged(); }

        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public FontStretch FontStretch { get { return (FontStretch)GetValue(FontStretchProperty); } set { SetValue(FontStretchProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        public TextTrimming TextTrimming { get { return (TextTrimming)GetValue(TextTrimmingProperty); } set { SetValue(TextTrimmingProperty, value); } }
        public TextDecorationCollection TextDecorations { get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); } set { SetValue(TextDecorationsProperty, value); } }
        public double LineHeight { get { return (double)GetValue(LineHeightProperty); } set { SetValue(LineHeightProperty, value); } }
        public LineStackingStrategy LineStackingStrategy { get { return (LineStackingStrategy)GetValue(LineStackingStrategyProperty); } set { SetValue(LineStackingStrategyProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public int CharacterSpacing { get { return (int)GetValue(CharacterSpacingProperty); } set { SetValue(CharacterSpacingProperty, value); } }
        public FontSource FontSource { get; set; }
        /// <summary>
        /// BaselineOffset is a fixed 0.8 of FontSize in this stub, not taken from the font's
        /// metrics as in Silverlight.
        /// </summary>
        public double BaselineOffset { get { return FontSize * 0.8; } }

        /// <summary>The size the text takes: a wide (CJK) character is FontSize wide, others about half; a line is 1.33 FontSize high.
        /// A line ends at \r or \n, and where TextWrapping is Wrap, at the Width too.</summary>
        internal override Size AutoSize()
        {
            Size s = base.AutoSize();
            if (s.Width > 0 || s.Height > 0) return s;
            string[] lines = (Text ?? "").Replace("\r\n", "\n").Split('\r', '\n');
            double fs = FontSize, w = 0;
            var p = Padding;
            double room = TextWrapping == TextWrapping.Wrap && !double.IsNaN(Width) ? Width - p.Left - p.Right : double.MaxValue;
            int rows = 0;
            foreach (var l in lines)
            {
                w = Math.Max(w, l.Sum(c => c > 0x2E80 ? fs : fs * 0.55) + CharacterSpacing * fs / 1000.0 * l.Length);
                double x = 0;
                rows++;
                foreach (char c in l)
                {
                    double cw = (c > 0x2E80 ? fs : fs * 0.55) + CharacterSpacing * fs / 1000.0;
                    if (x > 0 && x + cw > room) { rows++; x = 0; }
                    x += cw;
                }
            }
            double lh = LineHeight > 0 ? LineHeight : fs * 1.33;
            return new Size(w + p.Left + p.Right, (Text == "" ? 0 : rows * lh) + p.Top + p.Bottom);
        }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", OnTextPropertyChanged));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBox), null);
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBox), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(TextBox), null);
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(TextBox), null);
        public static readonly DependencyProperty SelectionBackgroundProperty = DependencyProperty.Register("SelectionBackground", typeof(Brush), typeof(TextBox), null);
        public static readonly DependencyProperty SelectionForegroundProperty = DependencyProperty.Register("SelectionForeground", typeof(Brush), typeof(TextBox), null);
        public static readonly DependencyProperty CaretBrushProperty = DependencyProperty.Register("CaretBrush", typeof(Brush), typeof(TextBox), null);
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(TextBox), null);

        int selectionStart, selectionLength;

        public string Text { get { return (string)GetValue(TextProperty) ?? ""; } set { SetValue(TextProperty, value ?? ""); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public int MaxLength { get { return (int)GetValue(MaxLengthProperty); } set { SetValue(MaxLengthProperty, value); } }
        public bool AcceptsReturn { get { return (bool)GetValue(AcceptsReturnProperty); } set { SetValue(AcceptsReturnProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }
        public Brush SelectionBackground { get { return (Brush)GetValue(SelectionBackgroundProperty); } set { SetValue(SelectionBackgroundProperty, value); } }
        public Brush SelectionForeground { get { return (Brush)GetValue(SelectionForegroundProperty); } set { SetValue(SelectionForegroundProperty, value); } }
        public Brush CaretBrush { get { return (Brush)GetValue(CaretBrushProperty); } set { SetValue(CaretBrushProperty, value); } }
        public double LineHeight { get { return (double)GetValue(LineHeightProperty); } set { SetValue(LineHeightProperty, value); } }

        public event TextChangedEventHandler TextChanged;
        public event RoutedEventHandler SelectionChanged;

        static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (TextBox)d;
            int len = t.Text.Length;
            t.selectionStart = Math.Min(t.selectionStart, len);
            t.selectionLength = Math.Min(t.selectionLength, len - t.selectionStart);
            var h = t.TextChanged;
            if (h != null) h(t, new TextChangedEventArgs { OriginalSource = t });
        }

        public int SelectionStart
        {
            get { return selectionStart; }
            set { Select(value, selectionLength); }
        }

        public int SelectionLength
        {
            get { return selectionLength; }
            set { Select(selectionStart, value); }
        }

        public string SelectedText
        {
            get { return Text.Substring(selectionStart, selectionLength); }
            set
            {
                string v = value ?? "";
                int start = selectionStart;
                Text = Text.Substring(0, start) + v + Text.Substring(start + selectionLength);
                Select(start + v.Length, 0);
            }
        }

        public void Select(int start, int length)
        {
            if (start < 0 || length < 0) throw new ArgumentOutOfRangeException(start < 0 ? "start" : "length");
            int len = Text.Length;
            start = Math.Min(start, len);
            length = Math.Min(length, len - start);
            if (start == selectionStart && length == selectionLength) return;
            selectionStart = start; selectionLength = length;
            var h = SelectionChanged;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
        }

        public void SelectAll() { Select(0, Text.Length); }

        /// <summary>Typed text replaces the selection (unless read-only, or beyond MaxLength).</summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (e.Handled || IsReadOnly || !IsEnabled) return;
            string t = e.Text ?? "";
            if (!AcceptsReturn) t = t.Replace("\r", "").Replace("\n", "");
            if (MaxLength > 0) t = t.Substring(0, Math.Max(0, Math.Min(t.Length, MaxLength - (Text.Length - selectionLength))));
            SelectedText = t;
            e.Handled = true;
        }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata("", OnPasswordChanged));
        public static readonly DependencyProperty PasswordCharProperty = DependencyProperty.Register("PasswordChar", typeof(char), typeof(PasswordBox), new PropertyMetadata('●'));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(PasswordBox), null);

        /// <summary>
        /// Typing into this PasswordBox never changes Password, because it handles no text input,
        /// unlike Silverlight's, which takes keyboard input.
        /// </summary>
        public string Password { get { return (string)GetValue(PasswordProperty); } set { SetValue(PasswordProperty, value ?? ""); } }
        public char PasswordChar { get { return (char)GetValue(PasswordCharProperty); } set { SetValue(PasswordCharProperty, value); } }
        public int MaxLength { get { return (int)GetValue(MaxLengthProperty); } set { SetValue(MaxLengthProperty, value); } }

        public event RoutedEventHandler PasswordChanged;

        static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (PasswordBox)d;
            var h = p.PasswordChanged;
            if (h != null) h(p, new RoutedEventArgs { OriginalSource = p });
        }

        /// <summary>
        /// SelectAll does nothing in this stub, unlike Silverlight's PasswordBox, which selects all
        /// of its characters.
        /// </summary>
        public void SelectAll() { }
    }
}
