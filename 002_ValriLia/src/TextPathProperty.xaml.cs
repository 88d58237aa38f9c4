/*
 * Text editor panel for a PathTextContainer that enforces its character limit on each key release
 * and then pushes the text to its binding source.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Data;

namespace ValriLia
{
    public partial class TextPathProperty : UserControl
    {
        public TextPathProperty()
        {
            this.InitializeComponent();
        }

        private void TextWords_KeyUp(object sender, KeyEventArgs e)
        {
            PathTextContainer container = this.DataContext as PathTextContainer;
            // The limit applies only to fixed-size containers while IseditingFolder is Collapsed;
            // e.g. with TextCount 4 and a Helps.Count above 4, the text is cut to its first 4
            // characters and a message is shown.
            if (container.IsFixSize && MainPage.viewModel.IseditingFolder == System.Windows.Visibility.Collapsed && Helps.Count(this.TextWords.Text) > container.TextCount)
            {
                this.TextWords.Text = this.TextWords.Text.Substring(0, container.TextCount);
                MessageBox.Show("设计师约束了字符的个数为" + container.TextCount + "个，如果您需要更多的字符，请编辑图层组");
            }
            BindingExpression exe = TextWords.GetBindingExpression(TextBox.TextProperty);
            if (exe != null)
            {
                exe.UpdateSource();
            }
        }
    }
}
