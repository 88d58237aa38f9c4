/*
 * Wraps a templated TextBlock named TT in a control whose text and formatting dependency
 * properties are copied onto that inner element. A value can be set before the template exists:
 * its change callback then returns early, and OnApplyTemplate later pushes every current value in
 * one pass through updatVisual. After the template is applied, each callback updates only its own
 * setting on the inner TextBlock. Font choice goes through setfontclass. It resolves a FontClass
 * into a family fallback string and, for local fonts, a font source. When a substitute is needed,
 * it looks one up in the shared MoldViewModel.Fonts list.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public class CellTextBlock : Control
    {
        /// <summary>
        /// Starts null; setfontclass maps a null FontClass to GlobalConfig.DefaultFontFamily, but
        /// FontClassPropertyChanged skips null values.
        /// </summary>
        public static DependencyProperty FontClassProperty = DependencyProperty.Register("FontClass", typeof(FontClass), typeof(CellTextBlock), new PropertyMetadata(FontClassPropertyChanged));

        /// <summary>
        /// LineHeight defaults to 13 and TextAlign to Left; like every other value here, these
        /// defaults reach the inner TextBlock only when updatVisual runs.
        /// </summary>
        public static DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(CellTextBlock), new PropertyMetadata((double)13,LineHeightPropertyChanged));      public static DependencyProperty TextAlignProperty = DependencyProperty.Register("TextAlign", typeof(TextAlignment), typeof(CellTextBlock), new PropertyMetadata(TextAlignment.Left, TextAlignPropertyChanged));
        public static DependencyProperty IsUnderLineProperty = DependencyProperty.Register("IsUnderLine", typeof(bool), typeof(CellTextBlock), new PropertyMetadata(IsUnderLinePropertyChanged));
        public static DependencyProperty IsBoldProperty = DependencyProperty.Register("IsBold", typeof(bool), typeof(CellTextBlock), new PropertyMetadata(IsBoldPropertyChanged));
        public static DependencyProperty IsItalicProperty = DependencyProperty.Register("IsItalic", typeof(bool), typeof(CellTextBlock), new PropertyMetadata(IsItalicPropertyChanged));
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CellTextBlock), new PropertyMetadata(TextPropertyChanged));

        /// <summary>
        /// Inner TextBlock taken from the template. It stays null until OnApplyTemplate, and every
        /// change callback tests it first, so setting a property earlier only stores the value.
        /// </summary>
        TextBlock m_TT;


        public CellTextBlock()
        {
            // Makes the framework look up the default style keyed to this type, which has to
            // supply the template holding TT.
            this.DefaultStyleKey = typeof(CellTextBlock);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            // The style must provide a TextBlock named TT; otherwise the cast gives null and
            // updatVisual below fails on its first access to m_TT.
            m_TT = this.GetTemplateChild("TT") as TextBlock;
            // Replays every current value, because callbacks that ran before this point returned
            // without touching the inner element.
            updatVisual();

        }



        #region FontClass

        public FontClass FontClass
        {
            get { return (FontClass)GetValue(FontClassProperty); }
            set { SetValue(FontClassProperty, value); }
        }

        static void FontClassPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CellTextBlock r = d as CellTextBlock;
            if (r.m_TT == null)
                return;
            // A null FontClass is not applied here; the inner font keeps its last family until
            // updatVisual calls setfontclass again.
            if (e.NewValue != null)
            {
                r.setfontclass();
            }
        }

        #endregion



        #region LineHeight

        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        static void LineHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CellTextBlock r = d as CellTextBlock;
            if (r.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                r.m_TT.LineHeight = (double)e.NewValue;
            }
        }

        #endregion




        #region TextAlign

        public TextAlignment TextAlign
        {
            get { return (TextAlignment)GetValue(TextAlignProperty); }
            set { SetValue(TextAlignProperty, value); }
        }

        static void TextAlignPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CellTextBlock r = d as CellTextBlock;
            if (r.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                r.m_TT.TextAlignment = (TextAlignment)e.NewValue;
            }
        }

        #endregion



        #region UnderLine



        public bool IsUnderLine
        {
            get { return (bool)GetValue(IsUnderLineProperty); }
            set { SetValue(IsUnderLineProperty, value); }
        }

        static void IsUnderLinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CellTextBlock r = d as CellTextBlock;
            if (r.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                bool tf = (bool)e.NewValue;
                if (tf)
                {
                    // True sets the shared Underline decoration collection; false clears all
                    // decorations on the inner block.
                    r.m_TT.TextDecorations = TextDecorations.Underline;
                }
                else
                {
                    r.m_TT.TextDecorations = null;
                }
            }
        }
        #endregion


        #region IsBold



        public bool IsBold
        {
            get { return (bool)GetValue(IsBoldProperty); }
            set { SetValue(IsBoldProperty, value); }
        }

        static void IsBoldPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CellTextBlock r = d as CellTextBlock;
            if (r.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                bool tf = (bool)e.NewValue;
                if (tf)
                {
                    r.m_TT.FontWeight = FontWeights.Bold;
                }
                else
                {
                    r.m_TT.FontWeight = FontWeights.Normal;
                }
            }
        }
        #endregion


        #region IsItalic



        public bool IsItalic
        {
            get { return (bool)GetValue(IsItalicProperty); }
            set { SetValue(IsItalicProperty, value); }
        }

        static void IsItalicPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CellTextBlock r = d as CellTextBlock;
            if (r.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                bool tf = (bool)e.NewValue;
                if (tf)
                {
                    r.m_TT.FontStyle = FontStyles.Italic;
                }
                else
                {
                    r.m_TT.FontStyle = FontStyles.Normal;
                }
            }
        }
        #endregion




        #region Text


        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CellTextBlock r = d as CellTextBlock;
            if (r.m_TT == null)
                return;
          
            // The as cast passes a null Text through, which empties the inner block.
            r.m_TT.Text = e.NewValue as string;
        }

        #endregion







        /// <summary>
        /// Full resync of the inner TextBlock using the same mappings as the individual callbacks;
        /// it needs m_TT to be non-null, which OnApplyTemplate provides when TT exists.
        /// </summary>
        void updatVisual()
        {
            if (IsBold)
            {
                m_TT.FontWeight = FontWeights.Bold;
            }
            else
            {
                m_TT.FontWeight = FontWeights.Normal;
            }
            if (IsUnderLine)
            {
                m_TT.TextDecorations = TextDecorations.Underline;
            }
            else
            {
                m_TT.TextDecorations = null;
            }
            if (IsItalic)
            {
                m_TT.FontStyle = FontStyles.Italic;
            }
            else
            {
                m_TT.FontStyle = FontStyles.Normal;
            }
            m_TT.TextAlignment = TextAlign;
            m_TT.LineHeight = LineHeight;
            m_TT.Text = this.Text;
            // Font resolution runs last and, unlike FontClassPropertyChanged, also covers a null
            // FontClass.
            setfontclass();

        }

        /// <summary>
        /// Resolves FontClass into the inner font in three cases. A local font is used directly. A
        /// non-local font whose FontGroup is above 1 borrows a local font from the same group.
        /// Every other case, including null, uses GlobalConfig.DefaultFontFamily alone.
        /// </summary>
        void setfontclass()
        {
            if (this.FontClass != null)
            {
                if (this.FontClass.IsLocal)
                {
                    // The comma-separated string is a family fallback list: if
                    // FontClass.FontFamily is X, the inner block asks for X and then the default
                    // family, so text still renders when X cannot be resolved.
                    m_TT.FontFamily = new System.Windows.Media.FontFamily(this.FontClass.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                    m_TT.FontSource = this.FontClass.FontSource;
                }
                else
                {
                    // Groups 0 and 1 get no substitute; for example, a non-local font with
                    // FontGroup 3 looks for a local font whose FontGroup is also 3.
                    if (this.FontClass.FontGroup > 1)
                    {

                        // The first match in MoldViewModel.Fonts order wins; entries whose
                        // FontFamily equals this FontClass's ID are skipped.
                        FontClass tb = MoldViewModel.Fonts.FirstOrDefault(p => p.IsLocal && p.FontGroup == this.FontClass.FontGroup && p.FontFamily != this.FontClass.ID);
                        if (tb != null)
                        {
                            m_TT.FontFamily = new System.Windows.Media.FontFamily(tb.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                            m_TT.FontSource = tb.FontSource;
                        }
                        else
                        {
                            // No local font exists in the group, so only the default family is
                            // set.
                            m_TT.FontFamily = new System.Windows.Media.FontFamily(GlobalConfig.DefaultFontFamily);
                        }
                    }
                    else
                    {
                        m_TT.FontFamily = new System.Windows.Media.FontFamily(GlobalConfig.DefaultFontFamily);
                    }
                }
            }
            else
            {
                m_TT.FontFamily = new System.Windows.Media.FontFamily(GlobalConfig.DefaultFontFamily);
            }

        }


    }
}
