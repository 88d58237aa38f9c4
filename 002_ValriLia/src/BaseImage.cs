/*
 * Models an image resource that image brushes draw from. The bitmap is read from local storage by
 * its file ID, its pixel size is recorded, and brushes that want this image wait in a pending list
 * of CutInfo entries. After a load, cut or unload, raiseUsedTo rebuilds those brushes and then
 * empties and nulls the list, so a brush must be added again to hear about later changes. cutImage
 * crops the stored picture to the box around all pending brush regions, may shrink it, saves it
 * under a new GUID-based ID and rewrites each brush's offsets and size to match. SetBigImage swaps
 * in a larger bitmap and scales the brush coordinates to fit it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;

using System.Windows.Media.Imaging;

using System;
using System.IO;

using System.Windows.Input;

using System.Runtime.InteropServices;
using System.Windows.Threading;

using FirstLook.ServiceModel.DomainServices.Client.Security;
using System.Windows.Resources;
using System.Windows.Controls;
using System.Diagnostics;

using System.ServiceModel.DomainServices.Client;

using ValriLia.Web.Models;
using ValriLia.ExceptionServiceReference;
using ValriLia.Web.QuarafenException;
using System.Windows.Interop;
using System.ServiceModel;
using System.Security;

namespace ValriLia
{
    /// <summary>
    /// Only the DataMember members (IsLocal, FromResources, UserName, RT, ID, Width, Height) are
    /// serialized; the bitmap, the pending brushes and the snapshot flags are not.
    /// </summary>
    [DataContract]
    public class BaseImage : BaseViewModel, IResource
    {
        //这两个属性只作为加载本地缓存时使用，仅此而已
        #region 本地快照加载
        public bool IsSaved { get; set; }
        public double Length { get; set; }
        #endregion
        [DataMember]
        public bool IsLocal { get; set; }

        public bool IsBusying { get; set; }

        /// <summary>
        /// Created on the first read of ReloadImageCommand and reused after that.
        /// </summary>
        ICommand loadImageCommand;
        /// <summary>
        /// cutImage sets this to null once the cropped file has been saved.
        /// </summary>
        public string LocalFileName { get; set; }

        [DataMember]
        public string FromResources { get; set; }

        /// <summary>
        /// These start at 100 until a constructor assigns the real size. SetBigImage(byte[]) treats
        /// a size of 0 as unknown.
        /// </summary>
        double width = 100, height = 100;
        /// <summary>
        /// Pending brushes waiting on this image, each paired with its display container size.
        /// raiseUsedTo sets the list to null after notifying them, and AddUsedtolist recreates it.
        /// </summary>
        List<CutInfo> usedto = new List<CutInfo>();

        /// <summary>
        /// Marks the image as local and owned by the signed-in user. Both file-based constructors
        /// chain here.
        /// </summary>
        public BaseImage()
        {
            IsLocal = true;
            UserName = WebContext.Current.User.Name;
        }

        /// <summary>
        /// True when the image belongs to the signed-in user or has an empty owner name, so an
        /// unowned image counts as the user's own.
        /// </summary>
        public bool IsAuthor
        {
            get
            {
                return (this.UserName == WebContext.Current.User.Name || this.UserName == "");
            }
        }

        /// <summary>
        /// Visible while there is no bitmap or the bitmap reports zero pixel width. Setting Image
        /// raises a change for this property as well.
        /// </summary>
        public Visibility ShowSet
        {
            get
            {
                if (image != null && image.PixelWidth != 0)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Visible only for local images, and only when the signed-in user has one of four fixed
        /// display names or any of four uploader or resource roles.
        /// </summary>
        public Visibility ShowUpload
        {
            get
            {
                if ((WebContext.Current.User.DisplayName == ("demo_user_one")
                || WebContext.Current.User.DisplayName == ("demo_user_two")
                || WebContext.Current.User.DisplayName == ("demo_user_three")
                || WebContext.Current.User.DisplayName == ("demo_user_four")
                || WebContext.Current.User.IsInRole("BaseUploader") || WebContext.Current.User.IsInRole("ExtendUploader") || WebContext.Current.User.IsInRole("ResourceManager") || WebContext.Current.User.IsInRole("ResourceReleaser")) && IsLocal)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        [DataMember]
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Loads the file named by fileName from storage at once and takes its pixel size. If the
        /// bitmap is missing or has no size, the shell-reported size is tried. A zero there throws,
        /// with a message that depends on whether the file exists. Otherwise the file is re-saved
        /// as a GUID-named JPEG; when that conversion returns 1, the object switches to the new ID
        /// and measures again. If the conversion fails, or the new file still measures zero, the
        /// shell size is kept and the user is told.
        /// </summary>
        public BaseImage(string fileName, ResourceTypeEnum rt = ResourceTypeEnum.Image)
            : this()
        {
            ID = fileName;
            LoadImage(false, true, false);
            // Reading PixelWidth throws when no bitmap was loaded. That is turned into a 0x0 size,
            // which sends the constructor down the fallback path.
            try
            {
                Width = image.PixelWidth;
                Height = image.PixelHeight;
            }
            catch
            {
                Width = 0;
                Height = 0;
            }
            if (double.IsNaN(Width) || double.IsNaN(Height) || Width == 0 || Height == 0)
            {
                FileInfo info = LoadUtils.MakeFileInfo("image", fileName);
                Size s = Helps.GetImageSizeByShell(info);
                if (s.Width == 0)
                {
                    if (info.Exists)
                    {
                        throw new Exception("图片存在但获取图片宽高失败，重启软件可能可以解决这个问题");
                    }
                    else
                    {
                        throw new Exception("图片不存在");
                    }
                }
                else
                {
                    MessageBox.Show("图片格式有点异常，尝试转格式，此过程可能需要几秒钟");
                    // The converted copy gets a fresh GUID name, so the original file stays where
                    // it is.
                    string nextid = Guid.NewGuid().ToString() + ".jpg";
                    double d = Helps.SaveImageAs(fileName, nextid);

                    // Only a return value of exactly 1 counts as a successful conversion.
                    if (d == 1)
                    {
                        ID = nextid;
                        LoadImage(false, true, false);
                        try
                        {
                            Width = image.PixelWidth;
                            Height = image.PixelHeight;
                        }
                        catch
                        {
                            Width = 0;
                            Height = 0;
                        }
                        if (double.IsNaN(Width) || double.IsNaN(Height) || Width == 0 || Height == 0)
                        {
                            FileInfo info1 = LoadUtils.MakeFileInfo("image", nextid);
                            Size s1 = Helps.GetImageSizeByShell(info1);
                            if (s1.Width == 0)
                            {
                                if (info1.Exists)
                                {
                                    throw new Exception("图片存在但获取图片宽高失败，重启软件可能可以解决这个问题");
                                }
                                else
                                {
                                    throw new Exception("图片不存在");
                                }
                            }
                            else
                            {
                                MessageBox.Show("转格式图片错误,可能是内存不足，快照后重启软件再试看看，您可以尝试重新加载");
                                Width = s1.Width;
                                Height = s1.Height;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("初始化图片错误,可能是内存不足，快照后重启软件再试看看，您可以尝试重新加载");
                        Width = s.Width;
                        Height = s.Height;
                    }
                }
            }
            // RT is assigned only after sizing succeeds; any throw above aborts construction
            // before this point.
            RT = rt;
            IsLocal = true;
            UserName = WebContext.Current.User.Name;

        }

        /// <summary>
        /// Uses a bitmap already in memory instead of reading storage. If img is null, the passed
        /// width and height are used instead. If those are 0 or NaN, the same shell-size and
        /// JPEG-conversion fallbacks as in the file constructor run.
        /// </summary>
        public BaseImage(string fileName, BitmapSource img, double width, double height, ResourceTypeEnum rt = ResourceTypeEnum.Image)
            : this()
        {
            ID = fileName;
            // image is still null here, so the setter's guard for IDs without a dot cannot block
            // this assignment.
            Image = img;
            IsLocal = true;
            try
            {
                Width = image.PixelWidth;
                Height = image.PixelHeight;
            }
            catch
            {
                Width = width;
                Height = height;
            }
            if (double.IsNaN(Width) || double.IsNaN(Height) || Width == 0 || Height == 0)
            {
                FileInfo info = LoadUtils.MakeFileInfo("image", fileName);
                Size s = Helps.GetImageSizeByShell(info);
                if (s.Width == 0)
                {
                    if (info.Exists)
                    {
                        throw new Exception("图片存在但获取图片宽高失败，重启软件可能可以解决这个问题");
                    }
                    else
                    {
                        throw new Exception("图片不存在");
                    }
                }
                else
                {
                    MessageBox.Show("图片格式有点异常，尝试转格式，此过程可能需要几秒钟");
                    string nextid = Guid.NewGuid().ToString() + ".jpg";
                    double d = Helps.SaveImageAs(fileName, nextid);

                    if (d == 1)
                    {
                        ID = nextid;
                        LoadImage(false, true, false);
                        try
                        {
                            Width = image.PixelWidth;
                            Height = image.PixelHeight;
                        }
                        catch
                        {
                            Width = 0;
                            Height = 0;
                        }
                        if (double.IsNaN(Width) || double.IsNaN(Height) || Width == 0 || Height == 0)
                        {
                            FileInfo info1 = LoadUtils.MakeFileInfo("image", nextid);
                            Size s1 = Helps.GetImageSizeByShell(info1);
                            if (s1.Width == 0)
                            {
                                if (info1.Exists)
                                {
                                    throw new Exception("图片存在但获取图片宽高失败，重启软件可能可以解决这个问题");
                                }
                                else
                                {
                                    throw new Exception("图片不存在");
                                }
                            }
                            else
                            {
                                MessageBox.Show("转格式图片错误,可能是内存不足，快照后重启软件再试看看，您可以尝试重新加载");
                                Width = s1.Width;
                                Height = s1.Height;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("初始化图片错误,可能是内存不足，快照后重启软件再试看看，您可以尝试重新加载");
                        Width = s.Width;
                        Height = s.Height;
                    }
                }
            }
            RT = rt;
            UserName = WebContext.Current.User.Name;
        }

        /// <summary>
        /// Builds an entry from a ResourceData record without chaining to the default constructor.
        /// Nothing is loaded, the image is not local, and the owner comes from the record rather
        /// than from the current user.
        /// </summary>
        public BaseImage(ResourceData rd)
        {
            ID = rd.ID;
            UserName = rd.UserName;
            Width = rd.Width;
            Height = rd.Height;
            IsLocal = false;
        }

        /// <summary>
        /// Rebuilds a locally cached image: the file constructor does the load and sizing, then
        /// IsSaved, Length and LocalFileName are copied from the init record.
        /// </summary>
        public BaseImage(BaseImageInit rd)
            : this(rd.ID, rd.RT)
        {
            IsSaved = rd.IsSaved;
            Length = rd.Length;
            LocalFileName = rd.LocalFileName;
        }


        [DataMember]
        public ResourceTypeEnum RT
        {
            get;
            set;
        }

        public int UserCount
        {
            get;
            set;
        }

        /// <summary>
        /// File name in storage. It must contain a dot for cutImage and unloadimage to act, and
        /// cutImage replaces it with a new GUID plus the old extension.
        /// </summary>
        [DataMember]
        public string ID
        {
            get;
            set;
        }

        /// <summary>
        /// Raises a change notification on every set, even when the value is the same.
        /// </summary>
        [DataMember]
        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                RaisePropertyChanged("Width");
            }
        }

        [DataMember]
        public double Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
                RaisePropertyChanged("Height");
            }
        }

        /// <summary>
        /// The setter raises no notification and accepts null; the methods that walk the list check
        /// for null first.
        /// </summary>
        public List<CutInfo> Usedto
        {
            get
            {
                return usedto;
            }
            set
            {
                usedto = value;

            }
        }

        /// <summary>
        /// Registers a brush to be updated on the next load or cut. A null list is recreated, and
        /// an entry that is already present is not added twice; CutInfo does not override Equals,
        /// so duplicates are judged by reference.
        /// </summary>
        public void AddUsedtolist(CutInfo cb)
        {
            if (usedto == null)
            {
                usedto = new List<CutInfo>();
            }
            if (!usedto.Contains(cb))
            {
                usedto.Add(cb);
            }
        }

        /// <summary>
        /// Decodes a higher-resolution copy from bytes and moves the pending brushes onto it. When
        /// the current size is unknown (Width or Height is 0), each brush is reset to cover the
        /// whole new image. Otherwise brush offsets and sizes are multiplied by the ratio of the
        /// new pixel width to the old Width, then clipped to the new bounds. The pending list is
        /// emptied afterwards.
        /// </summary>
        public void SetBigImage(byte[] imagedata)
        {
            this.Image = LoadUtils.BitmapSourcebyteArrayToImage(imagedata);
            if (Width == 0 || Height == 0)
            {
                this.Width = this.Image.PixelWidth;
                this.Height = this.Image.PixelHeight;
                if (usedto != null)
                {
                    foreach (CutInfo cb in usedto)
                    {
                        cb.Useto.TranX = 0;
                        cb.Useto.TranY = 0;
                        cb.Useto.Width = this.Width;
                        cb.Useto.Height = this.Image.PixelHeight;
                        if (image == null)
                        {
                            cb.Useto.ImageFrom = null;
                            cb.Useto.MyImageBrush = null;
                        }
                        cb.Useto.MakeBrush();
                    }
                    usedto.Clear();
                }
            }
            else
            {
                // The width ratio is used for both axes. Example: Width 500 and a 2000-pixel
                // decode give scale 4, so a brush at TranX 100 with width 150 moves to TranX 400
                // with width 600.
                double scale = Image.PixelWidth / Width;

                this.Width = this.Image.PixelWidth;
                this.Height = this.Image.PixelHeight;
                if (usedto != null)
                {
                    foreach (CutInfo cb in usedto)
                    {
                        cb.Useto.TranX = cb.Useto.TranX * scale;
                        cb.Useto.TranY = cb.Useto.TranY * scale;
                        cb.Useto.Width = cb.Useto.Width * scale;
                        cb.Useto.Height = cb.Useto.Height * scale;

                        // Clipping example: with Width 2000, a brush at TranX 1900 and width 200
                        // is cut to width 100. A brush starting at or beyond 2000 is reset to span
                        // the full width from 0.
                        if (cb.Useto.TranX + cb.Useto.Width > Width)
                        {
                            if (cb.Useto.TranX >= Width)
                            {
                                cb.Useto.TranX = 0;
                                cb.Useto.Width = Width;
                            }
                            else
                            {
                                cb.Useto.Width = Width - cb.Useto.TranX;
                            }
                        }
                        if (cb.Useto.TranY + cb.Useto.Height > Height)
                        {
                            if (cb.Useto.TranY >= Height)
                            {
                                cb.Useto.TranY = 0;
                                cb.Useto.Height = Height;
                            }
                            else
                            {
                                cb.Useto.Height = Height - cb.Useto.TranY;
                            }
                        }
                        // Without a bitmap, the brush's link to its source and its cached brush
                        // are dropped before MakeBrush rebuilds it.
                        if (image == null)
                        {
                            cb.Useto.ImageFrom = null;
                            cb.Useto.MyImageBrush = null;
                        }
                        cb.Useto.MakeBrush();
                    }
                    usedto.Clear();
                }
            }



        }

        /// <summary>
        /// Hands each pending brush over to another image through the main view model. The list is
        /// then emptied, so these brushes are not also updated from this image.
        /// </summary>
        public void ReplaceImage(BaseImage tu)
        {

            if (usedto != null && Helps.Count(usedto) > 0)
            {
                foreach (CutInfo cutbase in usedto)
                {
                    MainPage.viewModel.ChangeBaseImageByBaseImage(cutbase.Useto, tu);
                }
                usedto.Clear();
            }
        }

        /// <summary>
        /// Undoes the downscale of a cut. The full-scale crop kept in ImageOriginal becomes the
        /// bitmap, and pending brush offsets and sizes are multiplied by the ratio of its pixel
        /// width to the current Width. Example: a crop saved at half scale with Width 300, and an
        /// ImageOriginal 600 pixels wide, gives scale 2. ImageOriginal is cleared afterwards, so
        /// the restore happens once; without an ImageOriginal nothing changes.
        /// </summary>
        public void SetBigImage()
        {
            if (ImageOriginal == null)
            {
                return;
            }
            this.Image = ImageOriginal;
            double scale = Image.PixelWidth / Width;
            this.Width = this.Image.PixelWidth;
            this.Height = this.Image.PixelHeight;
            if (usedto != null)
            {
                foreach (CutInfo cb in usedto)
                {
                    cb.Useto.TranX = cb.Useto.TranX * scale;
                    cb.Useto.TranY = cb.Useto.TranY * scale;
                    cb.Useto.Width = cb.Useto.Width * scale;
                    cb.Useto.Height = cb.Useto.Height * scale;
                    if (image == null)
                    {
                        cb.Useto.ImageFrom = null;
                        cb.Useto.MyImageBrush = null;
                    }
                    cb.Useto.MakeBrush();
                }
            }
            if (usedto!=null)
            {
                usedto.Clear();
            }
            ImageOriginal = null;
        }

        public ICommand ReloadImageCommand
        {
            get
            {
                if (loadImageCommand == null)
                {
                    loadImageCommand = new RelayCommand(ReloadOrCut);
                }
                return loadImageCommand;
            }
        }

        /// <summary>
        /// The main view model decides whether to reload this image or cut it.
        /// </summary>
        void ReloadOrCut()
        {
            MainPage.viewModel.ReLoadOrCutImage(this);
        }

        /// <summary>
        /// Caps the scale at 1 before cutting. Afterwards the pending list is cleared without a
        /// second brush rebuild, because cutImage already rebuilds the brushes when israisechange
        /// is true. Returns whether a new image was produced.
        /// </summary>
        public bool CutImage(double scalevalue, bool israisechange, bool isforbidden, bool tosale = false)
        {
            bool b = this.cutImage(Math.Min(scalevalue, 1), israisechange, isforbidden);
            raiseUsedTo(false);
            return b;
        }

        /// <summary>
        /// Cuts the image down to a single brush's region. The pending list is replaced by that one
        /// entry, and the cut is forced at full scale with brush rebuilds, whatever the image size.
        /// </summary>
        public bool CutImage(CutInfo cutinfo)
        {
            this.usedto = new List<CutInfo>();
            this.usedto.Add(cutinfo);
            bool b = this.cutImage(1, true, true);
            raiseUsedTo(false);
            return b;
        }

        /// <summary>
        /// Crops the image to the rectangle around all pending brush regions and saves it under a
        /// new ID. Returns false when the input is refused, or when the size test below leaves the
        /// image unchanged. Any exception, including the ones thrown inside for unreadable results,
        /// is reported through App.UploadFaultMessage and becomes false.
        /// </summary>
        bool cutImage(double scalevalue, bool israisechange, bool forbidden)
        {
            try
            {
                if (usedto == null)
                {
                    return false;
                }
                if (usedto.Count == 0)
                {
                    return false;
                }
                if (scalevalue > 1)
                {
                    return false;
                }
                // The extension is taken from the last dot of the ID onwards, so an ID without
                // a dot is refused.
                if (this.ID == null || !this.ID.Contains("."))
                {
                    return false;
                }
                // minPoint starts at 10000 and maxPoint at 0, so the loop widens the box to cover
                // every brush region.
                Point minPoint = new Point(10000, 10000);
                Point maxPoint = new Point(0, 0);
                Size sc = new Size(0, 0);
                foreach (CutInfo cb in usedto)
                {
                    minPoint.X = Math.Min(minPoint.X, cb.Useto.TranX);
                    minPoint.Y = Math.Min(minPoint.Y, cb.Useto.TranY);
                    maxPoint.X = Math.Max(maxPoint.X, cb.Useto.TranX + cb.Useto.Width);
                    maxPoint.Y = Math.Max(maxPoint.Y, cb.Useto.TranY + cb.Useto.Height);
                    // For each axis, sc keeps the largest ratio of a brush's container size to its
                    // region size in the image, that is, how far the most magnified brush is
                    // stretched.
                    sc.Width = Math.Max(sc.Width, cb.Containersize.Width / cb.Useto.Width);
                    sc.Height = Math.Max(sc.Height, cb.Containersize.Height / cb.Useto.Height);
                }
                bool isadded = false;
                // The box size is truncated to whole pixels plus one; a box from 200 to 1200 gives
                // 1001.
                Size cuttargetsize = new Size((int)(maxPoint.X - minPoint.X) + 1, (int)(maxPoint.Y - minPoint.Y) + 1);
                double scalevalue1 = 1;
                Size cuttargetsizefit;
                // Shrinking applies only when every brush is shown smaller than its source region
                // on both axes. Taking the larger ratio keeps the scaled crop at least as large as
                // every container. Example: a 1000x800 region in a 250x400 container gives ratios
                // 0.25 and 0.5, so scalevalue1 is 0.5 and a 1001x801 box fits to 500.5x400.5.
                if (sc.Width < 1 && sc.Height < 1)
                {
                    scalevalue1 = Math.Max(sc.Width, sc.Height);
                    cuttargetsizefit = new Size(cuttargetsize.Width * scalevalue1, cuttargetsize.Height * scalevalue1);
                }
                else
                {
                    cuttargetsizefit = cuttargetsize;
                }

                string sretid = Guid.NewGuid().ToString() + this.ID.Substring(this.ID.LastIndexOf('.'));

                // A cut happens when it is forced, or when the fitted size times scalevalue is
                // under 90% of the current width or height and the image is over 600 pixels on
                // some side. Example: a 2000x1500 image with a 500x400 fit at scale 1 gives 0.25,
                // so it is cut. A 500x500 image is never cut unless forced; the method then
                // returns false and nothing changes.
                if (forbidden || (cuttargetsizefit.Width * scalevalue / Width < 0.9 || cuttargetsizefit.Height * scalevalue / Height < 0.9) && (Height > 600 || Width > 600))
                {

                    // When the file exists on disk, the crop is made from that file rather than
                    // from the in-memory bitmap. The last argument passes the longer side of the
                    // scaled fit as the target size.
                    string sr = LoadUtils.MakeFilePath("image", this.ID);
                    if (File.Exists(sr))
                    {
                        string sretstr = LoadUtils.MakeFilePath("image", sretid);
                        Helps.CutImageThrumb(sr, sretstr, (int)minPoint.X, (int)minPoint.Y, (int)cuttargetsize.Width, (int)cuttargetsize.Height, (int)(Math.Max(cuttargetsizefit.Width * scalevalue, cuttargetsizefit.Height * scalevalue)));

                        BitmapSource c= LoadUtils.GetStorageImageByFullPath(sretstr);
                        if (c == null)
                        {
                            return false;
                        }
                        // A zero-width decode falls back to the shell size. This branch adopts the
                        // crop without setting isadded.
                        if (c.PixelWidth == 0)
                        {
                            FileInfo info = new FileInfo(sretstr);
                            Size s = Helps.GetImageSizeByShell(info);
                            if (s.Width == 0)
                            {
                                if (info.Exists)
                                {
                                    throw new Exception("图片存在但获取图片宽高失败，重启软件可能可以解决这个问题");
                                }
                                else
                                {
                                    throw new Exception("图片不存在");
                                }
                            }
                            else
                            {
                                ID = sretid;
                                ImageOriginal = null;
                                this.Image = c;
                                Width = s.Width;
                                Height = s.Height;
                                scalevalue1 *= scalevalue;
                                c = null;
                            }
                        }
                        else
                        {
                            ID = sretid;
                            ImageOriginal = null;
                            this.Image = c;

                            Width = image.PixelWidth;
                            Height = image.PixelHeight;
                            scalevalue1 *= scalevalue;
                            isadded = true;
                        }
                    }
                    else
                    {
                        // With no file on disk, the in-memory bitmap is rendered into a new bitmap
                        // sized to the scaled fit plus one pixel, with the box's top-left corner
                        // moved to the origin.
                        WriteableBitmap wbr = new WriteableBitmap((int)(cuttargetsizefit.Width * scalevalue) + 1, (int)(cuttargetsizefit.Height * scalevalue) + 1);
                        Image im = new Image();
                        im.Source = image;
                        double originalscale = scalevalue1;
                        scalevalue1 *= scalevalue;
                        // scalevalue1 now combines the fit ratio with the caller's scale. When a
                        // caller scale other than 1 was applied on top, a second render at the fit
                        // ratio alone is kept in ImageOriginal, so that SetBigImage() can restore
                        // it.
                        if (scalevalue1 != 1)
                        {
                            TransformGroup g = new TransformGroup();
                            g.Children.Add(new ScaleTransform { ScaleX = scalevalue1, ScaleY = scalevalue1 });
                            g.Children.Add(new TranslateTransform { X = -minPoint.X * scalevalue1, Y = -minPoint.Y * scalevalue1 });
                            wbr.Render(im, g);
                            wbr.Invalidate();
                            if (scalevalue != 1)
                            {
                                WriteableBitmap originalBitmap = new WriteableBitmap((int)(cuttargetsizefit.Width) + 1, (int)(cuttargetsizefit.Height) + 1);
                                TransformGroup g1 = new TransformGroup();
                                g1.Children.Add(new ScaleTransform { ScaleX = originalscale, ScaleY = originalscale });
                                g1.Children.Add(new TranslateTransform { X = -minPoint.X * originalscale, Y = -minPoint.Y * originalscale });
                                originalBitmap.Render(im, g1);
                                originalBitmap.Invalidate();
                                ImageOriginal = originalBitmap;
                                isadded = true;
                            }
                        }
                        else
                        {
                            wbr.Render(im, new TranslateTransform { X = -minPoint.X, Y = -minPoint.Y });
                            wbr.Invalidate();
                        }
                        // A zero-width render returns false before ID or Image change.
                        if (wbr.PixelWidth == 0)
                        {
                            return false;
                        }
                        ID = sretid;
                        
                        // The render is saved to storage under the new ID, and the bitmap that
                        // comes back becomes Image.
                        BitmapImage b=LoadUtils.SaveImage(wbr, sretid, "image");
                        Image = b;
                        Width = wbr.PixelWidth;
                        Height = wbr.PixelHeight;
                        isadded = true;
                    }
                    if (scalevalue1 != 1 && scalevalue != 1)
                    {
                        isadded = true;
                    }
                    // The crop is a new stored file, so the snapshot fields are reset: it is
                    // marked saved, with no local source name and zero length.
                    IsSaved = true;
                    LocalFileName = null;

                    this.Length = 0;


                    // Each brush is pointed at the new ID and its region is moved into the crop's
                    // coordinates. Example: a box top-left at (200,100), a brush at TranX 300 and
                    // a combined scale of 0.5 give TranX 50.
                    foreach (CutInfo cb in usedto)
                    {
                        cb.Useto.ImageBrushUrl = this.ID;
                        cb.Useto.TranX = (cb.Useto.TranX - minPoint.X) * scalevalue1;
                        cb.Useto.TranY = (cb.Useto.TranY - minPoint.Y) * scalevalue1;
                        cb.Useto.Width = cb.Useto.Width * scalevalue1;
                        cb.Useto.Height = cb.Useto.Height * scalevalue1;
                        if (israisechange)
                        {
                            cb.Useto.ImageFrom = null;
                            cb.Useto.MyImageBrush = null;
                            cb.Useto.MakeBrush();
                        }
                    }
                }
                return isadded;
            }
            catch (Exception e)
            {

                // The report carries the exception type, stack trace, message and a fresh GUID;
                // the caller only sees false.
                FaultMessage fm = new FaultMessage
                {
                    ExceptionType = e.GetType().ToString(),
                    Track = e.StackTrace,
                    GuidName = Guid.NewGuid().ToString(),
                    IsBroken = "0",
                    Version = 8.9.ToString(),
                    Message = e.Message,
                    ErrorCode = 0
                };
                App.UploadFaultMessage(fm);
                return false;
            }
        }


        BitmapSource image;
        /// <summary>
        /// Once a bitmap is set, an ID without a dot locks it, and later assignments are ignored,
        /// null included. Otherwise a new value replaces the old one and raises changes for Image
        /// and ShowSet.
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                return image;
            }
            set
            {
                if (ID != null && !ID.Contains(".")
                    && image != null)
                {
                    return;
                }
                if (image != value)
                {
                    image = null;
                    image = value;
                    RaisePropertyChanged("Image");
                    RaisePropertyChanged("ShowSet");
                }
            }
        }

        /// <summary>
        /// Holds the full-scale crop that cutImage keeps when it also applied a caller scale other
        /// than 1. SetBigImage() consumes it and clears it.
        /// </summary>
        public BitmapSource ImageOriginal
        {
            get;
            set;
        }





        /// <summary>
        /// Releases the bitmap, first writing it to the image store if no copy is there yet, so it
        /// can be read back later by ID. It only acts when a bitmap is loaded and the ID has a dot.
        /// Pending brushes are notified either way.
        /// </summary>
        public void unloadimage(bool isbackup, bool israisechange)
        {
            if (image != null && this.ID.Contains("."))
            {
                #region 本地快照
                if (!LoadUtils.IsInStore(ID, "image"))
                {
                    LoadUtils.WriteBitmapSourceToStore(image, ID, "image");
                }
                Image = null;



                #endregion
                ImageOriginal = null;
                if (isbackup)
                {


                    // With isbackup, five seconds later the stored file is copied to the temp
                    // image area unless a copy is already there; any copy error is ignored. The
                    // delayed action reads ID when it runs, so a later ID change affects which
                    // file gets copied.
                    int f = 5000;
                    Action d = new Action(() =>
                    {
                        try
                        {
                            if (!LoadUtils.IsInStore(ID, "tempimage"))
                            {
                                File.Copy(LoadUtils.MakeFilePath("image", ID), LoadUtils.MakeFilePath("tempimage", ID));
                            }
                        }
                        catch { }

                    });
                    UIHelper.SetTimeout(f, d);
                }
            }
            raiseUsedTo(israisechange);
        }

        /// <summary>
        /// Installs a pending brush list and loads the image with brush rebuilds. _isfailcut lets a
        /// failed load fall back to cutting.
        /// </summary>
        internal void LoadUsedtoImage(List<CutInfo> _usedto, bool _isfailcut)
        {
            isfailecut = _isfailcut;
            usedto = _usedto;
            LoadImage(isfailecut, true, false);
        }

        /// <summary>
        /// Set by LoadImage and read by checkImageLoaded. It is cleared before cutting and at the
        /// end of each check, so at most one cut is tried.
        /// </summary>
        bool isfailecut;
        /// <summary>
        /// Reads the bitmap for ID from storage. If storage returns nothing, the pending brushes
        /// are dropped without being rebuilt and false is returned. If the bitmap has zero height,
        /// it is checked again one second later, after a message and the file's folder are shown
        /// when openexplor is set. So false here does not yet mean the load failed. An exception
        /// returns false.
        /// </summary>
        internal bool LoadImage(bool _isfailcut, bool israisechange, bool openexplor = false)
        {
            try
            {
                isfailecut = _isfailcut;
                BitmapImage bi = LoadUtils.GetStorageImage(this.ID, ResourceTypeEnum.Image);
                if (bi == null)
                {
                    if (Usedto != null)
                    {
                        usedto.Clear();
                    }
                    this.Usedto = null;
                    raiseUsedTo(israisechange);
                    return false;
                }
                Image = bi;

                bool IsHaveImage = image != null && image.PixelHeight != 0;
                if (!IsHaveImage)
                {

                    int f = 1000;
                    Action d = new Action(() =>
                    {
                        if (openexplor)
                        {
                            MessageBox.Show("该图片可能已损坏,您可以删除后重新加载源文件");
                            // The argument uses the /select form of the Windows Explorer command
                            // line, with the path in quotes.
                            string argument = "/select, \"" + LoadUtils.MakeFilePath("image", ID) + "\"";
                            Helps.openFileExplorer(argument);
                        }
                        checkImageLoaded(israisechange);
                    });
                    UIHelper.SetTimeout(f, d);
                }
                else
                {
                    raiseUsedTo(israisechange);
                }

                return IsHaveImage;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Delayed follow-up to a zero-height load. A bitmap that is still missing is cleared. If a
        /// cut fallback was requested, one cut at full scale is tried and the check runs once more;
        /// the flag is then off, so that second check ends in raiseUsedTo. A failed cut also tells
        /// the user to compress images or shrink layers.
        /// </summary>
        void checkImageLoaded(bool israisechange)
        {
            if (image == null || this.image.PixelHeight == 0)
            {
                Image = null;
                if (isfailecut)
                {
                    isfailecut = false;
                    if (cutImage(1, israisechange, false) == false)
                    {
                        Image = null;
                        MessageBox.Show("压缩失败，可以尝试点击压缩按钮，压缩所有图片或拉小图层再次加载");
                        checkImageLoaded(israisechange);
                    }
                    else
                    {
                        checkImageLoaded(israisechange);
                    }
                }
                else
                {
                    raiseUsedTo(israisechange);
                }
            }
            else
            {
                raiseUsedTo(israisechange);
            }
            isfailecut = false;

        }

        /// <summary>
        /// Brings the pending brushes up to date and then forgets them. With israisechange, each
        /// brush is rebuilt (or unlinked first when there is no bitmap), and changes for ImageFrom,
        /// Image and ShowSet are raised. With false, the brushes are left as they are. Either way
        /// the list is emptied and set to null.
        /// </summary>
        public void raiseUsedTo(bool israisechange)
        {
            #region 改变图片
            if (Usedto == null)
            {
                return;
            }
            if (Helps.Count(usedto) > 0)
            {
                if (israisechange)
                {
                    foreach (CutInfo cb in usedto)
                    {
                        if (image == null)
                        {
                            cb.Useto.ImageFrom = null;
                            cb.Useto.MyImageBrush = null;
                        }
                        cb.Useto.MakeBrush();
                        if (image != null)
                        {
                            cb.Useto.RaisePropertyChanged("ImageFrom");
                            RaisePropertyChanged("Image");
                            RaisePropertyChanged("ShowSet");
                        }
                    }
                }
            }


            #endregion

            usedto.Clear();
            Usedto = null;
        }

        public override string ToString()
        {
            return RT.ToString();
        }

        bool _isDisposed = false;

        /// <summary>
        /// The first call with disposing true drops the bitmap references and pending brushes. Any
        /// first call, even with false, marks the object disposed, so later calls do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Image = null;
                    ImageOriginal = null;
                    if (Usedto != null && Helps.Count(usedto) > 0)
                    {
                        usedto.Clear();
                    }
                    Usedto = null;
                }
            }
            _isDisposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
        }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// Pairs a brush with the on-screen size of its container; cutImage compares the two to decide
    /// how far the crop can be shrunk.
    /// </summary>
    public class CutInfo
    {
        private CutInfo() { }


        public CutInfo(ImageBrushValue im, Size csize)
        {
            this.Useto = im;
            this.Containersize = csize;
        }

        public ImageBrushValue Useto
        {
            get;
            set;
        }

        public Size Containersize
        {
            get;
            set;
        }

        /// <summary>
        /// Calls CutImage on the brush's ImageFrom, passing this entry, so the source is cut down
        /// to just this brush's region.
        /// </summary>
        public void cut()
        {
            this.Useto.ImageFrom.CutImage(this);
        }
    }
}
