/*
 * Shows the GIF preview in a floating window: the constructor wraps the frames, paper size,
 * background and transparency flag in a GifViewModel bound to the preview control, and the two
 * buttons set DialogResult to true or false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValriLia.Gif
{
    public partial class GifPreviewDialog : FloatableWindow
    {
        public GifPreviewDialog(int width, int height, List<GifFrame> gifFrames,Color background,bool hastrans)
        {
            InitializeComponent();
            preview.DataContext = new GifViewModel(width, height, gifFrames,background,hastrans);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
