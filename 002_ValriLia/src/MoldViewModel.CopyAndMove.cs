/*
 * Manages the pages in Papers and the layered containers of the selected page. It turns decoded
 * GIF frames into pages or foreground images, duplicates, adds and deletes pages, and copies or
 * moves the selected container to other pages, with the copy and move dialogs turning a chosen
 * list label back into a page index. Layer and page reordering by drag is a two-step protocol:
 * MoveLayerByDrag or MovePaper is called once per step, and only its first call stores the start
 * index and detaches the collection-changed handler; FinishDragLayer or FinishDragPaper then
 * records one undo action for the net move and reattaches the handler. Many mutations lower
 * enableUnloadImage and UndoManager.IsUndoEnable, or raise forbiddenclear, only while an item is
 * removed and reinserted, and restore them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValriLia.Web.Models;
using System.Windows.Controls.Primitives;
using System.Windows;
using ImageTools;
using ImageTools.IO.Gif;
using System.Windows.Browser;
using FirstLook.ServiceModel.DomainServices.Client.Security;

namespace ValriLia
{
    public partial class MoldViewModel : UndoableViewModelBase<ContainerBase>
    {
        #region 页面相关操作
        /// <summary>
        /// Builds either pages (istopaper true, one Paper per image with its Delay set) or
        /// foreground ImageContainers on the current page (istopaper false), and adds every bitmap
        /// to layouterImages. The ext image itself is converted through ext.ToBitmap and
        /// ext.DelayTime, and each entry of ext.Frames is converted as well. Only the conversion of
        /// ext is wrapped in try/catch, so if it throws, that image is skipped and the frames still
        /// load.
        /// </summary>
        private void LoadImage(ExtendedImage ext, bool istopaper)
        {
            // GIF size is stored only for a multi-frame image and only while GifHeight is still 0,
            // so a later multi-frame image does not overwrite the size already recorded.
            if (Helps.Count(ext.Frames) > 1 && paperTemplate.GifHeight == 0)
            {
                paperTemplate.GifWidth = ext.PixelWidth;
                paperTemplate.GifHeight = ext.PixelHeight;
            }

            // Set only in the untouched starting state (exactly one page, no containers, solid
            // white fill) and only when loading as pages; the blank starting page is then removed
            // at the end.
            bool IsFistAddImage = false;
            if (Papers.Count == 1 && SelectedPaper.Containers.Count == 0
                && SelectedPaper.Fill.TypeBrush == TypeBrush.SolidBrush
                && SelectedPaper.Fill.SolidColor == Colors.White)
            {
                if (istopaper)
                {
                    IsFistAddImage = true;
                }
            }
            if (istopaper)//处理静态gif底图
            {
                //处理第一帧（事实上的底图）
                try
                {
                    //添加第一帧必须十分小心，因为第一帧可能由于很大，导致转换为位图时造成崩溃                    
                    var bitmap = ext.ToBitmap(); //转换为WriteableBitmap（WritableBitmap继承BitmapSource）
                    // Delay is DelayTime divided by 100; for example, a DelayTime of 10 gives a
                    // Delay of 0.1.
                    double delaytime1 = ext.DelayTime / 100f;
                    BaseImage image = new BaseImage(Guid.NewGuid() + ".png", bitmap, bitmap.PixelWidth, bitmap.PixelHeight, ResourceTypeEnum.Image);//底图
                    layouterImages.Add(image);
                    if (image != null)
                    {
                        var paper = new Paper(image, true, bitmap.PixelWidth, bitmap.PixelHeight);
                        paper.Delay = delaytime1;
                        Papers.Add(paper);
                    }
                }
                catch
                {

                }
                //处理后续帧
                foreach (var frame in ext.Frames)
                {
                    // Each frame uses its own DelayTime, so pages built from one GIF can carry
                    // different Delay values.
                    double delaytime = frame.DelayTime / 100f;
                    var bitmap = frame.ToBitmap();//转换为WriteableBitmap（WritableBitmap继承BitmapSource）
                    BaseImage image = new BaseImage(Guid.NewGuid() + ".png", bitmap, bitmap.PixelWidth, bitmap.PixelHeight, ResourceTypeEnum.Image);//底图
                    layouterImages.Add(image);
                    if (image != null)
                    {
                        var paper = new Paper(image, true, bitmap.PixelWidth, bitmap.PixelHeight);
                        paper.Delay = delaytime;
                        Papers.Add(paper);
                    }
                }

                // The blank starting page is dropped only when at least one image page was
                // appended after it, so Papers never becomes empty here. For example, one blank
                // page plus three frame pages gives Count 4, and index 0 is removed.
                if (IsFistAddImage && Papers.Count > 1)
                {
                    Papers.RemoveAt(0);
                }
            }
            else
            {
                // Collects every container created in this branch so that several of them can be
                // wrapped in one group at the end.
                var movelogo = new ObservableCollection<ContainerBase>();
                //eg:反过来循环，让第一个图片置顶就可以了
                for (int i = Helps.Count(ext.Frames) - 1; i >= 0; i--)
                {
                    // Frames are visited from the last to the first, so with three frames
                    // AddContainer receives frames 2, 1 and 0 in that order, followed by the ext
                    // image.
                    var frame = ext.Frames[i];
                    var bitmap = frame.ToBitmap();//转换为WriteableBitmap（WritableBitmap继承BitmapSource）
                    BaseImage image = new BaseImage(Guid.NewGuid() + ".png", bitmap, bitmap.PixelWidth, bitmap.PixelHeight, ResourceTypeEnum.Image);
                    layouterImages.Add(image);

                    ImageContainer moveImageContainer = new ImageContainer(image);//前景图             
                    AddContainer(moveImageContainer);
                    movelogo.Add(moveImageContainer);
                }
                // The ext image is appended after all frame containers. If its conversion throws,
                // only the frame containers remain in movelogo.
                try
                {
                    //多帧静态gif转为非静态    
                    //处理第一帧
                    var bitmap = ext.ToBitmap();//转换为WriteableBitmap（WritableBitmap继承BitmapSource）
                    double delaytime = ext.DelayTime / 100f;     //GIF delay时间                 
                    BaseImage image = new BaseImage(Guid.NewGuid() + ".png", bitmap, bitmap.PixelWidth, bitmap.PixelHeight, ResourceTypeEnum.Image);
                    layouterImages.Add(image);

                    ImageContainer moveImageContainer = new ImageContainer(image);//前景图             
                    AddContainer(moveImageContainer);
                    movelogo.Add(moveImageContainer);
                }
                catch
                {
                }



                // Only two or more created containers trigger the z-index reset and the new
                // GroupContainer, which becomes the selection. A single image stays as an ordinary
                // selected-by-default container.
                if (Helps.Count(movelogo) > 1)
                {
                    resetCanvasZindex();
                    SelectedContainer = new GroupContainer(movelogo);
                }
            }
        }

        /// <summary>
        /// Inserts a deep clone of paper directly after it, with a fresh ID so the two pages do not
        /// share one; for example, a paper at index 2 gets its copy at index 3. When paper is not
        /// in Papers, the copy is appended. enableUnloadImage is false only during the insertion.
        /// </summary>
        public void CopyPaper(Paper paper)
        {
            enableUnloadImage = false;
            int oldindex = Papers.IndexOf(paper);
            var newpaper = Helps.DeepClone(paper);
            newpaper.ID = Guid.NewGuid() + ".png";
            if (oldindex < 0)
            {
                Papers.Add(newpaper);
            }
            else
            {
                Papers.Insert(oldindex + 1, newpaper);
            }
            enableUnloadImage = true;
        }

        /// <summary>
        /// newpaper goes after the currently selected page, not at the end, and its ID is
        /// overwritten. When the selected page is not found in Papers, newpaper is appended
        /// instead.
        /// </summary>
        public void AddPaper(Paper newpaper)
        {
            enableUnloadImage = false;
            int index = Papers.IndexOf(selectedPaper);
            newpaper.ID = Guid.NewGuid() + ".png";
            if (index < 0)
            {
                Papers.Add(newpaper);
            }
            else
            {
                Papers.Insert(index + 1, newpaper);
            }
            enableUnloadImage = true;
        }

        /// <summary>
        /// Has an empty body, so calling it changes nothing.
        /// </summary>
        public void AddFont(FontClass newfont)
        {

        }
        #endregion

        #region 组件操作相关命令


        #region 删除套版组件
        /// <summary>
        /// The RelayCommand is created on first access and the same instance is returned
        /// afterwards.
        /// </summary>
        public ICommand DelLayerCommand
        {
            get { if (dellayerCommand == null) { dellayerCommand = new RelayCommand(DelContainer); } return dellayerCommand; }
        }
        /// <summary>
        /// Deletion is refused while GlobalConfig.IsGroupOp is set; otherwise the user confirms
        /// first, and any answer other than OK leaves the containers unchanged.
        /// </summary>
        public void DelContainer()
        {
            if (GlobalConfig.IsGroupOp)
            {
                MessageBox.Show("请先放开键盘Ctrl键后再删除");
                return;
            }
            if (MessageBox.Show("确实要删除吗？", "删除图层", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                removeSelectedContainer();
            }
        }
        /// <summary>
        /// For a GroupContainer, its members are removed one by one, then the selection is cleared,
        /// and only then is the group object itself removed; any other container is removed
        /// directly.
        /// </summary>
        private void removeSelectedContainer()
        {
            var container = selectedcontainer;
            if (container is GroupContainer)
            {
                if ((container as GroupContainer).BaseContainers != null)
                {
                    foreach (var item in (container as GroupContainer).BaseContainers)
                    {
                        //注意，必须使用containers.Remove，否则Undo会因为无法拦截到而无法复原
                        containers.Remove(item);
                    }
                }
                SelectedContainer = null;//强制更新套版
                //在里面进行捕获，否则会出错
                try
                {
                    containers.Remove(container);
                }
                catch (Exception)
                {

                }
            }
            else
            {
                containers.Remove(container);
            }
        }

        /// <summary>
        /// Picks the next page as the new selection, or the previous page when p is the last one.
        /// When Papers holds only one page, nothing is deleted. If p is not in Papers,
        /// index is -1 and Papers[0] is selected.
        /// </summary>
        public void DelPaper(Paper p)
        {
            if (Papers.Count <= 1)
            {
                return;
            }
            int index = Papers.IndexOf(p);
            // The new selection is set before p is removed, so SelectedPaper never points at a
            // page that is gone. For example, with 3 pages and p at index 2, 3 > 3 is false, so
            // page index 1 is selected.
            if (Papers.Count > index + 1)
            {
                SelectedPaper = Papers[index + 1];
            }
            else
            {
                SelectedPaper = Papers[index - 1];
            }
            Papers.Remove(p);
        }
        #endregion

        #region Copyto 复制/移动服务
        /// <summary>
        /// Deep-clones the selected container into containers and shifts the clone down by offset,
        /// where -1 means shifting by the container's own height. CopyContainerTo, MoveContainerTo,
        /// Copyto and CPW_Closed switch SelectedPaper first when needed and then end here, so the
        /// target is whichever page is selected at the time of the call.
        /// </summary>
        public void CopyContainerToSelectedPage(double offset = 20)
        {
            try
            {
                if (offset == -1)
                {
                    offset = selectedcontainer.Height;
                }
                // The scale is saved before cloning and written back for a FolderContainer, so
                // GlobalConfig.CurScaleValue after copying a folder equals its value before the
                // clone.
                var originscale = GlobalConfig.CurScaleValue;
                var copyit = Helps.DeepClone(selectedcontainer);
                copyit.MakeBrush();
                if (selectedcontainer is FolderContainer)
                {
                    GlobalConfig.CurScaleValue = originscale;
                }
                copyit.InGroupVisibility = Visibility.Collapsed;
                // The shift of CanvasTop is applied while undo is switched off, which keeps this
                // adjustment of the fresh copy out of UndoManager.
                UndoManager.IsUndoEnable = false;
                copyit.CanvasTop += offset;
                UndoManager.IsUndoEnable = true;
                // For a group, only its members are added to containers; the group object itself
                // is not inserted and only becomes the selection. Each Add runs with
                // containers_CollectionChanged detached, so that handler does not see these
                // members.
                if (copyit is GroupContainer)
                {
                    foreach (var innerit in (copyit as GroupContainer).BaseContainers)
                    {
                        containers.CollectionChanged -= new NotifyCollectionChangedEventHandler(containers_CollectionChanged);
                        containers.Add(innerit);
                        containers.CollectionChanged += new NotifyCollectionChangedEventHandler(containers_CollectionChanged);
                        innerit.InGroupVisibility = Visibility.Visible;
                        innerit.MakeBrush();
                    }
                    (copyit as GroupContainer).updatecollectedchange();
                    resetCanvasZindex();
                    SelectedContainer = copyit;
                }
                else if (selectedcontainer != null)
                {
                    // A non-group copy is placed right after the original when the original is in
                    // containers (index + 1). Otherwise index is -1 and the copy is appended,
                    // which is the case after MoveContainerTo has removed the original.
                    int index = containers.IndexOf(selectedcontainer);
                    if (index != -1)
                    {
                        containers.Insert(index + 1, copyit);
                    }
                    else
                    {
                        Containers.Add(copyit);
                    }
                }
            }
            finally
            {
                // The finally block restores enableUnloadImage even when cloning throws, and it
                // also restores it after MoveContainerTo lowered it before calling here.
                enableUnloadImage = true;
            }
        }
        /// <summary>
        /// Targets the page after the selected one and refuses with a message when the selected
        /// PaperContainer's Child is that page. An index past the end is clamped to the last page;
        /// for example, with 4 pages and the selection at index 3, index 4 becomes 3, so the copy
        /// lands on the same page.
        /// </summary>
        public void CopyContainernext()
        {
            int index = papers.IndexOf(selectedPaper);
            index++;
            if (selectedcontainer is PaperContainer)
            {
                var box = (selectedcontainer as PaperContainer);
                if (box.Child == papers[index])
                {
                    MessageBox.Show("无法置入自己");
                    return;
                }
            }
            if (index > (papers.Count - 1) || index < 0)
            {
                index = papers.Count - 1;
            }
            CopyContainerTo(index);
        }
        /// <summary>
        /// Mirror of CopyContainernext for the previous page: an index below 0 is clamped to 0, so
        /// from the first page the copy lands on the first page itself.
        /// </summary>
        public void CopyContainerprev()
        {
            int index = papers.IndexOf(selectedPaper);
            index--;
            if (selectedcontainer is PaperContainer)
            {
                var box = (selectedcontainer as PaperContainer);
                if (box.Child == papers[index])
                {
                    MessageBox.Show("无法置入自己");
                    return;
                }
            }
            if (index > (papers.Count - 1) || index < 0)
            {
                index = 0;
            }
            CopyContainerTo(index);
        }
        /// <summary>
        /// Refuses when the target page is the Child of the selected PaperContainer. Otherwise it
        /// selects the target page, reselects the container there, and copies with offset 20 onto
        /// the same page or with offset 0 onto another page, so on another page the clone keeps the
        /// original position.
        /// </summary>
        public void CopyContainerTo(int index)
        {
            if (selectedcontainer is PaperContainer)
            {
                var box = (selectedcontainer as PaperContainer);
                if (box.Child == papers[index])
                {
                    MessageBox.Show("无法置入自己");
                    return;
                }
            }
            var it = selectedcontainer;
            IseditingFolder = Visibility.Collapsed;
            // Must be computed before SelectedPaper changes, because after the switch the selected
            // page always equals papers[index].
            var sampepageindex = (papers.IndexOf(selectedPaper) == index);
            SelectedPaper = papers[index];
            // Reassigned after the page switch so that CopyContainerToSelectedPage clones this
            // container.
            SelectedContainer = it;//选择对象
            if (sampepageindex)
            {
                CopyContainerToSelectedPage(20);//copy到该页，20偏移确保不交叠
                return;
            }
            CopyContainerToSelectedPage(0);//copy到该页
        }
        /// <summary>
        /// Clones the selection straight into each page's Containers except the selected page,
        /// without changing SelectedPaper and without any offset. Pages that are the Child of a
        /// selected PaperContainer are skipped, with one message for each skipped page, and the
        /// success message still appears at the end.
        /// </summary>
        public void CopyContainerToAll()
        {
            var papersleft = papers.Where(p => p != selectedPaper);
            foreach (var p in papersleft)
            {
                if (selectedcontainer is PaperContainer)
                {
                    var box = (selectedcontainer as PaperContainer);
                    if (box.Child == p)
                    {
                        MessageBox.Show("无法置入自己");
                        continue;
                    }
                }
                var copyit = Helps.DeepClone(selectedcontainer);
                copyit.InGroupVisibility = Visibility.Collapsed;
                if (copyit is GroupContainer)
                {
                    // As in CopyContainerToSelectedPage, only the members of a cloned group are
                    // added to the page; the group object itself is not.
                    foreach (var innerit in (copyit as GroupContainer).BaseContainers)
                    {
                        p.Containers.Add(innerit);
                        innerit.InGroupVisibility = Visibility.Visible;
                        innerit.MakeBrush();
                    }
                    (copyit as GroupContainer).updatecollectedchange();
                }
                else
                {
                    p.Containers.Add(copyit);
                    copyit.MakeBrush();
                }
            }
            MessageBox.Show("复制成功！");
        }
        /// <summary>
        /// Moving does nothing when the target is already the selected page. Otherwise the
        /// selection is removed from the current page, the target page is selected, and
        /// CopyContainerToSelectedPage places a deep clone there with offset 0, so the target page
        /// receives a copy rather than the same object.
        /// </summary>
        public void MoveContainerTo(int index)
        {
            if (papers[index] == selectedPaper)
            {
                return;
            }
            if (selectedcontainer is PaperContainer)
            {
                var box = (selectedcontainer as PaperContainer);
                if (box.Child == papers[index])
                {
                    MessageBox.Show("无法置入自己");
                    return;
                }
            }
            // For a group, enableUnloadImage stays false through the member removals and the clone
            // and is restored only at the end; for a single container, it is restored just before
            // the clone.
            enableUnloadImage = false;
            ContainerBase it = selectedcontainer;
            //解绑容器，强制刷新前台界面
            containers.Remove(it);
            if (it is GroupContainer)
            {
                // Members are removed from the current page and made visible with fresh brushes
                // before the group is carried to the target page.
                foreach (var innerit in (it as GroupContainer).BaseContainers)
                {
                    containers.Remove(innerit);
                    innerit.InGroupVisibility = Visibility.Visible;
                    innerit.MakeBrush();
                }
                (it as GroupContainer).updatecollectedchange();
            }
            else
            {
                containers.Remove(it);
            }
            IseditingFolder = Visibility.Collapsed;
            SelectedPaper = papers[index];
            SelectedContainer = it;//选择对象
            if (!(it is GroupContainer))
            {
                enableUnloadImage = true;
            }
            CopyContainerToSelectedPage(0);//copy到该页          
            enableUnloadImage = true;
        }
        /// <summary>
        /// With one page, or while a folder is being edited, the copy stays on the current page
        /// with offset 20 and no dialog appears. Otherwise the dialog list is built as: 上一页 (only
        /// if a previous page exists), 本页, 下一页 (only if a next page exists), 全部页面, and then one 第N页
        /// item per page.
        /// </summary>
        internal void Copyto()
        {
            GlobalConfig.IsGroupOp = false;
            MainPage.adorner.IsHitTestVisible = true;
            if (papers.Count == 1 || IseditingFolder == Visibility.Visible)
            {
                CopyContainerToSelectedPage(20);
            }
            else
            {
                var index = -1;
                index = papers.IndexOf(SelectedPaper);
                var hasnext = false;
                var hasprev = false;
                if (index < 0)
                {
                    MessageBox.Show("无法复制");
                    return;
                }
                if (index > 0)
                {
                    hasprev = true;
                }
                if (index < papers.Count - 1)
                {
                    hasnext = true;
                }
                CopyToChildWindow cp = new CopyToChildWindow();
                cp.Title = "复制到";
                cp.pagelist.Items.Clear();
                if (hasprev)
                {
                    var oneitem = new ComboBoxItem()
                    {
                        Content = "上一页",
                    };
                    cp.pagelist.Items.Add(oneitem);
                }
                var currentitem = new ComboBoxItem()
                {
                    Content = "本页",
                };
                cp.pagelist.Items.Add(currentitem);
                if (hasnext)
                {
                    var oneitem = new ComboBoxItem()
                    {
                        Content = "下一页",
                    };
                    cp.pagelist.Items.Add(oneitem);
                }
                var allitem = new ComboBoxItem()
                {
                    Content = "全部页面",
                };
                cp.pagelist.Items.Add(allitem);
                for (int i = 0; i < papers.Count; i++)
                {
                    int pagenumber = i + 1;
                    var item = new ComboBoxItem()
                    {
                        Content = "第" + pagenumber + "页",
                    };
                    cp.pagelist.Items.Add(item);
                }
                // Preselects 本页, which sits at list position 1 when 上一页 comes before it and at
                // position 0 otherwise.
                if (hasprev)
                    cp.pagelist.SelectedIndex = 1;
                else
                    cp.pagelist.SelectedIndex = 0;
                cp.Closed += new EventHandler(CPW_Closed);
                cp.ShowDialog();
            }
        }

        /// <summary>
        /// Unsubscribes first so the handler runs once per dialog, and acts only when DialogResult
        /// is true. Labels are matched as text; a numbered label is stripped to its number and
        /// reduced by one, so 第3页 gives 3 and then page index 2.
        /// </summary>
        void CPW_Closed(object sender, EventArgs e)
        {
            CopyToChildWindow ct = sender as CopyToChildWindow;
            ct.Closed -= new EventHandler(CPW_Closed);
            if (ct.DialogResult == true)
            {
                var content = ct.pagelist.SelectedItem as ComboBoxItem;
                string msg = content.Content as string;
                if (msg == "上一页")
                {
                    CopyContainerprev();
                }
                else if (msg == "下一页")
                {
                    CopyContainernext();
                }
                else if (msg == "本页")
                {
                    CopyContainerToSelectedPage(20);
                }
                else if (msg == "全部页面")
                {
                    CopyContainerToAll();
                }
                else
                {
                    msg = msg.Replace("第", "").Replace("页", "");
                    int index = int.Parse(msg);
                    index--;
                    CopyContainerTo(index);
                }
            }
        }
        /// <summary>
        /// The move dialog lists only 第N页 items in page order, so the list SelectedIndex equals the
        /// page index, and CPW_Closed1 passes it straight to MoveContainerTo.
        /// </summary>
        public void MoveTo()
        {
            if (papers.Count == 1)
            {
                MessageBox.Show("只有一页,无法移动到其他页");
                return;
            }
            else
            {
                GlobalConfig.IsGroupOp = false;
                MainPage.adorner.IsHitTestVisible = true;
                CopyToChildWindow cp = new CopyToChildWindow();
                cp.Title = "移动到";
                cp.pagelist.Items.Clear();
                for (int i = 0; i < papers.Count; i++)
                {
                    int pagenumber = i + 1;
                    var item = new ComboBoxItem()
                    {
                        Content = "第" + pagenumber + "页",
                    };
                    cp.pagelist.Items.Add(item);
                }
                cp.pagelist.SelectedIndex = 0;
                cp.Closed += new EventHandler(CPW_Closed1);
                cp.ShowDialog();
            }
        }
        void CPW_Closed1(object sender, EventArgs e)
        {
            CopyToChildWindow ct = sender as CopyToChildWindow;
            ct.Closed -= new EventHandler(CPW_Closed1);
            if (ct.DialogResult == true)
            {
                var index = ct.pagelist.SelectedIndex;
                MoveContainerTo(index);
            }
        }
        /// <summary>
        /// Moves the selection to index 0 of containers unless there is only one container or it is
        /// already at index 0. The item is reselected afterwards because it was removed and
        /// reinserted.
        /// </summary>
        public void MoveBottom()
        {
            if (Helps.Count(containers) > 1)
            {
                ContainerBase af = selectedcontainer;
                int index = Containers.IndexOf(af);
                if (index != 0)
                {
                    enableUnloadImage = false;
                    UndoManager.IsUndoEnable = false;
                    forbiddenclear = true;
                    containers.Remove(af);
                    Containers.Insert(0, af);
                    forbiddenclear = false;
                    enableUnloadImage = true;
                    UndoManager.IsUndoEnable = true;
                    SelectedContainer = af;
                }

            }
        }

        /// <summary>
        /// Moves the selection to the last index of containers unless it is already there or there
        /// is only one container; the flags are handled as in MoveBottom.
        /// </summary>
        public void MoveTop()
        {
            if (Helps.Count(containers) > 1)
            {
                ContainerBase af = selectedcontainer;
                int index = Containers.IndexOf(af);
                if (index != Helps.Count(Containers) - 1)
                {
                    UndoManager.IsUndoEnable = false;
                    enableUnloadImage = false;
                    forbiddenclear = true;
                    containers.Remove(af);
                    Containers.Add(af);
                    forbiddenclear = false;
                    enableUnloadImage = true;
                    UndoManager.IsUndoEnable = true;
                    SelectedContainer = af;
                }
            }
        }
        /// <summary>
        /// Here "up" lowers the index, so index 3 becomes 2; nothing moves at index 0 or with a
        /// single container. The container is reselected in every case, including when it did not
        /// move.
        /// </summary>
        private void LayerUp(ContainerBase movingcontainer)
        {
            int index = Containers.IndexOf(movingcontainer);
            if (Helps.Count(containers) > 1 && index > 0)
            {
                UndoManager.IsUndoEnable = false;
                enableUnloadImage = false;
                forbiddenclear = true;
                containers.Remove(movingcontainer);
                Containers.Insert(index - 1, movingcontainer);
                forbiddenclear = false;

                UndoManager.IsUndoEnable = true;
                enableUnloadImage = true;
            }
            SelectedContainer = movingcontainer;
        }
        /// <summary>
        /// Here "down" raises the index, so index 2 becomes 3; nothing moves at the last index. The
        /// container is reselected in every case.
        /// </summary>
        private void LayerDown(ContainerBase movingcontainer)
        {
            int index = Containers.IndexOf(movingcontainer);
            if (Helps.Count(containers) > 1 && index < Containers.Count - 1)
            {
                UndoManager.IsUndoEnable = false;
                enableUnloadImage = false;
                forbiddenclear = true;
                containers.Remove(movingcontainer);
                Containers.Insert(index + 1, movingcontainer);
                forbiddenclear = false;

                UndoManager.IsUndoEnable = true;
                enableUnloadImage = true;
            }
            SelectedContainer = movingcontainer;
        }
        /// <summary>
        /// The container is captured in cb when the action is created, so undo and redo keep acting
        /// on it after the selection changes. The do and undo delegates are opposite single steps,
        /// and both merge flags are true, unlike the drag actions, which pass undocanmerge false.
        /// </summary>
        public void MoveLayer(bool isdown)
        {
            forbiddenclear = true;
            ContainerBase cb = selectedcontainer;
            if (isdown)
            {
                UndoManager.Add(new UndoableAction(
                () => LayerDown(cb),
                () => LayerUp(cb),
                redocanmerge: true, undocanmerge: true));
            }
            else
            {
                UndoManager.Add(new UndoableAction(
                () => LayerUp(cb),
                () => LayerDown(cb),
                redocanmerge: true, undocanmerge: true));
            }
            forbiddenclear = false;
        }

        /// <summary>
        /// 图层上移（移除不保证统一收集RaisePropertyChanged情况，由外部调用进行收集）
        /// </summary>
        /// <param name="movingcontainer"></param>
        /// <returns></returns>
        private bool LayerUpByDrag(ContainerBase movingcontainer)
        {
            int index = containers.IndexOf(movingcontainer);
            if (Helps.Count(containers) > 1 && index > 0)
            {
                // Applies the same index rule as LayerUp but without flags or undo.
                // MoveLayerByDrag has already detached the handler and set forbiddenclear before
                // calling it.
                containers.Remove(movingcontainer);
                containers.Insert(index - 1, movingcontainer);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 图层下移（移除不保证统一收集RaisePropertyChanged情况，由外部调用进行收集）
        /// </summary>
        /// <param name="movingcontainer"></param>
        /// <returns></returns>
        private bool LayerDownByDrag(ContainerBase movingcontainer)
        {
            int index = containers.IndexOf(movingcontainer);
            if (Helps.Count(containers) > 1 && index < Containers.Count - 1)
            {
                containers.Remove(movingcontainer);
                containers.Insert(index + 1, movingcontainer);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 移动图层的操作（外部需要统一调用RaisePropertyChanged更新，否则会出错）
        /// </summary>
        /// <param name="isdown"></param>
        /// <returns></returns>
        public bool MoveLayerByDrag(bool isdown)
        {
            //不可过滤重复的Move，有些需要Move的不一定会有oldindex和newindex的顺序不同，比如多次上移
            //这样会导致多个undoableaction无法生成
            if (oldlayerindex == -1)
            {
                // Only the first call of a drag session gets here: it stores the start index and
                // the dragged container, detaches containers_CollectionChanged, and sets
                // forbiddenclear. Later calls skip this until FinishDragLayer resets oldlayerindex
                // to -1. If the selection is not in containers, no session starts and false is
                // returned.
                oldlayerindex = containers.IndexOf(selectedcontainer);
                if (oldlayerindex == -1)
                {
                    return false;
                }
                moveinglayer = selectedcontainer;
                moveinglayer.InGroupVisibility = Visibility.Visible;
                containers.CollectionChanged -= new NotifyCollectionChangedEventHandler(containers_CollectionChanged);
                forbiddenclear = true;
            }
            // hasmove is false at either end of the list; for example, an up step at index 0
            // leaves the order unchanged.
            bool hasmove = false;
            if (isdown)
            {
                hasmove = LayerDownByDrag(moveinglayer);
            }
            else
            {
                hasmove = LayerUpByDrag(moveinglayer);
            }
            RaisePropertyChanged("containersForLayer");
            return hasmove;
        }
        public void FinishDragLayer()
        {
            if (oldlayerindex != -1)
            {
                // Only the net change is recorded. For example, a start at index 5 followed by
                // three up steps and one down step ends at index 3, giving a single action 5→3
                // with undo 3→5; it is passed with dofirst false because the layers are already in
                // their new order.
                var newindex = containers.IndexOf(moveinglayer);
                //由于SelectContainer备设置上去，RaisePropertyChanged被干扰，必须在这里使用containersForLayer才会取得新数据
                //只针对于只有在位置发生变化时，才记录Undo操作，主要是号禁止连续发出2个一样的Undo，这会影响undomanager里面的ismerge判断
                if (oldlayerindex != newindex)
                {
                    // Local copies are needed because the lambdas would otherwise read the fields,
                    // and oldlayerindex is reset to -1 below.
                    var tempoldindex = oldlayerindex;
                    var tempnewindex = newindex;
                    UndoManager.Add(new UndoableAction(
                        () => moveLayerToIndex(tempoldindex, tempnewindex),
                        () => moveLayerToIndex(tempnewindex, tempoldindex),
                        dofirst: false, redocanmerge: true, undocanmerge: false));
                }

                //完成选中对象的显示操作
                moveinglayer.InGroupVisibility = Visibility.Collapsed;
                // Writes the backing field rather than the SelectedContainer property and raises
                // each notification by hand.
                selectedcontainer = moveinglayer;
                RaisePropertyChanged("containersForLayer");
                RaisePropertyChanged("SelectedContainer");
                RaisePropertyChanged("SelectedContainerForlayer");
                //最后一步 清空oldindex
                oldlayerindex = -1;
                moveinglayer = null;
                forbiddenclear = false;
                // The handler is reattached only as the last step, after all of the session's
                // state has been cleared.
                containers.CollectionChanged += new NotifyCollectionChangedEventHandler(containers_CollectionChanged);
            }
        }

        /// <summary>
        /// Replays a recorded drag by taking whatever container sits at oldcontainerindex now,
        /// reinserting it at newcontainerindex and selecting it, with the handler detached. The
        /// replay depends on the layer order matching the order present when the action was
        /// recorded.
        /// </summary>
        private void moveLayerToIndex(int oldcontainerindex, int newcontainerindex)
        {
            containers.CollectionChanged -= new NotifyCollectionChangedEventHandler(containers_CollectionChanged);
            forbiddenclear = true;
            ContainerBase moveit = containers[oldcontainerindex];
            containers.Remove(moveit);
            containers.Insert(newcontainerindex, moveit);
            selectedcontainer = moveit;
            RaisePropertyChanged("containersForLayer");
            RaisePropertyChanged("SelectedContainer");
            RaisePropertyChanged("SelectedContainerForlayer");
            forbiddenclear = false;
            containers.CollectionChanged += new NotifyCollectionChangedEventHandler(containers_CollectionChanged);
        }

        /// <summary>
        /// "Up" lowers the page index by one; at index 0 nothing changes and false is returned.
        /// </summary>
        private bool PaperUp(Paper p)
        {
            int oldpapaerindex = papers.IndexOf(p);
            if (oldpapaerindex > 0)
            {
                papers.Remove(p);
                Papers.Insert(oldpapaerindex - 1, p);
                return true;
            }
            return false;
        }
        /// <summary>
        /// "Down" raises the page index by one; at the last index nothing changes and false is
        /// returned.
        /// </summary>
        private bool PaperDown(Paper p)
        {

            int oldpapaerindex = papers.IndexOf(p);
            if (oldpapaerindex < papers.Count - 1)
            {
                papers.Remove(p);
                Papers.Insert(oldpapaerindex + 1, p);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 移动页码（外部需要统一调用RaisePropertyChanged更新，否则会出错）
        /// </summary>
        /// <param name="isdown"></param>
        public bool MovePaper(bool isdown)
        {
            // The first call of a page drag stores the start index and the page being moved and
            // detaches papers_CollectionChanged. Later calls skip this until FinishDragPaper
            // resets oldindex. A selected page that is not in Papers ends the call with false.
            if (oldindex == -1)
            {
                oldindex = papers.IndexOf(selectedPaper);
                if (oldindex == -1)
                {
                    return false;
                }
                forbiddenclear = true;
                movingpapaer = selectedPaper;
                papers.CollectionChanged -= new NotifyCollectionChangedEventHandler(papers_CollectionChanged);
            }
            bool hasmove = false;
            if (isdown)
            {
                hasmove = PaperDown(movingpapaer);
            }
            else
            {
                hasmove = PaperUp(movingpapaer);
            }
            // The backing field is written and SelectedPaper is raised on every step, so the
            // dragged page stays selected as it moves.
            selectedPaper = movingpapaer;
            RaisePropertyChanged("SelectedPaper");
            return hasmove;
        }
        /// <summary>
        /// Records one undo action for the net move only when the final index differs from the
        /// start, using local copies of the indices because oldindex is cleared right after. It
        /// then ends the session and reattaches papers_CollectionChanged.
        /// </summary>
        public void FinishDragPaper()
        {
            if (oldindex != -1)
            {
                var newindex = papers.IndexOf(movingpapaer);
                if (oldindex != newindex)
                {
                    var tempoldindex = oldindex;
                    var tempnewindex = newindex;
                    UndoManager.Add(new UndoableAction(
                     () => movePaperToIndex(tempoldindex, tempnewindex),
                     () => movePaperToIndex(tempnewindex, tempoldindex),
                     dofirst: false, redocanmerge: true, undocanmerge: false));
                }
                //计算完毕后清空oldindex
                oldindex = -1;
                movingpapaer = null;
                forbiddenclear = false;
                papers.CollectionChanged += new NotifyCollectionChangedEventHandler(papers_CollectionChanged);
            }
        }
        #endregion
        #endregion
    }
}
