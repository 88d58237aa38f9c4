/*
 * Code-behind for the main editor's menus, printing and preview. The pop-up menus are shown and
 * hidden by mouse handlers, and most "display" handlers first leave group-operation mode through
 * disablegroupop. Other handlers capture the current canvas as a bitmap, either for a thumbnail or
 * for the pen-drawing dialog, and lay papers out for printing through PrinterViewModel and Report.
 * They also restore, rename or delete history entries and switch the paper list in and out of
 * preview mode through the static Paper.isPreview and Paper.isBig flags. Most of the work is
 * handed to the shared viewModel, so these handlers mainly adjust layout and pass the selected
 * items on.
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
using GeneralInterFace;
using System.Windows.Media.Imaging;
using LoginInterFace;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.ServiceModel.DomainServices.Client;
using ValriLia.Web;
using System.IO;
using System.Windows.Browser;
using ImageTools;
using SW = System.Windows;
using Quarafen.ImageEditor;
using SW1 = System.Windows.Controls;
using System.ServiceModel.Web;
namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Leaves free-transform mode without applying it. The FreeChanger overlay is taken to be
        /// the last child of paper, so anything added to paper after it would be removed instead.
        /// Its source container is then shown again and reselected.
        /// </summary>
        private void cancelchanging_Click(object sender, RoutedEventArgs e)
        {
            normalscreenmode();
            FreeChanger fc = paper.Children.Last() as FreeChanger;
            paper.Children.Remove(fc);
            fc.FromContainer.IsVisible = Visibility.Visible;
            viewModel.SelectedContainer = fc.FromContainer;
        }

        /// <summary>
        /// Restores the normal editor layout: the header, layer, property, footer, ruler and pro
        /// panels are shown again, and the ChangingComfe bar is hidden. Hit testing on obcontainer
        /// comes back, and browser full screen is left if it is on. Both cancelchanging_Click and
        /// escfullscreen rely on this.
        /// </summary>
        private void normalscreenmode()
        {
            this.Header.Visibility = Visibility.Visible;
            this.layerPanel.Visibility = Visibility.Visible;
            this.PropertyPanel.Visibility = Visibility.Visible;
            this.Footer.Visibility = Visibility.Visible;
            this.probutton.Visibility = Visibility.Visible;
            this.ChangingComfe.Visibility = Visibility.Collapsed;
            this.XRulerBanner.Visibility = Visibility.Visible;
            this.YRulerBanner.Visibility = Visibility.Visible;
            obcontainer.IsHitTestVisible = true;
            Content content = Application.Current.Host.Content;
            if (content.IsFullScreen)
            {
                content.IsFullScreen = false;
            }
            // Puts the full-screen exit button back to fully opaque and clickable.
            escfull.Opacity = 1.0;
            escfull.IsEnabled = true;
        }

        /// <summary>
        /// The "display" handlers for the main menus turn off group operation before opening their
        /// menu, so a group selection is not left active while a menu is used.
        /// </summary>
        private void displaymore(object sender, MouseEventArgs e)
        {
            disablegroupop();
            moreitems.Visibility = Visibility.Visible;
        }
        private void closemore(object sender, MouseEventArgs e)
        {
            moreitems.Visibility = Visibility.Collapsed;
        }
        private void displayadd(object sender, MouseEventArgs e)
        {
            disablegroupop();
            additems.Visibility = Visibility.Visible;
        }
        private void closeadd(object sender, MouseEventArgs e)
        {
            additems.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Shows the add menu again without calling disablegroupop, unlike displayadd.
        /// </summary>
        private void displayadditems(object sender, MouseEventArgs e)
        {
            additems.Visibility = Visibility.Visible;
        }
        private void displaysave(object sender, MouseEventArgs e)
        {
            disablegroupop();
            saveitems.Visibility = Visibility.Visible;
        }
        private void closesave(object sender, MouseEventArgs e)
        {
            saveitems.Visibility = Visibility.Collapsed;
        }
        private void displayrecover(object sender, MouseEventArgs e)
        {
            disablegroupop();
            recoveritems.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Shows the recover menu again without leaving group-operation mode, unlike
        /// displayrecover.
        /// </summary>
        private void displayrecover1(object sender, MouseEventArgs e)
        {
            recoveritems.Visibility = Visibility.Visible;
        }
        private void closerecover(object sender, MouseEventArgs e)
        {
            recoveritems.Visibility = Visibility.Collapsed;
        }
        //获取选择模板的缩略图
        public WriteableBitmap GetThumb(out double scale)
        {
            // The canvas to capture is the one inside paper while a folder is being edited.
            // Otherwise it is the Canvas inside the ListBox item generated for the selected paper.
            try
            {
                DependencyObject clickeditem;
                if (viewModel.IseditingFolder == Visibility.Visible)
                     clickeditem = GetClickedItem(paper, typeof(Canvas));
                else
                    clickeditem = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(viewModel.SelectedPaper), typeof(Canvas));
                FrameworkElement element = clickeditem as FrameworkElement;
                // The canvas is fitted into a 1000×1000 box. Scale is capped at 1, so the
                // thumbnail is never larger than the canvas. If FitTosize returns a width of 1000
                // for a 2000-wide canvas, scale is 0.5. If it returns a width larger than the
                // canvas, scale stays at 1.
                Size thumbsize = Helps.FitTosize(new Size(element.ActualWidth, element.ActualHeight), new Size(1000, 1000));
                scale = Math.Min(thumbsize.Width / element.ActualWidth, 1);
                WriteableBitmap thumb = new WriteableBitmap(element, new ScaleTransform() { ScaleX = scale, ScaleY = scale });
                // Invalidate makes the WriteableBitmap render the element before it is returned.
                thumb.Invalidate();
                return thumb;
            }
            catch
            {
                // Any failure, such as no canvas being found, gives a null bitmap with scale 1, so
                // callers must check for null.
                scale = 1;
                return null;
            }
        }

        /// <summary>
        /// Opens the pen-drawing dialog over a snapshot of the current canvas and adds the drawn
        /// shape as a path. Unlike GetThumb, the scale here is not capped at 1, so a small canvas
        /// can be enlarged to fill the 400×400 box. The same scale is passed to AddPath so the
        /// drawn coordinates can be mapped back onto the paper.
        /// </summary>
        private void pathing(object sender, RoutedEventArgs e)
        {
            DependencyObject clickeditem;
            FrameworkElement element;
            Size thumbsize;
            double scale;
            try
            {
                if (viewModel.IseditingFolder == Visibility.Visible)
                    clickeditem = GetClickedItem(paper, typeof(Canvas));
                else
                    clickeditem = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(viewModel.SelectedPaper), typeof(Canvas));
                element = clickeditem as FrameworkElement;
                thumbsize = Helps.FitTosize(new Size(element.ActualWidth, element.ActualHeight), new Size(400, 400));
                scale = thumbsize.Width / element.ActualWidth;
                WriteableBitmap thumb = new WriteableBitmap(element, new ScaleTransform() { ScaleX = scale, ScaleY = scale });
                PenPainterWindow imagedialog = new PenPainterWindow(thumb);
                // The handler is declared as null first so the lambda can refer to itself and
                // unsubscribe on close. This means the dialog holds no reference to it afterwards.
                EventHandler windowcloseevent = null;
                windowcloseevent = (ss, ee) =>
                {
                    thumb = null;
                    imagedialog.Closed -= windowcloseevent;
                    // Closing by cancel, or with no result, adds nothing.
                    if (imagedialog.DialogResult == false || imagedialog.DialogResult == null)
                    {
                        return;
                    }
                    try
                    {
                        // The drawing is read from the dialog's first LayoutRoot child, which must
                        // be a PenPainter.
                        Geometry fillpath = (imagedialog.LayoutRoot.Children.First() as PenPainter).geometry();
                        // A geometry with zero-width bounds is rejected. This covers no points and
                        // a single point, and also a stroke whose points all share one x value.
                        double type = fillpath.Bounds.Width;
                        if (type == 0)
                        {
                            MessageBox.Show("没有任何点或只有一个点！添加失败。");
                            return;
                        }

                        // The line and fill check boxes in the dialog decide whether the new path
                        // is stroked, filled or both.
                        viewModel.AddPath(fillpath, scale, imagedialog.linemode.IsChecked.Value, imagedialog.fillmode.IsChecked.Value);
                    }
                    catch (Exception ex)
                    {
                        // Errors are shown as their message, with the English out-of-memory text
                        // swapped for the Chinese one.
                        MessageBox.Show(ex.Message.Replace("Out Of Memory", "内存不足"));
                    }
                };
                imagedialog.Closed += windowcloseevent;
                imagedialog.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.Replace("Out Of Memory", "内存不足"));
            }
        }
        
        /// <summary>
        /// Picking a saved history entry restores it through the view model. Resetting
        /// SelectedIndex to -1 lets the same entry be picked again. That reset fires
        /// SelectionChanged once more with index -1, and the guard ignores it.
        /// </summary>
        private void historyback(object sender, SelectionChangedEventArgs e)
        {
            ListBox recover = sender as ListBox;
            if (recover.SelectedIndex != -1)
            {
                viewModel.recoverHistory(e.AddedItems[0] as fileandtime);
                recover.SelectedIndex = -1;
            }
        }
        /// <summary>
        /// Same pattern as historyback, but auto-saved entries are identified by a string instead
        /// of a fileandtime.
        /// </summary>
        private void autohistoryback(object sender, SelectionChangedEventArgs e)
        {
            ListBox recover = sender as ListBox;
            if (recover.SelectedIndex != -1)
            {
                viewModel.recoverAutoHistory(e.AddedItems[0] as string);
                recover.SelectedIndex = -1;
            }
        }
        private void layer_Click(object sender, RoutedEventArgs e)
        {
            if (layerPanel.Visibility == Visibility.Visible)
            {
                layerPanel.Visibility = Visibility.Collapsed;
            }
            else
                layerPanel.Visibility = Visibility.Visible;
        }

        private void escfullscreen(object sender, RoutedEventArgs e)
        {
            normalscreenmode();
        }
        /// <summary>
        /// Builds a print preview of every paper on a sheet of 202×289 mm with a 0.8 mm margin. The
        /// many-per-sheet question is asked only if at least one paper fits in a quarter sheet: at
        /// most (202−1.6)/2 = 100.2 mm wide and (289−1.6)/2 = 143.7 mm tall. Once confirmed, every
        /// paper is tiled, including large ones. Otherwise each paper is printed once, shrunk if
        /// needed to fit the printable area.
        /// </summary>
        private void toprint2(object sender, RoutedEventArgs e)
        {
            disablegroupop();
            PrinterViewModel vm = null;
            Report report = null;
            List<PaperContainer> prints = new List<PaperContainer>();
            //判断一张纸两张图的选项
            bool many2one = false;
            double paperwidth = 202;
            double paperheight = 289;
            double papermargin = 0.8f;
            if (viewModel.Papers.Any(page => GlobalConfig.PXTOMM(page.Width) <= (paperwidth - papermargin * 2) / 2 &&
                GlobalConfig.PXTOMM(page.Height) <= (paperheight - papermargin * 2) / 2)
                && MessageBox.Show("是否一面纸多图打印，点击[确定]一面纸多图打印", "打印确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                if (!many2one)
                    many2one = true;
            }

            if (many2one)
            {
                foreach (Paper page in viewModel.Papers)
                {
                    double w = GlobalConfig.PXTOMM(page.Width);//mm
                    double h = GlobalConfig.PXTOMM(page.Height);//mm

                    double pw = paperwidth;//页长
                    double ph = paperheight;//页宽
                    //页数量
                    int pwcount = Math.Max(1, (int)(pw / w));
                    int phcount = Math.Max(1, (int)(ph / h));

                    //页间距
                    double pwmargin = pw / pwcount;
                    double xoffset = (pwmargin - w) / 2;

                    double phmargin = ph / phcount;
                    double yoffset = (phmargin - h) / 2;
                    // If centring leaves less than the margin on each side, one copy is dropped
                    // and the cell is recomputed. For a 100 mm page: 2 cells of 101 mm give 0.5 mm
                    // < 0.8 mm, so it drops to 1 cell of 202 mm with xoffset 51 mm. The count is
                    // only reduced once and never below 1, so a page wider than the sheet still gets one copy.
                    if (xoffset < papermargin && pwcount > 1)
                    {
                        pwcount--;
                        pwmargin = pw / pwcount;
                        xoffset = (pwmargin - w) / 2;
                    }
                    if (yoffset < papermargin && phcount > 1)
                    {
                        phcount--;
                        phmargin = ph / phcount;
                        yoffset = (phmargin - h) / 2;
                    }
                    //生成临时纸张
                    Paper tempPaper = new Paper(GlobalConfig.MMTOPX(paperwidth), GlobalConfig.MMTOPX(paperheight));
                    for (int i = 0; i < pwcount; i++)
                    {
                        double containerleft = i * pwmargin + xoffset;
                        for (int j = 0; j < phcount; j++)
                        {
                            double containertop = j * phmargin + yoffset;
                            // The true argument marks each copy as part of a many-per-sheet print.
                            PaperContainer pc = new PaperContainer(page, true);//多图打印时可勾选去水印
                            pc.CanvasLeft = GlobalConfig.MMTOPX(containerleft);
                            pc.CanvasTop = GlobalConfig.MMTOPX(containertop);
                            tempPaper.Containers.Add(pc);
                        }
                    }
                    // The sheet size is turned from millimetres into 96-per-inch pixels by
                    // dividing by inchtomm and multiplying by 96, which is the size the report
                    // container is given.
                    double tempw = paperwidth / GlobalConfig.inchtomm * 96.0;
                    double temph = paperheight / GlobalConfig.inchtomm * 96.0;
                    PaperContainer tc = new PaperContainer(tempPaper, tempw, temph);
                    // The PrinterViewModel and Report are created on the first paper only. With no
                    // papers, report stays null and the method returns before previewing.
                    if (vm == null)
                    {
                        vm = new PrinterViewModel();
                        report = new Report(vm);
                    }
                    prints.Add(tc);
                }
            }
            else
            {
                foreach (Paper page in viewModel.Papers)
                {
                    // The paper size goes through millimetres into 96-per-inch pixels, the same
                    // unit used for the report's page size and margins.
                    double wpx = GlobalConfig.PXTOMM(page.Width) / GlobalConfig.inchtomm * 96.0;
                    double hpx = GlobalConfig.PXTOMM(page.Height) / GlobalConfig.inchtomm * 96.0;
                    PaperContainer pc = new PaperContainer(page, wpx, hpx);
                    if (vm == null)
                    {
                        vm = new PrinterViewModel();
                        report = new Report(vm);
                    }
                    Size availablepagesize = report.DefaultPageSize;
                    Size availablesize = new Size(availablepagesize.Width - report.Margin.Left - report.Margin.Right, report.DefaultPageSize.Height - report.Margin.Top - report.Margin.Bottom);
                    // Only a paper larger than the printable area (default page minus the four
                    // margins) is resized. It is fitted into that area and centred in it. Smaller
                    // papers keep the container's default size and position.
                    if (availablesize.Width < wpx || availablesize.Height < hpx)
                    {
                        Size thumbsize = Helps.FitTosize(new Size(wpx, hpx), availablesize);
                        pc.Width = thumbsize.Width;
                        pc.Height = thumbsize.Height;
                        pc.CanvasLeft = (availablesize.Width - pc.Width) / 2;
                        pc.CanvasTop = (availablesize.Height - pc.Height) / 2;
                    }
                    prints.Add(pc);
                }
            }
            if (report == null) return;
            // Both modes produce one PaperContainer per paper, in the order of viewModel.Papers.
            report.ItemsSource = prints;
            report.Preview();
        }

        /// <summary>
        /// Leaves group-operation mode and closes the recovery menu.
        /// </summary>
        private void qqq(object sender, RoutedEventArgs e)
        {
            disablegroupop();
            recoveritems.Visibility = Visibility.Collapsed;
        }

        private void displayreplace(object sender, MouseEventArgs e)
        {
            disablegroupop();
            replaceitems.Visibility = Visibility.Visible;
        }
        private void closereplace(object sender, MouseEventArgs e)
        {
            replaceitems.Visibility = Visibility.Collapsed;
        }
        private void replacetext(object sender, RoutedEventArgs e)
        {
            replaceitems.Visibility = Visibility.Collapsed;
        }
        private void closemorecustomerinfo(object sender, MouseEventArgs e)
        {
            customerinfo.Visibility = Visibility.Collapsed;
        }
        private void displaymorecustomerinfo(object sender, MouseEventArgs e)
        {
            customerinfo.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// These pop-up handlers only show or hide their menu. Unlike the main menus above, they
        /// leave group-operation mode unchanged.
        /// </summary>
        private void displaymoreewm(object sender, MouseEventArgs e)
        {
            moreewmitems.Visibility = Visibility.Visible;
        }
        private void closemoreewm(object sender, MouseEventArgs e)
        {
            moreewmitems.Visibility = Visibility.Collapsed;
        }
        private void displaymoreewm1(object sender, MouseEventArgs e)
        {
            moreewmitems.Visibility = Visibility.Visible;
        }
        private void displaymoreimage(object sender, MouseEventArgs e)
        {
            moreimageitems.Visibility = Visibility.Visible;
        }
        private void closemoreimage(object sender, MouseEventArgs e)
        {
            moreimageitems.Visibility = Visibility.Collapsed;
        }
        private void displaymoreimage1(object sender, MouseEventArgs e)
        {
            moreimageitems.Visibility = Visibility.Visible;
        }
        private void displaymoreshape(object sender, MouseEventArgs e)
        {
            moreshapeitems.Visibility = Visibility.Visible;
        }
        private void closemoreshape(object sender, MouseEventArgs e)
        {
            moreshapeitems.Visibility = Visibility.Collapsed;
        }
        private void displaymoreshape1(object sender, MouseEventArgs e)
        {
            moreshapeitems.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Delegates to clearMemory.
        /// </summary>
        private void sadfsadf(object sender, RoutedEventArgs e)
        {
            clearMemory();
        }
        private void button_clicked(object sender, RoutedEventArgs e)
        {
            disablegroupop();
            moreimageitems.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Static, so the adorner it touches must be a static field shared by every MainPage.
        /// Clearing the group flag and making the adorner hit-testable again returns the editor to
        /// single-selection behaviour. The null check covers the case where no adorner has been
        /// created yet.
        /// </summary>
        private static void disablegroupop()
        {
            GlobalConfig.IsGroupOp = false;
            if (adorner != null)
            {
                adorner.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// The resizing itself is done by the view model.
        /// </summary>
        private void ResizePaper(object sender, RoutedEventArgs e)
        {
            viewModel.ResizePaper();
        }
        private void addreferve(object sender, MouseButtonEventArgs e)
        {
        }

        private void clearmemory_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs when the selected paper changes. It first calls unabletip, and then calls
        /// clearMemory1 only when a paper is selected.
        /// </summary>
        private void selectedpaaperchanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            unabletip();
            if (viewModel.SelectedPaper == null) return;
            if (viewModel.SelectedPaper!=null)
             clearMemory1();
        }

        /// <summary>
        /// Does nothing when there is no order number. Otherwise it tells the user that points are
        /// being rolled back and sends the order number and remark as a query string to the points
        /// callback endpoint through ApiDownloader.
        /// </summary>
        private void recoverPoint(string remark)
        {
            //退积分
            if (MainPage.orderno == "")
            {
                return;
            }
            MessageBox.Show("积分回滚");
            string quString = string.Format("code={0}&remark={1}", MainPage.orderno, remark);
            ApiDownloader d = new ApiDownloader("http://www.designportal.example/Account/PointCallBack", quString, "积分回滚", true);
            d.Start(false);
        }

        /// <summary>
        /// The history entry to delete is carried in the clicked button's Tag, and deletion happens
        /// only after the user confirms.
        /// </summary>
        private void delhistory(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("确定删除该记录?", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Button bt = sender as Button;
                viewModel.DeleteHistory(bt.Tag as fileandtime);
            }

        }
        /// <summary>
        /// Renaming uses the same Tag lookup as delhistory but asks for no confirmation.
        /// </summary>
        private void renamehistory(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            viewModel.RenameHistory(bt.Tag as fileandtime);
        }

        /// <summary>
        /// Auto-saved entries are keyed by the string form of the button's Tag.
        /// </summary>
        private void delautohistory(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("确定删除该记录?", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Button bt = sender as Button;
                viewModel.DeleteAutoHistory((bt.Tag).ToString());
            }
        }

        /// <summary>
        /// 复制表格样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void copytablestyle(object sender, RoutedEventArgs e)
        {
            // The dialog works on the currently selected container, which must be a
            // TableContainer. The result is handled in tc_Closed.
            TableCopyStyleDialog dialogWindow = new TableCopyStyleDialog(viewModel.selectedcontainer as TableContainer);
            dialogWindow.Closed += new EventHandler(tc_Closed);
        }
        /// <summary>
        /// Detaches itself so the dialog holds no reference to this page. On OK, the selected table
        /// is rebuilt and the adorner is attached again so its handles follow the reset table.
        /// </summary>
        private void tc_Closed(object sender, EventArgs e)
        {
            TableCopyStyleDialog vsd = sender as TableCopyStyleDialog;
            vsd.Closed -= tc_Closed;
            if (vsd.DialogResult == true)
            {
                TableContainer tc = viewModel.selectedcontainer as TableContainer;
                tc.ResetTable();
                adorner.SetAdornedObject(tc);

            }
            vsd = null;
        }

        /// <summary>
        /// Detaches the rotate, drag, mouse-up and move handlers when a Thumb unloads, so it no
        /// longer calls into this page after leaving the tree.
        /// </summary>
        private void thumb_unload(object sender, RoutedEventArgs e)
        {
            var comp = sender as Thumb;
            comp.DragStarted -= rotate_DragStarted;
            comp.DragCompleted -= thumb_DragCompleted;
            comp.MouseLeftButtonUp -= Thumb_MouseLeftButtonUp;
            comp.MouseMove -= thumb_MouseMove;
        }

        /// <summary>
        /// When the user is not authenticated, shows a prompt and opens the login window.
        /// </summary>
        private void CheckLogin(object sender, RoutedEventArgs e)
        {
            if (!WebContext.Current.User.IsAuthenticated)
            {
                MessageBox.Show("请先登陆！");
                Login.ShowLogin();
                return;
            }
        }

        /// <summary>
        /// Waits 500 ms before reading sizes. If the page fits inside BgForclick in both
        /// directions, within a 2 px tolerance (for example 801 against 800), the navigator is
        /// closed and both pageRoot and showArea are moved back to the origin.
        /// </summary>
        private void scaleMouseUp(object sender, MouseButtonEventArgs e)
        {
            UIHelper.SetTimeout(500, () =>
            {
                if (pageRoot.ActualWidth <= BgForclick.ActualWidth + 2 && pageRoot.ActualHeight <= BgForclick.ActualHeight + 2)
                {
                    if (daohanborder != null) daohanborder.Close();
                    pageRoot.SetValue(Canvas.TopProperty, 0.0);
                    pageRoot.SetValue(Canvas.LeftProperty, 0.0);
                    showArea.SetValue(Canvas.TopProperty, 0.0);
                    showArea.SetValue(Canvas.LeftProperty, 0.0);
                }
            });
        }

        private void scaleclick(object sender, RoutedEventArgs e)
        {
        }

        private void SelectedMold_Click(object sender, RoutedEventArgs e)
        {
            App.ChangeSelectMold();
        }

        /// <summary>
        /// Switches to preview layout. The footer spans rows 0–3 and three columns, and the paper
        /// list spans seven columns at a fixed 1300 px width with vertical scrolling. The static
        /// flags are set before DisplayWidth and DisplayHeight are raised, so each paper's bindings
        /// recompute with the preview size.
        /// </summary>
        private void PreviewPapers(object sender, RoutedEventArgs e)
        {
            Grid.SetRow(Footer, 0);
            Grid.SetRowSpan(Footer, 4);
            Grid.SetColumnSpan(Footer, 3);


            Grid.SetColumnSpan(PaperLBXBg, 7);
            //PaperLBXBg
            PaperLBX.VerticalAlignment = VerticalAlignment.Top;
            PaperLBX.Margin = new Thickness(30);
            PaperLBX.Width = 1300;
            PaperLBXBg.Height = 1000;
            PaperLBXBg.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            PaperLBXBg.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            Paper.isPreview = true;
            Paper.isBig = false;
            foreach (var p in viewModel.Papers)
            {
                p.RaisePropertyChanged("DisplayWidth");
                p.RaisePropertyChanged("DisplayHeight"); 
            }

            CancelPreView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same layout as PreviewPapers, but with Paper.isBig set to true, so the recomputed
        /// display sizes are the large preview ones.
        /// </summary>
        private void PreviewBigPapers(object sender, RoutedEventArgs e)
        {
            Grid.SetRow(Footer, 0);
            Grid.SetRowSpan(Footer, 4);
            Grid.SetColumnSpan(Footer, 3);


            Grid.SetColumnSpan(PaperLBXBg, 7);
            //PaperLBXBg
            PaperLBX.VerticalAlignment = VerticalAlignment.Top;
            PaperLBX.Margin = new Thickness(30);
            PaperLBX.Width = 1300;
            PaperLBXBg.Height = 1000;
            PaperLBXBg.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            PaperLBXBg.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            Paper.isPreview = true;
            Paper.isBig = true;
            foreach (var p in viewModel.Papers)
            {
                p.RaisePropertyChanged("DisplayWidth");
                p.RaisePropertyChanged("DisplayHeight");
            }

            CancelPreView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Undoes both preview layouts. ClearValue returns the width and height to their unset
        /// values instead of fixing new numbers, and the grid placements must match the ones the
        /// preview methods replaced. Display sizes are raised again after the flags are cleared.
        /// </summary>
        private void CancelPrivewClick(object sender, RoutedEventArgs e)
        {
            Grid.SetRow(Footer, 3);
            Grid.SetRowSpan(Footer, 1);
            Grid.SetColumnSpan(Footer, 1);


            Grid.SetColumnSpan(PaperLBXBg, 1);
            //PaperLBXBg
            PaperLBX.VerticalAlignment = VerticalAlignment.Stretch;
            PaperLBXBg.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            PaperLBXBg.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            PaperLBX.ClearValue(ListBox.WidthProperty);
            PaperLBXBg.ClearValue(ScrollViewer.HeightProperty);
            PaperLBX.Margin = new Thickness(0);
            Paper.isPreview = false;
            Paper.isBig = false;
            foreach (var p in viewModel.Papers)
            {
                p.RaisePropertyChanged("DisplayWidth");
                p.RaisePropertyChanged("DisplayHeight");
            }

            CancelPreView.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Loads a single local file. Extensions are lowercased before comparison. PSD, PSB, AI and
        /// CDR files go to OpenpsdMold, and every other allowed type is added as a paper with NaN
        /// width and height.
        /// </summary>
        private void AddLocalPaper(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "图旺旺源文件或图片视频 (*.tbf;*.psd;*.psb;*.ai;*.cdr;*.jpg;*.jpeg;*.png;*.gif;*.mp4;*.avi;*.flv;*.mov;*.mpeg;*.ts;*.rm;*.txt;*.mp4;*.avi;*.flv;*.mov;*.ts;*.rm;*.mpeg)|*.tbf;*.psd;*.psb;*.ai;*.cdr;*.jpg;*.jpeg;*.png;*.gif;*.mp4;*.avi;*.flv;*.mov;*.mpeg;*.ts;*.rm;*.txt;*.mp4;*.avi;*.flv;*.mov;*.ts;*.rm;*.mpeg|图旺旺源文件 (*.tbf)|*.tbf|PSD文件 (*.psd)|*.psd|PSB文件 (*.psb)|*.psb|AI文件 (*.ai)|*.ai|CDR文件 (*.cdr)|*.cdr|图片文件 (*.jpg;*.png;*.gif;*.txt)|*.jpg;*.jpeg;*.png;*.gif;*.txt|视频电影 (*.mp4;*.avi;*.flv;*.mov;*.ts;*.rm;*.mpeg)|*.mp4;*.avi;*.flv;*.mov;*.ts;*.rm;*.mpeg";
            dlg.FilterIndex = 1;
            dlg.Multiselect = false;
            if (dlg.ShowDialog().Value)
            {
                // The folder of this dialog is stored in LoadUtils.InitialDirectory.
                LoadUtils.InitialDirectory = dlg.InitialDirectory;
                FileInfo fileinfo = new FileInfo(dlg.File.FullName);
                if (fileinfo.Extension.ToLower() == ".psd" || fileinfo.Extension.ToLower() == ".psb" || fileinfo.Extension.ToLower() == ".ai" || fileinfo.Extension.ToLower() == ".cdr")
                {
                    viewModel.OpenpsdMold(fileinfo, true);
                }
                else
                {
                    FileInfo[] files = new FileInfo[] { fileinfo };
                    MoldViewModel vm = DataContext as MoldViewModel;
                    vm.AddPaper(files, double.NaN, double.NaN);
                }
            }
        }

        /// <summary>
        /// Creates an empty paper with the selected paper's size and scale, so a paper must be
        /// selected. The guide lists are deep-cloned, so moving a guide on the new paper does not
        /// move it on the original.
        /// </summary>
        private void addblankpaper_Click(object sender, RoutedEventArgs e)
        {
            Paper blankpaper = new Paper(viewModel.SelectedPaper.Width,viewModel.SelectedPaper.Height);
            blankpaper.ScaleValue = viewModel.SelectedPaper.ScaleValue;
            blankpaper.YRefers = Helps.DeepClone(viewModel.SelectedPaper.YRefers);
            blankpaper.HRefers = Helps.DeepClone(viewModel.SelectedPaper.HRefers);
            viewModel.AddPaper(blankpaper);
        }

       

        /// <summary>
        /// Shows the navigator pop-up. The longer side of pageRoot is mapped to 140 px, and the
        /// visible area is drawn at that scale. For example, a 2800×1400 pageRoot gives a scale of
        /// 0.05, so a 1000×700 BgForclick becomes a 50×35 showArea.
        /// </summary>
        private void showDaohan()
        {
            if (daohanborder == null || showArea == null) { MessageBox.Show("daohanbordernull:" + (daohanborder == null) + "showArea == null:" + (showArea == null)); return; }
            if (!App.IsCALTEVO) { MessageBox.Show("App.IsCALTEVO == false"); }
            double maxSize = Math.Max(this.pageRoot.ActualWidth, this.pageRoot.ActualHeight);
            daohanscale = 140.0 / maxSize;
            this.showArea.Width = this.BgForclick.ActualWidth * daohanscale;
            this.showArea.Height = this.BgForclick.ActualHeight * daohanscale;
            // On first use the navigator is placed 255 px from the right edge and 105 px from the
            // bottom. Later, it is moved back there only if it sticks out of the page or sits
            // above 500 px or left of 600 px.
            if (!isinitdaohan)
            {
                daohanborder.VerticalOffset = this.ActualHeight - daohanborder.Height - 105;
                daohanborder.HorizontalOffset = this.ActualWidth - daohanborder.Width - 255;
                isinitdaohan = true;
            }
            else if (daohanborder.VerticalOffset + daohanborder.Height > this.ActualHeight
                || daohanborder.HorizontalOffset + daohanborder.Width > this.ActualWidth
                || daohanborder.VerticalOffset < 500 || daohanborder.HorizontalOffset < 600)
            {
                daohanborder.VerticalOffset = this.ActualHeight - daohanborder.Height - 105;
                daohanborder.HorizontalOffset = this.ActualWidth - daohanborder.Width - 255;
            }
            daohanborder.Show();
        }

        /// <summary>
        /// The layers are merged by mergelayers.
        /// </summary>
        private void MergeLayersButton_Click(object sender, RoutedEventArgs e)
        {
            mergelayers();
        }
    }
}
