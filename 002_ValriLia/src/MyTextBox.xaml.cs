/*
 * A text box control for an editable text layer that applies the font described by its FontClass
 * dependency property and pushes typed text into the TextContainer set as its DataContext. Font
 * changes go through FontClassPropertyChanged to setfontclass, which picks a local font, a local
 * font from the same group, or the default font, and sets matching padding. Text changes are
 * forwarded only while the box has focus, after the container's character limit is enforced and
 * tabs are expanded. A context menu is created for the inner box on Loaded and released on
 * Unloaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class MyTextBox : UserControl
    {
        public static DependencyProperty FontClassProperty = DependencyProperty.Register("FontClass", typeof(FontClass), typeof(MyTextBox), new PropertyMetadata(new PropertyChangedCallback(FontClassPropertyChanged)));
        public FontClass FontClass
        {
            get { return (FontClass)GetValue(FontClassProperty); }
            set { SetValue(FontClassProperty, value); }
        }
        /// <summary>
        /// True only between GotFocus and LostFocus, so text set from outside while the box is
        /// unfocused is not sent back to the container.
        /// </summary>
        bool isediting;

        public MyTextBox()
        {
            InitializeComponent();
           
            Loaded += new RoutedEventHandler(TextPropertyPanel_Loaded);
            this.Unloaded += new RoutedEventHandler(TextPropertyPanel_Unloaded);

        }

        void TextPropertyPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            CreatMenuForTextBox.releaseMenu();
        }

        private static void FontClassPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MyTextBox textPropertyPanel = d as MyTextBox;
            // Runs setfontclass only when the inner box exists and the new value is not null;
            // setting FontClass to null leaves the current font and padding in place.
            if (textPropertyPanel.TextWords != null && e.NewValue != null)
            {
                textPropertyPanel.setfontclass();
            }
        }

        void setfontclass()
        {
            if (FontClass != null)
            {
                if (FontClass.IsLocal)
                {
                    TextWords.FontSource = FontClass.FontSource;
                    TextWords.FontFamily = new FontFamily(FontClass.FontFamily+","+GlobalConfig.DefaultFontFamily);
                    // Padding grows with the font's Width and Height and never goes negative; for
                    // example Width 60 gives (40 + 60) * 0.126 = 12.6, while Width -50 gives
                    // -1.26, which is clamped to 0.
                    double left = Math.Max((40 + FontClass.Width) * 0.126, 0);
                    double top = Math.Max((10 + FontClass.Height) * 0.126, 0);
                    Thickness tt = new Thickness(left,top,3.6126,0);
                    TextWords.Padding = tt;
                }
                else
                {
                    if (FontClass.FontGroup > 1)
                    {
                        // For a non-local font in a group above 1, a local font of the same group
                        // whose FontFamily differs from this font's ID is used instead, but the
                        // padding still comes from this font's Width and Height.
                        var subClass = MoldViewModel.Fonts.FirstOrDefault(p => p.IsLocal && p.FontGroup == FontClass.FontGroup && p.FontFamily != FontClass.ID);
                        if (subClass != null)
                        {
                            TextWords.FontFamily = new FontFamily(subClass.FontFamily + "," + GlobalConfig.DefaultFontFamily);
                            TextWords.FontSource = subClass.FontSource;
                            double left = Math.Max((40 + FontClass.Width) * 0.126, 0);
                            double top = Math.Max((10 + FontClass.Height) * 0.126, 0);
                            Thickness tt = new Thickness(left, top,3.6126, 0);
                            TextWords.Padding = tt;
                        }
                        else
                        {
                            // With no such substitute, the default family with fixed padding and
                            // no font source is used, as for ungrouped fonts.
                            TextWords.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                            TextWords.Padding = new Thickness(3.9060,7.308,3.6126,0);
                            TextWords.FontSource = null;
                        }
                    }
                    else
                    {
                        TextWords.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                        TextWords.Padding = new Thickness(3.9060, 7.308, 3.6126, 0);
                        TextWords.FontSource = null;
                    }
                }
            }
            else
            {
                TextWords.FontFamily = new FontFamily(GlobalConfig.DefaultFontFamily);
                TextWords.Padding = new Thickness(3.9060, 7.308, 3.6126, 0);
                TextWords.FontSource = null;
            }
        }
        void TextPropertyPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (TextWords != null)
            {
                CreatMenuForTextBox.creatMenu(TextWords, null);
            }
        }

        private void TextWords_LostFocus(object sender, RoutedEventArgs e)
        {
            isediting = false;
            UndoManager.isMerge = false;
        }

        private void TextWords_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!isediting)
            {
                return;
            }
            TextContainer tt = this.DataContext as TextContainer;
            if (tt == null)
            {
                return;
            }
            // The limit applies only to fixed-size containers while IseditingFolder is collapsed;
            // longer text is cut back to TextCount characters in the container and the change is
            // not forwarded.
            if (tt.IsFixSize && MainPage.viewModel.IseditingFolder == Visibility.Collapsed)
            {
                if (Helps.Count(TextWords.Text) > tt.TextCount)
                {
                    tt.Text = TextWords.Text.Substring(0, tt.TextCount);
                    MessageBox.Show("设计师约束了字符的个数为" + tt.TextCount + "个，如果您需要更多的字符，请编辑图层组");
                    return;
                }
            }
            // Tabs become four spaces; when any were found, the expanded text is written to the
            // container and this call returns without calling updateText.
            string s = TextWords.Text.Replace("\t", "    ");
            if (s != TextWords.Text)
            {
                tt.Text = s;
                return;
            }
            tt.updateText(s);

        }

        private void TextWords_GotFocus(object sender, RoutedEventArgs e)
        {
            isediting = true;
        }
    }
}
