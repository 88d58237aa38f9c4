/*
 * A dialog that asks how dropped files are handled, with an open option and an insert option, plus
 * a page size panel that is kept only when istbf is false. The constructor disables one option
 * when AddFileOpStatus allows only the other. OKButton_Click requires a choice and converts the
 * size to pixels before closing with a true DialogResult.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class DropConfirm : FloatableWindow
    {
        public DropConfirm(bool istbf, double currentpagewidth, double currentpageheight, AddFileOpStatus FileOPType = AddFileOpStatus.Multi)
        {
            InitializeComponent();
            // Any other status, such as Multi, leaves both options enabled.
            if (FileOPType == AddFileOpStatus.OnlyAddPaper)
            {
                insert.IsEnabled = false;
                open.IsChecked = true;
            }
            else if (FileOPType == AddFileOpStatus.OnlyInsert)
            {
                open.IsEnabled = false;
                insert.IsChecked = true;
            }

            if (!istbf)
            {
                open.Content = "从这些图片新建页面";
                widthnum.Value = currentpagewidth;
                heightnum.Value = currentpageheight;
                insert.Content = "在页面中插入图片";
            }
            else
            {
                // When istbf is true the size panel is taken out of the layout, and the page size
                // arguments are not applied.
                LayoutRoot.Children.Remove(Fixsizepanel);
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (open.IsChecked == false && insert.IsChecked == false)
            {
                MessageBox.Show("请选择操作类型");
                return;
            }
            // Any unit other than px is passed through GlobalConfig.MMTOPX with dpinum's value,
            // and the result is written back in place, so the caller reads pixel sizes from
            // widthnum and heightnum.
            if (DWCBX1.SelectedValue.ToString() != "px")
            {
                widthnum.Value = GlobalConfig.MMTOPX(dpinum.Value, widthnum.Value);
                heightnum.Value = GlobalConfig.MMTOPX(dpinum.Value, heightnum.Value);
            }
            this.DialogResult = true;
        }
    }
}
