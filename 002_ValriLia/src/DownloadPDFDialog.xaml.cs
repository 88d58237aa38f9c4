/*
 * Confirmation dialog that reports the user's choice through DialogResult: the OK button sets it
 * true and the Cancel button sets it false, which closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class DownloadPDFDialog : FloatableWindow
    {
        public DownloadPDFDialog()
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
    }

}
