/*
 * A settings menu for the ruler. It lets the user pick centimetres or pixels and toggle the grid
 * and reference lines, and clicking a label changes the control beside it.
 */
namespace ValriLia
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class rulermenu : UserControl
    {
        public rulermenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any unit other than "cm" selects pixels.
        /// </summary>
        public rulermenu(string selecteditem,bool isshowgrid,bool isshowRef):this()
        {
            if (selecteditem == "cm")
            {
                lm.IsChecked = true;
            }
            else
            {
                px.IsChecked = true;
            }
            this.ShowGridCheckbox.IsChecked = isshowgrid;
            this.ShowRefCheckBox.IsChecked = isshowRef;
        }
        private void lmtext_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            lm.IsChecked = true;
        }

        private void pxtext_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            px.IsChecked = true;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Negating a nullable bool leaves null as null, so an indeterminate checkbox stays
            // indeterminate.
            ShowGridCheckbox.IsChecked = !(ShowGridCheckbox.IsChecked);
        }

        private void ShowRefCheckBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowRefCheckBox.IsChecked = !(ShowRefCheckBox.IsChecked);
        }
    }
}
