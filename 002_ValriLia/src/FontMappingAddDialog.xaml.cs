/*
 * Dialog for entering one font mapping by hand: a PostScript name plus a target font chosen
 * through FontManageWindow.PickFont, which fills txtMap. Add validates both fields, builds
 * ResultFontMapping and closes with true. Cancel closes with false and leaves ResultFontMapping
 * null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValriLia.ServerFontServiceReference;

namespace ValriLia
{
    /// <summary>“手工添加”对话框——新建一条字体映射。</summary>
    public partial class FontMappingAddDialog : FloatableWindow
    {
        /// <summary>对话框结果为 true 后的映射。</summary>
        public FontMapping ResultFontMapping { get; private set; }

        public FontMappingAddDialog()
        {
            InitializeComponent();
        }

        private void pickFontBtn_Click(object sender, RoutedEventArgs e)
        {
            FontManageWindow.PickFont(txtMap, null);
        }

        private void addBtn_Click(object sender, RoutedEventArgs e)
        {
            string ps = txtPs.Text == null ? "" : txtPs.Text.Trim();
            string mp = txtMap.Text == null ? "" : txtMap.Text.Trim();
            // Both trimmed fields must be non-empty. Otherwise a hint appears in statusText and
            // the dialog stays open.
            if (ps.Length == 0 || mp.Length == 0)
            {
                statusText.Text = "请填写 PostScript 并选择映射目标。";
                return;
            }
            // IsChecked is a nullable bool, so both unchecked and indeterminate map to
            // IsSubstitute false.
            ResultFontMapping = new FontMapping { PostScript = ps, MappedFontId = mp, IsSubstitute = chkSub.IsChecked == true };
            DialogResult = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
