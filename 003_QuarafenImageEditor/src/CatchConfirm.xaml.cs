/*
 * Modal yes/no dialog: OK closes it with DialogResult true and Cancel with false, for the caller
 * to read once it closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Quarafen.ImageEditor
{
    public partial class CatchConfirm : ChildWindow
    {
        public CatchConfirm()
        {
            InitializeComponent();
        }



        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
