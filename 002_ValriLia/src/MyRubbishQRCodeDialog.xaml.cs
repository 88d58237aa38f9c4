/*
 * Lists QR-code records fetched from /Scan/GetAllScanEmptyList, sixteen per page, and lets the
 * user bring one back. The constructor downloads the list into userScans and calls
 * bindingdatamenu, which redraws the current page and the button states after every change.
 * Reviving posts status Normal to /Scan/DelScan and removes the record locally. It can then launch
 * an external editor using a ticket from /Scan/GetScanEditInfo. The two return buttons set OP to
 * the recycle or main QR-code dialog and close with DialogResult true.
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
    public partial class MyRubbishQRCodeDialog : FloatableWindow,IQROP
    {
        public int InsertQRCodeID { get ; set ; }

        public string InsertQRCodeGUID { get ; set ;}
        public string InsertQRCodeTitle { get ; set ;}
        public QRcodeDialogOp OP { get ; set ; }

        #region Menu 分页
        /// <summary>
        /// Page size; 17 records make 2 pages, holding 16 and 1.
        /// </summary>
        private const int perpagecount = 16; //每页数量
        /// <summary>
        /// Filled only by a successful list download; while it is null, bindingdatamenu does
        /// nothing.
        /// </summary>
        private List<scanClass> userScans;
        /// <summary>
        /// One-based; page n shows items 16(n-1) through 16n-1.
        /// </summary>
        private int currentpage = 1; //当前页数
        /// <summary>
        /// Set from userScans in bindingdatamenu and read by lastButton_Click.
        /// </summary>
        private int total = 0; //总数量
        #endregion

        #region 请求参数

        /// <summary>
        /// Assigned in the constructor from the source URI's host, without scheme or port.
        /// </summary>
        private string htmlurl = "";        
        #endregion

        public MyRubbishQRCodeDialog()
        {
		
            InitializeComponent();
            #region 获取二维码数据
            string para = "";
            htmlurl = Application.Current.Host.Source.Host;            

            // This dialog's list comes from GetAllScanEmptyList, not from the deleted-list
            // endpoint used by the recycle dialog.
            ApiDownloader downloader = new ApiDownloader("http://"+ htmlurl + "/Scan/GetAllScanEmptyList", para);
            downloader.downloadCompleted += (ss, ee) =>
            {
                if (ee.Error == null)
                {

                    var re = Helps.GetOjectFromJson<WebApiCallBack<List<scanClass>>>(null, ee.Result);
                    // A false status closes the dialog and throws with the server's msg; a
                    // transport error below does the same with the error message.
                    if (re.status)
                    {
                        userScans = re.data;
                        bindingdatamenu();// 请求完菜单后绑定菜单数据
                    }
                    else
                    {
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
        /// Records in OP that the recycle dialog should follow, then closes with DialogResult true.
        /// </summary>
        private void ReturnMyRecycleButton_Click(object sender, RoutedEventArgs e)
        {
            OP = QRcodeDialogOp.OpenRecycleQrCodeDialog;
            DialogResult = true;
        }

        private void ReturnButton_Click(object sender, RoutedEventArgs e)
        {
            OP = QRcodeDialogOp.OpenMyQrCodeDialog;
            DialogResult = true;
        }

        /// <summary>
        /// Posts the record's id with status Normal; on success the record leaves this list and the
        /// user may open it in the editor.
        /// </summary>
        private void ReliveButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("是否复活该项?", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                var a = sender as Button;
                scanClass sc = a.Tag as scanClass;
                int id = sc.id;
                string para = "id=" + id;
                para = para + "&status=" + (int)scanClassStatus.Normal;
                ApiDownloader delbook = new ApiDownloader("http://" + htmlurl + "/Scan/DelScan", para);
                delbook.downloadCompleted += (ss, ee) =>
                {
                    if (ee.Error == null)
                    {
                        var info = Helps.GetOjectFromJson<OpFeedback>(null, ee.Result);

                        if (info.status)
                        {
                            #region 复活成功,提示是否编辑
                            // Removed locally, so the page count shrinks without another list
                            // request.
                            userScans.Remove(sc);
                            bindingdatamenu();

                            if (MessageBox.Show("复活成功，是否编辑?", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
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
                                            var ticket = qrres.data.login_ticket;
                                            // Needs COM automation, which Silverlight grants only
                                            // to elevated-trust out-of-browser apps; ShellExecute
                                            // hands the editor URL to the system's default
                                            // handler.
                                            dynamic ws = AutomationFactory.CreateObject("Shell.Application");
                                            ws.ShellExecute("https://editor.example/ScanEditor/HighEditor?id=" + id + "&ticket="+ticket);
                                            // Closes this dialog after launching the editor, with
                                            // OP unchanged.
                                            DialogResult = false;
                                            #endregion
                                        }
                                        else
                                        {
                                            MessageBox.Show(qrres.msg);
                                        }
                                    }
                                    else
                                    {
                                        // An error here is thrown from the nested callback, after
                                        // the revive itself has already succeeded on the server.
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
                        throw new Exception("复活二维码失败,"+ee.Error.Message);
                    }
                };
                delbook.Start(false);
            }
        }

        #region Menu 数据绑定并分页事件

        /// <summary>
        /// Clears qrCodeCustom at once; after a one-shot, one-second timer it binds the slice for
        /// currentpage and clears loader's busy flag. The paging buttons and the label are updated
        /// immediately from total.
        /// </summary>
        private void bindingdatamenu() // 绑定菜单数据
        {
            if (userScans == null)
                return;
            //Check Pages 
            total = Helps.Count(userScans);
            // Fractional page count: 17 records give 1.0625, so Next is enabled on page 1 and
            // disabled on page 2.
            double c = (double)total / (double)perpagecount;

            this.qrCodeCustom.ItemsSource = null;

            DispatcherTimer t = new DispatcherTimer();
            t.Interval = TimeSpan.FromSeconds(1);
            t.Tick += (ss, ee) =>
            {
                t.Stop();
                this.qrCodeCustom.ItemsSource = userScans.Skip(perpagecount * (currentpage - 1)).Take(perpagecount);
                loader.IsBusy = false;
            };
            t.Start();
            // DisPlay Pages Info
            itemsinfo.Text = string.Format("第{0}页/共{1}页", currentpage, total / (double)perpagecount > total / perpagecount ? total / perpagecount + 1 : total / perpagecount);
            firstButton.IsEnabled = currentpage != 1 ? true : false;
            // Disabled when this page covers the last record: on page 2 of 17, 32 >= 17.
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
            // Page 1 never drops to 0 here, because bindingdatamenu disables prevButton on that
            // page.
            currentpage -= 1;
            bindingdatamenu();
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            currentpage += 1;
            bindingdatamenu();
        }

        private void lastButton_Click(object sender, RoutedEventArgs e)
        {
            // Takes the ceiling of total/16 without Math.Ceiling: 17 gives 1.0625 > 1, so page 2;
            // 16 gives exactly 1.
            this.currentpage = (total / (double)perpagecount) > total / perpagecount ? total / perpagecount + 1 : total / perpagecount;
            bindingdatamenu();
        }
        #endregion
    }
}
