/*
 * A floating layer list that lets the user reorder layers by dragging and recover off-paper
 * objects by double-clicking. Pressing on a row while a layer is selected and no group operation
 * is running captures the mouse and shows dragControl as a ghost. OnMouseMove moves the ghost and
 * asks MainPage.viewModel to shift the layer one step for every 30 pixels of vertical travel, and
 * releasing the button ends the drag through FinishDragLayer. The same mouse-down handler times
 * clicks, and a double-click cancels the drag and offers to bring the object back onto the visible
 * paper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValriLia
{
   public partial class LayerPanel : FloatableWindow
    {
            /// <summary>
            /// True from a successful drag start until the button is released or a double-click is
            /// detected.
            /// </summary>
            bool isDragging;
            /// <summary>
            /// Two clicks on the same row closer together than this 600 ms count as a double-click.
            /// </summary>
            TimeSpan _doubleClickMaxTime;
            DateTime _lastClick;
            /// <summary>
            /// The row Grid of the previous click; a double-click needs both clicks to come from
            /// the same row.
            /// </summary>
            object clicksender;
            public Point ptDragCtrlStart;
            Point ptMousePrevious;
            /// <summary>
            /// Anchor for the 30-pixel reorder threshold, reset after each successful layer move.
            /// </summary>
            Point itemmovefrom;
       public LayerPanel()
        {
            InitializeComponent();
            _doubleClickMaxTime = TimeSpan.FromMilliseconds(600);
        }
           
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs args)
        {
            if (isDragging)//拖动过程
            {
                this.dragControl.Visibility = Visibility.Visible;
                Point ptMouse = args.GetPosition(layerPanel);

                double pos = ptMouse.Y - itemmovefrom.Y;//位置的差别

                Canvas.SetLeft(dragControl, Canvas.GetLeft(dragControl) + ptMouse.X - ptMousePrevious.X);
                Canvas.SetTop(dragControl, Canvas.GetTop(dragControl) + ptMouse.Y - ptMousePrevious.Y);
                ptMousePrevious = ptMouse;//记录拖动对象的新位置

                // Example: anchor Y=100 and pointer at 135 give pos=35, so the layer moves one
                // step down. If MoveLayerByDrag returns true the anchor becomes 135, and another
                // 30 pixels are needed for the next step. If it returns false the anchor stays, so
                // the move is tried again on every later event.
                if (pos >= 30)//0以上或0以下会有延时，30的设计也是为了操作合理性
                {
                    if (MainPage.viewModel.MoveLayerByDrag(false))
                        this.itemmovefrom = ptMouse;
                }
                else if (pos <= -30)
                {
                    if (MainPage.viewModel.MoveLayerByDrag(true))
                        this.itemmovefrom = ptMouse;
                }
               
            }
          
            base.OnMouseMove(args);
        }


        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs args)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            this.dragControl.Visibility = Visibility.Collapsed;//最后移除灰色拖动框
            // Parking the ghost at -50,-50 keeps it off the list until the next drag places it
            // again.
            Canvas.SetLeft(dragControl, -50);
            Canvas.SetTop(dragControl, -50);
            if (isDragging)//如果是拖动过程 有两个结果
            {
                isDragging = false;
                this.ReleaseMouseCapture();//马上放鼠标
                MainPage.viewModel.FinishDragLayer();//完成拖动对应的操作

                // With no selection there is no row to restore, and the focus change below is
                // skipped as well.
                if (layerListBox.SelectedItem == null)
                    return;

                ListBoxItem lbi1 =
                    (ListBoxItem)(layerListBox.ItemContainerGenerator.
                    ContainerFromItem(layerListBox.SelectedItem));//重新设置该对象

                if (lbi1 != null)
                    lbi1.Opacity = 1;

                (((System.Windows.Application.Current.RootVisual as ContentControl).Content as System.Windows.Controls.UserControl)).Focus();//移除listbox的焦点
            }
            args.Handled = true;
        }

        private void layerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.layerListBox.SelectedItem == null)
            {
                this.bgbg.Visibility = Visibility.Visible;
            }
            else
            {
                this.bgbg.Visibility = Visibility.Collapsed;
            }
           
        }

         //鼠标左键点下时，判断是否为拖动或者双击选中事件
        private void layerPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.layerListBox.SelectedItem != null
                 && GlobalConfig.IsGroupOp==false)//非组合操作的时候支持单层图层的自由拖动,组合操作结束前停止拖动移动
            {
                try
                {
                    // If this lookup or the transform throws, for example when lbi1 is null, the
                    // catch restores the cursor and no capture or drag begins.
                    ListBoxItem lbi1 =
                        (ListBoxItem)(layerListBox
                        .ItemContainerGenerator
                        .ContainerFromItem(layerListBox.SelectedItem));

                    //将鼠标指针相对lbi1的偏移值减掉，以便于鼠标拖动时，图层相对于纸的拖动是相对位置符合当前用户鼠标的拖动
                    this.ptDragCtrlStart = lbi1.TransformToVisual(this.layerPanel).Transform(new Point(0, 0));

                    lbi1.Opacity = 1;
                    // The ghost starts exactly over the selected row, in layerPanel coordinates.
                    Canvas.SetLeft(dragControl, ptDragCtrlStart.X);
                    Canvas.SetTop(dragControl, ptDragCtrlStart.Y);

                    Point mousepos = e.GetPosition(layerPanel);
                    ptMousePrevious = mousepos;
                    this.itemmovefrom = mousepos;

                    this.CaptureMouse();
                    this.isDragging = true;
                    this.Cursor = System.Windows.Input.Cursors.None;
                }
                catch
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }

            //双击选中图层
            //双击查找图层

            TimeSpan diff = DateTime.Now - this._lastClick;
            // diff is taken before _lastClick is updated, so it measures the gap since the
            // previous click on any row.
            _lastClick = DateTime.Now;
            if (diff < this._doubleClickMaxTime && this.clicksender == sender&&GlobalConfig.IsGroupOp==false)//单击永远不触发双击事件
            {
                // A double-click undoes the drag begun by this same mouse-down.
                this.isDragging = false;
                this.ReleaseMouseCapture();
                this.Cursor = System.Windows.Input.Cursors.Arrow;

                Paper selectedPaper = (this.DataContext as MoldViewModel).SelectedPaper;
                var container = (sender as Grid).DataContext as ContainerBase; 
                // Only objects that IsCrossWithPaper reports as not intersecting the selected
                // paper are offered for recovery.
                if (Helps.IsCrossWithPaper(selectedPaper.width, selectedPaper.height, container) == false && container != null)//非纸区域对象持有者
                {
                    _doubleClickAction(selectedPaper, container);
                }
            }
            this.clicksender = sender;
        }
        //双击图层选中，选中的是真实造型，应该以真实容器的形式返回，解决没有对象属性的问题
        private void _doubleClickAction(Paper selectedPaper,ContainerBase container)
        {
            // After confirmation the container is repositioned and clamped to non-negative
            // coordinates, then after 200 ms it is reselected and made visible; Cancel changes
            // nothing.
            if (System.Windows.MessageBox.Show("找回该对象吗？", "确认",
                                            MessageBoxButton.OKCancel) ==
                                            MessageBoxResult.OK)
            {
                (this.DataContext as MoldViewModel).SelectedContainer = null;
 
 
                double windowWidth = (this.DataContext as MoldViewModel).WindowWidth;
                double windowHeight = (this.DataContext as MoldViewModel).WindowHeight;

                if (selectedPaper.ScaledWidth > windowWidth)
                {
                    // When the scaled paper is wider than the window, the object is centred in the
                    // visible window and converted to paper units. Example: ScaleValue 200, paper
                    // CanvasLeft -400, window 1000 and container width 100 give (400 + (1000 -
                    // 200) / 2) / 2 - 30 = 370.
                    container.CanvasLeft = ((-selectedPaper.CanvasLeft) + (windowWidth - container.Width * (selectedPaper.ScaleValue / 100)) / 2) / (selectedPaper.ScaleValue / 100) - 30;
                }
                else//放在正中央
                {
                    // Otherwise the object is centred on the paper: CanvasLeft 0, paper width 800
                    // and container width 100 give 350.
                    container.CanvasLeft = (-selectedPaper.CanvasLeft - container.Width / 2 + selectedPaper.Width / 2);
                }
                if (selectedPaper.ScaledHeight > windowHeight)
                {
                    container.CanvasTop = ((-selectedPaper.CanvasTop) + (windowHeight - container.Height * (selectedPaper.ScaleValue / 100)) / 2) / (selectedPaper.ScaleValue / 100) - 30;
                }
                else
                {
                    container.CanvasTop = (-selectedPaper.CanvasTop - container.Height / 2 + selectedPaper.Height / 2);
                }
                container.CanvasLeft = Math.Max(0,container.CanvasLeft);// 设置超出工程最小范围的位置
                container.CanvasTop = Math.Max(0,container.CanvasTop);// 是设置超出工程最小范围的值

                int timeout = 200;
                UIHelper.SetTimeout(timeout, () =>
                    {
                        var vm = this.DataContext as MoldViewModel;
                        vm.SelectedContainer = container;
                        container.IsVisibleInPaper = Visibility.Visible;

                    });
            }
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing a non-null selection raises SelectionChanged, which shows bgbg.
            layerListBox.SelectedItem = null;
        }

        private void FloatableWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list leaves room for the surrounding chrome: a 500-pixel window gives a
            // 460-pixel panel and a 380-pixel list.
            layerPanel.Height = e.NewSize.Height - 40;
            layerListBox.Height = e.NewSize.Height - 120;
        }
    }
}
