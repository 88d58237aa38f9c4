using System;
using System.Windows;
using System.Windows.Controls;

namespace ValriLia.Views
{
    /// <summary>
    /// Names a font before it is added to the user's fonts: its DataContext is the FontClass,
    /// whose name (FontName) and short name (SubFontName, at most 8 characters) can be changed
    /// here, with a sample drawn in the font. OK writes them back and closes with true.
    /// </summary>
    public partial class FontEditor : FloatableWindow
    {
        public FontEditor()
        {
            InitializeComponent();
        }

        /// <summary>The caller sets DataContext after construction, so the fields are filled on opening.</summary>
        protected override void OnOpened()
        {
            FontClass font = DataContext as FontClass;
            if (font != null)
            {
                FontNameBox.Text = font.FontName ?? "";
                SubFontNameBox.Text = font.SubFontName ?? "";
                if (font.FontSource != null)
                {
                    Preview.FontSource = font.FontSource;
                }
                if (!string.IsNullOrEmpty(font.FontFamily))
                {
                    Preview.FontFamily = new System.Windows.Media.FontFamily(font.FontFamily);
                }
            }
            base.OnOpened();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            FontClass font = DataContext as FontClass;
            string name = FontNameBox.Text.Trim();
            if (name == "")
            {
                MessageBox.Show("请输入字体名称!");
                return;
            }
            if (font != null)
            {
                font.FontName = name;
                string sub = SubFontNameBox.Text.Trim();
                font.SubFontName = sub.Substring(0, Math.Min(8, sub.Length));
            }
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
