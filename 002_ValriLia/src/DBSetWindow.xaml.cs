/*
 * Dialog window whose only logic closes it with DialogResult true when its OK button is clicked;
 * its layout comes from the XAML part.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class DBSetWindow : FloatableWindow
    {
        public DBSetWindow()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
