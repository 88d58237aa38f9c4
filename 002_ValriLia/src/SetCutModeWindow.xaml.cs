/*
 * A window that closes with DialogResult true when OK is clicked; it has no Cancel handler of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SetCutModeWindow : System.Windows.Controls.FloatableWindow
    {
        public SetCutModeWindow()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
