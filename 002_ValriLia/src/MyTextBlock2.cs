/*
 * Shows a string in a templated TextBlock named TT, whose font and colour come from a FontClass,
 * plus an Image named Err that is visible when IsLocal is false. The property-change callbacks
 * update these parts directly, but they return early before the template is applied.
 * OnApplyTemplate then calls updatVisual to push every current value at once. Fonts fall back to
 * GlobalConfig.DefaultFontFamily through a comma-separated family list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValriLia
{
    public class MyTextBlock2 : Control
    {
        /// <summary>
        /// Defaults to true, so the Err image starts collapsed.
        /// </summary>
        public static DependencyProperty IsLocalProperty = DependencyProperty.Register("IsLocal", typeof(bool), typeof(MyTextBlock2), new PropertyMetadata(true, IsLocalPropertyChanged));

        /// <summary>
        /// Has no change callback and is read only in updatVisual, so a new value takes effect only
        /// when the template is applied.
        /// </summary>
        public static DependencyProperty IsShowCustmoerProperty = DependencyProperty.Register("IsShowCustmoer", typeof(bool), typeof(MyTextBlock2), null);
        public static DependencyProperty FontClassProperty = DependencyProperty.Register("FontClass", typeof(FontClass), typeof(MyTextBlock2), new PropertyMetadata(FontClassPropertyChanged));

        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MyTextBlock2), new PropertyMetadata(TextPropertyChanged));

        private TextBlock m_TT;

        private Image _errImage;

        public MyTextBlock2()
        {
            // The default style supplies the template, which must name parts TT and Err for the
            // callbacks to have any effect.
            DefaultStyleKey = typeof(MyTextBlock2);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_TT = GetTemplateChild("TT") as TextBlock;
            _errImage = GetTemplateChild("Err") as Image;
            updatVisual();
        }

        public bool IsLocal
        {
            set { SetValue(IsLocalProperty, value); }
            get { return (bool)GetValue(IsLocalProperty); }
        }
        static void IsLocalPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock2 _this = d as MyTextBlock2;
            // Before the template is applied there is no image to update; updatVisual sets its
            // visibility later.
            if (_this._errImage == null)
            {
                return;
            }
            if (e.NewValue != null)
            {
                if ((bool)e.NewValue)
                {
                    _this._errImage.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _this._errImage.Visibility = Visibility.Visible;
                }
            }
            else
            {
                _this._errImage.Visibility = Visibility.Collapsed;
            }
        }

        public bool IsShowCustmoer
        {
            set { SetValue(IsShowCustmoerProperty, value); }
            get { return (bool)GetValue(IsShowCustmoerProperty); }
        }

        public FontClass FontClass
        {
            set { SetValue(FontClassProperty, value); }
            get { return (FontClass)GetValue(FontClassProperty); }
        }
        static void FontClassPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock2 _this = d as MyTextBlock2;

            // The callback applies a non-null FontClass only; assigning null leaves the previous
            // font and colour in place.
            if (_this.m_TT == null)
            {
                return;
            }

            if (e.NewValue != null)
            {
                _this.setfontclass();
            }
        }

        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }
        static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock2 _this = d as MyTextBlock2;

            if (_this.m_TT == null)
            {
                return;
            }
            _this.m_TT.Text = (string)e.NewValue;
        }
        /// <summary>
        /// Sets the foreground to opaque yellow for a customer font and to white otherwise. A local
        /// font family is tried first with the default family as a fallback, and FontSource is
        /// cleared whenever the default family is used alone.
        /// </summary>
        private void setfontclass()
        {
            if (m_TT == null)
            {
                return;
            }
            if (FontClass != null)
            {
                if (FontClass.IsCustomerFont)
                {
                    m_TT.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 0));
                }
                else
                {
                    m_TT.Foreground = new SolidColorBrush(Colors.White);
                }

                if (FontClass.IsLocal)
                {

                    m_TT.FontFamily = new FontFamily(FontClass.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                    m_TT.FontSource = FontClass.FontSource;
                }
                else
                {
                    m_TT.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                    m_TT.FontSource = null;
                }
            }
            else
            {
                m_TT.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                m_TT.FontSource = null;
            }
        }

        /// <summary>
        /// Unlike setfontclass, this changes the colour only when IsShowCustmoer is true, and it
        /// also uses the FontClass family for a non-local FontClass whose FontSource is set.
        /// </summary>
        private void updatVisual()
        {
            if (m_TT != null)
            {
                m_TT.Text = Text;
                if (FontClass != null)
                {
                    if (IsShowCustmoer)
                    {
                        if (FontClass.IsCustomerFont)
                        {
                            m_TT.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 0));
                        }
                        else
                        {
                            m_TT.Foreground = new SolidColorBrush(Colors.White);
                        }
                    }

                    if (FontClass.IsLocal || FontClass.FontSource != null)
                    {

                        m_TT.FontSource = FontClass.FontSource;
                        if (FontClass.FontSource == null)
                        {
                            m_TT.FontFamily = new FontFamily(FontClass.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                        }
                        else
                        {
                            m_TT.FontFamily = new FontFamily(FontClass.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                        }
                    }
                    else
                    {
                        m_TT.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                        m_TT.FontSource = null;
                    }
                }
                else
                {
                    m_TT.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                    m_TT.FontSource = null;
                }

                // Err is shown exactly when IsLocal is false, the same rule IsLocalPropertyChanged
                // uses.
                if (!IsLocal)
                {
                    _errImage.Visibility = Visibility.Visible;
                }
                else
                {
                    _errImage.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
