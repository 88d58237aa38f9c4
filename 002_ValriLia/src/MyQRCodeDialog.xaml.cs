/*
 * Lists the server's QR code entries thirteen per page, and each row can be previewed, have its
 * URL shown, be inserted, be edited in a browser or be deleted. Each row's buttons carry its
 * scanClass in Tag. The constructor's request fills userScans, and bindingdatamenu rebinds the
 * current page from it after each load, page move or delete. The insert paths store the chosen id,
 * GUID and title plus an OP value, then set DialogResult true. The recycle-bin button also returns
 * true, with a different OP, so the caller must check OP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Threading;
using System.Runtime.InteropServices.Automation;

namespace ValriLia
{
    public partial class MyQRCodeDialog : FloatableWindow,IQROP
    {
        /// <summary>
        /// Holds the host name only, without scheme or port, and every request this dialog builds
        /// reuses it.
        /// </summary>
        private string htmlurl = "";
        public MyQRCodeDialog()
        {
            InitializeComponent();
            // These are reset so a caller reading them after a cancel sees 0 and an empty title.
            // InsertQRCodeGUID and OP keep their default values.
            this.InsertQRCodeID = 0;
            this.InsertQRCodeTitle = "";
            string urlpostdata = "";
            // Every request goes to the same host the application was loaded from; the ticket requests use the application's own scheme.
            htmlurl = Application.Current.Host.Source.Host;
            // Posts an empty body. The reply is JSON in a WebApiCallBack envelope whose data is a
            // list of scanClass.
            ApiDownloader ad = new ApiDownloader("http://" + htmlurl + "/Scan/GetAllScanEnableList", urlpostdata);
            ad.downloadCompleted += (ss, ee) =>
            {
                // A transport error and a status of false both close the dialog. A false status
                // also reopens the login prompt when MainPage.Login exists.
                if (ee.Error == null)
                {
                    var WebCall = Helps.GetOjectFromJson<WebApiCallBack<List<scanClass>>>(null, ee.Result);
                    if (WebCall.status)
                    {
                        // This list is the only source used for paging, deletion and URL lookups.
                        userScans = WebCall.data;
                        bindingdatamenu();
                    }
                    else
                    {
                        this.Close();
                        MessageBox.Show("请求二维码数据," + WebCall.msg+",请重新登陆后再试!");
                        if (MainPage.Login != null)
                            MainPage.Login.ShowLogin();
                    }
                }
                else
                {
                    this.Close();
                    MessageBox.Show("请求二维码数据," + ee.Error.Message);
                }
            };
            ad.Start();
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            CreateQRCode crc = new CreateQRCode();
            crc.Closed += new EventHandler(crc_Closed);
            crc.ShowDialog();
        }
        void crc_Closed(object sender, EventArgs e)
        {
            CreateQRCode csender = sender as CreateQRCode ;
            // Unsubscribes so the handler is no longer attached to the closed window. Only a true
            // result copies the new code's id, GUID and title and closes this dialog as an insert;
            // otherwise this dialog stays open.
            csender.Closed -= new EventHandler(crc_Closed);
            if (csender.DialogResult == true)
            {
                this.InsertQRCodeID = csender.qrcodid;
                this.InsertQRCodeGUID = csender.qrguid;
                this.InsertQRCodeTitle = csender.qrcodeTitle;
                this.OP = QRcodeDialogOp.Insert ;
                this.DialogResult = true;
            }
        }
        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            Button sender2 = sender as Button;
            scanClass scanitem=sender2.Tag as scanClass;
            // The preview encodes a URL built from the row's GUID, not its numeric id.
            string qrcordid = scanitem.guid;
            ShowQRCodeDailog sqrd = new ShowQRCodeDailog(qrcordid);
            sqrd.ShowDialog();
        }
        private void CopyURLButton_Click(object sender, RoutedEventArgs e)
        {
            Button sender2 = sender as Button;
            scanClass scanitem = sender2.Tag as scanClass;
            string qrcordid = scanitem.guid;
            // Looks the entry up again by GUID; First throws if nothing matches. Status 2 is the
            // approved value listed on scanClass.status. For any other status a notice is shown
            // first, and the URL dialog opens either way.
            scanClass sc=userScans.First(p => p.guid == qrcordid);
            if (sc.status != 2)
                MessageBox.Show("仅展示已审核通过的版本");
            ShowQRCodeURLDailog sqrd = new ShowQRCodeURLDailog(qrcordid);
            sqrd.ShowDialog();
        }
        private void InsertButton_Click(object sender, RoutedEventArgs e)
        {
            Button sender2 = sender as Button;
            scanClass scanitem = sender2.Tag as scanClass;
            // Uses the same result contract as crc_Closed, with the values taken from the row's
            // scanClass.
            this.InsertQRCodeID = scanitem.id;
            this.InsertQRCodeTitle = scanitem.name;
            this.InsertQRCodeGUID = scanitem.guid;
            this.OP = QRcodeDialogOp.Insert;
            this.DialogResult = true;
        }
        private void WebEdit_Click(object sender, RoutedEventArgs e)
        {
            // The reply is a plain-text login ticket, not JSON, and an empty ticket counts as
            // failure. The page opens through the Windows shell by COM automation, which
            // Silverlight offers only to elevated-trust out-of-browser applications.
            ApiDownloader ad = new ApiDownloader(Application.Current.Host.Source.Scheme + "://" + htmlurl + "/Scan/GetScanTicket", "");
            ad.downloadCompleted += (ss, ee) =>
            {
                if (ee.Error == null)
                {
                    var ticket = ee.Result;
                    if (ticket != "")
                    {
                        dynamic shell = AutomationFactory.CreateObject("Shell.Application");
                        shell.ShellExecute(string.Format("https://qrpages.example/account/myarticle?ticket={0}", ticket));
                        // The dialog closes only after the browser was launched; on failure it
                        // stays open.
                        this.DialogResult = false;
                    }
                    else
                        MessageBox.Show("验证失败");
                }
                else
                {
                    MessageBox.Show("验证失败," + ee.Error.Message);
                }
            };
            ad.Start();
        }
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // Resolves the browser path once and caches it in GlobalConfig. Any exception here is
            // caught and ignored, so the edit request is still sent.
            try
            {
                if (GlobalConfig.ExplorerInstallPath == "")
                {
                    Helps.IsIE();
                    // The path is read again after Helps.IsIE(). Only if it is still empty is
                    // Helps.GetSoftwareInstallPath() used.
                    if (GlobalConfig.ExplorerInstallPath == "")
                    {
                        GlobalConfig.ExplorerInstallPath = Helps.GetSoftwareInstallPath();
                    }
                }
            }
            catch(Exception ex){}
            Button sender2 = sender as Button;
            // Disabling the button keeps the same row from sending a second request while this one
            // is pending.
            sender2.IsEnabled = false;
            scanClass scanitem = sender2.Tag as scanClass;
            int scanid = scanitem.id;
            // Sends the numeric id, for example id=42. The reply's data carries login_ticket.
            string param = "id=" + scanid;
            ApiDownloader ad = new ApiDownloader(Application.Current.Host.Source.Scheme + "://" + htmlurl + "/Scan/GetScanEditInfo", param);
            ad.downloadCompleted += (ss, ee) =>
            {
                if (ee.Error == null)
                {
                    var CallBack = Helps.GetOjectFromJson<WebApiCallBack<editScanFeedback>>(null, ee.Result);
                    if (CallBack.status)
                    {
                        
                        var ticket = CallBack.data.login_ticket;
                        var urlpath = string.Format("https://qrpages.example/ScanEditor/HighEditor?id={0}&ticket={1}", scanid, ticket);
                        // With a known browser path, the URL is passed to that executable.
                        // Otherwise it goes to the shell's default handler.
                        if (GlobalConfig.ExplorerInstallPath!="")
                        {
                            Helps.ExcuteEXECommand(GlobalConfig.ExplorerInstallPath, urlpath);
                        }
                        else
                        {
                            dynamic shell = AutomationFactory.CreateObject("Shell.Application");
                            shell.ShellExecute(string.Format("https://qrpages.example/ScanEditor/HighEditor?id={0}&ticket={1}", scanid, ticket));
                        }
                    }
                    else
                        MessageBox.Show(CallBack.msg);
                }
                else
                {
                    MessageBox.Show("编辑二维码失败," + ee.Error.Message);
                }
                // This runs after both branches, so the dialog closes whether the edit request
                // succeeded or failed.
                this.DialogResult = false;
            };
            ad.Start();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void DelItemsButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns true without insert data. The caller tells this case apart by OP.
            this.OP = QRcodeDialogOp.OpenRecycleQrCodeDialog;
            this.DialogResult = true;
        }

        #region property
        /// <summary>
        /// The caller reads these after DialogResult is true. OP says whether to insert the code
        /// these three values describe or to open the recycle dialog.
        /// </summary>
        public int InsertQRCodeID { get; set; }
        public string InsertQRCodeGUID { get; set; }
        public string InsertQRCodeTitle { get; set; }
        public QRcodeDialogOp OP { get; set; }
        #endregion

        #region 绑定分页
        /// <summary>
        /// The page size drives the Skip/Take window, the page count and every button state.
        /// </summary>
        const int perpagecount =13;//每页数目
        /// <summary>
        /// A one-based page index shared by the four paging handlers and bindingdatamenu.
        /// </summary>
        private int currentpage=1;
        private List<scanClass> userScans;
        /// <summary>
        /// Cached by bindingdatamenu so lastButton_Click can compute the last page.
        /// </summary>
        private int total;
        void bindingdatamenu()
        {
            // Does nothing until the first load has filled userScans.
            if (userScans == null)
                return;
            total = Helps.Count(userScans);
            double count_a = total / (double)perpagecount;
            // The list empties at once, and the page slice is bound one second later on the UI
            // thread, when the busy indicator is also cleared. Each call creates its own timer,
            // which stops itself on its first tick.
            qrCodeCustom.ItemsSource = null;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (ss, ee) =>
            {
                timer.Stop();
                // Skip/Take is lazy, so the slice is read from userScans when the list enumerates
                // it, not when this line runs. Page 2 at 13 per page yields zero-based items 13 to
                // 25.
                qrCodeCustom.ItemsSource = userScans.Skip(perpagecount * (currentpage - 1)).Take(perpagecount);
                loader.IsBusy = false;
            };
            timer.Start();
            // The page count rounds up. With 27 items, 27/13.0 ≈ 2.08 > 2, so there are 3 pages;
            // with 26 items the result is exactly 2, so there are 2.
            itemsinfo.Text = string.Format("第{0}页/共{1}页", currentpage, total / (double)perpagecount > total / perpagecount ? total / perpagecount + 1 : total / perpagecount);
            firstButton.IsEnabled = currentpage != 1;
            // Last and Next stay on while items remain past this page. With 27 items on page 2,
            // 2*13=26 < 27 and 2 < 2.08, so both are enabled; on page 3 both are disabled.
            lastButton.IsEnabled = (currentpage * perpagecount) < total;
            prevButton.IsEnabled = currentpage != 1;
            nextButton.IsEnabled = currentpage < count_a;
        }
        private void firstButton_Click(object sender, RoutedEventArgs e)
        {
            currentpage = 1;
            bindingdatamenu();
        }
        private void prevButton_Click(object sender, RoutedEventArgs e)
        {
            currentpage--;
            bindingdatamenu();
        }
        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            currentpage++;
            bindingdatamenu();
        }
        private void lastButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same rounded-up count as the label, so with 27 items this jumps to page 3.
            currentpage = total / (double)perpagecount > total / perpagecount ? total / perpagecount + 1 : total / perpagecount;
            bindingdatamenu();
        }
        #endregion

        #region 删除单个二维码

        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent unless the user confirms. The row is removed locally only after the
            // server reports success.
            if (MessageBox.Show("是否删除该项?", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Button DelButtonObj = sender as Button;
                scanClass sc = DelButtonObj.Tag as scanClass;
                int scanid = sc.id;
                string param = "id=" + scanid;
                // 8 is the deleted value listed on scanClass.status.
                param += "&status=" + 8;
                ApiDownloader ad = new ApiDownloader("http://" + htmlurl + "/Scan/DelScan", param);
                ad.downloadCompleted += (ss, ee) =>
                {
                    if (ee.Error == null)
                    {
                        var CallBack = Helps.GetOjectFromJson<OpFeedback>(null, ee.Result);
                        if (CallBack.status)
                        {
                            if (CallBack.status)
                            {
                                // Removing the entry and rebinding updates total, the label and
                                // the button states. The server's message is shown on success as
                                // well as on failure.
                                userScans.Remove(sc);
                                bindingdatamenu();
                            }
                            MessageBox.Show(CallBack.msg);
                        }
                        else
                        {
                            MessageBox.Show(CallBack.msg);
                        }
                    }
                    else
                    {
                        MessageBox.Show("删除二维码失败," + ee.Error.Message);
                    }
                };
                ad.Start();
            }
            
        }
        #endregion
    }
    /// <summary>
    /// Reply data of GetScanEditInfo. It holds the ticket appended to the editor URL.
    /// </summary>
    public class editScanFeedback
    {
        public string login_ticket { get; set; }
    }
    /// <summary>
    /// One QR code entry from GetAllScanEnableList. Each one is bound to a list row and carried in
    /// that row's button Tags.
    /// </summary>
    public class scanClass
    {
        public int id { get; set; }
        public string name { get; set; }
        public int status { get; set; }//0未提交,1待审核,2已审核,9已删除未提交,8已删除,
        public int auditStatus { get; set; }//审核状态 1待审核,2已审核,4审核未通过
        public string guid { get; set; }
        public DateTime createTime { get; set; }
    }
    /// <summary>
    /// An image resource with big and small URLs. Its author flag and upload visibility are
    /// computed from the current WebContext user.
    /// </summary>
    public class waiImage:IResource
    {
        public string big { get; set; }
        public string small { get; set; }

        public string ID { get; set; }
        public string UserName { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsLocal { get; set; }//是否为本地资源
        public bool IsAuthor { get
        {
            // True when the current user's name equals UserName, and also when UserName is empty.
            if (this.UserName == WebContext.Current.User.Name||this.UserName=="")
            {
                return true;
            }
            else
            {
                return false;
            }
        } }
        public Visibility ShowSet
        {
            get
            {
                return Visibility.Visible;
            }
        }
        public Visibility ShowUpload
        {
            get
            {
                // Visible only for local resources, and only when the user has one of three listed
                // display names or one of four listed roles.
                if ((WebContext.Current.User.DisplayName == "uploader_a" || WebContext.Current.User.DisplayName == "uploader_b" || WebContext.Current.User.DisplayName == "uploader_c" || WebContext.Current.User.IsInRole("BaseUploader") || WebContext.Current.User.IsInRole("ExtendUploader") || WebContext.Current.User.IsInRole("ResourceManager") || WebContext.Current.User.IsInRole("ResourceReleaser")) && this.IsLocal)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }
        public string From
        {
            get
            {
                // Derives the source site from the small URL, so small must not be null. Returns
                // an empty string when neither site name appears.
                if (this.small.Contains("unsplash"))
                    return "unsplash.com";
                if (this.small.Contains("pexels"))
                    return "pexels.com";
                return "";
            }
        }
    }
    /// <summary>
    /// The envelope for JSON replies: status marks success, msg carries the server message shown on
    /// failure, and data holds the typed payload.
    /// </summary>
    public class WebApiCallBack<T>
    {
        //约定xml,或json数据接口
        public string methodDescription { get; set; }
        public object otherData { get; set; }
        public bool status { get; set; }
        public string msg { get; set; }
        public T data { get; set; }
        public int code { get; set; }
    }
    /// <summary>
    /// Reply shape for operations with no payload, such as DelScan.
    /// </summary>
    public class OpFeedback
    {
        public bool status { get; set; }
        public string msg { get; set; }
    }
}
