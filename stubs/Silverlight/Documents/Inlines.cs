// Stands in for Silverlight 5's System.Windows.Documents text elements: TextElement, Inline, Run, LineBreak, Span, Bold,
// Italic, Underline, InlineCollection (no registry serves Silverlight).
using System.Text;
using System.Windows.Media;

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextElement), new PropertyMetadata(11.0));
        /// <summary>
        /// Without a value set, FontFamily is null in this stub; Silverlight's default font family
        /// is "Portable User Interface".
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextElement), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextElement), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextElement), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(TextElement), new PropertyMetadata(FontStretches.Normal));
        /// <summary>
        /// Without a value set, Foreground is null in this stub; Silverlight's default foreground
        /// is a black SolidColorBrush.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextElement), null);
        public static readonly DependencyProperty CharacterSpacingProperty = DependencyProperty.Register("CharacterSpacing", typeof(int), typeof(TextElement), null);

        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public FontStretch FontStretch { get { return (FontStretch)GetValue(FontStretchProperty); } set { SetValue(FontStretchProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public int CharacterSpacing { get { return (int)GetValue(CharacterSpacingProperty); } set { SetValue(CharacterSpacingProperty, value); } }
        public FontSource FontSource { get; set; }
        public string Name { get; set; }

        /// <summary>The plain text this element stands for.</summary>
        internal abstract void AppendText(StringBuilder sb);
    }

    public abstract class Inline : TextElement
    {
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(Inline), null);
        public TextDecorationCollection TextDecorations { get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); } set { SetValue(TextDecorationsProperty, value); } }
    }

    public sealed class Run : Inline
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(Run), new PropertyMetadata(""));
        public static readonly DependencyProperty FlowDirectionProperty = DependencyProperty.Register("FlowDirection", typeof(FlowDirection), typeof(Run), null);
        public Run() { }
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public FlowDirection FlowDirection { get { return (FlowDirection)GetValue(FlowDirectionProperty); } set { SetValue(FlowDirectionProperty, value); } }
        internal override void AppendText(StringBuilder sb) { sb.Append(Text); }
    }

    public sealed class LineBreak : Inline
    {
        internal override void AppendText(StringBuilder sb) { sb.Append('\n'); }
    }

    public class Span : Inline
    {
        readonly InlineCollection inlines = new InlineCollection();
        public InlineCollection Inlines { get { return inlines; } }
        internal override void AppendText(StringBuilder sb) { foreach (var i in inlines) i.AppendText(sb); }
    }

    public sealed class Bold : Span { public Bold() { FontWeight = FontWeights.Bold; } }
    public sealed class Italic : Span { public Italic() { FontStyle = FontStyles.Italic; } }
    public sealed class Underline : Span { public Underline() { TextDecorations = System.Windows.TextDecorations.Underline; } }

    public sealed class InlineCollection : PresentationFrameworkCollection<Inline>
    {
        internal override void OnAdding(Inline item) { if (item == null) throw new ArgumentNullException("value"); }

        /// <summary>Run when a run is added or removed (the TextBlock that holds the runs is measured again).</summary>
        internal Action Changed;
        internal override void OnAdded(Inline item) { if (Changed != null) Changed(); }
        internal override void OnRemoved(Inline item) { if (Changed != null) Changed(); }

        public void Add(string text) { Add(new Run { Text = text }); }

        internal string Text
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var i in this) i.AppendText(sb);
                return sb.ToString();
            }
        }
    }
}
