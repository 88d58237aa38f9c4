/*
 * Parameterless confirmation window whose OK and Cancel buttons close it by setting DialogResult
 * to true or false for the caller to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SaveResourceDialog : FloatableWindow
    {


        public SaveResourceDialog()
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
