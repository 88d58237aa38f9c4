/*
 * Help dialog that calls Helps.openInternatset as soon as its markup is loaded. Its single Cancel
 * handler closes it by setting DialogResult to false.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Windows;
using System.Security.Cryptography;
using System.Windows.Threading;
namespace ValriLia.LoginUI
{
    public partial class NetCheckHelp1
    {


        public NetCheckHelp1()
        {
            InitializeComponent();
            Helps.openInternatset();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
