/*
 * Plain confirmation window with no setup beyond its markup: OK sets DialogResult to true and
 * Cancel sets it to false, which closes the window and lets the caller read the choice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class OrderReturnDialog : FloatableWindow
    {

     
        public OrderReturnDialog()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {


            DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {

            DialogResult = true;
        }
    }
}
