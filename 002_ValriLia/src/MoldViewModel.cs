/*
 * Part of the MoldViewModel view model, an undoable view model over ContainerBase items that
 * declares a shell32 file-operation import, fixed limits, and the command and state fields the
 * other parts of the class use. The only behaviour here is the add-paper flow. AddPaperCommand
 * lazily wraps addNewPage, which opens an AddPaperChildWindow as a dialog. When that dialog closes
 * with a confirmed result, the selected template Paper is deep-cloned, given a fresh GUID-based
 * ".png" ID and passed to AddPaper. Many fields are static, so their values are shared by every
 * instance and outlive any single view model.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using GeneralInterFace;
using LoginInterFace;
#endregion

namespace ValriLia
{
    public partial class MoldViewModel : UndoableViewModelBase<ContainerBase>
    {
        #region DllImport

        /// <summary>
        /// SHFileOperation takes its SHFILEOPSTRUCT by reference, so the struct is passed as a ref
        /// argument rather than copied into the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "SHFileOperation", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        // These are the Win32 constants needed for changing the file operation mode
        private const int FO_DELETE = 3;
        /// <summary>
        /// The FOF values are single-bit flags meant to be combined with bitwise OR, for example
        /// 0x40 | 0x10 | 0x04 gives 0x54.
        /// </summary>
        private const int FOF_ALLOWUNDO = 0x40;
        private const int FOF_NOCONFIRMATION = 0x0010;
        private const int FOF_SILENT = 0x0004;

        #endregion

        private const int MaxAutoHistoryCount = 50;
        private const int ReopenCooldownMinutes = 10;
        private const double insertscarevalue = 0.2;

        #region PROP

        private ICommand addPaperCommand;

        public ICommand AddPaperCommand
        {
            // The RelayCommand is built on the first read of the property, and every later read
            // returns that same instance.
            get
            {
                if (addPaperCommand == null)
                {
                    // No can-execute predicate is supplied, and each execution runs addNewPage
                    // again.
                    addPaperCommand = new RelayCommand(() => addNewPage( ));
                }
                return addPaperCommand;
            }
        }
        private void addNewPage( )
        {
            // A new dialog is created on every call, and the Closed handler is attached before
            // ShowDialog so the close is always observed.
            AddPaperChildWindow w = new AddPaperChildWindow( );
            w.Closed += addPaperChildWindow_Closed;
            w.ShowDialog( );
            return;
        }
        private void addPaperChildWindow_Closed( object sender, EventArgs e )
        {
            // The handler expects sender to be an AddPaperChildWindow. It detaches itself so the
            // window holds no reference back to this view model.
            AddPaperChildWindow w = sender as AddPaperChildWindow;
            w.Closed -= addPaperChildWindow_Closed;
            // DialogResult is a nullable bool, so comparing with true skips both a cancel (false)
            // and a close without any result (null).
            if ( w.DialogResult == true )
            {
                // The selected template is run through Helps.DeepClone. The clone, not the
                // template, gets the new ID and is added.
                Paper template = w.plist.SelectedItem as Paper;
                Paper newPaper = Helps.DeepClone<Paper>( template );
                // A fresh Guid is converted to text with ".png" appended, giving each added paper
                // an ID that differs from every earlier one.
                newPaper.ID = Guid.NewGuid( ) + ".png";
                AddPaper( newPaper );
            }
            // These cleanup steps run whether or not a paper was added, and they detach the window
            // from its bound data.
            w.DataContext = null;
            Helps.clearMemory( 1000 );
        }
        private static BaseImage ImageMaskDefault;
        private static BaseImage ewmDefault;
        private static BaseImage tubiaoDefault;
        private static BaseImage ImageUnfoundDefault;
        public static BaseImage ImageMaskDefault1;
        public static BaseImage HomeDefault;

        private static MediaResource nullmedia;
        private static MediaResource unfoundmedia;
        public static bool regeditable = true;//注册生成的展会

        public static double OSVersion;
        public static double OSVersion1;
        public static ImageBrush loadingbg;
        public static bool isinitclientfonts = false;

        public static List<string> regedFontsName;
        private BlankTypesDialog newfiledialog;
        private int id;
        public Paper IndexPaper;
        private ICommand editingIndexCommand;
        private ICommand pageCommand;
        private bool issetallpaper;
        public Paper WaterMarkPaper;
        private ICommand tosaleCommand;
        public static bool showTitle = true;
        /// <summary>
        /// The nullable bool gives three states: true, false, and not yet set (null).
        /// </summary>
        private Nullable<bool> IsUploaded;

        private ICommand getBigImageCommand;

        private Nullable<bool> resourceLoaded;
        private ICommand delFolderCommand;

        private ICommand togroupCommand;
        public static bool enableUnloadImage = false;
        private int index;

        private ICommand openCommand;

        private ICommand fromCommand;

        private ICommand newCommand;
        private bool isInsert = false;
        private static int testtime = 0;
        public bool IsCtrlOn = false;


        private ICommand refleshCommand;
        public bool forbiddenclear;
        private MoldInfo info;
        private PapersTemplate paperTemplate;

        /// <summary>
        /// These two lists are static and shared across all MoldViewModel instances, unlike the
        /// per-instance resource lists below them.
        /// </summary>
        static List<MediaResource> layouterMedias;
        static List<BaseImage> layouterImages;
        List<PathResource> pathResources; //存储所有可用的资源；

        List<VectorResource> vectorResources; //存储所有可用的资源；


        private Paper editpaper; //多项操作时用它来处理数据绑定；

        private FolderContainer editfolder;
        private ICommand editingFolderCommand;

        private ObservableCollection<Paper> papers;

        private Paper selectedPaper;
        /// <summary>
        /// 获取当前时间
        /// </summary>
        private DateTime mtime = DateTime.Now;

        private bool isadding;

        public ContainerBase selectedcontainer;
        private bool iscomfirmfontchange;

        #endregion Prop


        private ICommand _undoCommand;

        public ResourceDialog maskimagechildwindow;

        private ICommand _redoCommand;

        #region Methods

        private ICommand replaceCustomerTextCommand;
        private ICommand insertCommand;
        private ICommand fitToPaperCommand;
        private ICommand matImageCommand;

        private ICommand compressCommand;

        internal ImageBrushValue editingimagebrush;
        private ICommand selectallCommand;
        private ICommand splitPaperCommand;
        public static int selectedpaperindex = 0;
        public static string TextEnum;
        private ICommand setCustomerTextCommand;
        /// <summary>
        /// Created once during type initialization, this brush is a single object shared by every
        /// instance.
        /// </summary>
        public static CustomerBrush borderBrush = new CustomerBrush(true, Visibility.Visible, true);
        private ICommand setFontCommand;
        private ICommand setPageBorderCommand;
        private ICommand insertPapersCommand;
        private ICommand debugSaveCommand;
        private ICommand debugSaveResourceCommand;
        private ReplaceTextDialog rt;
        private ICommand replaceTextCommand;
        private ICommand replaceImageCommand;
        private ICommand replaceAllCommand;
        private ICommand seriesReplaceCommand;
        /// <summary>
        /// Being static, this is one timer for the whole class, not one per view model.
        /// </summary>
        private static DispatcherTimer storeTimer;
        public static bool IsActive;
        public int unsavetime;
        private static bool reopenFlowActive = false;
        private ICommand getHistoriesCommand;
        private ICommand setTimeCommand;
        private ICommand createHistoriesCommand;
        private ICommand clearHistoriesCommand;
        ObservableCollection<fileandtime> histories;
        ObservableCollection<string> autoHistories;
        private ICommand getFontsResourcesCommand;
        private FontClass selectedCharFont;
        private static List<FontClass> fonts;

        //all fonts
        public static int lastorder = 0;
        private ICommand getFontsResourcesCommand1;
        private static bool initbywindowsfonts;
        public static bool isfontinit;
        public static double WW;

        public static double HH;
        private ICommand _nextpaperCommand;
        private ICommand _prevpaperCommand;
        private ICommand dellayerCommand;
        private ContainerBase moveinglayer;
        private Paper movingpapaer;
        private ICommand shareCommand;
        private ICommand getProductInfoCommand;
        /// <summary>
        /// The static key starts as null and is shared by all instances.
        /// </summary>
        private static string key = null;
        public static string filepath;
        private Visibility showUpgrade;

        #endregion
    }
}
