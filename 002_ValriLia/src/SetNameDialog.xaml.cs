/*
 * Asks for a file name and closes with a true result only when Helps.IsValidFilename accepts it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SetNameDialog : FloatableWindow
    {

        public SetNameDialog()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {

            // An invalid name leaves the dialog open with a message, so the user can correct it.
            if (Helps.IsValidFilename(filename.Text))
            {
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show("不合法的文件名！不能包含/\\:*?\"<>|或空");
            }
        }



    }
}
