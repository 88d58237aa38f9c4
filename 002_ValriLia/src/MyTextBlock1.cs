/*
 * Shows only the first character of Text in the template's "TT" TextBlock, or the first two when
 * that character is above 40000, using the font described by FontClass. The property callbacks do
 * nothing until OnApplyTemplate has found the part. updatVisual then applies the current Text and
 * font once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public class MyTextBlock1 : Control
    {
        public MyTextBlock1()
        {
            this.DefaultStyleKey = typeof(MyTextBlock1);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // updatVisual returns without touching the font while Text is null. A FontClass set
            // before the template applies then stays unapplied until FontClass changes again.
            this.m_TT = this.GetTemplateChild("TT") as TextBlock;
            updatVisual();
        }

        public FontClass FontClass
        {
            get { return (FontClass)GetValue(FontClassProperty); }
            set { SetValue(FontClassProperty, value); }
        }
        public static DependencyProperty FontClassProperty =
           DependencyProperty.Register("FontClass", typeof(FontClass), typeof(MyTextBlock1), new PropertyMetadata(new PropertyChangedCallback(FontClassPropertyChanged)));
        private static void FontClassPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock1 mTT = d as MyTextBlock1;
            if (mTT.m_TT == null)
                return;
            if (e.NewValue != null)
            {
                mTT.setfontclass();
            }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MyTextBlock1), new PropertyMetadata(new PropertyChangedCallback(TextPropertyChanged)));
        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBlock1 TT = d as MyTextBlock1;
            if (TT.m_TT == null)
                return;
            // Null shows "b". Otherwise the value is trimmed and an empty result shows "a". A
            // first char above 40000 shows the first two chars, or "a" if it is alone. Example: "
            // xyz" shows "x".
            if (e.NewValue == null)
            {
                TT.m_TT.Text = "b";
                return;
            }
            string tp = ((string)e.NewValue).Trim();
            char a = tp.Length > 0 ? tp[0] : 'a';
            if (a > 40000)
            {
                if (tp.Length > 1)
                {
                    TT.m_TT.Text = tp.Substring(0, 2);
                    return;
                }
                a = 'a';
            }
            TT.m_TT.Text = a.ToString();
        }

        TextBlock m_TT;
      
        /// <summary>
        /// 设置文本屬性
        /// </summary>
        private void setfontclass()
        {
            // Reached only from the FontClass callback. Every case sets the family on
            // m_TT.
            if (m_TT == null)
                return;
            if (FontClass != null)
            {
                if (FontClass.IsLocal == true)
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
                    return;
                }
            }
            else
            {
                m_TT.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                m_TT.FontSource = null;
            }
        }

        /// <summary>
        /// Unlike TextPropertyChanged, Text is not trimmed here, and a first char above 40000
        /// always becomes "a". The same Text can therefore render differently before and after its
        /// first change.
        /// </summary>
        private void updatVisual()
        {
            if (m_TT == null||Text==null)
                return;
            char a = Text.Length > 0 ? Text[0] : 'a';
            if (a > 40000)
            {
                a = 'a';
            }
            m_TT.Text = a.ToString();

            // FontSource is set only for a local FontClass and otherwise keeps its current value.
            // setfontclass, by contrast, gives non-local fonts the default family and a null
            // source.
            if (FontClass != null)
            {
                if (FontClass.IsLocal == true)
                    m_TT.FontSource = FontClass.FontSource;
                m_TT.FontFamily = new FontFamily(FontClass.FontFamily + "," + GlobalConfig.DefaultFontFamily);
            }
            else
            {
                m_TT.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                m_TT.FontSource = null;
            }
        }
    }
}
