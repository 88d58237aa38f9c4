/*
 * Wraps a templated TextBox named TT in a control whose text, font class, line height, alignment,
 * bold and italic dependency properties are copied onto that inner box. Values set before the
 * template exists are only stored, because each change callback returns while m_TT is null.
 * OnApplyTemplate then replays all of them through updatVisual, and after that each callback
 * updates only its own setting. Font choice follows the same local-font and FontGroup substitution
 * as CellTextBlock, except that a null FontClass maps to a fixed family name instead of
 * GlobalConfig.DefaultFontFamily. The class only writes Text into the box and attaches no handler
 * that reads typed text back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Linq;

namespace ValriLia
{
    public class CellTextBox : Control
    {
        public static DependencyProperty FontClassProperty = DependencyProperty.Register("FontClass", typeof(FontClass), typeof(CellTextBox), new PropertyMetadata(FontClassPropertyChanged));

        /// <summary>
        /// LineHeight defaults to 13 and TextAlign to Left; unlike CellTextBlock, there is no
        /// underline property.
        /// </summary>
        public static DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(CellTextBox), new PropertyMetadata((double)13, LineHeightPropertyChanged)); public static DependencyProperty TextAlignProperty = DependencyProperty.Register("TextAlign", typeof(TextAlignment), typeof(CellTextBox), new PropertyMetadata(TextAlignment.Left, TextAlignPropertyChanged));
        public static DependencyProperty IsBoldProperty = DependencyProperty.Register("IsBold", typeof(bool), typeof(CellTextBox), new PropertyMetadata(IsBoldPropertyChanged));
        public static DependencyProperty IsItalicProperty = DependencyProperty.Register("IsItalic", typeof(bool), typeof(CellTextBox), new PropertyMetadata(IsItalicPropertyChanged));
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CellTextBox), new PropertyMetadata(TextPropertyChanged));

        /// <summary>
        /// Inner TextBox from the template; null until OnApplyTemplate, so each callback checks it
        /// and only stores the value before then.
        /// </summary>
        TextBox m_TT;


        public CellTextBox()
        {
            this.DefaultStyleKey = typeof(CellTextBox);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            // The style must provide a TextBox named TT, or m_TT stays null and updatVisual below
            // fails.
            m_TT = this.GetTemplateChild("TT") as TextBox;
            // Pushes all values set before the template existed, since their callbacks were
            // skipped.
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
            CellTextBox r = d as CellTextBox;
            if (r.m_TT == null)
                return;
            // Null is not applied here; the previous family stays until setfontclass runs from
            // updatVisual.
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
            CellTextBox r = d as CellTextBox;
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
            CellTextBox r = d as CellTextBox;
            if (r.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                r.m_TT.TextAlignment = (TextAlignment)e.NewValue;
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
            CellTextBox r = d as CellTextBox;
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
            CellTextBox r = d as CellTextBox;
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
            CellTextBox r = d as CellTextBox;
            if (r.m_TT == null)
                return;

            // Replaces the whole content of the box; a null Text passes through the as cast and
            // empties it.
            r.m_TT.Text = e.NewValue as string;
        }

        #endregion







        /// <summary>
        /// Same resync as in CellTextBlock minus the decoration step; it needs m_TT to be set.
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
            setfontclass();

        }


        /// <summary>
        /// Same three-way resolution as CellTextBlock's setfontclass. A local font is used
        /// directly. A FontGroup above 1 borrows the first local font of that group from
        /// MoldViewModel.Fonts. Otherwise GlobalConfig.DefaultFontFamily is used.
        /// </summary>
        void setfontclass()
        {
            if (this.FontClass != null)
            {
                if (this.FontClass.IsLocal)
                {
                    // Fallback list: the FontClass family first, then
                    // GlobalConfig.DefaultFontFamily if the first cannot be resolved.
                    m_TT.FontFamily = new System.Windows.Media.FontFamily(this.FontClass.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                    m_TT.FontSource = this.FontClass.FontSource;
                }
                else
                {
                    if (this.FontClass.FontGroup > 1)
                    {

                        // Example: a non-local FontClass with FontGroup 2 takes the first local
                        // entry with FontGroup 2 whose FontFamily differs from this FontClass's
                        // ID.
                        FontClass tb = MoldViewModel.Fonts.FirstOrDefault(p => p.IsLocal && p.FontGroup == this.FontClass.FontGroup && p.FontFamily != this.FontClass.ID);
                        if (tb != null)
                        {
                            m_TT.FontFamily = new System.Windows.Media.FontFamily(tb.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                            m_TT.FontSource = tb.FontSource;
                        }
                        else
                        {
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
                // A null FontClass gets this fixed family name, not
                // GlobalConfig.DefaultFontFamily, so the two cell controls can show different
                // fonts when no font class is set.
                m_TT.FontFamily = new System.Windows.Media.FontFamily("SimHei");
            }

        }

    }
}
