/*
 * A dialog window whose OK and Cancel buttons report the user's choice by setting DialogResult to
 * true or false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class CopyToChildWindow : FloatableWindow
    {
        public CopyToChildWindow()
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
