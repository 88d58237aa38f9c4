/*
 * Confirmation child window that closes with DialogResult true only when the line mode or the fill
 * mode is checked, and the caller then reads the mode from those controls.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace ValriLia
{
    public partial class FillConfirmWindow : ChildWindow
    {
        public FillConfirmWindow()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // If neither mode is checked, a message asks the user to choose one and the window
            // stays open.
            if (!(linemode.IsChecked.GetValueOrDefault() && linemode.IsChecked.HasValue))
            {
                if (!(fillmode.IsChecked.GetValueOrDefault() && fillmode.IsChecked.HasValue))
                {
                    MessageBox.Show("您必须选择一种填充模式！");
                    return;
                }

            }
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
