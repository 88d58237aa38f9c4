/*
 * Handles mouse input and layout for the editing page. Background clicks clear the selection and
 * detect double-clicks with a timer. Resizing re-fits the panels and rulers. A crop runs through a
 * chain of dialogs: clipButton_Click, then sc_Closed, then either FreeClipInit or rs_Closed and
 * FixClipInit, and finally a Closed handler that converts the on-screen frame into paper units.
 * Mouse move and button-up share the flags creatingRef, movingPageStart and isDragging, plus
 * GlobalConfig.IsGroupOp, to choose between placing a reference line, panning the page, dragging a
 * paper thumbnail or drawing a selection rectangle. UpdateMainPageVisual saves the scale in
 * usedscale, and the crop Closed handlers restore it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using ImageTools.Controls;
using ValriLia;
using System.Windows.Browser;
using System.ServiceModel.DomainServices.Client;
using System.ComponentModel.DataAnnotations;

namespace ValriLia
{
    public partial class MainPage : UserControl
    {
        //处理创建容器
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In group-operation mode a background click is left to the selection rectangle
            // started in OnMouseLeftButtonDown, so the selection is not cleared here.
            if (GlobalConfig.IsGroupOp)
            {
                return;
            }
            // In normal mode, any click on the empty background deselects the current container.
            viewModel.SelectedContainer = null;
           
            //处理双击
            if (!isclickonce)
            {
                // The first click arms isclickonce and starts a 300 ms one-shot timer. If a second
                // click arrives before timer1_Tick clears the flag, the else branch treats the
                // pair as a double-click.
                isclickonce = true;
                var timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(300);
                timer.Tick += timer1_Tick;
                timer.Start();   
            }
            else
            {
                // On a double-click, recoveritems is hidden and the selected paper's Edit is
                // called. The flag is then disarmed so that a third click starts a new pair.
                recoveritems.Visibility = Visibility.Collapsed;
                //保存状态
                viewModel.SelectedPaper.Edit();
                isclickonce = false;                
            }
            //处理双击
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Each first click creates its own timer, so the tick stops and unhooks the timer that
            // raised it, which makes it fire only once.
            var timer = sender as DispatcherTimer;
            timer.Stop();
            timer.Tick -= timer1_Tick;
            timer = null;
            isclickonce = false;
        }
        private void pageRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The scale canvas position is recomputed before updatescaleAll runs, so the rescale
            // works from the new offsets.
            Updatesclacanvasleftanddtop();
            updatescaleAll(true);

        }
        public void BgForclick_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Null event args, or a view model or named part that does not exist yet, make the
            // handler return without resizing anything.
            if (e == null || viewModel == null || this.layerPanel == null||XRulerBanner==null)
            {
                return;
            }
            Size size = e.NewSize;
            try
            {
                #region 裁剪

                // The clip rectangle follows the new background size, so content is cut off at the
                // visible area.
                bgcliprect.Rect = new Rect(0, 0, size.Width, size.Height);
                #endregion

                #region 打印尺寸范围警告

                // The view model receives the viewport size.
                viewModel.WindowWidth = size.Width;
                viewModel.WindowHeight = size.Height;

                #endregion

                
                // The rulers are stretched to at least the viewport size, so they never end short
                // of the visible area.
                XRulerBanner.MinWidth = size.Width;
                YRulerBanner.MinHeight = size.Height;

                #region 设置左侧窗口最大宽度，避免出现横向滚动条

                // The largest of three margins that still leaves a positive width is used. Width
                // 500 gives MaxWidth 60 (500-440), width 400 gives 40 (400-360), and width 300
                // gives 60 (300-240). At 240 or below no branch applies and MaxWidth keeps its
                // previous value.
                if ((size.Width - 440) > 0)
                {
                    PaperLBXBg.MaxWidth = size.Width - 440;
                }
                else
                {
                    if ((e.NewSize.Width - 360) > 0)
                    {
                        PaperLBXBg.MaxWidth = size.Width - 360;
                    }
                    else if ((e.NewSize.Width - 240) > 0)
                    {
                        PaperLBXBg.MaxWidth = size.Width - 240;
                    }
                }

                #endregion

                #region 设置图层面板的大小

                // The layer panel is kept 140 units shorter than the viewport.
                layerPanel.Height = layerPanel.MaxHeight = size.Height - 140;

                #endregion

                if (viewModel != null && viewModel.SelectedPaper != null)
                {
                    // The paper is re-fitted only when one is selected.
                    fitToScreen();
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while laying out is shown in a message box and not passed
                // on.
                MessageBox.Show(ex.Message);
            }
        }
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.CaptureMouse();
            // Releasing the left button anywhere on the page clears isshouareachanging.
            isshouareachanging = false;
        }
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MyTextBlock tb = sender as MyTextBlock;

            // Both the new and the previous text block size are multiplied by FONT_BASE_SIZE/72
            // before UpdateSize, so the container receives both sizes in the same units.
            TextContainer tc = tb.DataContext as TextContainer;
            tc.UpdateSize(new Size(e.NewSize.Width * FONT_BASE_SIZE / 72d, e.NewSize.Height * FONT_BASE_SIZE / 72d), new Size(e.PreviousSize.Width * FONT_BASE_SIZE / 72d, e.PreviousSize.Height * FONT_BASE_SIZE / 72d));
            // The adorner is resized to match the container's size after UpdateSize, so the
            // selection frame follows text that grows or shrinks.
            if (adorner != null && viewModel.SelectedContainer != null)
            {
                adorner.Width = viewModel.SelectedContainer.Width;
                adorner.Height = viewModel.SelectedContainer.Height;
            }
        }

        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.DelContainer();
        }

        private void CopytToButton_Click(object sender, RoutedEventArgs e)
        {
            // Hit testing on the adorner is turned back on before the copy.
            adorner.IsHitTestVisible = true;
            viewModel.Copyto();
        }

        private void MoveToButton_Click(object sender, RoutedEventArgs e)
        {
            // Moving is refused while group-operation mode (the Ctrl key) is active.
            if (GlobalConfig.IsGroupOp)
            {
                MessageBox.Show("请放开键盘Ctrl键!");
                return;
            }
            else
            {
                viewModel.MoveTo();
            }
        }
        #region 制作四角，整数倍数十字架的实现
        private void clipButton_Click(object sender, RoutedEventArgs e)
        {
            // The crop starts with a mode choice, and sc_Closed continues the flow once this
            // dialog closes.
            SetCutModeWindow sc = new SetCutModeWindow();
            sc.Closed += new EventHandler(sc_Closed);
            sc.ShowDialog();
        }
        void sc_Closed(object sender, EventArgs e)
        {
            SetCutModeWindow sc = sender as SetCutModeWindow;
            // A cancelled mode dialog ends the crop with no change.
            if (sc.DialogResult == true)
            {
                if (sc.FreeMode.IsChecked == true)
                {
                    // Panels are hidden and the paper is re-fitted first. FreeClipInit runs 200 ms
                    // later, so it reads ScaledWidth and the BgForclick size after that refit.
                    UpdateMainPageVisual();
                    UIHelper.SetTimeout(200, FreeClipInit);
                }
                else
                {
                    // For a fixed-size crop the target size dialog starts with the paper's size
                    // and GlobalConfig.DPI, and rs_Closed receives its result.
                    FixSizeSetWindow rs = new FixSizeSetWindow(new Size(viewModel.SelectedPaper.Width, viewModel.SelectedPaper.Height), GlobalConfig.DPI);
                    rs.ShowDialog();
                    rs.Closed += new EventHandler(rs_Closed);
                }
            }
        }
        void rs_Closed(object sender, EventArgs e)
        {
            FixSizeSetWindow rs = sender as FixSizeSetWindow;
            if (rs.DialogResult == true)
            {
                UpdateMainPageVisual();
                UIHelper.SetTimeout(200, () =>
                {
                    // The chosen size, zero offsets, the dialog's DPI and whether the pixel unit
                    // was chosen are passed on to build the fixed frame.
                    this.FixClipInit(rs.ReturnSize.Width, rs.ReturnSize.Height, 0, 0, rs.DPI, (bool)rs.pxradio.IsChecked);
                });
            }
        }
        void cf_Closed(object sender, EventArgs e)
        {
            CutFixModeWindow cfm = sender as CutFixModeWindow;
            // The frame being edited comes back through the dialog's DataContext, which
            // FixClipInit set.
            ClipRectangle cr = cfm.DataContext as ClipRectangle;
            if (cfm.DialogResult.Value)
            {
                double finalwidth = cfm.finalwidth, finalheight = cfm.finalheight;
                // Frame sizes are on-screen pixels at CurScaleValue percent, so they are
                // multiplied by 100/CurScaleValue. A 300-pixel frame at 50% gives 600 paper units.
                double width = cr.ClipWidth * 100 / GlobalConfig.CurScaleValue, height = cr.ClipHeight * 100 / GlobalConfig.CurScaleValue;
                // The DPI chosen in the dialog is written to both the view model and the paper,
                // and the paper raises its DPI change after the crop is applied.
                viewModel.DPI = viewModel.SelectedPaper.DPI = cfm.DPI;
                // Adding 10 cancels the -10 margin the frame was created with, and subtracting
                // mLeft's width removes that element's offset. With StartLeft 90, mLeft 20 and 50%
                // scale: (90+10-20)*100/50 = 160.
                double left = (cr.StartLeft + 10 - mLeft.ActualWidth) * 100 / GlobalConfig.CurScaleValue;
                double top = (cr.StartTop + 10 - mTop.ActualHeight) * 100 / GlobalConfig.CurScaleValue;
                viewModel.ClipPaper(left, top, width, height, finalwidth, finalheight);
                viewModel.SelectedPaper.RaiseDPI();
            }
            // Whether the crop was confirmed or cancelled, the frame is removed, hit testing and
            // the panels hidden by UpdateMainPageVisual come back, and the scale saved in
            // usedscale is restored.
            aa.Children.Remove(cr);
            obcontainer.IsHitTestVisible = true;
            Footer.Visibility = Visibility.Visible;
            PropertyPanel.Visibility = Visibility.Visible;
            Header.Visibility = Visibility.Visible;
            layerPanel.Visibility = Visibility.Visible;
            exfull.Visibility = Visibility.Visible;
            viewModel.SelectedPaper.ScaleValue = usedscale;
        }
        void FixClipInit(double finalwidth, double finalheight, double h, double w, double dpi, bool ispx)
        {
            Paper cp = viewModel.SelectedPaper;
            // Helps.FitTosize maps the requested output size onto the scaled paper area, enlarged
            // by 10 in each dimension, to give the frame's on-screen size.
            Size realsize = Helps.FitTosize(new Size(finalwidth, finalheight), new Size(cp.ScaledWidth + 10, cp.ScaledHeight + 10));
            // The frame is centred over the paper and pulled back by 10. A background 1000 wide, a
            // paper scaled to 600 and w 0 give a left of (1000-600)/2-10 = 190. The h argument
            // shifts the top and w shifts the left, and the only caller passes 0 for both.
            ClipRectangle cr = new ClipRectangle(realsize.Width, realsize.Height, (BgForclick.ActualWidth - cp.ScaledWidth + w) / 2 - 10, (BgForclick.ActualHeight - cp.ScaledHeight + h) / 2 - 10);
            cr.IsFixSize = true;
            // A Z-index of 400 keeps the frame above the page content.
            Canvas.SetZIndex(cr, 400);
            aa.Children.Add(cr);
            CutFixModeWindow cf = new CutFixModeWindow(new Size(finalwidth, finalheight), dpi, ispx);
            cf.DataContext = cr;
            cf.Closed += new EventHandler(cf_Closed);
            // The dialog is modeless and bound to the frame, and cf_Closed applies or discards the
            // crop.
            cf.Show();

        }
        void UpdateMainPageVisual()
        {
            // Prepares the page for cropping: it deselects the container and hides the panels so
            // only the paper remains.
            viewModel.SelectedContainer = null;
            Footer.Visibility = Visibility.Collapsed;
            PropertyPanel.Visibility = Visibility.Collapsed;
            Header.Visibility = Visibility.Collapsed;
            layerPanel.Visibility = Visibility.Collapsed;
            // usedscale must be saved before fitToScreen changes the scale, because the crop
            // Closed handlers restore this value.
            usedscale = viewModel.SelectedPaper.ScaleValue;
            fitToScreen();
            // Page content stops receiving mouse input while a crop frame is shown. The Closed
            // handlers turn it back on.
            obcontainer.IsHitTestVisible = false;

            exfull.Visibility = Visibility.Collapsed;
        }
        void FreeClipInit()
        {
            Paper cp = viewModel.SelectedPaper;
            // The free frame starts over the whole paper plus 10 in each dimension, centred the
            // same way as the fixed frame, and is not locked to a size.
            ClipRectangle cr = new ClipRectangle(cp.ScaledWidth + 10, cp.ScaledHeight + 10, (BgForclick.ActualWidth - cp.ScaledWidth) / 2 - 10, (BgForclick.ActualHeight - cp.ScaledHeight) / 2 - 10);
            Canvas.SetZIndex(cr, 400);
            aa.Children.Add(cr);
            ChildWindow1 clipinfowindow = new ChildWindow1();
            clipinfowindow.Show();
            clipinfowindow.DataContext = cr;
            // clipinfochildwindow_Closed reads the frame back from DataContext when this window
            // closes.
            clipinfowindow.Closed += new EventHandler(clipinfochildwindow_Closed);
        }
        #endregion

        private void Viewbox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag of a paper thumbnail begins here. dragControl is placed at the item's
            // position in page coordinates, and the mouse point is stored as both the previous
            // point and the reorder origin. The mouse is captured and isDragging is set, so
            // OnMouseMove moves the dragControl proxy and not the item.
            Viewbox selectitem = (Viewbox)sender;

            ptDragCtrlStart = selectitem.TransformToVisual(this).Transform(new Point());
            Canvas.SetLeft(dragControl, ptDragCtrlStart.X);
            Canvas.SetTop(dragControl, ptDragCtrlStart.Y);
            dragControl.Visibility = Visibility.Visible;
            ptMousePrevious = e.GetPosition(this);
            itemmovefrom = e.GetPosition(this);
            this.CaptureMouse();
            isDragging = true;
            // The event is marked handled so ancestor handlers do not also act on this press.
            e.Handled = true;


        }
        #region 多个图层选择和移动，矩形选择

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (GlobalConfig.IsGroupOp)
            {
                // In group-operation mode a press starts a selection rectangle, which OnMouseMove
                // grows and OnMouseLeftButtonUp turns into a layer selection.
                selectBorder.Visibility = Visibility.Visible;
                //选择区域是Rect
                //标尺的坐标
                rectstartpoint = e.GetPosition(paper);
                //和lauoutroot的坐标，用在显示虚线矩形框
                selectrectstartpoint = e.GetPosition(LayoutRoot);

                // The border starts as a 1x1 box at the press point, truncated to whole pixels.
                Canvas.SetLeft(selectBorder, (int)e.GetPosition(LayoutRoot).X);
                Canvas.SetTop(selectBorder, (int)e.GetPosition(LayoutRoot).Y);
                selectBorder.Width = 1;
                selectBorder.Height = 1;
            }
        }
        /// <summary>
        /// Only one mode acts on each move, in this priority: placing a reference line, panning the
        /// page, dragging a thumbnail, then drawing a group-selection rectangle.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs args)
        {
            if (creatingRef)
            {
                // A vertical refdirection moves YRefNew up and down; the other direction moves it
                // sideways.
                if (refdirection == System.Windows.Controls.Orientation.Vertical)
                {
                    Canvas.SetTop(YRefNew, args.GetPosition(null).Y);
                }
                else
                {
                    Canvas.SetLeft(YRefNew, args.GetPosition(null).X);
                }

            }
            
            else if (movingPageStart)
            {
                //计算移动值
                double deviatey, deviatex, restop, resleft;


                // The delta is taken against the position from the previous move, so each move
                // applies only the step since the last event.
                deviatey = args.GetPosition(null).Y - currentshowpointer.Y;
                deviatex = args.GetPosition(null).X - currentshowpointer.X;

                //点击处与当前位置之间的偏移值
                restop = deviatey + (double)pageRoot.GetValue(Canvas.TopProperty);
                resleft = deviatex + (double)pageRoot.GetValue(Canvas.LeftProperty);



                // Both offsets are clamped to the range [min, 0], so the page cannot be pulled
                // past its edges. If Top is -100 and the mouse moves -50, the result is -150; with
                // minpageheight -120 it is held at -120.
                if (restop < minpageheight)
                {
                    restop = minpageheight;
                }
                if (restop > 0)
                {
                    restop = 0;
                }

                if (resleft < minpagewidth)
                {
                    resleft = minpagewidth;
                }
                if (resleft > 0)
                {
                    resleft = 0;
                }

                pageRoot.SetValue(Canvas.TopProperty, restop);
                pageRoot.SetValue(Canvas.LeftProperty, resleft);

                // The showArea marker moves against the page offset, scaled by daohanscale. A Top
                // of -120 at daohanscale 0.1 puts the marker at 12.
                Rectangle realshowarea = showArea;
                realshowarea.SetValue(Canvas.TopProperty, -restop * daohanscale);
                realshowarea.SetValue(Canvas.LeftProperty, -resleft * daohanscale);
                // The pointer is stored after the move, so the next delta starts from here.
                currentshowpointer = args.GetPosition(null);
            }
            else if (isDragging)
            {

                dragControl.Visibility = Visibility.Visible;





                // After the first move, ptMousePrevious carries the same -50/-40 shift as
                // currentPostion, so later steps move dragControl by the raw mouse delta.
                Point currentPostion = args.GetPosition(null);
                currentPostion.X -= 50;
                currentPostion.Y -= 40;

                // c is the horizontal distance from the last reorder point, and each 60-pixel run
                // reorders once. Moving from x 100 to 165 gives c 65 and calls MovePaper(true). If
                // that succeeds, the origin resets to 165, so the next move forward needs x 225 or
                // more.
                double c = args.GetPosition(null).X - itemmovefrom.X;

                
                Canvas.SetLeft(dragControl, Canvas.GetLeft(dragControl) + currentPostion.X - ptMousePrevious.X);
                Canvas.SetTop(dragControl, Canvas.GetTop(dragControl) + currentPostion.Y - ptMousePrevious.Y);

                ptMousePrevious = currentPostion;

                if (c >= 60)
                {
                    MoldViewModel mv = this.DataContext as MoldViewModel;
                    bool flag = mv.MovePaper(true);
                    if (flag)
                    {
                        itemmovefrom = args.GetPosition(null);
                    }
                }
                else if (c <= -60)
                {
                    MoldViewModel mv = this.DataContext as MoldViewModel;
                    bool flag = mv.MovePaper(false);
                    if (flag)
                    {
                        itemmovefrom = args.GetPosition(null);
                    }
                }
            }
            else if (GlobalConfig.IsGroupOp)
            {
                // The end point relative to paper is kept for the final selection, while the
                // visible border uses LayoutRoot points. Rect orders its corners, so dragging up
                // or left still gives a positive size: a start at (200,150) and a pointer at
                // (120,180) give left 120, top 150, width 80, height 30.
                rectendpoint = args.GetPosition(paper);
                Point arectandpoint = args.GetPosition(LayoutRoot);
                Rect r1 = new Rect(selectrectstartpoint, arectandpoint);
                Canvas.SetLeft(selectBorder, r1.Left);
                Canvas.SetTop(selectBorder, r1.Top);
                selectBorder.Width = r1.Width;
                selectBorder.Height = r1.Height;

            }
        }


        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs args)
        {
            // Panning ends on any button release, before the other modes are checked.
            movingPageStart = false;
            if (creatingRef)
            {
                Cursor = System.Windows.Input.Cursors.Arrow;
                creatingRef = false;
                r1position = -5000;
                // The finished line is placed at the release position in scaleViewBox. A vertical
                // refdirection stores Y in HRefers; the other stores X in YRefers.
                if (refdirection == System.Windows.Controls.Orientation.Vertical)
                {
                    rl = new ReferLine(args.GetPosition(scaleViewBox).Y);
                    viewModel.SelectedPaper.HRefers.Add(rl);
                }
                else
                {
                    rl = new ReferLine(args.GetPosition(scaleViewBox).X);
                    viewModel.SelectedPaper.YRefers.Add(rl);

                }
                
                YRefNew.Visibility = Visibility.Collapsed;
                ShowRef = true;
                // A settings dialog opens for the new line. ShowRef is set so the reference lines
                // are visible.
                RefSetWindow rw = new RefSetWindow();
                rw.DataContext = rl;
                rw.ShowDialog();
                rw.Closed+=new EventHandler(rw_Closed);
                
            }
            else
            {
                dragControl.Visibility = Visibility.Collapsed;
                //找不到正确的Usercontrol的位置，就从新赋为负数，让它看起来在控件外面，看不出来这个控件，隐藏掉的=-=
                Canvas.SetLeft(dragControl, -50);
                Canvas.SetTop(dragControl, -50);
                // At the end of a thumbnail drag, capture is released and the selected item's
                // opacity returns to 1. The view model then completes the reorder.
                if (isDragging)
                {
                    isDragging = false;
                    this.ReleaseMouseCapture();
                    if (PaperLBX.SelectedItem == null)
                    {
                        // With no selected thumbnail there is nothing to finish, so the handler
                        // returns before calling base.OnMouseLeftButtonUp or completing a group
                        // selection.
                        return;
                    }
                    ListBoxItem item = PaperLBX.ItemContainerGenerator.ContainerFromItem(PaperLBX.SelectedItem) as ListBoxItem;
                    item.Opacity = 1;
                    MoldViewModel mv = this.DataContext as MoldViewModel;
                    mv.FinishDragPaper();


                }
                base.OnMouseLeftButtonUp(args);
                // The group-selection rectangle is resolved in paper coordinates from the press
                // and release points, IsShift is passed through, and the border is hidden.
                if (GlobalConfig.IsGroupOp)
                {
                    rectendpoint = args.GetPosition(paper);
                    viewModel.SelectLayers(rectstartpoint, rectendpoint, GlobalConfig.IsShift);
                    selectBorder.Visibility = Visibility.Collapsed;
                }
            }
        }
        private void layerPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PaperLBX.SelectedItem == null)
            {
                return;
            }
            ListBoxItem listbox = PaperLBX.ItemContainerGenerator.ContainerFromItem(PaperLBX.SelectedItem) as ListBoxItem;

            // Unlike the Viewbox drag, both the previous point and the reorder origin here are the
            // selected item's top-left corner, not the mouse position.
            ptDragCtrlStart = listbox.TransformToVisual(this).Transform(new Point());
            listbox.Opacity = 1;
            Canvas.SetLeft(dragControl, ptDragCtrlStart.X);
            Canvas.SetTop(dragControl, ptDragCtrlStart.Y);
            ptMousePrevious = ptDragCtrlStart;
            itemmovefrom = ptDragCtrlStart;
            this.CaptureMouse();
            isDragging = true;
        }
        #endregion




        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // While the watermark panel is shown, deletion acts on the WarterMarkPapers list and
            // not on the view model's papers.
            if (watermarkpanel.Visibility == Visibility.Visible)
            {
                if (MessageBox.Show("确实要删除吗？", "删除页面", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The last remaining page cannot be deleted.
                    if (WarterMarkPapers.Items.Count == 1)
                    {
                        MessageBox.Show("仅剩一页，无法删除！");
                        return;
                    }
                    Button bt = sender as Button;
                    Paper p = bt.DataContext as Paper;
                    if (p != null)
                    {
                        int index = 0;
                        // Removing the selected page moves the selection to the one before it.
                        // Removing index 3 selects 2, and removing index 0 selects the new first
                        // page.
                        if (WarterMarkPapers.SelectedItem == p)
                        {
                            index = WarterMarkPapers.Items.IndexOf(p);
                            WarterMarkPapers.Items.Remove(p);
                            if (index <= 0)
                            {
                                WarterMarkPapers.SelectedIndex = 0;
                            }
                            else
                            {
                                WarterMarkPapers.SelectedIndex = index - 1;
                            }
                        }
                        else
                        {
                            WarterMarkPapers.Items.Remove(p);
                        }

                    }
                }
            }
            else
            {
                if (MessageBox.Show("确实要删除吗？", "删除页面", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // In normal mode the view model removes the page. The same last-page rule
                    // applies here.
                    if (viewModel.Papers.Count == 1)
                    {
                        MessageBox.Show("仅剩一页，无法删除！");
                        return;
                    }

                    Button bt = sender as Button;
                    Paper p = bt.DataContext as Paper;
                    if (p != null)
                    {
                        viewModel.DelPaper(p);
                    }
                }
            }
        }

        private void PaperLBX_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // No page context menu is shown in watermark mode or when there are no papers.
            if (watermarkpanel.Visibility == Visibility.Visible)
            {
                return;
            }
            if (viewModel == null || viewModel.Papers == null || viewModel.Papers.Count == 0)
            {
                return;
            }
            Border border = sender as Border;
            Paper p = border.DataContext as Paper;

            if (p == null)
            {
                return;
            }
            // The right-click is marked handled before the menu is shown, so handlers further up
            // do not also respond to it.
            e.Handled = true;
            PaperContextMenu pcm = new PaperContextMenu(p);
            NormalContextMenu ncm = new NormalContextMenu(pcm, e);
            ncm.Show();
        }

        private void copyPaperButton_Click(object sender, RoutedEventArgs e)
        {
            // Copying a page is blocked while the watermark (batch) panel is visible.
            if (watermarkpanel.Visibility == Visibility.Visible)
            {
                MessageBox.Show("批处理模式下无法进行此操作");
                return;
            }
            Button bt = sender as Button;
            Paper p = bt.DataContext as Paper;

            if (p != null)
            {
                viewModel.CopyPaper(p);
            }
        }
        /// <summary>
        /// OnMouseMove pans the page while this is true, and OnMouseLeftButtonUp clears it on every
        /// release.
        /// </summary>
        bool movingPageStart = false;
        /// <summary>
        /// Closing a free crop uses the same pixel-to-paper conversion as cf_Closed, but it leaves
        /// the DPI unchanged and applies the crop only when the dialog was confirmed.
        /// </summary>
        void clipinfochildwindow_Closed(object sender, EventArgs e)
        {
            ChildWindow1 childW = (ChildWindow1)sender;
            ClipRectangle cr = childW.DataContext as ClipRectangle;
            if (childW.DialogResult.Value)
            {
                double finalwidth = childW.finalwidth, finalheight = childW.finalheight;
                double width = cr.ClipWidth * 100 / GlobalConfig.CurScaleValue, height = cr.ClipHeight * 100 / GlobalConfig.CurScaleValue;

                double left = (cr.StartLeft + 10 - mLeft.ActualWidth) * 100 / GlobalConfig.CurScaleValue;
                double top = (cr.StartTop + 10 - mTop.ActualHeight) * 100 / GlobalConfig.CurScaleValue;
                viewModel.ClipPaper(left, top, width, height, finalwidth, finalheight);
            }
            aa.Children.Remove(cr);
            obcontainer.IsHitTestVisible = true;
            Footer.Visibility = Visibility.Visible;
            PropertyPanel.Visibility = Visibility.Visible;
            Header.Visibility = Visibility.Visible;
            layerPanel.Visibility = Visibility.Visible;
            exfull.Visibility = Visibility.Visible;
            viewModel.SelectedPaper.ScaleValue = usedscale;
        }
        private void ContainerItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In group-operation mode a press only records the time, so a press that turns into a
            // selection rectangle does not select this container.
            if (GlobalConfig.IsGroupOp)
            {
                _lastClickTime = DateTime.Now;
                return;
            }

            // In normal mode the container is selected on the press.
            ContainerBase cb = (sender as FrameworkElement).DataContext as ContainerBase;
            viewModel.SelectedContainer = cb;
        }

        private void ContainerItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!GlobalConfig.IsGroupOp)
            {
                return;
            }
            DateTime now = DateTime.Now;
            // A release within 150 ms of the press counts as a click and selects the container. A
            // press at t with release at t+100 selects; a release at t+200 does not. Resetting to
            // MinValue stops a later release from matching the same press.
            if ((now - _lastClickTime).TotalMilliseconds < 150)
            {
                ContainerBase cb = (sender as FrameworkElement).DataContext as ContainerBase;
                viewModel.SelectedContainer = cb;
                _lastClickTime = DateTime.MinValue;
            }
        }
        private void ContainerItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContainerBase cb = (sender as FrameworkElement).DataContext as ContainerBase;
            Point p = e.GetPosition(paper);
            // A right-click on a container passes that container and true, while
            // Border_MouseRightButtonDown passes none and false. Both send the point relative to
            // paper.
            viewModel.ShowCrossContainers(p, cb, e, true);
        }

        private void Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(paper);
            viewModel.ShowCrossContainers(p, e, false);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Shows the property panel; Button_Click_1 hides it again.
            PropertyPanel.Visibility=Visibility.Visible;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            PropertyPanel.Visibility=Visibility.Collapsed;
        }
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The page takes focus so it receives keyboard input, and the tooltips may then be
            // removed.
            this.Focus();
            unabletip();
        }
        private void unabletip()
        {
            // This runs at most once, because hasettooltip is set on the first run, and only when
            // enabletooltip is false. It then removes the tooltips from the listed toolbar buttons
            // and from every child of scalest.
            if (!enabletooltip && !hasettooltip)
            {
                hasettooltip = true;
                CreatNewButton.SetValue(ToolTipService.ToolTipProperty, null);
                openmold.SetValue(ToolTipService.ToolTipProperty, null);
                creatsnap.SetValue(ToolTipService.ToolTipProperty, null);
                clearsnap.SetValue(ToolTipService.ToolTipProperty, null);
                UndoButton.SetValue(ToolTipService.ToolTipProperty, null);
                RedoButton.SetValue(ToolTipService.ToolTipProperty, null);
                upscale.SetValue(ToolTipService.ToolTipProperty, null);
                downscale.SetValue(ToolTipService.ToolTipProperty, null);
                CopytToButton.SetValue(ToolTipService.ToolTipProperty, null);
                MoveToButton.SetValue(ToolTipService.ToolTipProperty, null);
                ConvertButton.SetValue(ToolTipService.ToolTipProperty, null);
                movetogether.SetValue(ToolTipService.ToolTipProperty, null);
                ktButton.SetValue(ToolTipService.ToolTipProperty, null);
                foreach (UIElement item in scalest.Children)
                {
                    item.SetValue(ToolTipService.ToolTipProperty, null);
                }
            }
        }
    }
}
