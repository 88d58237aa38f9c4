/*
 * Editing operations of the design's view model. They add pages and layers from files, drops,
 * drawn geometry and bitmaps, group layers into folders and take them out again, swap a layer's
 * picture, media, vector, path or text, and expose the lazily built commands the editor binds.
 * Most changes end in AddPaper, AddContainer or replaceContainer and are recorded with
 * UndoManager. A recorded change is either a property snapshot (an UndoablePropertys built before
 * the change and told PropertysChanged after it) or an UndoableAction pair of forward and backward
 * delegates. Setup that must not become an undo step runs with UndoManager.IsUndoEnable off or
 * IsIniting on. Dialog-driven edits hook the window's Closed event, act only when DialogResult is
 * true, and then call ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Quarafen.ImageEditor;
using ValriLia.Web.Models;

namespace ValriLia
{
    /// <summary>
    /// Page and layer operations of the design, the changes of a layer's picture, media, vector,
    /// path or text that the layers' commands ask for, and the commands the editor's toolbar and
    /// menus bind (their fields are in MoldViewModel.cs).
    /// </summary>
    public partial class MoldViewModel
    {
        #region pages

        /// <summary>
        /// Each file becomes a new page (pictures, video, PDF and Word pages, saved pieces);
        /// a NaN size lets the page take the file's own size.
        /// </summary>
        public void AddPaper(FileInfo[] files)
        {
            AddPaper(files, double.NaN, double.NaN);
        }

        /// <summary>
        /// Each file's lowercase extension picks its handler, so ".TBF" and ".tbf" are treated
        /// alike. A null array returns at once. An empty one only reaches the final selection
        /// check. Files are handled in order, and their index is passed on in the generic case.
        /// </summary>
        public void AddPaper(FileInfo[] files, double width, double height)
        {
            if (files == null)
                return;
            // The selection before the loop is remembered. The last page is selected afterwards
            // only when none of the files changed the selection on its own.
            Paper before = selectedPaper;
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i];
                string ext = file.Extension.ToLower();
                if (ext == ".tbf")
                {
                    // A .tbf file is a whole design; all its pages are appended through
                    // addPapersFromMoldFile instead of the file becoming one page.
                    addPapersFromMoldFile(file);
                }
                else if (ext == ".tbi" || ext == ".tbl")
                {
                    // Saved pieces are unzipped into a fresh Paper. When the unzipped object isn't
                    // a Paper, the cast gives null and the file adds nothing.
                    Paper p = ZipOp.UnZip(file.OpenRead(), new Paper()) as Paper;
                    if (p != null)
                        AddPaper(p);
                }
                else if (ext == ".gif")
                {
                    // The GIF decoder is registered before the ExtendedImage reads the stream, so
                    // the format can be decoded. The decoded image is then handed to LoadImage
                    // with true.
                    ImageTools.IO.Decoders.AddDecoder<ImageTools.IO.Gif.GifDecoder>();
                    ImageTools.ExtendedImage image = new ImageTools.ExtendedImage();
                    // The using block disposes the file stream as soon as SetSource has read it.
                    using (Stream s = file.OpenRead())
                        image.SetSource(s);
                    LoadImage(image, true);
                }
                else
                {
                    // Pictures, video, PDF, Word and other files go through
                    // insertbyinfocreatepaperorlayer with true (make a page). AddImagesByDrop
                    // makes the same call with false to make a layer. The requested size and the
                    // file's index in the array are passed along.
                    insertbyinfocreatepaperorlayer(true, width, height, i, file);
                }
            }
            // Example: adding two pictures while the third page is selected, with neither call
            // moving the selection, ends with the last page of papers selected. The Count check
            // guards the index when there are no pages at all.
            if (papers.Count > 0 && selectedPaper == before)
                SelectedPaper = papers[papers.Count - 1];
        }

        /// <summary>
        /// The pages of another design file, added after the selected page.
        /// </summary>
        private void addPapersFromMoldFile(FileInfo file)
        {
            // readMold runs inside the using block, so the file is closed before any page is
            // added, and also when readMold gives null.
            Mold mold;
            using (Stream s = file.OpenRead())
                mold = readMold(s);
            if (mold == null)
            {
                MessageBox.Show(file.Name + "不是有效的源文件");
                return;
            }
            // ToList takes a fixed copy of the incoming pages, so the loop walks the same list
            // whatever adding does to the source. MakeBrush builds each page's drawing before the
            // page is handed to AddPaper.
            foreach (Paper p in mold.PapersTemplate.Papers.ToList())
            {
                p.MakeBrush();
                AddPaper(p);
            }
        }

        /// <summary>
        /// Several pictures dropped on an image layer: the first replaces the layer's picture, the
        /// others (and every frame of a GIF) become new pages.
        /// </summary>
        public void AddPages(ImageBrushValue brush, IEnumerable<FileInfo> files, bool ismask)
        {
            // A null sequence is treated as an empty list, and an empty list changes nothing.
            List<FileInfo> list = files == null ? new List<FileInfo>() : files.ToList();
            if (list.Count == 0)
                return;
            int start = 0;
            // Only a non-GIF first file replaces the brush's picture. A GIF first file, or no
            // brush, leaves every file for new pages. Example: three JPEGs dropped on an image
            // layer change the layer's picture with the first and make two pages of the others.
            if (brush != null && list[0].Extension.ToLower() != ".gif")
            {
                // A mask is loaded with 1500 as the size argument and typed ImageMask; an ordinary
                // picture uses GlobalConfig.FixPX and Image.
                BaseImage first = AddBaseImage(list[0], ismask ? 1500 : GlobalConfig.FixPX, ismask ? ResourceTypeEnum.ImageMask : ResourceTypeEnum.Image);
                // The brush is changed with the Image type even for a mask. ChangeImageByImageName
                // uses the type only when no picture with that ID is loaded yet.
                if (first != null)
                    ChangeImageByImageName(brush, first.ID, ResourceTypeEnum.Image);
                // start becomes 1 even when the first picture failed to load, so the first file is
                // never turned into a page.
                start = 1;
            }
            // The new pages take the selected page's width and height. With no selected page, NaN
            // lets each page keep its file's own size.
            AddPaper(list.Skip(start).ToArray(), selectedPaper == null ? double.NaN : selectedPaper.Width, selectedPaper == null ? double.NaN : selectedPaper.Height);
        }

        /// <summary>
        /// Dropped files: a design file (.tbf) is opened, saved pieces (.tbi, .tbl) are added as
        /// folder layers, a layer file (.tbt) as the layer, pictures and media as layers (or each
        /// as a page with isaddpaper).
        /// </summary>
        public void AddImagesByDrop(FileInfo[] files, bool isaddpaper, double width, double height)
        {
            if (files == null)
                return;
            // With isaddpaper every dropped file becomes a page, and the per-extension layer
            // handling below is skipped entirely.
            if (isaddpaper)
            {
                AddPaper(files, width, height);
                return;
            }
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i];
                string ext = file.Extension.ToLower();
                // A design file replaces the open design. The return ends the loop, so files
                // dropped after it are not handled.
                if (ext == ".tbf")
                {
                    // Autoquicksave runs first with a reason label, and the file is opened only
                    // when it returns true.
                    if (Autoquicksave("打开文件前"))
                        OpenFile(file);
                    return;
                }
                // Each saved piece is offset by 20 per file index, so several dropped pieces don't
                // land on top of each other; the third piece goes to (40, 40). A layer file is
                // inserted as its layer, a GIF through insertgif, and PSD or PSB files through
                // OpenpsdMold with true. Everything else becomes a layer through
                // insertbyinfocreatepaperorlayer with false.
                if (ext == ".tbi" || ext == ".tbl")
                    inserttbi(file, new Point(i * 20, i * 20));
                else if (ext == ".tbt")
                    inserttbt(file);
                else if (ext == ".gif")
                    insertgif(file);
                else if (ext == ".psd" || ext == ".psb")
                    OpenpsdMold(file, true);
                else
                    insertbyinfocreatepaperorlayer(false, width, height, i, file);
            }
        }

        /// <summary>
        /// A saved piece pasted from the layer store, in the middle of the page.
        /// </summary>
        public void inserttbi(FileInfo file)
        {
            // The unzipped piece is handed to addGroup at the default point with false, as one
            // folder layer.
            Paper paper = ZipOp.UnZip(file.OpenRead(), new Paper()) as Paper;
            addGroup(paper, new Point(), false);
        }

        /// <summary>
        /// Moves a page inside papers without papers_CollectionChanged reacting to the remove and
        /// insert. The handler is detached and forbiddenclear is set during the move, and both are
        /// restored before the selection is raised again.
        /// </summary>
        private void movePaperToIndex(int oldpaperindex, int newpaperindex)
        {
            papers.CollectionChanged -= papers_CollectionChanged;
            forbiddenclear = true;
            Paper moveit = papers[oldpaperindex];
            papers.Remove(moveit);
            papers.Insert(newpaperindex, moveit);
            // The backing field is cleared without notification. That makes the SelectedPaper
            // assignment below a real change even though the same page ends up selected, so the
            // bindings refresh for its new position.
            selectedPaper = null;
            forbiddenclear = false;
            // The handler is reattached only after the insert, so it never sees the moment the
            // page is missing from the list.
            papers.CollectionChanged += papers_CollectionChanged;
            SelectedPaper = moveit;
            RaisePropertyChanged("Papers");
        }

        /// <summary>
        /// Crops the selected page to the rectangle (page units) and scales the result to the final
        /// size; layers keep their place relative to the crop.
        /// </summary>
        public void ClipPaper(double left, double top, double width, double height, double finalwidth, double finalheight)
        {
            Paper p = selectedPaper;
            // No selected page, or a crop with zero or negative width or height, leaves the page
            // unchanged.
            if (p == null || width <= 0 || height <= 0)
                return;
            // The Width and Height snapshot is taken before anything changes. The layer moves and
            // resizing below happen with undo recording off, so PropertysChanged records only the
            // size.
            UndoablePropertys undo = new UndoablePropertys(p, new string[] { "Width", "Height" });
            UndoManager.IsUndoEnable = false;
            // Shifting each layer by the crop's corner keeps it on the same spot of the picture.
            // Example: a layer at (300, 200) with a crop starting at (100, 50) ends at (200, 150).
            foreach (ContainerBase cb in p.Containers)
            {
                cb.CanvasLeft -= left;
                cb.CanvasTop -= top;
            }
            p.Width = width;
            p.Height = height;
            // ReSize divides by the scale it gets, so the crop size over the final size is passed.
            // Example: a 1000-wide crop shown at 500 gives a scale of 2 and halves the page and
            // its layers. Scaling is skipped when either final side is 0 or less, or when the
            // final size equals the crop.
            if (finalwidth > 0 && finalheight > 0 && (finalwidth != width || finalheight != height))
                p.ReSize(0, 0, p.Width / finalwidth, p.Height / finalheight);
            // The drawing is rebuilt after cropping and scaling, so it shows the new area.
            p.MakeBrush();
            undo.PropertysChanged();
            // The undo history is cleared once the snapshot has been recorded, so the cropped page
            // starts with an empty history.
            UndoManager.ClearAll();
            RaisePropertyChanged("SelectedPaper");
        }

        /// <summary>
        /// Rebuilds the pages after the unit, DPI or display settings changed.
        /// </summary>
        public void ResizePaper()
        {
            // Every page is refreshed, not only the selected one. RaiseDPI comes first so that
            // MakeBrush builds the drawing from the new settings.
            foreach (Paper p in papers)
            {
                p.RaiseDPI();
                p.MakeBrush();
            }
            RaisePropertyChanged("SelectedPaper");
        }

        /// <summary>
        /// Scales a page and its layers by the new size over the old one (0.5 halves them); ReSize
        /// divides by the scale it is given.
        /// </summary>
        public void ResizePaper(Paper paper, double startleft, double starttop, double widthscale, double heightscale)
        {
            if (paper == null)
                return;
            // The previous undo state is saved and restored rather than turned back on, so a
            // caller that had recording off keeps it off.
            bool enable = UndoManager.IsUndoEnable;
            UndoManager.IsUndoEnable = false;
            // The scale is inverted for ReSize, which divides by what it gets. Example: a
            // widthscale of 0.5 passes 2 and halves the widths, measured from (startleft,
            // starttop).
            paper.ReSize(startleft, starttop, 1 / widthscale, 1 / heightscale);
            paper.MakeBrush();
            UndoManager.IsUndoEnable = enable;
        }

        /// <summary>
        /// Largest side, in pixels, of one tile of a very large export.
        /// </summary>
        private const double MaxSplitSide = 8000;

        /// <summary>
        /// Prepares a very large export of the selected page: the pages are kept in PaperTemplate
        /// (recoverOldPapers brings them back), the selected page becomes the only page, and its
        /// area is cut into tiles no larger than MaxSplitSide, row by row. columnrow gets the
        /// number of columns (X) and rows (Y); hasSplit tells whether the pages were changed.
        /// </summary>
        public List<Rect> splitSelectedPaper1(ref Point columnrow, out bool hasSplit)
        {
            // With no selected page the first page is used, so papers must hold at least one page
            // here.
            Paper p = selectedPaper ?? papers[0];
            // Ceiling gives the fewest tiles that keep each side at or under MaxSplitSide, and
            // Math.Max keeps at least one. Example: a page 20000 by 6000 gives 3 columns and 1
            // row.
            int columns = Math.Max(1, (int)Math.Ceiling(p.Width / MaxSplitSide));
            int rows = Math.Max(1, (int)Math.Ceiling(p.Height / MaxSplitSide));
            columnrow = new Point(columns, rows);
            // A single page that fits in one tile needs no change. Several pages always count as a
            // split, because only the selected page may remain during the export.
            hasSplit = columns > 1 || rows > 1 || papers.Count > 1;
            List<Rect> tiles = new List<Rect>();
            // All tiles share the page equally, so they have the same size and together cover the
            // page exactly. Example: 20000 wide in 3 columns gives tiles about 6666.67 wide.
            double w = p.Width / columns, h = p.Height / rows;
            // Tiles are listed row by row, so tile r * columns + c lies in row r and column c. In
            // a 3-column page, the second tile is the middle one of the top row.
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    tiles.Add(new Rect(c * w, r * h, w, h));
            if (hasSplit)
            {
                // IsIniting is on while the pages are copied and replaced, so the swap isn't
                // recorded as an edit.
                UndoManager.IsIniting = true;
                // The kept pages are a deep copy, so changes to the remaining page during the
                // export don't reach the pages that recoverOldPapers brings back.
                paperTemplate.Papers = Helps.DeepClone(papers);
                if (papers.Count > 1)
                {
                    // The backing field is cleared before Papers is replaced, so the SelectedPaper
                    // assignment that follows is a real change and selects the page in the new
                    // collection.
                    selectedPaper = null;
                    Papers = new ObservableCollection<Paper>() { p };
                    SelectedPaper = p;
                }
                UndoManager.IsIniting = false;
            }
            return tiles;
        }

        #endregion

        #region layers

        /// <summary>
        /// A drawn path (page units after dividing by the editor's scale) as a path layer.
        /// </summary>
        public void AddPath(Geometry geometry, double scale, bool isline, bool isfill)
        {
            // A null geometry adds nothing.
            if (geometry == null)
                return;
            // A scale of zero or less is treated as 1, so the divisions below stay finite and keep
            // their sign.
            if (scale <= 0) scale = 1;
            Rect bounds = geometry.Bounds;
            // The data is moved so that the bounds' corner becomes (0, 0), and the layer's
            // position carries the offset instead. Example: bounds at (120, 80), 50 by 40, with a
            // scale of 2 give data starting near the origin and a layer 25 by 20 at (60, 40).
            string data = geometryData(geometry, -bounds.X, -bounds.Y);
            // The resource keeps the unscaled bounds size. The layer's size, divided by the
            // editor's scale, is the size it is drawn at on the page.
            PathResource pr = new PathResource() { Data = data, Width = bounds.Width, Height = bounds.Height, IsLocal = true };
            PathResources.Add(pr);
            PathContainer pc = new PathContainer();
            // Setting up the new layer isn't recorded. Only AddContainer below makes an undo step,
            // so one undo removes the whole layer.
            UndoManager.IsUndoEnable = false;
            pc.FileName = pr.ID;
            pc.Width = bounds.Width / scale;
            pc.Height = bounds.Height / scale;
            pc.CanvasLeft = bounds.X / scale;
            pc.CanvasTop = bounds.Y / scale;
            // Stroke and fill are solid or transparent by the two flags. A line drawn without fill
            // keeps only its stroke.
            pc.Stroke.TypeBrush = isline ? TypeBrush.SolidBrush : TypeBrush.TransParent;
            pc.ForeFill.TypeBrush = isfill ? TypeBrush.SolidBrush : TypeBrush.TransParent;
            UndoManager.IsUndoEnable = true;
            AddContainer(pc);
        }

        /// <summary>
        /// The path mini-language of a drawn geometry, moved by (dx, dy).
        /// </summary>
        private static string geometryData(Geometry geometry, double dx, double dy)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Numbers are written with the invariant culture, so the data always uses a dot as
            // decimal point whatever the user's locale. Each point is shifted by (dx, dy) and
            // written as x,y.
            Func<Point, string> pt = q => (q.X + dx).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + (q.Y + dy).ToString(System.Globalization.CultureInfo.InvariantCulture);
            PathGeometry pg = geometry as PathGeometry;
            // A geometry that isn't a PathGeometry keeps only its bounds, written as a closed
            // rectangle through its four corners.
            if (pg == null)
            {
                Rect r = geometry.Bounds;
                return "M" + pt(new Point(r.Left, r.Top)) + " L" + pt(new Point(r.Right, r.Top)) + " L" + pt(new Point(r.Right, r.Bottom)) + " L" + pt(new Point(r.Left, r.Bottom)) + " z";
            }
            foreach (PathFigure f in pg.Figures)
            {
                // Every figure starts with M at its shifted start point.
                sb.Append("M").Append(pt(f.StartPoint));
                foreach (PathSegment seg in f.Segments)
                {
                    // Each segment type maps to its path-language letter: L for lines, C for cubic
                    // curves, Q for quadratic ones and A for arcs. Segment types not listed here
                    // add nothing to the data.
                    if (seg is LineSegment)
                        sb.Append(" L").Append(pt((seg as LineSegment).Point));
                    else if (seg is PolyLineSegment)
                        foreach (Point q in (seg as PolyLineSegment).Points) sb.Append(" L").Append(pt(q));
                    else if (seg is BezierSegment)
                    {
                        BezierSegment b = seg as BezierSegment;
                        sb.Append(" C").Append(pt(b.Point1)).Append(" ").Append(pt(b.Point2)).Append(" ").Append(pt(b.Point3));
                    }
                    else if (seg is PolyBezierSegment)
                    {
                        PointCollection ps = (seg as PolyBezierSegment).Points;
                        // Points are taken three at a time, as the two control points and the end
                        // of one cubic curve. Leftover points, when the count isn't a multiple of
                        // 3, are dropped. Example: 7 points write two C commands.
                        for (int i = 0; i + 2 < ps.Count; i += 3)
                            sb.Append(" C").Append(pt(ps[i])).Append(" ").Append(pt(ps[i + 1])).Append(" ").Append(pt(ps[i + 2]));
                    }
                    else if (seg is QuadraticBezierSegment)
                    {
                        QuadraticBezierSegment b = seg as QuadraticBezierSegment;
                        sb.Append(" Q").Append(pt(b.Point1)).Append(" ").Append(pt(b.Point2));
                    }
                    else if (seg is ArcSegment)
                    {
                        ArcSegment a = seg as ArcSegment;
                        // An arc is written as A rx,ry, then the rotation angle, the large-arc and
                        // sweep flags as 1 or 0, and the end point. Only the end point is shifted,
                        // since radii and angle don't depend on position.
                        sb.Append(" A").Append(a.Size.Width.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(",").Append(a.Size.Height.ToString(System.Globalization.CultureInfo.InvariantCulture))
                          .Append(" ").Append(a.RotationAngle.ToString(System.Globalization.CultureInfo.InvariantCulture))
                          .Append(" ").Append(a.IsLargeArc ? "1" : "0").Append(" ").Append(a.SweepDirection == SweepDirection.Clockwise ? "1" : "0")
                          .Append(" ").Append(pt(a.Point));
                    }
                }
                // Closed figures end with z, so the path layer draws their closing edge.
                if (f.IsClosed)
                    sb.Append(" z");
                // Figures are separated by a space, and the final Trim removes the last one.
                sb.Append(" ");
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// A pasted or painted bitmap as a picture layer (ispage: as a new page instead).
        /// </summary>
        public void AddImageContainer(BitmapSource bitmap, bool ispage, bool iscenter)
        {
            // A null bitmap adds nothing.
            if (bitmap == null)
                return;
            // Each bitmap is saved to the store under a fresh GUID name with .png, so pasting the
            // same picture twice keeps two separate files.
            string id = Guid.NewGuid() + ".png";
            // A WriteableBitmap is used as it is. Any other BitmapSource is copied into a
            // WriteableBitmap for storing and for the BaseImage.
            WriteableBitmap wb = bitmap as WriteableBitmap ?? new WriteableBitmap(bitmap);
            LoadUtils.SaveICOToStore(wb, id);
            BaseImage image = new BaseImage(id, wb, wb.PixelWidth, wb.PixelHeight, ResourceTypeEnum.Image) { IsLocal = true };
            // The picture is registered with the design's images before any page or layer refers
            // to its ID.
            AddToLayouterImages(image);
            if (ispage)
            {
                // As a page, the picture sets the page's size in pixels, and no separate layer is
                // added.
                AddPaper(new Paper(image, true, wb.PixelWidth, wb.PixelHeight));
                return;
            }
            // Otherwise the layer built for the picture is added at the default point with the
            // same 0 and true the insert menu passes.
            AddContainer(CreateContainer(image), new Point(), 0, true);
        }

        /// <summary>
        /// The layers inside the dragged rectangle (or crossing it with union) as one selection
        /// group.
        /// </summary>
        public void SelectLayers(Point start, Point end, bool isunion)
        {
            // Without a layer list there is nothing to select.
            if (containers == null)
                return;
            // The current selection is cleared before the group is built from the rectangle.
            SelectedContainer = null;
            // GroupContainer collects the members from the layers and the two corners. isunion
            // decides whether crossing the rectangle is enough or the layer must lie inside it.
            GroupContainer group = new GroupContainer(containers, start, end, isunion);
            selectGroup(group);
        }

        public void SelectAllLayers()
        {
            // With no layer list, or an empty one, the selection stays as it is.
            if (containers == null || containers.Count == 0)
                return;
            SelectedContainer = null;
            // resetCanvasZindex runs before the group is built from the layers.
            resetCanvasZindex();
            // Only layers whose IsHitable is Visible join the group; the others stay out of the
            // selection.
            GroupContainer group = new GroupContainer(new ObservableCollection<ContainerBase>(containers.Where(c => c.IsHitable == Visibility.Visible)));
            selectGroup(group);
        }

        /// <summary>
        /// A selection group is not a layer of the page: the adorner shows it while its members
        /// stay in place (a single member is selected by itself).
        /// </summary>
        private void selectGroup(GroupContainer group)
        {
            // A null member list counts as empty. With no members nothing is selected;
            // SelectLayers and SelectAllLayers have already cleared the selection.
            int count = group.BaseContainers == null ? 0 : group.BaseContainers.Count;
            if (count == 0)
                return;
            if (count == 1)
            {
                ContainerBase single = group.BaseContainers[0];
                // The lone member's InGroupVisibility is set to Collapsed, as the other paths do
                // when a layer leaves a group. It is then selected by itself, so no group adorner
                // appears for one layer.
                single.InGroupVisibility = Visibility.Collapsed;
                SelectedContainer = single;
                return;
            }
            // Two or more members select the group itself. The group is not inserted into the
            // layer list.
            SelectedContainer = group;
        }

        /// <summary>
        /// The selection group becomes a folder layer (one layer holding the others).
        /// </summary>
        public void togroup(bool isquiet)
        {
            // Only a selection group can be turned into a folder; any other selection, or no layer
            // list, changes nothing.
            GroupContainer group = selectedcontainer as GroupContainer;
            if (group == null || containers == null)
                return;
            // The question is skipped when isquiet is true. Any answer other than OK leaves the
            // selection group as it is.
            if (!isquiet && MessageBox.Show("将选中的图层组合成一个图层？", "组合", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;
            // The list is held in a local variable, so the undo delegates keep working on this
            // page's layers even after another page is shown.
            ObservableCollection<ContainerBase> list = containers;
            List<ContainerBase> members = group.BaseContainers.ToList();
            // The folder goes to the smallest index among the members still in the list, or to the
            // end when none is found. Example: members at 2, 5 and 7 put the folder at 2.
            int index = members.Select(m => list.IndexOf(m)).Where(i => i >= 0).DefaultIfEmpty(list.Count).Min();
            // The backing field is cleared without notification before the group is turned into a
            // folder.
            selectedcontainer = null;
            FolderContainer folder = group.tofolder();
            // forbiddenclear is held on only while the group itself leaves the list.
            forbiddenclear = true;
            list.Remove(group);
            forbiddenclear = false;
            // The recorded action carries both directions. Forward removes the members and inserts
            // the folder at the saved index. Backward removes the folder and puts the members back
            // in their old order from that index. Math.Min keeps the index valid if the list is
            // shorter by then.
            UndoManager.Add(new UndoableAction(
                () =>
                {
                    foreach (ContainerBase m in members) list.Remove(m);
                    list.Insert(Math.Min(index, list.Count), folder);
                },
                () =>
                {
                    list.Remove(folder);
                    int i = Math.Min(index, list.Count);
                    foreach (ContainerBase m in members)
                    {
                        m.InGroupVisibility = Visibility.Collapsed;
                        list.Insert(i++, m);
                    }
                }));
            // The folder's drawing is built before it becomes the selection, so the adorner shows
            // it at once.
            folder.MakeBrush();
            SelectedContainer = folder;
        }

        /// <summary>
        /// Takes the layers out of the selected folder layer.
        /// </summary>
        public void delfolder()
        {
            // Only a folder layer is taken apart. A selection group is refused here even though it
            // is tested as a FolderContainer.
            FolderContainer folder = selectedcontainer as FolderContainer;
            if (folder == null || folder is GroupContainer)
                return;
            delfoldercontainer(folder);
        }

        public void delfoldercontainer(ContainerBase item)
        {
            FolderContainer folder = item as FolderContainer;
            ObservableCollection<ContainerBase> list = containers;
            // Nothing happens for a layer that isn't a folder, a folder without Child, no layer
            // list, or a folder that isn't on the current layer list.
            if (folder == null || folder.Child == null || list == null || !list.Contains(folder))
                return;
            int index = list.IndexOf(folder);
            // The members are copied first. Both directions of the action then work on the same
            // layers even after Child's collection has been cleared.
            List<ContainerBase> members = folder.Child.Containers.ToList();
            // The folder may be drawn at another size than its inner page, and sx and sy are that
            // ratio. Example: a folder 200 wide around an inner page 400 wide gives an sx of 0.5.
            // A ratio of 1 is used when the inner page has no size.
            double sx = folder.Child.Width > 0 ? folder.Width / folder.Child.Width : 1;
            double sy = folder.Child.Height > 0 ? folder.Height / folder.Child.Height : 1;
            // A selected folder is deselected before it leaves the list.
            if (selectedcontainer == folder)
                SelectedContainer = null;
            // The list, index, members and ratios are captured by the delegates, so redo and undo
            // repeat exactly the same change.
            UndoManager.Add(new UndoableAction(
                () =>
                {
                    list.Remove(folder);
                    folder.Child.Containers.Clear();
                    int i = Math.Min(index, list.Count);
                    foreach (ContainerBase m in members)
                    {
                        // Each member is resized with the folder's ratio from (0, 0), and then the
                        // folder's position is added. This turns inner-page coordinates into page
                        // coordinates, so the member stays where it was shown.
                        m.ReSize(0, 0, sx, sy);
                        m.CanvasLeft += folder.CanvasLeft;
                        m.CanvasTop += folder.CanvasTop;
                        m.InGroupVisibility = Visibility.Collapsed;
                        m.MakeBrush();
                        // The members are inserted one after another from the folder's old index,
                        // keeping their order inside the folder.
                        list.Insert(i++, m);
                    }
                },
                () =>
                {
                    // Undo runs the steps in the opposite order. The folder's offset is removed
                    // first, then ReSize gets the inverse ratio, which brings each member back to
                    // its inner-page coordinates.
                    foreach (ContainerBase m in members)
                    {
                        list.Remove(m);
                        m.CanvasLeft -= folder.CanvasLeft;
                        m.CanvasTop -= folder.CanvasTop;
                        m.ReSize(0, 0, 1 / sx, 1 / sy);
                        folder.Child.Containers.Add(m);
                    }
                    // The folder goes back to its old index and its drawing is rebuilt from the
                    // restored members.
                    list.Insert(Math.Min(index, list.Count), folder);
                    folder.MakeBrush();
                }));
        }

        /// <summary>
        /// Replaces a layer (the selected one by default) by a picture layer of its rendering,
        /// in the same place; inpaper: the layer is inside that folder page.
        /// </summary>
        public void convertoimagecontainer(BaseImage image, ContainerBase cb = null, Paper inpaper = null)
        {
            // The selected layer is used when no layer is given. Without a picture or a layer
            // nothing changes.
            ContainerBase original = cb ?? selectedcontainer;
            if (image == null || original == null)
                return;
            AddToLayouterImages(image);
            // The new picture layer is built from both the original layer and the rendered
            // picture, and its drawing is made before the swap.
            ImageContainer ic = new ImageContainer(original, image);
            ic.MakeBrush();
            ObservableCollection<ContainerBase> list = inpaper != null ? inpaper.Containers : containers;
            // A layer on the current page's list goes through replaceContainer. A layer inside a
            // folder page is swapped at the same index with an action of its own.
            if (list == containers)
            {
                replaceContainer(ic, original);
                return;
            }
            // An original that isn't in the folder page's list changes nothing.
            int index = list.IndexOf(original);
            if (index < 0)
                return;
            // Forward and backward are exact mirrors at one index, so repeated undo and redo leave
            // the list as it was.
            UndoManager.Add(new UndoableAction(
                () => { list.Remove(original); list.Insert(index, ic); },
                () => { list.Remove(ic); list.Insert(index, original); }));
        }

        /// <summary>
        /// Re-measures every text layer at 1:1 (after fonts were loaded or changed).
        /// </summary>
        public void RefleshTextLayers()
        {
            // GetTextContainers adds every page's text layers to one list, so the text layers of
            // all pages are measured again, not only those of the page shown.
            List<ContainerBase> texts = new List<ContainerBase>();
            foreach (Paper p in papers)
                p.GetTextContainers(texts);
            foreach (ContainerBase t in texts)
            {
                // resetsize measures each layer before MakeBrush rebuilds its drawing.
                t.resetsize();
                t.MakeBrush();
            }
        }

        /// <summary>
        /// Inserts an object by kind (the insert menu and its shortcuts).
        /// </summary>
        public void addobject(string kind)
        {
            // An unknown kind does nothing. Kinds that need input open a dialog, and their layer
            // is added in its Closed handler only when DialogResult is true.
            switch (kind)
            {
                case "resource":
                    addResource(ResourceTypeEnum.AllResource);
                    break;
                case "image":
                    addResource(ResourceTypeEnum.ImageandVector);
                    break;
                case "path":
                    addResource(ResourceTypeEnum.Path);
                    break;
                case "media":
                    addMediaResource();
                    break;
                case "text":
                    // A new text layer starts with placeholder text and is added at the default
                    // point.
                    TextContainer text = new TextContainer("双击编辑文字", false);
                    AddContainer(text, new Point(), 0, true);
                    break;
                case "rectangle":
                    AddContainer(new RectangleContainer(), new Point(), 0, true);
                    break;
                case "line":
                    AddContainer(new LineContainer(), new Point(), 0, true);
                    break;
                case "star":
                    StarSetWindow star = new StarSetWindow();
                    star.Closed += (s, e) =>
                    {
                        // The star dialog's outline becomes one closed figure from its start point
                        // and bezier points. It is added as a path at scale 1, with fill and
                        // without stroke.
                        if (star.DialogResult == true)
                            AddPath(new PathGeometry { Figures = { new PathFigure { StartPoint = star.pf.StartPoint, IsClosed = true, Segments = { new PolyBezierSegment { Points = star.pb.Points } } } } }, 1, false, true);
                    };
                    star.ShowDialog();
                    break;
                case "vector":
                    VectorEditor vectoreditor = new VectorEditor();
                    vectoreditor.Closed += (s, e) =>
                    {
                        if (vectoreditor.DialogResult == true)
                            AddContainer(CreateContainer(GetVector(new VectorResource { Data = vectoreditor.edi.Text, IsLocal = true })), new Point(), 0, true);
                    };
                    vectoreditor.ShowDialog();
                    break;
                case "table":
                case "imagetable":
                    InsertTableDialog table = new InsertTableDialog(Config.gridDW);
                    table.Closed += (s, e) =>
                    {
                        if (table.DialogResult != true)
                            return;
                        // Sizes given in mm are converted to pixels with MMTOPX; other units are
                        // used as they are. The same values make a text table or a picture table,
                        // depending on the kind.
                        bool mm = InsertTableDialog.tabledw == "mm";
                        double w = mm ? GlobalConfig.MMTOPX(InsertTableDialog.tablewidth) : InsertTableDialog.tablewidth;
                        double h = mm ? GlobalConfig.MMTOPX(InsertTableDialog.tableheight) : InsertTableDialog.tableheight;
                        AddContainer(kind == "table" ? new TableContainer(InsertTableDialog.tablerows, InsertTableDialog.tablecolumns, w, h)
                            : new ImageTableContainer(InsertTableDialog.tablerows, InsertTableDialog.tablecolumns, w, h), new Point(), 0, true);
                    };
                    table.ShowDialog();
                    break;
                case "qrtext":
                    // Both code dialogs start with empty text, and the entered text is trimmed
                    // before it becomes the layer's content.
                    MakeTextQRCodeDailog qrtext = new MakeTextQRCodeDailog("");
                    qrtext.Closed += (s, e) =>
                    {
                        if (qrtext.DialogResult == true)
                            AddContainer(new QRCodeTextContainer(qrtext.QRCodeText.Text.Trim()), new Point(), 0, true);
                    };
                    qrtext.ShowDialog();
                    break;
                case "barcode":
                    MakeNumQRCodeDailog barcode = new MakeNumQRCodeDailog("");
                    barcode.Closed += (s, e) =>
                    {
                        if (barcode.DialogResult == true)
                            AddContainer(new QRCodeNumContainer(barcode.QRCodeText.Text.Trim()), new Point(), 0, true);
                    };
                    barcode.ShowDialog();
                    break;
                case "liveqr":
                    // Live codes go through showQRCodeDialog, where one dialog can lead to the
                    // next.
                    showQRCodeDialog(new MyQRCodeDialog());
                    break;
                case "char":
                    CharDialog chars = new CharDialog();
                    chars.Closed += (s, e) =>
                    {
                        if (chars.DialogResult == true && chars.ResultFile != null)
                            AddContainer(new SpecialCharContainer { Text = chars.ResultFile.CharString }, new Point(), 0, true);
                    };
                    chars.ShowDialog();
                    break;
                case "fav":
                    // The favourites menu lists the .tbi files of the myfav folder in the resource
                    // path. A missing folder gives an empty list. The popup opens at once and
                    // isn't kept in a field.
                    string favfolder = Path.Combine(Config.resourcePath, "myfav");
                    List<string> favs = Directory.Exists(favfolder) ? Directory.GetFiles(favfolder, "*.tbi").ToList() : new List<string>();
                    new Popup { Child = new Grid { Children = { new AddFromFavmenu(favfolder, new Point(), favs, "我的收藏") } }, IsOpen = true };
                    break;
                case "paint":
                    double scale;
                    // Painting starts from a thumbnail of the page. scale is passed back with the
                    // painting, so FinishPaint can put it at the page's size.
                    WriteableBitmap thumb = MainPage.Current.GetThumb(out scale);
                    if (thumb == null)
                        break;
                    // Without editWithDialog the painter takes the root's content instead of
                    // opening a window, and the loader is reset.
                    if (!Config.editWithDialog)
                    {
                        (Application.Current.RootVisual as BusyIndicator).Content = new PainterControl(thumb, scale);
                        Loader.ResetLoader();
                        break;
                    }
                    PainterWindow painter = new PainterWindow(thumb, thumb.PixelWidth, thumb.PixelHeight);
                    painter.Closed += (s, e) =>
                    {
                        if (painter.DialogResult != true)
                            return;
                        string name = Guid.NewGuid() + ".png";
                        // The painting is saved under a fresh PNG name in the image folder and
                        // placed by FinishPaint at (0, 0) with the thumbnail's scale.
                        LoadUtils.SaveICOToStore(((Painter)painter.LayoutRoot.Children[0]).Catch(), name, "image");
                        FinishPaint(name, 0, 0, scale);
                    };
                    painter.ShowDialog();
                    break;
            }
        }

        /// <summary>
        /// The live QR code dialogs hand on to each other (my codes, the recycle bin, the emptied
        /// ones) until one inserts a code as a layer or is closed.
        /// </summary>
        private void showQRCodeDialog(FloatableWindow dialog)
        {
            // Each dialog's choice opens the next dialog through this same method. The chain lasts
            // as long as the user moves between the lists, and any result other than true ends it.
            dialog.Closed += (s, e) =>
            {
                // The dialogs passed here report their choice through IQROP.
                IQROP op = dialog as IQROP;
                if (dialog.DialogResult != true)
                    return;
                // Insert adds a layer for the chosen code with its ID, GUID and title; each Open
                // choice shows the matching list.
                if (op.OP == QRcodeDialogOp.Insert)
                    AddContainer(new QRCodeIDContainer(op.InsertQRCodeID, op.InsertQRCodeGUID, op.InsertQRCodeTitle), new Point(), 0, true);
                else if (op.OP == QRcodeDialogOp.OpenMyQrCodeDialog)
                    showQRCodeDialog(new MyQRCodeDialog());
                else if (op.OP == QRcodeDialogOp.OpenRecycleQrCodeDialog)
                    showQRCodeDialog(new MyRecycleQRCodeDialog());
                else if (op.OP == QRcodeDialogOp.OpenRubbishDialog)
                    showQRCodeDialog(new MyRubbishQRCodeDialog());
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// The layer list and commands bound to the selection are read again.
        /// </summary>
        public void UpdateCommand()
        {
            // These three names are raised together, so the layer panel, the selection and the
            // layer-panel selection are read in one pass.
            RaisePropertyChanged("containersForLayer");
            RaisePropertyChanged("SelectedContainer");
            RaisePropertyChanged("SelectedContainerForlayer");
        }

        public void UpdatePCommand()
        {
            // The page list and the selected page are raised together, so the page panel reads
            // both again.
            RaisePropertyChanged("Papers");
            RaisePropertyChanged("SelectedPaper");
        }

        /// <summary>
        /// Saves the selected layer as a piece of the user's library.
        /// </summary>
        public void SaveResource()
        {
            // The save is passed on only when the root is a BusyIndicator whose Content is a
            // MainPage and a layer is selected.
            MainPage page = (Application.Current.RootVisual as BusyIndicator) == null ? null : (Application.Current.RootVisual as BusyIndicator).Content as MainPage;
            if (page != null && selectedcontainer != null)
                page.SaveResource(false);
        }

        /// <summary>
        /// The layers under a point (other than the selected one) in a menu, to pick one that is
        /// covered.
        /// </summary>
        public void ShowCrossContainers(Point p, MouseButtonEventArgs e, bool isall)
        {
            // No layer is left out in this overload.
            ShowCrossContainers(p, null, e, isall);
        }

        public void ShowCrossContainers(Point p, ContainerBase cb, MouseButtonEventArgs e, bool isall)
        {
            // Without a layer list there is nothing to test.
            if (containers == null)
                return;
            List<ContainerBase> under = new List<ContainerBase>();
            // Reverse walks the layer list from the end back to the start, so the menu lists the
            // layers in that order.
            foreach (ContainerBase c in containers.Reverse())
            {
                // The given layer, selection groups and layers whose IsHitable isn't Visible are
                // skipped.
                if (c == cb || c is GroupContainer || c.IsHitable != Visibility.Visible)
                    continue;
                // getRect is relative to the layer, so it is moved by the layer's canvas position
                // before p is tested in page coordinates.
                Rect r = c.getRect();
                r.X += c.CanvasLeft;
                r.Y += c.CanvasTop;
                if (r.Contains(p))
                    under.Add(c);
            }
            // Without isall the menu opens only when two or more layers lie under p, since a
            // single layer needs no choice.
            if (under.Count == 0 || (!isall && under.Count < 2))
                return;
            SelectLayermenu menu = new SelectLayermenu(under);
            Grid grid = new Grid();
            grid.Children.Add(menu);
            Popup popup = new Popup();
            popup.Child = grid;
            // The popup opens where the mouse event happened, taken in root coordinates, or at p
            // itself when there is no event.
            Point at = e == null ? p : e.GetPosition(null);
            popup.HorizontalOffset = at.X;
            popup.VerticalOffset = at.Y;
            popup.IsOpen = true;
        }

        #endregion

        #region pictures and media of a layer

        /// <summary>
        /// Puts the picture with this ID into the brush, as one undo step.
        /// </summary>
        public void ChangeImageByImageName(ImageBrushValue brush, string imagename, ResourceTypeEnum rt)
        {
            // A null brush or an empty ID changes nothing.
            if (brush == null || string.IsNullOrEmpty(imagename))
                return;
            // A picture that is already loaded is reused. Otherwise a BaseImage is made from the
            // ID with the given type and registered.
            BaseImage image = GetImage(imagename, true);
            if (image == null)
            {
                image = new BaseImage(imagename, rt);
                AddToLayouterImages(image);
            }
            // These five properties are recorded before ChangeImage because changing the picture
            // can also change the brush's size and offsets. PropertysChanged then records all five
            // as one undo step.
            UndoablePropertys undo = new UndoablePropertys(brush, new string[] { "ImageBrushUrl", "Width", "Height", "TranX", "TranY" });
            brush.ChangeImage(image, false);
            undo.PropertysChanged();
        }

        /// <summary>
        /// Picks another picture for the brush (isformat: the box takes the new picture's size).
        /// </summary>
        public void ChangeImage(ImageBrushValue brush, bool isformat, Visibility cantile, bool ismask)
        {
            if (brush == null)
                return;
            // editingimagebrush keeps the brush the open picker works on.
            editingimagebrush = brush;
            LoadResourceWindow window = new LoadResourceWindow(brush.ImageFrom);
            // The handler removes itself first, so it runs only once for this window.
            EventHandler closed = null;
            closed = (s, e) =>
            {
                window.Closed -= closed;
                // A file picked from disk is loaded as a new picture, with the mask's size and
                // type for masks. A library picture is used as it is.
                BaseImage image = window.ResultFile is FileInfoResource ? AddBaseImage(((FileInfoResource)window.ResultFile).FI, ismask ? 1500 : GlobalConfig.FixPX, ismask ? ResourceTypeEnum.ImageMask : ResourceTypeEnum.Image) : window.ResultFile as BaseImage;
                if (window.DialogResult != true || image == null)
                    return;
                AddToLayouterImages(image);
                // isformat uses ChangeImageNewSize, so the brush takes the new picture's size and
                // offsets. Otherwise the picture is swapped through ChangeImageByImageName.
                if (isformat)
                {
                    UndoablePropertys undo = new UndoablePropertys(brush, new string[] { "ImageBrushUrl", "Width", "Height", "TranX", "TranY" });
                    brush.ChangeImageNewSize(image);
                    undo.PropertysChanged();
                }
                else
                    ChangeImageByImageName(brush, image.ID, ismask ? ResourceTypeEnum.ImageMask : ResourceTypeEnum.Image);
            };
            window.Closed += closed;
            window.ShowDialog();
        }

        /// <summary>
        /// The picture comes from the phone (the upload page's QR code).
        /// </summary>
        public void ChangeImageFromMobile(ImageBrushValue brush, Visibility cantile, bool ismask)
        {
            // A null brush changes nothing.
            if (brush == null)
                return;
            AddMobileImageDialog dialog = new AddMobileImageDialog();
            EventHandler closed = null;
            closed = (s, e) =>
            {
                dialog.Closed -= closed;
                // Cancel, or no file name from the dialog, changes nothing.
                if (dialog.DialogResult != true || string.IsNullOrEmpty(dialog.resultfilename))
                    return;
                // The dialog's preview bitmap is saved in the image folder under resultfilename
                // plus ext. That same name then becomes the brush's picture ID.
                LoadUtils.SaveImage1((BitmapSource)dialog.prev.Source, dialog.resultfilename + dialog.ext, "image");
                ChangeImageByImageName(brush, dialog.resultfilename + dialog.ext, ResourceTypeEnum.Image);
            };
            dialog.Closed += closed;
            dialog.ShowDialog();
        }

        /// <summary>
        /// A cut (smaller) copy of a picture replaced the one a brush uses.
        /// </summary>
        public void ChangeBaseImageByBaseImage(ImageBrushValue brush, BaseImage image)
        {
            // A null brush or picture changes nothing.
            if (brush == null || image == null)
                return;
            AddToLayouterImages(image);
            // Swapping in a cut copy isn't a user's edit, so it is done with recording off. The
            // previous undo state is restored afterwards rather than forced on.
            bool enable = UndoManager.IsUndoEnable;
            UndoManager.IsUndoEnable = false;
            brush.ChangeImage(image, false);
            UndoManager.IsUndoEnable = enable;
        }

        /// <summary>
        /// Reads a picture again from the store (isreload: also its full-size file).
        /// </summary>
        public void ReloadImage(string imagename, bool isreload)
        {
            // A picture that isn't loaded is read from storage and registered under imagename. A
            // missing file shows a message and stops before any page is redrawn.
            BaseImage image = GetImage(imagename, true);
            if (image == null)
            {
                image = LoadUtils.GetStorageBaseImage(imagename, ResourceTypeEnum.Image);
                if (image == null)
                {
                    MessageBox.Show("图片不存在");
                    return;
                }
                image.ID = imagename;
                AddToLayouterImages(image);
            }
            else if (isreload)
            {
                // isreload asks for the full-size file; otherwise only Image is read again from
                // storage.
                image.SetBigImage();
            }
            else
            {
                image.Image = LoadUtils.GetStorageImage(imagename, ResourceTypeEnum.Image);
            }
            // Every page rebuilds its drawing, so all layers using the picture show the new data.
            foreach (Paper p in papers)
                p.MakeBrush();
        }

        /// <summary>
        /// The cut is tried first. When CutImage reports that nothing was cut, the picture is read
        /// again from storage.
        /// </summary>
        public void ReLoadOrCutImage(BaseImage image)
        {
            if (image == null)
                return;
            if (!CutImage(image))
                ReloadImage(image.ID, false);
        }

        /// <summary>
        /// Cuts a picture down to the size it is shown at (a smaller copy saves memory); false when
        /// nothing needed cutting.
        /// </summary>
        public bool CutImage(BaseImage image)
        {
            if (image == null)
                return false;
            // The arguments 1, true and false go straight to BaseImage.CutImage, whose result
            // reports whether a smaller copy was made.
            return image.CutImage(1, true, false);
        }

        public void CutAllImage(bool israisechange)
        {
            // ToList copies the picture list, so cutting can't disturb the loop. Only IDs that
            // contain a dot, as file names do, are cut, with israisechange passed on.
            foreach (BaseImage image in LayouterImages.ToList())
            {
                if (image != null && image.ID != null && image.ID.Contains("."))
                    image.CutImage(1, israisechange, false);
            }
        }

        /// <summary>
        /// Opens the picture in the image editor; the result is saved as a new picture.
        /// </summary>
        public void EditImage(ImageBrushValue brush)
        {
            // Without a brush, a source picture or its bitmap, there is nothing to edit.
            if (brush == null || brush.ImageFrom == null || brush.ImageFrom.Image == null)
                return;
            editingimagebrush = brush;
            ImageEditWindow window = new ImageEditWindow(brush.ImageFrom.Image, LoadUtils.MakeFolderPath("image"));
            EventHandler closed = null;
            closed = (s, e) =>
            {
                window.Closed -= closed;
                // The result is taken only on OK. clearmemory runs either way before the result is
                // used.
                BitmapSource result = window.DialogResult == true ? window.GetResultImage() : null;
                window.clearmemory();
                if (result == null)
                    return;
                // The edited picture never overwrites the original. It is stored under a fresh
                // GUID name, and the brush switches to it as one undo step.
                string id = Guid.NewGuid() + ".png";
                WriteableBitmap wb = result as WriteableBitmap ?? new WriteableBitmap(result);
                LoadUtils.SaveICOToStore(wb, id);
                BaseImage image = new BaseImage(id, wb, wb.PixelWidth, wb.PixelHeight, ResourceTypeEnum.Image) { IsLocal = true };
                AddToLayouterImages(image);
                ChangeImageByImageName(brush, id, ResourceTypeEnum.Image);
            };
            window.Closed += closed;
            window.ShowDialog();
        }

        /// <summary>
        /// Changes the pixel size of the brush's picture.
        /// </summary>
        public void PixelChange(ImageBrushValue brush)
        {
            if (brush == null || brush.ImageFrom == null || brush.ImageFrom.Image == null)
                return;
            BaseImage image = brush.ImageFrom;
            // SetdoubleWindow's numbers are passed as they stand. The value it returns is the
            // factor both pixel sides are multiplied by.
            SetdoubleWindow w = new SetdoubleWindow(4, 0.1, 1, 2, 0.1, "修改像素", "缩放比例", "倍", "按比例改变图片的像素大小");
            EventHandler closed = null;
            closed = (s, e) =>
            {
                w.Closed -= closed;
                double value = w.ReturnValue.Value;
                // Cancel, a factor of zero or less, or a factor of exactly 1 changes nothing.
                if (w.DialogResult != true || value <= 0 || value == 1)
                    return;
                // Sizes are truncated and kept at least 1. Example: a 1000 by 3 picture at 0.1
                // becomes 100 by 1.
                int width = Math.Max(1, (int)(image.Image.PixelWidth * value));
                int height = Math.Max(1, (int)(image.Image.PixelHeight * value));
                WriteableBitmap source = image.Image as WriteableBitmap ?? new WriteableBitmap(image.Image);
                WriteableBitmap resized = new WriteableBitmap(width, height);
                // Blit draws the whole source stretched into the whole new bitmap.
                resized.Blit(new Rect(0, 0, width, height), source, new Rect(0, 0, source.PixelWidth, source.PixelHeight));
                string id = Guid.NewGuid() + ".png";
                // The resized copy is stored as a new picture, so the original file stays
                // untouched and the change can be undone.
                LoadUtils.SaveICOToStore(resized, id);
                BaseImage newimage = new BaseImage(id, resized, width, height, ResourceTypeEnum.Image) { IsLocal = true };
                AddToLayouterImages(newimage);
                ChangeImageByImageName(brush, id, ResourceTypeEnum.Image);
            };
            w.Closed += closed;
            w.ShowDialog();
        }

        /// <summary>
        /// The selected picture layer becomes a video layer (a video picked in the media window).
        /// </summary>
        public void ChangeToMedia()
        {
            // The layer is taken when the command runs. The replaced layer stays the same even if
            // the selection changes while the window is open.
            ContainerBase original = selectedcontainer;
            if (original == null)
                return;
            LoadMediaWindow window = new LoadMediaWindow(true);
            EventHandler closed = null;
            closed = (s, e) =>
            {
                window.Closed -= closed;
                MediaResource media = window.ResultFile as MediaResource;
                if (window.DialogResult != true || media == null)
                    return;
                AddToLayouterMedias(media);
                // The media layer is built from the original layer and the media and drawn before
                // replaceContainer puts it in the original's place.
                MediaContainer mc = new MediaContainer(original, media);
                mc.MakeBrush();
                replaceContainer(mc, original);
            };
            window.Closed += closed;
            window.ShowDialog();
        }

        /// <summary>
        /// The selected video layer becomes a picture layer showing its first frame.
        /// </summary>
        public void ChangeToImage()
        {
            MediaContainer original = selectedcontainer as MediaContainer;
            if (original == null)
                return;
            // A layer without ForeFill, or media without an Image, changes nothing.
            MediaResource media = original.ForeFill == null ? null : original.ForeFill.ImageFrom;
            if (media == null || media.Image == null)
                return;
            string id = Guid.NewGuid() + ".png";
            // The frame is copied into a new PNG, so the picture layer doesn't depend on the
            // media's file.
            WriteableBitmap wb = new WriteableBitmap(media.Image);
            LoadUtils.SaveICOToStore(wb, id);
            BaseImage image = new BaseImage(id, wb, wb.PixelWidth, wb.PixelHeight, ResourceTypeEnum.Image) { IsLocal = true };
            AddToLayouterImages(image);
            ImageContainer ic = new ImageContainer(original, image);
            ic.MakeBrush();
            replaceContainer(ic, original);
        }

        /// <summary>
        /// A file dropped on the media panel takes the place of the selected layer's content: a
        /// picture makes it a picture layer, a video or sound a media layer, in the same place.
        /// </summary>
        public void ChangeToObject(FileInfo[] files)
        {
            ContainerBase original = selectedcontainer;
            // A null or empty drop, or no selected layer, changes nothing.
            if (files == null || files.Length == 0 || original == null)
                return;
            // Only the first dropped file is used.
            FileInfo file = files[0];
            ContainerBase replacement = null;
            if (Helps.IsImage(file.Extension))
            {
                BaseImage image = AddBaseImage(file, GlobalConfig.FixPX, ResourceTypeEnum.Image);
                if (image != null)
                    replacement = new ImageContainer(original, image);
            }
            else if (Helps.IsMedia(file.Extension))
            {
                MediaResource media = Helps.initMedia(file);
                if (media != null)
                {
                    AddToLayouterMedias(media);
                    replacement = new MediaContainer(original, media);
                }
            }
            // A file that is neither picture nor media, or one that failed to load, shows a
            // message and leaves the layer as it is.
            if (replacement == null)
            {
                MessageBox.Show("不支持该文件");
                return;
            }
            replacement.MakeBrush();
            replaceContainer(replacement, original);
        }

        /// <summary>
        /// Shared by ChangeMedia and ChangeMusic. With issound the chosen media must contain sound
        /// (HasA).
        /// </summary>
        private void pickMedia(MediaBrushValue brush, bool issound)
        {
            if (brush == null)
                return;
            LoadMediaWindow window = new LoadMediaWindow(true);
            EventHandler closed = null;
            closed = (s, e) =>
            {
                window.Closed -= closed;
                // A file from disk is read with initMedia only on OK; a library item is used as it
                // is.
                MediaResource media = window.DialogResult == true && window.ResultFile is FileInfoResource ? Helps.initMedia((window.ResultFile as FileInfoResource).FI) : window.ResultFile as MediaResource;
                if (window.DialogResult != true || media == null)
                    return;
                if (issound && !media.HasA)
                {
                    MessageBox.Show("该文件没有声音");
                    return;
                }
                AddToLayouterMedias(media);
                // Only the brush's URL is recorded and changed, so the layer keeps its size and
                // place.
                UndoablePropertys undo = new UndoablePropertys(brush, new string[] { "ImageBrushUrl" });
                brush.ImageBrushUrl = media.ID;
                undo.PropertysChanged();
            };
            window.Closed += closed;
            window.ShowDialog();
        }

        public void ChangeMedia(MediaBrushValue brush)
        {
            pickMedia(brush, false);
        }

        public void ChangeMusic(MediaBrushValue brush)
        {
            pickMedia(brush, true);
        }

        /// <summary>
        /// Cuts the video to the part shown (CutMediaInfo keeps where it is used).
        /// </summary>
        public void CutMedia(MediaBrushValue brush)
        {
            // The command needs a brush with media and a selected layer, whose size is recorded in
            // the info.
            if (brush == null || brush.ImageFrom == null || selectedcontainer == null)
                return;
            // The info keeps the brush and the layer's current size and is added to the media's
            // used list.
            CutMediaInfo info = new CutMediaInfo(brush, new Size(selectedcontainer.Width, selectedcontainer.Height));
            brush.ImageFrom.AddUsedtolist(info);
        }

        /// <summary>
        /// Opens the video's file in the system's player or editor.
        /// </summary>
        public void EditMedia(MediaBrushValue brush)
        {
            if (brush == null || brush.ImageFrom == null)
                return;
            // The media's file name, or its ID when it has none, is looked up in the MediaResource
            // folder. A missing file shows a message instead.
            string file = LoadUtils.MakeFilePath("MediaResource", brush.ImageFrom.MediaFileName ?? brush.ImageFrom.ID);
            if (!File.Exists(file))
            {
                MessageBox.Show("文件不存在");
                return;
            }
            // The file is handed to ExcuteEXECommand with no arguments.
            Helps.ExcuteEXECommand(file, "");
        }

        #endregion

        #region vectors, paths, texts

        /// <summary>
        /// Lets the user pick another vector for a vector layer. GetVector returns the registered
        /// resource, and the layer's FileName takes its ID as one undo step.
        /// </summary>
        public void ChangeVector(VectorContainer container)
        {
            if (container == null)
                return;
            // The window comes from ResourceWindows rather than being created here. The handler
            // unhooks itself on close so that it acts only for this pick.
            ResourceDialog window = ResourceWindows.ImageandVectorWindow;
            EventHandler closed = null;
            closed = (s, e) =>
            {
                window.Closed -= closed;
                VectorResource vector = window.ResultFile as VectorResource;
                if (window.DialogResult != true || vector == null)
                    return;
                vector = GetVector(vector);
                UndoablePropertys undo = new UndoablePropertys(container, new string[] { "FileName" });
                container.FileName = vector.ID;
                // MakeBrush runs before PropertysChanged, so the layer is already redrawn when the
                // step is recorded.
                container.MakeBrush();
                undo.PropertysChanged();
            };
            window.Closed += closed;
            window.ShowDialog();
        }

        /// <summary>
        /// Same flow as ChangeVector, for a path layer and the path library.
        /// </summary>
        public void ChangePath(PathContainer container)
        {
            if (container == null)
                return;
            ResourceDialog window = ResourceWindows.PathWindow;
            EventHandler closed = null;
            closed = (s, e) =>
            {
                window.Closed -= closed;
                PathResource path = window.ResultFile as PathResource;
                if (window.DialogResult != true || path == null)
                    return;
                // GetPath returns the registered resource whose ID the layer's FileName takes.
                path = GetPath(path);
                UndoablePropertys undo = new UndoablePropertys(container, new string[] { "FileName" });
                container.FileName = path.ID;
                container.MakeBrush();
                undo.PropertysChanged();
            };
            window.Closed += closed;
            window.ShowDialog();
        }

        /// <summary>
        /// A text layer becomes a path layer of its outlines (hollow text), keeping fill and stroke
        /// as chosen.
        /// </summary>
        public void ConvertTextToHollow(TextContainer text, bool usefill, bool usestroke, bool isselect)
        {
            if (text == null)
                return;
            // The layer's own FontClass is preferred; otherwise the font is looked up by the
            // layer's FontFamily ID.
            FontClass fc = text.FontClass ?? GetFontByID(text.FontFamily);
            // No font or empty text shows a message and leaves the layer as it is.
            if (fc == null || string.IsNullOrEmpty(text.Text))
            {
                MessageBox.Show("转换失败");
                return;
            }
            // The font is registered with the pool before its outlines are asked for.
            MainPage.RegisterFontToPool(fc);
            // ResetText prepares the text for its orientation. Alignment, line height, spacing,
            // style flags and the font's baseline offset are taken from the layer and font.
            string data = GetPathHelper.GetTextPath1(Helps.ResetText(text.Text, text.TextOrientation), fc.FontFamily, fc.FontName, (int)text.TextAlign,
                text.LineHeight, text.CharacterSpacing, 400, text.IsBold, text.IsItalic, text.IsUnderline, fc.BaseLineOffset, fc.IsCustomerFont, 0, fc.ID);
            Geometry geo = string.IsNullOrEmpty(data) ? null : new StringToPathGeometryConverter().Convert(data);
            // Empty data, or outlines with zero width or height, count as failure and leave the
            // text layer in place.
            if (geo == null || geo.Bounds.Width == 0 || geo.Bounds.Height == 0)
            {
                MessageBox.Show("转换失败");
                return;
            }
            // Unlike AddPath, the data isn't moved to the origin. The resource's size is the
            // outline bounds, and the layer takes the text's box.
            PathResource pr = new PathResource() { Data = data, Width = geo.Bounds.Width, Height = geo.Bounds.Height, IsLocal = true };
            PathResources.Add(pr);
            PathContainer hollow = new PathContainer();
            // The new layer's setup isn't recorded; replaceContainer makes the single undo step.
            UndoManager.IsUndoEnable = false;
            hollow.FileName = pr.ID;
            hollow.CanvasLeft = text.CanvasLeft;
            hollow.CanvasTop = text.CanvasTop;
            hollow.Width = text.Width;
            hollow.Height = text.Height;
            hollow.RotateAngle = text.RotateAngle;
            // A deep copy of the text layer is kept in TextInfo, so ConvertHollowToText can bring
            // back the text and its style.
            hollow.TextInfo = Helps.DeepClone(text);
            // With usefill the fill is a deep copy of the text's, so later changes to one don't
            // reach the other. Without it the fill is transparent.
            if (usefill)
                hollow.ForeFill = Helps.DeepClone(text.ForeFill);
            else
                hollow.ForeFill.TypeBrush = TypeBrush.TransParent;
            hollow.Stroke.TypeBrush = usestroke ? TypeBrush.SolidBrush : TypeBrush.TransParent;
            UndoManager.IsUndoEnable = true;
            hollow.MakeBrush();
            replaceContainer(hollow, text);
            // isselect false clears the selection after the swap.
            if (!isselect)
                SelectedContainer = null;
        }

        /// <summary>
        /// A hollow-text path layer back to the text layer it was made from.
        /// </summary>
        public void ConvertHollowToText(PathContainer path, bool isselect)
        {
            if (path == null)
                return;
            // Only paths that report IsHollowText can go back; any other path shows a message.
            if (!path.IsHollowText)
            {
                MessageBox.Show("该图形不是由文字转换的");
                return;
            }
            // A copy of TextInfo is used, so the path keeps its stored text. The text layer takes
            // the path's current box and rotation, so moves made as a path are kept.
            TextContainer text = Helps.DeepClone(path.TextInfo);
            UndoManager.IsUndoEnable = false;
            text.CanvasLeft = path.CanvasLeft;
            text.CanvasTop = path.CanvasTop;
            text.Width = path.Width;
            text.Height = path.Height;
            text.RotateAngle = path.RotateAngle;
            UndoManager.IsUndoEnable = true;
            text.MakeBrush();
            replaceContainer(text, path);
            if (!isselect)
                SelectedContainer = null;
        }

        /// <summary>
        /// An ink (scanned lettering) picture layer becomes a text layer with the given text in
        /// its suggested font, in the same place. With no text, an ink imported from a PSD becomes
        /// the text boxes of its lines (columns when vertical): the first in its place, the rest after it.
        /// </summary>
        public void ConvertInkToText(ImageContainer image, string text)
        {
            if (image == null)
                return;
            // Splitting is tried only when text is exactly empty (not null) and split data exists.
            // A failed or empty split falls through to a single text box.
            if (text == "" && image.InkSplit != null)
            {
                // A vertical ink is split into columns, with AttachedText as well; a horizontal
                // one into lines from InkSplit alone.
                List<TextContainer> splits = image.InkSplit.IsVertical
                    ? ValriLia.PSDImport.Builders.TextLayerBuilder.TrySplitVertAtConversion(image.InkSplit, image.AttachedText)
                    : ValriLia.PSDImport.Builders.TextLayerBuilder.TrySplitAtConversion(image.InkSplit);
                if (splits != null && splits.Count > 0)
                {
                    foreach (TextContainer split in splits)
                        split.MakeBrush();
                    // The first box takes the ink's place, and its index then places the others
                    // right after it in order, as a separate undo step. Example: an ink at index 4
                    // split into three lines gives boxes at 4, 5 and 6.
                    replaceContainer(splits[0], image);
                    ObservableCollection<ContainerBase> list = containers;
                    int index = list.IndexOf(splits[0]);
                    List<TextContainer> rest = splits.Skip(1).ToList();
                    UndoManager.Add(new UndoableAction(
                        () => { for (int i = 0; i < rest.Count; i++) list.Insert(index + 1 + i, rest[i]); },
                        () => { foreach (TextContainer tc in rest) list.Remove(tc); }));
                    return;
                }
            }
            // An attached text's style and content are copied when present; otherwise a new text
            // box is made with the given text.
            TextContainer tc = image.AttachedText != null ? Helps.DeepClone(image.AttachedText) : new TextContainer(text, false);
            UndoManager.IsUndoEnable = false;
            // A non-empty text replaces the copied content; an empty one keeps the attached
            // text's.
            if (!string.IsNullOrEmpty(text))
                tc.Text = text;
            // The text box takes the ink layer's box and rotation, set without recording, before
            // replaceContainer makes the one undo step.
            tc.CanvasLeft = image.CanvasLeft;
            tc.CanvasTop = image.CanvasTop;
            tc.Width = image.Width;
            tc.Height = image.Height;
            tc.RotateAngle = image.RotateAngle;
            UndoManager.IsUndoEnable = true;
            tc.MakeBrush();
            replaceContainer(tc, image);
        }

        #endregion

        #region AI

        /// <summary>
        /// Changing the text inside a picture is an AI service paid with points: the dialog picks
        /// the region and the new text, and the order check runs before anything is sent.
        /// </summary>
        public void AIEditImageDialog(ImageBrushValue brush)
        {
            // Without a brush or its picture there is nothing to send.
            if (brush == null || brush.ImageFrom == null)
                return;
            // A signed-out user gets a message and the login instead of the dialog.
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆！");
                MainPage.Login.ShowLogin();
                return;
            }
            editingimagebrush = brush;
            ModifyImageTextWindow2 window = new ModifyImageTextWindow2();
            // The dialog gets the path of the picture's file in the image folder, named by its ID.
            window.SetSelectedImageFileName(LoadUtils.MakeFilePath("image", brush.ImageFrom.ID));
            window.ShowDialog();
        }

        /// <summary>
        /// Shows how the screenshot is taken, then starts it on the guide's start button (the page
        /// draws the rectangle that picks the text to replace).
        /// </summary>
        public void ScreenshotChangeText()
        {
            ScreenshotGuideWindow2 guide = new ScreenshotGuideWindow2();
            EventHandler closed = null;
            closed = (s, e) =>
            {
                guide.Closed -= closed;
                // Only the guide's start button, which gives DialogResult true, starts the
                // screenshot.
                if (guide.DialogResult == true)
                    MainPage.BeginScreenshotForText();
            };
            guide.Closed += closed;
            guide.ShowDialog();
        }

        /// <summary>
        /// The screenshot of the text to replace: its picture becomes a picture layer at the
        /// rectangle, whose AI command changes the text.
        /// </summary>
        public void ChangeTextForScreenshot(Rect rect, byte[] jpg)
        {
            // Null or empty data adds nothing.
            if (jpg == null || jpg.Length == 0)
                return;
            string id = Guid.NewGuid() + ".jpg";
            // The JPEG bytes are stored in the image folder under a fresh GUID name before a
            // BaseImage refers to that name.
            LoadUtils.SaveFileToStore(id, "image", jpg, false);
            BaseImage image = new BaseImage(id, ResourceTypeEnum.Image) { IsLocal = true };
            AddToLayouterImages(image);
            ImageContainer ic = new ImageContainer(image);
            // The layer is placed exactly on the screenshot's rectangle without recording;
            // AddContainer then records the addition.
            UndoManager.IsUndoEnable = false;
            ic.CanvasLeft = rect.X;
            ic.CanvasTop = rect.Y;
            ic.Width = rect.Width;
            ic.Height = rect.Height;
            UndoManager.IsUndoEnable = true;
            AddContainer(ic);
            // The AI dialog opens straight away on the new layer's brush, when it has one.
            if (ic.ForeFill != null)
                AIEditImageDialog(ic.ForeFill);
        }

        /// <summary>
        /// The store's product that this design was opened from, while the design is still its file;
        /// null otherwise, and the phone upload looks the product up by the file's ID.
        /// </summary>
        public Product GetProductForJson()
        {
            // The product's FileID is compared with GetFileID(). Once the design becomes another
            // file, the IDs differ and null is returned.
            return selectingproduct != null && selectingproduct.FileID == GetFileID() ? selectingproduct : null;
        }

        #endregion

        #region commands

        /// <summary>
        /// Each command is built on first read and cached in its field, so bindings always get the
        /// same instance.
        /// </summary>
        public ICommand NewCommand
        {
            get { if (newCommand == null) newCommand = new RelayCommand(creatnewfile); return newCommand; }
        }

        public ICommand OpenCommand
        {
            get { if (openCommand == null) openCommand = new RelayCommand(openbykey); return openCommand; }
        }

        public ICommand UndoCommand
        {
            // Undo and redo go straight to UndoManager, with no check here whether a step exists.
            get { if (_undoCommand == null) _undoCommand = new RelayCommand(() => UndoManager.Undo()); return _undoCommand; }
        }

        public ICommand RedoCommand
        {
            get { if (_redoCommand == null) _redoCommand = new RelayCommand(() => UndoManager.Redo()); return _redoCommand; }
        }

        public ICommand CreateHistoriesCommand
        {
            get { if (createHistoriesCommand == null) createHistoriesCommand = new RelayCommand(createHistory); return createHistoriesCommand; }
        }

        /// <summary>
        /// Deletes every snapshot the user made (after asking).
        /// </summary>
        public ICommand ClearHistoriesCommand
        {
            get
            {
                if (clearHistoriesCommand == null)
                    clearHistoriesCommand = new RelayCommand(() =>
                    {
                        // Any answer other than OK keeps the snapshots.
                        if (MessageBox.Show("确定删除所有本地快照?", "删除确认", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                            return;
                        // ToList copies the list, so deleting can't disturb the loop.
                        // UpdateHistories reloads the list once at the end.
                        foreach (fileandtime f in histories.ToList())
                            DeleteHistory(f);
                        UpdateHistories();
                    });
                return clearHistoriesCommand;
            }
        }

        public ICommand TogroupCommand
        {
            get { if (togroupCommand == null) togroupCommand = new RelayCommand(() => togroup(false)); return togroupCommand; }
        }

        public ICommand EditingFolderCommand
        {
            get
            {
                if (editingFolderCommand == null)
                    editingFolderCommand = new RelayCommand(() =>
                    {
                        // The same command toggles folder editing: it leaves editing when it is
                        // shown, and otherwise editFolder starts it.
                        if (IseditingFolder == Visibility.Visible)
                            IseditingFolder = Visibility.Collapsed;
                        else
                            editFolder();
                    });
                return editingFolderCommand;
            }
        }

        public ICommand InsertCommand
        {
            // A parameter that isn't a string inserts a text layer.
            get { if (insertCommand == null) insertCommand = new ExcuteParaCommand(p => addobject(p as string ?? "text")); return insertCommand; }
        }

        /// <summary>
        /// A text layer holding the customer's field that the parameter names (公司全称, 电话...).
        /// </summary>
        public ICommand SetCustomerTextCommand
        {
            get
            {
                if (setCustomerTextCommand == null)
                    setCustomerTextCommand = new ExcuteParaCommand(p => AddContainer(new TextContainer(Helps.GetCustomerString(p as string), false), new Point(), 0, true));
                return setCustomerTextCommand;
            }
        }

        /// <summary>
        /// The customer's fields edited in SetCustomerWindow; on OK the texts of the pages that
        /// held a field's old value take its new one.
        /// </summary>
        public ICommand ReplaceCustomerTextCommand
        {
            get
            {
                if (replaceCustomerTextCommand == null)
                    replaceCustomerTextCommand = new RelayCommand(() =>
                    {
                        // The window edits a deep copy, so Cancel leaves CustomerInfo untouched.
                        // Without CustomerInfo the edit starts from an empty Customer.
                        Customer old = CustomerInfo ?? new Customer();
                        SetCustomerWindow window = new SetCustomerWindow { DataContext = Helps.DeepClone(old) };
                        window.Closed += (s, e) =>
                        {
                            if (window.DialogResult != true)
                                return;
                            Customer edited = window.DataContext as Customer;
                            // Every string property of Customer is compared by name. For each
                            // changed one, its old value is replaced by the new value in the texts
                            // of all pages. Example: a changed phone field replaces the old number
                            // wherever it appears.
                            foreach (var field in typeof(Customer).GetProperties().Where(f => f.PropertyType == typeof(string)))
                                if (old.GetValue(field.Name) as string != edited.GetValue(field.Name) as string)
                                    foreach (Paper paper in papers)
                                        paper.ReplaceAllText(old.GetValue(field.Name) as string, edited.GetValue(field.Name) as string, typeof(string));
                            // The edited copy becomes the customer data only after all pages are
                            // updated.
                            CustomerInfo = edited;
                        };
                        window.ShowDialog();
                    });
                return replaceCustomerTextCommand;
            }
        }

        /// <summary>
        /// Find and replace of texts.
        /// </summary>
        public ICommand ReplaceTextCommand
        {
            get
            {
                if (replaceTextCommand == null)
                    replaceTextCommand = new RelayCommand(() =>
                    {
                        // The dialog binds to this view model, so it searches the same pages, and
                        // it is kept in rt.
                        rt = new ReplaceTextDialog();
                        rt.DataContext = this;
                        rt.ShowDialog();
                    });
                return replaceTextCommand;
            }
        }

        /// <summary>
        /// Replaces one picture by another wherever the design uses it.
        /// </summary>
        public ICommand ReplaceImageCommand
        {
            get
            {
                if (replaceImageCommand == null)
                    replaceImageCommand = new RelayCommand(() =>
                    {
                        // The pictures listed are those of the pages shown, the pages the replacement goes through.
                        foreach (Paper p in papers)
                            p.SetUsedTime();
                        ReplaceImageWindow w = new ReplaceImageWindow();
                        EventHandler closed = null;
                        closed = (s, e) =>
                        {
                            w.Closed -= closed;
                            BaseImage source = w.SourceResultFile as BaseImage;
                            BaseImage target = w.TargetResultFile as BaseImage;
                            // Cancel, or a missing source or target picture, changes nothing.
                            if (w.DialogResult != true || source == null || target == null)
                                return;
                            AddToLayouterImages(target);
                            // Every page is changed with recording off, and the whole undo history
                            // is cleared afterwards.
                            UndoManager.IsUndoEnable = false;
                            foreach (Paper p in papers)
                                p.ReplaceImage(source, target, false);
                            UndoManager.IsUndoEnable = true;
                            UndoManager.ClearAll();
                        };
                        w.Closed += closed;
                        // The window is opened with Show, and the handler still acts only on a
                        // true DialogResult.
                        w.Show();
                    });
                return replaceImageCommand;
            }
        }

        /// <summary>
        /// Batch merge: one new page per data row, with the mapped texts, pictures and layers
        /// replaced by the row's values.
        /// </summary>
        public ICommand SeriesReplaceCommand
        {
            get
            {
                if (seriesReplaceCommand == null)
                    seriesReplaceCommand = new RelayCommand(() =>
                    {
                        // A selected page is needed. It is captured as the template, so later
                        // selection changes don't alter which page is copied.
                        if (selectedPaper == null)
                            return;
                        Paper template = selectedPaper;
                        ReplaceDialog w = new ReplaceDialog(template);
                        EventHandler closed = null;
                        closed = (s, e) =>
                        {
                            w.Closed -= closed;
                            // Cancel or no mappings produce no pages.
                            if (w.DialogResult == true && w.ReplaceMappings != null)
                                seriesReplace(template, w.ReplaceMappings);
                        };
                        w.Closed += closed;
                        w.ShowDialog();
                    });
                return seriesReplaceCommand;
            }
        }

        /// <summary>
        /// Each row gives one new page. Its mappings are keyed by a text (replaced in all texts), a
        /// picture (replaced wherever used), or a template layer matched by its position in the
        /// replace list.
        /// </summary>
        private void seriesReplace(Paper template, List<List<KeyValuePair<object, string>>> rows)
        {
            // The loading indicator stays up for all rows and is hidden in finally, also when a
            // row throws.
            Loader.ShowLoading("生成中");
            try
            {
                List<ContainerBase> sourceLayers = new List<ContainerBase>();
                // The template and each copy are listed by the same call. Index i then names the
                // same layer in both lists. Example: a key that is the template's third listed
                // layer changes layers[2] of every copy.
                template.GetContainerBaseForReplace(sourceLayers);
                foreach (List<KeyValuePair<object, string>> row in rows)
                {
                    // IsIniting is on while each copy is built and filled, so none of its edits
                    // are recorded.
                    UndoManager.IsIniting = true;
                    Paper page = Helps.DeepClone(template);
                    List<ContainerBase> layers = new List<ContainerBase>();
                    page.GetContainerBaseForReplace(layers);
                    foreach (KeyValuePair<object, string> map in row)
                    {
                        // A null value counts as empty text.
                        string value = map.Value ?? "";
                        if (map.Key is string)
                        {
                            page.ReplaceAllText(map.Key as string, value, typeof(string));
                        }
                        else if (map.Key is BaseImage)
                        {
                            // A picture value that can't be loaded leaves the template's picture
                            // in place.
                            BaseImage image = imageFromValue(value);
                            if (image != null)
                                page.ReplaceImage(map.Key as BaseImage, image, false);
                        }
                        else if (map.Key is ContainerBase)
                        {
                            int index = sourceLayers.IndexOf(map.Key as ContainerBase);
                            // A layer key that isn't in the template's list, or whose index is
                            // past the copy's list, is skipped.
                            if (index < 0 || index >= layers.Count)
                                continue;
                            ContainerBase layer = layers[index];
                            // Text layers take the value as text; picture layers take it as a
                            // picture. Other layer types are left as they are.
                            if (layer is TextContainer)
                                (layer as TextContainer).Text = value;
                            else if (layer is ImageContainer && (layer as ImageContainer).ForeFill != null)
                            {
                                BaseImage image = imageFromValue(value);
                                if (image != null)
                                    (layer as ImageContainer).ForeFill.ChangeImage(image, false);
                            }
                        }
                    }
                    // Each page's drawing is built after all its replacements and before it is
                    // appended to papers.
                    page.MakeBrush();
                    UndoManager.IsIniting = false;
                    papers.Add(page);
                }
                // The history is cleared once all rows are added, so undo doesn't reach back past
                // the merge.
                UndoManager.ClearAll();
            }
            finally
            {
                // Turning IsIniting off again here means a row that throws doesn't leave recording
                // suspended.
                UndoManager.IsIniting = false;
                Loader.HideLoading();
            }
        }

        /// <summary>
        /// A picture named by a data cell: a file path, or the ID of a loaded picture.
        /// </summary>
        private static BaseImage imageFromValue(string value)
        {
            // An empty value names no picture.
            if (string.IsNullOrEmpty(value))
                return null;
            // A path to an existing file is loaded as a new picture; any other value is looked up
            // as the ID of a loaded picture, which may give null.
            if (File.Exists(value))
                return AddBaseImage(new FileInfo(value), GlobalConfig.FixPX, ResourceTypeEnum.Image);
            return GetImage(value, true);
        }

        /// <summary>
        /// Cuts out the selected picture layer's subject (the matting service), as a new picture.
        /// </summary>
        public ICommand MatImageCommand
        {
            get
            {
                if (matImageCommand == null)
                    matImageCommand = new RelayCommand(matImage);
                return matImageCommand;
            }
        }

        private void matImage()
        {
            // The command works only on a picture layer with a source picture; otherwise a message
            // asks for one.
            ImageContainer ic = selectedcontainer as ImageContainer;
            if (ic == null || ic.ForeFill == null || ic.ForeFill.ImageFrom == null)
            {
                MessageBox.Show("请先选择一个图片图层");
                return;
            }
            ImageBrushValue brush = ic.ForeFill;
            // The service reads the picture's file in the image folder, so a picture not yet saved
            // there stops with a message.
            FileInfo file = LoadUtils.MakeFileInfo("image", brush.ImageFrom.ID);
            if (!file.Exists)
            {
                MessageBox.Show("请先保存图片");
                return;
            }
            MatModeSelectDialog modes = new MatModeSelectDialog();
            EventHandler modeclosed = null;
            modeclosed = (s, e) =>
            {
                modes.Closed -= modeclosed;
                // The mode is read from the list's selected item; Cancel or no selection ends
                // here.
                MatModeClass mode = modes.modeListbox.SelectedItem as MatModeClass;
                if (modes.DialogResult != true || mode == null)
                    return;
                BitmapSource source = brush.ImageFrom.Image;
                // Pixel sizes come from the loaded bitmap, or from the BaseImage's Width and
                // Height when no bitmap is loaded.
                int pw = source == null ? (int)brush.ImageFrom.Width : source.PixelWidth;
                int ph = source == null ? (int)brush.ImageFrom.Height : source.PixelHeight;
                // The brush's offsets and size tell the matting dialog which part of the picture
                // the layer shows.
                MatCALTEVODialog mat = new MatCALTEVODialog(file, brush.TranX, brush.TranY, brush.Width, brush.Height, pw, ph, mode.Mode);
                EventHandler matclosed = null;
                matclosed = (s2, e2) =>
                {
                    mat.Closed -= matclosed;
                    BitmapSource result = mat.img.Source as BitmapSource;
                    // Cancel, or no image in the dialog, leaves the layer unchanged.
                    if (mat.DialogResult != true || result == null)
                        return;
                    string id = Guid.NewGuid() + ".png";
                    WriteableBitmap wb = new WriteableBitmap(result);
                    LoadUtils.SaveICOToStore(wb, id);
                    BaseImage image = new BaseImage(id, wb, wb.PixelWidth, wb.PixelHeight, ResourceTypeEnum.Image) { IsLocal = true };
                    AddToLayouterImages(image);
                    // The cut-out may have another size, so ChangeImageNewSize is used, and the
                    // brush's size and offsets are recorded with the URL as one undo step.
                    UndoablePropertys undo = new UndoablePropertys(brush, new string[] { "ImageBrushUrl", "Width", "Height", "TranX", "TranY" });
                    brush.ChangeImageNewSize(image);
                    undo.PropertysChanged();
                };
                mat.Closed += matclosed;
                mat.ShowDialog();
            };
            modes.Closed += modeclosed;
            modes.ShowDialog();
        }

        #endregion
    }
}
