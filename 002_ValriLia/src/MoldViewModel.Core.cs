using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ValriLia.Web.Models;

namespace ValriLia
{
    /// <summary>
    /// The design being edited: its information (MoldInfo), its pages (Papers, kept in the
    /// PapersTemplate that is saved) and the resources the pages use (images, media, vectors,
    /// paths, fonts). The selected page's layers are Containers; SelectedContainer is the layer the
    /// adorner works on.
    /// </summary>
    public partial class MoldViewModel
    {
        /// <summary>
        /// Index of the page being dragged (MovePaper) or -1.
        /// </summary>
        private int oldindex = -1;
        /// <summary>
        /// Index of the layer being dragged (MoveLayerByDrag) or -1.
        /// </summary>
        private int oldlayerindex = -1;
        private ObservableCollection<ContainerBase> containers;
        private Visibility iseditingFolder = Visibility.Collapsed;
        private double windowWidth = 800;
        private double windowHeight = 600;
        private Customer customerInfo;
        private FontClass selectedFont;

        static MoldViewModel()
        {
            // The Windows version the program runs on: OSVersion is major.minor, OSVersion1 the
            // major version alone (6 is Windows 7/8, 10 is Windows 10 and 11).
            Version v = Environment.OSVersion.Version;
            OSVersion = v.Major + v.Minor / 10.0;
            OSVersion1 = v.Major;
            layouterImages = new List<BaseImage>();
            layouterMedias = new List<MediaResource>();
            fonts = new List<FontClass>();
            regedFontsName = new List<string>();
        }

        /// <summary>
        /// isopeningfile: a file is opened next (from the launcher or the command line), so no blank
        /// design is made. isinittest: the editor itself starts (MainPage), so the automatic save
        /// timer runs; the template picker (SelectMold) only needs the fonts and resources.
        /// </summary>
        public MoldViewModel(bool isopeningfile, bool isinittest)
        {
            UndoManager.IsIniting = true;
            InitDefaults();
            pathResources = new List<PathResource>();
            vectorResources = new List<VectorResource>();
            histories = new ObservableCollection<fileandtime>();
            autoHistories = new ObservableCollection<string>();
            LoadUtils.CreateDir("image");
            LoadUtils.CreateDir("temp");
            LoadUtils.CreateDir("autotemp");
            Mold mold;
            if (isopeningfile)
            {
                mold = new Mold("未命名图集", 1080, 1920, 72);
            }
            else
            {
                mold = new Mold(new MoldType() { Width = 1080, Height = 1920, Margin = 0, DW = "像素", DPI = 72, Title = "未命名图集" });
            }
            setMold(mold, null);
            UpdateHistories();
            if (isinittest)
            {
                IsActive = true;
                StartStoreTimer();
            }
            UndoManager.IsIniting = false;
            UndoManager.ClearAll();
        }

        /// <summary>
        /// The stand-in images for the IDs the brushes use when a picture is missing or empty.
        /// </summary>
        private static void InitDefaults()
        {
            if (ImageUnfoundDefault != null)
                return;
            ImageUnfoundDefault = makeDefaultImage("unfound", "图片丢失");
            ImageMaskDefault = makeDefaultImage("imagemask", "蒙版");
            ImageMaskDefault1 = ImageMaskDefault;
            ewmDefault = makeDefaultImage("ewm", "二维码");
            tubiaoDefault = makeDefaultImage("tubiao", "图标");
            HomeDefault = makeDefaultImage("home", "图片");
            foreach (BaseImage b in new BaseImage[] { ImageUnfoundDefault, ImageMaskDefault, ewmDefault, tubiaoDefault, HomeDefault })
                AddToLayouterImages(b);
            // Every page's background sound starts as the empty media, so it must exist before the
            // first page is made.
            if (GlobalConfig.MediaNullDefault == null)
                GlobalConfig.MediaNullDefault = new MediaResource("nullmedia", "", null);
            nullmedia = GlobalConfig.MediaNullDefault;
            unfoundmedia = new MediaResource("unfoundmedia", "", null);
            unfoundmedia.Image = GlobalConfig.makestringImage("视频丢失", Colors.Gray, 200, 200);
            AddToLayouterMedias(nullmedia);
            AddToLayouterMedias(unfoundmedia);
        }

        private static BaseImage makeDefaultImage(string id, string text)
        {
            System.Windows.Media.Imaging.WriteableBitmap bitmap = GlobalConfig.makestringImage(text, Colors.Gray, 200, 200);
            return new BaseImage(id, bitmap, 200, 200, ResourceTypeEnum.Image) { IsLocal = true };
        }

        #region design

        /// <summary>
        /// Makes the given design the one being edited: its pages become Papers, its resources are
        /// registered, the first page is selected and the undo history starts over.
        /// </summary>
        private void setMold(Mold mold, MoldResources resources)
        {
            UndoManager.IsIniting = true;
            if (papers != null)
                papers.CollectionChanged -= papers_CollectionChanged;
            info = mold.MoldInfo ?? new MoldInfo();
            paperTemplate = mold.PapersTemplate ?? new PapersTemplate();
            IndexPaper = mold.IndexPaper;
            if (paperTemplate.Papers == null || paperTemplate.Papers.Count == 0)
            {
                paperTemplate.Papers = new ObservableCollection<Paper>();
                paperTemplate.Papers.Add(new Paper());
            }
            if (resources != null)
                registerResources(resources);
            papers = paperTemplate.Papers;
            papers.CollectionChanged += papers_CollectionChanged;
            foreach (Paper p in papers)
                p.MakeBrush();
            selectedPaper = null;
            selectedcontainer = null;
            SelectedPaper = papers[0];
            RaisePropertyChanged("Papers");
            RaisePropertyChanged("Title");
            RaisePropertyChanged("DPI");
            RaisePropertyChanged("CustomerInfo");
            UndoManager.IsIniting = false;
            UndoManager.ClearAll();
        }

        private void registerResources(MoldResources resources)
        {
            if (resources.ImageFileList != null)
                foreach (BaseImage bi in resources.ImageFileList)
                {
                    if (bi == null) continue;
                    if (bi.Image == null)
                    {
                        BaseImage stored = LoadUtils.GetStorageBaseImage(bi.ID, ResourceTypeEnum.Image);
                        if (stored != null)
                        {
                            stored.ID = bi.ID;
                            AddToLayouterImages(stored);
                            continue;
                        }
                    }
                    AddToLayouterImages(bi);
                }
            if (resources.MediaFileList != null)
                foreach (MediaResource mr in resources.MediaFileList)
                    if (mr != null && GetMedia(mr.ID) == null)
                        LayouterMedias.Add(mr);
            if (resources.VectorList != null)
                foreach (VectorResource vr in resources.VectorList)
                    if (vr != null && GetVector(vr.ID, true) == null)
                        VectorResources.Add(vr);
            if (resources.PathList != null)
                foreach (PathResource pr in resources.PathList)
                    if (pr != null && GetPath(pr.ID, true) == null)
                        PathResources.Add(pr);
            if (resources.FontsList != null)
                foreach (FontClass fc in resources.FontsList)
                {
                    if (fc == null) continue;
                    FontClass known = GetFontByID(fc.ID);
                    if (known == null)
                    {
                        fc.IsInMold = true;
                        fc.OrderID = lastorder--;
                        Fonts.Add(fc);
                    }
                    else
                        known.IsInMold = true;
                }
        }

        /// <summary>
        /// Starts a new design of the given type (size, unit, DPI and title from the new-design
        /// dialogs).
        /// </summary>
        private void changeMold(MoldType mt)
        {
            UndoManager.IsIniting = true;
            GlobalConfig.DPI = mt.DPI;
            Mold mold = new Mold(mt);
            if (!string.IsNullOrEmpty(mt.Title))
                mold.MoldInfo.Title = mt.Title;
            filepath = null;
            setMold(mold, null);
            paperfittoscreen(SelectedPaper);
            Loader.HideLoading();
        }

        /// <summary>
        /// The pages of the design, in order.
        /// </summary>
        public ObservableCollection<Paper> Papers
        {
            get { return papers; }
            set
            {
                if (papers == value) return;
                if (papers != null)
                    papers.CollectionChanged -= papers_CollectionChanged;
                papers = value;
                if (papers != null)
                    papers.CollectionChanged += papers_CollectionChanged;
                RaisePropertyChanged("Papers");
            }
        }

        /// <summary>
        /// The saved page list. During a large export the export splits pages and keeps a copy of
        /// the pages here, which recoverOldPapers brings back.
        /// </summary>
        public PapersTemplate PaperTemplate
        {
            get { return paperTemplate; }
            set { paperTemplate = value; RaisePropertyChanged("PaperTemplate"); }
        }

        /// <summary>
        /// The first page, which holds the design's background and the layers fixed to the canvas.
        /// </summary>
        public Paper PrimaryPaper
        {
            get { return papers == null || papers.Count == 0 ? null : papers[0]; }
        }

        public MoldInfo Info
        {
            get { return info; }
        }

        public string Title
        {
            get { return info == null ? "" : info.Title; }
            set
            {
                if (info != null)
                    info.Title = value;
                RaisePropertyChanged("Title");
            }
        }

        public double DPI
        {
            get { return paperTemplate == null ? GlobalConfig.DPI : paperTemplate.DPI; }
            set
            {
                if (paperTemplate != null)
                    paperTemplate.DPI = value;
                else
                    GlobalConfig.DPI = value;
                RaisePropertyChanged("DPI");
            }
        }

        /// <summary>
        /// The fields (name, telephone, logo, code...) that text and image layers fill in.
        /// </summary>
        public Customer CustomerInfo
        {
            get { return info == null ? customerInfo : info.CustomerInfo; }
            set
            {
                if (info != null)
                    info.CustomerInfo = value;
                customerInfo = value;
                RaisePropertyChanged("CustomerInfo");
            }
        }

        public Visibility ShowUpgrade
        {
            get { return showUpgrade; }
            set { showUpgrade = value; RaisePropertyChanged("ShowUpgrade"); }
        }

        /// <summary>
        /// The size of the visible work area; new layers and pages are fitted into it.
        /// </summary>
        public double WindowWidth
        {
            get { return windowWidth; }
            set
            {
                windowWidth = value;
                WW = value;
                RaisePropertyChanged("WindowWidth");
            }
        }

        public double WindowHeight
        {
            get { return windowHeight; }
            set
            {
                windowHeight = value;
                HH = value;
                RaisePropertyChanged("WindowHeight");
            }
        }

        public Paper SelectedPaper
        {
            get { return selectedPaper; }
            set
            {
                if (selectedPaper == value)
                    return;
                if (IseditingFolder == Visibility.Visible)
                    closeEditFolder();
                SelectedContainer = null;
                if (containers != null)
                    containers.CollectionChanged -= containers_CollectionChanged;
                selectedPaper = value;
                containers = value == null ? null : value.Containers;
                if (containers != null)
                    containers.CollectionChanged += containers_CollectionChanged;
                if (value != null)
                {
                    selectedpaperindex = papers == null ? 0 : Math.Max(0, papers.IndexOf(value));
                    if (value.ScaleValue > 0)
                        GlobalConfig.CurScaleValue = value.ScaleValue;
                }
                RaisePropertyChanged("SelectedPaper");
                RaisePropertyChanged("Containers");
                RaisePropertyChanged("containersForLayer");
            }
        }

        /// <summary>
        /// The layers of the selected page (of the folder being edited while IseditingFolder).
        /// </summary>
        public ObservableCollection<ContainerBase> Containers
        {
            get { return containers; }
            set
            {
                if (containers != null)
                    containers.CollectionChanged -= containers_CollectionChanged;
                containers = value;
                if (containers != null)
                    containers.CollectionChanged += containers_CollectionChanged;
                RaisePropertyChanged("Containers");
                RaisePropertyChanged("containersForLayer");
            }
        }

        /// <summary>
        /// The layer list shows the top layer first.
        /// </summary>
        public List<ContainerBase> containersForLayer
        {
            get { return containers == null ? new List<ContainerBase>() : containers.Reverse().ToList(); }
        }

        public ContainerBase SelectedContainerForlayer
        {
            get { return selectedcontainer; }
            set { SelectedContainer = value; }
        }

        public ContainerBase SelectedContainer
        {
            get { return selectedcontainer; }
            set
            {
                if (selectedcontainer == value)
                    return;
                ContainerBase old = selectedcontainer;
                if (old != null)
                {
                    old.IsSelected = 0;
                    // A selection group that loses the selection puts what was done to it (moved,
                    // turned, scaled) back on its layers.
                    if (old.GetType() == typeof(GroupContainer) && containers != null)
                        releaseGroup(old as GroupContainer);
                }
                selectedcontainer = value;
                if (value != null)
                {
                    value.IsSelected = 1;
                    GlobalConfig.LastSelectedType = value.GetType();
                }
                RaisePropertyChanged("SelectedContainer");
                RaisePropertyChanged("SelectedContainerForlayer");
            }
        }

        private void releaseGroup(GroupContainer group)
        {
            bool enable = UndoManager.IsUndoEnable;
            UndoManager.IsUndoEnable = false;
            forbiddenclear = true;
            containers.CollectionChanged -= containers_CollectionChanged;
            try
            {
                group.UpdateBase(true);
                if (group.BaseContainers != null)
                    foreach (ContainerBase cb in group.BaseContainers)
                        cb.InGroupVisibility = Visibility.Collapsed;
                if (containers.Contains(group))
                    containers.Remove(group);
            }
            catch (Exception)
            {
            }
            finally
            {
                containers.CollectionChanged += containers_CollectionChanged;
                forbiddenclear = false;
                UndoManager.IsUndoEnable = enable;
            }
            RaisePropertyChanged("containersForLayer");
        }

        /// <summary>
        /// Visible while a folder layer is opened for editing (its layers are then Containers).
        /// </summary>
        public Visibility IseditingFolder
        {
            get { return iseditingFolder; }
            set
            {
                if (iseditingFolder == value) return;
                iseditingFolder = value;
                if (value != Visibility.Visible && editfolder != null)
                    closeEditFolder();
                if (selectedPaper != null)
                    selectedPaper.IseditingFolder = value;
                RaisePropertyChanged("IseditingFolder");
            }
        }

        /// <summary>
        /// Opens the selected folder layer: its page's layers become the layers being edited.
        /// </summary>
        public void editFolder()
        {
            FolderContainer folder = selectedcontainer as FolderContainer;
            if (folder == null || folder is GroupContainer || folder.Child == null)
                return;
            SelectedContainer = null;
            editfolder = folder;
            editpaper = folder.Child;
            if (containers != null)
                containers.CollectionChanged -= containers_CollectionChanged;
            containers = folder.Child.Containers;
            containers.CollectionChanged += containers_CollectionChanged;
            iseditingFolder = Visibility.Visible;
            if (selectedPaper != null)
                selectedPaper.IseditingFolder = Visibility.Visible;
            RaisePropertyChanged("IseditingFolder");
            RaisePropertyChanged("Containers");
            RaisePropertyChanged("containersForLayer");
        }

        private void closeEditFolder()
        {
            FolderContainer folder = editfolder;
            editfolder = null;
            editpaper = null;
            SelectedContainer = null;
            if (containers != null)
                containers.CollectionChanged -= containers_CollectionChanged;
            containers = selectedPaper == null ? null : selectedPaper.Containers;
            if (containers != null)
                containers.CollectionChanged += containers_CollectionChanged;
            iseditingFolder = Visibility.Collapsed;
            if (selectedPaper != null)
                selectedPaper.IseditingFolder = Visibility.Collapsed;
            if (folder != null)
            {
                folder.MakeBrush();
                SelectedContainer = folder;
            }
            RaisePropertyChanged("IseditingFolder");
            RaisePropertyChanged("Containers");
            RaisePropertyChanged("containersForLayer");
        }

        #endregion

        #region collections

        /// <summary>
        /// Records page additions and removals for undo; a removed page's images may be unloaded.
        /// </summary>
        private void papers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Paper p in e.NewItems)
                {
                    AddUndo(papers, p, true, e.NewStartingIndex);
                    p.MakeBrush();
                }
                if (selectedPaper == null && papers.Count > 0)
                    SelectedPaper = papers[0];
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Paper p in e.OldItems)
                {
                    AddUndo(papers, p, false, e.OldStartingIndex);
                }
                if (selectedPaper != null && !papers.Contains(selectedPaper))
                {
                    SelectedPaper = papers.Count == 0 ? null : papers[Math.Min(Math.Max(0, e.OldStartingIndex), papers.Count - 1)];
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (papers.Count > 0 && !papers.Contains(selectedPaper))
                    SelectedPaper = papers[0];
            }
            RaisePropertyChanged("Papers");
        }

        /// <summary>
        /// Records layer additions and removals for undo (a re-order sets forbiddenclear, so the
        /// layer removed and put back is neither recorded nor released).
        /// </summary>
        private void containers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!forbiddenclear)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (ContainerBase cb in e.NewItems)
                        AddUndo(containers, cb, e.NewStartingIndex);
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (ContainerBase cb in e.OldItems)
                    {
                        AddUndo(containers, cb, e.OldStartingIndex);
                        if (cb == selectedcontainer)
                        {
                            selectedcontainer = null;
                            RaisePropertyChanged("SelectedContainer");
                            RaisePropertyChanged("SelectedContainerForlayer");
                        }
                    }
                }
            }
            RaisePropertyChanged("containersForLayer");
        }

        /// <summary>
        /// Gives every layer its list position as z-index (a group reads it to keep the order).
        /// </summary>
        private void resetCanvasZindex()
        {
            if (containers == null) return;
            for (int i = 0; i < containers.Count; i++)
                containers[i].CanvasZIndex = i;
        }

        #endregion

        #region layers

        /// <summary>
        /// A layer for a resource: a picture, a video or sound, a vector or a path; sized to fit the
        /// work area.
        /// </summary>
        public static ContainerBase CreateContainer(IResource resource)
        {
            if (resource == null)
                return null;
            Size window = new Size(WW > 0 ? WW : 800, HH > 0 ? HH : 600);
            if (resource is BaseImage)
            {
                BaseImage image = resource as BaseImage;
                if (image.Width > window.Width * insertscarevalue * 4 || image.Height > window.Height * insertscarevalue * 4)
                    return new ImageContainer(image, window, insertscarevalue * 4);
                return new ImageContainer(image);
            }
            if (resource is MediaResource)
            {
                MediaResource media = resource as MediaResource;
                if (media.Image != null)
                    return new MediaContainer(media, window, insertscarevalue);
                return new MediaContainer(media);
            }
            if (resource is VectorResource)
                return new VectorContainer(resource as VectorResource);
            if (resource is PathResource)
            {
                PathContainer pc = new PathContainer();
                UndoManager.IsUndoEnable = false;
                pc.FileName = resource.ID;
                pc.Width = resource.Width > 0 ? resource.Width : 200;
                pc.Height = resource.Height > 0 ? resource.Height : 200;
                UndoManager.IsUndoEnable = true;
                return pc;
            }
            if (resource is Paper)
            {
                FolderContainer folder = new FolderContainer();
                UndoManager.IsUndoEnable = false;
                folder.Child = resource as Paper;
                folder.Width = resource.Width;
                folder.Height = resource.Height;
                UndoManager.IsUndoEnable = true;
                return folder;
            }
            return null;
        }

        /// <summary>
        /// Adds a layer on top of the selected page and selects it.
        /// </summary>
        public void AddContainer(ContainerBase cb)
        {
            if (cb == null || containers == null)
                return;
            bool enable = UndoManager.IsUndoEnable;
            UndoManager.IsUndoEnable = false;
            cb.InGroupVisibility = Visibility.Collapsed;
            cb.MakeBrush();
            UndoManager.IsUndoEnable = enable;
            containers.Add(cb);
            SelectedContainer = cb;
        }

        /// <summary>
        /// Adds a layer at a position: with a zero point and iscenter it goes to the middle of the
        /// page; offset moves each new layer a little so several added in a row do not cover each
        /// other.
        /// </summary>
        public void AddContainer(ContainerBase cb, Point position, int offset, bool iscenter)
        {
            if (cb == null || containers == null || selectedPaper == null)
                return;
            bool enable = UndoManager.IsUndoEnable;
            UndoManager.IsUndoEnable = false;
            double pw = editpaper != null ? editpaper.Width : selectedPaper.Width;
            double ph = editpaper != null ? editpaper.Height : selectedPaper.Height;
            if (cb.Width > pw || cb.Height > ph)
            {
                Size fit = Helps.FitTosize(new Size(cb.Width, cb.Height), new Size(pw, ph));
                cb.Width = fit.Width;
                cb.Height = fit.Height;
            }
            if (iscenter && position.X == 0 && position.Y == 0)
            {
                cb.CanvasLeft = (pw - cb.Width) / 2 + offset * 20;
                cb.CanvasTop = (ph - cb.Height) / 2 + offset * 20;
            }
            else
            {
                cb.CanvasLeft = position.X + offset * 20;
                cb.CanvasTop = position.Y + offset * 20;
            }
            UndoManager.IsUndoEnable = enable;
            UndoManager.IsIniting = false;
            AddContainer(cb);
        }

        /// <summary>
        /// Adds the layers of a piece (a saved page) as one folder layer at the position.
        /// </summary>
        private void addGroup(Paper paper, Point position, bool isposition)
        {
            if (paper == null)
                return;
            UndoManager.IsIniting = true;
            FolderContainer folder = new FolderContainer();
            UndoManager.IsUndoEnable = false;
            folder.Child = paper;
            folder.Width = paper.Width;
            folder.Height = paper.Height;
            paper.Fill.TypeBrush = TypeBrush.TransParent;
            UndoManager.IsUndoEnable = true;
            UndoManager.IsIniting = false;
            AddContainer(folder, isposition ? position : new Point(), 0, !isposition);
        }

        /// <summary>
        /// Puts newone where original stands (same list position) as one undo step.
        /// </summary>
        private void replaceContainer(ContainerBase newone, ContainerBase original)
        {
            ObservableCollection<ContainerBase> list = containers;
            if (list == null || newone == null)
                return;
            int index = original == null ? -1 : list.IndexOf(original);
            SelectedContainer = null;
            if (index == -1)
            {
                AddContainer(newone);
                return;
            }
            UndoManager.Add(new UndoableAction(
                () => { list.Remove(original); list.Insert(index, newone); },
                () => { list.Remove(newone); list.Insert(index, original); }));
            SelectedContainer = newone;
        }

        /// <summary>
        /// Sets a new page's zoom (in percent) so that the whole page shows in the work area.
        /// </summary>
        private void paperfittoscreen(Paper p)
        {
            if (p == null || p.Width <= 0 || p.Height <= 0 || WW <= 0 || HH <= 0)
                return;
            p.ScaleValue = Math.Min(WW / p.Width, HH / p.Height) * 100;
        }

        #endregion

        #region resources

        public static List<BaseImage> LayouterImages
        {
            get
            {
                if (layouterImages == null)
                    layouterImages = new List<BaseImage>();
                return layouterImages;
            }
            set { layouterImages = value; }
        }

        public static List<MediaResource> LayouterMedias
        {
            get
            {
                if (layouterMedias == null)
                    layouterMedias = new List<MediaResource>();
                return layouterMedias;
            }
            set { layouterMedias = value; }
        }

        public List<VectorResource> VectorResources
        {
            get
            {
                if (vectorResources == null)
                    vectorResources = new List<VectorResource>();
                return vectorResources;
            }
        }

        public List<PathResource> PathResources
        {
            get
            {
                if (pathResources == null)
                    pathResources = new List<PathResource>();
                return pathResources;
            }
        }

        /// <summary>
        /// The loaded picture with this ID. When it is not loaded: null if isnullwhenunfound, else
        /// the picture from the local store, or the "missing picture" stand-in.
        /// </summary>
        public static BaseImage GetImage(string id, bool isnullwhenunfound)
        {
            if (string.IsNullOrEmpty(id))
                return isnullwhenunfound ? null : ImageUnfoundDefault;
            BaseImage found = LayouterImages.LastOrDefault(p => p != null && p.ID == id);
            if (found != null || isnullwhenunfound)
                return found;
            if (LoadUtils.IsInStore(id, "image"))
            {
                try
                {
                    found = new BaseImage(id, ResourceTypeEnum.Image);
                    if (found.Width > 0)
                    {
                        LayouterImages.Add(found);
                        return found;
                    }
                }
                catch (Exception)
                {
                }
            }
            return ImageUnfoundDefault;
        }

        public MediaResource GetMedia(string id)
        {
            return GetMedia(id, true);
        }

        public MediaResource GetMedia(string id, bool isnullwhenunfound)
        {
            MediaResource found = LayouterMedias.LastOrDefault(p => p != null && p.ID == id);
            if (found != null || isnullwhenunfound)
                return found;
            return unfoundmedia;
        }

        public VectorResource GetVector(VectorResource vector)
        {
            if (vector == null) return null;
            VectorResource found = GetVector(vector.ID, true);
            if (found == null)
            {
                VectorResources.Add(vector);
                found = vector;
            }
            return found;
        }

        public VectorResource GetVector(string id, bool isnullwhenunfound)
        {
            VectorResource found = VectorResources.FirstOrDefault(p => p != null && p.ID == id);
            if (found != null || isnullwhenunfound)
                return found;
            return VectorResources.FirstOrDefault();
        }

        public PathResource GetPath(PathResource path)
        {
            if (path == null) return null;
            PathResource found = GetPath(path.ID, true);
            if (found == null)
            {
                PathResources.Add(path);
                found = path;
            }
            return found;
        }

        public PathResource GetPath(string id, bool isnullwhenunfound)
        {
            PathResource found = PathResources.FirstOrDefault(p => p != null && p.ID == id);
            if (found != null || isnullwhenunfound)
                return found;
            PathResource empty = new PathResource() { ID = id, Data = "M0,0" };
            PathResources.Add(empty);
            return empty;
        }

        /// <summary>
        /// After a sign-in or sign-out the resources are the new user's: the loaded ones are kept
        /// (the design uses them) and marked as the current user's when they were made here.
        /// </summary>
        public void ResetResource()
        {
            string user = WebContext.Current.User.Name;
            foreach (BaseImage bi in LayouterImages)
                if (bi != null && bi.IsLocal) bi.UserName = user;
            foreach (VectorResource vr in VectorResources)
                if (vr != null && vr.IsLocal) vr.UserName = user;
            foreach (PathResource pr in PathResources)
                if (pr != null && pr.IsLocal) pr.UserName = user;
            resourceLoaded = null;
        }

        /// <summary>
        /// The IDs (comma separated) of the server resources the design uses: pictures, vectors,
        /// paths and server fonts. The order check charges for them.
        /// </summary>
        public string getResourcesForExport()
        {
            return string.Join(",", usedServerResources(papers).ToArray());
        }

        /// <summary>
        /// The same for the selected layer only.
        /// </summary>
        public string getSelectedContainerResource()
        {
            if (selectedcontainer == null)
                return "";
            Paper p = new Paper();
            p.Containers.Add(selectedcontainer);
            string result = string.Join(",", usedServerResources(new Paper[] { p }).ToArray());
            p.Containers.Clear();
            return result;
        }

        private List<string> usedServerResources(IEnumerable<Paper> pages)
        {
            List<string> ids = new List<string>();
            if (pages == null) return ids;
            foreach (Paper p in pages)
            {
                if (p == null) continue;
                foreach (string name in p.GetImageNameList(false))
                {
                    BaseImage bi = GetImage(name, true);
                    if (bi != null && !bi.IsLocal && !ids.Contains(bi.ID))
                        ids.Add(bi.ID);
                }
                List<FontClass> used = new List<FontClass>();
                p.UsedFonts(used);
                foreach (FontClass f in used)
                    if (f != null && f.IsServerFont && !ids.Contains(f.ID))
                        ids.Add(f.ID);
            }
            foreach (VectorResource vr in VectorResources)
                if (vr != null && !vr.IsLocal && vr.UserCount > 0 && !ids.Contains(vr.ID))
                    ids.Add(vr.ID);
            foreach (PathResource pr in PathResources)
                if (pr != null && !pr.IsLocal && pr.UserCount > 0 && !ids.Contains(pr.ID))
                    ids.Add(pr.ID);
            return ids;
        }

        /// <summary>
        /// Drops the pictures and media that no page uses any more (the stand-ins stay).
        /// </summary>
        public void clearUnUsedResource()
        {
            HashSet<string> used = new HashSet<string>();
            HashSet<string> usedmedia = new HashSet<string>();
            foreach (Paper p in papers)
            {
                foreach (string n in p.GetImageNameList(true)) used.Add(n);
                foreach (string n in p.GetMediaNameList()) usedmedia.Add(n);
            }
            if (IndexPaper != null)
                foreach (string n in IndexPaper.GetImageNameList(true)) used.Add(n);
            BaseImage[] keep = new BaseImage[] { ImageUnfoundDefault, ImageMaskDefault, ewmDefault, tubiaoDefault, HomeDefault };
            LayouterImages.RemoveAll(b => b == null || (!used.Contains(b.ID) && !keep.Contains(b)));
            LayouterMedias.RemoveAll(m => m == null || (!usedmedia.Contains(m.ID) && m != nullmedia && m != unfoundmedia));
        }

        /// <summary>
        /// Whether the design holds pictures that exist only in memory (painted or pasted, not yet
        /// written to the store); those must be saved before an export that reads files.
        /// </summary>
        public bool IsHasWritableBitmap()
        {
            foreach (Paper p in papers)
                foreach (BaseImage bi in p.GetImages())
                    if (bi != null && bi.Image is System.Windows.Media.Imaging.WriteableBitmap && !LoadUtils.IsInStore(bi.ID, "image"))
                        return true;
            return false;
        }

        /// <summary>
        /// Loads the full-size pictures of every page in place of the previews.
        /// </summary>
        public void AshxGetImages()
        {
            foreach (Paper p in papers)
                foreach (BaseImage bi in p.GetImages())
                    if (bi != null && LoadUtils.IsInStore(bi.ID, "image"))
                        bi.SetBigImage();
        }

        public Guid GetFileID()
        {
            return info == null ? Guid.Empty : info.FileID;
        }

        #endregion

        #region timer

        private void StartStoreTimer()
        {
            if (storeTimer != null)
                return;
            storeTimer = new DispatcherTimer();
            storeTimer.Interval = TimeSpan.FromMinutes(Config.StaticTimeMargin);
            storeTimer.Tick += (s, e) =>
            {
                MoldViewModel vm = MainPage.viewModel;
                if (vm == null || !IsActive || Loader.IsBusing())
                    return;
                vm.unsavetime++;
                vm.Autoquicksave("自动快照", true);
            };
            storeTimer.Start();
        }

        /// <summary>
        /// Starts the automatic save interval again (after the interval was changed in the
        /// settings).
        /// </summary>
        public static void RecountStoreTime()
        {
            if (storeTimer == null)
                return;
            storeTimer.Stop();
            storeTimer.Interval = TimeSpan.FromMinutes(Config.StaticTimeMargin);
            storeTimer.Start();
        }

        #endregion
    }
}
