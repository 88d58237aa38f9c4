/*
 * Models one page as an ordered collection of ContainerBase layers, with horizontal and vertical
 * guide lines, a background brush and sound, and zoom state. The whole page is serialized through
 * its DataMember properties. Most page operations walk Containers and hand the work to each layer:
 * text search and replace, font and image collection, resizing and brush building. They recurse
 * into FolderContainer children, and text operations skip non-text layer types. Each constructor
 * except the ResourceData one switches UndoManager.IsUndoEnable off while it builds the page, so
 * setup assignments leave no undo history. The Width, Height and ScaleValue setters round and cap
 * values and keep the zoom within MaxScale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using ValriLia.Model;
using ValriLia.Web.Models;
using System.Runtime.Serialization;
using ValriLia.Web.Services;
using FirstLook.ServiceModel.DomainServices.Client.Security;


namespace ValriLia
{
    /// <summary>
    /// Only members marked DataMember are written when the page is serialized; display helpers such
    /// as DisplayWidth, ShowUpload and the scaled sizes are recomputed instead.
    /// </summary>
    [DataContractAttribute]
    public class Paper : ContainerBase, IResource
    {
        /// <summary>
        /// Both flags are static, so every Paper shares them. DisplayWidth combines them: not in
        /// preview gives 60, preview with isBig gives 860, and preview alone gives 320.
        /// </summary>
        public static bool isPreview = false;//是否全屏显示，全屏显示即为预览       
        public static bool isBig = false;

        /// <summary>
        /// The setter is empty, so a two-way binding that writes back has no effect; the width
        /// always comes from the static flags.
        /// </summary>
        public int DisplayWidth
        {
            get
            {
                if (!Paper.isPreview)
                    return 60;
                if (Paper.isBig)
                    return 860;
                return 320;
            }
            set
            { }
        }
        /// <summary>
        /// Typed as object so it can return null in preview. Outside preview it returns 60, the
        /// same value DisplayWidth returns there.
        /// </summary>
        public object DisplayHeight
        {
            get
            {
                if (Paper.isPreview)
                    return null;//Binding="{Binding DisplayHeight}"可以自动适应高度。
                return 60;
            }
            set
            { }
        }
        /// <summary>
        /// The constructors assign a new GUID followed by ".png". The ResourceData constructor
        /// copies rd.ID, and initbeforeexport may replace the ID with a bare GUID.
        /// </summary>
        [DataMemberAttribute]
        public string ID
        {
            get;
            set;
        }
        [DataMemberAttribute]
        public double Delay
        {
            get;
            set;
        }
        [DataMemberAttribute]
        public Stretch Stretch
        {
            get;
            set;
        }
        /// <summary>
        /// Set to the signed-in user's name by every constructor except the ResourceData one, which
        /// copies it from the resource; IsAuthor compares against it.
        /// </summary>
        [DataMemberAttribute]
        public string UserName
        {
            get;
            set;
        }
        /// <summary>
        /// Every constructor sets this to true; ShowUpload requires it.
        /// </summary>
        [DataMemberAttribute]
        public Boolean IsLocal
        {
            get;
            set;
        }
        /// <summary>
        /// True only when UserName exactly equals the current WebContext user's name; any
        /// difference in case or spelling gives false.
        /// </summary>
        public Boolean IsAuthor
        {
            get
            {
                if (this.UserName != WebContext.Current.User.Name)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Defaults to true. The setter raises change notification even when the value is
        /// unchanged.
        /// </summary>
        private bool resizetable = true; //是否可调整大小，false禁止，true可以调整大小
        public Boolean Resizetable //去除布局边框改变大小
        {
            get
            {
                return resizetable;
            }
            set
            {
                resizetable = value;
                RaisePropertyChanged("Resizetable");
            }
        }

        /// <summary>
        /// Raises the DPI notification so bindings re-read the shared GlobalConfig.DPI after
        /// another page or component has changed it.
        /// </summary>
        public void RaiseDPI()
        {
            RaisePropertyChange("DPI");
        }



        /// <summary>
        /// DPI is stored in GlobalConfig and not per page, so every Paper reports and changes the
        /// same value.
        /// </summary>
        public double DPI
        {
            get
            {
                //默认dpi为72。
                try
                {
                    return GlobalConfig.DPI;
                }
                catch//设计器模式会抛出异常   
                {
                    return 72;
                }
            }
            // The value is rounded to a whole number before it is stored, so 96.4 becomes 96. The
            // grid on MainPage is then refreshed.
            set
            {
                try
                {
                    //是page，已经解决模板量问题。
                    GlobalConfig.DPI = Math.Round(value, 0);
                    // If the root visual is not a ContentControl, or its content is not a
                    // UserControl, the cast gives null and the call on it throws. The exception
                    // lands in the empty catch after the rounded DPI has already been stored, so
                    // the grid refresh is skipped.
                    var curpage = (Application.Current.RootVisual as ContentControl).Content as UserControl;
                    if (curpage.GetType() == typeof(MainPage))
                    {
                        (curpage as MainPage).updateGrid();
                    }
                }
                catch//设计器模式会抛出异常   
                {
                }
            }
        }

        /// <summary>
        /// Zoom in percent: 100 means ScaledWidth equals the page width.
        /// </summary>
        double scaleValue = 100;

        /// <summary>
        /// Horizontal guide lines. The MoldType constructor adds the top and bottom margin lines
        /// and the YReferLines positions here.
        /// </summary>
        ObservableCollection<ReferLine> hrefers = new ObservableCollection<ReferLine>();

        [DataMemberAttribute]
        public ObservableCollection<ReferLine> HRefers
        {
            get
            {
                return hrefers;
            }
            set
            {
                hrefers = value;
            }
        }
        /// <summary>
        /// Vertical guide lines. The MoldType constructor adds the left and right margin lines and
        /// the XReferLines positions here.
        /// </summary>
        ObservableCollection<ReferLine> yrefers = new ObservableCollection<ReferLine>();

        [DataMemberAttribute]
        public ObservableCollection<ReferLine> YRefers
        {
            get
            {
                return yrefers;
            }
            set
            {
                yrefers = value;
            }
        }

        /// <summary>
        /// Forwards to every layer except six non-text kinds: image, vector, rectangle, path, media
        /// and image table. The test uses exact GetType equality, so a subclass of those types is
        /// not excluded.
        /// </summary>
        public override void ReplaceText(string searchtext, string newtext, bool isignoreupper)
        {
            foreach (var cot in Containers.Where(c => c.GetType() != typeof(ImageContainer) && c.GetType() != typeof(VectorContainer) && c.GetType() != typeof(RectangleContainer)
                && c.GetType() != typeof(PathContainer)
                && c.GetType() != typeof(MediaContainer)
                && c.GetType() != typeof(ImageTableContainer)))
            {
                cot.ReplaceText(searchtext, newtext, isignoreupper);
            }   
       
        }

        /// <summary>
        /// Same exact-type filter as ReplaceText; the type argument is passed to each layer
        /// unchanged.
        /// </summary>
        public override void ReplaceAllText(string oldtext, string newtext,Type type)
        {
            foreach (ContainerBase cot in Containers.Where(c => c.GetType() != typeof(ImageContainer) && c.GetType() != typeof(VectorContainer) && c.GetType() != typeof(RectangleContainer)
               && c.GetType() != typeof(PathContainer) && c.GetType() != typeof(MediaContainer) && c.GetType() != typeof(ImageTableContainer)))
            {
                cot.ReplaceAllText(oldtext, newtext,type);
            }
        }
        /// <summary>
        /// Same layer filter as ReplaceText; every remaining layer receives the same replacement
        /// text.
        /// </summary>
        public override void ReplaceSplitText(string newtext)
        {
            foreach (var cot in Containers.Where(c => c.GetType() != typeof(ImageContainer) && c.GetType() != typeof(VectorContainer) && c.GetType() != typeof(RectangleContainer)
                && c.GetType() != typeof(PathContainer)
                && c.GetType() != typeof(MediaContainer)
                && c.GetType() != typeof(ImageTableContainer)))
            {
                cot.ReplaceSplitText(newtext);
            }   
       
        }
        /// <summary>
        /// Each text-capable layer appends to the caller's list; this method adds no entries of its
        /// own.
        /// </summary>
        public override void UsedFonts(List<FontClass> usedfonts)
        {
            foreach (var cot in Containers.Where(c => c.GetType() != typeof(ImageContainer) && c.GetType() != typeof(VectorContainer) && c.GetType() != typeof(RectangleContainer)
                && c.GetType() != typeof(PathContainer)
                && c.GetType() != typeof(MediaContainer)
                && c.GetType() != typeof(ImageTableContainer)))
            {
                cot.UsedFonts(usedfonts);
            }   
       
        }
        /// <summary>
        /// Each text-capable layer adds its text containers to the caller's list.
        /// </summary>
        public override void UsedFontText(List<ITextContainer> texts)
        {
            foreach (var cot in Containers.Where(c => c.GetType() != typeof(ImageContainer) && c.GetType() != typeof(VectorContainer) && c.GetType() != typeof(RectangleContainer)
                && c.GetType() != typeof(PathContainer)
                && c.GetType() != typeof(MediaContainer)
                && c.GetType() != typeof(ImageTableContainer)))
            {
                cot.UsedFontText(texts);
            }   
       
        }
        /// <summary>
        /// Stops at the first layer that reports a match. Returns false when there are no layers or
        /// none matches.
        /// </summary>
        public override bool IsContentText(string searchtext,bool isignoreupper)
        {
            foreach (var cot in Containers.Where(c => c.GetType() != typeof(ImageContainer) && c.GetType() != typeof(VectorContainer) && c.GetType() != typeof(RectangleContainer)
                && c.GetType() != typeof(PathContainer)
                && c.GetType() != typeof(MediaContainer)
                && c.GetType() != typeof(ImageTableContainer)))
            {
            
                if (cot.IsContentText(searchtext, isignoreupper))
                {
                    return true;
                }
            }
            return false;
       
        }


        /// <summary>
        /// Shifts every layer whose ActualCanvaTop is at or below fromY by voffset and changes the
        /// page height by the same amount. The height never drops below the lowest bottom edge of
        /// the layers above fromY, or below 10. Nothing happens when no layer is at or below fromY.
        /// </summary>
        public void MoveLayers(double fromY, double voffset)
        {
            // ToList fixes the set of moved layers before any CanvasTop changes.
            var fromList = Containers.Where(p => p.ActualCanvaTop >= fromY).ToList();

            // This query is lazy, but Count and Max run at the next lines, before any layer moves.
            var toList = Containers.Where(p => p.ActualCanvaTop < fromY);
            // Bottom of the layers above fromY. For layers at top 50 with height 100 and at top
            // 200 with height 30, this gives 230.
            double maxbottom = 10;
            if (toList != null && toList.Count() > 0)
            {
                maxbottom = toList.Max(g => g.ActualCanvaTop + g.getRect().Height);
            }
            // With no layers above fromY this stays 10, so the page can shrink to 10 at most.
            maxbottom = Math.Max(10, maxbottom);
            if (Helps.Count(fromList) > 0)
            {
                // Built before any value changes and completed by PropertysChanged afterwards, so
                // the page Height and each moved layer's CanvasTop become one undo step.
                UndoableLayersMovePropertys cu = new UndoableLayersMovePropertys(this, fromList, new string[]{
                "Height"
                },
                new string[]{
                "CanvasTop"
                });

                // Keeps the individual CanvasTop and Height setters from adding their own undo
                // entries while the grouped step is being recorded.
                UndoManager.IsUndoEnable = false;

                foreach (ContainerBase cb in fromList)
                {
                    cb.CanvasTop += voffset;
                }
                // With Height 500, voffset -300 and maxbottom 230, 200 is below 230, so the height
                // is set to 230. The Height setter still rounds and caps the result.
                if (Height + voffset < maxbottom)
                {
                    Height = maxbottom;
                }
                else
                {
                    Height += voffset;
                }


                UndoManager.IsUndoEnable = true;

                // Runs after undo is re-enabled so the grouped change is registered.
                cu.PropertysChanged();
            }
        }

        /// <summary>
        /// Re-checks only layers that are collapsed within the paper but still marked visible,
        /// passing the raw page size fields.
        /// </summary>
        internal void UpdateIsVisibleInPaper()
        {
            var cots = Containers.Where(p => p.IsVisibleInPaper == Visibility.Collapsed && p.IsVisible == Visibility.Visible);
            foreach (ContainerBase cb in cots)
            {
                cb.UpdateIsVisibleInPaper(width, height);
            }
        }

        /// <summary>
        /// Blank 300 by 300 page with a white background and no layers. Paper(string) runs this
        /// first.
        /// </summary>
        public Paper() //新建空白图层模板
        {
            UndoManager.IsUndoEnable = false;
            // The ".png" suffix is part of the ID from the start.
            ID = Guid.NewGuid().ToString() + ".png";

            // Reads the signed-in user from WebContext, so a page can only be created where a
            // current user exists.
            UserName = WebContext.Current.User.Name;
            IsLocal = true;

            containers = new ObservableCollection<ContainerBase>();
            Fill.SolidColor = Colors.White;//默认白色背景。
            Fill.IsText = true;
            width = 300;
            height = 300;
            // Assigned through the field, so no BGSound change notification is raised during
            // construction.
            bGSound = new MediaBrushValue(GlobalConfig.MediaNullDefault);
            // Calls the base version directly, so only the page's own brush is built and the layer
            // loop of the override is skipped.
            base.MakeBrush();
            UndoManager.IsUndoEnable = true;

        }

        public override ImageType GetImageType(ImageBrushValue imagebrush)
        {
            return base.GetImageType(imagebrush);
        }

        /// <summary>
        /// Acts only when the background is an image brush; any other fill makes this a no-op.
        /// </summary>
        public override void Edit()
        {
            if (Fill.TypeBrush == TypeBrush.ImageBrush)
            {
                Fill.ImageBrushValue.EidtImageBrush();
            }
        }

        /// <summary>
        /// Runs the default constructor first, then adds one 205 by 51 text layer at (50, 125),
        /// spanning x 50 to 255 and y 125 to 176 on the 300 by 300 page.
        /// </summary>
        public Paper(string initstring) : this()
        {
            UndoManager.IsUndoEnable = false;
            TextContainer textcontainer = new TextContainer();
            textcontainer.text = initstring;
            textcontainer.Width = 205;
            textcontainer.Height = 51;
            textcontainer.MakeBrush();
            textcontainer.CanvasLeft = 50;
            textcontainer.CanvasTop = 125;
            containers.Add(textcontainer);
            bGSound = new MediaBrushValue(GlobalConfig.MediaNullDefault);
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// The page is the image plus a margin, given in millimetres and converted to pixels, on
        /// every side. The image layer sits inside that margin.
        /// </summary>
        public Paper(BaseImage bgimage, double margin) //新建模版，便捷模版功能，保存为'教师专区'名下模版
        {
            UndoManager.IsUndoEnable = false;
            // For an image 400 pixels wide and a margin of 10, the width is 400 plus twice
            // MMTOPX(10).
            double thiswidth = bgimage.Width + GlobalConfig.MMTOPX(margin) * 2;
            double thisheight = bgimage.Height + GlobalConfig.MMTOPX(margin) * 2;
            bGSound = new MediaBrushValue(GlobalConfig.MediaNullDefault);
            width = thiswidth;
            height = thisheight;

            ID = Guid.NewGuid().ToString() + ".png";
            UserName = WebContext.Current.User.Name;
            IsLocal = true;

            Fill.SolidColor = Colors.White;//默认白色背景。
            // The background starts transparent. It becomes solid white only when margin is
            // non-zero, so with no margin the page is exactly the image.
            Fill.TypeBrush = TypeBrush.TransParent;
            Fill.IsText = true;
            containers = new ObservableCollection<ContainerBase>();

            // The image layer keeps the image's own pixel size and is placed at the margin offset
            // on both axes.
            ImageContainer imagecontainer = new ImageContainer(bgimage, new System.Windows.Size(bgimage.Width, bgimage.Height), 1);
            
            containers.Add(imagecontainer);
            imagecontainer.CanvasLeft = GlobalConfig.MMTOPX(margin);
            imagecontainer.CanvasTop = GlobalConfig.MMTOPX(margin);
            if (margin != 0)
            {
                Fill.SolidColor = Colors.White;
                Fill.TypeBrush = TypeBrush.SolidBrush;//默认白色背景。
            }
            base.MakeBrush();
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// Page sized to the image, or fitted into maxwidth by maxheight when maxheight is given.
        /// The bgstyle flag decides whether the image becomes a layer or the page background.
        /// </summary>
        public Paper(BaseImage bgimage, bool bgstyle = false, double maxwidth = double.NaN, double maxheight = double.NaN)//新建模版，编辑状态用
        {
            UndoManager.IsUndoEnable = false;
            double thiswidth = bgimage.Width;
            double thisheight = bgimage.Height;
            bGSound = new MediaBrushValue(GlobalConfig.MediaNullDefault);
            // Fitting runs only when maxheight is supplied; maxwidth is then passed to FitTosize
            // as given.
            if (!double.IsNaN(maxheight))
            {
                var size = Helps.FitTosize(new Size(thiswidth, thisheight), new Size(maxwidth, maxheight));
                thiswidth = size.Width;
                thisheight = size.Height;
            }

            width = thiswidth;
            height = thisheight;

            ID = Guid.NewGuid().ToString() + ".png";
            UserName = WebContext.Current.User.Name;
            IsLocal = true;

            Fill.SolidColor = Colors.White;//默认白色背景。
            Fill.TypeBrush = TypeBrush.TransParent;
            Fill.IsText = true;
            containers = new ObservableCollection<ContainerBase>();

            // With bgstyle false, the image becomes a layer at the fitted size over a transparent
            // page. With bgstyle true, there are no layers and the image becomes the background
            // brush.
            if (!bgstyle)
            {
                ImageContainer imagecontainer = new ImageContainer(bgimage, new System.Windows.Size(thiswidth, thisheight), 1);

                containers.Add(imagecontainer);
            }
            else
            {
                Fill.ImageBrushValue = new ImageBrushValue(bgimage, false);
                Fill.TypeBrush = TypeBrush.ImageBrush;
            }
            base.MakeBrush();
            UndoManager.IsUndoEnable = true;
        }
        public bool Rescale = true;
        /// <summary>
        /// Backs IsPlayAllTime and starts as true.
        /// </summary>
        private bool isPlayAllTime=true;

        /// <summary>
        /// Page sized to the media resource, or fitted like the image constructor when maxheight is
        /// given, with a single MediaContainer layer.
        /// </summary>
        public Paper(MediaResource bgimage, double maxwidth = double.NaN, double maxheight = double.NaN)//新建模版，编辑状态用
        {
            UndoManager.IsUndoEnable = false;
            double thiswidth = bgimage.Width;
            double thisheight = bgimage.Height;
            bGSound = new MediaBrushValue(GlobalConfig.MediaNullDefault);
            if (!double.IsNaN(maxheight))
            {
                var size = Helps.FitTosize(new Size(thiswidth, thisheight), new Size(maxwidth, maxheight));
                thiswidth = size.Width;
                thisheight = size.Height;
            }

            width = thiswidth;
            height = thisheight;

            ID = Guid.NewGuid().ToString() + ".png";
            UserName = WebContext.Current.User.Name;
            IsLocal = true;

            Fill.SolidColor = Colors.White;//默认白色背景。
            Fill.IsText = true;

            containers = new ObservableCollection<ContainerBase>();

            MediaContainer imagecontainer = new MediaContainer(bgimage);

            containers.Add(imagecontainer);
            UndoManager.IsUndoEnable = true;
        }


        /// <summary>
        /// Builds a page of mt.PaperWidth by mt.PaperHeight through the size constructor, then adds
        /// guide lines. When mt.DW holds the millimetre unit text, positions are converted to
        /// pixels with mt.DPI; otherwise they are used as pixels.
        /// </summary>
        public Paper(MoldType mt)
            : this(mt.PaperWidth, mt.PaperHeight)
        {
            if (mt.Margin != 0)
            {
                // ReferLine.dw is static, so this unit choice applies to every guide line, not
                // only this page's. It is set only when the mold has a margin.
                ReferLine.dw = (mt.DW == "毫米") ? "cm" : "px";

                // Four margin guides: refer1 at the top margin and refer4 at Height plus Margin go
                // to HRefers; refer2 at the left margin and refer3 at Width plus Margin go to
                // YRefers. For a 10 mm margin and a 190 mm width, the vertical guides sit at
                // MMTOPX(dpi, 10) and MMTOPX(dpi, 200).
                ReferLine refer1 = new ReferLine()
                {
                    Position = (mt.DW == "毫米") ? GlobalConfig.MMTOPX(mt.DPI, mt.Margin) : mt.Margin
                };

                ReferLine refer2 = new ReferLine()
                {
                    Position = (mt.DW == "毫米") ? GlobalConfig.MMTOPX(mt.DPI, mt.Margin) : mt.Margin
                };

                ReferLine refer3 = new ReferLine()
                {
                    Position = (mt.DW == "毫米") ? GlobalConfig.MMTOPX(mt.DPI, mt.Width + mt.Margin) : mt.Width + mt.Margin
                };

                ReferLine refer4 = new ReferLine()
                {
                    Position = (mt.DW == "毫米") ? GlobalConfig.MMTOPX(mt.DPI, mt.Height + mt.Margin) : mt.Height + mt.Margin
                };

                HRefers.Add(refer1);
                YRefers.Add(refer2);
                YRefers.Add(refer3);
                HRefers.Add(refer4);
            }

            // X positions become vertical guides in YRefers. Each location is truncated to an int
            // before the margin is added, so 12.7 with margin 5 gives position 17, converted if
            // millimetres.
            foreach (double location in mt.XReferLines)
            {
                int location1=(int)location;
                var refer = new ReferLine()
                {
                    Position = (mt.DW == "毫米") ? GlobalConfig.MMTOPX(mt.DPI, mt.Margin + location1) : mt.Margin + location1
                };

                YRefers.Add(refer);
            }

            // Y positions become horizontal guides in HRefers, with the same truncation and margin
            // offset.
            foreach (double location in mt.YReferLines)
            {
                int location1=(int)location;
                var refer = new ReferLine()
                {
                    Position = (mt.DW == "毫米") ? GlobalConfig.MMTOPX(mt.DPI, mt.Margin + location1) : mt.Margin + location1
                };

                HRefers.Add(refer);
            }
        }

        /// <summary>
        /// Plain white page of the given size. Width and height go to the fields directly, skipping
        /// the rounding, the cap and the undo recording of the property setters.
        /// </summary>
        public Paper(double width, double height)//新建模版，编辑状态用
        {
            UndoManager.IsUndoEnable = false;
            containers = new ObservableCollection<ContainerBase>();

            Fill.SolidColor = Colors.White;//默认白色背景。
            Fill.IsText = true;
            this.width = width;
            this.height = height;
            bGSound = new MediaBrushValue(GlobalConfig.MediaNullDefault);
            ID = Guid.NewGuid().ToString() + ".png";
            UserName = WebContext.Current.User.Name;
            IsLocal = true;
            base.MakeBrush();
            UndoManager.IsUndoEnable = true;
        }

        /// <summary>
        /// Copies only identity and size from the resource. Fill, BGSound and Containers are not
        /// created here, so Containers stays null until it is assigned. Width and Height go through
        /// their setters, so they are rounded and capped.
        /// </summary>
        public Paper(ResourceData rd)
        {
            ID = rd.ID;
            UserName = rd.UserName;
            Width = rd.Width;
            Height = rd.Height;
            IsLocal = true;
        }

        /// <summary>
        /// Restores the default background sound when BGSound is null, then builds each layer's
        /// brush and refreshes its effect visibility against the page size.
        /// </summary>
        public override void MakeBrush()
        {
            base.MakeBrush();
            if (BGSound == null)
            {
                BGSound = new MediaBrushValue(GlobalConfig.MediaNullDefault);
            }
            if (Containers != null)
            {
                foreach (ContainerBase cb in Containers)
                {
                    cb.MakeBrush();
                    cb.MakeEffectVisible(width, height);
                }
            }
        }

        /// <summary>
        /// Starts from the base list, which covers the page's own images, then appends every
        /// layer's images; duplicates are kept.
        /// </summary>
        public override List<BaseImage> GetImages()
        {
            List<BaseImage> images = base.GetImages();
            foreach (ContainerBase cb in Containers)
            {
                images.AddRange(cb.GetImages());
            }
            return images;
        }

        public override void GetTextContainers(List<ContainerBase> texts)
        {
            foreach (ContainerBase cb in Containers)
            {
                cb.GetTextContainers(texts);
            }
        }

        /// <summary>
        /// The background image is added only when it is not already in the list. Each layer then
        /// adds its own images.
        /// </summary>
        public override void GetImagesForReplace(List<BaseImage> images)
        {
            if (Fill != null && Fill.TypeBrush == TypeBrush.ImageBrush && Fill.ImageBrushValue != null && Fill.ImageBrushValue.ImageFrom != null && !images.Contains(Fill.ImageBrushValue.ImageFrom))
            {
                images.Add(Fill.ImageBrushValue.ImageFrom);
            }
            foreach (ContainerBase cb in Containers)
            {
                cb.GetImagesForReplace(images);
            }
        }

        public override void GetContainerTextsForReplace(List<string> texts)
        {
            foreach (ContainerBase cb in Containers)
            {
                cb.GetContainerTextsForReplace(texts);
            }
        }

        /// <summary>
        /// Only QRCodeNumContainer and QRCodeTextContainer layers, matched by exact type,
        /// contribute.
        /// </summary>
        public override void GetContainerBaseForReplace(List<ContainerBase> cbs)
        {
            foreach (ContainerBase cb in Containers.Where(pp => pp.GetType() == typeof(QRCodeNumContainer) || pp.GetType() == typeof(QRCodeTextContainer)))
            {
                cb.GetContainerBaseForReplace(cbs);
            }
        }

        public override List<MediaResource> GetMedias()
        {
            List<MediaResource> medias = base.GetMedias();
            foreach (ContainerBase cb in Containers)
            {
                medias.AddRange(cb.GetMedias());
            }
            return medias;
        }

        /// <summary>
        /// After merging, null names and names without a dot are dropped and duplicates removed.
        /// For example, "a.png", "a.png", null and "x" reduce to "a.png".
        /// </summary>
        public override List<String> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            List<string> imageUrls = base.GetImageNameList(isincludeBrushTypeNotImage);
            foreach (ContainerBase cb in Containers)
            {
                imageUrls.AddRange(cb.GetImageNameList(isincludeBrushTypeNotImage));
            }
            imageUrls = imageUrls.Where(p => p != null && p.Contains(".")).Distinct().ToList();
            return imageUrls;
        }

        /// <summary>
        /// Only MediaContainer layers add names, and duplicates are not removed.
        /// </summary>
        public override List<String> GetMediaNameList()
        {
            List<string> imageUrls = base.GetMediaNameList();
            foreach (ContainerBase cb in Containers.Where(p => p.GetType() == typeof(MediaContainer)))
            {
                imageUrls.AddRange(cb.GetMediaNameList());
            }
            return imageUrls;
        }

        //在保存前清除空的container
        public override void ClearData()
        {
            // Layers are collected first and removed afterwards, because removing from an
            // ObservableCollection during its foreach throws.
            base.ClearData();

            List<ContainerBase> removelist = new List<ContainerBase>();
            foreach (ContainerBase cb in Containers)
            {
                if (!cb.IsEmpty())
                {
                    cb.ClearData();
                }
                else
                    removelist.Add(cb);
            }
            foreach (var v in removelist)
            {
                Containers.Remove(v);
            }
        }
        //将没用的图层去掉。
        public void ClearUsedLessLayer()
        {
            List<ContainerBase> removelist = new List<ContainerBase>();
            foreach (ContainerBase cb in Containers)
            {
                if (cb.IsVisible != Visibility.Visible || cb.Opacity <= 0 || cb.IsEmpty() || !Helps.IsCrossWithPaper(Width, Height, cb))
                {
                    removelist.Add(cb);
                }
            }
            foreach (var v in removelist)
            {
                Containers.Remove(v);
            }


            foreach (ContainerBase cb in Containers)
            {
                if (cb.GetType() == typeof(FolderContainer))
                {
                    (cb as FolderContainer).Child.ClearUsedLessLayer();
                }

            }

   
        }

        /// <summary>
        /// Replaces a null Containers with an empty collection, removes null entries with undo
        /// turned off, and registers the background sound. Exceptions during removal are swallowed.
        /// </summary>
        public override void SetUsedTime()
        {
            base.SetUsedTime();
            if (Containers == null)
                Containers = new ObservableCollection<ContainerBase>();

            List<ContainerBase> removelist = new List<ContainerBase>();
            foreach (ContainerBase cb in Containers)
            {
                if (cb == null)
                {
                    removelist.Add(cb);
                    continue;
                }
                cb.SetUsedTime();
            }
            try
            {
                foreach (var v in removelist)
                {     
                    // Saves and restores the flag, so a caller that already had undo off keeps it
                    // off.
                    bool tt = UndoManager.IsUndoEnable;
                    UndoManager.IsUndoEnable = false;
                    Containers.Remove(v);
                    UndoManager.IsUndoEnable = tt;
                }
            }
            catch
            { }
            finally
            {
                removelist = null;
            }
            if (BGSound != null)
                BGSound.AddUser();
        }
        /// <summary>
        /// Same null-entry cleanup as the overload without an argument, passing imageid down, but
        /// the background sound is not touched here.
        /// </summary>
        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            if (Containers == null)
                Containers = new ObservableCollection<ContainerBase>();

            List<ContainerBase> removelist = new List<ContainerBase>();
            foreach (ContainerBase cb in Containers)
            {
                if (cb == null)
                {
                    removelist.Add(cb);
                    continue;
                }
                cb.SetUsedTime(imageid);
            }
            try
            {
                foreach (var v in removelist)
                {
                    bool tt = UndoManager.IsUndoEnable;
                    UndoManager.IsUndoEnable = false;
                    Containers.Remove(v);
                    UndoManager.IsUndoEnable = tt;
                }
            }
            catch
            { }
            finally
            {
                removelist = null;
            }
        }

        private ObservableCollection<ContainerBase> containers;

        [DataMemberAttribute]
        public ObservableCollection<ContainerBase> Containers
        {
            get {
                return containers; }
            set { containers = value; }
        }

        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            // The base call scales the page. Folders and tables use their own resize methods;
            // other layers use ReSize. Each layer then refreshes its effect visibility against the
            // new page size.
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);

            foreach (ContainerBase cb in Containers)
            {
                if (cb is FolderContainer)
                {
                    (cb as FolderContainer).ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
                }
                else if (cb is TableContainer)
                {
                    (cb as TableContainer).ReSize1(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
                }
                else
                {
                    cb.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);

                }
                cb.MakeEffectVisible(Width, height);
            }
        }

        public void ReSizeForExport(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue,bool isresizechildpaper)
        {
            // Same as ReSize, except that folders receive isresizechildpaper through
            // ReSizeForExport; the flag has no other effect here.
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
           
            foreach (ContainerBase cb in Containers)
            {
          
                if (cb is FolderContainer)
                {
                    (cb as FolderContainer).ReSizeForExport(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue,isresizechildpaper);
                }
                else if (cb is TableContainer)
                {
                    (cb as TableContainer).ReSize1(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
                }
                else
                {
                    cb.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);

                }

                cb.MakeEffectVisible(Width, Height);
            }
        }

        /// <summary>
        /// Ignores the parent size arguments and passes this page's own size to every layer.
        /// </summary>
        public override void MakeEffectVisible(double parentwidth, double parentheight)
        {
            foreach (ContainerBase cb in Containers)
            {
                cb.MakeEffectVisible(width, height);
            }
        }

        /// <summary>
        /// Ignored when the rounded value equals the current width or the raw value is above 30000.
        /// Otherwise the old and rounded new values are recorded for undo, the width is capped at
        /// GlobalConfig.MaxPaperWidth, and zoom is clamped. 1234.6 becomes 1235.
        /// </summary>
        [DataMemberAttribute]
        public override double Width
        {

            get { return Math.Round(width, 0); }
            set
            {
                if (width != Math.Round(value, 0) && value <= 30000)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "Width", width, Math.Round(value, 0));
                    if (value <= GlobalConfig.MaxPaperWidth)
                    {
                        width = Math.Round(value, 0);
                    }
                    else
                    {
                        width = GlobalConfig.MaxPaperWidth;
                    }
                    // MaxScale depends on the larger page side, so it has to be checked again
                    // after a size change. A width of 5000 gives max(82, 100) = 100, so a zoom of
                    // 150 drops to 100.
                    if (scaleValue > MaxScale())
                    {
                        ScaleValue = MaxScale();
                    }
                    RaisePropertyChanged("Width");
                    RaisePropertyChanged("ScaledWidth");
                    RaisePropertyChanged("ClipRect");

                    RaisePropertyChanged("ClipRect1");
                }
            }

        }
        /// <summary>
        /// Mirrors Width, including the cap at GlobalConfig.MaxPaperWidth.
        /// </summary>
        [DataMemberAttribute]
        public override double Height
        {
            get { return Math.Round(height, 0); }
            set
            {
                if (height != Math.Round(value, 0) && value <= 30000)
                {
                    UndoableViewModelBase<ContainerBase>.AddUndo(this, "Height", height, Math.Round(value));
                    if (value <= GlobalConfig.MaxPaperWidth)
                    {
                        height = Math.Round(value);
                    }
                    else
                    {
                        height = GlobalConfig.MaxPaperWidth;
                    }
                    if (scaleValue > MaxScale())
                    {
                        ScaleValue = MaxScale();
                    }
                    RaisePropertyChanged("ScaledHeight");
                    RaisePropertyChanged("Height");
                    RaisePropertyChanged("ClipRect");
                    RaisePropertyChanged("ClipRect1");
                }
            }

        }


        /// <summary>
        /// The command is created on first access and then reused.
        /// </summary>
        private ICommand biggerScale;
        public ICommand BiggerScale
        {
            get
            {
                if (biggerScale == null)
                {
                    biggerScale = new RelayCommand(scalebiggr);
                }
                return biggerScale;
            }
        }
        /// <summary>
        /// Raises zoom by 10 percent (100, then 110, then 121); the ScaleValue setter clamps the
        /// result.
        /// </summary>
        public void scalebiggr()
        {
            ScaleValue *= 1.1;
        }

        private ICommand smallerScale;
        public ICommand SmallerScale
        {
            get
            {
                if (smallerScale == null)
                {
                    smallerScale = new RelayCommand(scalesmallr);
                }
                return smallerScale;
            }
        }
        /// <summary>
        /// Divides by 1.1, so 100 becomes about 90.91, which undoes one scalebiggr step.
        /// </summary>
        public void scalesmallr()
        {
            ScaleValue /= 1.1;
        }

        /// <summary>
        /// A height of 300 at zoom 150 gives 450.
        /// </summary>
        public double ScaledHeight
        {
            get { return height * scaleValue / 100; }
        }
        public double ScaledWidth
        {
            get { return width * scaleValue / 100; }
        }

        /// <summary>
        /// 410000 divided by the larger side, but never below 100. A 300 by 300 page gives about
        /// 1366.67; sides of 4100 or more give 100. With both sides 0, the double division gives
        /// positive infinity and not an exception.
        /// </summary>
        public double MaxScale()
        {
            try
            {
                return Math.Max(410000 / Math.Max(width, height), 100);
            }
            catch
            {
                return 200;//foreach循环中可能会出现
            }
        }
        [DataMemberAttribute]
        public double ScaleValue
        {
            get { return scaleValue; }
            // Does nothing when the value is unchanged. Values above MaxScale are cut to MaxScale;
            // values below 1, including NaN, which fails both comparisons, become 1. Only an
            // actual change is published to GlobalConfig.CurScaleValue and raises the three
            // notifications.
            set
            {
                double tempV = scaleValue;

                if (scaleValue == value)
                {
                    return;
                }
                try
                {
                    if (value <= MaxScale() && value >= 1)
                    {
                        scaleValue = value;
                    }
                    else if (value > MaxScale())
                    {
                        scaleValue = MaxScale();
                    }
                    else
                    {
                        scaleValue = 1;
                    }
                }
                catch
                {
                    // On an exception the old value is kept, so the finally block sees no change
                    // and stays silent.
                    scaleValue = tempV;
                }
                finally
                {
                    if (tempV != scaleValue)
                    {
                        GlobalConfig.CurScaleValue = scaleValue;
                        RaisePropertyChanged("ScaleValue");
                        RaisePropertyChanged("ScaledHeight");
                        RaisePropertyChanged("ScaledWidth");
                    }
                }
            }
        }

        /// <summary>
        /// Not serialized. Raises change notification on every set, even when the value is the
        /// same.
        /// </summary>
        private Visibility _IseditingFolder = Visibility.Collapsed;
        [IgnoreDataMemberAttribute]
        public Visibility IseditingFolder
        {
            get
            {
                return _IseditingFolder;
            }
            set
            {
                _IseditingFolder = value;

                RaisePropertyChanged("IseditingFolder");
            }
        }

        /// <summary>
        /// Not serialized. Visible maps to true, and any other Visibility maps to false.
        /// </summary>
        private bool _showWarterMask = false;
        [IgnoreDataMemberAttribute]
        public Visibility ShowWaterMask
        {
            get
            {
                if (_showWarterMask)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
                _showWarterMask = value == Visibility.Visible ? true : false;
                RaisePropertyChanged("ShowWaterMask");
            }
        }


        /// <summary>
        /// Static and read from MoldViewModel.showTitle, so it is shared by every page; the setter
        /// is empty.
        /// </summary>
        public static Visibility ShowTitle
        {
            get
            {
                if (!MoldViewModel.showTitle)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
            set
            { }
        }


        /// <summary>
        /// Always collapsed.
        /// </summary>
        public Visibility ShowSet
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible only for a local page whose user holds at least one of the four uploader or
        /// resource roles.
        /// </summary>
        public Visibility ShowUpload
        {
            get
            {
                if ((WebContext.Current.User.IsInRole("BaseUploader") || WebContext.Current.User.IsInRole("ExtendUploader") || WebContext.Current.User.IsInRole("ResourceManager") || WebContext.Current.User.IsInRole("ResourceReleaser")) && this.IsLocal)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Constructors write the field directly; setting the property raises change notification.
        /// </summary>
        private MediaBrushValue bGSound;
        [DataMemberAttribute]
        public MediaBrushValue BGSound
        {
            get { return bGSound; }
            set
            {
                bGSound = value;
                RaisePropertyChanged("BGSound");
            }
        }
        [DataMemberAttribute]
        public bool IsPlayAllTime
        {
            get { return isPlayAllTime; }
            set
            {
                isPlayAllTime = value;
                RaisePropertyChanged("IsPlayAllTime");
            }
        }

        /// <summary>
        /// Starts as false.
        /// </summary>
        private bool autoLoop;
        [DataMemberAttribute]
        public bool AutoLoop
        {
            get { return autoLoop; }
            set
            {
                autoLoop = value;
                RaisePropertyChanged("AutoLoop");
            }
        }

        /// <summary>
        /// Text layers whose FontFamily equals either the font's FontFamily or its ID are switched
        /// to the ID, and folders recurse into their child page. Path text and table layers are not
        /// handled here.
        /// </summary>
        public void SetFontFamily(FontClass fontclass)
        {
            var cots = Containers.Where(p => p is TextContainer || p is FolderContainer);
            foreach (ContainerBase cb in cots)
            {
                if (cb is TextContainer)
                {
                    if ((cb as TextContainer).FontFamily == fontclass.FontFamily || (cb as TextContainer).FontFamily == fontclass.ID)
                    {
                        (cb as TextContainer).SetFontFamily(fontclass.ID);
                    }
                }
                else
                {
                    (cb as FolderContainer).Child.SetFontFamily(fontclass);
                }
            }
        }
        /// <summary>
        /// The base call replaces the page's own background image. Each layer then replaces its
        /// images and rebuilds its brush so the new image is shown.
        /// </summary>
        public override void ReplaceImage(BaseImage oldimage, BaseImage newimage, bool isunloadimg)
        {
            base.ReplaceImage(oldimage, newimage, isunloadimg);
            foreach (ContainerBase cb in Containers)
            {
                cb.ReplaceImage(oldimage, newimage, isunloadimg);
                cb.MakeBrush();
            }
        }

        /// <summary>
        /// The type tests run in order, so a layer matching an earlier is test takes that branch.
        /// The final else is reached only by folders.
        /// </summary>
        public void replacefamilytoid()
        {
            var cots = Containers.Where(p => p is TextContainer || p is FolderContainer || p is PathTextContainer || p is TableContainer);
            foreach (ContainerBase cb in cots)
            {
                if (cb is TextContainer)
                {
                    (cb as TextContainer).replacefamilytoid();
                }
                else if (cb is PathTextContainer)
                {
                    (cb as PathTextContainer).replacefamilytoid();
                }
                else if (cb is TableContainer)
                {
                    (cb as TableContainer).replacefamilytoid();
                }
                else
                {
                    (cb as FolderContainer).Child.replacefamilytoid();
                }
            }
        }
        /// <summary>
        /// Collects each font once, testing with Contains. Text and path-text layers give one font
        /// each; table and folder layers give lists that are merged.
        /// </summary>
        public ObservableCollection<FontClass> getandreplacefamilytoid()
        {
            var cots = Containers.Where(p => p is TextContainer || p is FolderContainer || p is PathTextContainer || p is TableContainer);
            ObservableCollection<FontClass> userdfonts = new ObservableCollection<FontClass>();
            foreach (ContainerBase cb in cots)
            {
                if (cb is TextContainer)
                {
                   var font= (cb as TextContainer).getandreplacefamilytoid();
                   if (!userdfonts.Contains(font))
                   {
                       userdfonts.Add(font);
                   }
                }
                else if (cb is PathTextContainer)
                {
                    var font = (cb as PathTextContainer).getandreplacefamilytoid();
                    if (!userdfonts.Contains(font))
                    {
                        userdfonts.Add(font);
                    }

                }
                else
                {
                    if (cb is TableContainer)
                    {
                        var fonts = (cb as TableContainer).getandreplacefamilytoid();
                        foreach (var f in fonts)
                        {
                            if (!userdfonts.Contains(f))
                            {
                                userdfonts.Add(f);
                            }
                        }
                        // Skips the folder branch below, where the cast to FolderContainer would
                        // give null for a table.
                        continue;
                    }
                    var fs = (cb as FolderContainer).Child.getandreplacefamilytoid();
                    foreach (var f in fs)
                    {
                        if (!userdfonts.Contains(f))
                        {
                            userdfonts.Add(f);
                        }
                    }
                }
            }
            return userdfonts;
        }

        /// <summary>
        /// Resets text layers directly and recurses into folders; other layer types are untouched.
        /// </summary>
        public void ResetSizeinit()
        {
            var lt = Containers.Where(p => p is TextContainer || p is FolderContainer);
            foreach (var cot in lt)
            {
                if (cot is TextContainer)
                {
                    (cot as TextContainer).ResetSizeinit();
                }
                else
                {
                    (cot as FolderContainer).Child.ResetSizeinit();
                }
            }

            lt = null;
        }

        /// <summary>
        /// Not marked DataMember, so it is not written when the page is serialized. It is set by
        /// initbeforeexport.
        /// </summary>
        public bool HasChildAnimation { get; set; }

        internal void initbeforeexport()
        {
            // True when any layer is a MediaContainer or any other layer reports
            // HasSetAnimationLayer(false).
            HasChildAnimation = Containers.Any(p => (p.HasSetAnimationLayer(false) && p.GetType() != typeof(MediaContainer)) || p.GetType() == typeof(MediaContainer));

            if (HasChildAnimation)
            {
                // Animated pages get a fresh bare GUID, without the ".png" suffix used elsewhere.
                ID = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Finds how far entrance animations push any layer left of or above the page origin, then
        /// shifts every animation by that amount.
        /// </summary>
        internal void initCanvasPosition()
        {
            // Holds the smallest X and Y seen. It starts at (0, 0), so it only ever becomes
            // negative.
            Point max = new Point();
            foreach (ContainerBase cb in Containers)
            {
                double CanvasLeft = (cb.CanvasLeft) - cb.BorderThickness;
                double CanvasTop = (cb.CanvasTop - cb.BorderThickness);
                var rt = cb.getRect();
                // With CanvasLeft 100, border 2 and rect X -10, the start is 98, and min(88, 98)
                // gives 88.
                CanvasLeft = Math.Min((rt.X + CanvasLeft), CanvasLeft);
                CanvasTop = Math.Min((rt.Y + CanvasTop), CanvasTop);
                var anwidth = rt.Width;
                var anheight = rt.Height;
                foreach (var ann in cb.Animations)
                {

                    Point dfp;//需要偏移的量，如果动画中存在入场动画时。  
                   
                        // Returns the extreme point of this animation and, in dfp, the offset
                        // start position that the next animation of the same layer begins from.
                        var res = ann.PointStartAndEnd(Width, Height, anwidth, anheight, CanvasLeft, CanvasTop, out dfp);
                        max.X = Math.Min(res.X, max.X);
                        max.Y = Math.Min(res.Y, max.Y);
                        //当有入场动画的时候，就需要偏移图层，所以要修改canvasleft及top，但没入场动作时，就不用改变了。               
                        CanvasLeft = dfp.X;
                        CanvasTop = dfp.Y;
                   
                }
            }

            //计算导出mp4时，因动画中存在入场动作而导致的偏移问题而产生的坐标位置。
            MinPositionforMp4 = max;

            // An animation starting at X -150 gives max (-150, 0), and every animation on the page
            // is then reset with that point.
            if (max.X < 0 || max.Y < 0)
            {
                foreach (ContainerBase cb in Containers)
                {
                    //计算最大移动范围
                    foreach (var ann in cb.Animations)
                    {
                        ann.ResetPoint(max);
                    }
                }

            }


        }


        /// <summary>
        /// Not serialized; set by initCanvasPosition.
        /// </summary>
        [IgnoreDataMemberAttribute]
        public Point MinPositionforMp4{get;set;}

        /// <summary>
        /// Not serialized and not set in this class.
        /// </summary>
        [IgnoreDataMemberAttribute]
        public int ParentPaperIndex { get; set; }
                 
        /// <summary>
        /// Returns 0 when withchild is false. Otherwise it returns the longest layer duration, not
        /// the sum: layers of 3 and 5 give 5.
        /// </summary>
        public override double GetCalCuteDuration(bool withchild){
            double clipduring = 0;
            if (withchild)
            {
                double Dur = 0;
                foreach (ContainerBase cb in Containers)
                {
                        Dur = Math.Max(Dur, cb.GetCalCuteDuration(false));
                }
                clipduring += Dur;
            }
            return clipduring;
        }

        /// <summary>
        /// True at the first media layer whose source has HasA, has DisplayA set, and has a
        /// non-zero Volume.
        /// </summary>
        public bool HasChildrebSetSound()
        {
            var mediacontainers = Containers.Where(p => p.GetType() == typeof(MediaContainer));
            foreach(var v in mediacontainers){
                if ((v as MediaContainer).ForeFill.ImageFrom.HasA && (v as MediaContainer).ForeFill.DisplayA && (v as MediaContainer).ForeFill.Volume != 0)
                {
                    return true;
                }
            }
            return false;
        }

        Rect childrect;
        //在TableContainer中使用。
        public Rect ChildrenRect
        {
            get
            {
                return childrect;
            }
            // Stores the value widened by rectSize. A value of (0, 0, 100, 50) with all four
            // expansions set gives (-40, -40, 180, 130).
            set
            {
                Rect top = rectSize;
                childrect = new Rect(value.X + top.X, value.Y + top.Y, value.Width + top.Width, value.Height + top.Height);
            }
        }

        /// <summary>
        /// Union of the page rectangle with the bounds of every visible, non-empty, non-transparent
        /// layer of positive size. A layer at left 250 with width 100 on a 300-wide page widens the
        /// result to 350.
        /// </summary>
        public Rect GetRectWithPaper()
        {
            double ddwidth = Width;
            double ddheight = Height;
            Rect paperrect = new Rect(0, 0, ddwidth, ddheight);

            if (Containers != null)
            {
                foreach (var con in Containers)
                {
                    if (con != null && con.IsVisibleInPaper == Visibility.Visible && !(con.Opacity <= 0 || con.IsEmpty() || double.IsNaN(con.Width) || double.IsNaN(con.Height) || con.Width <= 0 || con.Height <= 0))
                    {
                        var rt = con.getRect();
                        Rect onect = new Rect(rt.X + con.CanvasLeft, rt.Y + con.CanvasTop, rt.Width, rt.Height);

                        paperrect.Union(onect);
                    }
                }
            }

            return paperrect;
        }

        /// <summary>
        /// Each layer gets its own size scaled by the ratio of the target size to the page size. A
        /// 100-wide layer on a 300-wide page becomes 200 for a target 600 wide.
        /// </summary>
        public override void needCutImage(Size containerSize)
        {
            base.needCutImage(containerSize);
            foreach (var con in Containers)
            {
                con.needCutImage(new Size(con.width * containerSize.Width / Width, con.height * containerSize.Height / height));
            }

        }

        /// <summary>
        /// A 40-pixel expansion on each side where any layer that needs it lies within 20 of that
        /// edge. Rect(Point, Point) normalizes the corners, so X and Y carry the negative left and
        /// top offsets and Width and Height the total growth. With no such layer the result is an
        /// empty rectangle at the origin.
        /// </summary>
        private Rect rectSize
        {
            get
            {
                double left = 0, right = 0, top = 0, bottom = 0;
                foreach (var con in Containers)
                {
                    if (con.ActualCanvaLeft < 20 && con.NeedExpandSize)
                    {
                        left = -40;
                    }
                    if (con.ActualCanvaTop < 20 && con.NeedExpandSize)
                    {
                        top = -40;
                    }
                    // Distance to the bottom edge: with Height 300, a layer at top 250 and 40 high
                    // is 10 away, which is under 20.
                    if (Height - con.getRect().Height - con.ActualCanvaTop < 20 && con.NeedExpandSize)
                    {
                        bottom = 40;
                    }
                    if (Width - con.getRect().Width - con.ActualCanvaLeft < 20 && con.NeedExpandSize)
                    {
                        right = 40;
                    }
                }
                return new Rect(new Point(left, top), new Point(right, bottom));

            }
        }

        internal override void ReplaceR2N()
        {
            foreach (var con in Containers)
            {
                con.ReplaceR2N();
            }

        }

        /// <summary>
        /// The base call renames the page's own references; each layer then renames its own. A null
        /// Containers is skipped.
        /// </summary>
        internal override void RenameImageReferences(Func<string, string> rename)
        {
            base.RenameImageReferences(rename);
            if (containers != null)
            {
                foreach (var constainer in containers)
                {
                    constainer.RenameImageReferences(rename);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Runs its cleanup only once. The flag is set even when disposing is false, but the
            // base class and the layers are disposed only when disposing is true.
            if (!_isPaperDisposed)
            {
                if (disposing)
                {

                    base.Dispose(disposing);
                    BGSound = null;
                    if (Containers != null)
                    {
                        foreach (var constainer in Containers)
                        {
                            constainer.Dispose();
                        }

                        // The guide lists are cleared only when Containers is not null.
                        Containers.Clear();
                        HRefers.Clear();
                        YRefers.Clear();
                        HRefers = null;
                        YRefers = null;
                        smallerScale = null;
                        biggerScale = null;
                    }
                    Containers = null;



                }
            }
            _isPaperDisposed = true;
        }

        private bool _isPaperDisposed = false;

        /// <summary>
        /// Disposes the page and all of its layers.
        /// </summary>
        public void Dispose() //彻底释放资源
        {
            Dispose(true);
        }

        /// <summary>What the page is printed on; library 999 marks a page a PDF export takes alone.</summary>
        public PaperMaterial material { get { return Material ?? (Material = new PaperMaterial()); } }
        /// <summary>
        /// EmitDefaultValue false means a null Material is left out of the serialized data. The
        /// material getter creates an empty one on first use.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        PaperMaterial Material { get; set; }

        /// <summary>The page's frame: its own rectangle from the origin.</summary>
        public Rect FrameBounds { get { return new Rect(0, 0, Width, Height); } }

        /// <summary>Whether the page holds two or more layers turned to stand first on top.</summary>
        public bool Exist2TopFirst(Paper paper)
        {
            // Checks the paper passed in, not this page. Layers with TopFirstTransType values 0, 1
            // and 2 give a count of 2 and so true; a null paper throws NullReferenceException.
            return paper.Containers.Count(c => c.TopFirstTransType != 0) >= 2;
        }

        /// <summary>A value the application keeps for its pages under a key, or the default when none is kept.</summary>
        public static string GetPaperData(string key, string defaultValue)
        {
            object value;
            // Reads the application's isolated-storage settings. A missing key or a null stored
            // value gives defaultValue; anything else is returned through ToString, so a stored 5
            // gives "5".
            return System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.TryGetValue(key, out value) && value != null ? value.ToString() : defaultValue;
        }
    }
}
