/*
 * Confirmation window for an order paid with points. The constructor shows or hides controls based
 * on marker texts in the check result, and sets the cancel button caption. Confirming attaches a
 * Closed handler, so that once the window has closed a payment window opens for a logged-in user.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace ValriLia
{
    public partial class OrderJFDialog : FloatableWindow
    {
        public OrderJFDialog(string orderedResource,string checkedResult,string canceltext)
        {
            InitializeComponent();          
            // When the result contains this marker, xf is hidden and the cc link to the points
            // help page is shown in its place.
            if (checkedResult.Contains("积分不足"))
            {
                this.xf.Visibility = System.Windows.Visibility.Collapsed;
                this.cc.Visibility = System.Windows.Visibility.Visible;

                cc.NavigateUri = new Uri("http://www.shop.example/Account/howgetjf");
            }
            // Either of these two markers reveals rw. This check is separate from the one above,
            // so both changes can apply together.
            if (checkedResult.Contains("任务")||checkedResult.Contains("过期"))
            {
                this.rw.Visibility = System.Windows.Visibility.Visible;
            }
            this.canc.Content = canceltext;

            t.Text = checkedResult;

           
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {

            DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The Closed handler is attached only here, so cancelling never leads to the payment
            // window.
            this.Closed += new EventHandler(OrderJFDialog_Closed);
            DialogResult = true;
           
        }


        void OrderJFDialog_Closed(object sender, EventArgs e)
        {
            string temp = HttpUtility.UrlEncode(WebContext.Current.User.Name);

            //没登陆不充值
            if (temp == null || temp == "")
            {
                return;
            }
            else
            {
                // This runs from the Closed handler, so the payment window appears only after this
                // dialog is gone.
                LoginUI.PayWindow pw = new LoginUI.PayWindow("QTTQ");
                pw.ShowDialog();
            }

        }
    }
}
