/*
 * Lists shares through FridendsDataSource4, which runs on a ResourceDomainContext, and lets the
 * user flip a share between accepted and refused. Once the dialog has loaded, the busy indicator
 * is bound to the context's IsLoading. Each flip is submitted at once; on failure the context's
 * pending changes are rolled back and the error shown, and on success the list is reloaded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Resources;
using Quarafen.ImageEditor;
using System.Windows.Browser;
using System.IO;
using ValriLia;
using ValriLia.Web.Services;
using FirstLook.ServiceModel.DomainServices.Client.Security;
using ValriLia.Web.Models;
namespace ValriLia
{
    public partial class ShareToMeDialog : FloatableWindow
    {
        public ResourceDomainContext context;
        public ShareToMeDialog()
        {
            InitializeComponent();
            context = new ResourceDomainContext();
            FridendsDataSource4.DomainContext = context;
            Loaded += ShareToMeDialog_Loaded;
        }

        void ShareToMeDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooked so the busy binding is created only once.
            Loaded -= ShareToMeDialog_Loaded;
            Binding _box_IsBusyBinding = new Binding();
            _box_IsBusyBinding.Path = new PropertyPath("IsLoading");
            _box_IsBusyBinding.Source = context;
            loader.SetBinding(BusyIndicator.IsBusyProperty, _box_IsBusyBinding);
        }

        private void getFriends_LoadedData(object sender, LoadedDataEventArgs e)
        {
        }

        void Releasereturn(SubmitOperation lo)
        {
            if (lo.Error != null)
            {
                // Rolls back the pending change, which undoes the IsRefused flip made in
                // DeleteButton_Click.
                context.RejectChanges();
                // Swaps the library's English prefix for a local one and keeps the rest of the
                // error text.
                string msg = lo.Error.Message.Replace("Submit operation failed. ", "操作失败\r\n");
                MessageBox.Show(msg);
                // Marking the error as handled keeps the failed submit from being raised as an
                // unhandled exception.
                lo.MarkErrorAsHandled();
            }
            else
            {
                FridendsDataSource4.Load();
                MessageBox.Show("操作成功！");
            }
        }
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The button's Tag holds the share row for its line in the list.
            UsersResourceShare user = btn.Tag as UsersResourceShare;

            // The prompt offers the opposite of the current state: a refused share offers to
            // accept, otherwise to refuse.
            if (MessageBox.Show(string.Format("是否{0}分享?", user.IsRefused ? "接受" : "拒绝"), "操作确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                user.IsRefused = !user.IsRefused;
                // Submits every pending change in the context, with the share passed as user
                // state.
                context.SubmitChanges(Releasereturn, user);
            }
        }
    }
}
