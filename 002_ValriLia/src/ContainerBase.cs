/*
 * Models one layer placed on a paper: position, size, padding, border, corner radius, the fill,
 * border, brush-on and mask brushes, visual effects, visibility gates and a list of layer
 * animations, all stored through DataContract serialization with the subclasses named in
 * KnownType. Most user-editable setters record the old and new value with AddUndo before writing
 * the field, then raise PropertyChanged for the property and for every computed property that
 * reads it, such as Margin, Padding, ClipRect or the effect getters. Each effect has a plain
 * getter gated by IsShowEffects and a "1" variant also gated by IsShowPreviewEffects, so the
 * preview drops costly effects on large zoomed areas or while moving. getRect,
 * GetUnRotateAngleRect and their callers combine border, skew, rotation and effect spread into the
 * box the layer occupies on the canvas. The animations list keeps a start entry first and an end
 * entry last, with any other animations between them.
 */
namespace ValriLia
{
    using GeneralInterFace;
    using Model.Animation;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Effects;

    /// <summary>
    /// DataContractSerializer can only read or write a ContainerBase-typed member whose runtime
    /// type is one of these known types, unless it is registered some other way; a new subclass
    /// stored through a base-typed member needs an entry here.
    /// </summary>
    [KnownType(typeof(ImageTableContainer)), KnownType(typeof(PathTextContainer)), KnownType(typeof(TableContainer)), KnownType(typeof(GridTextContainer)), DataContract, KnownType(typeof(RectangleContainer)), KnownType(typeof(QRCodeNumContainer)), KnownType(typeof(QRCodeTextContainer)), KnownType(typeof(QRCodeIDContainer)), KnownType(typeof(TextContainer)), KnownType(typeof(ImageContainer)), KnownType(typeof(FolderContainer)), KnownType(typeof(PathContainer)), KnownType(typeof(PaperContainer)), KnownType(typeof(VectorContainer)), KnownType(typeof(SizeMarkContainer)), KnownType(typeof(SpecialCharContainer)), KnownType(typeof(Paper)), KnownType(typeof(GroupContainer)), KnownType(typeof(LineContainer)), KnownType(typeof(MediaContainer))]
    public class ContainerBase : UndoableViewModelBase<ContainerBase>, IAdornedObject, GeneralInterFace.IContainerObject
    {
        public bool isresetui;
        private string layerName;
        private ICommand resetSizeCommand;
        private ICommand resetFitSizeCommand;
        /// <summary>
        /// Backing field for IsStar; while it is true ColorAlphaEffect hands out a lazily built
        /// ColorKeyAlphaEffect, otherwise null.
        /// </summary>
        private bool isStar;
        private ICommand isStarCommand;
        /// <summary>
        /// Cached effect instance; created on the first ColorAlphaEffect read while IsStar is true
        /// and reused afterwards.
        /// </summary>
        private ColorKeyAlphaEffect colorAlphaEffect;
        private ICommand setStyleCommand;
        private ICommand editCommand;
        private double canvasLeft;
        private CustomerBrush fill;
        private bool showMask;
        private bool showMaskImage;
        private ImageBrushValue maskImageBrush;
        private GradientStopValues mask;
        /// <summary>
        /// The show* switches are public fields; writing one directly skips the AddUndo call, the
        /// lazy creation of default effect data and the PropertyChanged events that the matching
        /// Show* property setter performs.
        /// </summary>
        public bool showBrushOnEffect;
        private BrushOnEffect brushOnEffect;
        private CustomerBrush brushOnBrush;
        public bool showXFlip;
        public bool showYFlip;
        public bool showOutLighter;
        private DropShadowEffect outLighterEffect;
        private DropShadowEffectData outLighterEffectData;
        public bool showShadowed;
        private DropShadowEffect shadowEffect;
        private DropShadowEffectData shadowEffectData;
        /// <summary>
        /// Backing field for IsEditing, which is serialized but records no undo entry.
        /// </summary>
        private bool isEditing;
        private ICommand isHitableCommand;
        /// <summary>
        /// The Visibility fields below start at default(Visibility), which is Visible, so a new
        /// layer is hit-testable and visible until told otherwise.
        /// </summary>
        private Visibility isHitable;
        private ICommand isVisibleCommand;
        private Visibility isVisible;
        /// <summary>
        /// Second visibility gate ANDed with isVisible in the IsVisible getter; any change of
        /// IsVisible resets it to Visible.
        /// </summary>
        private Visibility isVisibleSaving;
        /// <summary>
        /// Whether the layer crosses the paper; written by MakeEffectVisible and
        /// UpdateIsVisibleInPaper, and ANDed with IsVisible by the IsVisibleInPaper getter.
        /// </summary>
        private Visibility isVisibleInPaper;
        public bool showBlured;
        /// <summary>
        /// Cached BlurEffect instance, filled from blurData on each BlurEffect read.
        /// </summary>
        private BlurEffect blueEffect;
        private BlurEffectData blurData;
        private double rotateAngle;
        private double paddingLeft;
        private double paddingTop;
        protected double paddingRight;
        private double paddingBottom;
        /// <summary>
        /// Set to true by the first non-negative BorderThickness assignment, whether or not the
        /// value changes.
        /// </summary>
        public bool init;
        /// <summary>
        /// Public and written directly by ReSize, which bypasses the BorderThickness setter's
        /// rounding check, undo entry and clip notifications, so ReSize raises BorderThickness
        /// itself.
        /// </summary>
        public double borderThickness;
        protected CustomerBrush borderBrush;
        private double cornerRadius;
        private double canvasTop;
        /// <summary>
        /// Selection state held as a double rather than a bool; the IsSelected setter raises only
        /// when the value differs.
        /// </summary>
        public double isSelected;
        private Visibility groupVisibility;
        private double skewX;
        private double skewY;
        private double rotateX;
        private double rotateY;
        /// <summary>
        /// Static, so ReleaseBrush reads and writes one brush shared by every ContainerBase
        /// instance.
        /// </summary>
        private static CustomerBrush releaseBrush;

        /// <summary>
        /// The base class always reports Visible; subclasses can override nothing here since the
        /// property is not virtual.
        /// </summary>
        public Visibility ResetVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds the shared releaseBrush with UndoManager.IsUndoEnable switched off around the
        /// construction; afterwards the flag is set to true unconditionally, even if it was false
        /// before the type initializer ran.
        /// </summary>
        static ContainerBase()
        {
            UndoManager.IsUndoEnable = false;
            releaseBrush = new CustomerBrush(true, Visibility.Collapsed, false);
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// Creates a visible fill brush and a border brush (third argument true), then the default
        /// start/end animation pair, all with undo recording off; IsUndoEnable is forced to true on
        /// exit regardless of its earlier value.
        /// </summary>
        public ContainerBase()
        {
            UndoManager.IsUndoEnable = false;
            this.fill = new CustomerBrush(true, Visibility.Visible, false);
            this.borderBrush = new CustomerBrush(true, Visibility.Visible, true);
            init_Animation();
            UndoManager.IsUndoEnable = true;
        }
        /// <summary>
        /// Leaves fill, borderBrush and animations null. Code using this constructor must set the
        /// brushes and ensure animations exist (MakeBrush or StartAnimation call init_Animation)
        /// before EndAnimation, AfterStartAnimations or Animations are used.
        /// </summary>
        public ContainerBase(bool donothing)
        {
        }
        /// <summary>
        /// Forwards the container size to every non-null brush. The mask brush is reached through
        /// the field, so it is passed the size even when ShowMaskImage is off.
        /// </summary>
        public virtual void needCutImage(Size containerSize)
        {
            if (this.fill != null)
            {
                this.fill.needCutImage(containerSize);
            }
            if (this.borderBrush != null)
            {
                this.borderBrush.needCutImage(containerSize);
            }
            if (this.brushOnBrush != null)
            {
                this.brushOnBrush.needCutImage(containerSize);
            }
            if (this.maskImageBrush != null)
            {
                this.maskImageBrush.needCutImage(containerSize);
            }
        }

        /// <summary>
        /// Runs only while animations is null and then builds exactly two LayerStartAndEndAnimation
        /// entries: the start entry with StartCondition None, and the end entry with SelfPlayed for
        /// a MediaContainer or ParentEnd for anything else. An existing list, even an empty one, is
        /// left untouched.
        /// </summary>
        private void init_Animation()
        {
            if (animations == null)
            {
                animations = new List<AnimationBase>();
                animations.Add(new LayerStartAndEndAnimation(StartConditionEnum.None));
                // Exact type comparison, so a class derived from MediaContainer gets the ParentEnd
                // end condition, not SelfPlayed.
                if (this.GetType()==typeof (MediaContainer))
                    animations.Add(new LayerStartAndEndAnimation(StartConditionEnum.SelfPlayed));
                else
                    animations.Add(new LayerStartAndEndAnimation(StartConditionEnum.ParentEnd));
            }
           
        }

        private string title = "";

        /// <summary>
        /// Serialized title; the setter raises Title on every assignment, even when the value is
        /// unchanged, and records no undo.
        /// </summary>
        [DataMember]
        public string Title
        {

            get
            {
                return title;
            }
            set
            {
                this.title = value;
                this.RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Hook with an empty base body; subclasses decide what it replaces.
        /// </summary>
        internal virtual void ReplaceR2N()
        {
        }
        /// <summary>
        /// Applies a caller-supplied rename function to each brush's image URL; a null result from
        /// rename leaves that URL unchanged. The mask brush is taken from the field, so it is
        /// renamed even when ShowMaskImage is off, and none of the brushes is filtered by
        /// TypeBrush.
        /// </summary>
        internal virtual void RenameImageReferences(Func<string, string> rename)
        {
            RenameBrushImageReference(this.fill, rename);
            RenameBrushImageReference(this.borderBrush, rename);
            RenameBrushImageReference(this.brushOnBrush, rename);
            if (this.maskImageBrush != null && this.maskImageBrush.ImageBrushUrl != null)
            {
                string val = rename(this.maskImageBrush.ImageBrushUrl);
                if (val != null)
                    this.maskImageBrush.ImageBrushUrl = val;
            }
        }
        /// <summary>
        /// Skips a null brush, a brush without ImageBrushValue and a null URL before calling
        /// rename, so rename never receives null from here.
        /// </summary>
        private static void RenameBrushImageReference(CustomerBrush brush, Func<string, string> rename)
        {
            if (brush == null || brush.ImageBrushValue == null) return;
            string from = brush.ImageBrushValue.ImageBrushUrl;
            if (from == null) return;
            string to = rename(from);
            if (to != null) 
                brush.ImageBrushValue.ImageBrushUrl = to;
        }
        /// <summary>
        /// Tells which slot holds the given ImageBrushValue by comparing with ==. Fill is tested
        /// first, so an object shared by fill and border reports FillBrushImage; the mask test
        /// ignores ShowMaskImage, and the brush-on brush is not examined, so an image used only
        /// there yields NotFoundImage.
        /// </summary>
        public virtual ImageType GetImageType(ImageBrushValue imagebrush)
        {
            if (this.fill != null && this.fill.ImageBrushValue != null && this.fill.TypeBrush == TypeBrush.ImageBrush && this.fill.ImageBrushValue == imagebrush)
            {
                return ImageType.FillBrushImage;
            }
            if (this.borderBrush != null && this.borderBrush.TypeBrush == TypeBrush.ImageBrush && this.borderBrush.ImageBrushValue != null && this.borderBrush.ImageBrushValue == imagebrush)
            {
                return ImageType.BorderBrushImage;
            }
            if (this.maskImageBrush != null && this.maskImageBrush == imagebrush)
            {
                return ImageType.MaskImage;
            }
            return ImageType.NotFoundImage;
        }

        /// <summary>
        /// Has no DataMember attribute, so DataContract serialization neither writes nor restores
        /// it.
        /// </summary>
        public string ID { get; set; }

        [DataMember]
        public string LayerName
        {
            get
            {
                return this.layerName;
            }
            set
            {
                this.layerName = value;
            }
        }

        /// <summary>
        /// Base implementation does nothing and returns 0; subclasses that clip images override it.
        /// </summary>
        public virtual double UpdateImageClip(double dx, double dy, double widthInc, double heightInc)
        {
            return 0;
        }

        public virtual void resetsizexaml() { }
        /// <summary>
        /// Built on first read and cached, so every binding shares one command; it calls the
        /// virtual resetsize, so a subclass override runs.
        /// </summary>
        public ICommand ResetSizeCommand
        {
            get
            {
                if (this.resetSizeCommand == null)
                {
                    this.resetSizeCommand = new RelayCommand((Action)resetsize);
                }
                return this.resetSizeCommand;
            }
        }
        public virtual void resetsize() { }
        /// <summary>
        /// Same lazy, cached pattern as ResetSizeCommand, invoking the virtual resetFitSize.
        /// </summary>
        public ICommand ResetFitSizeCommand
        {
            get
            {
                if (this.resetFitSizeCommand == null)
                {
                    this.resetFitSizeCommand = new RelayCommand((Action)resetFitSize);
                }
                return this.resetFitSizeCommand;
            }
        }
        public virtual void resetFitSize()
        {

        }
        /// <summary>
        /// Base layers hold no searchable text, so a search always misses them unless a subclass
        /// overrides this.
        /// </summary>
        public virtual bool IsContentText(string searchtext, bool isignoreupper)
        {
            return false;
        }

        [DataMember]
        public bool IsStar
        {
            get
            {
                return this.isStar;
            }
            set
            {
                this.isStar = value;
                this.RaisePropertyChanged("IsStar");
                this.RaisePropertyChanged("ColorAlphaEffect");
            }
        }
        /// <summary>
        /// Lazily created RelayCommand bound to toBeStar, cached after the first read.
        /// </summary>
        public ICommand IsStarCommand
        {
            get
            {
                if (this.isStarCommand == null)
                {
                    this.isStarCommand = new RelayCommand((Action)this.toBeStar);
                }
                return this.isStarCommand;
            }
        }
        /// <summary>
        /// Flips IsStar through its setter, so ColorAlphaEffect bindings refresh.
        /// </summary>
        public void toBeStar()
        {
            this.IsStar = !this.IsStar;
        }
        public virtual void ReplaceText(string searchtext, string newtext, bool allFixed)
        {
        }
        public virtual void ReplaceAllText(string oldtext, string newtext, Type type)
        {
        }
        /// <summary>
        /// Returns null while IsStar is false. Otherwise returns the cached effect, creating it on
        /// first use: a null cache leads to the exception branch, which builds and stores the
        /// instance. The setter stores any value, but it is only returned while IsStar is true.
        /// </summary>
        public ColorKeyAlphaEffect ColorAlphaEffect
        {
            get
            {
                if (this.IsStar)
                {
                    try
                    {
                        if (colorAlphaEffect == null) throw new Exception();
                        return colorAlphaEffect;
                    }
                    catch
                    {
                        colorAlphaEffect = new ColorKeyAlphaEffect();
                        return colorAlphaEffect;
                    }
                }
                return null;
            }
            set
            {
                colorAlphaEffect = value;
            }
        }
        public virtual void ReplaceSplitText(string newtext)
        {
        }
        /// <summary>
        /// Swaps oldimage for newimage in every brush whose image URL equals oldimage.ID, so
        /// several slots can change in one call. Fill, border and brush-on also need TypeBrush
        /// ImageBrush; the mask is tested through the field without checking ShowMaskImage.
        /// oldimage must not be null, since its ID is read in each test.
        /// </summary>
        public virtual void ReplaceImage(BaseImage oldimage,BaseImage newimage,bool isunloadimg)
        {
            if (this.fill != null && this.fill.ImageBrushValue != null && this.fill.TypeBrush == TypeBrush.ImageBrush && this.fill.ImageBrushValue.ImageBrushUrl == oldimage.ID)
            {
                this.fill.ImageBrushValue.ChangeImage(newimage, isunloadimg);
            }
            if (this.borderBrush != null && this.borderBrush.ImageBrushValue != null && this.borderBrush.TypeBrush == TypeBrush.ImageBrush && this.borderBrush.ImageBrushValue.ImageBrushUrl == oldimage.ID)
            {
                this.borderBrush.ImageBrushValue.ChangeImage(newimage, isunloadimg);
            }
            if (this.brushOnBrush != null && this.brushOnBrush.ImageBrushValue != null && this.brushOnBrush.TypeBrush == TypeBrush.ImageBrush && this.brushOnBrush.ImageBrushValue.ImageBrushUrl == oldimage.ID)
            {
                this.brushOnBrush.ImageBrushValue.ChangeImage(newimage, isunloadimg);
            }
            if (this.maskImageBrush != null && this.maskImageBrush.ImageBrushUrl == oldimage.ID)
            {
                this.maskImageBrush.ChangeImage(newimage, isunloadimg);
            }
        }
        /// <summary>
        /// Collection hooks below: the caller passes a list, and subclasses append what they hold;
        /// the base adds nothing.
        /// </summary>
        public virtual void GetImagesForReplace(List<BaseImage> images)
        {
        }
        public virtual void GetContainerTextsForReplace(List<String> texts)
        {
        }
        public virtual void GetContainerBaseForReplace(List<ContainerBase> cbs)
        {
        }
        public virtual void GetTextContainers(List<ContainerBase> texts)
        {
        }
       /// <summary>
       /// True when the brush-on effect, gradient mask or image mask is on, or RotateX or RotateY
       /// is non-zero. Those getters return 0 for a layer wider or taller than 2000, so such a
       /// layer counts only through the three switches.
       /// </summary>
       public virtual bool IsFormatFirst()
        {
            bool flag = this.showBrushOnEffect || this.showMask || this.showMaskImage;            
            if (this.RotateX != 0 || this.RotateY != 0) return true;
            return flag;
        }

        public virtual bool IsFormatFirstBeforeExportImage()
        {
            return false;
        }
        public virtual void UsedFonts(List<FontClass> usedfonts)
        {
        }

        public virtual void UsedFontText(List<ITextContainer> texts)
        {
        }
          
        public virtual bool IsFormatBorder()
        {
            return false;
        }
        /// <summary>
        /// Fill must be non-null; when Fill.IsFormatFirst() is true, Fill.ImageBrushValue and its
        /// ImageFrom must also be non-null. The ratio compares the layer area with the image area:
        /// 300×300 over a 400×400 image gives 90000/160000 = 0.5625 &lt; 0.9, so true. A zero image
        /// area yields Infinity or NaN, and both make the comparison false.
        /// </summary>
        public virtual bool IsFormatBackground()
        {
            return this.Fill.IsFormatFirst() && this.width * this.height / (this.Fill.ImageBrushValue.ImageFrom.Width * this.Fill.ImageBrushValue.ImageFrom.Height) < 0.9;
        }
        public virtual bool IsFormatForeground()
        {
            return false;
        }
        /// <summary>
        /// Builds each non-null brush, makes sure the animation pair exists, then for an end
        /// animation started by ParentStart moves StopTime past the start's SkipTime: with SkipTime
        /// 3 and StopTime 2 the end becomes 4. GetCalCuteDuration corrects the opposite way by
        /// lowering SkipTime.
        /// </summary>
        public virtual void MakeBrush()
        {
            if (this.fill != null)
            {
                this.fill.MakeBrush();
            }
            if (this.borderBrush != null)
            {
                this.borderBrush.MakeBrush();
            }
            if (this.brushOnBrush != null)
            {
                this.brushOnBrush.MakeBrush();
            }
            if (this.maskImageBrush != null)
            {
                this.maskImageBrush.MakeBrush();
            }
            init_Animation();
            if (this.EndAnimation.StartCondition == StartConditionEnum.ParentStart)
                if (EndAnimation.StopTime <= StartAnimation.SkipTime)
                    EndAnimation.StopTime = StartAnimation.SkipTime + 1;
        }

        /// <summary>
        /// Marks the layer as moving, which makes IsShowPreviewEffects false, so every "1" effect
        /// getter returns null until MakeEffectVisible runs.
        /// </summary>
        public virtual void MakeEffectCollapsed()
        {
            ismoving = true;
            RaiseEffectsPropertyChanged();
        }
        /// <summary>
        /// Clears the moving flag first; a GroupContainer then returns without recomputing paper
        /// visibility or raising any events. A paperheight of 0 means the selected paper's size is
        /// used, and when no paper is selected the zero size is passed on. The field is written
        /// directly, and RaiseEffectsPropertyChanged then raises IsVisibleInPaper.
        /// </summary>
        public virtual void MakeEffectVisible(double paperwidth, double paperheight)
        {
            ismoving = false;
            if (this is GroupContainer) return;
            if (paperheight == 0 && MainPage.viewModel.SelectedPaper != null)
            {
                paperwidth = MainPage.viewModel.SelectedPaper.Width;
                paperheight = MainPage.viewModel.SelectedPaper.Height;
            }
            if (!Helps.IsCrossWithPaper(paperwidth, paperheight, this))
            {
                isVisibleInPaper = Visibility.Collapsed;
            }
            else
            {
                isVisibleInPaper = Visibility.Visible;
            }
            RaiseEffectsPropertyChanged();
        }
        /// <summary>
        /// Private auto-property toggled only by MakeEffectCollapsed and MakeEffectVisible.
        /// </summary>
        bool ismoving { get; set; }

        private string navigatURI = "";

        [DataMember]
        public string NavigatURI
        {
            get
            {
                if (this.navigatURI != null)
                {
                    return this.navigatURI;
                }
                return "";
            }
            set
            {
                this.navigatURI = value;
            }
        }

        /// <summary>
        /// Starts true for objects built by a constructor.
        /// </summary>
        private bool isBlankWindow = true;

        [DataMember]
        public bool IsBlankWindow
        {
            get
            {
                return this.isBlankWindow;
            }
            set
            {
                isBlankWindow = value;
                RaisePropertyChanged("IsBlankWindow");
            }
        }
        /// <summary>
        /// Lazily created command invoking the virtual SetStyleDialog; the base dialog only shows a
        /// fixed message box.
        /// </summary>
        public ICommand SetStyleCommand
        {
            get
            {
                if (this.setStyleCommand == null)
                {
                    this.setStyleCommand = new RelayCommand((Action)this.SetStyleDialog);
                }
                return this.setStyleCommand;
            }
        }
        public virtual void SetStyleDialog()
        {
            MessageBox.Show("建设中");
        }
        /// <summary>
        /// Copies the look of cb onto this layer. Fill and BorderBrush are deep-cloned and rebuilt,
        /// but the mask, mask brush, brush-on brush and effect data objects are assigned by
        /// reference, so both layers share them and their change handlers. For a layer whose exact
        /// type is MediaContainer only the corner radius, masks, optional size and position,
        /// optional animations, opacity and flips are copied.
        /// </summary>
        public virtual void SetStyle(ContainerBase cb, bool resizetostylesize, bool iscopyanimation)
        {

            try
            {
                CornerRadius = cb.CornerRadius;
                // cb.MaskImageBrush returns null when cb's image mask is off, so a hidden mask is
                // copied as null; the following ShowMaskImage assignment then creates a default
                // mask brush if the flag ends up true and none exists.
                MaskImageBrush = cb.MaskImageBrush;
                ShowMaskImage = cb.ShowMaskImage;
                Mask = cb.Mask;
                ShowMask = cb.ShowMask;
                if (this.GetType() != typeof(MediaContainer))
                {
                    // Setting the switch first may create a default brush-on brush; it is replaced
                    // below only when cb has its own brush.
                    ShowBrushOnEffect = cb.showBrushOnEffect;
                    if (cb.BrushOnBrush != null)
                        BrushOnBrush = cb.BrushOnBrush;
                    ShowOutLighter = cb.ShowOutLighter;
                    if (cb.OutLighterEffectData != null)
                        OutLighterEffectData = cb.OutLighterEffectData;
                    BorderThickness = cb.BorderThickness;
                    // Deep cloning keeps later edits of this layer's border brush from reaching
                    // cb; MakeBrush rebuilds the brush on the clone.
                    BorderBrush = cb.borderBrush == null ? null : Helps.DeepClone<CustomerBrush>(cb.borderBrush);
                    if (BorderBrush != null) BorderBrush.MakeBrush();
                    Fill = cb.Fill == null ? null : Helps.DeepClone<CustomerBrush>(cb.Fill);
                    if (Fill != null) Fill.MakeBrush();
                    if (cb.ShadowEffectData != null)
                        ShadowEffectData = cb.ShadowEffectData;
                    ShowShadowed = cb.ShowShadowed;
                    if (cb.BlurData != null)
                        BlurData = cb.BlurData;
                    ShowBlured = cb.ShowBlured;
                    PaddingBottom = cb.PaddingBottom;
                    PaddingLeft = cb.PaddingLeft;
                    PaddingRight = cb.PaddingRight;
                    PaddingTop = cb.PaddingTop;
                    SkewX = cb.SkewX;
                    SkewY = cb.SkewY;
                    RotateX = cb.RotateX;
                    RotateY = cb.RotateY;
                }
                if (resizetostylesize)
                {
                    Height = cb.Height;
                    Width = cb.Width;
                    CanvasLeft = cb.CanvasLeft;
                    CanvasTop = cb.CanvasTop;
                }
                if (iscopyanimation)
                {
                  // Replaces the whole list, start and end entries included, with a deep copy so
                  // edits to one layer's animations do not touch cb's.
                  animations=Helps.DeepClone<List<AnimationBase>>(cb.animations);
                }
                Opacity = cb.Opacity;
                ShowXFlip = cb.ShowXFlip;
                ShowYFlip = cb.ShowYFlip;
            }
            catch (Exception ex)
            {
                // Any exception stops the copy at that point and is shown to the user; properties
                // already assigned stay changed.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on success and on failure, leaving UndoManager.IsIniting false whatever it
                // was before the call.
                UndoManager.IsIniting = false;
            }
        }
        /// <summary>
        /// Lazily created ExcuteCommand wrapping the virtual Edit; the base Edit does nothing.
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                if (this.editCommand == null)
                {
                    editCommand = new ExcuteCommand((Action)Edit);
                }
                return this.editCommand;
            }
        }
        public virtual void Edit()
        { }

        /// <summary>
        /// Maps the layer out of a scaled frame by dividing by the scale factors. With CanvasLeft
        /// 250, startLeftFrom 50 and widthscaleValue 2, the new left is round(200/2) = 100.
        /// Position and padding use the per-axis factors, corner radius and effect radii the
        /// smaller factor, and the border the larger one, rounded to one decimal.
        /// </summary>
        public virtual void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            double mindirec = Math.Min(widthscaleValue, heightscaleValue);

            double bigdirec = Math.Max(widthscaleValue, heightscaleValue);// if normal border ,use bigdirec
            //Canvas left and top and width height
            CanvasLeft = (int)System.Math.Round(((CanvasLeft - startLeftFrom) / widthscaleValue), 0);
            CanvasTop = (int)System.Math.Round(((CanvasTop - startTopFrom) / heightscaleValue), 0);
            // Written to the field, so no undo entry is recorded; the notification is raised at
            // the end of the method.
            borderThickness = System.Math.Round(borderThickness / bigdirec,1);
            
            CornerRadius = CornerRadius / mindirec;

            if (BlurData != null)
            {
                // Effect data is scaled in place, so any other layer sharing the same data object,
                // for example after SetStyle, changes too.
                BlurData.Radius /= mindirec;
            }
            if (OutLighterEffectData != null)
            {
                OutLighterEffectData.BlurRadius /= mindirec;
                OutLighterEffectData.ShadowDepth /= mindirec;
            }
            if (ShadowEffectData != null)
            {
                ShadowEffectData.BlurRadius /= mindirec;
                ShadowEffectData.ShadowDepth /= mindirec;
            }
            PaddingLeft = PaddingLeft / widthscaleValue;
            PaddingTop = PaddingTop / heightscaleValue;
            PaddingRight = PaddingRight / widthscaleValue;
            PaddingBottom = PaddingBottom / heightscaleValue;
            // The Width and Height setters clamp below 1 and ignore results above 30000, so a
            // shrink factor that would push a side past 30000 leaves that side unchanged.
            Width = Width / widthscaleValue;
            Height = Height / heightscaleValue;
            RaisePropertyChanged("BorderThickness");
        }

        /// <summary>
        /// Gathers file names from fill, border and brush-on brushes and the mask URL, in that
        /// order. Only non-null names containing a dot survive, duplicates are dropped keeping the
        /// first one, and the mask URL is read through the field, so it is listed even when the
        /// image mask is off.
        /// </summary>
        public virtual List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            List<string> list = new List<string>();
            if (this.fill != null)
            {
                list.Add(this.fill.getfilename(isincludeBrushTypeNotImage));
            }
            if (this.borderBrush != null)
            {
                list.Add(this.borderBrush.getfilename(isincludeBrushTypeNotImage));
            }
            if (this.brushOnBrush != null)
            {
                list.Add(this.brushOnBrush.getfilename(isincludeBrushTypeNotImage));
            }
            if (this.maskImageBrush != null)
            {
                list.Add(this.maskImageBrush.ImageBrushUrl);
            }
            return list.Where(p => p != null && p.Contains(".")).Distinct().Where(p=>p!=null&&p.Contains(".")).ToList();
        }

        /// <summary>
        /// Base layers reference no media; media-bearing subclasses override this and GetMedias.
        /// </summary>
        public virtual List<string> GetMediaNameList()
        {
            return new List<string>();
        }
        /// <summary>
        /// Returns distinct images in the order fill, mask, border, brush-on. Unlike
        /// GetImageNameList, the mask image is included only while ShowMaskImage is on, and
        /// duplicates are detected with List.Contains.
        /// </summary>
        public virtual List<BaseImage> GetImages()
        {
            List<BaseImage> list = new List<BaseImage>();
            if (this.fill != null)
            {
                BaseImage item = this.fill.GetImage();
                if ((item != null) && !list.Contains(item))
                {
                    list.Add(item);
                }
            }
            if (this.showMaskImage && (this.maskImageBrush != null))
            {
                BaseImage item = this.maskImageBrush.ImageFrom;
                if ((item != null) && !list.Contains(item))
                {
                    list.Add(item);
                }
            }
            if (this.borderBrush != null)
            {
                BaseImage item = this.borderBrush.GetImage();
                if ((item != null) && !list.Contains(item))
                {
                    list.Add(item);
                }
            }
            if (this.brushOnBrush != null)
            {
                BaseImage item = this.brushOnBrush.GetImage();
                if ((item != null) && !list.Contains(item))
                {
                    list.Add(item);
                }
            }
            return list;
        }
        public virtual List<MediaResource> GetMedias()
        {
            return new List<MediaResource>();
        }
        /// <summary>
        /// Trims stored data to what is in use: fill and border brushes clear their data, and the
        /// data of each switched-off effect or mask is dropped. Turning such an effect on later
        /// creates fresh default data through its Show* setter. Fields are set directly, so no
        /// events are raised and no change handlers are detached.
        /// </summary>
        public virtual void ClearData()
        {
            if (this.fill != null)
            {
                this.fill.ClearData();
            }
            if (this.borderBrush != null)
            {
                this.borderBrush.ClearData();
            }
            if (!this.showBlured)
            {
                this.blurData = null;
            }
            if (!this.showMask)
            {
                this.mask = null;
            }
            if (!this.showOutLighter)
            {
                this.outLighterEffectData = null;
            }
            if (!this.showShadowed)
            {
                this.shadowEffectData = null;
            }
            if (!this.showMaskImage && (this.maskImageBrush != null))
            {
                this.maskImageBrush = null;
            }
            if (this.showBrushOnEffect)
            {
                if (this.brushOnBrush != null)
                {
                    this.brushOnBrush.ClearData();
                }
            }
            else
            {
                this.brushOnBrush = null;
            }
        }

        /// <summary>
        /// Registers this layer as a user of each image it shows: mask and brush-on only when
        /// switched on, fill and border always. For images found in MoldViewModel.LayouterImages a
        /// CutInfo with the layer's raw width and height is also added.
        /// </summary>
        public virtual void SetUsedTime()
        {
            if (this.showMaskImage && (this.maskImageBrush != null))
            {
                maskImageBrush.AddUser();
                if (MoldViewModel.LayouterImages.Contains(maskImageBrush.ImageFrom))
                    maskImageBrush.ImageFrom.AddUsedtolist(new CutInfo(maskImageBrush, new Size (width,height)));
            }
            if (this.showBrushOnEffect && ((this.brushOnBrush != null) && (this.brushOnBrush.ImageBrushValue != null)))
            {
                this.brushOnBrush.ImageBrushValue.AddUser();
                if (MoldViewModel.LayouterImages.Contains(this.brushOnBrush.ImageBrushValue.ImageFrom))
                    this.brushOnBrush.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(this.brushOnBrush.ImageBrushValue,new Size (width,height)));
            }
            // A missing fill, fill image or any exception from the calls is swallowed, so the
            // border registration below still runs; if AddUser succeeds and the later call throws,
            // the use count stays recorded.
            try
            {
                this.fill.ImageBrushValue.AddUser();
                if (MoldViewModel.LayouterImages.Contains(this.fill.ImageBrushValue.ImageFrom))
                    this.fill.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(this.fill.ImageBrushValue, new Size(width, height)));
            }
            catch
            {
            }
            try
            {
                this.borderBrush.ImageBrushValue.AddUser();
                if (MoldViewModel.LayouterImages.Contains(this.borderBrush.ImageBrushValue.ImageFrom))
                    this.borderBrush.ImageBrushValue.ImageFrom.AddUsedtolist(new CutInfo(this.borderBrush.ImageBrushValue, new Size(width, height)));
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same slots and gating as the overload above, but passes the image id and the raw width
        /// and height to each brush's SetUsedTime; fill and border failures are swallowed.
        /// </summary>
        public virtual void SetUsedTime(string imageid)
        {
            if (this.showMaskImage && (this.maskImageBrush != null))
            {
                this.maskImageBrush.SetUsedTime(imageid,this.width,this.height);
            }
            if (this.showBrushOnEffect && ((this.brushOnBrush != null) && (this.brushOnBrush.ImageBrushValue != null)))
            {
                this.brushOnBrush.ImageBrushValue.SetUsedTime(imageid, this.width, this.height);
            }
            try
            {
                this.fill.ImageBrushValue.SetUsedTime(imageid, this.width, this.height);
            }
            catch
            {
            }
            try
            {
                this.borderBrush.ImageBrushValue.SetUsedTime(imageid, this.width, this.height);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Places the layer through a margin built from the rounded CanvasLeft and CanvasTop, with
        /// zero right and bottom; the position setters and SetMargin raise Margin.
        /// </summary>
        public System.Windows.Thickness Margin
        {
            get
            {
                return new System.Windows.Thickness(this.CanvasLeft,this.CanvasTop,0 , 0);
            }
        }

        [DataMember]
        public virtual double CanvasLeft
        {
            get
            {
                return System.Math.Round(this.canvasLeft,0);
            }
            set
            {
                if (this.canvasLeft != value)
                {
                    this.canvasLeft = value;
                    this.RaisePropertyChanged("CanvasLeft");
                    this.RaisePropertyChanged("Margin");
                }
            }
        }

        /// <summary>
        /// Empty in this class.
        /// </summary>
        public void UpdateClip()
        {
        }

        [DataMember]
        public virtual CustomerBrush Fill
        {
            get
            {
                return this.fill;
            }
            set
            {
                if (this.fill != value)
                {
                    this.fill = value;
                    this.RaisePropertyChanged("Fill");
                }
            }
        }

        [DataMember]
        public bool ShowMask
        {
            get
            {
                return this.showMask;
            }
            set
            {
                if (showMask == value) return;
                UndoableViewModelBase<ContainerBase>.AddUndo(this, "ShowMask", showMask, value);
                this.showMask = value;
                if (this.showMask && this.mask == null)
                {
                    this.mask = new GradientStopValues();
                    this.mask.Init();
                }
                this.RaisePropertyChanged("Mask");
                this.RaisePropertyChanged("ShowMask");
            }
        }
        [DataMember]
        public bool ShowMaskImage
        {
            get
            {
                return this.showMaskImage;
            }
            set
            {
                if (this.showMaskImage == value) return;
                UndoableViewModelBase<ContainerBase>.AddUndo(this, "ShowMaskImage", showMaskImage, value);
                this.showMaskImage = value;
                if (this.showMaskImage && this.maskImageBrush == null)
                {
                    this.maskImageBrush = new ImageBrushValue("nullMaskImage",true);
                    this.maskImageBrush.IsMask = true;
                    this.maskImageBrush.MakeBrush();
                }
                this.RaisePropertyChanged("ShowMaskImage");
                this.RaisePropertyChanged("MaskImageBrush");
            }
        }
        [DataMember]
        public ImageBrushValue MaskImageBrush
        {
            get
            {
                if (!this.showMaskImage)
                {
                    return null;
                }
                return this.maskImageBrush;
            }
            set
            {
                if (this.maskImageBrush != value)
                {
                    this.maskImageBrush = value;
                    if (maskImageBrush != null)
                    {
                        maskImageBrush.IsBorder = true;
                        maskImageBrush.IsMask = true;
                    }
                    this.RaisePropertyChanged("MaskImageBrush");
                }
            }
        }
        [DataMember]
        public GradientStopValues Mask
        {
            get
            {
                if (!this.showMask)
                {
                    return null;
                }
                return this.mask;
            }
            set
            {
                if (this.mask != value)
                {
                    this.mask = value;
                    this.RaisePropertyChanged("Mask");
                }
            }
        }

        [DataMember]
        public bool ShowBrushOnEffect
        {
            get
            {
                return this.showBrushOnEffect;
            }
            set
            {
                if (showBrushOnEffect == value) return;
                UndoableViewModelBase<ContainerBase>.AddUndo(this, "ShowBrushOnEffect", showBrushOnEffect, value);
                this.showBrushOnEffect = value;
                if (this.showBrushOnEffect && this.BrushOnBrush == null)
                {
                    this.BrushOnBrush = new CustomerBrush(true, Visibility.Collapsed, false);
                    this.BrushOnBrush.MakeBrush();
                }
                this.RaisePropertyChanged("BrushOnEffect");
                this.RaisePropertyChanged("BrushOnEffect1");
                this.RaisePropertyChanged("ShowBrushOnEffect");
            }
        }
        /// <summary>
        /// Returns null unless the switch is on and IsShowEffects allows it. The cached effect is
        /// reused: an image brush sets the texture with transparent paint, a solid brush sets the
        /// paint colour with no texture, and other brush types keep the previous values. A null
        /// brush-on brush lands in the catch, which returns a fresh, empty effect.
        /// </summary>
        public BrushOnEffect BrushOnEffect
        {
            get
            {
                if (this.showBrushOnEffect && IsShowEffects())
                {
                    try
                    {
                        if (brushOnEffect == null)
                        {
                            brushOnEffect = new BrushOnEffect();
                        }
                        if (this.brushOnBrush.TypeBrush == TypeBrush.ImageBrush)
                        {
                            this.brushOnEffect.TextureMap = this.brushOnBrush.LayouterBrush;
                            this.brushOnEffect.PaintColor = System.Windows.Media.Colors.Transparent;
                        }
                        else
                        {
                            if (this.brushOnBrush.TypeBrush == TypeBrush.SolidBrush)
                            {
                                this.brushOnEffect.TextureMap = null;
                                this.brushOnEffect.PaintColor = this.brushOnBrush.SolidColor;
                            }
                        }
                        return this.brushOnEffect;
                    }
                    catch
                    {
                        this.brushOnEffect = new BrushOnEffect();
                        return this.brushOnEffect;
                    }
                }
                return null;
            }
            set
            {
                brushOnEffect = value;
            }
        }
        /// <summary>
        /// Preview variant: the same effect, only while IsShowPreviewEffects also holds.
        /// </summary>
        public BrushOnEffect BrushOnEffect1
        {
            get
            {
                if (IsShowPreviewEffects())
                    return BrushOnEffect;
                return null;
            }
        }

        [DataMember]
        public CustomerBrush BrushOnBrush
        {
            get
            {
                return this.brushOnBrush;
            }
            set
            {
                if (this.brushOnBrush != value)
                {
                    this.brushOnBrush = value;
                    if (brushOnBrush != null)
                    brushOnBrush.PropertyChanged += new PropertyChangedEventHandler(brushOnBrush_PropertyChanged);

                    this.RaisePropertyChanged("BrushOnBrush");
                    RaisePropertyChanged("BrushOnBrush1");
                }
            }
        }

        /// <summary>
        /// Any change on the brush-on brush refreshes both effect getters, which re-read its type,
        /// texture and colour.
        /// </summary>
        void brushOnBrush_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("BrushOnEffect");
            RaisePropertyChanged("BrushOnEffect1");
        }

        /// <summary>
        /// Builds a new XFlipEffect on every read; YFlip below uses the same effect type with false
        /// for the other axis.
        /// </summary>
        public XFlipEffect XFlip
        {
            get
            {
                if (this.showXFlip)
                {
                    return new XFlipEffect(true);
                }
                return null;
            }
        }
        public XFlipEffect YFlip
        {
            get
            {
                if (this.showYFlip)
                {
                    return new XFlipEffect(false);
                }
                return null;
            }
        }
        [DataMember]
        public bool ShowXFlip
        {
            get
            {
                return this.showXFlip;
            }
            set
            {
                if (this.showXFlip != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "ShowXFlip", showXFlip, value);
                    this.showXFlip = value;
                    this.RaisePropertyChanged("XFlip");
                    this.RaisePropertyChanged("ShowXFlip");
                }
            }
        }
        [DataMember]
        public bool ShowYFlip
        {
            get
            {
                return this.showYFlip;
            }
            set
            {
                if (this.showYFlip != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "ShowYFlip", showYFlip, value);
                    this.showYFlip = value;
                    this.RaisePropertyChanged("YFlip");
                    this.RaisePropertyChanged("ShowYFlip");
                }
            }
        }

        [DataMember]
        public virtual bool Showasblack
        {
            get
            {
                return false;
            }
            set
            {
                this.RaisePropertyChanged("Showasblack");
            }
        }

        [DataMember]
        public virtual bool ShowOutLighter
        {
            get
            {
                return this.showOutLighter;
            }
            set
            {
                if (this.showOutLighter != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "ShowOutLighter", showOutLighter, value);
                    this.showOutLighter = value;
                    if (this.showOutLighter && this.outLighterEffectData == null)
                    {
                        this.outLighterEffectData = new DropShadowEffectData();
                        this.outLighterEffectData.Color = Color.FromArgb((byte)255, (byte)255, (byte)255, (byte)190);
                        this.RaisePropertyChanged("OutLighterEffectData");
                        if (outLighterEffectData != null)
                        {
                            outLighterEffectData.PropertyChanged += new PropertyChangedEventHandler(outLighterEffectData_PropertyChanged);

                        }
                    }
                    this.RaisePropertyChanged("OutLighterEffect");
                    this.RaisePropertyChanged("OutLighterEffect1");
                    this.RaisePropertyChanged("ShowOutLighter");
                }
            }
        }

        /// <summary>
        /// Edits to the glow data re-raise both glow getters so their cached effect picks up the
        /// new radius and colour.
        /// </summary>
        void outLighterEffectData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged("OutLighterEffect");
            this.RaisePropertyChanged("OutLighterEffect1");
        }
        /// <summary>
        /// Copies only BlurRadius and Color into the cached DropShadowEffect, leaving ShadowDepth
        /// at 0 so the glow spreads evenly. On first read the cache is null; the catch creates it
        /// with depth 0 and reads the property again to apply the data, which ShowOutLighter
        /// guarantees exists once the switch is on.
        /// </summary>
        public System.Windows.Media.Effects.DropShadowEffect OutLighterEffect
        {
            get
            {
                if (this.showOutLighter && IsShowEffects())
                {
                    try
                    {
                        this.outLighterEffect.BlurRadius = this.outLighterEffectData.BlurRadius;
                        this.outLighterEffect.Color = this.outLighterEffectData.Color;
                        return this.outLighterEffect;
                    }
                    catch
                    {
                        this.outLighterEffect = new System.Windows.Media.Effects.DropShadowEffect();
                        this.outLighterEffect.ShadowDepth = 0;
                        return this.OutLighterEffect;
                    }

                }
                return null;
            }
            set
            {
                outLighterEffect = value;
            }
        }

        /// <summary>
        /// Preview variant gated by IsShowPreviewEffects.
        /// </summary>
        public System.Windows.Media.Effects.DropShadowEffect OutLighterEffect1
        {
            get
            {
                if (IsShowPreviewEffects())
                    return OutLighterEffect;
                return null;
            }
        }
        [DataMember]
        public DropShadowEffectData OutLighterEffectData
        {
            get
            {
                return this.outLighterEffectData;
            }
            set
            {
                if (this.outLighterEffectData != value)
                {
                    this.outLighterEffectData = value;
                    if (outLighterEffectData != null)
                    {
                        outLighterEffectData.PropertyChanged += new PropertyChangedEventHandler(outLighterEffectData_PropertyChanged);

                    }
                    this.RaisePropertyChanged("OutLighterEffectData");
                    this.RaisePropertyChanged("OutLighterEffect");
                }
            }
        }
        [DataMember]
        public virtual bool ShowShadowed
        {
            get
            {
                return this.showShadowed;
            }
            set
            {
                if(showShadowed==value) return;
                UndoableViewModelBase<ContainerBase>.AddUndo(this, "ShowShadowed", showShadowed, value);
                this.showShadowed = value;
                if (this.showShadowed && this.ShadowEffectData == null)
                {
                    this.ShadowEffectData = new DropShadowEffectData();
                }
                this.RaiseEffectsPropertyChanged();
                this.RaisePropertyChanged("ShowShadowed");
            }
        }
        /// <summary>
        /// Preview gate: the on-screen area must stay under 9,000,000 square pixels, with
        /// CurScaleValue in percent. A 1600×1000 layer at 200 becomes 3200×2000 = 6.4M, so true;
        /// 2000×1500 at 200 gives 12M, so false. It also needs paper visibility and no move in
        /// progress.
        /// </summary>
        public bool IsShowPreviewEffects()
        {
             return GlobalConfig.CurScaleValue/100*this.width*GlobalConfig.CurScaleValue/100*this.height<9000000 && IsVisibleInPaper == Visibility.Visible && !ismoving;
        }
        /// <summary>
        /// Effects show while the layer is visible on the paper and UnabledPixelShader has not
        /// disabled them; only that method sets the disabling flag, and only to true.
        /// </summary>
        public bool IsShowEffects()
        {
            return IsVisibleInPaper == Visibility.Visible && !isunabledeffect;
        }
        /// <summary>
        /// Same area test as the preview gate but on the unscaled raw width and height, together
        /// with the conditions of IsShowEffects.
        /// </summary>
        public bool IsShowRefEffects()
        {
            return this.width * this.height < 9000000 && IsVisibleInPaper == Visibility.Visible && !isunabledeffect;
        }
        /// <summary>
        /// Shadow data edits refresh every effect binding, not only the shadow pair.
        /// </summary>
        void shadowEffectData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaiseEffectsPropertyChanged();
        }
        /// <summary>
        /// Copies all five shadow settings onto the cached DropShadowEffect. On first read the
        /// cache is null, so the catch creates it and reads the property again to apply the data.
        /// </summary>
        public System.Windows.Media.Effects.DropShadowEffect ShadowEffect
        {
            get
            {
                if (this.showShadowed && IsShowEffects())
                {
                    try
                    {
                        this.shadowEffect.BlurRadius = this.shadowEffectData.BlurRadius;
                        this.shadowEffect.Color = this.shadowEffectData.Color;
                        this.shadowEffect.Direction = this.shadowEffectData.Direction;
                        this.shadowEffect.Opacity = this.shadowEffectData.Opacity;
                        this.shadowEffect.ShadowDepth = this.shadowEffectData.ShadowDepth;
                        return this.shadowEffect;
                    }
                    catch
                    {
                        this.shadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
                        return this.ShadowEffect;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Preview variant gated by IsShowPreviewEffects.
        /// </summary>
        public System.Windows.Media.Effects.DropShadowEffect ShadowEffect1
        {
            get
            {
                if (IsShowPreviewEffects())
                    return ShadowEffect;
                return null;
            }
        }
        [DataMember]
        public DropShadowEffectData ShadowEffectData
        {
            get
            {
                return this.shadowEffectData;
            }
            set
            {
                if (this.shadowEffectData != value)
                {
                    this.shadowEffectData = value;
                    if (shadowEffectData != null)
                    {
                        shadowEffectData.PropertyChanged += new PropertyChangedEventHandler(shadowEffectData_PropertyChanged);
                    }
                    this.RaisePropertyChanged("ShadowEffectData");
                    RaiseEffectsPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Both overloads ignore the brush argument and fit the layer's raw width and height into
        /// prisonsize through Helps.FitTosize; subclasses override to use the brush.
        /// </summary>
        public virtual Size FitSize(Size prisonsize, ImageBrushValue brush)
        {
            return (Helps.FitTosize(new Size(this.width, this.height), prisonsize));
        }
        public virtual Size FitSize(Size prisonsize, MediaBrushValue brush)
        {
            return (Helps.FitTosize(new Size(this.width, this.height), prisonsize));
        }
        /// <summary>
        /// Per-corner switches, all true by default; each setter records undo before changing.
        /// </summary>
        private bool isTopRightCornerRadius = true;
        private bool isTopLeftCornerRadius = true;
        private bool isBottomRightCornerRadius = true;
        private bool isBottomLeftCornerRadius = true;
        [DataMember]
        public bool IsTopRightCornerRadius
        {
            get
            {
                return this.isTopRightCornerRadius;
            }
            set
            {
                if (this.isTopRightCornerRadius != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "IsTopRightCornerRadius", isTopRightCornerRadius, value);
                    this.isTopRightCornerRadius = value;
                    this.RaisePropertyChanged("IsTopRightCornerRadius");
                }
            }
        }
        [DataMember]
        public bool IsTopLeftCornerRadius
        {
            get
            {
                return this.isTopLeftCornerRadius;
            }
            set
            {
                if (this.isTopLeftCornerRadius != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "IsTopLeftCornerRadius", isTopLeftCornerRadius, value);
                    this.isTopLeftCornerRadius = value;
                    this.RaisePropertyChanged("IsTopLeftCornerRadius");
                }
            }
        }
        [DataMember]
        public bool IsBottomRightCornerRadius
        {
            get
            {
                return this.isBottomRightCornerRadius;
            }
            set
            {
                if (this.isBottomRightCornerRadius != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "IsBottomRightCornerRadius", isBottomRightCornerRadius, value);
                    this.isBottomRightCornerRadius = value;
                    this.RaisePropertyChanged("IsBottomRightCornerRadius");
                }
            }
        }
        [DataMember]
        public bool IsBottomLeftCornerRadius
        {
            get
            {
                return this.isBottomLeftCornerRadius;
            }
            set
            {
                if (this.isBottomLeftCornerRadius != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "IsBottomLeftCornerRadius", isBottomLeftCornerRadius, value);
                    this.isBottomLeftCornerRadius = value;
                    this.RaisePropertyChanged("IsBottomLeftCornerRadius");
                }
            }
        }
        /// <summary>
        /// Defaults to "Solid"; the setter maps null to "Solid", so reading after any assignment
        /// never yields null.
        /// </summary>
        private string borderStyle = "Solid";

        [DataMember]
        public string BorderStyle
        {
            get
            {
                return this.borderStyle;
            }
            set
            {
                value = value != null ? value : "Solid";
                if (this.borderStyle != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "BorderStyle", borderStyle, value);
                    this.borderStyle = value;
                    this.RaisePropertyChanged("BorderStyle");
                }
            }
        }

        [DataMember]
        public bool IsEditing
        {
            get
            {
                return this.isEditing;
            }
            set
            {
                this.isEditing = value;
                this.RaisePropertyChanged("IsEditing");
            }
        }
        
        /// <summary>
        /// Lazily created command toggling hit-testability through changeIshitable.
        /// </summary>
        public ICommand IsHitableCommand
        {
            get
            {
                if (this.isHitableCommand == null)
                {
                    this.isHitableCommand = new ExcuteCommand((Action)changeIshitable);
                }
                return this.isHitableCommand;
            }
        }
        /// <summary>
        /// Toggles between Visible and Collapsed based on the raw field, so a value of Hidden
        /// counts as not visible and turns into Visible. When the layer becomes unclickable a
        /// warning message is shown and the global selection is cleared.
        /// </summary>
        public virtual void changeIshitable()
        {
            IsHitable = isHitable == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            if (IsHitable == Visibility.Collapsed)
            {
                MessageBox.Show("当前对象将无法点击选择！只能从图层列表中选择。");
                MainPage.viewModel.SelectedContainer = null;
            }
        }
        [DataMember]
        public Visibility IsHitable
        {
            get
            {
                return this.isHitable;
            }
            set
            {
                if (this.isHitable != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "IsHitable", isHitable, value);
                    this.isHitable = value;
                    this.RaisePropertyChanged("IsHitable");
                }
            }
        }
        /// <summary>
        /// Lazily created command toggling visibility through changeisVisible.
        /// </summary>
        public ICommand IsVisibleCommand
        {
            get
            {
                if (this.isVisibleCommand == null)
                {
                    this.isVisibleCommand = new ExcuteCommand((Action)changeisVisible);
                }
                return this.isVisibleCommand;
            }
        }
        /// <summary>
        /// Toggles from the raw isVisible, not the combined getter, so a layer hidden only by
        /// IsVisibleSaving goes from raw Visible to Collapsed.
        /// </summary>
        public virtual void changeisVisible()
        {
            IsVisible = isVisible == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
        [DataMember]
        public Visibility IsVisible
        {
            get
            {
                if (this.isVisible != Visibility.Visible || this.isVisibleSaving != Visibility.Visible)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set
            {
                if (this.isVisible != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "IsVisible", isVisible, value);
                    this.isVisible = value;
                    this.isVisibleSaving = Visibility.Visible;
                    this.RaisePropertyChanged("IsVisible");
                    this.RaisePropertyChanged("IsVisibleInPaper");
                }
            }
        }
        /// <summary>
        /// No undo entry; raises IsVisible and IsVisibleInPaper because both getters depend on this
        /// gate.
        /// </summary>
        public Visibility IsVisibleSaving
        {
            get
            {
                return this.isVisibleSaving;
            }
            set
            {
                if (this.isVisibleSaving != value)
                {
                    this.isVisibleSaving = value;
                    this.RaisePropertyChanged("IsVisible");
                    this.RaisePropertyChanged("IsVisibleInPaper");
                }
            }
        }
        /// <summary>
        /// Visible only when the layer crosses the paper and IsVisible is Visible; the setter
        /// stores just the paper part.
        /// </summary>
        public Visibility IsVisibleInPaper
        {
            get
            {
                if (isVisibleInPaper == Visibility.Visible && this.IsVisible == Visibility.Visible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
                if (this.isVisibleInPaper != value)
                {
                    this.isVisibleInPaper = value;
                    this.RaisePropertyChanged("IsVisibleInPaper");
                }
            }
        }
        private bool isEditable = true;
        /// <summary>
        /// Starts true for constructed objects; the setter records undo before changing.
        /// </summary>
        [DataMember]
        public bool IsEditable
        {
            get
            {
                return this.isEditable;
            }
            set
            {
                if (this.isEditable != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "IsEditable", isEditable, value);
                    this.isEditable = value;
                    this.RaisePropertyChanged("IsEditable");
                }
            }
        }
        [DataMember]
        public bool ShowBlured
        {
            get
            {
                return this.showBlured;
            }
            set
            {
                if (showBlured == value) return;
                UndoableViewModelBase<ContainerBase>.AddUndo(this, "ShowBlured", showBlured, value);
                this.showBlured = value;
                if (this.showBlured && this.blurData == null)
                {
                    this.BlurData = new BlurEffectData();
                }
                this.RaisePropertyChanged("BlurEffect");
                this.RaisePropertyChanged("BlurEffect1");
                this.RaisePropertyChanged("ShowBlured");
            }
        }
        /// <summary>
        /// Blur data edits refresh both blur getters, which copy the radius into the cached effect.
        /// </summary>
        void blurData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged("BlurEffect");
            this.RaisePropertyChanged("BlurEffect1");
        }
        /// <summary>
        /// Copies the radius into the cached BlurEffect. On first read the cache is null; the catch
        /// creates it and reads the property again to apply the radius.
        /// </summary>
        public System.Windows.Media.Effects.BlurEffect BlurEffect
        {
            get
            {
                if (this.showBlured && IsShowEffects())
                {
                    try
                    {
                        this.blueEffect.Radius = this.blurData.Radius;
                        return this.blueEffect;
                    }
                    catch
                    {
                        this.blueEffect = new System.Windows.Media.Effects.BlurEffect();
                        return this.BlurEffect;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Preview variant gated by IsShowPreviewEffects.
        /// </summary>
        public System.Windows.Media.Effects.BlurEffect BlurEffect1
        {
            get
            {
                if (IsShowPreviewEffects())
                    return BlurEffect;
                return null;
            }
        }
        [DataMember]
        public BlurEffectData BlurData
        {
            get
            {
                return this.blurData;
            }
            set
            {
                if (this.blurData != value)
                {
                    this.blurData = value;
                    if (blurData != null)
                    {
                        blurData.PropertyChanged += new PropertyChangedEventHandler(blurData_PropertyChanged);
                    }
                    this.RaisePropertyChanged("BlurData");
                    this.RaisePropertyChanged("BlurEffect");
                    this.RaisePropertyChanged("BlurEffect1");
                }
            }
        }
        [DataMember]
        public double RotateAngle
        {
            get
            {
                return this.rotateAngle;
            }
            set
            {
                if (this.rotateAngle != value)
                {
                    this.rotateAngle = value;
                    this.RaisePropertyChanged("RotateAngle");
                }
            }
        }
        /// <summary>
        /// Rebuilt on every read from the four padding fields; each padding setter raises Padding.
        /// </summary>
        public System.Windows.Thickness Padding
        {
            get
            {
                return new System.Windows.Thickness(this.paddingLeft, this.paddingTop, this.paddingRight, this.paddingBottom);
            }
        }
        /// <summary>
        /// The padding setters below all record undo and raise Padding along with their own name.
        /// </summary>
        [DataMember]
        public double PaddingLeft
        {
            get
            {
                return this.paddingLeft;
            }
            set
            {
                if (this.paddingLeft != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "PaddingLeft", paddingLeft, value);
                    this.paddingLeft = value;
                    this.RaisePropertyChanged("Padding");
                    this.RaisePropertyChanged("PaddingLeft");
                }
            }
        }
        [DataMember]
        public double PaddingTop
        {
            get
            {
                return this.paddingTop;
            }
            set
            {
                if (this.paddingTop != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "PaddingTop", paddingTop, value);
                    this.paddingTop = value;
                    this.RaisePropertyChanged("Padding");
                    this.RaisePropertyChanged("PaddingTop");
                }
            }
        }
        [DataMember]
        public double PaddingRight
        {
            get
            {
                return this.paddingRight;
            }
            set
            {
                if (this.paddingRight != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "PaddingRight", paddingRight, value);
                    this.paddingRight = value;
                    this.RaisePropertyChanged("Padding");
                    this.RaisePropertyChanged("PaddingRight");
                }
            }
        }
        [DataMember]
        public double PaddingBottom
        {
            get
            {
                return this.paddingBottom;
            }
            set
            {
                if (this.paddingBottom != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "PaddingBottom", paddingBottom, value);
                    this.paddingBottom = value;
                    this.RaisePropertyChanged("Padding");
                    this.RaisePropertyChanged("PaddingBottom");
                }
            }
        }
        [DataMember]
        public virtual double BorderThickness
        {
            get
            {
                return this.borderThickness;
            }
            set
            {
                if (value < 0)
                    return;
                if (this.borderThickness != System.Math.Round(value,1))
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "BorderThickness", borderThickness, System.Math.Round(value,1));
                    this.borderThickness = System.Math.Round(value,1);
                    this.RaisePropertyChanged("BorderThickness");
                    this.RaisePropertyChanged("ClipRect");
                    this.RaisePropertyChanged("ClipRect1");
                    this.RaisePropertyChanged("CornerRadius");
                    this.RaisePropertyChanged("BorderRadius");
                    this.RaisePropertyChanged("ClipRadius");
                }
                if (!init)
                    init = true;
            }
        }
        private double opacity = 1.0;
        /// <summary>
        /// Starts at 1.0; the setter records undo and applies no range check.
        /// </summary>
        [DataMember]
        public double Opacity
        {
            get
            {
                return this.opacity;
            }
            set
            {
                if (this.opacity != value)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "Opacity", opacity, value);
                    this.opacity = value;
                    this.RaisePropertyChanged("Opacity");
                }
            }
        }
        [DataMember]
        public virtual CustomerBrush BorderBrush
        {
            get
            {
                return this.borderBrush;
            }
            set
            {
                if (this.borderBrush != value)
                {
                    this.borderBrush = value;
                    this.RaisePropertyChanged("BorderBrush");
                }
            }
        }
        /// <summary>
        /// The inner area inside the border. WPF's Rect constructor rejects a negative width or
        /// height, so for width 10 and border 6 (10 − 12 = −2) the catch returns an empty rect at
        /// the origin.
        /// </summary>
        public System.Windows.Rect ClipRect
        {
            get
            {
                try
                {
                    return new System.Windows.Rect(borderThickness, borderThickness, width - borderThickness * 2, height - borderThickness * 2);
                }
                catch
                {
                    return new System.Windows.Rect(0,0,0,0);
                }

            }
        }
        /// <summary>
        /// The full raw width and height starting at the origin, without border inset.
        /// </summary>
        public System.Windows.Rect ClipRect1
        {
            get
            {
                return new System.Windows.Rect(0, 0, width, height);
            }
        }
        /// <summary>
        /// Inner corner radius inside the border, floored at zero: corner 10 with border 4 gives 6,
        /// with border 12 gives 0.
        /// </summary>
        public double ClipRadius
        {
            get
            {
                return System.Math.Max(cornerRadius - borderThickness, 0);
            }
        }
        [DataMember]
        public virtual double CornerRadius
        {
            get
            {
                return this.cornerRadius;
            }
            set
            {
                if (this.cornerRadius != System.Math.Max(value, 0))
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "CornerRadius", cornerRadius, System.Math.Max(value, 0));
                    this.cornerRadius = System.Math.Max(value, 0);
                    this.RaisePropertyChanged("CornerRadius");
                    this.RaisePropertyChanged("BorderRadius");
                    this.RaisePropertyChanged("ClipRadius");
                }
            }
        }
        /// <summary>
        /// One uniform radius for all corners, taken from the corner radius field.
        /// </summary>
        public virtual System.Windows.Thickness BorderRadius
        {
            get
            {
                return new System.Windows.Thickness(this.cornerRadius);
            }
        }
        /// <summary>
        /// Public wrapper so code outside the class hierarchy can raise a change notification for
        /// this layer.
        /// </summary>
        public void RaisePropertyChange(string PropertyName)
        {
            RaisePropertyChanged(PropertyName);
        }

        [DataMember]
        public virtual double CanvasTop
        {
            get
            {
                return System.Math.Round(this.canvasTop, 0);
            }
            set
            {
                if (this.canvasTop != value)
                {
                    this.canvasTop = value;
                    this.RaisePropertyChanged("CanvasTop");
                    this.RaisePropertyChanged("Margin");
                }
            }
        }
        /// <summary>
        /// Neither serialized nor observable: the auto-property raises no PropertyChanged.
        /// </summary>
        public int CanvasZIndex { get; set; }
        public double IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Writes both position fields directly, so no undo entry is recorded and only Margin is
        /// raised; bindings on CanvasLeft or CanvasTop do not refresh.
        /// </summary>
        public void SetMargin(double leftnew, double topnew)
        {
            this.canvasLeft = leftnew;
            this.canvasTop = topnew;
            this.RaisePropertyChanged("Margin");
        }
        public Visibility GroupVisibility
        {
            get
            {
                return this.groupVisibility;
            }
            set
            {
                this.groupVisibility = value;
                this.RaisePropertyChanged("GroupVisibility");
            }
        }
        /// <summary>
        /// Starts Collapsed, unlike the other Visibility fields, which default to Visible.
        /// </summary>
        public Visibility ingroupVisibility = Visibility.Collapsed;
        public Visibility InGroupVisibility
        {
            get
            {
                return this.ingroupVisibility;
            }
            set
            {
                this.ingroupVisibility = value;
                this.RaisePropertyChanged("InGroupVisibility");
            }
        }
        /// <summary>
        /// Raw size used by most calculations in this class; a new layer is 55×16. The Width and
        /// Height getters clamp to at least 1, but these fields can still hold 0 or NaN.
        /// </summary>
        internal double width = 55.0, height = 16.0;
        /// <summary>
        /// Tests the raw fields, so a layer can be empty here while Width and Height still read as
        /// 1.
        /// </summary>
        public virtual bool IsEmpty()
        {
            return this.width == 0d || this.height == 0d || System.Double.IsNaN(this.width) || System.Double.IsNaN(this.height);
        }
        [DataMember]
        public virtual double Width
        {
            get
            {
                return this.width < 1 ? 1 : this.width;
            }
            set
            {
                if (value < 1) value = 1;
                if (this.width != value&&value<=30000)
                {
                    this.width = value;
                    this.RaisePropertyChanged("Width");
                    this.RaisePropertyChanged("ClipRect");
                    this.RaisePropertyChanged("ClipRect1");
                    this.RaisePropertyChanged("Mask");
                    this.RaisePropertyChanged("MaskImageBrush");
                    RaiseEffectsPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The base class reports Collapsed and ignores assignments.
        /// </summary>
        public virtual Visibility CilpVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
            set
            {
            }
        }

        /// <summary>
        /// Counts the star effect, but not masks or flips.
        /// </summary>
        public virtual bool HasEffect()
        {
            return this.showBlured || this.showBrushOnEffect || this.showOutLighter || this.ShowShadowed || this.isStar;
        }
        /// <summary>
        /// Raises every effect getter and its preview variant, plus names used by subclasses such
        /// as ShowTextStroke and the Border* effects; raising a name no binding uses has no effect.
        /// </summary>
        public virtual void RaiseEffectsPropertyChanged()
        {
            this.RaisePropertyChanged("ShadowEffect");
            RaisePropertyChanged("ShadowEffect1");
            this.RaisePropertyChanged("BrushOnEffect");
            RaisePropertyChanged("BrushOnEffect1");
            this.RaisePropertyChanged("OutLighterEffect");
            RaisePropertyChanged("OutLighterEffect1");
            this.RaisePropertyChanged("BlurEffect");
            RaisePropertyChanged("BlurEffect1");
            this.RaisePropertyChanged("BlurEffect1");
            RaisePropertyChanged("ShowTextStroke");

            RaisePropertyChanged("IsVisibleInPaper");
            RaisePropertyChanged("BorderShadowEffect");
            RaisePropertyChanged("BorderShadowEffect1");
            RaisePropertyChanged("BorderInnerEffect");
            RaisePropertyChanged("BorderInnerEffect1");

            RaisePropertyChanged("BorderEffect");
            RaisePropertyChanged("BorderEffect1");
        }
        [DataMember]
        public virtual double Height
        {
            get
            {
                return this.height < 1 ? 1 : this.height;
            }
            set
            {
                if (value < 1) value = 1;
                if (this.height != value&&value<=30000)
                {
                    this.height = value;
                    this.RaisePropertyChanged("Height");
                    this.RaisePropertyChanged("ClipRect");
                    this.RaisePropertyChanged("ClipRect1");
                    this.RaisePropertyChanged("Mask");
                    this.RaisePropertyChanged("MaskImageBrush");
                    RaiseEffectsPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Pads getRect by 20 on each side when shadow, glow or blur is on, then adds 2 to the size
        /// and moves the origin up-left by the border. With getRect (0,0,100,50), a shadow and
        /// border 2: (−20,−20,140,90), then 142×92, then origin (−22,−22).
        /// </summary>
        public Rect getRectAdd2()
        {
            Rect rect = getRect();
            if (NeedExpandSize)
            {
                rect.X -= 20;
                rect.Y -= 20;
                rect.Width += 40;
                rect.Height += 40;
            }
            rect.Width += 2;
            rect.Height += 2;
            rect.X -= borderThickness;
            rect.Y -= borderThickness;
            return rect;
        }
        /// <summary>
        /// Takes the four corners of the box around the layer, widened by the border on every side,
        /// and lets Helps.TransformRect turn them about the centre with the 3D rotation, angle and
        /// skew. Unlike getRect, no effect spread is added.
        /// </summary>
        public Rect getContentRect()
        {
            double AdditionalWidth = 0;
            double AdditionalHeight = 0;
            double LittleAdditionalWidth = 0;
            double LittleAdditionalHeight = 0;
            Point LeftTop = new Point(-borderThickness - AdditionalWidth, -borderThickness - AdditionalHeight);
            Point RightTop = new Point(width + borderThickness + LittleAdditionalWidth, -borderThickness - AdditionalHeight);
            Point RightBottom = new Point(width + borderThickness + LittleAdditionalWidth, height + borderThickness + LittleAdditionalHeight);
            Point LeftBottom = new Point(-borderThickness - AdditionalWidth, height + borderThickness + LittleAdditionalHeight);
            Point[] p = { LeftTop, RightTop, RightBottom, LeftBottom };
            Rect rect2 = Helps.TransformRect(new Point(width / 2, height / 2), p,
                                            this.RotateX, this.RotateY, this.RotateAngle,
                                            this.SkewX, this.SkewY);
            return rect2;
        }
        /// <summary>
        /// Area of the effect-inclusive bounding box from getRect.
        /// </summary>
        public double GetRectSize()
        {
            var rect = getRect();
            return rect.Width * rect.Height;
        }
        /// <summary>
        /// Starts from the transformed border box like getContentRect, then enlarges it by the
        /// spread of each active effect. Shadow, blur and glow radii are each capped at 40 before
        /// use.
        /// </summary>
        public Rect getRect()
        {
            double AdditionalWidth = 0;
            double AdditionalHeight = 0;
            double LittleAdditionalWidth = 0;
            double LittleAdditionalHeight = 0;
            Point LeftTop = new Point(-borderThickness - AdditionalWidth, -borderThickness - AdditionalHeight);

            Point RightTop = new Point(width + borderThickness + LittleAdditionalWidth, -borderThickness - AdditionalHeight);
            Point RightBottom = new Point(width + borderThickness + LittleAdditionalWidth, height + borderThickness + LittleAdditionalHeight);
            Point LeftBottom = new Point(-borderThickness - AdditionalWidth, height + borderThickness + LittleAdditionalHeight);
            Point[] p = { LeftTop, RightTop, RightBottom, LeftBottom };
            Rect rect2 = Helps.TransformRect(new Point(width / 2, height / 2), p,
                                            this.RotateX, this.RotateY, this.RotateAngle,
                                            this.SkewX, this.SkewY);
            Point offsetPoint = new Point(0, 0);
            if (shadowEffectData != null && showShadowed)
            {
                // Direction is in degrees and the screen's y axis points down, hence the minus on
                // Y: depth 10 at 315° gives an offset of about (7.07, 7.07).
                double angle = shadowEffectData.Direction * Math.PI / 180;
                offsetPoint.X = shadowEffectData.ShadowDepth * Math.Cos(angle);
                offsetPoint.Y = -shadowEffectData.ShadowDepth * Math.Sin(angle);
            }
            Rect temprect3 = new Rect(0, 0, 0, 0);
            if (showShadowed && shadowEffectData != null)
            {
                // A Rect built from two points takes their minimum and maximum; offset (7.07,
                // 7.07) with blur 5 gives (0, 0, 17.07, 17.07), so the box widens only to the
                // right and downward.
                double blurradis = Math.Min(40, shadowEffectData.BlurRadius);
                temprect3 = new Rect(new Point(Math.Min(0, offsetPoint.X - blurradis), Math.Min(0, offsetPoint.Y - blurradis)),
                                    new Point(Math.Abs(offsetPoint.X) + blurradis * 2, Math.Abs(offsetPoint.Y) + blurradis * 2));
            }
            if (showBlured && blurData != null)
            {
                // Blur adds its capped radius on all four sides: radius 10 moves the origin by −10
                // and adds 20 to each side length.
                double blurradis = Math.Min(40, blurData.Radius);
                temprect3.X -= blurradis;
                temprect3.Y -= blurradis;
                temprect3.Width += blurradis * 2;
                temprect3.Height += blurradis * 2;
            }
            if (showOutLighter && this.outLighterEffectData != null)
            {
                double blurradis = Math.Min(40, outLighterEffectData.BlurRadius);
                temprect3.X -= blurradis;
                temprect3.Y -= blurradis;
                temprect3.Width += blurradis * 2;
                temprect3.Height += blurradis * 2;
            }
            // Only negative origins shift the box; positive spread only grows its size.
            if (temprect3.Width != 0 || temprect3.Height != 0)
            {
                rect2.X += Math.Min(0, temprect3.X);
                rect2.Y += Math.Min(0, temprect3.Y);
                rect2.Width += temprect3.Width;
                rect2.Height += temprect3.Height;
            }
            return rect2;
        }
        /// <summary>
        /// Horizontal extra size: twice the border plus the horizontal part of the shadow offset.
        /// Border 2 with a depth-10 shadow at 0° gives 4 + 10 = 14.
        /// </summary>
        public double adjustWidth
        {
            get
            {
                double borderwidth = 2 * borderThickness;
                if (shadowEffectData != null && showShadowed)
                {
                    double angle = shadowEffectData.Direction * Math.PI / 180;
                    borderwidth += Math.Abs(shadowEffectData.ShadowDepth * Math.Cos(angle));
                }
                return borderwidth;
            }
        }
        /// <summary>
        /// Vertical counterpart using the sine of the shadow direction; the same example gives 4 +
        /// 0 = 4.
        /// </summary>
        public double adjustHeight
        {
            get
            {
                double borderheight = 2 * borderThickness;
                if (shadowEffectData != null && showShadowed)
                {
                    double angle = shadowEffectData.Direction * Math.PI / 180;
                    borderheight += Math.Abs(shadowEffectData.ShadowDepth * Math.Sin(angle));
                }
                return borderheight;
            }
        }
        /// <summary>
        /// Builds the skewed box around the origin with y up, where each corner shifts by half of
        /// tan(skew) times the other container side. The rotation step uses angle 0, so it changes
        /// nothing, and min and max give the bounds. These are moved back by half the size and 2 is
        /// added on the right and bottom: 100×50 with no skew gives (0,0)-(102,52).
        /// </summary>
        private Rect GetUnRotateAngleRect()
        {
            double AdditionalWidth = adjustWidth;
            double AdditionalHeight = adjustHeight;
            double w = (Width + AdditionalWidth);
            double h = (Height + AdditionalHeight);
            double skewx = SkewX * Math.PI / 180;
            double skewy = SkewY * Math.PI / 180;
            // With SkewX 45° (tan 1) and a container height of 50, the x values spread by ±25, so
            // a 100-wide box runs from −25 to 125 after the shift.
            Point LeftTop = new Point(-w / 2 - ContainerHeight * Math.Tan(skewx) / 2, h / 2 + ContainerWidth * Math.Tan(skewy) / 2);
            Point RightTop = new Point(w / 2 - ContainerHeight * Math.Tan(skewx) / 2, h / 2 - ContainerWidth * Math.Tan(skewy) / 2);
            Point RightBottom = new Point(w / 2 + ContainerHeight * Math.Tan(skewx) / 2, -h / 2 - ContainerWidth * Math.Tan(skewy) / 2);
            Point LeftBottom = new Point(-w / 2 + ContainerHeight * Math.Tan(skewx) / 2, -h / 2 + ContainerWidth * Math.Tan(skewy) / 2);
            Point[] ps = new Point[] { LeftTop, RightTop, RightBottom, LeftBottom };
            Point LeftTop_ = new Point(Double.MaxValue, Double.MaxValue);
            Point RightBottom_ = new Point(-Double.MaxValue, -Double.MaxValue);
            double angle = 0;
            int i = 0;
            foreach (Point item in ps)
            {
                double x1 = item.X * Math.Cos(angle) + item.Y * Math.Sin(angle);
                double y1 = -item.X * Math.Sin(angle) + item.Y * Math.Cos(angle);
                LeftTop_.Y = Math.Min(y1, LeftTop_.Y);
                RightBottom_.Y = Math.Max(y1, RightBottom_.Y);
                LeftTop_.X = Math.Min(x1, LeftTop_.X);
                RightBottom_.X = Math.Max(x1, RightBottom_.X);
                i++;
            }
            LeftTop_.Y += h / 2;
            RightBottom_.Y += h / 2;
            LeftTop_.X += w / 2;
            RightBottom_.X += w / 2;
            RightBottom_.X += 2;
            RightBottom_.Y += 2;
            return new Rect(LeftTop_, RightBottom_);
        }
        /// <summary>
        /// Extends the unrotated box toward the shadow: a leftward horizontal component moves X
        /// left, and an upward one moves Y up. Depth 10 at 90° moves Y by −10; at 0° nothing moves,
        /// since the shadow points right.
        /// </summary>
        public Rect getunrotateRectAdd2()
        {
            Rect rect1 = GetUnRotateAngleRect();
            if (shadowEffectData != null && showShadowed)
            {
                double angle = shadowEffectData.Direction * Math.PI / 180;
                rect1.X += Math.Min(shadowEffectData.ShadowDepth * Math.Cos(angle), 0);
                rect1.Y -= Math.Max(shadowEffectData.ShadowDepth * Math.Sin(angle), 0);
            }
            return rect1;
        }
        /// <summary>
        /// Canvas-space left edge of the unrotated box. The setter inverts the getter: with rect.X
        /// −25, a canvasLeft of 100 reads as 75, and writing 75 sets CanvasLeft back to 100.
        /// </summary>
        public double ActualUnrotateCanvaLeft
        {
            get
            {
                Rect rect = GetUnRotateAngleRect();
                return this.canvasLeft + rect.X;
            }
            set
            {
                Rect rect = GetUnRotateAngleRect();
                this.CanvasLeft = value - rect.X;
            }
        }
        /// <summary>
        /// Vertical counterpart of ActualUnrotateCanvaLeft.
        /// </summary>
        public double ActualUnrotateCanvaTop
        {
            get
            {
                Rect rect = GetUnRotateAngleRect();
                return this.canvasTop + rect.Y;
            }
            set
            {
                Rect rect = GetUnRotateAngleRect();
                this.CanvasTop = value - rect.Y;
            }
        }

        /// <summary>
        /// Same read/invert pattern as the unrotated variant, but using the effect-inclusive
        /// getRect.
        /// </summary>
        public double ActualCanvaLeft
        {
            get
            {
                Rect rect = getRect();
                return this.canvasLeft + rect.X;
            }
            set
            {
                Rect rect = getRect();
                this.CanvasLeft = value - rect.X;
            }
        }
        public double ActualCanvaTop
        {
            get
            {
                Rect rect = getRect();
                return this.canvasTop + rect.Y;
            }
            set
            {
                Rect rect = getRect();
                this.CanvasTop = value - rect.Y;
            }
        }
        /// <summary>
        /// True when any effect that spreads beyond the layer is on; getRectAdd2 uses it to pad by
        /// 20.
        /// </summary>
        public bool NeedExpandSize
        {
            get
            {
                return showShadowed || showOutLighter || showBlured;
            }
        }
        /// <summary>
        /// Raw width plus the border and horizontal shadow extra from adjustWidth.
        /// </summary>
        public double ContainerWidth
        {
            get
            {
                return width + adjustWidth;
            }
        }
        public double ContainerHeight
        {
            get
            {
                return height +adjustHeight;
            }
        }
        /// <summary>
        /// Skew is stored in degrees; GetUnRotateAngleRect converts it to radians.
        /// </summary>
        [DataMember]
        public double SkewX
        {
            get
            {
                return this.skewX;
            }
            set
            {
                if (this.skewX == value) return;
                UndoableViewModelBase<ContainerBase>.AddUndo(this, "SkewX", skewX, value);
                this.skewX = value;
                this.RaisePropertyChanged("SkewX");
            }
        }
        [DataMember]
        public double SkewY
        {
            get
            {
                return this.skewY;
            }
            set
            {
                if (this.skewY == value) return;
                UndoableViewModelBase<ContainerBase>.AddUndo(this, "SkewY", skewY, value);
                this.skewY = value;
                this.RaisePropertyChanged("SkewY");
            }
        }
        [DataMember]
        public double RotateX
        {
            get
            {
                if (Width>2000 || Height>2000)
                    return 0;
                return this.rotateX;
            }
            set
            {
                if (this.rotateX == value) return;
                UndoableViewModelBase<ContainerBase>.AddUndo(this, "RotateX", rotateX, value);
                this.rotateX = value;
                this.RaisePropertyChanged("RotateX");
            }
        }
        [DataMember]
        public double RotateY
        {
            get
            {
                if (Width > 2000 || Height > 2000)
                    return 0;
                return this.rotateY;
            }
            set
            {
                if (this.rotateY == value) return;
                UndoableViewModelBase<ContainerBase>.AddUndo(this, "RotateY", rotateY, value);
                this.rotateY = value;
                this.RaisePropertyChanged("RotateY");
            }
        }
        /// <summary>
        /// Plain auto-properties without DataMember, so not serialized and not observable.
        /// </summary>
        public double BGImageWidth
        {
            get;
            set;
        }
        public double BGImageHeight
        {
            get;
            set;
        }
        public virtual System.Nullable<bool> DialogResult { get; set; }


        public virtual void EndEdit(object returnResult, System.Windows.Rect rect, bool reinit = false)
        {

        }
        
        /// <summary>
        /// Uniform Thickness built from BorderThickness on each read.
        /// </summary>
        public virtual Thickness BorderThick
        {
            get
            {
                return new Thickness(BorderThickness);
            }
        }
        /// <summary>
        /// Reads and writes the static brush shared by every layer.
        /// </summary>
        public CustomerBrush ReleaseBrush
        {
            get { return releaseBrush; }
            set { releaseBrush = value; }
        }
        Visibility showBeforeMediaSave;
        [IgnoreDataMember]
        public Visibility ShowBeforeMediaSave
        {
            get { return showBeforeMediaSave; }
            set { showBeforeMediaSave = value; RaisePropertyChanged("ShowBeforeMediaSave"); }
        }

        /// <summary>
        /// The animation style and speed lists pass through to MyAnimations; their setters discard
        /// any value assigned.
        /// </summary>
        [IgnoreDataMember]
        public List<MyAnimationStyle> StartAnimationStyles
        {
            get
            {
                return MyAnimations.StartAnimationStyles;
            }
            set
            {

            }
        }
        [IgnoreDataMember]
        public List<MyAnimationStyle> EndAnimationStyles
        {
            get
            {
                return MyAnimations.EndAnimationStyles;
            }
            set
            {

            }
        }
        [IgnoreDataMember]
        public List<AnimationSpeed> AnimationSpeeds
        {
            get
            {
                return MyAnimations.AnimationSpeeds;
            }
            set
            {

            }
        }
        [IgnoreDataMember]
        public List<AnimationSpeed> SetptsSpeeds
        {
            get
            {
                return MyAnimations.SetptsSpeeds;
            }
            set
            {

            }
        }

        [IgnoreDataMember]
        public virtual Visibility Animationable
        {
            get
            {
                return Visibility.Visible;
            }
            set
            {
            }
        }
        /// <summary>
        /// True when GetCalCuteDuration is non-zero; that call can also lower
        /// StartAnimation.SkipTime for a ParentStart end animation.
        /// </summary>
        public virtual bool HasSetAnimationLayer(bool withchild)
        {
            if(GetCalCuteDuration(withchild)==0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Counts every entry, start and end included, and needs a non-null list, since Animations
        /// does not create one.
        /// </summary>
        public bool HasAnimationLayer()
        {
            return Animations.Any(p => p.HasAnimation());
        }
        /// <summary>
        /// The base allows deletion only when the combined IsVisible is Collapsed.
        /// </summary>
        public virtual bool CanDeletedLayer(bool withchild)
        {
            if (IsVisible == Visibility.Collapsed)
                return true;
            return false;
        }

        /// <summary>
        /// Sums the start skip and play length, the end play length and each middle animation's
        /// skip plus play; SelfPlayed also adds the end skip. Start skip 1 and play 2, one middle
        /// (0.5, 1) and end play 1 give 5.5. ParentStart replaces the total with StopTime plus the
        /// end play: StopTime 4 gives 5, and a start skip of 4 or more is lowered to 3. The base
        /// result does not depend on withchild.
        /// </summary>
        public virtual double GetCalCuteDuration(bool withchild)
        {
            double duration = StartAnimation.SkipTime;
            duration += StartAnimation.GetPlayTimeLong();
            duration += EndAnimation.GetPlayTimeLong();
            foreach (var item in AfterStartAnimations)
            {
                duration += item.SkipTime + item.PlayTime;
            }
            if (EndAnimation.StartCondition == StartConditionEnum.SelfPlayed)
                duration += EndAnimation.SkipTime;
            else if (EndAnimation.StartCondition == StartConditionEnum.ParentStart)
            {
                duration = EndAnimation.StopTime + EndAnimation.GetPlayTimeLong();
                if (StartAnimation.SkipTime >= EndAnimation.StopTime)
                    StartAnimation.SkipTime = EndAnimation.StopTime - 1;
            }
            return duration;
        }
        /// <summary>
        /// Same sum as GetCalCuteDuration without the end animation or its start-condition rules,
        /// and without changing any animation.
        /// </summary>
        public virtual double GetCalCuteDurationWithoutend()
        {
            double duration = StartAnimation.SkipTime;
            duration += StartAnimation.GetPlayTimeLong();
            foreach (var item in AfterStartAnimations)
            {
                duration += item.SkipTime + item.PlayTime;
            }
            return duration;
        }
        /// <summary>
        /// The base layer shows no media controls and no all-picture check box.
        /// </summary>
        public virtual Visibility DisplayMedia
        {
            get
            {
                return Visibility.Collapsed;
            }
        }
        public virtual bool ShowAllPictureCheckBox
        {
            get
            {
                return false;
            }
        }
        [DataMember]
        public virtual bool IsAllPictureShow { get; set; }
        [DataMember]
        public bool IsReplayChild { get; set; }
        /// <summary>
        /// Invariant: index 0 holds the start LayerStartAndEndAnimation, the last index holds the
        /// end one, and other animations sit between them.
        /// </summary>
        private List<AnimationBase> animations;
        [DataMember]
        public virtual List<AnimationBase> Animations{
            get
            {
                return animations;
            }
            set{
                animations = value;
                this.RaisePropertyChanged("Animations");
            }
         }
        [IgnoreDataMember]
        public LayerStartAndEndAnimation StartAnimation
        {
            get
            {
                init_Animation();
                return (animations.First() as LayerStartAndEndAnimation);
            }
        }
        [IgnoreDataMember]
        public IEnumerable<AnimationBase> AfterStartAnimations
        {
            get
            {
                return animations.Where(p => p.GetType() != typeof(LayerStartAndEndAnimation));
            }
        }
        [IgnoreDataMember]
        public LayerStartAndEndAnimation EndAnimation
        {
            get
            {
                return (animations.Last() as LayerStartAndEndAnimation);
            }
        }
        private ICommand addAnimationCommand;
        /// <summary>
        /// Lazily created command invoking the virtual addAnimation.
        /// </summary>
        public ICommand AddAnimationCommand
        {
            get
            {
                if (this.addAnimationCommand == null)
                {
                    this.addAnimationCommand = new ExcuteCommand(new Action(addAnimation));
                }
                return this.addAnimationCommand;
            }
        }
        /// <summary>
        /// Inserts a MoveAnimation just before the end entry, so [start, end] becomes [start, move,
        /// end]. The list is changed in place, so only AfterStartAnimations is raised, and it must
        /// hold at least one entry.
        /// </summary>
        internal virtual void addAnimation()
        {
            Model.Animation.MoveAnimation am = new Model.Animation.MoveAnimation(.5);
            this.Animations.Insert(Animations.Count-1, am);
            this.RaisePropertyChanged("AfterStartAnimations");
        }
        /// <summary>
        /// Removes the given instance by equality; callers pass middle animations, since removing
        /// the start or end entry breaks the list invariant.
        /// </summary>
        internal void RemoveAnimation(Model.Animation.AnimationBase ma)
        {
            this.Animations.Remove(ma);
            this.RaisePropertyChanged("AfterStartAnimations");
        }
        public bool IsInUndolist
        {
            get;
            set;
        }
        public TypeBrush oldTypeBrush
        {
            set;get;
        }
        /// <summary>
        /// Turns off effects once the scaled area reaches 9,000,000: 3000×2000 at 1.5 gives
        /// 4500×3000 = 13.5M, so effects go off. A smaller area leaves the flag as it is, and no
        /// shown code turns effects back on.
        /// </summary>
        internal virtual void UnabledPixelShader(double scalewidth,double scalheight)
        {
            if (this.width * scalewidth * this.height * scalheight >= 9000000)
            {
                this.isunabledeffect = true;
                RaiseEffectsPropertyChanged();
            }
        }
        bool isunabledeffect;

        #region dispose
        [DataMember]
        public string Base64 { get; set; }
        private bool _isDisposed = false;
        /// <summary>
        /// Runs its cleanup once. Brushes are disposed and then cleared through their properties,
        /// which raises Fill and BorderBrush. Each effect's change handler is detached, and its
        /// cache, switch and data are cleared through fields, with no undo and no events. The mask
        /// brush is cleared through its setter.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (fill != null)
                    {
                        fill.Dispose();
                    }
                    this.Fill = null;
                    if (borderBrush != null)
                    {
                        borderBrush.Dispose();
                    }
                    this.BorderBrush = null;
                    if (brushOnBrush != null)
                    {
                        // Removing a new delegate works because delegates compare equal when
                        // target and method match.
                        brushOnBrush.PropertyChanged -= new PropertyChangedEventHandler(brushOnBrush_PropertyChanged);
                        brushOnEffect = null;
                        showBrushOnEffect = false;
                        brushOnBrush = null;
                        
                    }
                    if (blurData != null)
                    {
                        blurData.PropertyChanged -= new PropertyChangedEventHandler(blurData_PropertyChanged);
                        blueEffect = null;
                        showBlured = false;
                        blurData = null;
                    }
                    if (outLighterEffectData != null)
                    {
                        outLighterEffectData.PropertyChanged -= new PropertyChangedEventHandler(outLighterEffectData_PropertyChanged);
                        outLighterEffect = null;
                        showOutLighter = false;
                        outLighterEffectData = null;
                    }
                    if (shadowEffectData != null)
                    {
                        shadowEffectData.PropertyChanged -= new PropertyChangedEventHandler(shadowEffectData_PropertyChanged);
                        showShadowed = false;
                        shadowEffect = null;
                        shadowEffectData = null;
                    }
                    resetSizeCommand = null;
                    addAnimationCommand = null;
                    setStyleCommand = null;
                    this.MaskImageBrush = null;
                }

            }
            // Marks the object disposed even when disposing is false, so a later Dispose(true)
            // does nothing.
            _isDisposed = true;
        }
        /// <summary>
        /// Public entry that runs the full cleanup path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

 
        #endregion


        /// <summary>
        /// Can only turn paper visibility on; a layer outside the paper keeps its current value,
        /// unlike MakeEffectVisible, which also sets Collapsed.
        /// </summary>
        internal virtual void UpdateIsVisibleInPaper(double paperwidth, double paperheight)
        {
            if (Helps.IsCrossWithPaper(paperwidth,paperheight,this))
            {
                IsVisibleInPaper = Visibility.Visible;
            }
        }
        #region internal setting          
        /// <summary>
        /// The getters return the nullable field as is, null included; the setters always raise
        /// through RaisePropertyChange.
        /// </summary>
        public double? PaperWidth
        {
            get
            {
                if (paperWidth == null)
                {
                    return null;
                }
                return paperWidth;
            }
            set
            {
                paperWidth = value;
                this.RaisePropertyChange("PaperWidth");
            }
        }
        public double? PaperHeight
        {
            get
            {
                if (paperHeight == null)
                {
                    return null;
                }
                return paperHeight;
            }
            set
            {
                paperHeight = value;
                this.RaisePropertyChange("PaperHeight");
            }
        }
        private double? paperWidth = null;
        private double? paperHeight = null;
        /// <summary>
        /// Starts as a zero rect at the origin; PaperClip1 yields a geometry only once its width is
        /// non-zero.
        /// </summary>
        public System.Windows.Rect paperClip = new Rect();
        public System.Windows.Rect PaperClip
        {
            get
            {
                    return paperClip;
            }
            set
            {
                paperClip = value;
                this.RaisePropertyChange("PaperClip");
                this.RaisePropertyChange("PaperClip1");
            }
        }
        /// <summary>
        /// Builds a new RectangleGeometry on each read while a clip is set, otherwise null, so no
        /// clip is applied.
        /// </summary>
        public System.Windows.Media.RectangleGeometry PaperClip1
        {
            get
            {
                if (paperClip.Width != 0)
                {
                    return new System.Windows.Media.RectangleGeometry() { Rect = PaperClip };
                }
                return null;
            }
        }
        #endregion

        /// <summary>How the layer is placed for lace filling; None unless the design says otherwise.</summary>
        [DataMember(EmitDefaultValue = false)]
        public ContainerCellLaceExtent CellLaceExtent { get; set; }
        /// <summary>How the layer is turned when drawn first on top of its page; 0 leaves it as it stands.</summary>
        [DataMember(EmitDefaultValue = false)]
        public int TopFirstTransType { get; set; }
        /// <summary>Whether the layer is filled with lace at export.</summary>
        [DataMember(EmitDefaultValue = false)]
        public bool EnExecuteFillLace { get; set; }
        /// <summary>The layer's drawing kind and corner kind; a PDF export keeps canvas-placed layers turned for kind 4 or corners 2 and 5.</summary>
        [DataMember(EmitDefaultValue = false)]
        public int kanDraw { get; set; }
        /// <summary>
        /// With EmitDefaultValue false, a value of 0 is left out when writing and reads back as 0
        /// when absent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int roundType { get; set; }
        /// <summary>The layer's description text and background text; a PDF export clears them for a page's only canvas-placed text.</summary>
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }
        /// <summary>
        /// Same rule for strings: a null value is not written and stays null on read.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Background { get; set; }
    }
}
