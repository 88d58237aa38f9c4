/*
 * Shows a product's id and title, and records which action the user picked in Action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValriLia.Web.Models;
using ValriLia.Web.Services;

namespace ValriLia
{
    public partial class ProductInfoDialog : FloatableWindow
    {
        public ProductInfoAction Action { get; private set; }
        public ProductInfoDialog(Product product)
        {
            InitializeComponent();
            idtext.Text = "模板id：" + product.ID.ToString();
            titletext.Text = "模板标题：" + product.Title;
        }

       

        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Action is set before DialogResult, so the caller can read it as soon as the dialog
            // closes with a true result.
            Action = ProductInfoAction.ReloadMold;
            this.DialogResult = true;
        }
    }
}
