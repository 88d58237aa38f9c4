/*
 * Shows a dialog whose only code-behind action is closing it from its button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class ReplaceTextDialog : FloatableWindow
    {
        public ReplaceTextDialog()
        {
            //总控件
            InitializeComponent();

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
