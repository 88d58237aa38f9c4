/*
 * Wraps two network operations for a progress UI. ApiDownloader sends a UTF-8, form-urlencoded
 * string to an API address through WebClient.UploadStringAsync. ossuploader sends a local file to
 * a WCF upload service, after first asking whether a file with the same lowercased name is already
 * stored. Both expose the same bindable surface (Status, ResultText, TotalK, Cancelable,
 * CancelCommand), and assigning Status sets a default ResultText and raises StatusChanged, after
 * which the assigning code may overwrite ResultText with a more specific message. Callers
 * construct an instance, subscribe to StatusChanged and downloadCompleted, then call Start;
 * ApiData is a plain shape with code, msg, time and data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GeneralInterFace;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Threading;

namespace ValriLia
{
    public class ApiDownloader : INotifyPropertyChanged, IAPIDownLoader, IDisposable
    {
        private string loadtitle = "";
        /// <summary>
        /// Initial text, shown until the first Status change assigns one of the default messages.
        /// </summary>
        private string resultText = "正在连接服务器，请稍候";
        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        public static extern IntPtr ShellExecute(
           IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Raised with null args after each real Status change, once ResultText already holds that
        /// status's default text.
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// Raised by the completion handler with the WebClient's args, or with null args when the
        /// watchdog timer gives up, so handlers must accept a null argument.
        /// </summary>
        public event UploadStringCompletedEventHandler downloadCompleted;


        public int DownLoadPercent
        {
            get { return downLoadPercent; }
            // Unlike the other setters, this one raises PropertyChanged even when the value is
            // unchanged, so every progress event notifies bindings.
            set
            {
                    downLoadPercent = value;
                    OnPropertyChanged("DownLoadPercent");
            }

        }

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

        double totalBytes = 0;

        /// <summary>
        /// Write-only; TotalK is the bindable form, so the notification is raised for TotalK rather
        /// than for this property.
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

        public string LoadTitle
        {
            get { return loadtitle; }
            set
            {
                if (loadtitle != value)
                {
                    loadtitle = value;
                    OnPropertyChanged("LoadTitle");
                }
            }
        }


        public double TotalK
        {
            // Kilobytes, rounded with Math.Round's default to-even rule: 3584 bytes is 3.5 K and
            // shows 4, while 2560 bytes is 2.5 K and shows 2.
            get { return Math.Round(totalBytes / (1024), 0); }

        }

        public string ResultText
        {
            get { return resultText; }
            set
            {
                resultText = value; OnPropertyChanged("ResultText");
            }
        }

        ICommand cancelCommand;

        /// <summary>
        /// Created on first read and then reused, so every binding shares one command that runs
        /// cancel.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    //新加一个Command是最简单的办法了，其实1个Command基本上是够用了
                    cancelCommand = new ExcuteCommand(new Action(cancel));
                }

                return cancelCommand;
            }
        }


        FileDownLoadStatus status;

        public FileDownLoadStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                // Only a real change runs the switch and raises StatusChanged: Start sets Pending,
                // then downfromWebSite sets Pending again, and that second assignment does
                // nothing.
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

        WebClient webClient;
        /// <summary>
        /// Extra headers copied onto each new WebClient in downfromWebSite, so they must be filled
        /// in before Start.
        /// </summary>
        public Dictionary<string, string> RequestHeaders = new Dictionary<string, string>();
        Uri uri;
        Guid productguidid;
        /// <summary>
        /// Request body; it stays empty when the constructor builds a query string instead.
        /// </summary>
        string myParameters = "";
        public ApiDownloader(string apiuri, string para, string title = "", bool isget = false)
        {
            string requesturl = apiuri;
            loadtitle = title;
            // With isget, para goes into the address ("api/list" with "page=2" becomes
            // "api/list?page=2"; an empty para adds no "?") and the body stays empty; otherwise
            // the address is used unchanged and para becomes the body.
            if (isget)
            {
                if (para != "")
                {
                    requesturl = requesturl + "?" + para;
                }
            }
            else
            {
                myParameters = para;
            }


            // An absolute address is used as given; a relative one is resolved against WebClient's base address.
            uri = new Uri(requesturl, UriKind.RelativeOrAbsolute);

        }

        DispatcherTimer timer;
        private void cancel()
        {
            // webClient is null before Start and after completion, when there is nothing to
            // cancel.
            if (webClient != null)
            {
                webClient.CancelAsync();
            }
            // Status changes at once; if the request then ends as cancelled, the completion
            // handler sets the same Status (no second StatusChanged) but overwrites ResultText and
            // raises downloadCompleted.
            Status = FileDownLoadStatus.Canceled;
        }

        private void downfromWebSite()
        {
            Status = FileDownLoadStatus.Pending;
            webClient = new WebClient();
            // Set before the RequestHeaders loop, so an entry for Content-Type there replaces this
            // value.
            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

            if (RequestHeaders != null)
            {
                foreach (KeyValuePair<string, string> item in RequestHeaders)
                {

                    // A header the collection rejects is skipped, and the remaining headers are
                    // still applied.
                    try
                    {
                        webClient.Headers[item.Key] = item.Value;
                    }
                    catch (Exception)
                    {
                    }

                }
            }


            webClient.Encoding = Encoding.UTF8;
            // The reply, success or failure, arrives in webClient_UploadStringCompleted.
            webClient.UploadStringAsync(uri, myParameters);

            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(webClient_UploadProgressChanged);

            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);


            // Watchdog starting at 60 s; timer1_Tick decides whether to extend the wait or end the
            // request.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(60);
            timer.Tick += new EventHandler(timer1_Tick);
            timer.Start();


        }

        /// <summary>
        /// If there has been no progress at all, the tick cancels and completes with null args,
        /// which reports a timeout Error. If there is partial progress, each tick adds 6 s to the
        /// interval (60 s becomes 66 s) until it reaches 80 s, and the tick after that ends the
        /// request the same way. At 100 the timer just stops.
        /// </summary>
        void timer1_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer1 = sender as DispatcherTimer;
            // The completion handler clears webClient, so a tick after the request has finished
            // only stops the timer.
            if (webClient == null)
            {
                timer1.Stop();
                timer1 = null;
                return;
            }


            if (downLoadPercent == 0)
            {

                timer1.Stop();
                timer1 = null;
                webClient.CancelAsync();
                // The handler is called directly with null args, which it reports as a timeout; it
                // also unhooks itself from the client, so the completion that CancelAsync raises
                // is not handled a second time.
                webClient_UploadStringCompleted(webClient, null);
                return;
            }

            // Partial progress extends the wait instead of ending the request, up to the 80 s cap.
            if (downLoadPercent != 100)
            {
                ResultText = "传输速度有点慢！请稍候";
                if (timer1.Interval < TimeSpan.FromSeconds(80))
                {
                    timer1.Interval += TimeSpan.FromMilliseconds(6000);
                    return;
                }
                timer1.Stop();
                timer1 = null;
                webClient.CancelAsync();
                webClient_UploadStringCompleted(webClient, null);
                return;
            }

            timer1.Stop();

        }

        public void Start(bool multidown = false)
        {
            Status = FileDownLoadStatus.Pending;
            downfromWebSite();

        }

        /// <summary>
        /// While totalBytes is still 0, each event records the reported total and sets Loading;
        /// once a nonzero total is stored, this block is skipped and only the percentage updates.
        /// </summary>
        void webClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            if (totalBytes == 0)
            {
                TotalBytes = e.TotalBytesToReceive;
                Status = FileDownLoadStatus.Loading;
            }

            // timer1_Tick reads this percentage to choose between timeout and extension.
            DownLoadPercent = e.ProgressPercentage;
        }


        void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // The local shadows the field; it is the client that raised the event, or the one
            // passed in by timer1_Tick.
            WebClient webClient = sender as WebClient;

            // The watchdog is stopped first, so it cannot tick again and end a request that has
            // already finished.
            if (timer != null)
            {
                timer.Tick -= timer1_Tick;
                timer.Stop();
                timer = null;
            }

            // Removing with new delegate instances works because delegates compare equal by target
            // and method.
            webClient.UploadProgressChanged -= new UploadProgressChangedEventHandler(webClient_UploadProgressChanged);
            webClient.UploadStringCompleted -= new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);

            webClient = null;
            // Clearing the field tells timer1_Tick and cancel that no request is in flight.
            this.webClient = null;
            // Null args come only from timer1_Tick, so this branch is the timeout case, and
            // downloadCompleted also receives null here.
            if (e == null)
            {
                Status = FileDownLoadStatus.Error;
                ResultText = "下载失败，可能是超时";
                if (downloadCompleted != null)
                {
                    downloadCompleted(this, e);
                }

                return;


            }
            if (e.Cancelled)
            {
                Status = FileDownLoadStatus.Canceled;
                ResultText = "已取消下载";
                if (downloadCompleted != null)
                {
                    downloadCompleted(this, e);
                }
                return;
            }
            if (e.Error != null)
            {
                Status = FileDownLoadStatus.Error;
                // The default error text set through Status is replaced with the exception's
                // message.
                ResultText = e.Error.Message;
                if (downloadCompleted != null)
                {
                    downloadCompleted(this, e);
                }
                return;
            }
            // Status is Complete even when the result is empty; only ResultText tells the empty
            // case apart.
            Status = FileDownLoadStatus.Complete;
            if (e.Result.Length == 0)
            {
                // UploadStringAsync is called without a user state in downfromWebSite, so requests
                // from this class get the else text.
                if (e.UserState != null)
                {
                    ResultText = "加载失败了！";
                }
                else
                {
                    ResultText = "未找到文件";
                }
                if (downloadCompleted != null)
                {
                    downloadCompleted(this, e);
                }
                return;
            }
            ResultText = "加载完成";
            if (downloadCompleted != null)
            {
                downloadCompleted(this, e);
            }

        }


        private bool _isDisposed = false;
        /// <summary>
        /// Drops the client reference and all downloadCompleted subscribers, so a completion
        /// arriving afterwards reaches no listener; setting ResultText to null still notifies
        /// bindings.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {

                if (disposing)
                {
                    //释放托管资源 
                    webClient = null;
                    ResultText = null;
                    downloadCompleted = null;
                }
            }
            _isDisposed = true;
        }


        private int downLoadPercent;
        #region IDisposable 成员

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        bool cancelable;

    }


    /// <summary>
    /// Plain settable shape with a numeric code, a message, a time and a data string; it has no
    /// behavior of its own.
    /// </summary>
    public class ApiData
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

        public string data
        {
            get;
            set;
        }

        public ApiData()
        {
        }
    }


    #region IAPIDownLoader 成员

    /// <summary>
    /// Uploads one local file through the WCF upload service, with the same status surface as
    /// ApiDownloader plus ReUploadCommand to run the whole check-and-upload again.
    /// </summary>
    public class ossuploader : INotifyPropertyChanged, Iossuploader
    {



        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        Visibility visibility;
        public Visibility Visibility
        {
            get { return visibility; }
            set
            {
                visibility = value;
                OnPropertyChanged("Visibility");
            }
        }



        public event EventHandler StatusChanged;

        /// <summary>
        /// Raised with null args when the file is stored, when it is found already stored, or when
        /// the user cancels; it is not raised on errors or on a cancelled service call.
        /// </summary>
        public event EventHandler downloadCompleted;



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

        double totalBytes = 0;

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

        public string LoadTitle
        {
            get { return loadtitle; }
            set
            {
                if (loadtitle != value)
                {
                    loadtitle = value;
                    OnPropertyChanged("LoadTitle");
                }
            }
        }


        public double TotalK
        {
            get { return Math.Round(totalBytes / (1024), 0); }

        }

        public string ResultText
        {
            get { return resultText; }
            set
            {
                resultText = value; OnPropertyChanged("ResultText");
            }
        }

        ICommand cancelCommand;
        ICommand reUploadCommand;

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    //新加一个Command是最简单的办法了，其实1个Command基本上是够用了
                    cancelCommand = new ExcuteCommand(new Action(cancel));
                }

                return cancelCommand;
            }
        }

        /// <summary>
        /// Created lazily like CancelCommand; running it calls Start(true), which sets Pending and
        /// repeats the existence check.
        /// </summary>
        public ICommand ReUploadCommand
        {
            get
            {
                if (reUploadCommand == null)
                {
                    //新加一个Command是最简单的办法了，其实1个Command基本上是够用了
                    reUploadCommand = new ExcuteCommand(new Action(reUpload));
                }

                return reUploadCommand;
            }
        }

        private void reUpload()
        {
            Start(true);
        }

        FileDownLoadStatus status;

        public FileDownLoadStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                // Same status-to-text mapping as ApiDownloader.Status; only real changes raise
                // StatusChanged.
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

        string loadtitle = "";
        string resultText = "正在连接服务器，请稍候";
        /// <summary>
        /// The file to upload; its Name, lowercased, is the key for both the existence check and
        /// the upload.
        /// </summary>
        FileInfo fileinfo;

        public ossuploader(FileInfo uploadfileinfo)
        {
            fileinfo = uploadfileinfo;
        }

        private void cancel()
        {


            // Sets Canceled and notifies downloadCompleted, then replaces the default cancel text
            // with its own.
            Status = FileDownLoadStatus.Canceled;
            downloadCompleted(this, null);
            ResultText = "用户取消";

        }


        public void Start(bool multidown)
        {
            Status = FileDownLoadStatus.Pending;
            uploadfile();
        }


        private void uploadfile()
        {
            string filename = fileinfo.Name.ToLower();
            var client = WcfFactory<ServiceReference6.UploadOssServiceClient, ServiceReference6.IUploadOssService>.CreateServiceClient();
            // The reply comes back to the handler below, which closes this client after either
            // branch.
            client.IsFileUploadedAsync(filename);
            client.IsFileUploadedCompleted += (uploadedsender, uploadedargs) =>
            {
                // A failed or cancelled check ends in Error without raising downloadCompleted.
                if (uploadedargs == null || uploadedargs.Error != null || uploadedargs.Cancelled)
                {
                    Status = FileDownLoadStatus.Error;
                    ResultText = "检查文件是否存在出错";
                }
                else
                {
                    if (uploadedargs.Result == false)//不存在，可以上传
                    {
                        byte[] buff = null;
                        string uploadFileName = fileinfo.Name.ToLower();
                        // The whole file is read into one array sized from the stream length, and
                        // TotalBytes takes that size so TotalK shows it before the upload starts.
                        using (Stream fileStream = fileinfo.OpenRead())
                        {
                            buff = new byte[fileStream.Length];
                            fileStream.Read(buff, 0, (int)fileStream.Length); // 转byte
                            TotalBytes = buff.Length;
                            uploadtooss(buff, uploadFileName);
                        }

                    }
                    else//已存在
                    {
                        // Nothing is sent; the existing copy counts as Complete, and listeners are
                        // notified as if the upload had just finished.
                        Status = FileDownLoadStatus.Complete;
                        ResultText = "文件已传过了";
                        downloadCompleted(this, null);
                    }
                }

                WcfFactory<ServiceReference6.UploadOssServiceClient, ServiceReference6.IUploadOssService>.SafeClose(client);
            };
        }


        private void uploadtooss(byte[] buffer, string uploadFileName)
        {
            // Cancelable becomes true only here, once the existence check has passed and the file
            // has been read.
            Cancelable = true;
            var client = WcfFactory<ServiceReference6.UploadOssServiceClient, ServiceReference6.IUploadOssService>.CreateServiceClient();
            client.UploadFileAsync(buffer, uploadFileName);
            client.UploadFileCompleted += new EventHandler<ServiceReference6.UploadFileCompletedEventArgs>(asd_UploadFileCompleted);
        }

        /// <summary>
        /// Unhooks itself first, then checks Cancelled, then Error, then the boolean result; only a
        /// true result sets Complete and raises downloadCompleted.
        /// </summary>
        void asd_UploadFileCompleted(object sender, ServiceReference6.UploadFileCompletedEventArgs e)
        {
            var client = sender as ServiceReference6.UploadOssServiceClient;
            if (client != null)
            {
                client.UploadFileCompleted -= asd_UploadFileCompleted;
            }


            if (e.Cancelled)
            {
                Status = FileDownLoadStatus.Canceled;
                ResultText = "取消了？？？";
                return;
            }
            else
            {
                if (e.Error != null)
                {
                    Status = FileDownLoadStatus.Error;
                    ResultText = e.Error.Message;
                    return;
                }
                else
                {
                    if (e != null)
                    {
                        if (e.Result == true)
                        {
                            Status = FileDownLoadStatus.Complete;
                            downloadCompleted(this, null);
                        }
                        else
                        {
                            // The service answered false, which counts as an Error, and the
                            // default error text is replaced.
                            Status = FileDownLoadStatus.Error;
                            ResultText = "返回值为false！";
                        }

                    }
                    else
                    {
                        Status = FileDownLoadStatus.Error;
                        ResultText = "未知错误！";
                    }
                }
            }
            WcfFactory<ServiceReference6.UploadOssServiceClient, ServiceReference6.IUploadOssService>.SafeClose(client);
        }


        private bool _isDisposed = false;
        /// <summary>
        /// Both paths clear downloadCompleted, so after disposal no listener hears about
        /// completion.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    //释放托管资源 
                    downloadCompleted = null;
                }
                downloadCompleted = null;
            }
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }


        bool cancelable;
    }

    #endregion
}
