/*
 * Keeps one image-backed brush that shows a rectangular crop (Width × Height at offset TranX,
 * TranY) of a BaseImage, and exposes commands that hand editing, replacing, cropping and reloading
 * to MainPage.viewModel. MakeBrush is the central step: it re-fetches the image by ImageBrushUrl
 * when needed, then builds the brush in one of two modes. Border or text brushes stretch the image
 * and use a relative ScaleTransform; other brushes draw it unstretched and shift it with a
 * TranslateTransform. The property setters and ChangeImage keep the crop rectangle and the
 * transforms in step, and UpdateImageClip adjusts the crop by fractions of its current size.
 */
#pragma warning disable IDE1006, RS0016, CA1503, SYSLIB0014
using System;
using GeneralInterFace;
using System.Windows.Controls;
using System.Runtime.Serialization;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Quarafen.ImageEditor;

using ImageTools;
using System.Windows.Browser;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using QuarafenGif;

using System.IO.Compression;

namespace ValriLia
{
    /// <summary>
    /// Serialized with DataContract, so only the members marked DataMember are stored: the URL, the
    /// crop rectangle, the image size, the tile flags, IsBorder and IsText.
    /// </summary>
    [DataContract]
    public class ImageBrushValue : UndoableViewModelBase<ImageBrushValue>
    {
        /// <summary>
        /// Width and height of the visible crop, in the image's pixel units; the setters keep each
        /// at least 1.
        /// </summary>
        private double width = 100;
        private double height = 100;
        private Visibility canTile = Visibility.Collapsed;
        private ICommand changeCommand;
        private ICommand changeMaskCommand;
        ICommand aiCommand;
        ICommand reloadImageCommand;
        ICommand changeToCommand;
        private ICommand cutCommand;
        private ICommand pixelChangeCommand;
        private ICommand editCommand;
        private string imageBrushUrl;
        private BaseImage imageFrom;
        /// <summary>
        /// Offset of the crop's top-left corner inside the image; the setters turn negative or NaN
        /// values into 0.
        /// </summary>
        private double tranX;
        private double tranY;
        private bool showTile;
        /// <summary>
        /// Exists only in border/text mode and is applied as the brush's RelativeTransform.
        /// </summary>
        private ScaleTransform scaletran;
        /// <summary>
        /// Exists only in plain image mode and is applied as the brush's Transform.
        /// </summary>
        private TranslateTransform tran;
        private ImageBrush myImageBrush;
        /// <summary>
        /// Only records the size and the image key; MakeBrush looks up the actual image later
        /// through ImageBrushUrl.
        /// </summary>
        public ImageBrushValue(string imagename, bool isBorder = false)
        {
            width = 200;
            height = 200;

            isborder = isBorder;
            imageBrushUrl = imagename;
        }

        /// <summary>
        /// Copies the image's size and ID and marks the value as a border, but does not attach the
        /// image, so the first MakeBrush has to fetch it again by ID.
        /// </summary>
        public ImageBrushValue(BaseImage tu, bool isBorder = false)
        {
            width = tu.Width;
            height = tu.Height;

            imageBrushUrl = tu.ID;
            this.isborder = true;
        }

        /// <summary>
        /// Attaches the image directly, unlike the other constructors. Any non-empty useness only
        /// shows a message and returns, which leaves the field defaults in place (100 × 100, no
        /// URL).
        /// </summary>
        public ImageBrushValue(BaseImage tu, string useness)
        {
            if (useness != "")
            {
                MessageBox.Show("该方法仅用于导出大图");
                return;
            }
            width = tu.Width;
            height = tu.Height;

            imageBrushUrl = tu.ID;
            this.ImageFrom = tu;
            this.isborder = false;
        }

        /// <summary>
        /// This is used to deserialize
        /// </summary>
        private ImageBrushValue() { }

        /// <summary>
        /// Each command property creates its command on first read and returns the same instance
        /// afterwards; Dispose clears the cached fields.
        /// </summary>
        public ICommand ChangeCommand
        {
            get
            {
                if (changeCommand == null)
                    changeCommand = new ExcuteParaCommand(Change);
                return changeCommand;
            }
        }
        public ICommand ChangeMaskCommand
        {
            get
            {
                if (changeMaskCommand == null)
                    changeMaskCommand = new ExcuteParaCommand(ChangeMaskImageBrush);
                return changeMaskCommand;
            }
        }
        /// <summary>
        /// Always calls ChangeImage with true for the format flag and Collapsed for tiling,
        /// whatever isformat holds.
        /// </summary>
        private void ChangeMaskImageBrush(object isformat)
        {
            if (isformat == null)
                isformat = false;
            MainPage.viewModel.ChangeImage(this, true, Visibility.Collapsed, true);
        }
        public ICommand AICommand
        {
            get
            {
                if (aiCommand == null)
                    aiCommand = new ExcuteCommand(openAIDialog);
                return aiCommand;
            }
        }
        /// <summary>
        /// Opens the AI dialog only when the URL contains a '.'; any other URL gets a message
        /// instead.
        /// </summary>
        public void openAIDialog()
        {
            if (ImageBrushUrl.Contains("."))
            {
                MainPage.viewModel.AIEditImageDialog(this);
            }
            else
            {
                MessageBox.Show("该图无法ai修改，请先保存文件");
                return;
            }
        }
        public ICommand ReloadImageCommand
        {
            get
            {
                if (reloadImageCommand == null)
                    reloadImageCommand = new ExcuteParaCommand(ReloadImageBrush);
                return reloadImageCommand;
            }
        }

        /// <summary>
        /// Rebuilds the brush first, so the Image and ShowSet notifications raised on the source
        /// image come after the new brush exists.
        /// </summary>
        public void RaisePropertysChanged()
        {
            MakeBrush();
            if (imageFrom != null)
            {
                imageFrom.RaisePropertyChanged("Image");
                imageFrom.RaisePropertyChanged("ShowSet");
            }
        }
        /// <summary>
        /// Refuses when the attached image's ID, or the brush URL, has no '.'. In that case it
        /// drops the image and calls MakeBrush, which looks the image up again by URL. Otherwise it
        /// drops the image and passes true to ReloadImage when the user presses OK and false on
        /// Cancel.
        /// </summary>
        private void ReloadImageBrush(object parameter)
        {
            if ((imageFrom != null && (imageFrom.ID == null || !imageFrom.ID.Contains("."))) || !imageBrushUrl.Contains("."))
            {
                MessageBox.Show("无法加载");
                imageFrom = null;
                MakeBrush();
                return;
            }

            imageFrom = null;
            if (MessageBox.Show("是否加载失败尝试？取消仅尝试加载", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                MainPage.viewModel.ReloadImage(imageBrushUrl, true);
            }
            else
            {
                MainPage.viewModel.ReloadImage(imageBrushUrl, false);
            }
        }

        public ICommand ChangeToCommand
        {
            get
            {
                if (changeToCommand == null)
                    changeToCommand = new ExcuteParaCommand(ChangeToMedia);
                return changeToCommand;
            }
        }
        private void ChangeToMedia(object parameter)
        {
            MainPage.viewModel.ChangeToMedia();
        }
        public ICommand CutCommand
        {
            get
            {
                if (cutCommand == null)
                    cutCommand = new RelayCommand(cutimage);
                return cutCommand;
            }
        }

        private void cutimage()
        {
            bool issuccess = cut();
            if (!issuccess)
                MessageBox.Show("无需裁切");
        }
        /// <summary>
        /// Returns false without calling the view model when no image is attached or its ID has no
        /// '.'; otherwise returns whatever CutImage reports. cutimage shows a message on false.
        /// </summary>
        private bool cut()
        {
            if (imageFrom == null || !imageFrom.ID.Contains("."))
            {
                return false;
            }
            return MainPage.viewModel.CutImage(imageFrom);
        }

        public ICommand PixelChangeCommand
        {
            get
            {
                if (pixelChangeCommand == null)
                    pixelChangeCommand = new RelayCommand(pixelChange);
                return pixelChangeCommand;
            }
        }

        public void pixelChange()
        {
            MainPage.viewModel.PixelChange(this);
        }
        public ICommand EditCommand
        {
            get
            {
                if (editCommand == null)
                    editCommand = new RelayCommand(EidtImageBrush);
                return editCommand;
            }
        }
        /// <summary>
        /// isformat is ignored; the choice is made in the confirm window and handled when it
        /// closes.
        /// </summary>
        private void Change(object isformat)
        {
            EditConfirmWindow window = new EditConfirmWindow(false, true, false, true);
            window.Closed += editeconfirm_Closed;
            window.Show();
        }

        /// <summary>
        /// Removes the handler first so the closed window no longer holds a reference to this
        /// value. Nothing happens unless DialogResult is true. Choice 0 edits, 1 replaces with the
        /// format flag set, 3 replaces from mobile, 4 opens the AI dialog; 2 and any other value do
        /// nothing.
        /// </summary>
        private void editeconfirm_Closed(object sender, EventArgs e)
        {
            var c = sender as EditConfirmWindow;
            c.Closed -= editeconfirm_Closed;
            if (c.DialogResult == true)
            {
                if (c.moldseleced == 0)
                {
                    EidtImageBrush();
                }
                else if (c.moldseleced == 1)
                {
                    ChangeImageBrush(true);
                }
                else if (c.moldseleced == 3)
                {
                    ChangeImageFromMobile();
                }
                else if (c.moldseleced == 4)
                {
                    this.openAIDialog();
                }
            }
        }

        /// <summary>
        /// A null isformat counts as false; any other value must be a bool, or the cast throws.
        /// </summary>
        public void ChangeImageBrush(object isformat)
        {
            if (isformat == null)
                isformat = false;
            MainPage.viewModel.ChangeImage(this, (bool)isformat, this.CanTile, false);
        }
        public void ChangeImageFromMobile()
        {
            MainPage.viewModel.ChangeImageFromMobile(this, this.CanTile, false);
        }
        public void EidtImageBrush()
        {
            MainPage.viewModel.EditImage(this);
        }
        /// <summary>
        /// Unlike ChangeImage, this always shows the whole new image: the offset goes back to 0,0
        /// and the crop takes the image's full size. The attached image is replaced during
        /// MakeBrush when its ID no longer matches the new URL.
        /// </summary>
        public void ChangeImageNewSize(BaseImage tu)
        {
            tranX = 0;
            tranY = 0;


            width = tu.Width;
            height = tu.Height;

            RaisePropertyChanged("Width");
            RaisePropertyChanged("TranX");
            RaisePropertyChanged("Height");
            RaisePropertyChanged("TranY");

            ImageBrushUrl = tu.ID;
            MakeBrush();
        }
        /// <summary>
        /// changeimage
        /// </summary>
        /// <param name="isunloadimg">unload</param>
        public void ChangeImage(BaseImage tu, bool isunloadimg)
        {
            if (tu == null)
            {
                MessageBox.Show("替换失败");
                return;
            };
            // Passing the image that is already attached does nothing, not even a notification.
            if (imageFrom == tu)
                return;

            // A zero-sized crop has no proportions to carry over, so the new image is shown in
            // full.
            if (width == 0 || height == 0)
            {
                width = tu.Width;
                height = tu.Height;
                tranX = 0;
                tranY = 0;

            }
            else
            {
                // The old image is unloaded only when the caller asks for it, it still has pixels
                // and the current URL contains a '.'.
                if (isunloadimg && imageFrom != null && imageFrom.Image != null && ImageBrushUrl != null && ImageBrushUrl.Contains("."))
                {
                    imageFrom.unloadimage(isunloadimg, true);
                }
                // ImageWidth still reads the old image here, so instanceW keeps the same share of
                // the new image. Example: a crop 100 wide on a 200-wide image becomes 200 on a
                // 400-wide one. The same is done for the height.
                var instanceW = width / ImageWidth * tu.Width;
                var tuW = (double)tu.Width;
                var instanceH = height / ImageHeight * tu.Height;
                var tuH = (double)tu.Height;
                var s = Helps.FitTosize(new Size(width, height), new Size(instanceW, instanceH));

                // The offsets are scaled by the same ratios as the crop size; a NaN product, for
                // example from a zero width, resets the offset to 0.
                var scaleX = s.Width / width;
                var scaleY = s.Height / height;
                width = s.Width;
                height = s.Height;

                tranX = double.IsNaN(tranX * scaleX) ? 0 : tranX * scaleX;
                tranY = double.IsNaN(tranY * scaleY) ? 0 : tranY * scaleY;
            }



            RaisePropertyChanged("Width");
            RaisePropertyChanged("TranX");
            RaisePropertyChanged("Height");
            RaisePropertyChanged("TranY");

            // The URL is set before MakeBrush, so the ID mismatch makes MakeBrush fetch the new
            // image by this key.
            ImageBrushUrl = tu.ID;
            MakeBrush();
            if (imageFrom != null)
            {
                // The image may have no pixels yet. After UIHelper.SetTimeout(2100) fires, the
                // callback drops the image and rebuilds the brush, and MakeBrush then fetches the
                // image again by URL.
                if (imageFrom.Image == null || imageFrom.Image.PixelHeight == 0)
                {
                    UIHelper.SetTimeout(2100, () =>
                    {
                        imageFrom = null;
                        MakeBrush();
                    });

                }
            }
        }

        /// <summary>
        /// Cuts when the container is wider than the allowed width. Example: tranX 0, width 1000,
        /// image width 5000 gives 32500 / max(1000, 5000) * 1000 = 6500, so a container 8000 wide
        /// triggers a CutInfo cut.
        /// </summary>
        public void needCutImage(Size containerSize)
        {
            if (imageFrom == null)
                return;
            double imageWidth = imageFrom.Width;
            double maxWidth = 32500d / Math.Max(tranX + width, imageWidth - tranX) * width;
            if (maxWidth < containerSize.Width)
            {
                new CutInfo(this, containerSize).cut();
            }
        }


        [DataMember]
        public string ImageBrushUrl
        {
            get { return imageBrushUrl; }
            // Null, empty or unchanged values are ignored, so the URL can never be cleared through
            // this setter, and no change notification is raised.
            set
            {
                if (imageBrushUrl != value && value != null && value != "")
                {
                    this.imageBrushUrl = value;
                }
            }
        }
        /// <summary>
        /// Raises the usage count of the attached image; nothing is counted when no image is
        /// attached.
        /// </summary>
        public void AddUser()
        {
            if (imageFrom != null)
            {
                imageFrom.UserCount += 1;
            }
            else
            {
                if (ImageFrom != null)
                {
                    ImageFrom.UserCount += 1;
                }
            }
        }

        /// <summary>
        /// Acts only for the image this brush refers to. It fetches the image on demand, raises its
        /// usage count and records the requested size as a CutInfo in the image's usage list.
        /// </summary>
        public void SetUsedTime(string imageid, double w, double h)
        {
            if (imageBrushUrl != imageid)
                return;
            if (imageFrom == null)
            {
                imageFrom = MoldViewModel.GetImage(imageBrushUrl, true);
            }
            if (imageFrom != null)
            {
                imageFrom.UserCount += 1;

                imageFrom.AddUsedtolist(new CutInfo(this, new Size(w, h)));
            }
        }
        public BaseImage ImageFrom
        {
            get { return imageFrom; }
            set
            {
                if (imageFrom != value)
                {
                    imageFrom = value;
                    RaisePropertyChanged("ImageFrom");
                }
            }
        }
        /// <summary>
        /// Reports the attached image's size, falling back to the crop size when no image is
        /// attached. The setters discard any value, so deserialized values are not kept.
        /// </summary>
        [DataMember]
        public double ImageWidth
        {
            get { if (this.ImageFrom != null) return this.ImageFrom.Width; else return width; }
            set { }
        }
        [DataMember]
        public double ImageHeight
        {
            get { if (this.ImageFrom != null) return this.ImageFrom.Height; else return height; }
            set { }
        }

        /// <summary>
        /// Compared before clamping, so setting 0 stores 1. Both transforms are refreshed before
        /// the notification.
        /// </summary>
        [DataMember]
        public double Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    width = Math.Max(value, 1);
                    setscaletrans();
                    settrans();
                    RaisePropertyChanged("Width");
                }
            }
        }

        [DataMember]
        public double Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    height = Math.Max(value, 1);
                    setscaletrans();
                    settrans();
                    RaisePropertyChanged("Height");
                }
            }
        }
        /// <summary>
        /// Tries to build the brush, which fetches the image, when none is attached. It is true
        /// only when the crop exactly matches the image size.
        /// </summary>
        public bool IsFullShow()
        {
            if (ImageFrom == null)
                MakeBrush();
            if (ImageFrom == null)
                return false;
            return Width == ImageFrom.Width && height == ImageFrom.Height;
        }
        /// <summary>
        /// Resets the crop to the whole image at offset 0,0; ImageFrom must be attached, since its
        /// size is read without a null check.
        /// </summary>
        public void initrect()
        {
            tranX = 0;
            tranY = 0;
            width = this.ImageFrom.Width;
            height = this.ImageFrom.Height;
            setscaletrans();
            settrans();
        }


        /// <summary>
        /// Only the managed cleanup in Dispose(bool) exists, and it runs once.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        [DataMember]
        public double TranX
        {
            get { return tranX; }
            set
            {
                if (tranX != value)
                {
                    // Negative or NaN offsets become 0; no upper bound is applied here, and
                    // callers such as UpdateImageClip clamp against the image size.
                    tranX = double.IsNaN(value) || value < 0 ? 0 : value;
                    setscaletrans();
                    settrans();
                    RaisePropertyChanged("TranX");
                }
            }
        }
        [DataMember]
        public double TranY
        {
            get { return tranY; }
            set
            {
                if (tranY != value)
                {
                    tranY = double.IsNaN(value) || value < 0 ? 0 : value;
                    setscaletrans();
                    settrans();
                    RaisePropertyChanged("TranY");
                }
            }
        }

        [DataMember]
        public bool ShowTile
        {
            get { return showTile; }
            set
            {
                // TileEffect is notified together with ShowTile, so bindings to either refresh
                // when tiling is toggled.
                if (showTile != value)
                {
                    showTile = value;
                    RaisePropertyChanged("ShowTile");
                    RaisePropertyChanged("TileEffect");
                }
            }
        }

        [DataMember]
        public Visibility CanTile
        {
            get { return canTile; }
            set
            {
                if (canTile != value)
                {
                    canTile = value;
                    RaisePropertyChanged("CanTile");
                }
            }
        }
        private bool ismask = false;
        public bool IsMask
        { get { return ismask; } set { ismask = value; } }


        /// <summary>
        /// Example: image 400 wide, crop 200 wide at TranX 100 gives ScaleX 2 and CenterX 100 /
        /// (400 - 200) = 0.5, the offset as a fraction of the free space. The center is skipped
        /// when the crop equals the image size, to avoid dividing by zero. Does nothing unless a
        /// ScaleTransform exists (border/text mode) and the image has pixels.
        /// </summary>
        private void setscaletrans()
        {
            if (scaletran == null || MyImageBrush == null || imageFrom == null || imageFrom.Image == null || width == 0 || height == 0)
                return;
            var scalex = (double)ImageFrom.Width / Width;
            var scaley = (double)ImageFrom.Height / Height;

            scaletran.ScaleX = scalex;
            scaletran.ScaleY = scaley;
            if (ImageFrom.Width - width != 0)
            {
                scaletran.CenterX = TranX / (ImageFrom.Width - Width);
            }
            if (ImageFrom.Height - Height != 0)
            {
                scaletran.CenterY = TranY / (ImageFrom.Height - Height);
            }
            
        }

        /// <summary>
        /// Moves the unstretched image up and left by the offset, so the crop's corner lands at the
        /// brush origin. Does nothing unless a TranslateTransform exists (plain mode) and the image
        /// has pixels.
        /// </summary>
        private void settrans()
        {
            if (tran == null || MyImageBrush == null || imageFrom == null || imageFrom.Image == null)
                return;
            tran.X = -TranX;
            tran.Y = -TranY;
        }

        /// <summary>
        /// While IsMask is set, every read raises the brush's Opacity by 0.001, and any exception
        /// (for example from a null brush) is swallowed, so reading this property changes the
        /// brush.
        /// </summary>
        public ImageBrush MyImageBrush
        {
            get
            {
                if (ismask)
                {
                    try
                    {
                        this.myImageBrush.Opacity += 0.001;
                    }
                    catch { }
                }
                return myImageBrush;
            }
            set
            {
                if (myImageBrush != value)
                {
                    myImageBrush = value;
                    RaisePropertyChanged("MyImageBrush");
                }
            }
        }

        /// <summary>
        /// Returns false only for brushes that are neither border nor text; the caller then uses
        /// SetImageBrush. Both branches return true, including after an exception.
        /// </summary>
        private bool SetTextBrush()
        {
            if (!IsBorder && !IsText)
                return false;
            try
            {
                // With no usable image, the brush and both transforms are dropped, and the
                // transforms are detached from the old brush first.
                if (ImageFrom == null || imageFrom.Image == null || imageFrom.IsDelete)
                {
                    if (myImageBrush != null)
                    {
                        myImageBrush.RelativeTransform = null;
                        myImageBrush.Transform = null;
                    }
                    myImageBrush = null;
                    scaletran = null;
                    tran = null;

                }
                else if (myImageBrush == null)//brush突然消失
                {
                    myImageBrush = new ImageBrush();
                    scaletran = null;
                    myImageBrush.Stretch = Stretch.Fill;
                    scaletran = new ScaleTransform();
                    myImageBrush.RelativeTransform = scaletran;
                    // Only Width is checked before dividing; Height is used as a divisor without a
                    // check.
                    if (Width != 0)
                    {
                        var scalex = (double)imageFrom.Width / Width;
                        var scaley = (double)imageFrom.Height / Height;
                        scaletran.ScaleX = scalex;
                        scaletran.ScaleY = scaley;
                        if (imageFrom.Width - width != 0)
                        {
                            scaletran.CenterX = TranX / (imageFrom.Width - Width);
                        }
                        if (imageFrom.Height - Height != 0)
                        {
                            scaletran.CenterY = TranY / (imageFrom.Height - Height);
                        }
                    }
                }
                return true;
            }
            catch
            {
                myImageBrush = null;
            }
            finally
            {
                // Runs on every path, so a reused or newly created brush always points at the
                // current image's bitmap.
                if (myImageBrush != null && ImageFrom != null && myImageBrush.ImageSource != ImageFrom.Image)
                    myImageBrush.ImageSource = ImageFrom.Image;
            }
            return true;
        }
        /// <summary>
        /// Plain mode: no stretching, anchored at the top-left, and shifted by the offset, so the
        /// brush shows the image at its own scale starting at the crop corner.
        /// </summary>
        private void SetImageBrush()
        {
            try
            {
                if (ImageFrom == null || imageFrom.Image == null || imageFrom.IsDelete)
                {
                    if (myImageBrush != null)
                    {
                        myImageBrush.RelativeTransform = null;
                        myImageBrush.Transform = null;
                    }
                    myImageBrush = null;
                    scaletran = null;
                    tran = null;

                }
                else if (myImageBrush == null)//brush突然消失
                {
                    myImageBrush = new ImageBrush();
                    tran = new TranslateTransform();
                    myImageBrush.Stretch = Stretch.None;
                    myImageBrush.AlignmentX = AlignmentX.Left;
                    myImageBrush.AlignmentY = AlignmentY.Top;
                    myImageBrush.Transform = tran;
                    tran.X = -TranX;
                    tran.Y = -TranY;
                }
            }
            catch
            {
                myImageBrush = null;
            }
            finally
            {
                if (myImageBrush != null && ImageFrom != null && myImageBrush.ImageSource != ImageFrom.Image)
                    myImageBrush.ImageSource = ImageFrom.Image;
            }
        }

        bool isborder = false;
        [DataMember]
        public bool IsBorder
        {
            get { return isborder; }
            set
            {
                isborder = value;
            }
        }
        /// <summary>
        /// True when the image area is above 12,000,000 pixels, or above 9,000,000 while the crop
        /// covers under 80% of it (&amp;&amp; binds tighter than ||). Example: a 4000 × 3000 image
        /// with a 3000 × 2000 crop gives area 12e6 (not above the first limit) and ratio 0.5, so
        /// the result is true.
        /// </summary>
        internal bool IsFormatFirst()
        {
            if (ImageFrom == null)
                return false;
            else
            {
                if (ImageFrom.Width * ImageFrom.Height > 30000 * 400
                    || Width * Height / (ImageFrom.Width * ImageFrom.Height) < 0.8 && ImageFrom.Width * ImageFrom.Height > 9e6)
                {
                    return true;
                }

            }
            return false;
        }

        [DataMember]
        public bool IsText { get; set; }
        public bool IsFill { get; set; }
        /// <summary>
        /// The image is re-fetched when none is attached, it was deleted, or its ID no longer
        /// matches the URL. Then the brush mode and its matching transform are applied, and
        /// MyImageBrush is always notified.
        /// </summary>
        internal void MakeBrush()
        {
            if (imageFrom == null || imageFrom.IsDelete
                || (imageFrom.ID != null && imageFrom.ID != imageBrushUrl))
            {
                ImageFrom = MoldViewModel.GetImage(imageBrushUrl, true);
            }
            if (!SetTextBrush())
            {
                SetImageBrush();
                settrans();
            }
            else
            {
                setscaletrans();
            }
            RaisePropertyChanged("MyImageBrush");
        }

        bool _isImageBrushValueDisposed = false;
        /// <summary>
        /// The disposed flag is set whether or not disposing is true, so any later call does
        /// nothing. The brush is detached from its transforms and bitmap before the references are
        /// dropped.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_isImageBrushValueDisposed)
            {
                if (disposing)
                {
                    if (myImageBrush != null)
                    {
                        myImageBrush.RelativeTransform = null;
                        myImageBrush.Transform = null;
                        myImageBrush.ImageSource = null;
                    }
                    ImageFrom = null;

                    MyImageBrush = null;
                    tran = null;
                    scaletran = null;

                    changeCommand = null;
                    changeMaskCommand = null;
                    reloadImageCommand = null;
                    changeToCommand = null;
                    cutCommand = null;
                    pixelChangeCommand = null;
                    editCommand = null;
                }
            }
            _isImageBrushValueDisposed = true;
        }
        /// <summary>
        /// 将图片裁切一定比值
        /// </summary>
        internal double UpdateImageClip(double dx, double dy, double widthInc, double heightInc)
        {
            if (imageFrom == null || double.IsNaN(imageFrom.Width) || double.IsNaN(imageFrom.Height) || imageFrom.Height == 0 || imageFrom.Width == 0) return 0;
            double c = 0, nw;
            // Moves the left edge and keeps the right edge fixed. Example: width 200, tranX 50, dx
            // 0.1 gives c 20, TranX 70, Width 200 + 50 - 70 = 180, and a result of -0.1.
            if (dx != 0)
            {
                var oldW = width;
                var oldTX = TranX;
                c = Width * dx;
                TranX = Math.Min(Math.Max(0, tranX + c), width + tranX);
                Width = width + oldTX - TranX;
                nw = (width - oldW) / oldW;
            }
            else if (dy != 0)
            {
                var oldH = height;
                var oldTY = TranY;
                c = Height * dy;
                TranY = Math.Min(Math.Max(0, tranY + c), height + tranY);
                Height = height + oldTY - TranY;
                nw = (height - oldH) / oldH;
            }
            else if (widthInc != 0)
            {
                var oldW = width;
                c = width * widthInc;
                Width = Math.Min(imageFrom.Width - tranX, width + c);
                nw = (width - oldW) / oldW;
            }
            else
            {
                // Also reached when all four inputs are zero; then Height only shrinks if it
                // already reaches past the image, and otherwise the result is 0.
                var oldH = height;
                c = height * heightInc;
                Height = Math.Min(imageFrom.Height - tranY, height + c);
                nw = (height - oldH) / oldH;
            }
            return nw;
        }
    }

}
