/*
 * Window that hosts a PenPainter editor, built from an image, from a point list or from both, and
 * closes with DialogResult true or false. Every constructor sizes the window from MoldViewModel.WW
 * and HH and focuses it once loaded. The constructor that takes points without an image is the
 * edit mode: it hides the line and fill choices and lets OK close without checking them.
 */
using Quarafen.ImageEditor;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public partial class PenPainterWindow : FloatableWindow
    {
        public PenPainterWindow(System.Windows.Media.Imaging.BitmapSource image, double imagewidth, double imageheight)
        {
            InitializeComponent();
            PenPainter pp = new PenPainter(image, imagewidth, imageheight);
            // Inserted at index 0 so it comes before the children declared in markup and is drawn
            // beneath them.
            this.LayoutRoot.Children.Insert(0, pp);
            // The window is 180 wider and 150 taller than WW and HH: with WW 800 and HH 600 it is
            // 980 × 750.
            this.Width = MoldViewModel.WW + 220 - 40;
            this.Height = MoldViewModel.HH + 200 - 50;

            this.Closed += new System.EventHandler(PainterWindow_Closed);
            this.Loaded += new RoutedEventHandler(PainterWindow_Loaded);
        }
        public PenPainterWindow(System.Windows.Media.Imaging.BitmapSource image)
        {
            InitializeComponent();
            PenPainter pp = new PenPainter(image);
            this.LayoutRoot.Children.Insert(0, pp);
            this.Width = MoldViewModel.WW + 220 - 40;
            this.Height = MoldViewModel.HH + 200 - 50;

            this.Closed += new System.EventHandler(PainterWindow_Closed);
            this.Loaded += new RoutedEventHandler(PainterWindow_Loaded);
        }
        public PenPainterWindow(List<System.Windows.Point> points, double imagewidth, double imageheight,System.Windows.Media.Imaging.BitmapSource image)
        {
            InitializeComponent();
            PenPainter pp = new PenPainter(points, imagewidth, imageheight,image);
            this.LayoutRoot.Children.Insert(0, pp);
            this.Width = MoldViewModel.WW + 220 - 40;
            this.Height = MoldViewModel.HH + 200 - 50;

            this.Closed += new System.EventHandler(PainterWindow_Closed);
            this.Loaded += new RoutedEventHandler(PainterWindow_Loaded);
        }
          public PenPainterWindow(List<System.Windows.Point> points, double imagewidth, double imageheight)
        {
            InitializeComponent();
            PenPainter pp = new PenPainter(points, imagewidth, imageheight);
            this.LayoutRoot.Children.Insert(0, pp);
            this.Width = MoldViewModel.WW + 220 - 40;
            this.Height = MoldViewModel.HH + 200 - 50;

            this.Closed += new System.EventHandler(PainterWindow_Closed);
            this.Loaded += new RoutedEventHandler(PainterWindow_Loaded);
          isedit = true;
            this.linemode.Visibility=this.fillmode.Visibility=System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Set only by the points-only constructor.
        /// </summary>
        bool isedit = false;
        void PainterWindow_Loaded(object sender, RoutedEventArgs e)
        {        
                this.Focus();
        }
        void PainterWindow_Closed(object sender, System.EventArgs e)
        {
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (isedit)
            { DialogResult = true; return; }
            // IsChecked is nullable, so only an explicit false on both boxes blocks OK; an
            // indeterminate box counts as chosen.
            if (fillmode.IsChecked==false&&linemode.IsChecked==false)
            {
                MessageBox.Show("线条和填充模式至少选择一种");
                return;
            }
            DialogResult = true;
           
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void FloatableWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the mask rectangle the same size as the window, starting at its origin.
            this.mask.Rect = new System.Windows.Rect(new System.Windows.Point(0, 0), e.NewSize);
        }
    }
}
