/*
 * Sets up the main editing page: the constructor builds the view model, starts loading the
 * client's fonts through a hidden, zero-size WebBrowser, and wires authentication and layout
 * events. The font path runs on timers and falls back step by step: script in a local page, then a
 * page on the host, then a fixed font list. Once fonts are known, it recovers a broken file or
 * opens the file path passed in through the clipboard. Formats in the psd, psb, ai and cdr group
 * wait for a login first. The full Loaded pass queues downloads of missing helper executables and
 * DLLs, records an app id file and sets isreloaded so later loads skip this work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GeneralInterFace;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Resources;
using System.IO;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using ValriLia.LoginUI;
using System.ServiceModel.DomainServices.Client;
using ValriLia.Web;
using FirstLook.ServiceModel.DomainServices.Client.Security;
using System.Windows.Threading;
using System.Runtime.Serialization.Json;
using ValriLia.GB2312;
using QuarafenNative.Utility;
using ImageTools;
using System.Xml.Linq;
using ImageTools.IO.Gif;
using System.Windows.Data;
using System.Windows.Interop;

namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        private void MainPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the flag means the next Loaded only rescales the page and does not rerun
            // the full setup.
            App.IsCALTEVO = false;
            // The named parts may not exist yet if the page unloads before its template is in
            // place, so nothing is closed then.
            if (daohanborder == null || showArea == null)
            {
                return;
            }
            if (this.daohanborder.IsOpen)
            {
                this.daohanborder.Close();
            }
        }
        public void removelogin()
        {
            // Handlers are removed before daohanborder is closed, so the Close below does not run
            // daohanborder_Closed.
            this.showArea.MouseLeftButtonDown-=new MouseButtonEventHandler(showArea_MouseLeftButtonDown);
            this.showArea.MouseLeftButtonUp -= new MouseButtonEventHandler(showArea_MouseLeftButtonUp);
            this.daohanborder.Closed -=new EventHandler(daohanborder_Closed);
            this.daohanborder.Loaded -= new RoutedEventHandler(daohanborder_Loaded);
            adorner.MouseRightButtonDown -= new MouseButtonEventHandler(adorner_MouseRightButtonDown);
            adorner.MouseRightButtonUp -= new MouseButtonEventHandler(adorner_MouseRightButtonUp);
            if (this.daohanborder.IsOpen)
            {
                this.daohanborder.Close();
            }
            // With Loaded and Unloaded detached, taking the page out of and back into the tree no
            // longer triggers setup or teardown.
            this.Loaded -= new RoutedEventHandler(MainPage_Loaded);
            this.Unloaded -= new RoutedEventHandler(MainPage_Unloaded);
            // The adorner is taken off the paper and the login control out of its container, so
            // both can be attached elsewhere.
            this.paper.Children.Remove(adorner);
            this.loginContainer.Child = null;
        }

        private void adbrowser_Loaded(object sender, RoutedEventArgs e)
        {
            WebBrowser adbrowser = sender as WebBrowser;
            string allfonts = "";
            // The browser only gets its content when it is in the visual tree, so the script call
            // waits one second after Loaded to give the page time to define getSystemFonts.
            System.Windows.Threading.DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (ss, ee) =>
            {
                timer.Stop();
                // The timer fires once; stopping it and dropping the reference keeps the font load
                // from repeating.
                timer = null;
                try
                {
                    allfonts = (string)adbrowser.InvokeScript("getSystemFonts");
                    // The script result is handed to MoldViewModel.InitFonts together with the
                    // fixed string used by every call in this file.
                    MoldViewModel.InitFonts("asdfasdf#@#45aa#", allfonts);

                    this.LayoutRoot.Children.Remove(adbrowser);
                    adbrowser = null;
                    // Both font lists are raised so controls bound to them reread the newly loaded
                    // fonts.
                    viewModel.RaisePropertyChanged("ClientFonts");
                    viewModel.RaisePropertyChanged("PIcFonts");
                    // A broken file takes precedence over the file passed on the clipboard; only
                    // one of the two is opened.
                    if (MoldViewModel.HasBrokenFile())
                    {
                        viewModel.RecoverBrokenFile();
                    }
                    else if (this.openingfile != null)
                    {
                        // The comparison is on the lower-cased extension, so ".PSD" and ".psd"
                        // both need a login.
                        if (openingfile.Extension.ToLower() == ".psd" ||
                            openingfile.Extension.ToLower() == ".psb"||
                            openingfile.Extension.ToLower() == ".ai" ||
                            openingfile.Extension.ToLower() == ".cdr")
                        {
                            if (!WebContext.Current.User.IsAuthenticated)
                            {
                                var authService = WebContext.Current.Authentication;
                                // authService_LoggedIn opens the file after the login and removes
                                // itself, so the open happens once.
                                authService.LoggedIn += new EventHandler<AuthenticationEventArgs>(authService_LoggedIn);
                                Login.ShowLogin();
                                return;
                            }
                        }
                        viewModel.OpenFile(openingfile);
                        try
                        {
                            // The clipboard is emptied after opening so the same path is not
                            // picked up again by a later constructor; a clipboard failure is
                            // ignored.
                            Clipboard.SetText("");
                        }
                        catch { }                        
                    }
                }
                catch (Exception ex)//加载dom模式加载不出,尝试b/s模式加载
                {
                    LayoutRoot.Children.Remove(adbrowser);
                    adbrowser = null;
                    // The fallback loads 2.htm from the same host the application came from, using
                    // the upper-cased host kept in htmlurl.
                    WebBrowser adbrowser2 = new WebBrowser();
                    adbrowser2.Navigate(new Uri("http://"+htmlurl+"/2.htm"));
                    adbrowser2.Width = 0;
                    adbrowser2.Height = 0;
                    adbrowser2.Loaded += adbrowser2_Loaded;
                    LayoutRoot.Children.Add(adbrowser2);// 一定要这样引用，否则好像被gc干掉看不到内容
                }
            };
            timer.Start();
        }

        

        /// <summary>
        /// Runs once after a login triggered by a file that needs it: it unsubscribes itself, then
        /// opens openingfile.
        /// </summary>
        void authService_LoggedIn(object sender, AuthenticationEventArgs e)
        {
            var authService = sender as AuthenticationService;
            authService.LoggedIn -= new EventHandler<AuthenticationEventArgs>(authService_LoggedIn);
            viewModel.OpenFile(openingfile);
        }

        private void adbrowser2_Loaded(object sender, RoutedEventArgs e)
        {
            // Handles the second, host-served page: it waits two seconds, tries the script, and on
            // failure waits three more seconds for a last try.
            WebBrowser adbrowser = sender as WebBrowser;
            string allfonts = "";
            System.Windows.Threading.DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += (ss, ee) =>
            {
                timer.Stop();
                timer = null;
                try
                {
                    allfonts = (string)adbrowser.InvokeScript("getSystemFonts");
                    MoldViewModel.InitFonts("asdfasdf#@#45aa#", allfonts);
                    this.LayoutRoot.Children.Remove(adbrowser);
                    adbrowser = null;
                    viewModel.RaisePropertyChanged("ClientFonts");
                    viewModel.RaisePropertyChanged("PIcFonts");
                    if (MoldViewModel.HasBrokenFile())
                    {
                        viewModel.RecoverBrokenFile();
                    }
                }
                catch (Exception ex)
                {
                    // The first error is shown to the user before the three-second retry is
                    // scheduled.
                    MessageBox.Show(ex.Message);
                    System.Windows.Threading.DispatcherTimer timer2 = new DispatcherTimer();
                    timer2.Interval = TimeSpan.FromSeconds(3);
                    timer2.Tick += (ticksender, tickargs) =>
                    {
                        timer2.Stop();
                        timer2 = null;
                        try
                        {
                            allfonts = (string)adbrowser.InvokeScript("getSystemFonts");
                            MoldViewModel.InitFonts("asdfasdf#@#45aa#", allfonts);
                            this.LayoutRoot.Children.Remove(adbrowser);
                            viewModel.RaisePropertyChanged("ClientFonts");
                            viewModel.RaisePropertyChanged("PIcFonts");
                            if (MoldViewModel.HasBrokenFile())
                            {
                                viewModel.RecoverBrokenFile();
                            }
                        }
                        catch (Exception ex1)
                        {
                            LayoutRoot.Children.Remove(adbrowser);
                            adbrowser = null;
                            // When the script still fails, a fixed comma-separated list of three
                            // font names is used so the editor still has fonts to offer.
                            MoldViewModel.InitFonts("asdfasdf#@#45aa#", "黑体,宋体,times new roman");
                            MessageBox.Show("加载客户端字体失败,可能是您IE浏览器禁用了javascript,客服qq：100000000\r\n" + ex1.Message);
                            // A broken file is recovered even on the fallback path, since the font
                            // timers are where recovery otherwise happens.
                            if (MoldViewModel.HasBrokenFile())
                            {
                                viewModel.RecoverBrokenFile();
                            }
                        }
                    };
                    timer2.Start();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Tries the script at once and, on failure, once more after three seconds; it unsubscribes
        /// itself first so it handles only one Loaded event.
        /// </summary>
        private void adbrowser1_Loaded(object sender, RoutedEventArgs e)
        {
            WebBrowser adbrowser = sender as WebBrowser;
            adbrowser.Loaded -= new RoutedEventHandler(adbrowser1_Loaded);
            string allfonts = "";
            try
            {
                allfonts = (string)adbrowser.InvokeScript("getSystemFonts");
                MoldViewModel.InitFonts("asdfasdf#@#45aa#", allfonts);
                this.LayoutRoot.Children.Remove(adbrowser);
            }
            catch (Exception ex)
            {
                System.Windows.Threading.DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(3);
                timer.Tick += (ss, ee) =>
                {
                    timer.Stop();
                    timer = null;
                    try
                    {
                        allfonts = (string)adbrowser.InvokeScript("getSystemFonts");
                        MoldViewModel.InitFonts("asdfasdf#@#45aa#", allfonts);
                        this.LayoutRoot.Children.Remove(adbrowser);
                    }
                    catch (System.Exception ex1)
                    {
                        // On the second failure only a message is shown; no fallback font list is
                        // set here.
                        MessageBox.Show("加载客户端字体失败;" + ex1.Message);
                    }
                };
                timer.Start();
            }
        }
        /// <summary>
        /// Order matters: MainPage.Current and the adorner must exist before the view model and
        /// paper are set up, and handlers are attached last.
        /// </summary>
        internal MainPage()
        {
            InitializeComponent();
            MainPage.Current = this;
            // The host of the source the application came from, upper-cased, is what the fallback
            // font page is built from.
            htmlurl = System.Windows.Application.Current.Host.Source.Host.ToUpper();
            if (adorner == null)
            {
                adorner = new Adorner();
            }
            // When Config.showLayersDownLine is set, topline is shown in place of topline2.
            if (adorner != null && adorner.topline != null)
            {
                if (Config.showLayersDownLine)
                {
                    adorner.topline2.Visibility = Visibility.Collapsed;
                    adorner.topline.Visibility = Visibility.Visible;
                }
            }
            // The font browser is only created when fonts are not yet loaded and the page has not
            // already gone through a full Loaded pass.
            if (!MoldViewModel.isinitclientfonts && !isreloaded)
            {
                var adbrowser = new WebBrowser();
                // 1.htm is read from the application's resources and shown as a string, so the
                // first font try needs no request to the host.
                StreamResourceInfo streamResourceInfo = Application.GetResourceStream(new Uri("1.htm", UriKind.Relative));
                var sr = new StreamReader(streamResourceInfo.Stream);
                string html = sr.ReadToEnd();
                adbrowser.NavigateToString(html);
                adbrowser.Width = 0;
                adbrowser.Height = 0;
                adbrowser.Loaded += new RoutedEventHandler(adbrowser_Loaded);
                this.LayoutRoot.Children.Add(adbrowser);  // 一定要这样引用，否则好像被gc干掉看不到内容
            }


            MainPage.Login = new LoginStatus();
            this.loginContainer.Child = MainPage.Login;

            // Display settings are copied from Config once, when the page is built.
            this.showGrid = Config.showGrid;
            this.gridWidth = Config.gridWidth;
            this.gridChildNum = Config.gridChildNum;
            this.dw = Config.dw;
            this.ShowRef = Config.showRef;
            this.maskOpacity = Config.maskOpacity;
            this.gridDW = Config.gridDW;

            // An existing view model is reused; the clipboard is only read when a new one has to
            // be created.
            if (viewModel == null)
            {
                string readtext = null;
                try
                {
                    // Reading the clipboard can throw, for example when access is refused;
                    // readtext then stays null and an empty model is built.
                    readtext = Clipboard.GetText();
                }
                catch (Exception ex)
                { 
                    
                }
                if (readtext != null)
                {
                    // A "zztww" prefix turns on silent login checks and hides the recovery items,
                    // then the five prefix characters are cut off, so "zztwwC:\a.psd" becomes
                    // "C:\a.psd".
                    if (readtext.StartsWith("zztww"))
                    {
                        LoginStatus.SilentCheck = true;
                        recoveritems.Visibility = Visibility.Collapsed;
                        readtext = readtext.Substring(5);
                    }
                    // Only a path that exists as a file is opened; the true first argument builds
                    // the model for a file that will be opened once fonts are loaded.
                    if (File.Exists(readtext))
                    {
                        Loader.ShowLoading("打开文件中，请稍候");
                        this.openingfile = new System.IO.FileInfo(readtext);
                        viewModel = new MoldViewModel(true, isinittest: true);
                    }
                    else
                    {
                        viewModel = new MoldViewModel(false, isinittest: true);
                    }
                }
                else
                {
                    viewModel = new MoldViewModel(false, isinittest: true);
                }

            }
            // The view model becomes the DataContext before InitPaper, so the paper's bindings see
            // it.
            base.DataContext = viewModel;

            this.InitPaper();

            scaleViewBox.SizeChanged += new SizeChangedEventHandler(scaleViewBox_SizeChanged);
            // The snapshot login and logout handlers keep the online snapshot card in step with
            // the login state, which is also set once right away.
            WebContext.Current.Authentication.LoggedIn += new EventHandler<AuthenticationEventArgs>(Authentication_Snapshot_LoggedIn);
            WebContext.Current.Authentication.LoggedOut += new EventHandler<AuthenticationEventArgs>(Authentication_Snapshot_LoggedOut);

            this.UpdateOnlineSnapshotCardVisibility();

            this.Loaded += this.MainPage_Loaded;
            this.Unloaded += this.MainPage_Unloaded;
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {

            // The scale is the host height divided by the page height, e.g. 1080 / 900 = 1.2, and
            // is shared with FloatableWindow and GlobalConfig.
            System.Windows.Controls.FloatableWindow.SystemScale = GlobalConfig.SystemScale = Application.Current.Host.Content.ActualHeight / this.ActualHeight;
            // While App.IsCALTEVO is false this Loaded only rescales, sets the flag and clears
            // memory; the full setup below runs on a Loaded that finds the flag already set.
            if (!App.IsCALTEVO)
            {
                this.updatescaleAll(false);
                App.IsCALTEVO = true;
                this.clearMemory1();
                return;
            }
            App.IsCALTEVO = true;
            this.ver.Text = "v" + 8.9;
            Binding bindingprop = new Binding();
            bindingprop.Path = new PropertyPath("SelectedContainer");
            bindingprop.Source = viewModel;
            bindingprop.Mode = BindingMode.TwoWay;
            // The adorner follows SelectedContainer two ways: selecting in the view model moves
            // the adorner, and adorner changes write back to the selection.
            adorner.SetBinding(Adorner._adornedObjectProperty, bindingprop);
            paper.Children.Add(adorner);
            adorner.Visibility = Visibility.Collapsed;

            this.layerPanel.VerticalOffset = 20;
            // Layout is brought up to date so fitToScreen measures real sizes rather than zeros.
            this.UpdateLayout();
            this.fitToScreen();
            adorner.MouseRightButtonDown += new MouseButtonEventHandler(adorner_MouseRightButtonDown);
            adorner.MouseRightButtonUp += new MouseButtonEventHandler(adorner_MouseRightButtonUp);
            // After the first full pass the file, recovery and download steps are skipped.
            if (isreloaded)
            {
                return;
            }
            // Nothing to open and nothing to recover: the start asks what to begin with.
            if (this.openingfile == null && !MoldViewModel.HasBrokenFile())
            {
                viewModel.ShowStartDialog();
            }
            // When fonts are already loaded the file can be recovered or opened here; otherwise
            // the font timers do it.
            if (MoldViewModel.isinitclientfonts)
            {
                if (MoldViewModel.HasBrokenFile())
                {
                    viewModel.RecoverBrokenFile();
                }
                else if (this.openingfile != null)
                {
                    if (openingfile.Extension.ToLower() == ".psd" ||
                        openingfile.Extension.ToLower() == ".psb" || 
                        openingfile.Extension.ToLower() == ".ai" ||
                        openingfile.Extension.ToLower() == ".cdr")
                    {
                        if (!WebContext.Current.User.IsAuthenticated)
                        {
                            var authService = WebContext.Current.Authentication;
                            authService.LoggedIn += new EventHandler<AuthenticationEventArgs>(authService_LoggedIn);
                            Login.ShowLogin();
                            return;
                        }
                    }
                    viewModel.OpenFile(openingfile);
                    try
                    {
                        Clipboard.SetText("");
                    }
                    catch { }                    
                }
            }
            else
            {
                // If fonts are still not loaded after twenty seconds, a broken file is recovered
                // anyway without waiting for them.
                UIHelper.SetTimeout(20000, () =>
                {
                    if (!MoldViewModel.isinitclientfonts)
                    {
                        if (MoldViewModel.HasBrokenFile())
                        {
                            viewModel.RecoverBrokenFile();
                        }
                    }
                });
            }

            // Helpers are kept in a CALTEVO folder under My Documents; a failure to create it is
            // ignored and the file checks below then queue downloads.
            string targetpath = string.Format(CultureInfo.InvariantCulture, "{0}{1}CALTEVO", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), System.IO.Path.DirectorySeparatorChar);
            if (!Directory.Exists(targetpath))
            {
                try
                {
                    Directory.CreateDirectory(targetpath);
                }
                catch { }
            }

            List<IDownLoader> downloaders = new List<IDownLoader>();
            string exepath = targetpath + "\\twwconvert86.exe";
            if (!System.IO.File.Exists(exepath))
            {
                ResourceDownloader twwconvert86 = new ResourceDownloader("twwconvert86.exe", "Dll", "新版配置文件1");
                downloaders.Add(twwconvert86);
            }
            else
            {
                FileInfo info = new FileInfo(exepath);
                // A file under 5,000,000 bytes counts as incomplete and is fetched again, e.g. a
                // 4,800,000 byte copy is queued while a 6,000,000 byte one is kept.
                if (info.Length < 5000000)
                {
                    ResourceDownloader twwconvert86 = new ResourceDownloader("twwconvert86.exe", "Dll", "新版配置文件1");
                    downloaders.Add(twwconvert86);
                }
            }
            string movpath = targetpath + "\\ffmpeg.exe";
            if (!System.IO.File.Exists(movpath))
            {
                ResourceDownloader movdownload = new ResourceDownloader("ffmpeg.exe", "Dll", "新版配置文件2");
                downloaders.Add(movdownload);
            }
            string movpath2 = targetpath + "\\ffprobe.exe";
            if (!System.IO.File.Exists(movpath2))
            {
                ResourceDownloader movdownload2 = new ResourceDownloader("ffprobe.exe", "Dll", "新版配置文件3");
                downloaders.Add(movdownload2);
            }


            string newttfpath = targetpath + "\\TTFNameLibrary.dll";
            if (!System.IO.File.Exists(newttfpath))
            {
                ResourceDownloader ttfdownload = new ResourceDownloader("TTFNameLibrary.dll", "Dll", "字体配置");
                downloaders.Add(ttfdownload);
            }

            // The presence of the SysWOW64 folder is taken as a 64-bit Windows, which picks the
            // 64-bit or 32-bit executable and DLL pair.
            if (Directory.Exists("C:\\Windows\\SysWOW64"))
            {
                string gs64win64path = targetpath + "\\gswin64c.exe";
                if (!System.IO.File.Exists(gs64win64path))
                {
                    ResourceDownloader gs64win64download = new ResourceDownloader("gswin64c.exe", "Dll", "新版配置文件4");
                    downloaders.Add(gs64win64download);
                }
                string gsdll64path = targetpath + "\\gsdll64.dll";
                if (!System.IO.File.Exists(gsdll64path))
                {
                    ResourceDownloader gsdll64download = new ResourceDownloader("gsdll64.dll", "Dll", "新版配置文件5");
                    downloaders.Add(gsdll64download);
                }
            }
            else
            {
                string gs32win32path = targetpath + "\\gswin32c.exe";
                if (!System.IO.File.Exists(gs32win32path))
                {
                    ResourceDownloader gs32win32download = new ResourceDownloader("gswin32c.exe", "Dll", "新版配置文件4");
                    downloaders.Add(gs32win32download);
                }
                string gsdll32path = targetpath + "\\gsdll32.dll";
                if (!System.IO.File.Exists(gsdll32path))
                {
                    ResourceDownloader gsdll32download = new ResourceDownloader("gsdll32.dll", "Dll", "新版配置文件5");
                    downloaders.Add(gsdll32download);
                }
            }


            // A runtime DLL is only downloaded when it is missing from the helper folder and from
            // all three Windows system folders.
            bool mfc110u_cron = System.IO.File.Exists(targetpath + "\\mfc110u.dll") ||
                                  System.IO.File.Exists("c:\\windows\\system\\mfc110u.dll") ||
                                  System.IO.File.Exists("c:\\windows\\system32\\mfc110u.dll") ||
                                  System.IO.File.Exists("c:\\windows\\SysWOW64\\mfc110u.dll");
            if (!mfc110u_cron)
            {
                ResourceDownloader mfc110udownload = new ResourceDownloader("mfc110u.dll", "Dll", "新版配置文件6");
                downloaders.Add(mfc110udownload);
            }
            bool mfc110ud_cron = System.IO.File.Exists(targetpath + "\\mfc110ud.dll") ||
                        System.IO.File.Exists("c:\\windows\\system\\mfc110ud.dll") ||
                        System.IO.File.Exists("c:\\windows\\system32\\mfc110ud.dll") ||
                        System.IO.File.Exists("c:\\windows\\SysWOW64\\mfc110ud.dll");
            if (!mfc110ud_cron)
            {
                ResourceDownloader mfc110uddownload = new ResourceDownloader("mfc110ud.dll", "Dll", "新版配置文件7");
                downloaders.Add(mfc110uddownload);
            }
            bool msvcp110cron = System.IO.File.Exists(targetpath + "\\msvcp110.dll") ||
                        System.IO.File.Exists("c:\\windows\\system\\msvcp110.dll") ||
                        System.IO.File.Exists("c:\\windows\\system32\\msvcp110.dll") ||
                        System.IO.File.Exists("c:\\windows\\SysWOW64\\msvcp110.dll");
            if (!msvcp110cron)
            {
                ResourceDownloader msvcp110download = new ResourceDownloader("msvcp110.dll", "Dll", "新版配置文件8");
                downloaders.Add(msvcp110download);
            }
            bool msvcp110dcron = System.IO.File.Exists(targetpath + "\\msvcp110d.dll") ||
                        System.IO.File.Exists("c:\\windows\\system\\msvcp110d.dll") ||
                        System.IO.File.Exists("c:\\windows\\system32\\msvcp110d.dll") ||
                        System.IO.File.Exists("c:\\windows\\SysWOW64\\msvcp110d.dll");
            if (!msvcp110dcron)
            {
                ResourceDownloader msvcp110ddownload = new ResourceDownloader("msvcp110d.dll", "Dll", "新版配置文件9");
                downloaders.Add(msvcp110ddownload);
            }

            bool msvcr110cron = System.IO.File.Exists(targetpath + "\\msvcr110.dll") ||
            System.IO.File.Exists("c:\\windows\\system\\msvcr110.dll") ||
            System.IO.File.Exists("c:\\windows\\system32\\msvcr110.dll") ||
            System.IO.File.Exists("c:\\windows\\SysWOW64\\msvcr110.dll");
            if (!msvcr110cron)
            {
                ResourceDownloader msvcr110download = new ResourceDownloader("msvcr110.dll", "Dll", "新版配置文件10");
                downloaders.Add(msvcr110download);
            }
            bool msvcr110dcron = System.IO.File.Exists(targetpath + "\\msvcr110d.dll") ||
            System.IO.File.Exists("c:\\windows\\system\\msvcr110d.dll") ||
            System.IO.File.Exists("c:\\windows\\system32\\msvcr110d.dll") ||
            System.IO.File.Exists("c:\\windows\\SysWOW64\\msvcr110d.dll");
            if (!msvcr110dcron)
            {
                ResourceDownloader msvcr110ddownload = new ResourceDownloader("msvcr110d.dll", "Dll", "新版配置文件11");
                downloaders.Add(msvcr110ddownload);
            }

            bool mscmscron = System.IO.File.Exists(targetpath + "\\mscms.dll") ||
            System.IO.File.Exists("c:\\windows\\system\\mscms.dll") ||
            System.IO.File.Exists("c:\\windows\\system32\\mscms.dll") ||
            System.IO.File.Exists("c:\\windows\\SysWOW64\\mscms.dll");
            if (!mscmscron)
            {
                ResourceDownloader mscmsdownload = new ResourceDownloader("mscms.dll", "Dll", "新版配置文件12");
                downloaders.Add(mscmsdownload);
            }
            bool vcomp100cron = System.IO.File.Exists(targetpath + "\\vcomp100.dll") ||
            System.IO.File.Exists("c:\\windows\\system\\vcomp100.dll") ||
            System.IO.File.Exists("c:\\windows\\system32\\vcomp100.dll") ||
            System.IO.File.Exists("c:\\windows\\SysWOW64\\vcomp100.dll");
            if (!vcomp100cron)
            {
                ResourceDownloader vcomp100download = new ResourceDownloader("vcomp100.dll", "Dll", "新版配置文件12");
                downloaders.Add(vcomp100download);
            }

            string w2ppath = targetpath + "\\w2p.exe";
            if (!System.IO.File.Exists(w2ppath))
            {
                ResourceDownloader w2pdownload = new ResourceDownloader("w2p.exe", "Dll", "新版配置文件13");
                downloaders.Add(w2pdownload);
            }
            string textpath = targetpath + "\\Aspose.Words.dll";
            if (!System.IO.File.Exists(textpath))
            {
                ResourceDownloader asposetextdown = new ResourceDownloader("Aspose.Words.dll", "Dll", "新版配置文件14");
                downloaders.Add(asposetextdown);
            }
            // All missing files share one MultiLoading progress view and are started together;
            // when nothing is missing the list is dropped.
            if (downloaders.Count > 0)
            {
                MultiLoading mloading = new MultiLoading(downloaders);
                Loader.ShowLoading(mloading);
                foreach (var item in downloaders)
                {
                    item.Start(true);
                }
            }
            else
            {
                downloaders = null;
            }
            try
            {
                try
                {
                    string appid = "";
                    // The first dot-separated part of the app id is combined with a fixed suffix
                    // and written to appid.txt in the install folder, only when it differs from
                    // what the file holds.
                    string appidforuri = Deployment.GetAppIdForUri(Application.Current.Host.Source, out appid);
                    string[] caltevo = appidforuri.Split('.');
                    string dnsSafeHost = caltevo[0] + ".www.editor.example";
                    string appSetPath = GlobalConfig.InstallPath + "\\appid.txt";
                    string existappid = "";
                    bool exists = System.IO.File.Exists(appSetPath);
                    if (exists)
                    {
                        existappid = System.IO.File.ReadAllText(appSetPath);
                    }
                    if (dnsSafeHost != existappid)
                    {
                        // The file is written with GB2312 encoding.
                        System.IO.File.WriteAllText(appSetPath, dnsSafeHost, new GB2312Encoding());
                    }
                    try
                    {
                        var adList = new[]
                        {
                            "Assets/df4019ac-cd16-4f8d-b396-c5edb608c24b.png"
                        };
                        // Errors while setting up the native resource folder are ignored, so the
                        // app id step still counts as done.
                        NativeDllHP.SetupNativeResourceFolder(adList);
                    }
                    catch(Exception)
                    { 
                    
                    }
                }
                catch (Exception)
                {
                    // A failure here returns before Helps.regopentbf, yet the finally block still
                    // sets isreloaded, so the full pass is not run again.
                    return;
                }
            }
            finally
            {
                isreloaded = true;
            }
            Helps.regopentbf();
        }

        private void fullscreenbutton_Click(object sender, RoutedEventArgs e)
        {
            // showDaohan runs first; the 200 ms delay lets it take effect before the host switches
            // screen mode.
            this.showDaohan();
            UIHelper.SetTimeout(200, () =>
            {
                var content = Application.Current.Host.Content;
                // The full-screen state is toggled, while the panels and rulers are collapsed on
                // every click.
                content.IsFullScreen = !content.IsFullScreen;
                this.Header.Visibility = Visibility.Collapsed;
                this.Footer.Visibility = Visibility.Collapsed;
                this.PropertyPanel.Visibility = Visibility.Collapsed;
                this.layerPanel.Visibility = Visibility.Collapsed;
                this.rulerdw.Visibility = Visibility.Collapsed;
                this.XRulerBanner.Visibility = Visibility.Collapsed;
                this.YRulerBanner.Visibility = Visibility.Collapsed;
                // The page is fitted again after the panels collapse so the canvas uses the freed
                // space, and the commands are refreshed.
                this.fitToScreen();
                viewModel.UpdatePCommand();
            });
        }
    }
}
