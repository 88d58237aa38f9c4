/*
 * A dialog that samples one pixel from the shared pickerpage grid where the user clicks, shows its
 * colour and enables OK. pickerpage must be set before construction, because the constructor finds
 * the "frontclick" Border on it and makes it hit-testable to catch clicks; closing makes it
 * hit-test invisible and unhooks the handler. The static IsColorpicker marks a dialog as open.
 * dialogresult tells whoever handles Closed whether OK was pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Quarafen.CommonControls
{
    public partial class PainterColorGeter : ToolTipWindow
    {
       public static bool IsColorpicker = false;
       public bool dialogresult = false;
       Border hitmask;
       public static Grid pickerpage;
        public PainterColorGeter()
        {
            InitializeComponent();
            IsColorpicker = true;
            hitmask =  pickerpage.FindName("frontclick") as Border;
            hitmask.IsHitTestVisible = true;
            hitmask.MouseLeftButtonDown += new MouseButtonEventHandler(mainpage_MouseLeftButtonDown);
            this.Closed += new EventHandler(ColorGeter_Closed);
        }

        void ColorGeter_Closed(object sender, EventArgs e)
        {
            hitmask.IsHitTestVisible = false;
            IsColorpicker = false;
            hitmask.MouseLeftButtonDown -= mainpage_MouseLeftButtonDown;
        }

        /// <summary>
        /// Bits 16–23 become red, 8–15 green and 0–7 blue, with alpha forced to 255; 0x00FF8000
        /// gives (255, 128, 0).
        /// </summary>
        public Color GetColorFromPixel(int destPixel)
        {
            var red = (byte)(destPixel >> 16 & 0xFF);
            var green = (byte)(destPixel >> 8 & 0xFF);
            var blue = (byte)(destPixel & 0xFF);
            Color destColor = Color.FromArgb(255, red, green, blue);
            return destColor;
        }

        void mainpage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(pickerpage);
            // Renders the grid into a bitmap whose Pixels are stored row by row, so with
            // PixelWidth 800 the point (10, 3) reads index 800 * 3 + 10 = 2410.
            WriteableBitmap wb = new WriteableBitmap(pickerpage, null);

            Color color = GetColorFromPixel(wb.Pixels[wb.PixelWidth * (int)pt.Y + (int)pt.X]);

            this.RGBValue.Text = color.ToString();
            SelectedColorView.Fill = new SolidColorBrush(color);
            OKButton.IsEnabled = true;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // dialogresult is set before Close so the Closed handlers see it.
            this.dialogresult = false;
            this.Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.dialogresult = true;
            this.Close();
        }
    }
}
