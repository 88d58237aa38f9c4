/*
 * Asks whether to save all pages or a typed page range. It closes with a true result only when the
 * range passes the format check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;

namespace ValriLia
{
    public partial class SavePDFCMYKDialog : FloatableWindow
    {
        private int pcount = 1;


        public SavePDFCMYKDialog(int pagecount)
        {
            InitializeComponent();
            pcount = pagecount;
            // The range input is shown only when there is more than one page.
            DSPAGE.Visibility = pagecount > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (saveselectedpage.IsChecked == true)
            {
                // Full-width commas become ASCII commas and all spaces are removed, so "1， 3 - 5"
                // becomes "1,3-5".
                string s = pgs.Text.Trim().Replace("，", ",").Replace(" ", "").Replace("  ", "");
                if (s == "")
                {
                    MessageBox.Show("请填写页面范围");
                    return;
                }
                // A valid range is numbers joined by "-" or ",". The lookahead rejects a chain of
                // two hyphens with no comma between them. So "1,3-5" and "1-3,5-7" pass, and
                // "1-2-3", "1,,2" and "-3" fail. Page numbers are not checked against the page
                // count.
                if (Regex.IsMatch(s, @"^(?!([ \d]*-){2})\d+(?: *[-,] *\d+)*$"))
                {
                    this.DialogResult = true;
                }
                else
                {
                    MessageBox.Show("请正确填写页面范围");
                }
            }
            else
            {
                this.DialogResult = true;
            }
        }





        /// <summary>
        /// Clicking into the range box selects the page-range option by itself.
        /// </summary>
        private void pgs_GotFocus(object sender, RoutedEventArgs e)
        {
            saveselectedpage.IsChecked = true;
        }




    }
}
