/*
 * Shows one image through its ForeFill brush, an ImageBrushValue, while the container's own Fill
 * is made transparent. Constructors size the container from the image, fix it at 200 by 200, or
 * copy layout and effect settings from another container. When AttachedText is set, Edit loads the
 * font if needed and then either converts the ink into text boxes through
 * MainPage.viewModel.ConvertInkToText or opens a text dialog; otherwise it opens an
 * EditConfirmWindow whose choice drives ForeFill. Several overrides call the base container first
 * and then add ForeFill and the attached text to its image lookups, usage tracking and
 * replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;
using ValriLia.PSDImport;
using ValriLia.PSDImport.Builders;
using ValriLia.Model.Animation;


namespace ValriLia
{
    /// <summary>
    /// 图片容器，用于显示图片，主控件继承自ContainerBase
    /// </summary>
    [DataContract]
    public class ImageContainer : ContainerBase
    {
        /// <summary>
        /// When non-null, Edit routes to text editing, and SetUsedTime, GetImageNameList and
        /// GetImages also take in this text's images.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public TextContainer AttachedText
        {
            get { return attachedText; }
            set { attachedText = value; }
        }

        /// <summary>
        /// PSD 墨迹数据：记录布局引擎产生的任意切分。
        /// 非 null 时表示此图片容器由墨迹生成，修改文字后需重新执行切分。
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public InkSplitData InkSplit
        {
            get { return inkSplit; }
            set { inkSplit = value; }
        }

        private TextContainer attachedText = null;
        private InkSplitData inkSplit = null;
        /// <summary>
        /// Backing field for ForeFill; the brush that actually draws the image, null only when no
        /// constructor created it.
        /// </summary>
        private ImageBrushValue foreFill = null;
        /// <summary>
        /// Makes Dispose act once; it is set even on the non-disposing path.
        /// </summary>
        private bool _isContainerDisposed = false;

        public ImageContainer() { }

        /// <summary>
        /// 初始化一个图片容器根据一些参数，图片容器宽高随图片自适应windowsize
        /// </summary>
        /// <param name="tu">图片</param>
        /// <param name="windowsize">容器的宽高</param>
        /// <param name="insertscarevalue">图片容器相对于窗口大小的缩放比例值</param>
        public ImageContainer(BaseImage tu, Size windowsize, double insertscarevalue)
        {
            // Undo is off while the initial values are set, so construction leaves no undo
            // entries; it is switched back on at the end.
            UndoManager.IsUndoEnable = false;
            foreFill = new ImageBrushValue(tu, false);
            Fill.TypeBrush = TypeBrush.TransParent;
            Size scaler = Helps.FitTosize(new Size(tu.Width, tu.Height), windowsize);
            // The fitted size is scaled by insertscarevalue; for example a fitted size of 400 by
            // 300 with 0.5 gives a 200 by 150 container.
            width = scaler.Width * insertscarevalue;
            height = scaler.Height * insertscarevalue;

            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// 初始化一个图片容器根据一些参数，图片容器宽高，固定为200/200
        /// </summary>
        /// <param name="imagename">图片名字</param>
        /// <param name="isBorder">是否需要添加边框</param>
        public ImageContainer(string imagename, bool isBorder = false)
        {
            UndoManager.IsUndoEnable = false;
            foreFill = new ImageBrushValue(imagename, isBorder);
            foreFill.CanTile = Visibility.Visible;
            Fill.TypeBrush = TypeBrush.TransParent;
            width = 200;
            height = 200;

            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// 初始化一个图片容器，一些参数，宽高跟图片大小自适应
        /// </summary>
        /// <param name="tu">图片</param>
        public ImageContainer(BaseImage tu)
        {
            UndoManager.IsUndoEnable = false;
            foreFill = new ImageBrushValue(tu, false);
            Fill.TypeBrush = TypeBrush.TransParent;
            width = tu.Width;
            height = tu.Height;
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// 仅用于导出大图
        /// </summary>
        /// <param name="tu"></param>
        /// <param name="useness"></param>
        public ImageContainer(BaseImage tu, string useness)
        {
            // A non-empty useness shows a message and returns before foreFill is created, so
            // ForeFill stays null; this constructor also leaves undo untouched and builds its
            // brushes right away.
            if (useness != "")
            {
                MessageBox.Show("该方法仅用于导出大图");
                return;
            }
            foreFill = new ImageBrushValue(tu, "");
            Fill.TypeBrush = TypeBrush.TransParent;
            width = tu.Width;
            height = tu.Height;
            MakeBrush();
        }

        /// <summary>
        /// 初始化一个图片容器，一些参数从cb里面来,图片容器大小跟随图片自适应，调用此方法时会直接清空splayroot
        ///包含所要图片处理图层相同的属性
        /// </summary>
        /// <param name="cb">一些参数容器</param>
        /// <param name="tu">图片</param>
        public ImageContainer(ContainerBase cb, BaseImage tu)
        {
            // Copies geometry, padding, effects, rotation, skew and opacity from cb; some are
            // written straight to fields (showBlured, width, showXFlip and so on) rather than
            // through their properties.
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

            foreFill = new ImageBrushValue(tu, false);
            // For sources that are not text containers, the brush size comes from fitting the
            // copied container size against the image size; a TextContainer source keeps the
            // brush's own size.
            if (!(cb is TextContainer))
            {
                Size cbfit = Helps.FitTosize(new Size(width, height), new Size(tu.Width, tu.Height));
                this.foreFill.Width = cbfit.Width;
                this.foreFill.Height = cbfit.Height;
            }

            this.ShowMask = cb.ShowMask;
            this.ShowMaskImage = cb.ShowMaskImage;
            this.MaskImageBrush = cb.MaskImageBrush;
            this.Mask = cb.Mask;
            this.showXFlip = cb.ShowXFlip;
            this.showYFlip = cb.ShowYFlip;

            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// Forwarded to the image brush only when one exists.
        /// </summary>
        public override void needCutImage(Size containerSize)
        {
            if (foreFill != null)
                foreFill.needCutImage(containerSize);
        }

        [DataMember]
        public string ImageURI { get; set; }

        [DataMember]
        public double StrokeAngle { get; set; }

        public override void resetsize()
        {
            // Takes the brush size as is; resetFitSize instead fits the brush size into the
            // current container size.
            this.Width = this.ForeFill.Width;
            this.Height = this.ForeFill.Height;
        }

        public override void resetFitSize()
        {
            Size scaler = Helps.FitTosize(new Size(this.ForeFill.Width, this.ForeFill.Height), new Size(this.Width, this.Height));
            this.Width = scaler.Width;
            this.Height = scaler.Height;
        }

        /// <summary>
        /// 根据给定的模板，寻找给定的图片名称
        /// </summary>
        /// <param name="imagebrush"></param>
        /// <returns></returns>
        public override ImageType GetImageType(ImageBrushValue imagebrush)
        {
            // The base lookup wins; only a NotFoundImage result goes on to test ForeFill and then
            // the brush-on-brush image.
            ImageType type = base.GetImageType(imagebrush);
            if (type != ImageType.NotFoundImage)
                return type;

            if (this.ForeFill != null && this.ForeFill == imagebrush)
                return ImageType.ImageContainerImage;

            if (this.BrushOnBrush != null && this.BrushOnBrush.ImageBrushValue == imagebrush)
                return ImageType.BrushOnImage;

            return ImageType.NotFoundImage;
        }

        /// <summary>
        /// 获得或设置当前风格，一般用于图片容器鼠标移动到风格图片上进行当前风格的赋值
        /// </summary>
        public ContainerBase SelectedStyle
        {
            // The getter always returns null; only the setter matters, applying the style without
            // resizing to it and without copying animations.
            get
            {
                return null;
            }
            set
            {
                if (value == null) return;
                SetStyle(value, false, false);
            }
        }

        public override double UpdateImageClip(double dx, double dy, double widthInc, double heightInc)
        {
            // Pixel deltas become fractions of the container size; with a flip the offset and size
            // arguments swap and change sign. For width 200 and dx 20, no flip passes 0.1 as the
            // offset, X-flipped passes -0.1 as the size.
            double a = foreFill.UpdateImageClip(showXFlip ? (-widthInc / this.width) : (dx / this.width),
                                                showYFlip ? (-heightInc / this.height) : (dy / this.height),
                                                showXFlip ? (-dx / this.width) : (widthInc / this.width),
                                                showYFlip ? (-dy / this.height) : (heightInc / this.height));
            // Any horizontal change scales the result by Width, otherwise by height, turning the
            // fraction back into pixels.
            if (dx != 0 || widthInc != 0)
                return a * this.Width;
            return a * this.height;
        }


        public override void MakeBrush()
        {
            // Base brushes first, then the image brush.
            base.MakeBrush();
            if (this.foreFill != null)
                foreFill.MakeBrush();
        }

        public override void SetStyle(ContainerBase cb, bool resizetostylesize, bool iscopyanimation)
        {
            try
            {
                if (cb == null)
                    return;
                // The style is applied from a deep clone, so the resizing below never touches the
                // source cb.
                ContainerBase clone = Helps.DeepClone<ContainerBase>(cb);
                clone.MakeBrush();
                if (!resizetostylesize)
                {
                    Size rate = Helps.FitTosize(new Size(clone.Width, clone.height), new Size(this.width, this.height));
                    // scaler = width² / rate.Width / clone.Width; for width 200, clone.Width 100
                    // and rate.Width 200 it is 2, so border thickness and corner radius double
                    // while the size becomes this container's size.
                    double scaler = this.width * this.width / rate.Width / clone.Width;
                    clone.Width = this.Width;
                    clone.Height = this.Height;
                    clone.BorderThickness *= scaler;
                    clone.CornerRadius *= scaler;
                }
                base.SetStyle(clone, resizetostylesize, iscopyanimation);
            }
            catch (Exception ex)
            {
                // Any failure is shown in a message box and not rethrown, leaving the style partly
                // or not applied.
                MessageBox.Show(ex.Message);
            }
        }

        public override void ClearData()
        {
            base.ClearData();
        }

        public override void ReplaceImage(BaseImage oldimage, BaseImage newimage, bool isunloadimg)
        {
            // Matches by comparing the brush URL with the old image's ID; isunloadimg is not used
            // here.
            if (ForeFill.ImageBrushUrl == oldimage.ID)
            {
                ForeFill.ChangeImage(newimage, false);
            }
        }

        /// <summary>
        /// 跟序列化相关
        /// </summary>
        /// <returns></returns>
        public override bool IsFormatFirst()
        {
            bool result = base.IsFormatFirst();
            if (result) return result;
            // A null ForeFill gives false once the base has said false.
            if (ForeFill == null) return false;
            // Besides the brush's own answer, size rules apply: container area under 2,000,000
            // with a .jpg source over 4,000,000 pixels, or area between 250,000 and 2,000,000 with
            // a .png source over 4,000,000. A 1000 by 1000 container with a 3000 by 2000 jpg gives
            // true. EndsWith is case-sensitive, so ".JPG" does not match.
            if (ForeFill.IsFormatFirst()
                || (this.width * this.height < 2000000 && ForeFill.ImageBrushUrl.EndsWith(".jpg") && ForeFill.ImageFrom.Width * ForeFill.ImageFrom.Height > 4000000)
                || (this.width * this.height > 250000 && this.width * this.height < 2000000 && ForeFill.ImageBrushUrl.EndsWith(".png") && ForeFill.ImageFrom.Width * ForeFill.ImageFrom.Height > 4000000))
                return true;
            return result;
        }

        public override void SetUsedTime()
        {
            base.SetUsedTime();
            try
            {
                // Any exception from the brush is swallowed, so the attached text is still
                // processed; a CutInfo with the current size is recorded only for images in
                // MoldViewModel.LayouterImages.
                foreFill.AddUser();
                if (MoldViewModel.LayouterImages.Contains(foreFill.ImageFrom))
                    foreFill.ImageFrom.AddUsedtolist(new CutInfo(foreFill, new Size(this.width, this.height)));
            }
            catch { }

            if (attachedText != null)
            {
                try { attachedText.SetUsedTime(); }
                catch { }
            }
        }

        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            try
            {
                // Passes the container size along with the image id so the brush can record usage
                // at this size.
                foreFill.SetUsedTime(imageid, width, height);
            }
            catch { }

            if (attachedText != null)
            {
                try { attachedText.SetUsedTime(imageid); }
                catch { }
            }
        }

        public override void Edit()
        {
            if (attachedText != null)
            {
                // 字体未就绪时先加载字体，再进入文字编辑
                FontClass preFont = attachedText.FontClass;
                // When the font is not ready, a loading overlay is shown and EditText runs from
                // the async callback whether loading succeeded or not; the return stops it from
                // running twice.
                if (!MoldViewModel.InkFontReady(preFont))
                {
                    Loader.ShowLoadingNoTimeout("正在加载字体，请稍候...");
                    ServerFontPool.EnsureFontSourceAsync(preFont, ok =>
                    {
                        Loader.HideLoading();
                        if (!ok)
                            PsdImportLog.Info("[墨迹转文字] 建议字体加载失败（近似字体继续编辑）: " + (preFont != null ? preFont.FontName : "?"));
                        EditText();
                    });
                    return;
                }
                EditText();
            }
            else
            {
                // With neither attached text nor a brush, Edit does nothing.
                if (foreFill != null)
                {
                    EditConfirmWindow editeconfirm = new EditConfirmWindow(false, true, true, true);
                    // The handler removes itself on close, so reopening the window never stacks
                    // handlers.
                    editeconfirm.Closed += editeconfirm_Closed;
                    editeconfirm.Show();
                }
            }
        }

        private void EditText()
        {
            // PSD 墨迹容器 + 无旋转、倾斜与翻转：按切分恢复为独立文本框列表
            if (inkSplit != null
                && RotateAngle == 0 && SkewX == 0 && SkewY == 0
                && !ShowXFlip && !ShowYFlip)
            {
                List<TextContainer> splits = null;
                if (inkSplit.IsVertical)
                {
                    splits = TextLayerBuilder.TrySplitVertAtConversion(inkSplit, attachedText);
                    // A vertical split accepts one or more pieces, a horizontal one needs more
                    // than one. The list only decides the path, since ConvertInkToText gets the
                    // container and an empty string.
                    if (splits != null && splits.Count >= 1)
                    {
                        MainPage.viewModel.ConvertInkToText(this, "");
                        return;
                    }
                }
                else
                {
                    splits = TextLayerBuilder.TrySplitAtConversion(inkSplit);
                    // 仅多行时替换为分栏文本框，单切分走单行编辑
                    if (splits != null && splits.Count > 1)
                    {
                        MainPage.viewModel.ConvertInkToText(this, "");
                        return;
                    }
                }
            }

            // Fallback editing: a multiline dialog prefilled with the attached text.
            TextBox inputbox = new TextBox();
            inputbox.Text = attachedText.Text;
            inputbox.FontSize = 18;
            inputbox.TextWrapping = TextWrapping.Wrap;
            inputbox.CaretBrush = new SolidColorBrush(Colors.White);
            inputbox.AcceptsReturn = true;
            inputbox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            inputbox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Setting Text raises TextChanged again, but the second pass finds no tab and stops.
            inputbox.TextChanged += (s, es) => //删除Tab替换为空格
            {
                string text = inputbox.Text;
                if (text.Contains("\t"))
                {
                    inputbox.Text = text.Replace("\t", "    ");
                }
            };
            Grid inputgrid = new Grid();
            inputgrid.Children.Add(inputbox);
            OnSubmit originalsubmit = (p) =>
            {
                MainPage.viewModel.ConvertInkToText(this, inputbox.Text);
            };
            // Shared by the cancel and close buttons to turn undo back on after it is switched off
            // just below.
            OnSubmit closed = (p) =>
                {
                    UndoManager.IsUndoEnable = true;
                };
            UndoManager.IsUndoEnable = false;
            Loader.ShowOpDialog("编辑文本", new UserControl { Content = inputgrid, Width = 710, Height = 440 }, OPDialogButtons.SubmitCancel, "应用", originalsubmit, "取消", closed, "关闭", closed, false);
        }

        /// <summary>
        /// 获得所有图片名字，包括图片容器，图片上油墨，附加文字，图片上图片,+++
        /// </summary>
        public override List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            List<string> result = base.GetImageNameList(isincludeBrushTypeNotImage);
            if (foreFill != null)
                result.Add(foreFill.ImageBrushUrl);
            if (attachedText != null)
                result.AddRange(attachedText.GetImageNameList(isincludeBrushTypeNotImage));
            // Drops null names and any without a dot, then removes duplicates, so ["a.png", null,
            // "solid", "a.png"] becomes ["a.png"].
            result = result.Where(p => p != null && p.Contains(".")).Distinct().ToList();
            return result;
        }

        /// <summary>
        /// 获得所有的源图片,包括图片容器，图片上油墨，附加文字，图片上图片,+++
        /// </summary>
        /// <returns></returns>
        public override List<BaseImage> GetImages()
        {
            List<BaseImage> result = base.GetImages();
            // Images are added only if not already present, so the base list, the brush source and
            // the attached text's images give no duplicates.
            BaseImage temp = foreFill.ImageFrom;
            if (temp != null && !result.Contains(temp))
                result.Add(temp);
            if (attachedText != null)
            {
                foreach (var item in attachedText.GetImages())
                {
                    if (item != null && !result.Contains(item))
                        result.Add(item);
                }
            }
            return result;
        }

        public override void GetImagesForReplace(List<BaseImage> images)
        {
            // Only the brush's source image is considered here; neither the base nor the attached
            // text is asked.
            if (foreFill != null && foreFill.ImageFrom != null && !images.Contains(foreFill.ImageFrom))
                images.Add(foreFill.ImageFrom);
        }

        [DataMember]
        public ImageBrushValue ForeFill
        {
            get { return foreFill; }
            set
            {
                // PropertyChanged is raised only when the reference actually changes.
                if (foreFill != value)
                {
                    this.foreFill = value;
                    RaisePropertyChanged("ForeFill");
                }
            }
        }

        private void editeconfirm_Closed(object sender, EventArgs e)
        {
            EditConfirmWindow editconfirm = sender as EditConfirmWindow;
            editconfirm.Closed -= editeconfirm_Closed;
            if (editconfirm.DialogResult == true)
            {
                // Values 0, 1, 3 and 4 each start a different brush action; any other result, 2
                // included, does nothing.
                if (editconfirm.moldseleced == 0)
                {
                    foreFill.EidtImageBrush();
                }
                else if (editconfirm.moldseleced == 1)
                {
                    foreFill.ChangeImageBrush(true);
                }
                else if (editconfirm.moldseleced == 3)
                {
                    foreFill.ChangeImageFromMobile();
                }
                else if (editconfirm.moldseleced == 4)
                {
                    foreFill.openAIDialog();
                }
            }
        }

        /// <summary>
        /// 添加进入的动画(有特定动画)
        /// </summary>
        internal override void addAnimation()
        {
            // Inserts before the last existing animation, so Animations must hold at least one
            // entry or the index of Count - 1 is out of range.
            Animations.Insert(Animations.Count - 1, new MoveAnimation(0.5));
            RaisePropertyChanged("AfterStartAnimations");
        }

        protected override void Dispose(bool disposing)
        {
            // Resources and the base are released only on the first call with disposing true; the
            // flag is set anyway, so a later call does nothing.
            if (!this._isContainerDisposed)
            {
                if (disposing)
                {
                    //要自己定义释放的东西,调了父类的Dispose();  
                    if (foreFill != null)
                        foreFill.Dispose();
                    // Clearing through the property also raises a ForeFill change notification.
                    ForeFill = null;
                    base.Dispose(disposing);
                }
            }
            this._isContainerDisposed = true;
        }
    }
}
