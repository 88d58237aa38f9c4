/*
 * A dialog that closes with DialogResult true on OK or when the gif option is checked, and false
 * on Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SaveClipDialog : System.Windows.Controls.FloatableWindow
    {
        public SaveClipDialog(string result)
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Checking gif closes the dialog at once, with the same result as OK.
        /// </summary>
        private void gif_Checked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
