using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace ValriLia
{
    public partial class GradsMaskBrushControl : UserControl
    {
        /// <summary>
        /// Holds the DataContext captured in dataset; it is cleared again on Unload.
        /// </summary>
        private GradientStopValues stops;

        public GradsMaskBrushControl()
        {
         
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(GradsMaskBrushControl_Unloaded);
        }

        /// <summary>
        /// Drops the list sources, the cached stops and the dragged stop so that the control holds
        /// no references to the gradient data after it is unloaded.
        /// </summary>
        void GradsMaskBrushControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.GradsInit.ItemsSource = null;
            this.GradsInit1.ItemsSource = null;
            stops = null;
            this.drager.Content = null;
        }
         #region 滑块选择
        /// <summary>
        /// Picking an existing slider makes its stop the one being dragged. Capturing the mouse on
        /// drager keeps MouseMove events coming while the pointer leaves the slider.
        /// </summary>
        private void SliderButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.drager.Content = ((SliderButton)sender).DataContext;
            this.drager.CaptureMouse();
            draging = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            dataset();

        }
        //绑定数据源
        private void dataset()
        { 
            // Each list gets its own result from InitMaskStops, so the two preset lists do not
            // share one collection.
            this.GradsInit.ItemsSource = GradInit.InitMaskStops();
            this.GradsInit1.ItemsSource = GradInit.InitMaskStops();
            stops = this.DataContext as GradientStopValues;

            if (stops != null)
            {
                // Assumes the gradient already has at least one stop.
                this.drager.Content = stops.GradientStops[0];
            }
            else
            {
                // Without gradient data, drager is given a black placeholder stop at offset -10,
                // which lies outside the 0 to 1 range that dragging allows.
                MyStop data = new MyStop(Colors.Black, -10);

                this.drager.Content = data;
            }
        }
        #endregion

        #region 滑块拖拽
        /// <summary>
        /// Set by a press on a slider or on the background, and cleared by a mouse release or a
        /// removal. MouseMove does nothing while it is false.
        /// </summary>
        private bool draging = false;
        //鼠标点击背景添加滑块
        private void ClickArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GradientStopValues tem = this.DataContext as GradientStopValues;
            if (tem == null)
                return;
            Point p = e.GetPosition(ClickArea);
            // The offset is the share of the click area's width. Example: a click at X = 75 on a
            // 300-wide area gives a black stop at 0.25.
            double range = p.X / ClickArea.Width;
            MyStop temstop = new MyStop(Colors.Black, range);
            //每次都会新添加一个，但是如果是堆态拖啊拖放都不会有新添加的
            tem.GradientStops.Add(temstop);

            this.drager.Content = temstop;
            this.drager.CaptureMouse();
            draging = true;
        }

        //按下滑块
        private void drager_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture goes to the element that raised the event, which is the same element the
            // button-up handler releases.
            FrameworkElement temelement = sender as FrameworkElement;
            temelement.CaptureMouse();
            draging = true;
        }

        //抬起滑块
        private void drager_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!draging)
                return;
            FrameworkElement temelement = sender as FrameworkElement;
            temelement.ReleaseMouseCapture();
            draging = false;
        }


        //拖动滑块
        private void ClickArea_MouseMove(object sender, MouseEventArgs e)
        {
            //没有按下滑块开始拖动时返回
            if (!draging)
                return;

            // Positions are measured against dragCanvas, not ClickArea, so the two widths should
            // match for the offsets to line up.
            Point p = e.GetPosition(this.dragCanvas);
            MyStop temstop = (MyStop)this.drager.Content;
            double tem = p.X / this.dragCanvas.Width;

            //如果纵坐标超过按钮一定位置，并且滑块数量大于两个按钮才可以被删除
            if (p.Y > 30 && ColorSliders.Items.Count > 2)
            {
                //删除该滑块
                GradientStopValues tem1 = this.DataContext as GradientStopValues;
                tem1.GradientStops.Remove(temstop);
                this.drager.ReleaseMouseCapture();
                draging = false;
                drager.Content = tem1.GradientStops[0];
                return;
            }
            else
            {
                // Positions past either end are ignored, so the stop stays at its last valid
                // offset. Example: X = 250 on a 200-wide canvas gives 1.25, and nothing changes.
                if (tem > 1 || tem < 0)
                    return;
                temstop.Offset = tem;
            }

        }

        #endregion

        //点击列表
        private void GradsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = (ListBox)sender;
            if (list.SelectedIndex != -1)
            {
                GradientStopValues tem = this.DataContext as GradientStopValues;
                tem.GradientType = GradientBrushType.RadialGradientBrush;
                // The preset's stops are deep-cloned, so later edits to this gradient leave the
                // preset list item unchanged.
                tem.ResetStops(((MyStops)e.AddedItems[0]).MyStopList.DeepClone());
                this.drager.Content = tem.GradientStops[0];
                //每次选完了要置为-1，不这样做只能点击一次gradslist，因为点击第一个后selectedindex变为0，再次点击无法改变值
                list.SelectedIndex = -1;
            }
        }

        private void GradsList1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = (ListBox)sender;
            if (list.SelectedIndex != -1)
            {
                GradientStopValues tem = this.DataContext as GradientStopValues;
                // This list gives a linear gradient; the other two handlers set the type to
                // radial.
                tem.ResetStops(((MyStops)e.AddedItems[0]).MyStopList.DeepClone());
                tem.GradientType = GradientBrushType.LinearGradientBrush;
                this.drager.Content = tem.GradientStops[0];
                list.SelectedIndex = -1;
            }
        }

        private void GradsList_SelectionChanged1(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = (ListBox)sender;
            if (list.SelectedIndex != -1)
            {
                GradientStopValues tem = this.DataContext as GradientStopValues;
                tem.ResetStops(((MyStops)e.AddedItems[0]).MyStopList.DeepClone());
                tem.GradientType = GradientBrushType.RadialGradientBrush;
                this.drager.Content = tem.GradientStops[0];
                list.SelectedIndex = -1;
            }
        }
        //反向
        private void DirctButton_Click(object sender, RoutedEventArgs e)
        {
            // stops is null when there was no DataContext at load time or after an Unload, so it
            // is read again from DataContext here.
            if (stops == null)
                stops = this.DataContext as GradientStopValues;
            stops.ChangeDirect();
        }
    }
}
