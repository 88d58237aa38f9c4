/*
 * Lets the user pick one resource of the kind passed to the constructor. Sources are server lists,
 * favorites, a friends' list, locally cached downloads, recently used items, an external image
 * search, or a file from disk. Every picking path ends by putting the choice into
 * CurrentSelected's DataContext, which is the one piece of shared state. currentSelectedChanged
 * reacts to it by showing sharing status and favorite state. OKButton_Click, or a loader that
 * accepts directly, sets DialogResult, and the caller reads the choice back through ResultFile.
 * Uploading, copying, deleting and favoriting all go through the single shared domain context,
 * then an edit window or submit callback, and finally SubmitChanges or RejectChanges.
 */
using GeneralInterFace;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ServiceModel.DomainServices.Client;
using System.Collections;
using ValriLia.Web.Services;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using ValriLia.Web.Models;
using System.Windows.Browser;
using ValriLia.Views;
using System.Windows.Data;
using Quarafen;
using Quarafen.CommonControls;
using System.Linq;

namespace ValriLia
{
    public partial class ResourceDialog : FloatableWindow, IResourceDialog
    {
        /// <summary>
        /// The resource kind the dialog was opened for. It decides which category lists, file
        /// filters, local cache folders and "used" list apply throughout the class.
        /// </summary>
        public ValriLia.Web.Models.ResourceTypeEnum rst;
        /// <summary>
        /// Page size for the external image search. It starts at 20, and waidasizechange replaces
        /// it with the number of tiles that fit.
        /// </summary>
        int pagesize = 20;
        /// <summary>
        /// One domain context is shared by every domain data source. Entities loaded in any tab can
        /// therefore be found through context.ResourceDatas by the upload, edit and status code,
        /// and one SubmitChanges or RejectChanges covers pending changes from all of them.
        /// </summary>
        public ValriLia.Web.Services.ResourceDomainContext context;
        /// <summary>
        /// The dialog's outcome is whatever CurrentSelected holds, read as IResource. A selection
        /// of any other type reads as null, and assigning it replaces the current selection.
        /// </summary>
        public IResource ResultFile { get { return CurrentSelected.DataContext as IResource; } set { CurrentSelected.DataContext = value; } }
        private string lastsearchkey;
        List<int> loadedsclassid=new List<int>();
        private string lastsearchauthor;
        private bool isinit;
        /// <summary>
        /// Set once mygrid has loaded. myproductdomainsource_SubmittedChanges reloads that list
        /// only after this point.
        /// </summary>
        private bool mydataloaded=false;
        /// <summary>
        /// Cache of locally stored resources, built lazily by getlocalresource and null until first
        /// needed. The downloaded list and the OK-button throttle both use this same collection.
        /// </summary>
        private ObservableCollection<ResourceData> ps;
        /// <summary>
        /// Throttle flag for taking new server resources. OKButton_Click clears it on every
        /// confirmation, and a 3-second timer sets it back.
        /// </summary>
        bool canload = true;
        /// <summary>
        /// One-based page number of the external search, kept in step with the pagenum text box.
        /// </summary>
        int currentpage=1;

        public ResourceDialog(ResourceTypeEnum resourcetype)
        {

            // These resources are added before InitializeComponent so that they already exist when
            // the markup loaded there looks them up.
            this.Resources.Add("RST", (int)resourcetype);
            // A format string with a {0} slot for the resource ID. A ThumbServer value of "X"
            // gives "X//r//{0}".
            this.Resources.Add("ThumbAddress", App.Current.Resources["ThumbServer"] + "//r//{0}");
            InitializeComponent();
            context = new ValriLia.Web.Services.ResourceDomainContext();
            List<string> bb = new List<string>();
            // The friends menu starts with only the "all friends" entry. getFriends_LoadedData
            // replaces this list once the server answers.
            bb.Add("所有好友");
            FriendsMenu.DataContext = bb;
            // Each of the three category menus gets its own call to GetResourceCategory, one per
            // tab that filters by category.
            BclassMenu.DataContext = ClientClasses.GetResourceCategory(resourcetype);
            BclassMenuuser.DataContext = ClientClasses.GetResourceCategory(resourcetype);
            BclassMenu2.DataContext = ClientClasses.GetResourceCategory(resourcetype);
            // The "type" parameter restricts these server queries to the dialog's resource kind.
            // The friends source gets no such parameter here.
            this.favariteDomainDataSource.QueryParameters.Add(new Parameter() { ParameterName = "type", Value = resourcetype });
            this.myproductdomainsource.QueryParameters.Add(new Parameter() { ParameterName = "type", Value = resourcetype });
            this.productDomainDataSource.QueryParameters.Add(new Parameter() { ParameterName = "type", Value = resourcetype });
            this.productDomainDataSource4.QueryParameters.Add(new Parameter() { ParameterName = "type", Value = resourcetype });

            // All sources use the same context, so the busy indicators bound in
            // ResourceDialog_Loaded track every load and submit.
            favariteDomainDataSource.DomainContext = context;
            myproductdomainsource.DomainContext = context;
            productDomainDataSource.DomainContext = context;
            FridendsDataSource4.DomainContext = context;
            productDomainDataSource4.DomainContext = context;
            rst = resourcetype;
            // updateDataItems has no source for gradients, masks or fonts, so the "used" tab is
            // hidden for them.
            if (rst == ResourceTypeEnum.Grad || rst == ResourceTypeEnum.Mask || rst == ResourceTypeEnum.Font)
            {
                UsedResource.Visibility = Visibility.Collapsed;
            }
            tabs.SelectedItem = usershare;
            // The dialog fills the host area in scaled units, less a margin. A 1600x900 host at
            // scale 1 gives 1520 wide and 840 high.
            this.Height = Application.Current.Host.Content.ActualHeight / GlobalConfig.SystemScale - 60;
            this.Width = Application.Current.Host.Content.ActualWidth / GlobalConfig.SystemScale - 80;
            this.Loaded += new RoutedEventHandler(ResourceDialog_Loaded);
            this.Closed += new EventHandler(ResourceDialog_Closed);
        }

        /// <summary>
        /// Shared by several list boxes. A SelectedIndex of -1 comes from
        /// TabControl_SelectionChanged clearing the lists, and returning early then keeps the
        /// current choice.
        /// </summary>
        private void DataMenu1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var param = sender as ListBox;
            if (param.SelectedIndex == -1)
                return;

            // The favorites list holds UserFavarite rows, so their ResourceData is unwrapped. The
            // other lists hold resources directly.
            if (param==favDataMenu)
                CurrentSelected.DataContext = (param.SelectedItem as UserFavarite).ResourceData;
            else
                CurrentSelected.DataContext = param.SelectedItem;
        }
        /// <summary>
        /// When this dialog closes while the brush dialog is still open, focus goes back to the
        /// brush dialog.
        /// </summary>
        private void ResourceDialog_Closed(object sender, EventArgs e)
        {
            if (BrushButton.BrushDialog == null)
                return;
            if (BrushButton.BrushDialog.IsOpen )
            {
                BrushButton.BrushDialog.Focus();
            }
        }
        /// <summary>
        /// Clearing the lists on a tab switch lets the same item be picked again and raise
        /// SelectionChanged. The null checks cover calls made before the named lists exist.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataMenu1 != null)
                DataMenu1.SelectedIndex = -1;
            if (DataMenu2 != null)
                DataMenu2.SelectedIndex = -1;
            if (DataMenu != null)
                DataMenu.SelectedIndex = -1;

        }
        /// <summary>
        /// Runs once, since it detaches itself. The two busy indicators follow the shared context's
        /// IsLoading and IsSubmitting flags, so any load or submit through it shows a spinner.
        /// </summary>
        private void ResourceDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(ResourceDialog_Loaded);
            var b = new Binding();
            b.Path = new PropertyPath("IsLoading");
            b.Source = context;
            loader.SetBinding(BusyIndicator.IsBusyProperty, b);
            Binding c = new Binding();
            c.Path = new PropertyPath("IsSubmitting");
            c.Source = context;
            updatingbusy.SetBinding(BusyIndicator.IsBusyProperty, c);
        }
        /// <summary>
        /// Chooses what the "used" list shows, from items already in the current document, based on
        /// rst. For kinds with no branch here, the list source is left as it was.
        /// </summary>
        private void updateDataItems()
        {
            if (rst == ValriLia.Web.Models.ResourceTypeEnum.ImageMask)
            {

                // Image masks list masks and images whose ID ends in ".png", plus the two special
                // mask IDs, ordered by RT descending so the two kinds are grouped.
                UsedDataMenu.ItemsSource = MoldViewModel.LayouterImages.Where(p => (p.RT == ResourceTypeEnum.ImageMask || p.RT == ResourceTypeEnum.Image) && (p.ID.EndsWith(".png") || p.ID == "maskimage" || p.ID == "nullMaskImage")).OrderByDescending(g => g.RT);
                return;
            }
            if (rst == ValriLia.Web.Models.ResourceTypeEnum.Path)
            {
                this.UsedDataMenu.ItemsSource = MainPage.viewModel.PathResources;
                return;
            }
            if (rst == ValriLia.Web.Models.ResourceTypeEnum.MediaResource)
            {
                UsedDataMenu.ItemsSource = MoldViewModel.LayouterMedias;
                return;
            }
            if (rst == ValriLia.Web.Models.ResourceTypeEnum.Vector)
            {
                UsedDataMenu.ItemsSource = MainPage.viewModel.VectorResources;
                return;
            }
            if (rst == ValriLia.Web.Models.ResourceTypeEnum.AllResource)
            {
                var VectorData = MainPage.viewModel.VectorResources;
                var ImageData = MoldViewModel.LayouterImages;
                // For all-resource mode, the child paper of every FolderContainer on every page is
                // collected, so folders count as reusable resources.
                ObservableCollection<Paper> p1 = new ObservableCollection<Paper>();
                foreach (Paper pp in MainPage.viewModel.Papers)
                {
                    foreach (var c in pp.Containers)
                    {
                        if (c is FolderContainer)
                            p1.Add((c as FolderContainer).Child);
                    }
                }
                var PaperData = p1;

                // Union drops items that compare equal, so a resource present in more than one
                // source is listed once.
                IEnumerable<IResource> data = VectorData.Union<IResource>(ImageData).Union(PaperData);
                this.UsedDataMenu.ItemsSource = data;
                return;
            }
            if (rst == ValriLia.Web.Models.ResourceTypeEnum.ImageandVector)
            {
                var VectorData = MainPage.viewModel.VectorResources;
                var ImageData = MoldViewModel.LayouterImages;
                IEnumerable<IResource> data = VectorData.Union<IResource>(ImageData);
                this.UsedDataMenu.ItemsSource = data;
                return;
            }
        }
        /// <summary>
        /// Resets the dialog to no selection. The placeholder is set first and then cleared 2 ms
        /// later, so the DataContext really changes twice and bound views refresh even if it was
        /// null before.
        /// </summary>
        public void updateDataItems1()
        {
            UsedDataMenu.SelectedIndex = -1;
            this.ResultFile = null;
            if (DataMenu != null)
                DataMenu.SelectedIndex = -1;
            if (DataMenu2 != null)
                DataMenu2.SelectedIndex = -1;
            if (DataMenu1 != null)
                DataMenu1.SelectedIndex = -1;
            CurrentSelected.DataContext = GlobalConfig.ImageNullDefault;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(2);
            EventHandler windowcloseevent2 = null;
            // The tick handler detaches itself and stops the timer, so it runs exactly once.
            windowcloseevent2 = (ticksender, tickargs) =>
            {
                timer.Tick -= windowcloseevent2;
                CurrentSelected.DataContext = null;
                timer.Stop();
            };
            timer.Tick += windowcloseevent2;
            timer.Start();
        }

        private void SclassMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var rd = SclassMenu.SelectedItem as ProductClass;
        }

        /// <summary>
        /// The error is marked handled before the message box so the failed load does not surface
        /// as an unhandled exception.
        /// </summary>
        private void storeDomainDataSource_LoadedData(object sender, System.Windows.Controls.LoadedDataEventArgs e)
        {
            if (e.Error != null)
            {
                e.MarkErrorAsHandled();
                MessageBox.Show(string.Format("从服务器加载资源失败！{0}", e.Error.Message));
            }
        }

        /// <summary>
        /// Same rule as the other lists: -1 means a programmatic clear and is ignored.
        /// </summary>
        private void DataMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataMenu.SelectedIndex == -1)
                return;
            CurrentSelected.DataContext = DataMenu.SelectedItem;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Confirms the current selection. ResourceData is accepted directly. An external search
        /// image is downloaded first and accepted in rd_downloadCompleted. Anything else is
        /// accepted with the preview's measured size. With no selection, a "no file selected"
        /// message is shown.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            IResource file = CurrentSelected.DataContext as IResource;
            if (file == null)
            {
                MessageBox.Show("没选择任何文件！");
                return;
            }
            // Makes sure ps is built so the lookup below has a list to search.
            getlocalresource();
            // The throttle applies only to a ResourceData not yet in the local list. Two quick OKs
            // on a new server item: the first passes and clears canload, and the second within 3
            // seconds gets the wait message. Items already cached pass at any time.
            if (ps.Count(p => p.ID == file.ID) == 0)
            {
                if (!canload && file.GetType()==typeof(ResourceData))
                {
                    MessageBox.Show("3秒只能加载一次，您稍等下再加载");
                    return;
                }
            }
            // Every confirmation that gets past the throttle starts its own 3-second timer that
            // sets canload back to true.
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(3);
            timer.Tick += (ticksender, tickargs) => { timer.Stop(); timer = null; canload = true; };
            timer.Start();
            try
            {
                if (CurrentSelected.DataContext is ResourceData)
                {
                    this.DialogResult = true;
                }
                else if (CurrentSelected.DataContext is waiImage)
                {
                    waiImage ii = CurrentSelected.DataContext as waiImage;
                    var uri = new Uri(ii.big);
                    // The extension is ".png" if the URL contains "png" anywhere, in any case, and
                    // ".jpg" otherwise. ".../a.PNG?x" gives ".png". The GUID name serves as both
                    // file name and load title.
                    string ntype = ".jpg";

                    string downfile = System.Guid.NewGuid() + ntype;
                    if(ii.big.ToLower().Contains("png"))
                    {
                        ntype = ".png";
                        downfile = System.Guid.NewGuid() + ntype;

                    }
                    ResourceDownloader rd = new ResourceDownloader(downfile, uri, downfile);
                    rd.downloadCompleted += new DonloadCompletedEventHandler(rd_downloadCompleted);
                    // The download runs asynchronously. The dialog stays open with the busy
                    // indicator until rd_downloadCompleted.
                    rd.Start(false);
                    loader.IsBusy = true;
                }

                else
                {
                    // A zero-size preview means the resource did not render. The exception routes
                    // this to the message box below instead of accepting a resource with no size.
                    if (DatacontentControl.ActualWidth == 0 || DatacontentControl.ActualHeight == 0)
                        throw (new Exception("无法加载该资源"));
                    file.Width = DatacontentControl.ActualWidth;
                    file.Height = DatacontentControl.ActualHeight;
                    this.DialogResult = true;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            // After a server ResourceData is taken, a placeholder with the same ID goes into ps.
            // Picking that ID again therefore skips the throttle, and the downloaded list shows
            // it.
            if (ps != null)
            {
                if(file is ResourceData)
                {
                    ResourceData rd = file as ResourceData;
                    if (!ps.Any(pf => pf.ID == rd.ID))
                    {
                        ResourceData model = new ResourceData((ResourceTypeEnum)rd.DataType,SharedStatusEnum.Shared, rd.ID);
                        ps.Add(model);
                    }

                }

            }
            // Cleared after every confirmation, whichever branch ran and even after an error.
            canload = false;
        }

        /// <summary>
        /// Finishes the external-image path. The result is accepted only if the file now exists in
        /// the local "image" folder under the load title. The handler is detached first so this
        /// downloader does not fire it again.
        /// </summary>
        private void rd_downloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            loader.IsBusy = false;
            var downloader = (sender as ResourceDownloader);
            downloader.downloadCompleted -= new DonloadCompletedEventHandler(rd_downloadCompleted);
            if (File.Exists(LoadUtils.MakeFilePath("image", downloader.LoadTitle)))
            {
                CurrentSelected.DataContext = new BaseImage(downloader.LoadTitle, ResourceTypeEnum.Image);
                this.DialogResult = true;
                return;
            }
            MessageBox.Show("文件加载失败");
        }


        /// <summary>
        /// A folder resource made of layers of the selected page, chosen in SelectFolderLayerWindow
        /// (s_Closed takes them).
        /// </summary>
        private void newfolderbutton_Click(object sender, RoutedEventArgs e)
        {
            SelectFolderLayerWindow s = new SelectFolderLayerWindow();
            s.Closed += new EventHandler(s_Closed);
            s.ShowDialog();
        }
        /// <summary>
        /// Takes the edited gradient from GradientResourceWindow only when it closed with a true
        /// result. The gradient becomes the selection, but this dialog stays open until OK.
        /// </summary>
        private void g_Closed(object sender, EventArgs e)
        {


            if (!(sender as FloatableWindow).DialogResult.GetValueOrDefault())
                return;
            GradientResourceWindow grw = sender as GradientResourceWindow;
            GradientResource gr = grw.editingGrads;
            CurrentSelected.DataContext = gr;
            grw.Closed -= new EventHandler(s_Closed);
            grw = null;

        }
        /// <summary>
        /// Shows the category path as "Bclass&gt;&gt;Sclass", for example "Nature&gt;&gt;Flowers".
        /// Any exception, such as a resource with no class loaded, clears the text.
        /// </summary>
        private void updatefromclass(ResourceData rd)
        {
            try
            {
                FromClass.Text = string.Format("{0}>>{1}", rd.ResourceSclass.ResourceBclass.BclassName, rd.ResourceSclass.SclassName);

            }
            catch
            {
                FromClass.Text = null;
            }

        }
        /// <summary>
        /// Builds a folder paper from the layers picked in SelectFolderLayerWindow. It is sized
        /// like the currently selected page and accepted immediately.
        /// </summary>
        private void s_Closed(object sender, EventArgs e)
        {
            if (!(sender as FloatableWindow).DialogResult.GetValueOrDefault())
                return;
            Paper paper = new Paper();
            SelectFolderLayerWindow s = sender as SelectFolderLayerWindow;
            paper.Containers = s.containers;
            paper.Width = MainPage.viewModel.SelectedPaper.Width;
            paper.Height = MainPage.viewModel.SelectedPaper.Height;
            CurrentSelected.DataContext = paper;
            s.Closed -= new EventHandler(s_Closed);
            s = null;
            this.DialogResult = true;
        }
        private void LoadImage_Click(object sender, RoutedEventArgs e)
        {
            loadfinnal("");
        }
        /// <summary>
        /// Loads a resource from disk in a way that depends on rst. folder is the picker's starting
        /// folder, and some branches pass "". LoadUtils.LoadNewImage returns an object whose
        /// runtime type (string, FileInfo, BaseImage or FontClass) the branches test to decide how
        /// to wrap it.
        /// </summary>
        private void loadfinnal(string folder)
        {
            // Path text becomes a PathResource. It is only selected, so the user still confirms
            // with OK.
            if (rst == ResourceTypeEnum.Path)
            {
                string s = LoadUtils.LoadNewImage("记录路径的文件 (*.txt)|*.txt", "") as string;
                if (s != null)
                {
                    PathResource gr = new PathResource();
                    gr.Data = s;
                    CurrentSelected.DataContext = gr;
                }




                return;
            }
            // Media files are wrapped and accepted immediately. Any null result shows the
            // unsupported-format message.
            if (rst == ResourceTypeEnum.MediaResource)
            {
                var fi = LoadUtils.LoadNewImage("音视频文件 (*.mp4;*.wmv;*.avi;*.flv;*.vod;*.ts;*.gif;*.mp3;*.mov)|*.mp4;*.wmv;*.avi;*.flv;*.vod;*.ts;*.gif;*.mp3;*.mov|mp4文件 (*.mp4)|*.mp4|mov文件 (*.mov)|*.mov|mp3文件 (*.mp3)|*.mp3|gif文件 (*.gif)|*.gif|wmv文件 (*.wmv)|*.wmv|avi文件(*.avi)|*.avi|flv文件 (*.flv)|*.flv", folder) as FileInfo;

                if (fi != null)
                {
                    var resource = new FileInfoResource(fi as FileInfo);
                    CurrentSelected.DataContext = resource;
                    this.DialogResult = true;
                    return;
                }
                else
                {
                    MessageBox.Show("对不起，不支持该格式!");
                }
                return;
            }
            // Image-like kinds share one flow and differ only in the file filter. Masks accept PNG
            // only, replacement excludes .tbi and .xaml, and all-resource mode accepts the widest
            // set.
            if (rst == ResourceTypeEnum.ImageandVector || rst == ResourceTypeEnum.AllResource || rst == ResourceTypeEnum.ImageMask)
            {
                object returnresult = null;
                if (rst == ResourceTypeEnum.ImageMask)
                    returnresult = LoadUtils.LoadNewImage("图片文件 (*.png)|*.png", folder);
                else if (rst == ResourceTypeEnum.ImageandVector)
                {
                    returnresult = LoadUtils.LoadNewImage("图片文件 (*.jpg;*.png;*.bmp;*.tif;*.jpeg;*.webp)|*.jpg;*.jpeg;*.jps;*.tif;*.tiff;*.bmp;*.png;*.webp|png文件 (*.png)|*.png|jpg文件 (*.jpg)|*.jpg;*.jpeg|bmp文件 (*.bmp)|*.bmp|tif文件 (*.tif)|*.tif;*.tiff|所有文件 (*.*)|*.*", folder);
                }
                else
                {
                    returnresult = LoadUtils.LoadNewImage("图片文件 (*.jpg;*.png;*.bmp;*.tif;*.tbi;*.xaml;*.gif;*.webp)|*.jpg;*.jpeg;*.jps;*.tif;*.tiff;*.bmp;*.tbi;*.png;*.xaml;*.gif;*.webp|png文件 (*.png)|*.png|jpg文件 (*.jpg)|*.jpg;*.jpeg|bmp文件 (*.bmp)|*.bmp|tif文件 (*.tif)|*.tif;*.tiff|gif文件 (*.gif)|*.gif|图旺旺资源文件 (*.tbi)|*.tbi|xaml矢量文件 (*.xaml)|*.xaml|所有文件 (*.*)|*.*", folder);
                }
                if (returnresult == null)
                    return;
                // A string result becomes vector data. Like paths, it waits for OK.
                if (returnresult is string)
                {
                    VectorResource m = new VectorResource();
                    m.Data = returnresult as string;
                    CurrentSelected.DataContext = m;
                    return;
                }

                if (returnresult is FileInfo)
                {
                    // Files that are not jpg, jpeg, bmp, tif, tiff or png skip import. A .tbf file
                    // is refused, a .tbi file is refused when replacing, and everything else is
                    // wrapped as a FileInfoResource and accepted.
                    if ((returnresult as FileInfo).Extension.ToLower() != ".jpg" && (returnresult as FileInfo).Extension.ToLower() != ".bmp" && (returnresult as FileInfo).Extension.ToLower() != ".tif" && (returnresult as FileInfo).Extension.ToLower() != ".tiff" && (returnresult as FileInfo).Extension.ToLower() != ".jpeg" && (returnresult as FileInfo).Extension.ToLower() != ".png")
                    {
                        if ((returnresult as FileInfo).Extension.ToLower() == ".tbf")
                        {
                            MessageBox.Show("图旺旺源文件不支持插入，请用打开");
                            ResultFile = null;
                            returnresult = null;
                            return;
                        }
                        if ((returnresult as FileInfo).Extension.ToLower() == ".tbi" && rst == ResourceTypeEnum.ImageandVector)
                        {
                            MessageBox.Show("图旺旺素材tbi不支持替换");
                            ResultFile = null;
                            returnresult = null;
                            return;
                        }
                        var resource = new FileInfoResource(returnresult as FileInfo);
                        CurrentSelected.DataContext = resource;
                        this.DialogResult = true;
                        return;

                    }
                    var f = returnresult as FileInfo;
                    try
                    {
                        // Normalises the extension to ".jpg" or ".png". ".TIFF" lowers to ".tiff"
                        // and becomes ".jpg". ".tiff" must be replaced before ".tif", otherwise it
                        // would turn into ".jpgf".
                        var ss = f.Extension.ToLower().Replace(".jpeg", ".jpg").Replace(".bmp", ".jpg").Replace(".tiff", ".jpg").Replace(".tif", ".jpg");

                        if (ss != ".jpg" && ss != ".png")
                            ss = ".jpg";
                        // A fresh GUID name means an imported copy never overwrites an existing
                        // local image.
                        string filename = Guid.NewGuid().ToString() + ss;
                        ResourceTypeEnum rt = ResourceTypeEnum.Image;
                        if (rst == ResourceTypeEnum.ImageMask)
                            rt = ResourceTypeEnum.ImageMask;
                        // If the file is already among the document's images, the existing entry
                        // is reused further down instead of importing again.
                        if (!MoldViewModel.IsInLayouterImages(f, rt))
                        {
                            //是否在本机上传过的图片
                            if (f.DirectoryName.ToLower() == (Config.resourcePath + "\\image").ToLower() && Helps.IsImage(f.Extension))
                            {
                                // A file already in the local image folder is used under its own
                                // name and path without being copied again.
                                BaseImage layouter = new BaseImage(f.Name, rt);

                                layouter.LocalFileName = f.FullName;
                                layouter.Length = f.Length;
                                CurrentSelected.DataContext = layouter;
                                returnresult = null;
                                this.DialogResult = true;

                                return;
                            }
                            //如果pixscale等于-1表示不用确定是插入PDF还是打开PDF
                            double pixratio = LoadUtils.InsertImageFromFileInfo(f, filename, rt, GlobalConfig.FixPX, false);
                            // The returned ratio picks the outcome. Above 0.9, or any value while
                            // FixPX is not -1, accepts the image as is. 0 means a bad or empty
                            // file, and -1 means the file is too large. Anything else, such as
                            // 0.5, opens ImageCutControl to crop.
                            if (pixratio > 0.9 || GlobalConfig.FixPX != -1)
                            {
                                BaseImage image = new BaseImage(filename, rt);
                                image.LocalFileName = f.FullName;
                                image.Length = f.Length;
                                // A zero-size image after import is reported as low memory and not
                                // accepted.
                                if (image.Width == 0 || image.Height == 0)
                                {
                                    MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                                    returnresult = null;
                                    return;
                                }
                                CurrentSelected.DataContext = image;
                                returnresult = null;

                                this.DialogResult = true;
                            }
                            else
                            {
                                if (pixratio == 0)
                                {
                                    returnresult = null;
                                    MessageBox.Show("错误的文件格式或文件为空！");
                                }
                                else if (pixratio == -1)
                                {
                                    returnresult = null;
                                    MessageBox.Show("文件过大！");
                                }
                                else
                                {
                                    // The crop control writes to the same GUID file name, and the
                                    // close handler loads whatever is there.
                                    ImageCutControl icc = new ImageCutControl(filename, f.FullName, f.Extension, f.Length, pixratio, ResourceTypeEnum.Image);



                                    EventHandler windowcloseevent = null;
                                    // Runs on any close of the crop control. It detaches itself,
                                    // then accepts the image only if it has a non-zero size.
                                    windowcloseevent = (closedsender, closedargs) =>
                                    {
                                        icc.Closed -= windowcloseevent;
                                        icc = null;
                                        BaseImage image = new BaseImage(filename, rt);
                                        if (image.Width == 0 || image.Height == 0)
                                        {
                                            MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                                            image = null;
                                            returnresult = null;
                                            return;
                                        }
                                        CurrentSelected.DataContext = image;
                                        returnresult = null;
                                        this.DialogResult = true;
                                    };
                                    icc.Closed += windowcloseevent;
                                    icc.ShowDialog();
                                }
                            }
                        }
                        else
                        {
                            // isuploaded returns the already-known image for this file, and it is
                            // accepted as it is.
                            CurrentSelected.DataContext = MoldViewModel.isuploaded(f, rt);
                            returnresult = null;
                            this.DialogResult = true;
                            return;
                        }
                    }
                    catch (Exception err)
                    {
                        // The message includes the file name, exception type and message, so
                        // import failures can be told apart.
                        MessageBox.Show(string.Format("{0}添加错误！错误类型{1},错误具体信息：{2}", f.Name, err.GetType(), err.Message));
                    }
                    return;
                }







                // Some loads return a ready BaseImage. For mask mode its RT is forced to
                // ImageMask, and it is accepted only if it has a size.
                BaseImage bi = returnresult as BaseImage;
                if (bi != null)
                {
                    if (rst == ResourceTypeEnum.ImageMask)
                        bi.RT = ResourceTypeEnum.ImageMask;
                    if (bi.Width != 0 && bi.Height != 0)
                    {
                        CurrentSelected.DataContext = bi;
                        this.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show("插入图片失败！请先裁切图片或重启软件再试下");
                    }
                    return;

                }


                // Any other non-null result type is refused as unsupported.
                MessageBox.Show("不支持该格式");

            }
            #region
            else if (rst == ResourceTypeEnum.Grad || rst == ResourceTypeEnum.Mask)
            {
                // The text file holds one gradient per CRLF line or '/'-separated part. Each
                // gradient is ';'-separated "position|hexcolor" stops, with position in percent.
                // "0|FF0000;100|0000FF" yields stops at 0 and 1.
                string returnresult = LoadUtils.LoadNewImage("记录渐变的文件 (*.txt)|*.txt", "") as string;
                if (returnresult != null)
                {
                    try
                    {
                        string[] gradients = returnresult.Trim().Replace("\r\n", "/").Split('/');
                        GradientResource gr = new GradientResource();
                        foreach (var gradient in gradients)
                        {
                            string[] stops = gradient.Trim().Split(';');
                            MyStops c = new MyStops();
                            foreach (string stop in stops)
                            {
                                if (stop != "")
                                {
                                    string[] res = stop.Trim().Split('|');
                                    // Parts without exactly one '|' are skipped. A bad number or
                                    // colour throws, which the catch below reports as a bad file.
                                    if (res.Length == 2)
                                        c.MyStopList.Add(new MyStop(ColorSpace.colorHx16toRGB(res[1]), double.Parse(res[0]) / 100));
                                }
                            }
                            gr.ListMyStops.Add(c);

                        }
                        // The parsed gradient opens in an editor, and g_Closed takes the result.
                        var g = new GradientResourceWindow(gr);

                        g.Closed += new EventHandler(g_Closed);
                        g.ShowDialog();
                    }
                    catch
                    {
                        MessageBox.Show("文件有问题!");
                    }
                }
                else
                {
                    MessageBox.Show("对不起，不支持该格式!");
                    return;
                }
            }
            else if (rst == ResourceTypeEnum.Font)
            {
                // A font file opens in FontEditor, and fe_Closed takes the edited font.
                FontClass returnresult = LoadUtils.LoadNewImage("字体文件 (*.ttf)|*.ttf", "") as FontClass;
                if (returnresult != null)
                {
                    var fe = new FontEditor();
                    fe.DataContext = returnresult;
                    fe.Closed += new EventHandler(fe_Closed);
                    fe.ShowDialog();
                }
                else
                {
                    MessageBox.Show("对不起，不支持该字体格式!");
                    return;
                }
            }
            #endregion
        }
        /// <summary>
        /// Takes the edited font only on a true result. Like gradients, it then waits for OK.
        /// </summary>
        private void fe_Closed(object sender, EventArgs e)
        {
            var fe = sender as FontEditor;
            if (fe.DialogResult != null && fe.DialogResult.Value)
            {
                var font = fe.DataContext as FontClass;
                CurrentSelected.DataContext = font;
            }
        }

        /// <summary>
        /// Uploads the current selection as the user's own resource. The thumbnail is rendered from
        /// scaleViewBox and the resource is serialised with ZipOp. If a row with the same ID is
        /// already in the context's cache, that row is updated. Otherwise a new private row is
        /// created. Either way ResourceEditWindow opens, and red_Closed submits or rolls back.
        /// </summary>
        private void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            IResource resource = CurrentSelected.DataContext as IResource;
            if (resource is FontClass)
            {
                // Fonts report their own size. Other resources take the size at which the preview
                // rendered.
                resource.Width = (CurrentSelected.DataContext as FontClass).Width;
                resource.Height = (CurrentSelected.DataContext as FontClass).Height;
            }
            else
            {
                resource.Width = DatacontentControl.ActualWidth;
                resource.Height = DatacontentControl.ActualHeight;
            }
            // Only rows already loaded into the shared context are found. A resource whose row was
            // never loaded is treated as new.
            ResourceData owner = context.ResourceDatas.Where(p => p.ID == resource.ID).FirstOrDefault();
            var bitmap = new System.Windows.Media.Imaging.WriteableBitmap(this.scaleViewBox, null);
            byte[] rRGBA = LoadUtils.ImageToByteArray(bitmap);
            var data2 = ZipOp.ObjectToBytes(resource, true);



            if (owner != null)
            {
                // The update branch runs only if the user confirms. On Cancel nothing changes and
                // no editor opens.
                if (MessageBox.Show("文件已上传过，分享将被取消，是否更新？", "确认对话框", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    owner.Height = resource.Height;
                    owner.Width = resource.Width;
                    owner.IsLocal = false;
                    owner.CreatTime = DateTime.Now;
                    if (owner.SharedStatus == 6)
                    {
                        owner.SharedStatus = 3;
                    }

                    if (owner.ResourceObject != null)
                    {
                        owner.ResourceObject.Datas = data2;
                        owner.ResourceObject.ICO = rRGBA;
                    }
                    else
                    {
                        // Attached first, so the new data and icon count as changes that the
                        // submit sends.
                        ResourceObject con = new ResourceObject();
                        con.ResourceData = owner;
                        context.ResourceObjects.Attach(con);
                        con.Datas = data2;
                        con.ICO = rRGBA;
                    }
                    var rec = new ResourceEditWindow(context, owner);
                    rec.Closed += new EventHandler(red_Closed);
                    rec.Show();
                    // Returns so the new-resource branch below does not run as well.
                    return;
                }
            }
            else
            {

                owner = new ResourceData();
                owner.Title = "我上传的资源";
                // A null or empty user name falls back to the signed-in user.
                if (resource.UserName == null)
                    resource.UserName = WebContext.Current.User.Name;
                if (resource.UserName == "")
                    resource.UserName = WebContext.Current.User.Name;
                resource.IsLocal = false;
                owner.ID = resource.ID;
                owner.IsLocal = false;
                owner.UserName = resource.UserName;
                owner.Height = resource.Height;
                owner.Width = resource.Width;
                // A zero or NaN size is refused before anything is added to the context, so there
                // is nothing to roll back.
                if (owner.Width == 0 || double.IsNaN(owner.Width) || owner.Height == 0 || double.IsNaN(owner.Height))
                {
                    MessageBox.Show("无效的长宽");
                    return;
                }
                // The numeric value of rst is stored as the class ID.
                owner.SclassID = (int)rst;
                owner.KeyWords = "";
                owner.Description = "";


                owner.ResourceObject = new ResourceObject();
                owner.SharedStatus = (int)SharedStatusEnum.Private;
                owner.ResourceObject.ICO = rRGBA;
                owner.ResourceObject.Datas = data2;
                owner.CreatTime = DateTime.Now;

                // For fonts, the title, description, keywords and group come from the font's own
                // metadata instead of the defaults set above.
                if (rst == ResourceTypeEnum.Font)
                {
                    owner.Title = (CurrentSelected.DataContext as FontClass).FontName;
                    owner.Description = (CurrentSelected.DataContext as FontClass).FontFamily;
                    owner.KeyWords = (CurrentSelected.DataContext as FontClass).Postscript;
                    owner.GroupID = (CurrentSelected.DataContext as FontClass).FontGroup;
                    owner.DataType =(int)rst;
                }
                // The first matching test sets DataType. The all-resource branch is reached only
                // when the earlier tests failed, so there a PathResource maps to Path and anything
                // else to Image.
                if (resource is BaseImage)
                {
                    if ((resource as BaseImage).RT == ResourceTypeEnum.ImageMask)
                        owner.DataType = (int)ResourceTypeEnum.ImageMask;
                    else
                        owner.DataType = (int)ResourceTypeEnum.Image;

                }
                else if (resource is VectorResource)
                    owner.DataType = (int)ResourceTypeEnum.Vector;
                else if (resource is Paper)
                    owner.DataType = (int)ResourceTypeEnum.Paper;
                else if (resource is MediaResource)
                    owner.DataType = (int)ResourceTypeEnum.MediaResource;
                else if (rst == ResourceTypeEnum.AllResource)
                {
                    if (resource is BaseImage)
                    {
                        if ((resource as BaseImage).RT == ResourceTypeEnum.ImageMask)
                            owner.DataType = (int)ResourceTypeEnum.ImageMask;
                        else
                            owner.DataType = (int)ResourceTypeEnum.Image;
                    }

                    else if (resource is VectorResource)
                    {
                        owner.DataType = (int)ResourceTypeEnum.Vector;
                    }

                    else if (resource is Paper)
                        owner.DataType = (int)ResourceTypeEnum.Paper;
                    else if (resource is PathResource)
                        owner.DataType = (int)ResourceTypeEnum.Path;
                    else
                        owner.DataType = (int)ResourceTypeEnum.Image;
                }
                else
                    owner.DataType = (int)rst;
                // The row is added to the context before editing, so the edit window works on a
                // tracked entity and red_Closed can submit or reject it.
                context.ResourceDatas.Add(owner);
                var r = new ResourceEditWindow(context, owner);
                r.Closed += new EventHandler(red_Closed);
                r.Show();
            }
        }

        /// <summary>
        /// Callback for UploadasButton_Click. On error it rejects every pending change in the
        /// shared context. On success the new ResourceData, passed as user state, becomes the
        /// selection and opens for editing.
        /// </summary>
        private void creatnewResourceCallback(SubmitOperation lo)
        {
            if (lo.HasError)
            {
                MessageBox.Show(lo.Error.Message);
                context.RejectChanges();
                foreach (var entity in lo.EntitiesInError)
                {

                }
                lo.MarkErrorAsHandled();
                return;
            }

            (this.CurrentSelected.DataContext as IResource).IsLocal = false;
            this.CurrentSelected.DataContext = lo.UserState;
            ResourceEditWindow r = new ResourceEditWindow(context, lo.UserState as ResourceData);
            r.Closed += new EventHandler(red_Closed);
            r.Show();
        }
        /// <summary>
        /// Closing the edit window with true submits all pending changes, with the edited entity as
        /// user state. Any other result calls RejectChanges, which also discards other unsubmitted
        /// edits in the shared context.
        /// </summary>
        private void red_Closed(object sender, EventArgs e)
        {
            var rec = sender as ResourceEditWindow;
            rec.Closed -= new EventHandler(red_Closed);
            if (rec.DialogResult != null && rec.DialogResult.Value)
            {
                context.SubmitChanges(addResourceCallback, rec.DataContext);
            }
            else
            {
                context.RejectChanges();
            }
        }
        /// <summary>
        /// On success the local copy of the resource is deleted. LoadUtils.Deletefile gets the type
        /// name from rst, such as "Image", and the ID. The resource is then marked as no longer
        /// local and reselected.
        /// </summary>
        private void addResourceCallback(SubmitOperation lo)
        {
            if (lo.HasError)
            {
                MessageBox.Show(lo.Error.Message);
                context.RejectChanges();
                foreach (var entity in lo.EntitiesInError)
                {

                }
                lo.MarkErrorAsHandled();
                return;
            }
            MessageBox.Show("成功");
            IResource resource = lo.UserState as IResource;
            if (resource != null && resource.ID != null)
            {
                MessageBox.Show(resource.ID);
                LoadUtils.Deletefile(rst + "", resource.ID);
                resource.IsLocal = false;
                this.CurrentSelected.DataContext = lo.UserState;
            }
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void resourceedit_Closed(object sender, EventArgs e)
        {
            ResourceEditWindow rec = sender as ResourceEditWindow;
            if (rec.DialogResult != null && rec.DialogResult.Value)
            {
                rec = null;
            }
        }

        /// <summary>
        /// Removes the selected row and submits. If the removal leaves no pending change, the row
        /// is instead marked Deleted and that status change is submitted.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("是否要删除？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                ResourceData r = CurrentSelected.DataContext as ResourceData;


                context.ResourceDatas.Remove(r);
                if (context.HasChanges)
                {
                    // The entity itself is the user state, so delResourceCallback can tell this
                    // first attempt from the status-only attempt, which passes a message string.
                    context.SubmitChanges(delResourceCallback, r);
                }
                else
                {
                    r.SharedStatus = (int)SharedStatusEnum.Deleted;
                    context.SubmitChanges(delResourceCallback, "删除" + r.Title + "失败！");
                }
            }
        }
        /// <summary>
        /// A failure on the first attempt, identified by ResourceData user state, rolls back and
        /// asks whether to continue. Continuing marks the row Deleted and resubmits with a message
        /// string, so a second failure only shows that message. Success clears the selection.
        /// </summary>
        private void delResourceCallback(SubmitOperation lo)
        {
            if (lo.HasError)
            {
                if (lo.UserState.GetType() == typeof(ResourceData))
                {
                    context.RejectChanges();
                    lo.MarkErrorAsHandled();
                    if (MessageBox.Show("可能已有部分用户收藏您的资源，是否继续？", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        (lo.UserState as ResourceData).SharedStatus = (int)SharedStatusEnum.Deleted;
                        context.SubmitChanges(delResourceCallback, "删除" + (lo.UserState as ResourceData).Title + "失败！");
                    }

                }
                else
                {
                    context.RejectChanges();
                    MessageBox.Show(lo.UserState as string);
                    lo.MarkErrorAsHandled();
                }
            }
            else
            {
                CurrentSelected.DataContext = null;


            }

        }

        /// <summary>
        /// Saves the current preview as a new private copy of the resource shown in
        /// SharedStatusSet. Deleted or claimed sources are refused. The copy keeps the source's
        /// class, price, keywords and description, gets "copy" appended to its title, and links
        /// back through ParentID.
        /// </summary>
        private void UploadasButton_Click(object sender, RoutedEventArgs e)
        {
            ResourceData sourcedata = SharedStatusSet.DataContext as Web.Models.ResourceData;
            if (sourcedata.SharedStatus == (int)SharedStatusEnum.Deleted || sourcedata.SharedStatus == (int)SharedStatusEnum.Claim)
            {
                MessageBox.Show("无法上传");
                return;
            }
            IResource resource = CurrentSelected.DataContext as IResource;
            resource.Width = DatacontentControl.ActualWidth;
            resource.Height = DatacontentControl.ActualHeight;
            ResourceData model = new ResourceData();
            model.ParentID = sourcedata.ID;
            // The new ID is a GUID plus the last dot-separated part of the resource ID. "abc.png"
            // gives "<guid>.png".
            model.ID = Guid.NewGuid() + "." + resource.ID.Split('.').Last();
            model.UserName = sourcedata.UserName;
            model.SharedStatus = (int)SharedStatusEnum.Private;
            model.Title = sourcedata.Title + "副本";
            MemoryStream data = new MemoryStream();
            new ScaleTransform();
            var bitmap = new System.Windows.Media.Imaging.WriteableBitmap(this.scaleViewBox, null);
            byte[] rRGBA = LoadUtils.ImageToByteArray(bitmap);
            var ls2 = ZipOp.ObjectToBytes(resource, true);
            model.Height = resource.Height;
            model.Width = resource.Width;
            model.SclassID = sourcedata.SclassID;
            model.Price = sourcedata.Price;
            model.PulseNum = sourcedata.PulseNum;
            model.KeyWords = sourcedata.KeyWords;
            model.Description = sourcedata.Description;

            model.ResourceObject = new ResourceObject();
            model.SharedStatus = (int)SharedStatusEnum.Private;
            model.ResourceObject.ICO = rRGBA;
            model.ResourceObject.Datas = ls2;
            model.CreatTime = DateTime.Now;
            context.ResourceDatas.Add(model);
            // This submits directly without an edit window. creatnewResourceCallback opens the
            // editor afterwards.
            context.SubmitChanges(creatnewResourceCallback, model);

        }

        /// <summary>
        /// Opens the editor for the row shown in SharedStatusSet, looked up by ID in the context
        /// cache. red_Closed decides between submitting and rolling back.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ResourceData owner = context.ResourceDatas.Where(p => p.ID == (SharedStatusSet.DataContext as IResource).ID).FirstOrDefault();
            var rec = new ResourceEditWindow(context, owner);
            rec.Closed += new EventHandler(red_Closed);
            rec.Show();
        }

        /// <summary>
        /// On error, this source's changes are rolled back. On success, the first added entity
        /// becomes the selection, and the list reloads only once mygrid has loaded and a load is
        /// possible. Exceptions here are swallowed.
        /// </summary>
        private void myproductdomainsource_SubmittedChanges(object sender, System.Windows.Controls.SubmittedChangesEventArgs e)
        {
            try
            {
                if (e.HasError)
                {
                    MessageBox.Show("错误!" + (e.Error.Message));
                    myproductdomainsource.RejectChanges();
                    e.MarkErrorAsHandled();
                    return;
                }
                if (Helps.Count(e.ChangeSet.AddedEntities) != 0)
                {
                    CurrentSelected.DataContext = e.ChangeSet.AddedEntities[0];
                }
                if (mydataloaded && myproductdomainsource.CanLoad)
                {
                    myproductdomainsource.Load();
                }
            }
            catch
            {

            }


        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // Only the trimmed text is copied into keyword. After a successful load,
            // productDomainDataSource_LoadedData copies keyword back, so the input shows the term
            // actually used.
            keyword.Text = this.KeyWords.Text.Trim();
        }

        private void productDomainDataSource_LoadedData(object sender, System.Windows.Controls.LoadedDataEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("从服务器加载资源失败！{0}", e.Error.Message));
                e.MarkErrorAsHandled();
            }
            else
            {
                // Syncs the input box to the term the loaded results belong to.
                if (this.KeyWords.Text != this.keyword.Text)
                    this.KeyWords.Text = this.keyword.Text;
            }
            if (!isinit)
            {
                isinit = true;
            }
        }

        private void productDomainDataSource4_LoadedData(object sender, LoadedDataEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("从服务器加载资源失败！{0}", e.Error.Message));
                e.MarkErrorAsHandled();
                return;
            }

            // Same syncing for the friends tab.
            if (this.KeyWords2.Text != this.keyword2.Text)
                this.KeyWords2.Text = this.keyword2.Text;
        }

        /// <summary>
        /// Load errors on the user-share list are silenced with no message.
        /// </summary>
        private void productDomainDataSourceuser_LoadedData(object sender, System.Windows.Controls.LoadedDataEventArgs e)
        {
            if (e.Error != null)
            {
                e.MarkErrorAsHandled();
                return;
            }
            // Same syncing for the user-share tab.
            if (this.KeyWordsuser.Text != this.keyworduser.Text)
                this.KeyWordsuser.Text = this.keyworduser.Text;
        }
        private void getFriends_LoadedData(object sender, System.Windows.Controls.LoadedDataEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                e.MarkErrorAsHandled();
                return;
            }
            // Rebuilds the friends menu as "all friends" followed by each sharing user's name, and
            // selects the first entry.
            if (e.AllEntities != null)
            {
                List<string> bb = new List<string>();
                bb.Add("所有好友");
                foreach (UsersResourceShare uu in e.AllEntities)
                    bb.Add(uu.UserName);
                FriendsMenu.DataContext = bb;
                FriendsMenu.SelectedIndex = 0;
            }
        }

        private void mygrid_Loaded(object sender, RoutedEventArgs e)
        {
            mydataloaded = true;
            mygrid.Loaded -= new RoutedEventHandler(mygrid_Loaded);
        }

        private void KeyWords_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                keyword.Text = this.KeyWords.Text.Trim();
        }

        /// <summary>
        /// Assumes the change added an item. The first class is preselected, and the class list is
        /// hidden when the category has only one class.
        /// </summary>
        private void BclassMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var rds = e.AddedItems[0];
            var category = rds as ClientCategory;
            this.SclassMenu.ItemsSource = category.ProductClasses;
            SclassMenu.SelectedIndex = 0;
            if (Helps.Count(category.ProductClasses) == 1)
            {
                this.SclassMenu.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.SclassMenu.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void BclassMenuuser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var rds = e.AddedItems[0];
            var category = rds as ClientCategory;
            this.SclassMenuuser.ItemsSource = category.ProductClasses;
            SclassMenuuser.SelectedIndex = 0;
            if (Helps.Count(category.ProductClasses) == 1)
            {
                this.SclassMenuuser.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.SclassMenuuser.Visibility = System.Windows.Visibility.Visible;
            }
        }



        /// <summary>
        /// The local list is built on first display and wrapped for paging. ps is observable, so
        /// entries added by OKButton_Click or removed by Button_Click_1 show up in the list.
        /// </summary>
        private void dowloadedloaded(object sender, RoutedEventArgs e)
        {
            ListBox d = sender as ListBox;
            getlocalresource();
            d.ItemsSource = new PagedCollectionView(ps);
            d.Loaded -= new RoutedEventHandler(dowloadedloaded);

        }
        /// <summary>
        /// Fills ps once from files in the local resource folders, keeping only each file name
        /// after the last backslash. Later calls return at once. Each folder is read inside its own
        /// try, so a missing folder leaves the other entries in place.
        /// </summary>
        void getlocalresource()
        {
            if (ps != null)
                return;
            ps = new ObservableCollection<ResourceData>();
            try
            {
                string foldername = Config.resourcePath;
                string foldernamepngservice = foldername;
                if (rst == ResourceTypeEnum.Font)
                {
                    var pngfiles = Directory.EnumerateFiles(foldernamepngservice + "//fonts");
                    foreach (string s in pngfiles)
                    {
                        var ss = s.Split('\\').Last();

                        // Font entries are keyed by the .png name of their .ttf file. "Arial.ttf"
                        // becomes "Arial.png", and Button_Click_1 reverses this mapping.
                        var resource = new ResourceData(ResourceTypeEnum.Font, SharedStatusEnum.Shared, ss.Replace(".ttf",".png"));
                        ps.Add(resource);
                    }
                }
                else if (rst == ResourceTypeEnum.AllResource)
                {
                    try
                    {
                        var pngfiles = Directory.EnumerateFiles(foldernamepngservice + "//serverfolder");
                        foreach (string s in pngfiles)
                        {
                            var ss = s.Split('\\').Last();

                            var resource = new ResourceData(ResourceTypeEnum.Folder, SharedStatusEnum.Shared, ss);
                            ps.Add(resource);
                        }
                    }
                    catch { }
                    try
                    {
                        var pngfiles = Directory.EnumerateFiles(foldernamepngservice + "//serverimage");
                        foreach (string s in pngfiles)
                        {
                            var ss = s.Split('\\').Last();

                            var resource = new ResourceData(ResourceTypeEnum.Image, SharedStatusEnum.Shared, ss);
                            ps.Add(resource);
                        }
                    }
                    catch { }
                    try
                    {

                        var pngfiles = Directory.EnumerateFiles(foldernamepngservice + "//servervector");
                        foreach (string s in pngfiles)
                        {
                            var ss = s.Split('\\').Last();

                            var resource = new ResourceData(ResourceTypeEnum.Vector, SharedStatusEnum.Shared, ss);
                            ps.Add(resource);
                        }
                    }
                    catch { }
                }
                else if (rst == ResourceTypeEnum.ImageandVector)
                {
                    try
                    {

                        var pngfiles = Directory.EnumerateFiles(foldernamepngservice + "//serverimage");
                        foreach (string s in pngfiles)
                        {
                            var ss = s.Split('\\').Last();

                            var resource = new ResourceData(ResourceTypeEnum.Image, SharedStatusEnum.Shared, ss);
                            ps.Add(resource);
                        }
                    }
                    catch { }
                    try
                    {

                        var pngfiles = Directory.EnumerateFiles(foldernamepngservice + "//servervector");
                        foreach (string s in pngfiles)
                        {
                            var ss = s.Split('\\').Last();

                            var resource = new ResourceData(ResourceTypeEnum.Vector, SharedStatusEnum.Shared, ss);
                            ps.Add(resource);
                        }
                    }
                    catch { }
                }

                else if (rst == ResourceTypeEnum.MediaResource)
                {
                    try
                    {

                        var pngfiles = Directory.EnumerateFiles(foldernamepngservice + "//serverMediaResource");
                        foreach (string s in pngfiles)
                        {
                            var ss = s.Split('\\').Last();

                            var resource = new ResourceData(rst, SharedStatusEnum.Shared, ss);
                            ps.Add(resource);
                        }
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        // Other kinds use a folder named "server" plus the enum name, such as
                        // "serverImage".
                        var pngfiles = Directory.EnumerateFiles(foldernamepngservice + "//server" + rst);
                        foreach (string s in pngfiles)
                        {
                            var ss = s.Split('\\').Last();

                            var resource = new ResourceData(rst, SharedStatusEnum.Shared, ss);
                            ps.Add(resource);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes the entry from the list and deletes its file from "server" plus its type folder,
        /// or the .ttf file from the fonts folder for a font. Errors are ignored.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("是否删除?", "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                try
                {
                    Button bb = sender as Button;
                    ResourceData rd = bb.DataContext as ResourceData;
                    var rt =(ResourceTypeEnum)rd.DataType;
                    // The entry is removed from the list before the file is deleted, so it
                    // disappears even if the deletion then fails.
                    ps.Remove(rd);
                    string foldername = Config.resourcePath;
                    // Uses the same "server" plus type naming as getlocalresource, so it targets
                    // the file the entry was listed from.
                    string foldernamepngservice = foldername + @"\server" + rt;
                    string filename = rd.ID;
                    if (rt == ResourceTypeEnum.Font)
                    {
                        foldernamepngservice = foldername + "//fonts";
                        filename = rd.ID.Replace(".png", ".ttf");
                    }
                    File.Delete(foldernamepngservice + "//" + filename);
                }
                catch { }
            }
        }
        /// <summary>
        /// Copies the current resource's file into the local "myfav" folder. File.Copy without
        /// overwrite throws IOException when the target exists, which the first catch reports as
        /// probably already added. Other I/O errors land in the same catch.
        /// </summary>
        private void AddMyPic(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rst == ResourceTypeEnum.MediaResource)
                {
                    // Media resources are copied by their media file name from the "MediaResource"
                    // folder. Everything else is copied by ID from "image".
                    File.Copy(LoadUtils.getfilepath((ResultFile as MediaResource).MediaFileName, "MediaResource"), LoadUtils.getfilepath((ResultFile as MediaResource).MediaFileName, "myfav"));
                }
                else
                {
                    File.Copy(LoadUtils.getfilepath(ResultFile.ID, "image"), LoadUtils.getfilepath(ResultFile.ID, "myfav"));
                }
                MessageBox.Show("收藏成功！");
            }
            catch (System.IO.IOException err)
            {
                MessageBox.Show("文件可能已添加过了，添加失败"+err.Message);
            }
            catch (Exception err)
            {
                MessageBox.Show("添加失败"+err.Message);
            }
        }

        /// <summary>
        /// Opens the file picker in the folder of previously used local files for this kind.
        /// </summary>
        private void Myused(object sender, RoutedEventArgs e)
        {
            if (rst == ResourceTypeEnum.MediaResource)
            {
                loadfinnal(Config.resourcePath + "\\MediaResource");
            }
            else
            {
                loadfinnal(Config.resourcePath + "\\image");
            }
        }

        private void MyPic(object sender, RoutedEventArgs e)
        {
            loadfinnal(Config.resourcePath + "\\myfav");
        }

        private void useddatamenu_loaded(object sender, RoutedEventArgs e)
        {
            updateDataItems();
        }

        private void useddatamenu_unloaded(object sender, RoutedEventArgs e)
        {
            UsedDataMenu.ItemsSource = null;
        }

        /// <summary>
        /// Shows a hint to look in the used-images tab, then opens the picker in the temporary
        /// image folder.
        /// </summary>
        private void TheMoldused(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("如果找不到，请到【用过的图片】找");
            loadfinnal(Config.resourcePath + "\\tempimage");
        }

        private void KeyWordsuser_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                keyworduser.Text = this.KeyWordsuser.Text.Trim();
        }

        private void Searchuser_Click(object sender, RoutedEventArgs e)
        {
            keyworduser.Text = this.KeyWordsuser.Text.Trim();
        }

        private void BclassMenu2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var rds = e.AddedItems[0];
            var category = rds as ClientCategory;
            this.SclassMenu2.ItemsSource = category.ProductClasses;
            SclassMenu2.SelectedIndex = 0;
            if (Helps.Count(category.ProductClasses) == 1)
            {
                this.SclassMenu2.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.SclassMenu2.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void KeyWordsFriend_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                keyword2.Text = this.KeyWords2.Text.Trim();
        }

        private void SearchFriend_Click(object sender, RoutedEventArgs e)
        {
            keyword2.Text = this.KeyWords2.Text.Trim();
        }

        private void SetFriends(object sender, RoutedEventArgs e)
        {
            MyShareDialog dd = new MyShareDialog();
            dd.ShowDialog();
        }

        /// <summary>
        /// When the share-to-me settings close, the friends source reloads so the friends menu
        /// reflects the changes.
        /// </summary>
        private void SetMyFriends(object sender, RoutedEventArgs e)
        {
            ShareToMeDialog dd = new ShareToMeDialog();
            dd.Closed += new EventHandler(aa_Closed);
            dd.ShowDialog();
        }
        private void aa_Closed(object sender, EventArgs e)
        {
            ShareToMeDialog dd = sender as ShareToMeDialog;
            dd.Closed -= new EventHandler(aa_Closed);
            FridendsDataSource4.Load();
        }

        /// <summary>
        /// Toggles the favorite state. A selected UserFavarite row is removed directly. Otherwise
        /// the button's "unfavorite" label means the favorite row for this resource is looked up
        /// and removed, and any other label adds a new row. The user-state string tells
        /// submitreturn which label to show next.
        /// </summary>
        private void FavButton_Click(object sender, RoutedEventArgs e)
        {
            UserFavarite rd1 = CurrentSelected.DataContext as UserFavarite;
            if (rd1 != null)
            {
                context.UserFavarites.Remove(rd1);
                context.SubmitChanges(submitreturn, "不收藏");
                return;
            }

            if (Fav.Text == "不收藏")
            {
                var rd = CurrentSelected.DataContext as ResourceData;
                if (rd == null) return;
                rd1 = context.UserFavarites.FirstOrDefault(p => p.ResourceId == rd.ID);
                context.UserFavarites.Remove(rd1);
                context.SubmitChanges(submitreturn, "不收藏");
            }
            else
            {
                var rd = CurrentSelected.DataContext as ResourceData;
                UserFavarite r = new UserFavarite();
                r.ResourceId = rd.ID;
                r.UserName = WebContext.Current.User.Name;
                r.ResourceType = rd.DataType;
                context.UserFavarites.Add(r);

                context.SubmitChanges(submitreturn, "收藏");
            }
        }
        private void submitreturn(SubmitOperation lo)
        {
            if (lo.Error != null)
            {
                // The library's English failure prefix is replaced with a localised one before the
                // message is shown.
                string ss = lo.Error.Message.Replace("Submit operation failed. ", "操作失败\r\n");
                MessageBox.Show(ss);
                context.RejectChanges();
                lo.MarkErrorAsHandled();
                return;
            }
            // Flips the button label to the opposite action and reloads the favorites list.
            string a = lo.UserState as string;
            if (a == "收藏")
            {
                Fav.Text = "不收藏";
                favariteDomainDataSource.Load();
                return;
            }
            if (a == "不收藏")
            {
                Fav.Text = "收藏";
                favariteDomainDataSource.Load();
            }

        }

        /// <summary>
        /// Load errors on this source are silenced with no message.
        /// </summary>
        private void storeDomainDataSource_LoadedData_1(object sender, LoadedDataEventArgs e)
        {
            if (e.HasError)
                e.MarkErrorAsHandled();
        }

        /// <summary>
        /// Updates the status and favorite panel whenever the selection changes. Nothing happens
        /// while the dialog is closed, for a non-resource selection, or for a signed-out user, and
        /// the panel keeps its previous state in those cases.
        /// </summary>
        private void currentSelectedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsOpen)
                return ;
            var newresource = e.NewValue as IResource;
            if (newresource == null)
                return ;

            if (!WebContext.Current.User.IsAuthenticated)
                return ;



            // A resource that is not itself a ResourceData is matched by ID against rows already
            // loaded. If none matches, the class and status panel is cleared.
            if (!(newresource is ValriLia.Web.Models.ResourceData))
            {
                var rd = context.ResourceDatas.Where(p => p.ID == newresource.ID).FirstOrDefault();
                if (rd == null)
                {
                    FromClass.Text = null;
                    SharedStatusSet.DataContext = null;
                }
                else
                {
                    updatefromclass(rd);
                    SharedStatusSet.DataContext = rd;
                }
            }
            else
            {

                SharedStatusSet.DataContext = newresource;
                ResourceData rd = newresource as ResourceData;
                // Failure statuses are settled on sight. UploadFailed asks the user, where OK
                // gives Uploaded and Cancel gives Private. ShareFailed becomes Private and
                // UpdateFailed becomes Deleted. Each clears the status message.
                if (rd.SharedStatus == (int)SharedStatusEnum.UploadFailed)
                {
                    if (MessageBox.Show(rd.StatusMessage, "确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        rd.SharedStatus = (int)SharedStatusEnum.Uploaded;
                    }
                    else
                    {
                        rd.SharedStatus = (int)SharedStatusEnum.Private;
                    }
                    rd.StatusMessage = "";
                }
                else if (rd.SharedStatus == (int)SharedStatusEnum.ShareFailed)
                {
                    MessageBox.Show(rd.StatusMessage);
                    rd.StatusMessage = "";
                    rd.SharedStatus = (int)SharedStatusEnum.Private;
                }
                else if (rd.SharedStatus == (int)SharedStatusEnum.UpdateFailed)
                {
                    MessageBox.Show(rd.StatusMessage);
                    rd.StatusMessage = "";
                    rd.SharedStatus = (int)SharedStatusEnum.Deleted;
                }
                SharedStatusSet.DataContext = newresource;
                updatefromclass(rd);
                // The settled status is submitted at once, together with any other pending change
                // in the shared context.
                if (context.HasChanges)
                {
                    context.SubmitChanges();
                }
            }
            // Only server rows can be favorites. Their favorite state is queried, and the button
            // is hidden for other resources.
            if (newresource is ValriLia.Web.Models.ResourceData)
            {
                ResourceData rd = newresource as ResourceData;
                var o = context.GetUserFavarityByIDQuery(rd.ID);
                context.Load<UserFavarite>(o, UserFavarityLoadedCallback, null);
                return;
            }
            FavButton.Visibility = Visibility.Collapsed;

        }
        /// <summary>
        /// Any favorite row for the resource shows the "unfavorite" label, and no rows shows
        /// "favorite". A query error hides the button.
        /// </summary>
        private void UserFavarityLoadedCallback(LoadOperation<UserFavarite> lo)
        {
            if (lo.Error == null)
            {
                if (Helps.Count(lo.AllEntities) > 0)
                {
                    Fav.Text = "不收藏";
                    FavButton.Visibility = Visibility.Visible;
                }
                else
                {
                    Fav.Text = "收藏";
                    FavButton.Visibility = Visibility.Visible;
                }
                return;
            }
            lo.MarkErrorAsHandled();
            FavButton.Visibility = Visibility.Collapsed;
        }

        private void FavDataMenu1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The page size is the number of 180-pixel tiles that fit, with a minimum of 6. 800x500
        /// gives 4x2 = 8, and 300x300 gives 1, raised to 6. It is assigned only when it changes, so
        /// a resize that keeps the count leaves the pager alone.
        /// </summary>
        private void pagessizechange(object sender, SizeChangedEventArgs e)
        {
            if (resourcesDataPager == null)
                return;
            Size size = e.NewSize;
            var ps = Math.Max((int)(size.Width / 180) * (int)(size.Height / 180), 6);

            if (resourcesDataPager.PageSize != ps)
                resourcesDataPager.PageSize = ps;
        }
        /// <summary>
        /// Same tile rule for the user's own list.
        /// </summary>
        private void pagessizechange1(object sender, SizeChangedEventArgs e)
        {
            if (myDataPager == null)
                return;
            Size size = e.NewSize;
            var ps = Math.Max((int)(size.Width / 180) * (int)(size.Height / 180), 6);

            if (myDataPager.PageSize != ps)
                myDataPager.PageSize = ps;
        }
        /// <summary>
        /// Same tile rule for the friends list.
        /// </summary>
        private void pagessizechange2(object sender, SizeChangedEventArgs e)
        {
            if (friendPagesizer == null)
                return;
            Size size = e.NewSize;
            var ps = Math.Max((int)(size.Width / 180) * (int)(size.Height / 180), 6);

            if (friendPagesizer.PageSize != ps)
                friendPagesizer.PageSize = ps;
        }
        /// <summary>
        /// Same tile rule for the favorites list.
        /// </summary>
        private void Fav_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (favDataPager == null)
                return;
            Size size = e.NewSize;
            var ps = Math.Max((int)(size.Width / 180) * (int)(size.Height / 180), 6);
            if (favDataPager.PageSize != ps)
                favDataPager.PageSize = ps;
        }

        /// <summary>
        /// The external search pages by hand. Each button sets currentpage and requests that page
        /// with the current page size.
        /// </summary>
        private void firstButton_Click(object sender, RoutedEventArgs e)
        {
            currentpage = 1;
            pagenum.Text = currentpage.ToString();
            loadwaidata(this.WaiKeyWords.Text.Trim(), 1, pagesize);
        }
        private void prevButton_Click(object sender, RoutedEventArgs e)
        {
            currentpage = Math.Max(1, currentpage - 1);
            pagenum.Text = currentpage.ToString();
            loadwaidata(this.WaiKeyWords.Text.Trim(), currentpage, pagesize);
        }
        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            // pagenum is not set here. loadwaidata's callback updates it only when a full page
            // comes back.
            currentpage += 1;
            loadwaidata(this.WaiKeyWords.Text.Trim(), currentpage, pagesize);
        }
        /// <summary>
        /// Reloads only for a valid number different from the current page. Values below 1 clamp to
        /// 1, and text that is not a number is ignored.
        /// </summary>
        private void gopage(object sender, RoutedEventArgs e)
        {
            int i = 0;
            if (int.TryParse(pagenum.Text.Trim(), out i) && i != currentpage)
            {
                currentpage = Math.Max(1, i);
                loadwaidata(this.WaiKeyWords.Text.Trim(), currentpage, pagesize);
            }
        }
        /// <summary>
        /// Queries the external image search with text, page and size, and binds the returned list.
        /// A response code of 1 means success, and any other code shows the server's message. The
        /// busy indicator is set on the request and cleared when it completes.
        /// </summary>
        private void loadwaidata(string text, int page, int size)
        {
            loader.IsBusy = true;
            string resource = string.Format("text={0}&page={1}&size={2}&token=", text, page, size);
            ApiDownloader downloader = new ApiDownloader("https://api.imagesearch.example/h5/fanyi", resource, "", true);
            downloader.downloadCompleted += (ss, ee) =>
            {
                loader.IsBusy = false;
                if (ee.Error == null)
                {
                    WebApiCallBack<List<waiImage>> object2=null;
                    object2 = Helps.GetOjectFromJson(object2, ee.Result);
                    if(object2.code==1)
                    {
                        List<waiImage> data = object2.data;
                        // A full page confirms the page number, and a shorter page leaves the box
                        // as it was.
                        if (data.Count == pagesize)
                        {
                            pagenum.Text = currentpage.ToString();
                        }
                        waidatamenu.ItemsSource = data;
                    }
                    else
                    {
                        MessageBox.Show("请求数据出错," + object2.msg);
                    }


                }
                else
                {
                    MessageBox.Show("请求数据出错," + ee.Error.Message);
                }
            };
            downloader.Start(false);
        }

        /// <summary>
        /// Same selection rule as the other lists.
        /// </summary>
        private void waiDataMenu1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (waidatamenu.SelectedIndex == -1)
                return;
            CurrentSelected.DataContext = waidatamenu.SelectedItem;
        }
        /// <summary>
        /// When the tile count changes, the search restarts at page 1 with the new size. Because
        /// pagesize starts at 20, the first layout usually triggers the initial search. A 1000x600
        /// area gives 5x3 = 15, which differs from 20 and reloads.
        /// </summary>
        private void waidasizechange(object sender, SizeChangedEventArgs e)
        {

            Size size = e.NewSize;
            var ps = Math.Max((int)(size.Width / 180) * (int)(size.Height / 180), 6);

            if (ps!= pagesize)
            {
                currentpage = 1;
                pagesize = ps;
                pagenum.Text = "1";

                loadwaidata(this.WaiKeyWords.Text.Trim(), 1, pagesize);
            }
        }
        /// <summary>
        /// A new search always starts from page 1.
        /// </summary>
        private void SearchWai_Click(object sender, RoutedEventArgs e)
        {
            currentpage = 1;
            pagenum.Text = currentpage.ToString();
            loadwaidata(this.WaiKeyWords.Text.Trim(), currentpage, pagesize);
        }
    }
}
