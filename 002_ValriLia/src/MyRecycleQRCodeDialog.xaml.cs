/*
 * Shows a paged list of deleted QR-code records fetched from /Scan/GetAllScanDelList on the host
 * that served the app, and lets the user restore or clear each one. The constructor starts the
 * download, and its callback fills userScans and calls bindingdatamenu. Every later change goes
 * through that same method: the paging buttons move currentpage, and the restore and clear
 * handlers post to /Scan/DelScan with different status values. On success those handlers drop the
 * item from userScans locally instead of fetching the list again. After a restore the user may
 * open the record in an external editor, using a ticket from /Scan/GetScanEditInfo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices.Automation;
using GeneralInterFace;
using System.Windows.Automation.Peers;
using System.Windows.Browser;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Dynamic;
using System.Runtime.Serialization.Json;

namespace ValriLia
{
    public partial class MyRecycleQRCodeDialog : FloatableWindow,IQROP
    {
        public int InsertQRCodeID { get ; set ; }

        public string InsertQRCodeGUID { get ; set ;}
        public string InsertQRCodeTitle { get ; set ;}
        public QRcodeDialogOp OP { get ; set ; }

        #region Menu 分页
        /// <summary>
        /// Page size; with 33 records the list has 3 pages (16, 16, 1).
        /// </summary>
        private const int perpagecount = 16; //每页数量
        /// <summary>
        /// Null until the constructor's download succeeds; bindingdatamenu returns early while it
        /// is null, so paging clicks before then change currentpage but show nothing.
        /// </summary>
        private List<scanClass> userScans;
        /// <summary>
        /// One-based; the slice shown starts at perpagecount * (currentpage - 1).
        /// </summary>
        private int currentpage = 1; //当前页数
        /// <summary>
        /// Recomputed from userScans on each bindingdatamenu call, and read by lastButton_Click.
        /// </summary>
        private int total = 0; //总数量
        #endregion

        #region 请求参数

        /// <summary>
        /// Holds the host name only, since Uri.Host has no scheme or port; each request URL is
        /// built by prefixing a scheme and appending a path.
        /// </summary>
        private string htmlurl = "";        
        #endregion

        public MyRecycleQRCodeDialog()
        {
            InitializeComponent();
            #region 获取二维码数据
            string para = "";
            htmlurl = Application.Current.Host.Source.Host;            

            // The list request is sent with an empty parameter string.
            ApiDownloader downloader = new ApiDownloader("http://"+ htmlurl + "/Scan/GetAllScanDelList", para);
            // The handler runs when the download finishes, so it is attached before Start is
            // called.
            downloader.downloadCompleted += (ss, ee) =>
            {
                if (ee.Error == null)
                {

                    var re = Helps.GetOjectFromJson<WebApiCallBack<List<scanClass>>>(null, ee.Result);
                    // A false status means the server answered but refused; its msg is carried
                    // into the exception text.
                    if (re.status)
                    {
                        userScans = re.data;
                        bindingdatamenu();// 请求完菜单后绑定菜单数据
                    }
                    else
                    {
                        // The dialog is closed before the throw, so it does not stay open with an
                        // empty list; the exception then leaves the callback unhandled here.
                        Close();
                        throw new Exception("请求二维码数据,"+re.msg);
                    }
                }
                else
                {
                    Close();
                    throw new Exception("请求二维码数据失败,"+ee.Error.Message);
                }
            };
            downloader.Start(false);
            #endregion

        }

        /// <summary>
        /// Closes with DialogResult false and leaves OP untouched.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Restores a deleted record by posting its id with status Normal to /Scan/DelScan; on
        /// success it offers to open the record for editing.
        /// </summary>
        private void ReliveButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("是否还原该项?", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The clicked row button's Tag is expected to hold the scanClass that the row
                // shows.
                var a = sender as Button;
                scanClass sc = a.Tag as scanClass;
                int id = sc.id;
                string para = "id=" + id;
                // The enum is sent as its integer value, e.g. "id=42&status=" followed by that
                // number.
                para = para + "&status=" + (int)scanClassStatus.Normal;
                ApiDownloader delbook = new ApiDownloader("http://" + htmlurl + "/Scan/DelScan", para);
                delbook.downloadCompleted += (ss, ee) =>
                {
                    if (ee.Error == null)
                    {
                        var info = Helps.GetOjectFromJson<OpFeedback>(null, ee.Result);

                        if (info.status)
                        {
                            #region 还原成功,提示是否编辑
                            // Removing the item locally keeps the list in step with the server
                            // without a second list request; rebinding recomputes the page counts.
                            userScans.Remove(sc);
                            bindingdatamenu();

                            if(MessageBox.Show("还原成功，是否编辑?","",MessageBoxButton.OKCancel)==MessageBoxResult.OK)
                            {
                                string qrpara = "id=" + id;
                                ApiDownloader downloader = new ApiDownloader(Application.Current.Host.Source.Scheme + "://" + htmlurl + "/Scan/GetScanEditInfo", qrpara);
                                downloader.downloadCompleted += (downloadsender, downloadargs) =>
                                {
                                    if (downloadargs.Error == null)
                                    {
                                        var qrres = Helps.GetOjectFromJson<WebApiCallBack<editScanFeedback>>(null, downloadargs.Result);
                                        if (qrres.status)
                                        {
                                            #region 启动浏览器编辑二维码
                                            // The ticket from GetScanEditInfo goes into the editor
                                            // URL beside the id.
                                            var ticket = qrres.data.login_ticket;
                                            // Shell.Application is a COM object, so
                                            // AutomationFactory.CreateObject needs Silverlight's
                                            // COM automation (elevated-trust out-of-browser);
                                            // ShellExecute opens the URL with the system's default
                                            // handler.
                                            dynamic ws = AutomationFactory.CreateObject("Shell.Application");
                                            ws.ShellExecute("https://editor.example/ScanEditor/HighEditor?id="+id+"&ticket="+ticket);
                                            // Closes this dialog once the editor has been
                                            // launched.
                                            DialogResult=false;
                                            #endregion
                                        }
                                        else
                                        {
                                            MessageBox.Show(qrres.msg);
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("编辑二维码失败,"+downloadargs.Error.Message);
                                    }
                                };
                                downloader.Start(false);
                            }
                            #endregion
                        }
                        else
                        {
                            MessageBox.Show(info.msg);
                        }
                    }
                    else
                    {
                        throw new Exception("还原二维码失败,"+ee.Error.Message);
                    }
                };
                delbook.Start(false);
            }
        }

        #region Menu 数据绑定并分页事件

        /// <summary>
        /// Recomputes paging state from userScans and rebinds the current page's slice to
        /// qrCodeCustom. ItemsSource is cleared at once, but the new slice is set only on a
        /// one-second DispatcherTimer tick, which also clears loader's busy flag. The timer stops
        /// itself on its first tick, so each call binds once. The label and button updates below
        /// run immediately, before that tick.
        /// </summary>
        private void bindingdatamenu() // 绑定菜单数据
        {
            if (userScans == null)
                return;
            //Check Pages 
            total = Helps.Count(userScans);
            // c is the exact page count as a fraction: 33 items give 2.0625 and 32 give 2.0.
            // nextButton stays enabled while currentpage is below c, so with 33 items page 2 can
            // advance and page 3 cannot.
            double c = (double)total / (double)perpagecount;

            this.qrCodeCustom.ItemsSource = null;

            DispatcherTimer t = new DispatcherTimer();
            t.Interval = TimeSpan.FromSeconds(1);
            t.Tick += (ss, ee) =>
            {
                t.Stop();
                // Skip/Take is lazy, so the slice is taken from userScans when the control
                // enumerates it; page 2 holds items 16 to 31.
                this.qrCodeCustom.ItemsSource = userScans.Skip(perpagecount * (currentpage - 1)).Take(perpagecount);
                loader.IsBusy = false;
            };
            t.Start();
            // DisPlay Pages Info
            itemsinfo.Text = string.Format("第{0}页/共{1}页", currentpage, total / (double)perpagecount > total / perpagecount ? total / perpagecount + 1 : total / perpagecount);
            firstButton.IsEnabled = currentpage != 1 ? true : false;
            // Last is disabled once this page reaches the end: on page 3 of 33 items, 48 >= 33;
            // with no items, 16 >= 0 disables it on page 1.
            lastButton.IsEnabled = currentpage * perpagecount >= total ? false : true;
            prevButton.IsEnabled = currentpage != 1 ? true : false;
            nextButton.IsEnabled = currentpage < c ? true : false;

        }

        private void firstButton_Click(object sender, RoutedEventArgs e)
        {
            this.currentpage = 1;
            bindingdatamenu();
        }

        private void prevButton_Click(object sender, RoutedEventArgs e)
        {
            // There is no lower bound here; prevButton is disabled on page 1 by bindingdatamenu.
            currentpage -= 1;
            bindingdatamenu();
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            // Likewise, this relies on nextButton being disabled once currentpage reaches the page
            // count.
            currentpage += 1;
            bindingdatamenu();
        }

        private void lastButton_Click(object sender, RoutedEventArgs e)
        {
            // Rounds total/16 up by hand: 33 gives 2.0625 > 2, so page 3; 32 gives 2.0, which is
            // not greater than 2, so page 2.
            this.currentpage = (total / (double)perpagecount) > total / perpagecount ? total / perpagecount + 1 : total / perpagecount;
            bindingdatamenu();
        }
        #endregion

        /// <summary>
        /// Sets OP to the rubbish dialog and closes with DialogResult true; OP carries which dialog
        /// to open next.
        /// </summary>
        private void RubbishButton_Click(object sender, RoutedEventArgs e)
        {
            OP = QRcodeDialogOp.OpenRubbishDialog;
            DialogResult=true;
        }

        private void ReturnButton_Click(object sender, RoutedEventArgs e)
        {
            OP = QRcodeDialogOp.OpenMyQrCodeDialog;
            DialogResult = true;
        }

        /// <summary>
        /// Sends the same request as ReliveButton_Click but with status Empty, and offers no edit
        /// afterwards.
        /// </summary>
        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("清理后该记录内容将找不回来，但是会保留ID，是否清理该项?", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                var a = sender as Button;
                scanClass sc = a.Tag as scanClass;
                int id = sc.id;
                string para = "id=" + id;
                para = para + "&status=" + (int)scanClassStatus.Empty;
                ApiDownloader delbook = new ApiDownloader("http://" + htmlurl + "/Scan/DelScan", para);
                delbook.downloadCompleted += (ss, ee) =>
                {
                    if (ee.Error == null)
                    {
                        var info = Helps.GetOjectFromJson<OpFeedback>(null, ee.Result);

                        if (info.status)
                        {
                            #region 请求完更新数据
                            if (info.status == true)
                            {
                                userScans.Remove(sc);
                                bindingdatamenu();
                            }
                            #endregion
                            // The server's msg is shown on success as well as on failure.
                            MessageBox.Show(info.msg);

                        }
                        else
                        {
                            MessageBox.Show(info.msg);
                        }
                    }
                    else
                    {
                        // Transport failures throw from the callback, whereas server-reported
                        // failures above only show a message.
                        throw new Exception("清理二维码失败,"+ee.Error.Message);
                    }
                };
                delbook.Start(false);
            }

        }
    }
}
