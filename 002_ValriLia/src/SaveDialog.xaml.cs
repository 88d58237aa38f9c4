/*
 * Save confirmation window that shows the given result text in info and reports the user's choice
 * through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace ValriLia
{
    public partial class SaveDialog : FloatableWindow
    {


        public SaveDialog(string result)
        {
            InitializeComponent();
            
            info.Text = result;
           
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
           
            DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Checking gif also confirms the dialog and closes it with DialogResult true, the same as
        /// OK.
        /// </summary>
        private void gif_Checked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

      

    }
}
