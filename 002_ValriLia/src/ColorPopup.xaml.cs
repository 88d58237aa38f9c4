/*
 * Provides a color-picking popup that ColorButtons open and close. Show toggles it: an open popup
 * closes, while a new button is stored in brushData, lends its DataContext and sets the popup's
 * position from its Canvas coordinates. Losing focus closes the popup unless a resource window is
 * open or the newly focused element belongs to this popup. Closing clears brushData so the same
 * button can open the popup again. Clicking a color swatch copies its fill color into colorPicker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ValriLia
{
    public partial class ColorPopup : ToolTipWindow
    {
        public ColorPopup()
        {
            InitializeComponent();
            LostFocus += new RoutedEventHandler(BrushWindow_LostFocus);
            Closed += new EventHandler(ColorPopup_Closed);

        }

        private void insertImageChildWindow_Closed(object sender, EventArgs e)
        {
            if (this.IsOpen)
            {
                this.Focus();
            }
        }


        void ColorPopup_Closed(object sender, EventArgs e)
        {
            if (brushData != null)
            {
                brushData = null;
            }
        }

        bool IsRelated(object Child, object Parent)
        {
            try
            {
                FrameworkElement Element = (FrameworkElement)Child;
                if (Element == Parent)
                {
                    return true;
                }
                else if (IsRelated(Element.Parent, Parent))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        void BrushWindow_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ResourceWindows.IsWindowOpen())
            {
                return;
            }
            // The popup closes unless Helps.FindParent returns this popup for the newly focused
            // element.
            var p = Helps.FindParent<ColorPopup>(FocusManager.GetFocusedElement() as UIElement);
            if (p != this)
            {
                this.Close();
            }
        }

        private ColorButton brushData;
        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The swatch's Fill is read as a SolidColorBrush, and its Color becomes the picker's
            // selection.
            colorPicker.SelectedColor = ((sender as Rectangle).Fill as SolidColorBrush).Color;
        }

        public void Show(ColorButton brushButton)
        {
            if (this.IsOpen)
            {
                this.Close();
                return;
            }
            // A different button takes over the popup. The else branch closes the popup when it is
            // shut but still holds the same button.
            if (brushButton != brushData)
            {
                brushData = brushButton;
                double cw = MoldViewModel.WW + 240;
                this.DataContext = brushButton.DataContext;
                this.Show(cw - this.Width - 5, Canvas.GetTop(brushButton) + brushButton.Height + 12, Canvas.GetLeft(brushButton) - (cw - this.Width) + 15);
            }
            else
            {
                this.Close();
            }
        }
    }
}
