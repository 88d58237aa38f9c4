/*
 * Three UI classes are defined here. ImageBrushControl1 sizes the Prisoner element inside the
 * Prison area and records undo snapshots around mouse drags. It also takes dropped image files and
 * sends them to a mask resource, to new pages or to a single-image replacement. LoadMediaWindow
 * lists media resources and hands the chosen one back through ResultFile and DialogResult; the
 * choice can come from its own list, a local file picker or the shared MediaResourceWindow.
 * SetTextWindow edits a text and will not close while it is blank. All of them work through the
 * static MainPage.viewModel and MoldViewModel rather than through state of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel.DomainServices.Client;
using System.Linq;
using System.Windows.Input;
using ImageTools;
using Quarafen.ImageEditor;
using ValriLia.Web.Services;
using ValriLia.Web.Models;
using System.Windows.Controls.Primitives;
using ImageTools.IO;
using ImageTools.IO.Gif;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class ImageBrushControl1 : UserControl
    {
        /// <summary>
        /// IsMask switches PrisonFloor_Drop to the mask branch, where only the first file is used.
        /// It also chooses the ImageMask type in insertbyinfocreatepaperorlayer, together with
        /// CanTile, and is passed on to AddPages.
        /// </summary>
        public static readonly DependencyProperty IsMaskProperty = DependencyProperty.Register("IsMask", typeof(bool), typeof(ImageBrushControl1), new PropertyMetadata(false));
        public bool IsMask
        {
            get { return (bool)GetValue(IsMaskProperty); }
            set { SetValue(IsMaskProperty, value); }
        }
        /// <summary>
        /// IsFormat is mirrored into ChangeButton.CommandParameter by IsFormatChanged, so the
        /// button's command receives the current boolean.
        /// </summary>
        public static readonly DependencyProperty IsFormatProperty = DependencyProperty.Register("IsFormat", typeof(bool), typeof(ImageBrushControl1), new PropertyMetadata(false, new PropertyChangedCallback(IsFormatChanged)));
        public bool IsFormat
        {
            get { return (bool)GetValue(IsFormatProperty); }
            set { SetValue(IsFormatProperty, value); }
        }

        /// <summary>
        /// Runs only when the value actually changes, so until IsFormat first becomes true the
        /// CommandParameter keeps whatever it was given elsewhere.
        /// </summary>
        private static void IsFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as ImageBrushControl1;
            if ((bool)e.NewValue)
                item.ChangeButton.CommandParameter = true;
            else
                item.ChangeButton.CommandParameter = false;
        }

        /// <summary>
        /// Snapshot created on mouse press and consumed on release; it stays null until the first
        /// press, so an earlier release records nothing.
        /// </summary>
        private UndoablePropertys undops;

        public ImageBrushControl1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fits Prisoner's current size to the selected container, or to the selected paper when no
        /// container is selected, and then locks the size with IsFixSize. Without a DataContext it
        /// returns before both steps.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null) return;

            if (MainPage.viewModel.SelectedContainer != null)
            {
                var size = MainPage.viewModel.SelectedContainer.FitSize(new Size(Prisoner.Width, Prisoner.Height), DataContext as ImageBrushValue);
                this.Prisoner.Width = size.Width;
                this.Prisoner.Height = size.Height;

            }
            else
            {
                var size = MainPage.viewModel.SelectedPaper.FitSize(new Size(Prisoner.Width, Prisoner.Height), DataContext as ImageBrushValue);
                this.Prisoner.Width = size.Width;
                this.Prisoner.Height = size.Height;
            }
            this.Prisoner.IsFixSize = true;


        }

        /// <summary>
        /// Only unlocks the size; Width and Height keep the values fitted when the box was checked.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Prisoner.IsFixSize = false;
        }

        /// <summary>
        /// Keeps Prison and Prison1 the same size as the floor, which is the denominator used in
        /// Imagebase_SizeChanged.
        /// </summary>
        private void PrisonFloor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Prison.Width = e.NewSize.Width;
            this.Prison.Height = e.NewSize.Height;
            this.Prison1.Width = e.NewSize.Width;
            this.Prison1.Height = e.NewSize.Height;
        }

        private void Imagebase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passes the image-to-prison ratios; for example Imagebase 400 wide in a Prison 200
            // wide gives 2 for the horizontal factor. Both ratios read the Width and Height
            // properties, not the event's NewSize.
            Prisoner.UpdateButtonSize(this.Imagebase.Width / this.Prison.Width, this.Imagebase.Height / this.Prison.Height);
        }

        private void Prisoner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A new undo snapshot of Width, Height, TranY and TranX is taken on each press, so
            // each mouse-up records the change of the current DataContext since that press.
            undops = new UndoablePropertys(this.Prisoner.DataContext,"Width", "Height", "TranY", "TranX");
        }

        /// <summary>
        /// Commits the snapshot taken at the last press; a second release without a new press calls
        /// PropertysChanged on that same snapshot again.
        /// </summary>
        private void Prisoner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (undops != null)
                undops.PropertysChanged();
           
        }


        /// <summary>
        /// If any dropped file fails the IsImage extension test, the whole drop is rejected. After
        /// that a mask target uses only the first file. Otherwise a single non-gif file replaces
        /// the image through insertbyinfocreatepaperorlayer, while a gif or several files go to
        /// AddPages as new pages.
        /// </summary>
        private void PrisonFloor_Drop(object sender, DragEventArgs e)
        {
            if (e.Data != null)
            {
                FileInfo[] ivs = e.Data.GetData(DataFormats.FileDrop) as FileInfo[];//获取文件组
                var notimages = ivs.Any(p => !p.Extension.IsImage());
                if (notimages)
                {
                    MessageBox.Show("只能拉入图片格式的文件！");
                    return;
                }
                if (this.IsMask)
                {
                    // Only ivs[0] is added as an ImageMask resource; a result with NaN or zero
                    // width or height is reported as too large or out of memory. A null result
                    // skips both the message and the image change.
                    var ss=  MoldViewModel.AddBaseImage(ivs[0], 1500, ResourceTypeEnum.ImageMask);
                    if (ss != null && (Double.IsNaN(ss.Width) || Double.IsNaN(ss.Height) || ss.Height == 0 || ss.Width == 0))
                    {
                        MessageBox.Show("图片太大或内存不足");
                        return;
                    }
                    else
                    {
                        if (ss != null)
                            MainPage.viewModel.ChangeImageByImageName(this.DataContext as ImageBrushValue, ss.ID, ResourceTypeEnum.Image);    
                        return;
                    }

                }
                else {
                    // The gif test lowercases the extension, so ".GIF" is also sent to AddPages.
                    if (ivs.Count()==1) {
                        if (ivs.First().Extension.ToLower() == ".gif")
                        {  MainPage.viewModel.AddPages(this.DataContext as ImageBrushValue, ivs, IsMask); //gif请插入新页
                           
                        }
                        else
                        insertbyinfocreatepaperorlayer(ivs.First());
                    }
                    else
                         MainPage.viewModel.AddPages(this.DataContext as ImageBrushValue, ivs, IsMask); //多个文件插入新页
                }

            }
        }
        
        /// <summary>
        /// An image that MoldViewModel already knows reuses its existing resource. A file inside
        /// the resource image folder is wrapped by its name without being copied. Any other file is
        /// loaded under a new generated name and handled according to the scale that the loader
        /// returns. An exception anywhere is shown in a message box.
        /// </summary>
        private void insertbyinfocreatepaperorlayer(FileInfo file)
        {
            try {
                var dc = this.DataContext as ImageBrushValue;
                // Extensions are normalised to ".jpg" or ".png". For example "Photo.TIFF" becomes
                // ".tiff" and then ".jpg". ".tif" is replaced after ".tiff", because the other
                // order would turn ".tiff" into ".jpgf". Anything left that is not ".jpg" or
                // ".png", such as ".gif", also becomes ".jpg".
                var extension = file.Extension.ToLower().Replace(".jpeg", ".jpg").Replace(".bmp", ".jpg").Replace(".tiff", ".jpg").Replace(".tif", ".jpg"); ;
                if (extension != ".jpg" && extension != ".png")
                    extension = ".jpg";
                // A new Guid per call gives each insert its own resource name; the crop dialog and
                // both BaseImage constructions below use this same name.
                String filename = Guid.NewGuid().ToString() + extension;
                if (!MoldViewModel.IsInLayouterImages(file, ResourceTypeEnum.Image))
                {
                    // The directory check is case-insensitive against resourcePath plus "\image".
                    // The mask type is chosen only when IsMask is set and the DataContext's
                    // CanTile is Visible, yet ChangeImageByImageName is still passed
                    // ResourceTypeEnum.Image.
                    if (file.DirectoryName.ToLower() == Config.resourcePath.ToLower() + "\\image" && file.Extension.IsImage())
                    {
                        var img = new BaseImage(file.Name, IsMask && dc.CanTile == Visibility.Visible ? ResourceTypeEnum.ImageMask : ResourceTypeEnum.Image);
                        //处理本地图片问题
                        MoldViewModel.AddToLayouterImages(img);
                        MainPage.viewModel.ChangeImageByImageName(this.DataContext as ImageBrushValue, img.ID, ResourceTypeEnum.Image);
                   
                    }
                    else {
                        // The scale that comes back chooses the branch below. For example, with
                        // FixPX at -1 a result of 0.5 fails the first test and is neither 0 nor
                        // -1, so the crop dialog opens with 0.5.
                        var scale = LoadUtils.InsertImageFromFileInfo(file, filename, ResourceTypeEnum.Image, GlobalConfig.FixPX);
                        // Scale above 0.9, or any positive scale with a fixed-pixel setting,
                        // inserts the image directly; the 0 and -1 results below report a failed
                        // load whatever the setting.
                        if (scale > 0.9 || (GlobalConfig.FixPX != -1 && scale > 0))
                        {
                            // LocalFileName and Length record the source file. If the new image
                            // has a zero width or height it is treated as out of memory and is
                            // neither registered nor applied.
                            BaseImage Insertimage = new BaseImage(filename, ResourceTypeEnum.Image);
                            Insertimage.LocalFileName = file.FullName;
                            Insertimage.Length = file.Length;
                            
                            if (Insertimage.Width == 0 || Insertimage.Height == 0)
                            {
                                MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                                Insertimage = null;
                            }
                            else
                            {
                                MoldViewModel.AddToLayouterImages(Insertimage);
                                MainPage.viewModel.ChangeImageByImageName(this.DataContext as ImageBrushValue, Insertimage.ID, ResourceTypeEnum.Image);
                            }
                        }
                        else if (scale == 0)
                        {
                            MessageBox.Show("错误的文件格式或文件为空！");
                        }
                        else if (scale == -1)
                        {
                            MessageBox.Show("文件过大！");
                        }
                        else
                        {
                            //加载需要修改裁切。
                            ImageCutControl icc = new ImageCutControl(filename, file.FullName, file.Extension, file.Length, scale, ResourceTypeEnum.Image);
                            // The handler is declared as null first so that the lambda can refer
                            // to itself and unsubscribe. It therefore runs once, building the
                            // image from the generated file name however the dialog was closed.
                            EventHandler windowcloseevent = null;
                            windowcloseevent = (closedsender, closedargs) =>
                            {
                                icc.Closed -= windowcloseevent;
                                icc = null;

                                BaseImage Insertimage = new BaseImage (filename, ResourceTypeEnum.Image);
                                if (Insertimage.Width == 0 || Insertimage.Height == 0 )
                                {
                                    MessageBox.Show("您的内存不足，无法加载图片!重启软件后再试看看！");
                                    Insertimage = null;
                                    
                                }
                                else {
                                   
                                    MoldViewModel.AddToLayouterImages(Insertimage);
                                    MainPage.viewModel.ChangeImageByImageName(this.DataContext as ImageBrushValue, Insertimage.ID, ResourceTypeEnum.Image);

                                }
                            };
                            icc.Closed += windowcloseevent;
                            // The image is registered and applied inside the Closed handler, not
                            // after this call.
                            icc.ShowDialog();
                        }
                    }
                }
                else
                {
                    // For a file that is already known, the ID of the resource returned by
                    // isuploaded is applied, and no copy or crop happens.
                    MainPage.viewModel.ChangeImageByImageName(this.DataContext as ImageBrushValue, MoldViewModel.isuploaded(file, ResourceTypeEnum.Image).ID, ResourceTypeEnum.Image);
                }
            }
            catch (Exception exc){
                MessageBox.Show(exc.Message);
            }
        }

    
    }

    public partial class LoadMediaWindow : FloatableWindow, IResourceDialog
    {
        /// <summary>
        /// Holds the dialog's result. It is set by list selection, the file picker or the nested
        /// resource window, and cleared by Cancel, clear and Dispose.
        /// </summary>
        public IResource ResultFile { get; set; }
        private bool Isloadonly = false;
        /// <summary>
        /// The "unfoundmedia" entry is filtered out of the list. The Closed hookup clears the list
        /// when this window closes.
        /// </summary>
        public LoadMediaWindow()
        {
            InitializeComponent();
            this.DataMenu.ItemsSource = MoldViewModel.LayouterMedias.Where(p => p.ID != "unfoundmedia").ToList();
            this.Closed += new EventHandler(ResourceDialog_Closed);
        }
        /// <summary>
        /// The two thumbnail format strings, each with a {0} placeholder for the resource, are
        /// added before InitializeComponent so they exist when the XAML loads.
        /// </summary>
        public LoadMediaWindow(Boolean isloadonly)
        {
            this.Resources.Add("ThumbAddress", Application.Current.Resources["ThumbServer"] + "//{0}");
            this.Resources.Add("ServerThumbAddress", Application.Current.Resources["ResourceServer"]+"Services//GetResourceThumb.ashx?ID={0}");
            InitializeComponent();
            this.Isloadonly = isloadonly;
             this.DataMenu.ItemsSource = MoldViewModel.LayouterMedias.Where(p => p.ID != "unfoundmedia").ToList();
                
            this.OKButton.Content = "确定";

            this.Closed += new EventHandler(ResourceDialog_Closed);
        }
    
        /// <summary>
        /// Replace mode. Union merges the extra resources into the list and drops duplicates under
        /// default equality. The online button is rewired to Button1_Click. ResourceDialog_Closed
        /// is not attached in this constructor.
        /// </summary>
        public LoadMediaWindow(IResource resource, List<IResource> newlistresource)
        {
            this.Resources.Add("ThumbAddress", Application.Current.Resources["ThumbServer"] + "//{0}");
            this.Resources.Add("ServerThumbAddress", Application.Current.Resources["ResourceServer"] + "Services//GetResourceThumb.ashx?ID={0}");

            InitializeComponent();

            IEnumerable<IResource> sa= MoldViewModel.LayouterMedias.Where(p => p.ID != "unfoundmedia").ToList();
            this.DataMenu.ItemsSource = sa.Union(newlistresource);
          
            this.OKButton.Content = "替换";
            onlineresource.Click -= Button_Click;
            onlineresource.Click += Button1_Click;

          
        }
        /// <summary>
        /// Same replace-mode setup with only the layouter media list; the resource argument is not
        /// read.
        /// </summary>
        public LoadMediaWindow(IResource resource)
        {
            this.Resources.Add("ThumbAddress", Application.Current.Resources["ThumbServer"] + "//{0}");
            this.Resources.Add("ServerThumbAddress", Application.Current.Resources["ResourceServer"] + "Services//GetResourceThumb.ashx?ID={0}");
            InitializeComponent();
            IEnumerable<IResource> sa = MoldViewModel.LayouterMedias.Where(p => p.ID != "unfoundmedia").ToList();
            this.DataMenu.ItemsSource = sa;
            this.OKButton.Content = "替换";
            onlineresource.Click -= Button_Click;
            onlineresource.Click += Button1_Click;


        }
        /// <summary>
        /// Opens the shared media window on its user-share tab. Only when that window closes with
        /// true does this window copy its ResultFile and close with true; otherwise this window
        /// stays open with its list intact.
        /// </summary>
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            var window = ResourceWindows.MediaResourceWindow;
            window.tabs.SelectedItem = window.usershare;
            EventHandler windowcloseevent = null;
            windowcloseevent = (s, ee) =>
            {
                var wind = s as ResourceDialog;
                wind.Closed -= windowcloseevent;
                if (wind.DialogResult == true)
                {
                    ResultFile = wind.ResultFile;
                    DialogResult = true;
                }
                return;
            };
            window.Closed += windowcloseevent;
            window.ShowDialog();
        }
        /// <summary>
        /// When BrushButton.BrushDialog is null the method returns before clearing anything.
        /// Otherwise focus goes back to the brush dialog if it is open, and the list and children
        /// are emptied.
        /// </summary>
        void ResourceDialog_Closed(object sender, EventArgs e)
        {
            if (BrushButton.BrushDialog == null )
                return;
            if (BrushButton.BrushDialog.IsOpen)
                BrushButton.BrushDialog.Focus();

            this.DataMenu.SelectedIndex = -1;
            this.DataMenu.ItemsSource = null;
            this.LayoutRoot.Children.Clear();
        }
      
        /// <summary>
        /// Clears the list and the result before closing with false, so the caller sees no file.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DataMenu.SelectedIndex = -1;
            this.DataMenu.ItemsSource = null;
            this.LayoutRoot.Children.Clear();
            this.ResultFile = null;
            this.DialogResult = false;
        }

        /// <summary>
        /// OK needs a result from a list selection; with none the dialog stays open after the
        /// message.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
                if (ResultFile == null)
                {
                    MessageBox.Show("没有选择任何对象!");
                    return;
                }
           this.DataMenu.SelectedIndex = -1;
          this.DataMenu.ItemsSource = null;
          this.LayoutRoot.Children.Clear();
            this.DialogResult = true;
        }

       

        /// <summary>
        /// Index -1 is ignored, so the clearing code that resets SelectedIndex to -1 does not wipe
        /// a ResultFile that was already chosen.
        /// </summary>
        private void DataMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
   
            if (this.DataMenu.SelectedIndex == -1)
            {
                return;
            }
            this.ResultFile = DataMenu.SelectedItem as IResource;

        }


        /// <summary>
        /// An empty folder sends loadfinnal to its wider filter, which includes .ts, .tbi and all
        /// files.
        /// </summary>
        private void LoadImage_Click(object sender, RoutedEventArgs e)
        {
            loadfinnal("");
            return;
        }
        /// <summary>
        /// The handler unsubscribes itself and clears this window's list whatever the outcome. It
        /// calls updateDataItems1 on the nested window either way and then closes this window with
        /// the nested window's result.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            var window = ResourceWindows.MediaResourceWindow;
            window.tabs.SelectedItem = window.usershare;
            EventHandler windowcloseevent = null;
            windowcloseevent = (s, ee) =>
            {
                var wind = s as ResourceDialog;

                wind.Closed -= windowcloseevent;
                this.DataMenu.SelectedIndex = -1;
                this.DataMenu.ItemsSource = null;
                this.LayoutRoot.Children.Clear();
                if (wind.DialogResult == true)
                {
                    ResultFile = wind.ResultFile;
                    wind.updateDataItems1();
                    DialogResult = true;
                  
                }
                else
                {
                    wind.updateDataItems1();
                    DialogResult = false;
                }
                return;
            };
            window.Closed += windowcloseevent;
            window.ShowDialog();
        }
        /// <summary>
        /// After confirmation the dialog closes with true while ResultFile is null, so the caller
        /// gets success with no file.
        /// </summary>
        private void clear(object sender, RoutedEventArgs e) {
            if (MessageBox.Show("是否请理并刷新页面?", "请理音视频", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                this.DataMenu.SelectedIndex = -1;
                this.DataMenu.ItemsSource = null;
                this.LayoutRoot.Children.Clear();
                this.ResultFile = null;
                this.DialogResult = true;
            }
 
        }

        private bool _isDisposed;
        /// <summary>
        /// Clearing happens only on the first call and only when disposing is true, but the flag is
        /// set even for false, so a later true call then does nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    this.DataMenu.SelectedIndex = -1;
                    this.DataMenu.ItemsSource = null;
                    this.LayoutRoot.Children.Clear();
                    this.ResultFile = null;
                   
                }
            }
            _isDisposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Opens the file picker in the MyFav folder under the resource path.
        /// </summary>
        private void MyPic(object sender, RoutedEventArgs e)
        {
            loadfinnal(Config.resourcePath + "\\MyFav");

        }
        /// <summary>
        /// A non-empty folder uses the narrower media filter and casts the picked object to
        /// FileInfo. The empty-folder call adds .ts, .tbi and all-files choices. When nothing is
        /// picked the dialog stays open; otherwise the file is wrapped as a FileInfoResource and
        /// the dialog closes with true.
        /// </summary>
        private void loadfinnal(String folder)
        {
            var file = folder != "" ? ((FileInfo)LoadUtils.LoadNewImage("音视频文件 (*.mp4;*.wmv;*.avi;*.flv;*.vod;*.ts;*.gif;*.mp3;*.mov)|*.mp4;*.wmv;*.avi;*.flv;*.vod;*.ts;*.gif;*.mp3;*.mov|mp4文件 (*.mp4)|*.mp4|mov文件 (*.mov)|*.mov|mp3文件 (*.mp3)|*.mp3|gif文件 (*.gif)|*.gif|wmv文件 (*.wmv)|*.wmv|avi文件(*.avi)|*.avi|flv文件 (*.flv)|*.flv", folder))
                         : (LoadUtils.LoadNewImage("音视频文件(*.mp4;*.wmv;*.avi;*.flv;*.mov;*.vod;*.ts;*.gif;*.mp3)|*.mp4;*.wmv;*.avi;*.flv;*.mov;*.vod;*.ts;*.gif;*.mp3;*.tbi|mp4文件 (*.mp4)|*.mp4|mp3文件 (*.mp3)|*.mp3|gif文件 (*.gif)|*.gif|wmv文件 (*.wmv)|*.wmv|avi文件(*.avi)|*.avi|flv文件 (*.flv)|*.flv|mov文件 (*.mov)|*.mov|ts文件 (*.ts)|*.ts|图旺旺资源文件 (*.tbi)|*.tbi|所有文件 (*.*)|*.*", folder));
            if (file == null) return;


            this.ResultFile = new FileInfoResource(file as FileInfo);
            DialogResult = true;
        }
        /// <summary>
        /// Works only when the current result is a MediaResource. It copies that file's
        /// MediaResource path to its myfav path and overwrites any file already there.
        /// </summary>
        private void AddMyPic(object sender, RoutedEventArgs e)
        {
            var test = this.ResultFile as MediaResource;
            if (test == null)
            {
                MessageBox.Show("没有选择任何对象!");
                return;
            }
            File.Copy(LoadUtils.getfilepath((test).MediaFileName,"MediaResource"),
            LoadUtils.getfilepath((test).MediaFileName, "myfav"), true);
            MessageBox.Show("收藏成功");
        }

        /// <summary>
        /// Opens the file picker in the MediaResource folder under the resource path.
        /// </summary>
        private void Myused(object sender, RoutedEventArgs e)
        {
            loadfinnal(Config.resourcePath + "\\MediaResource");
        }

        /// <summary>
        /// Same behaviour as LoadImage_Click: the picker opens without a starting folder.
        /// </summary>
        private void cli(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            loadfinnal("");
        }
    }

    public partial class SetTextWindow : FloatableWindow
    {
        /// <summary>
        /// Starts the editor with the given text so that the user edits it rather than retyping.
        /// </summary>
        public SetTextWindow(String text)
        {
            InitializeComponent();
            ctext.Text = text;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Text that is empty or only whitespace is refused and the window stays open; any
            // other text closes it with true.
            if (ctext.Text.Trim() == "") {
                MessageBox.Show("文案不能为空!");
                return;
            }
            DialogResult = true;
        }
    }

}
