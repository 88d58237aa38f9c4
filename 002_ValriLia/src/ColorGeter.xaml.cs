/*
 * Lets the user pick a color by clicking anywhere on the application's root visual. A snapshot
 * bitmap of the root is taken on open and retaken on resize, and the "dialogGrid" panel is shown
 * at zero opacity over the page to catch clicks. Each click reads the snapshot pixel under the
 * pointer, shows that color and enables OK. Closing removes the handlers, hides the panel, clears
 * the static flag and restores hit testing on the brush dialog, while dialogresult records whether
 * OK or Close ended the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace ValriLia
{
    public partial class ColorGeter : ToolTipWindow
    {
        /// <summary>
        /// Static flag, set in the constructor and cleared when the window closes.
        /// </summary>
        public static bool IsColorpicker;
        public bool dialogresult;
        
        WriteableBitmap image;
        Panel hitmask;
        public ColorGeter()
        {
            InitializeComponent();
            ContentControl rootVisual = Application.Current.RootVisual as ContentControl;
            UserControl rootVisualContent = rootVisual.Content as UserControl;
            // The bitmap is a one-time snapshot, so clicks read colors as they looked at opening
            // or at the last resize.
            image = new WriteableBitmap(rootVisual, null);
            if (BrushButton.BrushDialog != null)
                BrushButton.BrushDialog.IsHitTestVisible = false;
            IsColorpicker = true;
            rootVisual.SizeChanged += mainpage_SizeChanged;
            hitmask = rootVisualContent.FindName("dialogGrid") as Panel;
            hitmask.Opacity = 0;
            hitmask.Visibility = System.Windows.Visibility.Visible;
            hitmask.Opacity = 0;
            hitmask.MouseLeftButtonDown += mainpage_MouseLeftButtonDown;
            Closed += ColorGeter_Closed;
        }
        void mainpage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            image = new WriteableBitmap(sender as ContentControl, null);
        }
        void ColorGeter_Closed(object sender, EventArgs e)
        {
            // Unhooking the root's SizeChanged stops resizes after closing from rebuilding a
            // bitmap for this window.
            Closed -= ColorGeter_Closed;
            hitmask.MouseLeftButtonDown -= mainpage_MouseLeftButtonDown;
            ContentControl rootVisual = Application.Current.RootVisual as ContentControl;
            rootVisual.SizeChanged -= mainpage_SizeChanged;
            hitmask.Visibility = System.Windows.Visibility.Collapsed;
            hitmask.Opacity = 1;

            IsColorpicker = false;
            image = null;
            if (BrushButton.BrushDialog != null)
                BrushButton.BrushDialog.IsHitTestVisible = true;
        }
        public Color GetColorFromPixel(int destPixel)
        {
            // Alpha is dropped and forced to 255: for example 0x00FF8040 gives r=255, g=128, b=64.
            byte r = (byte)((destPixel >> 16) & 0xff);
            byte g = (byte)((destPixel >> 8) & 0xff);
            byte b = (byte)((destPixel) & 0xff);
            return Color.FromArgb(255, r, g, b);
        }
        void mainpage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point mouseposition = e.GetPosition(null);
            // Row-major index into the snapshot, with the position taken relative to the root
            // visual.
            var pixel = image.Pixels[(image.PixelWidth) * (int)mouseposition.Y + (int)mouseposition.X];
            pixel.ToString();
            var selectedcolor = GetColorFromPixel(pixel);
            RGBValue.Text = selectedcolor.ToString();
            SelectedColorView.Fill = new SolidColorBrush(selectedcolor);

            OKButton.IsEnabled = true;
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            dialogresult = false;
            this.Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            dialogresult = true;
            this.Close();
        }
    }
}
