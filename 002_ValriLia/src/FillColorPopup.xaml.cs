/*
 * A popup for choosing a fill color, opened and toggled by FillColorButton through Show. It takes
 * the button's DataContext as its own, so the color picker edits the button's data. Clicking a
 * swatch rectangle copies that swatch's color into the picker. The popup closes itself when focus
 * moves outside it, unless a resource window is open. On close it forgets which button it belongs
 * to, so the next Show starts again from scratch.
 */
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using System;
using System.Windows.Media;
using System.Windows.Input;

namespace ValriLia
{
    public partial class FillColorPopup : ToolTipWindow
    {

        public FillColorPopup()
        {
            InitializeComponent();
           

            this.LostFocus += this.BrushWindow_LostFocus;
            this.Closed+=new EventHandler(FillColorPopup_Closed);            
        }

        private void insertImageChildWindow_Closed(object sender, EventArgs e)
        {
            if (this.IsOpen)
                this.Focus();
        }

        /// <summary>
        /// brushData must be cleared here, because Show only sets the data and position when the
        /// button differs from brushData; without this, reopening from the same button would just
        /// close.
        /// </summary>
        private void FillColorPopup_Closed(object sender, EventArgs e)
        {

            if (brushData != null)
                brushData = null;
        }

        /// <summary>
        /// Walks up the Parent chain of Child looking for Parent. When the chain ends, the null
        /// parent makes the next call throw, and that is caught as false; a non-FrameworkElement
        /// also fails the cast and returns false.
        /// </summary>
        bool IsRelated(object Child, object Parent) {
            try
            {
                FrameworkElement temChild = (FrameworkElement)Child;
                if (temChild == Parent)
                    return true;
                if (IsRelated(temChild.Parent, Parent))
                    return true;
            }
            catch {
                return false;
            }
            return false;
        }

        #region 当失去焦点时隐藏本窗口
        /// <summary>
        /// Focus moving to an element inside this popup keeps it open. FindParent searches upward
        /// from the focused element for a FillColorPopup, and any other result, including null,
        /// closes the popup.
        /// </summary>
        private void BrushWindow_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ResourceWindows.IsWindowOpen())
                return;
            FillColorPopup tem = Helps.FindParent<FillColorPopup>(FocusManager.GetFocusedElement() as UIElement);
            if (tem != this)
                this.Close();
        }
        #endregion
        private FillColorButton brushData;
        private void Rectangle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.colorPicker.SelectedColor = (((Rectangle)sender).Fill as SolidColorBrush).Color;

        }

        /// <summary>
        /// Acts as a toggle: a second call while open closes the popup. Example: with WW = 760 and
        /// Width = 200, temh = 1000, so the first argument is 795 and the third is the button's
        /// Left minus 785.
        /// </summary>
        public void Show(FillColorButton brushButton)
        {
            if (this.IsOpen)
            {
                this.Close();
                return;
            }
          
            if (brushButton != brushData)//相当于初始化数据
            {
                brushData = brushButton;
                double temh = MoldViewModel.WW + 240;
                this.DataContext = brushButton.DataContext;
                this.Show( temh - this.Width - 5,
                    Canvas.GetTop(brushButton) + brushButton.Height + 12, Canvas.GetLeft(brushButton) -(temh - this.Width) + 15);
            }
            
            else
                this.Close();
        }
    }

}
