/*
 * Wraps one media resource as a bindable, undoable brush value: it keeps the resource id, display
 * size, pan offsets, clip range and volume, and turns the id into a MediaResource through
 * MainPage.viewModel.GetMedia only when needed. The ImageFrom getter does that lookup and caches
 * the result in imageFrom. It substitutes the null-media default for "nullmedia" and an
 * "unfoundmedia" resource when the lookup yields no usable image. MyImageBrush builds or updates
 * one cached ImageBrush from that resource, shifted by the negated pan values. Commands are
 * created on first access, and most of them forward to MainPage.viewModel, passing this instance.
 */
using ValriLia.Model.Animation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ImageTools;
using ImageTools.Controls;
using ImageTools.IO;
using ImageTools.IO.Gif;
using System.Windows.Input;

namespace ValriLia
{
    [System.Runtime.Serialization.DataContract()]
    public class MediaBrushValue : UndoableViewModelBase<MediaBrushValue>
    {
        MediaBrushValue()
        {
        }
        /// <summary>
        /// Starts at 200×200 with no resource resolved yet; ImageFrom looks up imagename on its
        /// first read. Fields are written directly, so no change notifications are raised here.
        /// </summary>
        public MediaBrushValue(String imagename, bool isBorder = false)
        {
            this.width = 200;
            this.height = 200;
            this.isborder = isBorder;
            this.ImageBrushUrl = imagename;
        }
        /// <summary>
        /// Size and duration come from the resource. The clip fields are written directly, so the
        /// start/end clamping in their setters does not run and the range is the full 0 to
        /// Duration. DisplayV goes through its property and raises DisplayV and MyImageBrush, while
        /// displayA is set silently.
        /// </summary>
        public MediaBrushValue(MediaResource tu)
        {
            this.width = tu.Width;
            this.height = tu.Height;
            if (tu.HasA)
            {
                displayA = true;
            }
            if (tu.HasV)
            {
                DisplayV = true;
            }
            this.clipEndTime = tu.Duration;
            this.clipStartTime = 0;
            this.ImageBrushUrl = tu.ID;
            this.volume = 1;
        }

        /// <summary>
        /// Returns the resolved resource. This may be the null-media default or the unfound
        /// placeholder rather than a resource whose ID equals ImageBrushUrl.
        /// </summary>
        public MediaResource GetMedia()
        {
            return this.ImageFrom;
        }

        #region Fields
        ICommand changeCommand;
        ICommand changeMusicCommand;
        ICommand changeToNullCommand;
        ICommand changeToCommand;
        ICommand playCommand;
        ICommand cutCommand;
        ICommand editCommand;
        /// <summary>
        /// These defaults only survive the private constructor; both public constructors overwrite
        /// width and height.
        /// </summary>
        double width = 100;
        double height = 100;
        string imageBrushUrl;
        /// <summary>
        /// Cache filled by the ImageFrom getter; every read compares it with ImageBrushUrl to
        /// decide whether to look the id up again.
        /// </summary>
        MediaResource imageFrom;
        double tranX;
        double tranY;
        int tileY = 2;
        int tileX = 2;
        ScaleTransform scaletran;
        TranslateTransform tran;
        /// <summary>
        /// Created by the fallback path of SetImageBrush and reused on later calls.
        /// </summary>
        ImageBrush myImageBrush;
        bool isborder;
        bool displayV = false;
        bool displayA = false;
        double clipStartTime = 0;
        double clipEndTime = 0;
        double volume = 1;
        #endregion

        #region Properties

        #endregion
        /// <summary>
        /// Each command property builds its command on first access and returns that same instance
        /// afterwards. This one hands the command parameter to ChangeImageBrush.
        /// </summary>
        public ICommand ChangeCommand
        {
            get
            {
                if (changeCommand == null)
                {
                    changeCommand = new ExcuteParaCommand(new Execute(ChangeImageBrush));
                }
                return changeCommand;
            }
        }

        public ICommand ChangeMusicCommand
        {
            get
            {
                if (changeMusicCommand == null)
                {
                    changeMusicCommand = new ExcuteParaCommand(new Execute(ChangeMusicBrush));
                }
                return changeMusicCommand;
            }
        }
        private void ChangeMusicBrush(object parameter)
        {
            MainPage.viewModel.ChangeMusic(this);
        }
        public ICommand ChangeToNullCommand
        {
            get
            {
                if (changeToNullCommand == null)
                {
                    changeToNullCommand = new ExcuteParaCommand(new Execute(this.changeToNull));
                }
                return changeToNullCommand;
            }
        }
        /// <summary>
        /// Switches this value to the shared null-media resource through ChangeImage, so size, pan
        /// and clip range are reset as well.
        /// </summary>
        private void changeToNull(object parameter)
        {
            this.ChangeImage(GlobalConfig.MediaNullDefault);
        }
        public ICommand ChangeToCommand
        {
            get
            {
                if (changeToCommand == null)
                {
                    changeToCommand = new ExcuteParaCommand(new Execute(ChangeToImageBrush));
                }
                return changeToCommand;
            }
        }

        private void ChangeToImageBrush(object parameter)
        {
            MainPage.viewModel.ChangeToImage();
        }

        public ICommand PlayCommand
        {
            get
            {
                if (playCommand == null)
                {
                    playCommand = new ExcuteParaCommand(new Execute(this.playmedia));
                }
                return playCommand;
            }
        }
        /// <summary>
        /// Builds the file path by replacing ".png" in the id with the resource's Ext, inside the
        /// "MediaResource" folder given by LoadUtils.MakeFilePath, then asks the shell to open it.
        /// For example, id "a1.png" becomes "a1" followed by Ext.
        /// </summary>
        void playmedia(object parameter)
        {
            String mediapath = LoadUtils.MakeFilePath("MediaResource", imageBrushUrl.Replace(".png", this.ImageFrom.Ext));
            // The path is wrapped in double quotes in the command, so a quote inside it would end
            // that argument early; such paths are skipped without any message.
            if (mediapath.IndexOf('"') >= 0)
            {
                return;
            }
            // The empty "" is the window-title argument of start, so the quoted path after it is
            // taken as the target to open rather than as a title.
            Helps.ExcuteCommand("/c start \"\" \"" + mediapath + "\"");
        }

        public ICommand CutCommand
        {
            get
            {
                if (cutCommand == null)
                {
                    // Cut and Edit take no command parameter, so they use RelayCommand instead of
                    // ExcuteParaCommand.
                    cutCommand = new RelayCommand(this.cut);
                }
                return cutCommand;
            }
        }
        /// <summary>
        /// Does nothing for the home and unfound placeholders. It reads the imageFrom field rather
        /// than the ImageFrom property, so it relies on ImageFrom having been read at least once.
        /// </summary>
        private void cut()
        {
            if (this.imageFrom.ID == "homeMedia" || imageFrom.ID == "unfoundmedia")
            {
                return;
            }
            MainPage.viewModel.CutMedia(this);
        }

        public ICommand EditCommand
        {
            get
            {
                if (editCommand == null)
                {
                    editCommand = new RelayCommand(this.EidtImageBrush);
                }
                return editCommand;
            }
        }

        public void ChangeImageBrush(object isformat)
        {
            if (isformat == null)
            {
                isformat = false;
            }
            MainPage.viewModel.ChangeMedia(this);
        }
        public void EidtImageBrush()
        {
            MainPage.viewModel.EditMedia(this);
        }

        /// <summary>
        /// Points this value at another resource, resetting pan to zero and taking size,
        /// audio/video flags and clip range from it. Setters are used, so each change raises its
        /// own notification. Start is set before end: with an old end of 10 and a new duration of
        /// 4, start becomes 0 first and end 4 is then accepted.
        /// </summary>
        public void ChangeImage(MediaResource tu)
        {
            // A null resource shows an error message box and leaves every value unchanged.
            if (tu == null)
            {
                MessageBox.Show("替换失败");
                return;
            }
            this.TranX = 0.0;
            this.TranY = 0.0;
            this.Width = tu.Width;
            this.Height = tu.Height;
            this.DisplayA = tu.HasA;
            this.DisplayV = tu.HasV;
            this.ClipStartTime = 0;
            this.ClipEndTime = tu.Duration;
            this.ImageBrushUrl = tu.ID;

            // The ImageBrushUrl setter raises nothing, so these two notifications are what make
            // bindings re-read the new resource and brush.
            RaisePropertyChanged("ImageFrom");
            RaisePropertyChanged("MyImageBrush");

        }

        /// <summary>
        /// Unlike ChangeImage, size and pan are written to fields without notification. The audio
        /// and video flags stay on only if they were on before and the new resource has that track;
        /// for example, displayA false stays false even when tu.HasA is true.
        /// </summary>
        public void ReplaceImageByCut(MediaResource tu)
        {
            this.width = tu.Width;
            this.height = tu.Height;
            this.tranX = 0;
            this.tranY = 0;
            this.DisplayA = this.displayA && tu.HasA;
            this.DisplayV = this.displayV && tu.HasV;
            // End is set before start so a start beyond the old end is not clamped against it,
            // and again after it, since an old start at or past the new duration clamps the first
            // end to that start + 1.
            this.ClipEndTime = tu.Duration;
            this.ClipStartTime = 0;
            this.ClipEndTime = tu.Duration;
            this.ImageBrushUrl = tu.ID;

            RaisePropertyChanged("ImageFrom");
            RaisePropertyChanged("MyImageBrush");
        }


        [System.Runtime.Serialization.DataMember]
        public string ImageBrushUrl
        {
            get { return this.imageBrushUrl; }
            // Raises no change notification; code that changes the id raises ImageFrom and
            // MyImageBrush itself.
            set
            {
                if (imageBrushUrl != value)
                {
                    imageBrushUrl = value;
                }
            }
        }
        /// <summary>
        /// Adds one use to the resolved resource. When the cache is empty, reading ImageFrom
        /// performs the lookup and fills imageFrom before the increment.
        /// </summary>
        public void AddUser()
        {
            if (this.imageFrom != null)
            {
                imageFrom.UserCount += 1;
            }
            else
            {
                if (this.ImageFrom != null)
                {
                    imageFrom.UserCount += 1;
                }
            }
        }
        /// <summary>
        /// Every read may replace imageFrom. "nullmedia" maps to GlobalConfig.MediaNullDefault, and
        /// a cached resource with the current id is kept unless its Image is null or its width or
        /// height is 0. Otherwise the id is looked up with GetMedia(id, false) and accepted only
        /// with a non-null Image and non-zero size. Each failure, including a null lookup result,
        /// falls back to GetMedia("unfoundmedia", false).
        /// </summary>
        public MediaResource ImageFrom
        {
            get
            {
                if (this.ImageBrushUrl == "nullmedia")
                {
                    if (imageFrom != GlobalConfig.MediaNullDefault)
                    {
                        imageFrom = GlobalConfig.MediaNullDefault;
                    }
                    return this.imageFrom;
                }
                if (imageFrom != null)
                {
                    if (this.ImageBrushUrl == this.imageFrom.ID)
                    {
                        if (this.imageFrom.Image == null)
                        {
                            this.imageFrom = MainPage.viewModel.GetMedia("unfoundmedia", false);
                        }
                        else if (this.imageFrom.Width == 0 || this.imageFrom.Height == 0)
                        {
                            this.imageFrom = MainPage.viewModel.GetMedia("unfoundmedia", false);
                        }
                        return this.imageFrom;
                    }
                    else
                    {
                        // The id differs from the cached resource's ID, so it is looked up again
                        // with the same checks as the empty-cache branch below.
                        MediaResource temp = MainPage.viewModel.GetMedia(this.ImageBrushUrl, false);
                        if (temp != null)
                        {
                            if (temp.Image != null)
                            {
                                if (temp.Width != 0 && temp.Height != 0)
                                {
                                    this.imageFrom = temp;
                                    return this.imageFrom;
                                }
                                else
                                {
                                    this.imageFrom = MainPage.viewModel.GetMedia("unfoundmedia", false);
                                    return this.imageFrom;
                                }
                            }
                            else
                            {
                                this.imageFrom = MainPage.viewModel.GetMedia("unfoundmedia", false);
                                return this.imageFrom;
                            }
                        }
                        this.imageFrom = MainPage.viewModel.GetMedia("unfoundmedia", false);
                        return this.imageFrom;
                    }
                }
                else
                {
                    MediaResource temp = MainPage.viewModel.GetMedia(this.ImageBrushUrl, false);
                    if (temp != null)
                    {
                        if (temp.Image != null)
                        {
                            if (temp.Width != 0 && temp.Height != 0)
                            {
                                this.imageFrom = temp;
                                return this.imageFrom;
                            }
                            else
                            {
                                this.imageFrom = MainPage.viewModel.GetMedia("unfoundmedia", false);
                                return this.imageFrom;
                            }
                        }
                        else
                        {
                            this.imageFrom = MainPage.viewModel.GetMedia("unfoundmedia", false);
                            return this.imageFrom;
                        }
                    }
                    else
                    {
                        this.imageFrom = MainPage.viewModel.GetMedia("unfoundmedia", false);
                        return this.imageFrom;
                    }
                }
            }
        }

        /// <summary>
        /// Width and Height raise only MyImageBrush. When video is displayed, the MyImageBrush
        /// getter then raises Width and Height itself.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double Width
        {
            get { return this.width; }
            set
            {
                if (this.width != value)
                {
                    this.width = value;
                    RaisePropertyChanged("MyImageBrush");
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public double Height
        {
            get { return this.height; }
            set
            {
                if (this.height != value)
                {
                    this.height = value;
                    RaisePropertyChanged("MyImageBrush");
                }
            }
        }
        /// <summary>
        /// NaN compares unequal to every value, so a NaN always passes the check and is stored as
        /// 0. The pan values feed the brush's translate transform with their sign flipped.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double TranX
        {
            get { return this.tranX; }
            set
            {
                if (this.tranX != value)
                {
                    this.tranX = double.IsNaN(value) ? 0 : value;
                    RaisePropertyChanged("MyImageBrush");
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public double TranY
        {
            get { return this.tranY; }
            set
            {
                if (this.tranY != value)
                {
                    this.tranY = double.IsNaN(value) ? 0 : value;
                    RaisePropertyChanged("MyImageBrush");
                }
            }
        }

        /// <summary>
        /// Tile counts default to 2 and are stored and notified without any range check.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int TileY
        {
            get { return this.tileY; }
            set
            {
                if (tileY != value)
                {
                    tileY = value;
                    RaisePropertyChanged("TileY");
                }
            }
        }
        [System.Runtime.Serialization.DataMember]
        public int TileX
        {
            get { return this.tileX; }
            set
            {
                if (this.tileX != value)
                {
                    this.tileX = value;
                    RaisePropertyChanged("TileX");
                }
            }
        }
        /// <summary>
        /// Returns null while video display is off, so a value with no picture track shows nothing.
        /// Otherwise the brush is refreshed from the current resource and pan, then size and pan
        /// notifications are raised.
        /// </summary>
        public ImageBrush MyImageBrush
        {
            get
            {
                if (!this.displayV)
                {
                    return null;
                }
                else
                {
                    SetImageBrush();
                    RaisePropertyChanged("TranY");
                    RaisePropertyChanged("TranX");
                    RaisePropertyChanged("Height");
                    RaisePropertyChanged("Width");
                    return this.myImageBrush;
                }
            }
        }

        public void SetTextBrush()
        {
        }
        /// <summary>
        /// On the first call myImageBrush is null, so the assignment throws and the catch path
        /// builds the brush: unstretched, anchored top-left, with a translate transform. Any other
        /// exception in the try rebuilds it the same way. TranX 30 sets the transform X to -30,
        /// shifting the image left so content from x = 30 appears at the brush's left edge.
        /// </summary>
        public void SetImageBrush()
        {
            try
            {
                this.myImageBrush.ImageSource = this.ImageFrom.Image;

                this.tran.X = (-this.TranX);
                this.tran.Y = (-this.TranY);
            }
            catch
            {
                this.myImageBrush = new ImageBrush();
                this.tran = new TranslateTransform();
                this.myImageBrush.Stretch = Stretch.None;
                this.myImageBrush.AlignmentX = AlignmentX.Left;
                this.myImageBrush.AlignmentY = AlignmentY.Top;
                this.myImageBrush.Transform = this.tran;
                this.tran.X = (-this.TranX);
                this.tran.Y = (-this.TranY);
                this.myImageBrush.ImageSource = this.ImageFrom.Image;
            }
        }
        [System.Runtime.Serialization.DataMember()]
        public bool IsBorder
        {
            get { return this.isborder; }
            // Stored without raising a change notification.
            set { this.isborder = value; }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true when the source exceeds
        /// 12,000,000 pixels (1200*100*100). It is also true when the source exceeds 9,000,000
        /// pixels and the displayed area is under 0.8 of it. Example: a 4000×3000 source
        /// (12,000,000, not above the first limit) shown at 3000×2000 has a ratio of 0.5 and
        /// exceeds 9,000,000, so the result is true.
        /// </summary>
        internal bool IsFormatFirst()
        {
            if (this.ImageFrom.Width * this.ImageFrom.Height > 1200 * 100 * 100 || (this.Width * this.Height / (ImageFrom.Width * ImageFrom.Height)) < 0.8 && this.ImageFrom.Width * this.ImageFrom.Height > 900 * 100 * 100)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Also raises MyImageBrush, because the brush getter returns null while this is false.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public bool DisplayV
        {
            get { return this.displayV; }
            set { this.displayV = value; RaisePropertyChanged("DisplayV"); RaisePropertyChanged("MyImageBrush"); }
        }
        [System.Runtime.Serialization.DataMember()]
        public bool DisplayA
        {
            get { return this.displayA; }
            set { this.displayA = value; RaisePropertyChanged("DisplayA"); }
        }
        /// <summary>
        /// A start at or past the end is clamped to end - 1, so end 10 with value 12 gives 9. The
        /// preview image is reloaded only when the whole-second part of the start changes, a
        /// resource is cached and the id is non-empty. With end 20, moving from 9.2 to 9.8 reloads
        /// nothing, while 9.8 to 10.1 reloads.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public double ClipStartTime
        {
            get { return this.clipStartTime; }
            set
            {
                int oldStart = (int)clipStartTime;
                if (this.clipStartTime != value)
                {
                    if (value >= this.clipEndTime)
                    {
                        this.clipStartTime = this.clipEndTime - 1;
                    }
                    else
                    {
                        this.clipStartTime = value;
                    }
                    if ((int)this.clipStartTime != oldStart && this.imageFrom != null && this.imageBrushUrl != null && this.imageBrushUrl != "")
                    {
                        // Overwrites Image on the cached resource object with one loaded for the
                        // new start time, then asks bindings to rebuild the brush.
                        this.imageFrom.Image = LoadUtils.GetStorageMediaImage(this.imageBrushUrl, this.imageFrom.Ext, this.imageFrom.HasV, this.clipStartTime);
                        RaisePropertyChanged("MyImageBrush");
                    }
                    RaisePropertyChanged("ClipStartTime");
                }
            }
        }
        /// <summary>
        /// An end at or before the start becomes start + 1, so start 5 with value 3 gives 6.
        /// Changing the end reloads no image.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        public double ClipEndTime
        {
            get { return this.clipEndTime; }
            set
            {
                if (this.clipEndTime != value)
                {
                    if (value <= this.clipStartTime)
                    {
                        this.clipEndTime = this.clipStartTime + 1;
                    }
                    else
                    {
                        this.clipEndTime = value;
                    }
                    RaisePropertyChanged("ClipEndTime");
                }
            }
        }

        [System.Runtime.Serialization.DataMember()]
        public double Volume
        {
            get { return this.volume; }
            set
            {
                if (this.volume != value)
                {
                    this.volume = value;
                    RaisePropertyChanged("Volume");
                }
            }
        }
        /// <summary>
        /// Adds one use to the resolved resource only when its ID equals imageid. If the cache is
        /// empty, ImageFrom fills it first.
        /// </summary>
        public void SetUsedTime(string imageid)
        {
            if (imageFrom != null)
            {
                if (imageFrom.ID != null && imageFrom.ID == imageid)
                {
                    imageFrom.UserCount += 1;
                }
            }
            else
            {
                if (this.ImageFrom != null)
                {
                    if (imageFrom.ID != null && imageFrom.ID == imageid)
                    {
                        imageFrom.UserCount += 1;
                    }
                }
            }
        }

    }
}
