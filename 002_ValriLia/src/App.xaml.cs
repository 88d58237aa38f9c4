using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Fonts;
using ValriLia.ExceptionServiceReference;
using ValriLia.GB2312;
using ValriLia.Web.Models;
using ValriLia.Web.QuarafenException;

namespace ValriLia
{
    /// <summary>
    /// The application: its resources (App.xaml), the web context, the local folders and
    /// settings, and the root visual, a BusyIndicator whose content is the page shown. The pages
    /// and the full-page editors are swapped through the static members below.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// True before the editor (MainPage) is first shown, so its Loaded runs the full
        /// initialisation; MainPage clears it when unloaded and sets it again on its next load.
        /// </summary>
        public static bool IsCALTEVO { get; set; }

        /// <summary>
        /// True when the documents folder, where the settings and the cache live, can't be read.
        /// </summary>
        public static bool IsDenyReadMydocument { get; private set; }

        /// <summary>
        /// The server's clock, as CheckVersion8 reports it; MinValue until it has answered.
        /// </summary>
        public static DateTime serverdatetime = DateTime.MinValue;

        /// <summary>
        /// The busy state of the root BusyIndicator.
        /// </summary>
        public static bool IsBusy
        {
            get { return root != null && root.IsBusy; }
            set
            {
                if (root != null)
                    root.IsBusy = value;
            }
        }

        private static BusyIndicator root;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        /// <summary>
        /// A normal exit drops the autosave kept for a crash, so the next start offers no recovery.
        /// </summary>
        private void Application_Exit(object sender, EventArgs e)
        {
            MoldViewModel.ClearBrokenFile();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The sign-in service is ready before any page builds its LoginStatus.
            WebContext webContext = new WebContext();
            webContext.Authentication = new FormsAuthentication();
            this.ApplicationLifetimeObjects.Add(webContext);

            InitLocalPaths();

            // PDF export draws with the fonts of the font pool.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FJ.Common.PdfSharpExtend.FontPoolFontResolver(getPoolFont);

            IsCALTEVO = true;

            // The root visual is set before any page is built: Loader reads it, and MainPage's
            // constructor may already show the busy overlay.
            root = new BusyIndicator();
            root.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            root.VerticalContentAlignment = VerticalAlignment.Stretch;
            this.RootVisual = root;
            Loader.ResetLoader();

            // The out-of-browser client opens the editor; in the browser the start page offers
            // the install.
            if (this.IsRunningOutOfBrowser)
                showPage(new MainPage());
            else
                showPage(new startpage());
        }

        /// <summary>
        /// The install folder (settings and config.txt), the tools folder, and the cache folder
        /// that config.txt names, with the Config files the pages read.
        /// </summary>
        private static void InitLocalPaths()
        {
            string mydocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            GlobalConfig.InstallPath = mydocuments + "\\图旺旺";
            GlobalConfig.InstallDllPath = mydocuments + "\\CALTEVO";
            try
            {
                Directory.GetDirectories(mydocuments);
                if (!Directory.Exists(GlobalConfig.InstallPath))
                    Directory.CreateDirectory(GlobalConfig.InstallPath);
                if (!Directory.Exists(GlobalConfig.InstallDllPath))
                    Directory.CreateDirectory(GlobalConfig.InstallDllPath);
            }
            catch (Exception)
            {
                IsDenyReadMydocument = true;
            }

            // config.txt is the GB2312 JSON of Config that the settings window writes; reading it
            // sets the static settings. The cache stays in the install folder until it is moved.
            string configpath = GlobalConfig.InstallPath + "\\config.txt";
            try
            {
                if (File.Exists(configpath))
                    Helps.GetOjectFromJson<Config>(new Config(), File.ReadAllText(configpath, new GB2312Encoding()));
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(Config.resourcePath))
                Config.resourcePath = GlobalConfig.InstallPath;

            // Page sizes, border colours and the user's fonts are JSON lists, keywords.txt one
            // keyword a line; each starts empty but the border colours, which the page border
            // dialog offers.
            try
            {
                string folder = Config.resourcePath + "\\Config";
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                foreach (string name in new string[] { "sizeconfig.txt", "bordercolor.txt", "fontconfig.txt", "keywords.txt" })
                {
                    string path = folder + "\\" + name;
                    if (!File.Exists(path))
                        File.WriteAllText(path, name == "keywords.txt" ? "" : name == "bordercolor.txt"
                            ? Helps.GetJsonOBject(new List<Color> { Colors.Black, Colors.Gray, Colors.Red, Colors.Blue }) : "[]", new GB2312Encoding());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The font file registered in the font pool under the name, or null.
        /// </summary>
        private static byte[] getPoolFont(string familyName)
        {
            using (Stream stream = FontPool.GetFontStream(familyName))
            {
                if (stream == null)
                    return null;
                MemoryStream ms = new MemoryStream();
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Shows the page as the content of the root, and lets Loader find the page's dialog
        /// host again.
        /// </summary>
        private static void showPage(UIElement page)
        {
            root.Content = page;
            Loader.ResetLoader();
        }

        /// <summary>
        /// Back to the editor, which keeps its design while another page is shown.
        /// </summary>
        private static void showMainPage()
        {
            showPage(MainPage.Current ?? new MainPage());
        }

        /// <summary>
        /// The template picker in place of the editor.
        /// </summary>
        public static void ChangeSelectMold()
        {
            showPage(new SelectMold());
        }

        /// <summary>
        /// Back from the full-page image editor; on ok the picture it saved (imageName, in the
        /// store's image folder) replaces the one of the brush being edited.
        /// </summary>
        public static void ChangeMainPage(bool ok, string imageName, BitmapSource bmp)
        {
            showMainPage();
            if (ok && MainPage.viewModel != null)
                MainPage.viewModel.ChangeImageByImageName(MainPage.viewModel.editingimagebrush, imageName, ResourceTypeEnum.Image);
        }

        /// <summary>
        /// Edits the outline of a shape (one point list a figure, in page units) on a picture of
        /// the page; the editor works at the picture's scale.
        /// </summary>
        public static void ChangeToEditPath(List<List<Point>> paths)
        {
            double scale;
            WriteableBitmap thumb = MainPage.Current.GetThumb(out scale);
            if (thumb == null)
                return;
            showPage(new PenPainterControl(thumb, paths.Select(p => scalePoints(p, scale)).ToList(), scale));
        }

        public static void ChangeToEditPath(List<Point> points)
        {
            double scale;
            WriteableBitmap thumb = MainPage.Current.GetThumb(out scale);
            if (thumb == null)
                return;
            showPage(new PenPainterControl(thumb, scalePoints(points, scale), scale));
        }

        private static List<Point> scalePoints(List<Point> points, double scale)
        {
            return points == null ? null : points.Select(p => new Point(p.X * scale, p.Y * scale)).ToList();
        }

        /// <summary>
        /// Back from the path editor; on ok the path becomes a layer (geo at the editor's scale).
        /// </summary>
        public static void FinishEditPath(bool ok, Geometry geo, double scale, bool line, bool fill)
        {
            showMainPage();
            if (ok)
                MainPage.viewModel.AddPath(geo, scale, line, fill);
        }

        /// <summary>
        /// Edits a text on a path in the full-page editor, over a picture of the page.
        /// </summary>
        public static void ChangeToEditTextPath(PathTextContainer target, double w, double h)
        {
            double scale;
            WriteableBitmap thumb = MainPage.Current.GetThumb(out scale);
            showPage(new EditObjectControl(target, thumb, w, h, "", scale));
        }

        /// <summary>
        /// Back from the text-on-path editor; on ok the edited element goes into the design.
        /// </summary>
        public static void FinishEditTextPath(bool ok, ContainerBase cb, double scale)
        {
            EditObjectControl editor = root.Content as EditObjectControl;
            if (editor != null)
                editor.Dispose();
            showMainPage();
            if (ok)
                MainPage.viewModel.FinishEditPathText(cb, scale);
        }

        /// <summary>
        /// Back from the painter; on ok the painted picture (saved as imageName) becomes a layer.
        /// </summary>
        public static void FinishPaint(bool ok, string imageName, double left, double top, double scale)
        {
            PainterControl painter = root.Content as PainterControl;
            if (painter != null)
                painter.Dispose();
            showMainPage();
            if (ok)
                MainPage.viewModel.FinishPaint(imageName, left, top, scale);
        }

        /// <summary>
        /// Sends an error report to the exception service; a failure to send is ignored.
        /// </summary>
        public static void UploadFaultMessage(FaultMessage fm)
        {
            try
            {
                ExceptionServiceClient client = WcfFactory<ExceptionServiceClient, IExceptionService>.CreateServiceClient();
                client.UploadExceptionCompleted += (s, e) =>
                {
                    WcfFactory<ExceptionServiceClient, IExceptionService>.SafeClose(client);
                };
                client.UploadExceptionAsync(fm);
            }
            catch (Exception)
            {
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Failed exports and other errors end here: the message is shown and the
            // application goes on.
            e.Handled = true;
            Exception ex = e.ExceptionObject;
            try
            {
                ErrorWindow.CreateNew(ex);
            }
            catch (Exception)
            {
                MessageBox.Show(ex == null ? "" : ex.Message);
            }
            if (ex == null)
                return;
            UploadFaultMessage(new FaultMessage
            {
                ExceptionType = ex.GetType().ToString(),
                Track = ex.StackTrace,
                GuidName = Guid.NewGuid().ToString(),
                IsBroken = "0",
                Version = 8.9.ToString(),
                Message = ex.Message,
                ErrorCode = 0
            });
        }
    }
}
