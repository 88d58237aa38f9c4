/*
 * Modal order confirmation window that shows the check result and points its cc link at a payment
 * page built from the ordered resource id and the resource-only flag; the buttons just set
 * DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class OrderDialog : FloatableWindow
    {


        public OrderDialog(string orderedResource,string checkedResult,string canceltext,bool resourceonly)
        {
            InitializeComponent();
            t.Text = checkedResult;       
            // The resource id and flag are concatenated into the query string, and the bool is
            // written as True or False.
            cc.NavigateUri = new Uri("http://www.shop.example/Account/pay?id=" + orderedResource+"&isresource="+resourceonly);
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
