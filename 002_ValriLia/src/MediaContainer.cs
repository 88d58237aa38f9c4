/*
 * Models a layout container whose content is a single media resource (image, GIF, audio or video),
 * held in foreFill as a MediaBrushValue. Constructors build it from a resource, from an image
 * name, or from an existing container whose layout and effects are copied; undo recording is
 * switched off while fields are set. The container tells the rest of the program which media it
 * uses and whether it counts as format-first. It also reports how long it plays, combining its
 * start, end and follow-on animations with the media's clip range. Outer light and shadow are
 * always off for this type.
 */
using System;
using System.Linq;
using System.Windows;
using System.Runtime.Serialization;
using System.Collections.Generic;
namespace ValriLia
{
    [DataContract]
    public class MediaContainer : ContainerBase
    {
        public MediaContainer()
        {

        }
        //背景容器       
        public MediaContainer(MediaResource tu, Size windowsize, double insertscarevalue)
        {
            // Undo is suspended so the initial assignments are not recorded as user edits, then
            // switched back on at the end.
            UndoManager.IsUndoEnable = false;
            this.foreFill = new MediaBrushValue(tu);

            Fill.TypeBrush = TypeBrush.TransParent;

            // Size comes from the decoded image's pixel dimensions, whereas the single-argument
            // constructor uses the resource's Width and Height.
            this.width = tu.Image.PixelWidth;
            this.height = tu.Image.PixelHeight;
            // GIF resources loop automatically, and the extension check ignores case.
            if (tu.Ext.ToLower() == ".gif")
            {
                this.autoLoop = true;
            }
            this.IsReplayChild = true;

            UndoManager.IsUndoEnable = true;
        }

        public MediaContainer(string imagename, bool isBorder = false)
        {
            UndoManager.IsUndoEnable = false;
            foreFill = new MediaBrushValue(imagename, isBorder);
            Fill.TypeBrush = TypeBrush.TransParent;
            // No media dimensions are known here, so a fixed 200 by 200 box is used.
            this.width = 200;
            this.height = 200;
            this.IsReplayChild = true;
            UndoManager.IsUndoEnable = true;
        }

        public MediaContainer(MediaResource tu)
        {
            UndoManager.IsUndoEnable = false;
            this.foreFill = new MediaBrushValue(tu);
            Fill.TypeBrush = TypeBrush.TransParent;
            this.width = tu.Width;
            this.height = tu.Height;

            this.IsReplayChild = true;
            if (tu.Ext.ToLower() == ".gif")
            {
                this.autoLoop = true;
            }
            UndoManager.IsUndoEnable = true;
        }
        //图片容器
        public MediaContainer(ContainerBase cb, MediaResource tu)
        {
            UndoManager.IsUndoEnable = false;
            this.BlurData = cb.BlurData;
            this.BorderBrush = cb.BorderBrush;
            this.BorderThickness = cb.BorderThickness;
            this.CanvasLeft = cb.CanvasLeft;
            this.CanvasTop = cb.CanvasTop;
            this.CornerRadius = cb.CornerRadius;
            this.Height = cb.Height;
            this.Fill = cb.Fill;
            this.PaddingBottom = cb.PaddingBottom;
            this.PaddingLeft = cb.PaddingLeft;
            this.PaddingTop = cb.PaddingTop;
            this.PaddingRight = cb.PaddingRight;
            this.OutLighterEffectData = cb.OutLighterEffectData;
            this.RotateAngle = cb.RotateAngle;
            this.RotateX = cb.RotateX;
            this.RotateY = cb.RotateY;
            this.ShadowEffectData = cb.ShadowEffectData;
            this.showBlured = cb.showBlured;
            this.showOutLighter = cb.showOutLighter;
            this.showShadowed = cb.showShadowed;

            this.Opacity = cb.Opacity;
            this.SkewX = cb.SkewX;
            this.SkewY = cb.SkewY;

            this.width = cb.Width;

            this.foreFill = new MediaBrushValue(tu);
            // The media is fitted into the copied box with Helps.FitTosize, and only the brush
            // takes the fitted size. The container itself keeps the copied box.
            System.Windows.Size imagesize = Helps.FitTosize(new Size(width, height), new Size(tu.Width, tu.Height));
            this.foreFill.Width = imagesize.Width;
            this.foreFill.Height = imagesize.Height;

            ShowMask = cb.ShowMask;
            ShowMaskImage = cb.ShowMaskImage;
            MaskImageBrush = cb.MaskImageBrush;
            Mask = cb.Mask;
            this.showXFlip = cb.ShowXFlip;
            this.showYFlip = cb.ShowYFlip;

            UndoManager.IsUndoEnable = true;

        }

        [DataMember]
        public string ImageURI { get; set; }

        [DataMember]
        public double StrokeAngle { get; set; }

        private bool showasblack;
        /// <summary>
        /// 是否全屏黑屏
        /// </summary>
        [DataMember]
        public override bool Showasblack
        {
            get
            {
                return this.showasblack;
            }
            set
            {
                this.showasblack = value;
                this.RaisePropertyChanged("Showasblack");
            }
        }
        private bool showSetpts = false;
        [DataMember]
        public bool ShowSetpts
        {
            get
            {
                return this.showSetpts;
            }
            set
            {
                this.showSetpts = value;
                this.RaisePropertyChanged("ShowSetpts");
            }
        }


        private double  setpts = 0;
        [DataMember]
        public double Setpts
        {
            get
            {
                return this.setpts;
            }
            set
            {
                this.setpts = value;
                this.RaisePropertyChanged("Setpts");
            }
        }
        /// <summary>
        /// Always reports false. The setter ignores its value and only raises PropertyChanged, so
        /// bound views re-read false.
        /// </summary>
        [DataMember]
        public override bool ShowOutLighter
        {
            get
            {
                return false;
            }
            set
            {
                this.RaisePropertyChanged("ShowOutLighter");
            }
        }

        /// <summary>
        /// Works like ShowOutLighter: shadow is always off for this container.
        /// </summary>
        [DataMember]
        public override bool ShowShadowed
        {
            get
            {
                return false;
            }
            set
            {
                this.RaisePropertyChanged("ShowShadowed");
            }
        }

        /// <summary>
        /// Resizes the container to the brush's current size.
        /// </summary>
        public override void resetsize()
        {
            this.Width = this.foreFill.Width;
            this.Height = this.foreFill.Height;
        }

        /// <summary>
        /// Fits the brush size into the container's box and adopts the result as the new container
        /// size.
        /// </summary>
        public override void resetFitSize()
        {
            Size imagesize = Helps.FitTosize(new Size(ForeFill.Width, ForeFill.Height), new Size(Width, Height));
            this.Width = imagesize.Width;
            this.Height = imagesize.Height;
        }

        /// <summary>
        /// Reading always yields null. Assigning a non-null style applies it without resizing to
        /// the style and without copying its animations.
        /// </summary>
        public ContainerBase SelectedStyle
        {
            get
            {

                return null;
            }
            set
            {
                if (value == null)
                    return;
                this.SetStyle(value, false, false);
            }
        }

        public override void SetStyle(ContainerBase cb, bool resizetostylesize, bool iscopyanimation)
        {

            try
            {
                if (cb == null)
                {
                    return;
                }
                // The style is deep-cloned so the scaling below does not alter the source
                // container.
                ContainerBase cbb = Helps.DeepClone<ContainerBase>(cb);
                cbb.MakeBrush();
                if (!resizetostylesize)
                {
                    Size imagesize = Helps.FitTosize(new Size(cbb.Width, cbb.height), new Size(this.width, this.height));
                    // Scale for border thickness and corner radius. For example, with this.width
                    // 400, a fitted width of 400 and a style width of 200, scale is
                    // 400*400/400/200 = 2, so a border thickness of 3 becomes 6.
                    double scale = this.width * this.width / imagesize.Width / cbb.Width;
                    cbb.Width = this.Width;
                    cbb.Height = this.Height;
                    cbb.BorderThickness *= scale;
                    cbb.CornerRadius *= scale;
                }
                // The clone now carries this container's size, so the base class applies the style
                // to the current box.
                base.SetStyle(cbb, resizetostylesize, iscopyanimation);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public override void ClearData()
        {
            base.ClearData();
        }

        /// <summary>
        /// 
        /// 是否格式优先的容器
        /// </summary>
        /// <returns></returns>
        public override bool IsFormatFirst()
        {
            // The base answer takes precedence; only a false result goes on to the checks on the
            // brush and sizes.
            bool temp = base.IsFormatFirst();
            if (temp == true)
            {
                return temp;
            }

            if (this.ForeFill == null)
            {
                return false;
            }
            // Besides a format-first brush, a large source shown in a small box qualifies. That
            // means a .jpg whose source exceeds 4,000,000 pixels in a box under 2,000,000, or a
            // .png with the same source limit in a box between 250,000 and 2,000,000. For example,
            // a 2500 by 2000 .jpg (5,000,000) in a 1000 by 1000 box (1,000,000) returns true. The
            // extension tests are case-sensitive.
            if (this.ForeFill.IsFormatFirst() || (this.width * this.height < 2000000 && this.ForeFill.ImageBrushUrl.EndsWith(".jpg") && ForeFill.ImageFrom.Width * ForeFill.ImageFrom.Height > 4000000) || (this.width * this.height > 200 * 1250 && this.width * this.height < 2000000 && this.ForeFill.ImageBrushUrl.EndsWith(".png") && ForeFill.ImageFrom.Width * ForeFill.ImageFrom.Height > 4000000))
            {
                return true;
            }
            return temp;
        }

        /// <summary>
        /// Records usage on the brush. When its media is one of MoldViewModel.LayouterMedias, it
        /// also adds a CutMediaInfo with the container's size to that media. Exceptions raised here
        /// are swallowed.
        /// </summary>
        public override void SetUsedTime()
        {
            base.SetUsedTime();
            try
            {
                foreFill.AddUser();
                if (MoldViewModel.LayouterMedias.Contains(this.foreFill.ImageFrom))
                    foreFill.ImageFrom.AddUsedtolist(new CutMediaInfo(this.foreFill, new Size(this.width, this.height)));
            }
            catch
            {

            }
        }

        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            try
            {
                foreFill.SetUsedTime(imageid);
            }
            catch
            {

            }
        }

        public override void Edit()
        {
            if (this.foreFill != null)
                foreFill.EidtImageBrush();
        }

        /// <summary>
        /// Merges the base image names with the brush URL, removes duplicates, and keeps only
        /// non-null names containing a dot. If reading the brush URL fails, it is simply left out.
        /// </summary>
        public override List<string> GetMediaNameList()
        {
            List<string> temp = base.GetImageNameList(false);
            try
            {
                temp.Add(foreFill.ImageBrushUrl);
            }
            catch
            {

            }
            temp = temp.Distinct().Where(p => p != null && p.Contains(".")).ToList();
            return temp;
        }

        public override List<BaseImage> GetImages()
        {
            return base.GetImages();
        }

        /// <summary>
        /// Adds the brush's media to the base list unless it is null or already present.
        /// </summary>
        public override List<MediaResource> GetMedias()
        {
            List<MediaResource> temp = base.GetMedias();
            MediaResource r = foreFill.GetMedia();
            if (r != null && !temp.Contains(r))
                temp.Add(r);
            return temp;
        }

        /// <summary>
        /// 用于加载排版配置文件进行
        /// 图片生成
        /// </summary>
        [DataMember]
        public MediaBrushValue ForeFill
        {
            get { return foreFill; }
            set
            {
                if (foreFill != value)
                {
                    this.foreFill = value;
                    this.RaisePropertyChanged("ForeFill");
                }
            }
        }
        private MediaBrushValue foreFill;
        [DataMember]
        public bool AutoLoop
        {
            get { return this.autoLoop; }
            set
            {
                this.autoLoop = value;
                this.RaisePropertyChanged("AutoLoop");
            }
        }

        private bool autoLoop;

        public override System.Windows.Visibility DisplayMedia
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Always Collapsed and never serialized; assignments are ignored.
        /// </summary>
        [IgnoreDataMember]
        public override System.Windows.Visibility Animationable
        {
            get
            {
                return System.Windows.Visibility.Collapsed;
            }
            set
            {

            }
        }
        /// <summary>
        /// Reports no animation layer only when the computed duration is zero and the clip has zero
        /// length.
        /// </summary>
        public override bool HasSetAnimationLayer(bool withchild)
        {
            MediaBrushValue temp = this.ForeFill;
            if (GetCalCuteDuration(withchild) == 0 && (temp.ClipEndTime - temp.ClipStartTime == 0))
                return false;
            return true;
        }

        /// <summary>
        /// Deletable exactly when the container is collapsed; withchild does not change the answer.
        /// </summary>
        public override bool CanDeletedLayer(bool withchild)
        {
            if (IsVisible == Visibility.Collapsed)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// First sums the start skip and play time, the end play time, and the skip plus play of
        /// each follow-on animation. If the end animation waits for the container itself or for the
        /// parent's end, the clip length can extend that sum. If it follows the parent's start, the
        /// end animation's stop time sets the length instead.
        /// </summary>
        public override double GetCalCuteDuration(bool withchild)
        {
            double total = this.StartAnimation.SkipTime;
            total += this.StartAnimation.GetPlayTimeLong();
            total += this.EndAnimation.GetPlayTimeLong();
            foreach (Model.Animation.AnimationBase ab in this.AfterStartAnimations)
            {
                total += ab.SkipTime + ab.PlayTime;
            }
            {
                if (EndAnimation.StartCondition == StartConditionEnum.SelfPlayed || EndAnimation.StartCondition == StartConditionEnum.ParentEnd)
                {
                    {
                        total += this.EndAnimation.SkipTime;
                        MediaBrushValue mb = ForeFill;
                        MediaResource mr = ForeFill.ImageFrom;
                        // Audio counts only when it is present, displayed and not muted; video
                        // counts only when present and displayed. With neither, the container
                        // plays for zero time.
                        bool hasa = mr.HasA && mb.DisplayA && mb.Volume != 0;
                        bool hasv = mr.HasV && mb.DisplayV;
                        if (hasv || hasa)
                        {
                            {
                                double duration = mb.ClipEndTime - mb.ClipStartTime;
                                // An empty or inverted clip range yields zero even when animations
                                // exist.
                                if (duration <= 0)
                                {
                                    return 0;
                                }
                                // Worked example: start skip 1, start play 2, end play 1, one
                                // follow-on with skip 0.5 and play 1.5, and end skip 0.5 give a
                                // total of 6.5. A 10-second clip then gives 10 + 6.5 - 2 - 2 =
                                // 12.5, and Math.Max returns 12.5.
                                duration += total - this.StartAnimation.GetPlayTimeLong();
                                foreach (Model.Animation.AnimationBase ab in this.AfterStartAnimations)
                                {
                                    duration -= ab.SkipTime + ab.PlayTime;
                                }
                                return Math.Max(total, duration);

                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
                else if (EndAnimation.StartCondition == StartConditionEnum.ParentStart)
                {
                    // The length becomes the end animation's stop time plus its play time, and the
                    // earlier sum is discarded.
                    total = this.EndAnimation.StopTime + this.EndAnimation.GetPlayTimeLong();
                    // Side effect: a start skip at or past the stop time is pulled back to one
                    // less than the stop time.
                    if (this.StartAnimation.SkipTime >= this.EndAnimation.StopTime)
                    {
                        this.StartAnimation.SkipTime = this.EndAnimation.StopTime - 1;
                    }
                    return total;
                }
            }
            // Any other start condition returns the plain animation sum.
            return total;
        }
    }
}
