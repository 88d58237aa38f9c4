/*
 * Popup that edits the brush of the BrushButton it was opened from. Show works as a toggle: it
 * closes an open popup, and otherwise binds the button's DataContext and positions itself beside
 * the button, scaled by the ratio of the app width to the layout width. The popup closes when
 * focus moves outside it, unless a ResourceWindows window is open. Closing clears brushData so the
 * same button can reopen it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
namespace ValriLia
{
    public partial class BrushPopup : ToolTipWindow
    {
        BrushButton brushData;

        public BrushPopup()
        {
            InitializeComponent();
            this.LostFocus += new RoutedEventHandler(BrushPopup_LostFocus);
            this.Closed += new EventHandler(BrushPopup_Closed);
            Brushcontrol.transitem.Width = 50;
        }

        void BrushPopup_Closed(object sender, EventArgs e)
        {
            brushData = null;
        }

        void BrushPopup_LostFocus(object sender, RoutedEventArgs e)
        {

            if (ResourceWindows.IsWindowOpen())
            {
                return;
            }
            // Closes when the newly focused element has no BrushPopup ancestor, or belongs to a
            // different one.
            BrushPopup popup = Helps.FindParent<BrushPopup>(FocusManager.GetFocusedElement() as UIElement);
            if (popup != this)
            {
                this.Close();
            }
            
           

        }
        public void Show(BrushButton brushButton)
        {
            // A call while the popup is open only closes it.
            if (this.IsOpen)
            {
                this.Close();
                return;
            }
            if (brushButton != brushData)
            {
                brushData = brushButton;
                double rightw = MoldViewModel.WW+210;
                double currentw = Application.Current.Host.Content.ActualWidth;

                // Scale factor from layout to screen. For example, if WW is 360, rightw is 570;
                // with an app width of 1200 the factor is 1200/600 = 2, and it scales the vertical
                // offset and the horizontal distance from the button.
                double bili = currentw / (rightw + 30);
                this.DataContext = brushButton.DataContext;
                this.Show(rightw - Width  - 5, Canvas.GetTop(brushButton)+brushButton.Height*bili+12*bili, ((Canvas.GetLeft(brushButton)) - (rightw - Width))*bili + 15);
            }
            else
            {
                this.Close();
            }
        }
    }
}
