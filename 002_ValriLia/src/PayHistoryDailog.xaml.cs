/*
 * Shows the signed-in user's account and a pay history list, with both data sources sharing one
 * PayHistoryDomainContext. The XAML data source gets the context, and its load handler reports
 * errors and clears the busy indicator. A second data source built in code runs the GetUserEXT
 * query. Its first entity fills in the user name, the expiry time and the points text. The button
 * closes this dialog and then opens a PayWindow modally.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValriLia.Views;
using ValriLia.Web.Models;
using ValriLia.Web.Services;
using ValriLia.LoginUI;

namespace ValriLia
{
    public partial class PayHistoryDialog : FloatableWindow
    {
        public object ResultFile;
        public ValriLia.Web.Services.PayHistoryDomainContext context;
        public PayHistoryDialog()
        {
            InitializeComponent();
            this.context = new ValriLia.Web.Services.PayHistoryDomainContext();
            productDomainDataSource.DomainContext = context;
            // This source exists only to load the user's UserEXT record. It shares the same
            // context as the history list.
            DomainDataSource pdds = new DomainDataSource();
            pdds.QueryName = "GetUserEXT";
            pdds.DomainContext = context;
            pdds.LoadedData += productDomainDataSource1_LoadedData;
            pdds.Load();
        }
        bool canload = true;
        void productDomainDataSource1_LoadedData(object sender, LoadedDataEventArgs e)
        {
            if (e.HasError)
            {
                MessageBox.Show("加载错误");
                e.MarkErrorAsHandled();

                return;
            }
            // Only the first returned entity is used. An empty result shows the same error message
            // as a failed load.
            var st = e.AllEntities.FirstOrDefault();
            if (st == null)
            {
                MessageBox.Show("加载错误");
                return;
            }
            // The name comes from the current WebContext user, not from the loaded entity.
            this.cc.Text = WebContext.Current.User.Name;
            this.ept.Text = "有效期:" + ((st as ValriLia.Web.Models.UserEXT).ExpiredTime).ToString() + " 剩余积分:" + ((st as ValriLia.Web.Models.UserEXT).Integral);

        }

        void productDomainDataSource_LoadedData(object sender, System.Windows.Controls.LoadedDataEventArgs e)
        {


            if (e.HasError)
            {
                MessageBox.Show(e.Error.Message);
                e.MarkErrorAsHandled();
            }

            // The busy indicator is cleared whether or not the load failed.
            loader.IsBusy = false;
        }

        private void PayHistoryDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= PayHistoryDialog_Loaded;
        }

        private void DataMenu1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            // Setting SelectedIndex to -1 below raises this handler again, and this guard ends
            // that second call. The list therefore never keeps a selection.
            if (listBox.SelectedIndex == -1)
            {
                return;
            }
            listBox.SelectedIndex = -1;
        }

        private void FileDataLoadedCallback(System.ServiceModel.DomainServices.Client.LoadOperation<Web.Models.FileData> lo)
        {
            if (lo.Error == null)
            {
                // A successful load closes the dialog with a true result. A failed load leaves the
                // dialog open.
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("加载失败！");
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes before the pay window opens, so the pay window is shown on its
            // own.
            Close();
            var payWindow = new ValriLia.LoginUI.PayWindow("QTTQ");
            payWindow.ShowDialog();
        }
    }

}
