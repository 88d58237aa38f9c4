/*
 * A folder is a container that wraps a nested Paper page and forwards most work to it. Font, text,
 * image, duration and used-time calls recurse into the page's containers. Border, fill and corner
 * properties are read and written straight through to the page, so the folder has no brush of its
 * own. Many methods first create a page when none exists, sized to the folder and with a
 * transparent fill, so later steps can rely on it. Resizing links folder and page sizes through
 * scale ratios, and the export path rounds both to even whole pixels. Undo recording is switched
 * off while a page is created, and the earlier state is restored afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Windows.Media.Effects;
namespace ValriLia
{
    [DataContract]
    public class FolderContainer : ContainerBase
    {
        /// <summary>
        /// The nested page. It holds the folder's fill, border and corner values as well as its
        /// inner containers.
        /// </summary>
        Paper child;
        /// <summary>
        /// Backing field for SelectedChild. It is set while EditableContainers is read and cleared
        /// on dispose.
        /// </summary>
        ContainerBase selectedChild;
        // The caller's undo state, read before the base constructor turns undo back on.
        bool undoenableatnew = UndoManager.IsUndoEnable;
        public FolderContainer()
        {
            // Undo is turned off while the nested page is built, so creating a folder records no
            // undo steps, and the caller's undo state comes back at the end.
            UndoManager.IsUndoEnable = false;
            
            child = new Paper();
            UndoManager.IsUndoEnable = false;
            child.Rescale = false;
            // Fill reads through to child, so this makes the new page's background transparent and
            // must come after the page is created.
            Fill.TypeBrush = TypeBrush.TransParent;
            UndoManager.IsUndoEnable = undoenableatnew;
        }
        public override void needCutImage(Size containerSize)
        {
            // The folder's own layers and the nested page are prepared with the same container
            // size.
            base.needCutImage(containerSize);
            child.needCutImage(containerSize);
        }
        public override ImageType GetImageType(ImageBrushValue imagebrush)
        {
            // Fill and border are looked up on the page because the folder's Fill and BorderBrush
            // read through to it, while the mask image belongs to the folder. The checks run fill,
            // then border, then mask, so a brush used in more than one place is reported by the
            // first match.
            if (Child != null && Child.Fill != null && Child.Fill.ImageBrushValue != null && Child.Fill.TypeBrush == TypeBrush.ImageBrush &&
                Child.Fill.ImageBrushValue == imagebrush)
            {
                return ImageType.FillBrushImage;
            }
            if (Child != null && Child.BorderBrush != null && Child.BorderBrush.TypeBrush == TypeBrush.ImageBrush && Child.BorderBrush.ImageBrushValue != null &&
                Child.BorderBrush.ImageBrushValue == imagebrush)
            {
                return ImageType.BorderBrushImage;
            }
            if (MaskImageBrush != null && MaskImageBrush == imagebrush)
            {
                return ImageType.MaskImage;
            }
            return ImageType.NotFoundImage;
        }
        public override void UsedFonts(List<FontClass> usedfonts)
        {
            // Only the page's containers are searched; the folder adds no fonts of its own.
            foreach (ContainerBase container in Child.Containers)
            {
                container.UsedFonts(usedfonts);
            }
        }
        public override void UsedFontText(List<ITextContainer> texts)
        {
            foreach (ContainerBase container in Child.Containers)
            {
                container.UsedFontText( texts);
            }
        }
        public override bool IsContentText(string searchtext,bool isignoreupper)
        {
            return Child.IsContentText(searchtext,isignoreupper);
        }
        public override bool IsFormatFirst()
        {
            bool result = base.IsFormatFirst();
            // Any opacity below 1 forces true, whatever the base class decided.
            if (Opacity < 1)
                return true;
            return result;
        }
        public override bool IsFormatFirstBeforeExportImage()
        {
            // Returns true when any effect-bearing container in the page, with its rect size
            // multiplied by this folder's rect size divided by its width-to-height ratio, exceeds
            // 8,000,000. Example: rect size 400 with width 200 and height 100 gives a scale of 400
            // / 2 = 200, so a child rect size of 50,000 becomes 10,000,000 and returns true. With
            // height 0 the ratio is infinite or NaN, so no container passes the test.
            double rect = this.GetRectSize();
            double aspectratio=this.width/this.height;
            double scaleValue = rect / aspectratio;
            foreach (ContainerBase container in child.Containers.Where(p => p.HasEffect()))
            {
                double rectsize = container.GetRectSize()*scaleValue;
                if (rectsize > 8000000)
                    return true;
            }
            return false;
        }
        public override void ReplaceImage(BaseImage oldimage, BaseImage newimage, bool isunloadimg)
        {
            // Images are replaced on the folder and in the page, and then the page's brushes are
            // rebuilt so the new image is used.
            base.ReplaceImage(oldimage, newimage,isunloadimg);
            child.ReplaceImage(oldimage, newimage,isunloadimg);
            child.MakeBrush();
        }
        public override void ReplaceText(string searchtext, string newtext, bool isignoreupper)
        {
            child.ReplaceText(searchtext, newtext, isignoreupper);
        }
        public override void ReplaceAllText(string oldtext, string newtext, System.Type type)
        {
            child.ReplaceAllText(oldtext, newtext, type);
        }
        public override void ReplaceSplitText(string newtext)
        {
            child.ReplaceSplitText(newtext);
        }
        public override void MakeBrush()
        {
            base.MakeBrush();
            // A missing page is recreated at the folder's size with a transparent fill, the same
            // pattern several methods below repeat before touching child.
            if (Child == null)
            {
                child = new Paper();
                child.width = this.width;
                child.height = this.height;
                child.Fill.TypeBrush = TypeBrush.TransParent;
            }
            child.MakeBrush();
        }
        #region 适应尺寸的计算
        public override Size FitSize(Size prisonsize, ImageBrushValue brush)
        {
            // An image brush owned by the folder (fill, border or mask) is fitted to the folder's
            // own size. Any other brush is handed to SelectedChild, which must be set on that
            // path.
            if (brush == Fill.ImageBrushValue || (borderBrush != null && (brush == borderBrush.ImageBrushValue)) || brush == MaskImageBrush)
            {
                return Helps.FitTosize(new Size(this.width, this.height), prisonsize);
            }
            else
            {
                return SelectedChild.FitSize(prisonsize, brush);
            }

        }
        public override bool IsEmpty()
        {
            // The folder counts as empty when the base says so, when it has no page, or when the
            // page is empty, no border is shown and the fill is transparent.
            return base.IsEmpty() || child == null || (child.IsEmpty() && BorderThickness == 0 && Fill != null && Fill.TypeBrush == TypeBrush.TransParent);
        }
        #endregion

        /// <summary>
        /// 尺寸替换为文件夹的宽度替换。
        /// </summary>
        public override void resetsize()
        {
            if (Child == null)
            {
                child = new Paper();
                child.width = this.width;
                child.height = this.height;
                child.Fill.TypeBrush = TypeBrush.TransParent;
            }
            // The folder takes the page's size unchanged.
            this.Width = Child.Width;
            this.Height = Child.Height;

        }
        public override void resetFitSize()
        {
            if (Child == null)
            {
                child = new Paper();
                child.width = this.width;
                child.height = this.height;
                child.Fill.TypeBrush = TypeBrush.TransParent;
            }
            // The folder takes whatever Helps.FitTosize returns for the page's size fitted into
            // the folder's current size.
            Size csize = Helps.FitTosize(new Size(child.width, child.height), new Size(this.width, this.height));
            this.Width = csize.Width;
            Height = csize.Height;
        }
        public override void Edit()
        {

            // Editing is refused with a message box when the page is missing, has no container
            // list, or has zero width; otherwise the main view model's folder editor opens.
            if (Child == null || child.Containers == null || this.Child.Width==0)
            {
                MessageBox.Show("无效空组");
                return;
            }
            MainPage.viewModel.editFolder();
        }
        protected  void resizePaper()
        {
            if (Child == null)
            {
                child = new Paper();
                child.width = this.width;
                child.height = this.height;
                child.Fill.TypeBrush = TypeBrush.TransParent;
            }
            double chi=Width;
            double chih=Height;
            // The page is scaled by its size over the folder's, anchored at 0,0, and only when
            // either ratio differs from 1. Example: a 400x300 page in a 200x300 folder gives
            // ReSize(0, 0, 2, 1).
            if (Child.Width / chi != 1 || Child.Height / chih != 1)
            {
                Child.ReSize(0, 0, Child.Width / chi, Child.Height / chih);
            }
        }

		//递归获取
        public override void GetTextContainers(List<ContainerBase> texts)
        {
            Child.GetTextContainers(texts);
        }
        /// <summary>
        /// 把子容器修改到选定的位置。
        /// </summary>
        protected  void resizePaper(double canvasleft, double canvasetop)
        {
            if (Child == null)
            {
                child = new Paper();
                child.width = this.width;
                child.height = this.height;
                child.Fill.TypeBrush = TypeBrush.TransParent;
            }
            double chi = Width;
            double chih = Height;
            // Unlike the parameterless overload, this always calls ReSize and shifts the page by
            // the negated offsets.
            Child.ReSize(-canvasleft, -canvasetop, Child.Width / chi, Child.Height / chih);
        }
        [DataMember]
        public Paper Child
        {
            get { return child; }
            set
            {
                // Notification fires only when the reference changes, and any page assigned here
                // gets Rescale turned off, as in the constructor.
                if (child != value)
                {
                    if (value != null)
                    {
                        value.Rescale = false;
                    }
                    child = value; RaisePropertyChanged("Child");
                }
            }
        }

        internal override void ReplaceR2N()
        {
            // Forwarded to the page, so Child must be set.
            this.Child.ReplaceR2N();
        }
		/// <summary>
		///   修改文件夹内图片的名字
		/// </summary>
		internal override void RenameImageReferences(Func<string, string> rename)
		{
			// The folder's own image references are renamed first, then those in the page when one
			// exists.
			base.RenameImageReferences(rename);
			if (Child != null)
			{
				Child.RenameImageReferences(rename);
			}
		}
        #region override


        [IgnoreDataMember]
        public override CustomerBrush BorderBrush
        {
            // Not serialized because the value lives on the page. The getter reads child without a
            // null check, while the setter only notifies when there is no page.
            get { return child.BorderBrush; }
            set
            {
                if (child != null)
                    child.BorderBrush = value;
                RaisePropertyChanged("BorderBrush");
            }
        }

        [IgnoreDataMember]
        public override CustomerBrush Fill
        {
            get { return child.Fill; }
            set
            {
                if (child != null)
                    child.Fill = value;
                RaisePropertyChanged("Fill");
            }
        }

        [IgnoreDataMember]
        public override double CornerRadius
        {
            get { return child.CornerRadius; }
            set
            {
                if (child != null)
                {
                    // A corner change also notifies BorderRadius, which depends on it. Nothing
                    // happens without a page or when the value is unchanged.
                    if (child.CornerRadius != value)
                    {
                        child.CornerRadius = value;
                        RaisePropertyChanged("CornerRadius");
                        RaisePropertyChanged("BorderRadius");
                    }
                }

            }
        }

        [IgnoreDataMember]
        public override double BorderThickness
        {
            get { return child.BorderThickness; }
            set
            {
                // Writes and notifies only when a page exists and the value differs.
                if (child != null && child.BorderThickness != value)
                {
                    child.BorderThickness = value; RaisePropertyChanged("BorderThickness");
                }
            }
        }



        [IgnoreDataMember]
        public override Thickness BorderRadius
        {
            // Built from the page's border thickness, with the same value on all four sides.
            get { return new Thickness(BorderThickness); }
        }

        #endregion

        // 当前选中的可编辑子容器。
        public ContainerBase SelectedChild
        {
            get { return selectedChild; }
            set
            {
                selectedChild = value;
                RaisePropertyChanged("SelectedChild");
                // The change is raised once now and a second time from a 200 timeout through
                // UIHelper.SetTimeout.
                UIHelper.SetTimeout(200, delegate
                {
                    RaisePropertyChanged("SelectedChild");
                });
            }
        }
        /// <summary>
        /// 当前文件夹内有可编辑区域的位置。
        /// 最多10个。
        /// </summary>
        public List<ContainerBase> EditableContainers
        {
            get
            {
                // Reading this list also sets SelectedChild, to its first entry or to null, so
                // each read resets the selection and raises its change events.
                if (child == null || child.Containers == null)
                {
                    SelectedChild = null;
                    return null;
                }
                // Editable containers are taken from the end of the page's list backwards, at most
                // ten. With twelve editable containers, the last ten in list order are returned,
                // last first, and the last one becomes selected.
                List<ContainerBase> edits = Child.Containers.Where(p => p.IsEditable).Reverse().Take(10).ToList();
                if (edits.Count == 0)
                {
                    SelectedChild = null;
                   
                }
                else
                {
                    SelectedChild = edits[0];
                }
                return edits;
            }
        }
        #region 

        public override void ClearData()
        {
            base.ClearData();
            // Each effect whose show flag is off is dropped before the page clears its own data;
            // child must not be null here.
            if (!this.showBlured)
            {
                this.BlurData = null;
            }
            if (!this.ShowMask)
            {
                this.Mask = null;
            }
            if (!this.ShowOutLighter)
            {
                OutLighterEffect = null;
            }
            if (!this.showShadowed)
            {
                this.ShadowEffectData = null;
            }
            if (!this.ShowMaskImage && MaskImageBrush != null)
            {
                MaskImageBrush = null;
            }
            child.ClearData();
        }
        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            // A missing page is created at the folder's current size before scaling, with undo off
            // during creation and the earlier state restored afterwards.
            if (child == null)
            {
                var undoenableorg = UndoManager.IsUndoEnable;
                UndoManager.IsUndoEnable = false;
                child = new Paper(Width, Height);
                child.Rescale = false;
                UndoManager.IsUndoEnable = false;
                Fill.TypeBrush = TypeBrush.TransParent;
                UndoManager.IsUndoEnable = undoenableorg;
            }
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
            // BorderThickness is raised because it reads from the page, which may have just been
            // created.
            RaisePropertyChanged("BorderThickness");
        }
        public void ReSizeForExport(double startLeftFrom, double startTopFrom, double widthscaleValue, 
            double heightscaleValue, bool isresizechildpaper)
        {
            // Only the folder is scaled here; the page follows only when isresizechildpaper is
            // true.
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
            if (isresizechildpaper)
            {
                // The folder is cut to whole even sizes. Example: 201.7 x 99.2 becomes 201 x 99
                // and then 200 x 98.
                this.width = (int)this.width ;
                this.height = (int)this.height ;
                if (this.width % 2 == 1)
                {
                    this.width--;
                }
                if (this.height % 2 == 1)
                {
                    this.height--;
                }
                // The zero checks come after the odd checks, so a width of 1 drops to 0 and then
                // becomes 2.
                if (this.height == 0)
                {
                    this.height = 2;
                }
                if (this.width == 0)
                {
                    this.width = 2;
                }
                var msize = Math.Max(this.width, this.height);
                double maxsize = Math.Min(msize,1024);
                var cesize = Helps.FitTosize(new Size(Child.Width, Child.Height), new Size(maxsize, maxsize));
                // Ratios of the page's size to the folder's new even size, which the page then
                // scales by, anchored at 0,0.
                double cs = Child.Width / this.width;
                double hs = Child.Height / this.height;
                child.ReSize(0,0, cs,hs);
                // Math.Round uses round-half-to-even, so 150.5 gives 150 and 151.5 gives 152. The
                // page is then made even and at least 2, as the folder was.
                child.Width = Math.Round(Child.Width, 0);
                child.Height = Math.Round(Child.Height, 0);
                if (Child.Width % 2 == 1)
                    Child.Width -= 1;
                if (Child.Height % 2 == 1)
                    Child.Height -= 1;
                if (Child.Width == 0)
                    Child.Width = 2;
                if (Child.Height == 0)
                    Child.Height = 2;
            }
            RaisePropertyChanged("BorderThickness");
        }
        public override void SetUsedTime()
        {
            base.SetUsedTime();
            // The page is created the same way as in ReSize when missing, and the call is then
            // forwarded to it.
            if (child == null)
            {
                var undoenableorg = UndoManager.IsUndoEnable;
                UndoManager.IsUndoEnable = false;
                child = new Paper(Width, Height);
                child.Rescale = false;
                UndoManager.IsUndoEnable = false;
                Fill.TypeBrush = TypeBrush.TransParent;
                UndoManager.IsUndoEnable = undoenableorg;
            }
            child.SetUsedTime();
        }
        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            // Same as the overload above, but for a single image id.
            if (child == null)
            {
                var undoenableorg = UndoManager.IsUndoEnable;
                UndoManager.IsUndoEnable = false;
                child = new Paper(Width, Height);
                child.Rescale = false;
                UndoManager.IsUndoEnable = false;
                Fill.TypeBrush = TypeBrush.TransParent;
                UndoManager.IsUndoEnable = undoenableorg;
            }
            child.SetUsedTime(imageid);
        }
        public override List<BaseImage> GetImages()
        {
            // The base list is extended in place with the page's images; duplicates are not
            // removed here, unlike GetImageNameList.
            List<BaseImage> nimages = base.GetImages();
            nimages.AddRange(child.GetImages());//获取子类文件夹中的场景图像或者子类图片类型的图像
            return nimages;
        }
        /// <summary>
        /// 收集子容器中用于替换的图像。
        /// </summary>
        /// <param name="images"></param>
        public override void GetImagesForReplace(List<BaseImage> images)
        {
            // Only the page's images are collected; the folder's own brushes are not added.
            if (Child != null)
            {
                Child.GetImagesForReplace(images);
            }
        }
        /// <summary>
        /// 收集子容器中用于替换的文本。
        /// </summary>
        /// <param name="texts"></param>
        public override void GetContainerTextsForReplace(List<string> texts)
        {
            if (Child != null)
            {
                Child.GetContainerTextsForReplace(texts);
            }
        }
        public override void GetContainerBaseForReplace(List<ContainerBase> containers)
        {
            if (Child != null)
            {
                Child.GetContainerBaseForReplace(containers);
            }
        }
        public override List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            List<string> names = base.GetImageNameList(isincludeBrushTypeNotImage); //获取子类文件夹中的场景图像或者子类图片类型的图像
            names.AddRange(child.GetImageNameList(isincludeBrushTypeNotImage));
            // Nulls and names without a dot are dropped and duplicates removed, so a name found on
            // both folder and page appears once.
            names = names.Where(p => p != null && p.Contains(".")).Distinct().ToList(); // 去掉当前对应的类容。
            return names;
        }

        public void ResizeToDouble()
        {
        }

        public override double GetCalCuteDuration(bool withchild)
        {

            // The folder's own duration is taken without children. When its end animation starts
            // with its parent, only that value is returned, even if withchild is true.
            double resultduration = base.GetCalCuteDuration(false);
            if (StartConditionEnum.ParentStart == EndAnimation.StartCondition)
                return resultduration;
            if (withchild)
            {
                resultduration += child.GetCalCuteDuration(withchild);
            }
            return resultduration;
        }
        #endregion



        internal override void UnabledPixelShader(double scalewidth, double scalheight)
        {
            base.UnabledPixelShader(scalewidth, scalheight);
            // The scale passed to each inner container is multiplied by the folder-to-page size
            // ratio. Example: scale 1 with folder width 200 and page width 400 gives 0.5.
            scalewidth= scalewidth * width / child.Width;
            scalheight=scalheight * height / child.height;
            foreach (ContainerBase container in Child.Containers)
            {
                container.UnabledPixelShader(scalewidth,scalheight);
            }
        }


        /// <summary>
        /// Set after the first Dispose call of any kind, so later calls do nothing.
        /// </summary>
        private bool _isFolderDisposed = false;
        //释放的时候，子类也应该要释放。
        protected override void Dispose(bool disposing)
        {
      

            // Only dispose once!
            if (!this._isFolderDisposed)
            {
                if (disposing)
                {
                    // This is an explicit call so it is safe
                    // to dispose managed resources.
                    base.Dispose(disposing);
					// The selection is cleared and the page disposed. Fill and BorderBrush are
					// nulled while child still exists, since their setters write to it, and only
					// then is Child released with a change notification.
					this.SelectedChild = null;
                    if (child != null)
                    {
                        this.Child.Dispose();
                        this.BorderBrush = null;
                        this.Fill = null;
                    }
                    this.Child = null;
                }
            }
            _isFolderDisposed = true;
        }
    }
}
