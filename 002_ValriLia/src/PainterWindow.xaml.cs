/*
 * A window that hosts a Painter built from a bitmap and its width and height. The window is sized
 * from MoldViewModel.WW and HH. When the window closes, the Painter's unload is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Quarafen.ImageEditor;
using System.Windows.Media.Imaging;

namespace ValriLia
{
    public partial class PainterWindow : FloatableWindow
    {
        Painter imageditor;
        public PainterWindow(BitmapSource image,double imagewidth,double imageheight)
        {
            InitializeComponent();

            imageditor = new Painter(image,imagewidth,imageheight);
            // The Painter goes in at index 0 because the Closed handler finds it there by index.
            LayoutRoot.Children.Insert(0, imageditor);
            // The window is 180 px wider and 150 px taller than the model size. For example,
            // WW=800 and HH=600 give 980 by 750.
            Width = MoldViewModel.WW + 220-40;
            Height = MoldViewModel.HH + 200-50;
            this.Closed += PainterWindow_Closed;
            Loaded += PainterWindow_Loaded;

        }

        void PainterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }

       
        private void PainterWindow_Closed(object sender, EventArgs e)
        {
            (LayoutRoot.Children[0] as Painter).unload();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void FloatableWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The mask rectangle follows the window size.
            mask.Rect = new Rect(new Point(0, 0), e.NewSize);
        }
    }
}
