/*
 * Dialog whose OK and Cancel buttons close it by setting DialogResult to true or false, letting
 * the opener tell an accepted edit from a cancelled one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SetCustomerWindow : FloatableWindow
    {
        public SetCustomerWindow()
        {
            InitializeComponent();
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {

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
