/*
 * A path-drawing panel that puts a PenPainter, built from an image, from existing points or from a
 * bare size, at the front of LayoutRoot; later code always finds it through Children.First().
 * Constructors that receive existing points set isedit, which makes OK finish the path right away.
 * A new drawing first asks through FillConfirmWindow whether the path becomes a line or a fill.
 * Both routes pass the drawn geometry and _scale to App.FinishEditPath. Cancel reports failure
 * instead. Every finishing route ends with Dispose.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Linq;

namespace ValriLia
{
    public partial class PenPainterControl : UserControl
    {
        /// <summary>
        /// The scale passed to App.FinishEditPath; it stays 1.0 for constructors that take no
        /// scale.
        /// </summary>
        private double _scale = 1.0;
        /// <summary>
        /// True when an existing path is being edited; OK then skips the line/fill confirmation.
        /// </summary>
        private bool isedit = false;
        public PenPainterControl(BitmapSource image,double imagewidth, double imageheight)
        {
            InitializeComponent();
            Quarafen.ImageEditor.PenPainter ink = new Quarafen.ImageEditor.PenPainter(image, imagewidth, imageheight);
            // Inserted at index 0 so that Children.First() returns the painter in OK, in
            // fcw_Closed and in Dispose.
            LayoutRoot.Children.Insert(0, ink);
            this.Loaded += new RoutedEventHandler(PainterControl_Loaded);
        }

        public PenPainterControl(BitmapSource image, List<List<Point>> cs, double scale)
        {
            InitializeComponent();

            _scale = scale;

            isedit = true;

            Quarafen.ImageEditor.PenPainter ink = new Quarafen.ImageEditor.PenPainter(cs, image.PixelWidth, image.PixelHeight, image);
            LayoutRoot.Children.Insert(0, ink);
            this.Loaded += new RoutedEventHandler(PainterControl_Loaded);
        }
        public PenPainterControl(BitmapSource image,List<Point> points,double scale)
        {
            InitializeComponent();
           
            _scale = scale;

            if (points == null)
            {
                Quarafen.ImageEditor.PenPainter ink = new Quarafen.ImageEditor.PenPainter(image);
                LayoutRoot.Children.Insert(0, ink);
            }
            else
            {
                isedit = true;
                Quarafen.ImageEditor.PenPainter ink = new Quarafen.ImageEditor.PenPainter(points, image.PixelWidth, image.PixelHeight, image);
                LayoutRoot.Children.Insert(0, ink);
            }
            this.Loaded += new RoutedEventHandler(PainterControl_Loaded);
        }


        public PenPainterControl(List<Point> points, double imagewidth, double imageheight, BitmapSource image)
        {
            InitializeComponent();

            isedit = true;

            Quarafen.ImageEditor.PenPainter pp = new Quarafen.ImageEditor.PenPainter(points, imagewidth, imageheight, image);
            LayoutRoot.Children.Insert(0, pp);
            // Sized from the view model. Example: with WW = 800 and HH = 600 the control is 980 by
            // 750.
            this.Width = MoldViewModel.WW + 220 - 40;
            this.Height = MoldViewModel.HH + 200 - 50;
            this.Loaded += new RoutedEventHandler(PainterControl_Loaded);
        }

        public PenPainterControl(bool clear)
        {
            Quarafen.ImageEditor.PenPainter pp = new Quarafen.ImageEditor.PenPainter();
        }
        public PenPainterControl(List<Point> points, double imagewidth, double imageheight)
        {
            InitializeComponent();

            Quarafen.ImageEditor.PenPainter ink = new Quarafen.ImageEditor.PenPainter(points, imagewidth, imageheight);
            LayoutRoot.Children.Insert(0, ink);
            this.Loaded += new RoutedEventHandler(PainterControl_Loaded);

            isedit = true;
        }

        void PainterControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes focus once loaded so that keyboard input reaches the painter.
            this.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Geometry geo = (LayoutRoot.Children.First() as Quarafen.ImageEditor.PenPainter).geometry();
            double w = geo.Bounds.Width;
            // A bounds width of zero, as with no points, a single point, or points all sharing one
            // X, stops the add and shows a message.
            if (w == 0)
            {
                MessageBox.Show("没有任何点或只有一个点！添加失败。");
                return;
            }


            if (!isedit)
            {
                FillConfirmWindow fcw = new FillConfirmWindow();
                fcw.Closed += new EventHandler(fcw_Closed);
                fcw.Show();
            }
            else
            {
                // The control is disposed whether or not FinishEditPath succeeds; an "Out Of
                // Memory" text in the error is replaced by the Chinese message before it is shown.
                try
                {
                    App.FinishEditPath(true, geo, this._scale, false, false);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message.Replace("Out Of Memory","内存不足"));
                }
                finally
                {
                    this.Dispose();
                }
             
            }
        }


        void fcw_Closed(object sender, EventArgs e)
        {
            FillConfirmWindow fcw = sender as FillConfirmWindow;
            // Removal works with a new delegate because delegates compare equal by target and
            // method.
            fcw.Closed -= new EventHandler(fcw_Closed);
            Geometry geo;
            // Only an accepted dialog finishes and disposes; otherwise the control stays open for
            // more drawing.
            if (fcw.DialogResult== true)
            {
                try
                {
                    geo = (LayoutRoot.Children.First() as Quarafen.ImageEditor.PenPainter).geometry();

                    App.FinishEditPath(true, geo, this._scale, fcw.linemode.IsChecked.Value, fcw.fillmode.IsChecked.Value);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message.Replace("Out Of Memory","内存不足"));
                }
                finally
                {
                    this.Dispose();
                }
             
            }
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Reports a cancelled edit with no geometry and the default scale before tearing down.
            App.FinishEditPath(false, null, 1.0, false, false);
            this.Dispose();
        }

        /// <summary>
        /// Disposes the painter and empties LayoutRoot. It needs LayoutRoot to still have a child,
        /// because First() throws on an empty collection.
        /// </summary>
        public void Dispose() {
            Quarafen.ImageEditor.PenPainter pp = LayoutRoot.Children.First() as Quarafen.ImageEditor.PenPainter;
            if (pp != null) {
                pp.Dispose();            
            }

            LayoutRoot.Children.Clear();
            Quarafen.ImageEditor.PenPainter temp = new Quarafen.ImageEditor.PenPainter();
        }
        ~PenPainterControl()
        { Console.Write(""); }
    }
}
