/*
 * Lists the current user's resource shares through a data source bound to one
 * ResourceDomainContext and lets the user add, edit or delete them. Adding asks for a user name in
 * AddFriendNameWindow, reuses an already loaded share for that name or builds a new one, and hands
 * it to ShareSetWindow. Edits from the list go straight to ShareSetWindow. When that window
 * closes, ssw_Closed either submits the context or rejects its changes, and Releasereturn reports
 * the outcome and reloads the list on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ServiceModel.DomainServices.Client;
using ValriLia.Web.Models;
using ValriLia.Web.Services;

namespace ValriLia
{
    public partial class MyShareDialog : FloatableWindow
    {
        /// <summary>
        /// Shared by the data source, the busy indicator binding and every add, edit and delete, so
        /// all pending changes are submitted or rejected together.
        /// </summary>
        public ResourceDomainContext context;
        public MyShareDialog()
        {
            InitializeComponent();
            context = new ResourceDomainContext();
            FridendsDataSource4.DomainContext = context;
            Loaded += new RoutedEventHandler(MyShareDialog_Loaded);
        }

        void MyShareDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself, so the busy-indicator binding to the context's
            // IsLoading is created only on the first Loaded.
            Loaded -= new RoutedEventHandler(MyShareDialog_Loaded);
            Binding b = new Binding();
            b.Path = new PropertyPath("IsLoading");
            b.Source = context;
            loader.SetBinding(BusyIndicator.IsBusyProperty, b);
        }

        private void getFriends_LoadedData(object sender, LoadedDataEventArgs e)
        {

        }

        private void AddFriendClick(object sender, RoutedEventArgs e)
        {
            AddFriendNameWindow af = new AddFriendNameWindow();
            af.Closed += new EventHandler(af_Closed);
            af.ShowDialog();
        }

        void af_Closed(object sender, EventArgs e)
        {
            AddFriendNameWindow af = sender as AddFriendNameWindow;
            af.Closed -= new EventHandler(af_Closed);
            if (af.DialogResult == true && af.DialogResult.HasValue)
            {
                // The name is trimmed before matching, and only shares already loaded into the
                // context are searched; for example " abc " finds a loaded share whose ToUserName
                // is "abc".
                var item = context.UsersResourceShares.FirstOrDefault(p => p.ToUserName == af.ctext.Text.Trim());
                if (item == null)
                {
                    item = new UsersResourceShare();
                    item.ToUserName = af.ctext.Text.Trim();
                    item.IsShareMold = true;
                    item.IsShareResource = true;
                }

                ShareSetWindow ssw = new ShareSetWindow(item);
                ssw.Closed += new EventHandler(ssw_Closed);
                ssw.ShowDialog();
                
            }
        }

        void ssw_Closed(object sender, EventArgs e)
        {
            ShareSetWindow ssw = sender as ShareSetWindow;
            ssw.Closed -= new EventHandler(ssw_Closed);
            if (ssw.DialogResult == true && ssw.DialogResult.HasValue)
            {
                UsersResourceShare model = ssw.DataContext as UsersResourceShare;
                // The owner is set to the signed-in user on every confirmed save, and the share is
                // added only if the entity set does not already hold it.
                model.UserName = WebContext.Current.User.Name;
                if (!context.UsersResourceShares.Contains(model))
                {
                    context.UsersResourceShares.Add(model);
                }
                context.SubmitChanges(Releasereturn, model);
            }
            else {
                // Cancelling discards all pending changes in the context, not just those of this
                // share.
                context.RejectChanges();
            }
        }

        private void Releasereturn(SubmitOperation lo)
        {
            if (lo.Error != null)
            {
                context.RejectChanges();
                string s = lo.Error.Message.Replace("Submit operation failed. ", "操作失败\r\n");
                MessageBox.Show(s);
                // Marking the error handled keeps the failed submit from being raised as an
                // unhandled exception once RejectChanges has undone the pending changes.
                lo.MarkErrorAsHandled(); 
            }
            else
            {
                FridendsDataSource4.Load();
                MessageBox.Show("操作成功！");
            }
           
        }

        /// <summary>
        /// 编辑分享
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            UsersResourceShare item = b.Tag as UsersResourceShare;

            ShareSetWindow ssw = new ShareSetWindow(item);
            ssw.Closed += new EventHandler(ssw_Closed);
            ssw.ShowDialog();
        }

        /// <summary>
        /// 删除分享
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Button d = sender as Button;
            if(MessageBox.Show("是否删除分享?","删除确认",MessageBoxButton.OKCancel)== MessageBoxResult.OK)
            {
                // The button's Tag holds the share to delete; removal is submitted at once and
                // reported by Releasereturn like a save.
                UsersResourceShare item = d.Tag as UsersResourceShare;

                context.UsersResourceShares.Remove(item);
                context.SubmitChanges(Releasereturn,item);
            }
        }
    }
}
