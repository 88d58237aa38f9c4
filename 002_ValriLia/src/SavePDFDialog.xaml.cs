/*
 * Collects PDF save options and closes with true or false; a custom page range is checked before
 * it is accepted.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class SavePDFDialog : FloatableWindow
    {
        int pcount = 1;
        public SavePDFDialog(int pagecount,bool iscursetext)
        {
            InitializeComponent();
            pcount = pagecount;
            // The page-range area appears only when there is more than one page.
            DSPAGE.Visibility = pagecount> 1 ? Visibility.Visible : Visibility.Collapsed;
            if (iscursetext) {
                cursetext.IsChecked = true;
                notcursetext.IsChecked = false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (savecustomerpage.IsChecked == true)
            {
                // Full-width commas become ASCII commas and spaces are removed, so "1 - 3，5"
                // becomes "1-3,5".
                var array = pgs.Text.Trim().Replace("，",",").Replace(" ", "").Replace("  ", "");

                if (array == "")
                {
                    MessageBox.Show("请填写页面范围");
                    return;
                }
                // Accepts numbers joined by hyphens or commas but rejects a chain of two hyphens:
                // "1-3,5" passes, while "1-2-3" and "1,,2" fail.
                if(!Regex.IsMatch(array, @"^(?!([ \d]*-){2})\d+(?: *[-,] *\d+)*$"))
                {
                    MessageBox.Show("请正确填写页面范围");
                    return;
                }
                DialogResult = true;
            }
            else {
                DialogResult = true; 
            }
        }

        private void pgs_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the range box selects the custom-page option.
            savecustomerpage.IsChecked = true;
        }
    }

}
