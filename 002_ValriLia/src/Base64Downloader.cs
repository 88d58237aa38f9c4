/*
 * Posts a text container's text and font to a remote service as a form, and stores the base64
 * string that comes back on the container. The constructor builds the form body and title. Start
 * sets Pending and calls downfromWebSite, which sends the request with a WebClient and starts a
 * watchdog DispatcherTimer. Progress events record the size and switch to Loading. The completion
 * handler is reached either from the WebClient or from the timer with null args; it clears the
 * timer and handlers, sets the final Status and raises downloadCompleted. The properties raise
 * PropertyChanged for bindings.
 */
namespace ValriLia
{
    using System;
    using GeneralInterFace;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using FJ;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Windows.Media;
    using System.ServiceModel.DomainServices.Client;
    using ValriLia.Web;
    using System.Text;
    using System.Net.Browser;
    using Quarafen.ImageEditor;
    using ImageTools;
    using System.Windows.Controls.Primitives;
    using System.ComponentModel;
    using System.Windows.Threading;
    using System.Windows.Resources;
    using System.ServiceModel.DomainServices.Client.ApplicationServices;
    using System.Runtime.Serialization.Json;

    /// <summary>
    /// One instance handles one request; webClient and timer are replaced by downfromWebSite and
    /// cleared by the completion handler.
    /// </summary>
    public class Base64Downloader : INotifyPropertyChanged, IDownLoader, IDisposable
    {
        private Uri uri;
        private Guid productguidid;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name; the setters below pass names that
        /// must match their bound property names.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event EventHandler StatusChanged;
        public event DonloadCompletedEventHandler downloadCompleted;

        /// <summary>
        /// Raises a change notification on every set, even when the value is the same.
        /// </summary>
        public int DownLoadPercent
        {
            get
            {
                return downLoadPercent;
            }
            set
            {
                downLoadPercent = value;
                OnPropertyChanged("DownLoadPercent");
            }
        }

        private bool cancelable = true;

        public bool Cancelable
        {
            get { return cancelable; }
            set
            {
                if (cancelable != value)
                {
                    cancelable = value;
                    OnPropertyChanged("Cancelable");
                }
            }
        }

        /// <summary>
        /// Has only a setter. It raises "TotalK" rather than its own name, because TotalK is the
        /// value computed from totalBytes.
        /// </summary>
        private double TotalBytes
        {
            set
            {
                if (totalBytes != value)
                {
                    totalBytes = value;
                    OnPropertyChanged("TotalK");
                }
            }
        }

        private string loadtitle = "";

        public string LoadTitle
        {
            get { return loadtitle; }
            set
            {
                if (loadtitle != value)
                {
                    loadtitle = value; OnPropertyChanged("LoadTitle");
                }
            }
        }

        /// <summary>
        /// Kilobytes rounded to a whole number: 1536 bytes gives 1.5, which Math.Round turns into
        /// 2.
        /// </summary>
        public double TotalK
        {
            get
            {
                return Math.Round(totalBytes / 1024.0, 0);
            }
        }
        private string resultText = "正在连接服务器，请稍候";

        public string ResultText
        {
            get { return resultText; }
            set
            {
                resultText = value;
                OnPropertyChanged("ResultText");
            }
        }
        private ICommand cancelCommand;

        /// <summary>
        /// Created on first read and reused afterwards, so bindings always get the same command
        /// object wrapping cancel.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                    cancelCommand = new ExcuteCommand(cancel);
                return cancelCommand;
            }
        }

        private FileDownLoadStatus status;

        /// <summary>
        /// Only a real change does anything. It sets the matching ResultText and then raises
        /// StatusChanged with null event args. Setting the same status twice raises nothing.
        /// </summary>
        public FileDownLoadStatus Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    switch (status)
                    {
                        case FileDownLoadStatus.Loading:
                            ResultText = "正在传输数据,请稍候！";
                            break;

                        case FileDownLoadStatus.Pending:
                            ResultText = "正在连接服务器，请稍候！";
                            break;

                        case FileDownLoadStatus.Error:
                            ResultText = "连接服务器失败！";
                            break;

                        case FileDownLoadStatus.Canceled:
                            ResultText = "服务已取消！";
                            break;

                        case FileDownLoadStatus.Complete:
                            ResultText = "完成！";
                            break;

                        default:
                            break;
                    }
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, null);
                    }
                }
            }
        }

        private WebClient webClient;

        #region 文本
        private string myParameters = "";
        #endregion

        #region 初始化
        /// <summary>
        /// Keeps the container so the completion handler can write the result to it. Only a
        /// TextContainer gets a title and form body; for other containers myParameters stays empty.
        /// </summary>
        public Base64Downloader( ContainerBase cb)
        {
            this.textcb = cb;

            string destUri = "https://fonts.example/common/ttfToBase64";
            if(cb is TextContainer)
            {
                TextContainer tc=cb as TextContainer;
                FontClass fc = (cb as TextContainer).FontClass;
                string tcfontname = fc.FontName;
                string tcfontfamily = fc.FontFamily;
                // Writes the field directly, so no LoadTitle notification is raised. Text longer
                // than six characters is cut: "Hello World" becomes "Hello ...".
                loadtitle = tcfontname + " " + (tc.Text.Length > 6 ? tc.Text.Substring(0, 6) + "..." : tc.Text);
                // The font name is placed both after the text and in filename. For text "ab" and
                // font "F" the body starts "text=abF&filename=F". Null values become empty strings
                // before escaping.
                myParameters = string.Format("text={0}{1}&filename={1}&fontfamily={2}",
                    Uri.EscapeDataString(tc.Text ?? ""), Uri.EscapeDataString(tcfontname ?? ""), Uri.EscapeDataString(tcfontfamily ?? ""));
            }
            uri = new Uri(destUri, UriKind.Absolute);
        }
        #endregion

        #region 下载和取消
        /// <summary>
        /// Requires a request in progress, since it calls webClient directly. The later completion
        /// with Cancelled sets the same status again, so StatusChanged is raised only once.
        /// </summary>
        private void cancel()
        {
            webClient.CancelAsync();
            Status = FileDownLoadStatus.Canceled;
        }

        /// <summary>
        /// Sends the form body as UTF-8 form-encoded data. No user token is passed, so UserState in
        /// the completion args is null.
        /// </summary>
        private void downfromWebSite()
        {
            Status = FileDownLoadStatus.Pending;

            webClient = new WebClient();
            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            webClient.Encoding = Encoding.UTF8;
            webClient.UploadStringAsync(uri, myParameters);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(webClient_UploadProgressChanged);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);

            // Watchdog against a request that stalls; its first check comes after 60 seconds.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(60);
            timer.Tick += timer1_Tick;
            timer.Start();
        }

        private DispatcherTimer timer;
        /// <summary>
        /// Ends the request through the completion handler with null args, which that handler
        /// treats as a timeout.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            DispatcherTimer _timer = sender as DispatcherTimer;
            if (webClient == null)
            {
                _timer.Stop();
                _timer = null;
                return;
            }
            // A percent of zero means no progress was ever reported, so the request is failed at
            // the first tick.
            if (DownLoadPercent == 0)
            {//始终未创建连接
                _timer.Stop();
                _timer = null;
                webClient_UploadStringCompleted(webClient, null);
                return;
            }
            else if (DownLoadPercent != 100)
            {//如果存在但未完成
                ResultText = "传输速度有点慢！请稍候";
                // While progress is partial, the interval grows by 6 seconds up to 80 seconds. The
                // gaps run 60, 66, 72, 78 and then 84 seconds, and at that last tick the request
                // is failed.
                if (_timer.Interval < TimeSpan.FromSeconds(80))
                {
                    _timer.Interval += TimeSpan.FromMilliseconds(6000);
                    return;
                }
                _timer.Stop();
                _timer = null;
                webClient_UploadStringCompleted(webClient, null);
                return;
            }
            _timer.Stop();
        }
        #endregion

        #region 开始
        /// <summary>
        /// multidown is not read here.
        /// </summary>
        public void Start(bool multidown)
        {
            Status = FileDownLoadStatus.Pending;

          
            Stream st = null;
            // st is null at this point, so control goes to the else branch and the request is
            // always sent.
            if (st != null)
            {
                if (st.Length == 0)
                {
                    downfromWebSite();
                }
                else
                {
                    Status = FileDownLoadStatus.Complete;
                    DownLoadPercent = 100;
                    DownloadCompletedEventArgs args = new DownloadCompletedEventArgs();
                    args.Result = st;
                    if (downloadCompleted != null)
                    {
                        downloadCompleted(this, args);
                    }
                }
            }
            else
            {
                downfromWebSite();
            }
        }
        #endregion      
        #region 接受

        /// <summary>
        /// Only the first progress event records the total and switches to Loading, because
        /// totalBytes is zero until then.
        /// </summary>
        void webClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            if (totalBytes == 0)
            {
                TotalBytes = e.TotalBytesToReceive;
                Status = FileDownLoadStatus.Loading;
            }
            DownLoadPercent = e.ProgressPercentage;
        }

        /// <summary>
        /// The timer passes the current webClient as sender, so WC is the same client in both
        /// paths.
        /// </summary>
        void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient WC = sender as WebClient;
            // Stopping and unhooking the timer first keeps a later tick from calling this handler
            // a second time.
            if (timer != null)
            {
                timer.Tick -= timer1_Tick;
                timer.Stop();
                timer = null;
            }
            WC.UploadProgressChanged -= webClient_UploadProgressChanged;
            WC.UploadStringCompleted -= webClient_UploadStringCompleted;
            WC = null;
            webClient = null;
            // Cases are checked in order: timeout, then cancellation, then a transport error, then
            // the reply body.
            if (e == null)
            {
                Status = FileDownLoadStatus.Error;
                DownloadCompletedEventArgs args = new DownloadCompletedEventArgs();
                args.ErrorMessage = "下载失败，可能是超时";
                if (downloadCompleted != null)
                {
                    downloadCompleted(this, args);
                }
            }
            else if (e.Cancelled)
            {
                Status = FileDownLoadStatus.Canceled;
                DownloadCompletedEventArgs args = new DownloadCompletedEventArgs();
                args.ErrorMessage = "已取消下载";
                if (downloadCompleted != null)
                {
                    downloadCompleted(this, args);
                }
            }
            else if (e.Error != null)
            {
                Status = FileDownLoadStatus.Error;
                ResultText = e.Error.Message;
                DownloadCompletedEventArgs args = new DownloadCompletedEventArgs();
                args.ErrorMessage = e.Error.Message;
                if (downloadCompleted != null)
                {
                    downloadCompleted(this, args);
                }
            }
            else
            {
                DownloadCompletedEventArgs args = new DownloadCompletedEventArgs();
                // An empty reply counts as an error. With no user token, UserState is null, so the
                // second message is the one used.
                if (e.Result.Length == 0)
                {
                    Status = FileDownLoadStatus.Error;
                    if (e.UserState != null)
                    {
                        args.ErrorMessage = "加载失败了！";
                    }
                    else
                    {
                        args.ErrorMessage = "未找到文件";
                    }
                    if (downloadCompleted != null)
                    {
                        downloadCompleted(this, args);
                    }
                    return;
                }
                // Status becomes Complete before parsing, so a reply that cannot be read still
                // ends as Complete. In that case args carries no ErrorMessage.
                Status = FileDownLoadStatus.Complete;
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(Base64Api));
                Base64Api b64 = null;
                b64=Helps.GetOjectFromJson(b64,e.Result);
                // If the parsed object or its data is null, the exception is caught and a message
                // box shows the container's text and font name instead.
                try{
                textcb.Base64 = b64.data.base64;
                }catch(Exception){
                    MessageBox.Show((textcb as TextContainer).Text + (textcb as TextContainer).FontClass.FontName);
                }
                if (downloadCompleted != null)
                {
                    downloadCompleted(this, args);
                }
            }
        }

        #endregion

        
        #region 资源释放Dispose
        private bool _isDisposed;
        /// <summary>
        /// Drops the container and handler references. Later calls do nothing once _isDisposed is
        /// set.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    textcb = null;
                    //	Clear Other Managed Resources (if any)
                    downloadCompleted = null;
                }
                //	Clear Unmanaged Resources (if any)
                downloadCompleted = null;
            }
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        private int downLoadPercent;

        private double totalBytes;

        private ContainerBase textcb;
        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
    }

    /// <summary>
    /// Shape of the service's JSON reply; the completion handler reads only data.base64.
    /// </summary>
    public class Base64Api
    {
        public int code
        {
            get;
            set;
        }
        public string msg
        {
            get;
            set;
        }
        public string time
        {
            get;
            set;
        }
        public Base64 data
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds the base64 string that is copied to the container.
    /// </summary>
    public class Base64
    {
        public string base64
        {
            get;
            set;
        }
    }
}
