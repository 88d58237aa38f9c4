/*
 * Fetches one resource for the client by trying local storage first and otherwise downloading it
 * asynchronously with a WebClient whose address depends on ResourceType, then reports the outcome
 * through downloadCompleted. Start chooses between storage and network, downfromWebSite picks the
 * address, and webClient_OpenReadCompleted detaches its handlers, caches the bytes by type and
 * raises the event. Status, DownLoadPercent, TotalK, ResultText and LoadTitle raise
 * PropertyChanged so a bound loading view can follow progress, and CancelCommand routes to cancel.
 * For the "Update" type the completion handler instead installs a new application package through
 * the Silverlight launcher, records the new app id and offers a restart.
 */
using GeneralInterFace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using ValriLia;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;


namespace ValriLia
{
    /// <summary>
    /// 资源服务器的文件下载器
    /// </summary>
    public class ResourceDownloader : INotifyPropertyChanged, IDownLoader //系统资源文件下载
    {
        /// <summary>
        /// Query prefix built once by the static constructor; constructors append
        /// "filename=...&amp;type=..." to it.
        /// </summary>
        public static string ServiceAddress;

        /// <summary>
        /// 属性变化事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property and does nothing when there are no
        /// subscribers.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// 下载完成后变化
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// Runs before the type is first used and reads the "ResourceServer" string from
        /// application resources, so Application.Current must already exist; if the resource is
        /// missing, the null concatenates as empty and the address begins with the handler name.
        /// </summary>
        static ResourceDownloader()
        {
            string ResourceServer = Application.Current.Resources["ResourceServer"] as string;

            ServiceAddress = ResourceServer + "GetResource.ashx?";
        }


        /// <summary>
        /// 下载完成后事件
        /// </summary>
        public event DonloadCompletedEventHandler downloadCompleted;
        /// <summary>
        /// 下载进度条百分比
        /// </summary>
        public int DownLoadPercent
        {
            get { return downLoadPercent; }
            // Set by progress events, and set to 100 when the file comes from storage; every set
            // notifies, even when the value is unchanged.
            set
            {
                downLoadPercent = value;
                this.OnPropertyChanged("DownLoadPercent");
            }
        }
        bool cancelable = true;
        /// <summary>
        /// Notifies only on a real change; the constructors write the field directly, before anyone
        /// can be subscribed.
        /// </summary>
        public bool Cancelable
        {
            get { return cancelable; }
            set
            {
                if (cancelable != value)
                {
                    cancelable = value;
                    this.OnPropertyChanged("Cancelable");
                }
            }
        }

        /// <summary>
        /// Write-only; it notifies "TotalK" because that read-only property is computed from
        /// totalBytes.
        /// </summary>
        private Double TotalBytes
        {
            set
            {
                if (totalBytes != value)
                {
                    totalBytes = value;
                    this.OnPropertyChanged("TotalK");
                }
            }
        }
        string loadtitle = "";

        public string LoadTitle
        {
            get { return loadtitle; }
            set
            {
                if (loadtitle != value)
                {
                    loadtitle = value;
                    this.OnPropertyChanged("LoadTitle");
                }

            }
        }
        /// <summary>
        /// 下载文件的大小K
        /// </summary>
        public Double TotalK
        {
            // Converts bytes to whole kilobytes, e.g. 153600 / 1024 = 150; before the first
            // progress event totalBytes is 0, so this reads 0.
            get
            {
                return Math.Round(this.totalBytes / 1024, 0);
            }
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        ICommand cancelCommand;
        /// <summary>
        /// Shown until the first status change; the Status setter overwrites it.
        /// </summary>
        string resultText = "正在连接服务器，请稍候";
        public string ResultText
        {
            get
            {
                return resultText;
            }
            set
            {
                resultText = value;
                this.OnPropertyChanged("ResultText");
            }
        }
        /// <summary>
        /// Created lazily on the first read and reused afterwards, so every binding gets the same
        /// command object.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                    cancelCommand = new ExcuteCommand(new Action(cancel));
                return cancelCommand;
            }
        }

        /// <summary>
        /// 资源种类。可能存储在storage文件中
        /// </summary>
        public string ResourceType = "";

        /// <summary>
        /// 当前文件状态
        /// </summary>
        public FileDownLoadStatus Status
        {
            get
            {
                return status;
            }
            // Only a real change updates ResultText with the matching message and raises
            // StatusChanged, with null event args; a status missing from the switch leaves
            // ResultText as it was.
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
                    }

                    if (StatusChanged != null)
                        this.StatusChanged(this, null);
                }
            }
        }
        /// <summary>
        /// Filled only by the font constructor and kept for consumers of this object.
        /// </summary>
        public string FontPostScript = "";
        public string FontFamily = "";

        /// <summary>
        /// 新资源加载
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <param name="resourcetype">资源种类  Product,Clipart, Template, Shape,Font</param>
        public ResourceDownloader(string filename, string resourcetype)
        {
            ResourceType = resourcetype;
            this.filename = filename;
            // For "Dll" the address points to the download host, with an extra xp segment when
            // MoldViewModel.OSVersion1 is greater than 3 and less than 6; every other type queries
            // ServiceAddress.
            if (resourcetype == "Dll")
            {
                var baseurl = "http://downloads.vendor.example//";
                if (MoldViewModel.OSVersion1 < 6 && MoldViewModel.OSVersion1 > 3)
                    baseurl += "xp//";
                uri = new Uri(baseurl + filename, UriKind.Absolute);
                return;
            }
            // E.g. filename "a.png" and type "Clipart" give ServiceAddress +
            // "filename=a.png&type=Clipart"; the filename is appended without escaping.
            uri = new Uri(ServiceAddress + "filename=" + filename + "&type=" + resourcetype, UriKind.Absolute);
        }

        /// <summary>
        /// Image constructor: the caller's absolute URL is used as given, and the title later
        /// serves as the storage name when the image is saved.
        /// </summary>
        public ResourceDownloader(string filename, Uri imageurl, string title)
        {
            ResourceType = "WaiImage";
            this.filename = filename;
            LoadTitle = title;
            uri = imageurl;
        }


        /// <summary>
        /// Chains to the two-argument constructor for the address, then writes the cancelable field
        /// directly, so no Cancelable change is notified.
        /// </summary>
        public ResourceDownloader(string filename, string resourcetype, string T, bool _cancelable = true)
            : this(filename, resourcetype)
        {
            LoadTitle = T;
            cancelable = _cancelable;
        }

        Guid productguidid = new Guid();
        /// <summary>
        /// A non-default product guid makes a "Product" download use the mold path instead of the
        /// service handler; see downfromWebSite.
        /// </summary>
        public ResourceDownloader(string filename, Guid _productguidfileid, string resourcetype, string T, bool _cancelable = true)
            : this(filename, resourcetype)
        {
            productguidid = _productguidfileid;
            LoadTitle = T;
            cancelable = _cancelable;
        }

        /// <summary>
        /// 字体下载构造函数
        /// </summary>
        /// <param name="filename">缓存文件名，uniqueid-文件名</param>
        /// <param name="resourcetype"></param>
        /// <param name="title"></param>
        public ResourceDownloader(string filename, string resourcetype, string title, string fontpostscript, string fontfamily)
        {
            // Builds the same service query address as the two-argument constructor and also keeps
            // the font's PostScript and family names.
            ResourceType = resourcetype;
            FontPostScript = fontpostscript;
            LoadTitle = title;
            FontFamily = fontfamily;
            this.filename = filename;
            uri = new Uri(ServiceAddress + "filename=" + filename + "&type=" + resourcetype, UriKind.Absolute);
        }
        /// <summary>
        /// Sets Pending, then tries local storage. A cached stream of non-zero length completes
        /// synchronously, and downloadCompleted is raised before Start returns, so subscribers must
        /// be attached before calling it. A missing or empty cached stream falls back to the
        /// network.
        /// </summary>
        public void Start(bool multidown)
        {

            multidown = false;

            Status = FileDownLoadStatus.Pending;

            Stream result = null;

            // "Update" never reads storage; its old package is deleted and it always goes to the
            // network.
            if (ResourceType != "Update")
                result = GetFileFormStorage(ResourceType, filename);
            else
                LoadUtils.Deletexapfile();  //只下载的时候删除旧文件

            if (result != null)
            {

                // A zero-length cached entry counts as absent and is fetched again.
                if (result.Length == 0)
                {
                    downfromWebSite();
                    return;
                }

                Status = FileDownLoadStatus.Complete;
                DownLoadPercent = 100;
                var arg = new DownloadCompletedEventArgs();
                arg.Result = result;
                downloadCompleted(this, arg);
            }
            else
            {
                downfromWebSite();
            }
        }

        /// <summary>
        /// Returns the cached stream or null. For "CustomerFont" the name is cut at the first dot
        /// and given ".ttf" ("abc.def.png" gives "abc.ttf", "abc" gives "abc.ttf"). For "Font" a
        /// ".jpg" or ".png" is replaced ("x.png" gives "x.ttf"). Both look in "fonts" and turn any
        /// exception into null. Other types look in "server" plus the type, e.g. "serverClipart",
        /// and their exceptions reach the caller.
        /// </summary>
        public static Stream GetFileFormStorage(string ResourceType, string filename)
        {
            if (ResourceType == "CustomerFont")
            {

                var name = (filename.Contains("."))? filename.Split('.')[0] + ".ttf": filename + ".ttf" ;
                try
                {
                    return LoadUtils.GetFileFromStoree(name, "fonts");
                }
                catch
                {
                    return null;
                }
            }
            else if (ResourceType == "Font")
            {
                var name = filename.Replace(".jpg", ".ttf").Replace(".png", ".ttf");

                try
                {
                    return LoadUtils.GetFileFromStoree(name, "fonts");
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
                return LoadUtils.GetFileFromStoree(filename, "server" + ResourceType);
        }

        /// <summary>
        /// Set only while a request is in flight; cleared by the completion handler and read by
        /// cancel.
        /// </summary>
        WebClient webClient;

        Uri uri;

        /// <summary>
        /// 下载的文件
        /// </summary>
        public string filename;

        /// <summary>
        /// Cancels any pending request, then calls the completion handler directly with null args.
        /// That handler detaches the client's handlers and raises downloadCompleted with a null
        /// Result, taking its null-args branch, which sets Status to Error after this method set
        /// Canceled.
        /// </summary>
        void cancel()
        {
            if (webClient != null)
                webClient.CancelAsync();
            Status = FileDownLoadStatus.Canceled;
            // When a client exists, its handlers are removed inside this call, so a later
            // completion of the cancelled request does not run the handler again.
            webClient_OpenReadCompleted(webClient, null);
        }
        /// <summary>
        /// 文件总字节数
        /// </summary>
        private double totalBytes;
        private int downLoadPercent;

        private FileDownLoadStatus status;

        /// <summary>
        /// Creates a fresh WebClient on every call and picks the address by ResourceType. Only
        /// "WaiImage" reads the uri field set by the constructors; every other type builds its
        /// address here.
        /// </summary>
        private void downfromWebSite()
        {
            Status = FileDownLoadStatus.Pending;

            webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);

            if (this.ResourceType == "ExprotImage")
            {
                webClient.OpenReadAsync(new Uri("http://export.vendor.example/images/" + filename), null);
            }
            else if (ResourceType == "Dll")
            {
                if (MoldViewModel.OSVersion1 < 6 && MoldViewModel.OSVersion1 > 3)
                    webClient.OpenReadAsync(new Uri("https://downloads.vendor.example/xp/" + filename), null);
                else
                    webClient.OpenReadAsync(new Uri("https://downloads.vendor.example/" + filename), null);

            }
            else if (ResourceType == "Update")
            {
                // A new Guid in the query gives each update request a distinct address, so a
                // cached response is not reused.
                webClient.OpenReadAsync(new Uri("https://downloads.vendor.example/ValriLia.xap?g="+Guid.NewGuid()), null);
            }
            else if (ResourceType == "Font")
            {
                // Keeps the part before the first dot, e.g. "abc.png" requests "abc.ttf".
                var name = this.filename.Split('.')[0] + ".ttf";
                webClient.OpenReadAsync(new Uri("http://r.vendor.example/fonts/" + name), null);
            }
            else if (ResourceType == "CustomerFont")
            {
                // E.g. "abc.png" requests "abc/abc.ttf" under the customer font path.
                var name = this.filename.Split('.')[0];

                var u = new Uri("http://www.vendor.example/customerFonts/" + name + "/" + name + ".ttf");
                webClient.OpenReadAsync(u, null);
            }

            else if (ResourceType == "ProductResource")
            {
                webClient.OpenReadAsync(new Uri("http://m.vendor.example/mresource/" + filename), null);
            }
            else if (ResourceType == "WaiImage")
            {
                webClient.OpenReadAsync(uri, null);
            }
            else
            {
                // Among the remaining types, any filename of exactly 40 characters goes to the rd
                // path, whatever its type.
                if (filename.Length == 40)
                {
                    webClient.OpenReadAsync(new Uri("http://r.vendor.example/rd/" + filename), null);
                }
                else
                {
                    if (ResourceType == "Product") //  /mold/{guid}
                    {
                        // Without a product guid, "Product" uses the service handler like the
                        // other types; with one, it uses the mold path plus the guid.
                        if (productguidid == default(Guid))
                        {
                            // E.g. type "Product" and filename "12" request
                            // "/Services/GetProduct.ashx?ID=12" on the host the application was
                            // loaded from.
                            webClient.OpenReadAsync(new Uri(Application.Current.Host.Source, string.Format("/Services/Get{0}.ashx?ID={1}", ResourceType, filename)));

                        }
                        else
                        {
                            var uri = new Uri("http://m.vendor.example/mold/" + productguidid);
                            webClient.OpenReadAsync(uri);
                        }
                    }

                    else
                        webClient.OpenReadAsync(new Uri(Application.Current.Host.Source, string.Format("/Services/Get{0}.ashx?ID={1}", ResourceType, filename)));
                }
            }
        }

        /// <summary>
        /// The first progress event, seen while totalBytes is still 0, records the total size and
        /// switches Status to Loading; every event updates the percentage.
        /// </summary>
        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (totalBytes == 0)
            {
                TotalBytes = e.TotalBytesToReceive;
                Status = FileDownLoadStatus.Loading;
            }
            DownLoadPercent = e.ProgressPercentage;
        }

        /// <summary>
        /// Completion handler for every request and for cancel. It first unsubscribes from the
        /// sender and drops the client reference, so a later Start creates a new client. The branch
        /// order matters: null args, then Cancelled, then Error, and only then is e.Result read,
        /// because WebClient throws when Result is read after an error or a cancel.
        /// </summary>
        private void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            WebClient web = sender as WebClient;
            if (web != null)
            {
                web.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                web.OpenReadCompleted -= new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            }
            web = null;
            webClient = null;
            // Only cancel passes null args; the case is reported as an error with a timeout
            // message.
            if (e == null)
            {
                this.Status = FileDownLoadStatus.Error;
                var arg = new DownloadCompletedEventArgs();
                arg.ErrorMessage = "下载失败，可能是超时";
                arg.Result = null;
                if (downloadCompleted != null)
                    downloadCompleted(this, arg);

                return;
            }
            else if (e.Cancelled)
            {
                this.Status = FileDownLoadStatus.Canceled;
                var arg = new DownloadCompletedEventArgs();
                arg.ErrorMessage = "已取消下载";
                arg.Result = null;
                if (downloadCompleted != null)
                    downloadCompleted(this, arg);
            }

            else if (e.Error != null)
            {
                this.Status = FileDownLoadStatus.Error;

                // Replaces the generic text the Status setter just wrote with the actual exception
                // message.
                this.ResultText = e.Error.Message;

                var arg = new DownloadCompletedEventArgs();
                arg.ErrorMessage = e.Error.Message;
                arg.Result = null;
                if (downloadCompleted != null)
                    downloadCompleted(this, arg);
            }
            else
            {
                var arg = new DownloadCompletedEventArgs();
                // An empty response leaves Status unchanged and Result null. Requests started in
                // this class pass no user state, so they get the "file not found" message.
                if (e.Result.Length == 0)
                {
                    if (e.UserState != null)
                        arg.ErrorMessage = "加载失败了！";
                    else
                        arg.ErrorMessage = "未找到文件";
                }
                else
                {
                    // Most branches below cache the bytes; the font, custom font and server-type
                    // names and folders match what GetFileFormStorage reads on the next Start.
                    Status = FileDownLoadStatus.Complete;
                    if (ResourceType == "ExprotImage")
                    {
                        LoadUtils.SaveFileToStore(filename, "image", e.Result.GetAllBytes());
                        arg.Result = e.Result;
                    }
                    else if (ResourceType == "Update")
                    {
                        Loader.HideLoading();
                        // Local application data folder plus "CALTEVO", where the saved package is
                        // placed and from which the install command reads it.
                        var nativeDllDirectory = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}CALTEVO", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.DirectorySeparatorChar);

                        // On both outcomes this branch returns without raising downloadCompleted;
                        // the rest of the update is driven by dialogs.
                        bool isok = LoadUtils.SaveDll("ValriLia.xap", e.Result.GetAllBytes());
                        if (isok)
                        {
                            Loader.ShowLoadingNoTimeout("正在安装新版本，请稍候…");
                            // Installation starts 500 ms later through UIHelper.SetTimeout and
                            // then moves to a thread-pool thread, so the loading message shows
                            // first and the polling below does not block the UI thread.
                            var ms = 500;
                            Action upgradeInstallWithReopenDrive = () =>
                                {
                                    System.Threading.ThreadPool.QueueUserWorkItem((_) =>
                                        {
                                            var appsdir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Silverlight\\OutOfBrowser";
                                            // Snapshot of the existing out-of-browser app folders,
                                            // so the folder the install creates can be told apart
                                            // as new.
                                            var oldapps = Directory.EnumerateDirectories(appsdir).ToList();
                                            var docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                                            var commandArgs = "/install:\"" + nativeDllDirectory + "\\ValriLia.xap\" /origin:http://www.vendor.example/clientbin/ValriLia.xap /shortcut:desktop+startmenu /overwrite";

                                            string xappath = nativeDllDirectory + "\\ValriLia.xap";

                                            if (!File.Exists(xappath))
                                                Deployment.Current.Dispatcher.BeginInvoke(() => System.Windows.MessageBox.Show("xap不存在;" + xappath));

                                            // Runs the Silverlight launcher with the install
                                            // command line, overwriting the existing installation
                                            // and adding desktop and start-menu shortcuts.
                                            ShellExecute(IntPtr.Zero, "open", "sllauncher.exe", commandArgs, docs + "\\Microsoft Silverlight\\", 1);


                                            string applicaionpath = "";
                                            // Polls every 500 ms for at most 20 rounds (i runs 0,
                                            // 500, ... 9500), about 10 seconds. The first folder
                                            // not in the snapshot gives the new app id, followed
                                            // by one more second of waiting; if none appears, the
                                            // id stays empty.
                                            for (var i = 0; i < 10000; i += 500)
                                            {
                                                System.Threading.Thread.Sleep(500);
                                                var newapps = Directory.EnumerateDirectories(appsdir);
                                                foreach (var newapp in newapps)
                                                {
                                                    bool isnew = true;
                                                    foreach (var oldapp in oldapps)
                                                    {
                                                        if (oldapp == newapp)
                                                        {
                                                            isnew = false;
                                                            break;
                                                        }
                                                    }
                                                    if (isnew)
                                                    {
                                                        applicaionpath = new DirectoryInfo(newapp).Name;
                                                        break;
                                                    }
                                                }
                                                if (applicaionpath != "")
                                                {
                                                    System.Threading.Thread.Sleep(1000);
                                                    break;
                                                }
                                            }
                                            string appidpath;
                                            try
                                            {
                                                appidpath = GlobalConfig.InstallPath + "\\appid.txt";
                                                // Writes the new app id to appid.txt under the
                                                // install path in GB2312; on failure the user is
                                                // told on the UI thread and no restart dialog is
                                                // shown.
                                                File.WriteAllText(appidpath, applicaionpath, new ValriLia.GB2312.GB2312Encoding());
                                            }
                                            catch (Exception ex)
                                            {
                                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                    {
                                                        Loader.HideLoading();
                                                        MessageBox.Show("升级成功，但写appid出错，无法实现双击打开软件！" + ex.Message);
                                                    });
                                                return;
                                            }

                                            // Returns to the UI thread because what follows
                                            // creates downloaders and dialogs.
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                {
                                                    var files = new List<IDownLoader>();

                                                    var newmarker = nativeDllDirectory + "\\运行图旺旺.exe";
                                                    var newexeexist = File.Exists(newmarker);
                                                    // If the helper executable is missing, it is
                                                    // fetched, along with the icon if that is missing
                                                    // too, as non-cancelable "Dll" downloads, and the
                                                    // restart dialog waits for MultiLoading to complete;
                                                    // otherwise the dialog is shown at once.
                                                    if (!newexeexist)
                                                    {
                                                        var newexe = new ResourceDownloader("运行图旺旺.exe", "Dll", "新版配置文件5", false);
                                                        files.Add(newexe);

                                                        var ticofile = nativeDllDirectory + "\\tbffile.ico";
                                                        if (!File.Exists(ticofile))
                                                        {
                                                            var tic = new ResourceDownloader("tbffile.ico", "Dll", "新版配置文件6", false);
                                                            files.Add(tic);
                                                        }

                                                        if (files.Count > 0)
                                                        {
                                                            var multi = new MultiLoading(files);
                                                            Loader.ShowLoading(multi);
                                                            foreach (var item in files)
                                                            {
                                                                item.Start(true);
                                                            }
                                                            multi.downloadCompleted += (object s2, DownloadCompletedEventArgs args2) =>
                                                                {
                                                                    ShowUpdateRestartDialog(applicaionpath);
                                                                };
                                                        }
                                                        else
                                                        {
                                                            files = null;
                                                        }
                                                        // Runs right after the downloads are started, not
                                                        // after they finish.
                                                        Helps.regopentbf();
                                                        return;
                                                    }
                                                    ShowUpdateRestartDialog(applicaionpath);
                                                });
                                        });
                                };
                            UIHelper.SetTimeout(ms, upgradeInstallWithReopenDrive);
                            return;
                        }
                        else
                        {
                            MessageBox.Show("自动更新到新版本图旺旺失败,联系qq：100000001");
                            return;
                        }
                    }
                    else if (ResourceType == "Dll")
                    {
                        // Dll bytes are saved through SaveDll; arg.Result stays null, so
                        // subscribers get only the completion signal.
                        LoadUtils.SaveDll(filename, e.Result.GetAllBytes());
                    }
                    else if (ResourceType == "Font")
                    {
                        try
                        {
                            // These three named files are passed on to subscribers but are not
                            // written to the font cache.
                            if (filename != "6c04cfa7-fd79-4a63-a7aa-608421dee454.png" && filename != "fc0e2ac7-149d-43c2-a51e-87ff7c7bcff8.png" && filename != "39f9bc82-4ecb-409b-a1ee-527e3da262ea.png")
                            {
                                LoadUtils.SaveFileToStore(filename.Replace(".jpg", ".ttf").Replace(".png", ".ttf"), "fonts", e.Result.GetAllBytes());
                            }
                        }
                        finally
                        {
                            // In a finally block, so the stream is rewound and attached even if
                            // saving throws; the exception still propagates, so downloadCompleted
                            // is not raised in that case.
                            e.Result.Position = 0;
                            arg.Result = e.Result;
                        }

                    }
                    else if (ResourceType == "CustomerFont")
                    {
                        try
                        {


                            // Uses the same naming rule GetFileFormStorage applies to custom
                            // fonts, so the cached copy is found on the next Start.
                            var name = (filename.Contains(".")) ? filename.Split('.')[0] + ".ttf" : filename + ".ttf";
                            LoadUtils.SaveFileToStore(name, "fonts", e.Result.GetAllBytes());
                        }
                        finally
                        {
                            e.Result.Position = 0;
                            arg.Result = e.Result;
                        }

                    }
                    else if (ResourceType == "WaiImage")
                    {
                        try
                        {
                            // For these images the title, not the filename, is the storage name.
                            LoadUtils.SaveFileToStore(this.LoadTitle, "image", e.Result.GetAllBytes());
                        }
                        finally
                        {
                            e.Result.Position = 0;
                            arg.Result = e.Result;
                        }
                    }
                    else
                    {
                        // The same three names as in the font branch are skipped; every other
                        // resource is saved under "server" plus its type.
                        if (filename != "6c04cfa7-fd79-4a63-a7aa-608421dee454.png" && filename != "fc0e2ac7-149d-43c2-a51e-87ff7c7bcff8.png" && filename != "39f9bc82-4ecb-409b-a1ee-527e3da262ea.png")
                        {
                            LoadUtils.SaveFileToStore(filename, "server" + ResourceType, e.Result.GetAllBytes());
                        }
                        // Rewinds after the copy so the consumer reads the stream from its start.
                        e.Result.Position = 0;
                        arg.Result = e.Result;
                    }
                }
                // Also raised for empty responses, with Result null and the error message set.
                if (downloadCompleted != null)
                {
                    downloadCompleted(this, arg);
                }

            }

        }

        /// <summary>
        /// 跨进程启动xap
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="lpOperation">操作命令 open</param>
        /// <param name="lpFile">要启动的可执行程序路径</param>
        /// <param name="lpParameters">参数</param>
        /// <param name="lpDirectory"></param>
        /// <param name="nShowCmd"></param>
        /// <returns></returns>
        [DllImport( "shell32.dll" )]
        public static extern IntPtr ShellExecute( IntPtr hwnd, string lpOperation, string lpFile,string lpParameters, string lpDirectory, int nShowCmd );

        /// <summary>
        /// Hides the loading view and offers a restart; the restart button calls
        /// TriggerUpdateReopen with the app id found during installation.
        /// </summary>
        private static void ShowUpdateRestartDialog(string newappid)
        {
            Loader.HideLoading();
            Loader.ShowOpDialog( "系统消息", new HyperlinkHelp( "更新成功", "您已更新到最新版本图旺旺\n点击【重启软件】将自动保存当前文档并进入新版本。", "查看更新了什么?", "https://www.vendor.example/upgradelog.html" ),
                    OPDialogButtons.Submit | OPDialogButtons.Close, submitText: "重启软件", onSubmit: delegate
                    {
                        TriggerUpdateReopen(newappid);
                    }, cancelText: "取消",
                    onCancel: null, closeText: "关闭", onClose: null, enableMaskClose: false );
        }
        /// <summary>
        /// Uses the given app id or, when that is empty, the id the platform reports for the
        /// application's source, and asks the main view model to reopen the app. Any exception, or
        /// a missing view model, ends in a plain dialog asking the user to restart by hand.
        /// </summary>
        private static void TriggerUpdateReopen(string newappid)
        {
            try
            {
                var appid =newappid;
                if (string.IsNullOrEmpty( appid ))
                {
                    string fullAppId;
                    appid = System.Windows.Deployment.GetAppIdForUri( Application.Current.Host.Source, out fullAppId );
                }
                if (MainPage.viewModel != null) {
                    MainPage.viewModel.RequestReopenForMemory( true, appid, true );
                    return;
                }
            }
            catch { }
            Loader.HideLoading();
            Loader.ShowOpDialog( "系统消息", new HyperlinkHelp( "更新成功", "您已更新到最新版本图旺旺\n请重启软件使用新版本。", "查看更新了什么?", "https://www.vendor.example/upgradelog.html" ), null, "关闭", issumbitAfterclose: false );
        }

        #region IDisposable Members

        private bool _isDisposed = false;

        /// <summary>
        /// Clears the completion subscribers and the client reference the first time only; later
        /// calls do nothing. The finalizer calls it with false.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    downloadCompleted = null;
                    webClient = null;
                }
                downloadCompleted = null;
            }
            _isDisposed = true;
        }

        /// <summary>
        /// Public disposal; it suppresses the finalizer because the cleanup has already run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~ResourceDownloader()
        {
            Dispose(false);
        }

        #endregion
    }
}
