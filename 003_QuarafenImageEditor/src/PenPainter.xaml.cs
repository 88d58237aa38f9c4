/*
 * Hosts a pen-path editor over a background, which is either a supplied bitmap or plain white, and
 * adds a floating navigator window for panning a page larger than its viewport. Every constructor
 * except the parameterless one builds the view model and two star-sized grids from the image size,
 * then calls InitPaper to create the navigator. The navigator shows a scaled snapshot of pageRoot
 * with a draggable rectangle, showArea. Panning works two ways: dragging that rectangle, or
 * dragging the page itself while Space makes frontclick hit-testable. Both routes keep pageRoot's
 * canvas offset equal to minus showArea's offset divided by daohanscale, so the two views stay in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using Quarafen.CommonControls;
namespace Quarafen.ImageEditor
{
    public partial class PenPainter : UserControl
    {
        /// <summary>
        /// Set by every constructor except the parameterless one; BgForclick_SizeChanged takes a
        /// separate branch when it is still null.
        /// </summary>
        private PainterViewModel viewModel;
        /// <summary>
        /// Marks the visible part of the page inside the navigator. updatescaleAll sets its size to
        /// the viewport size times daohanscale, and its offset is always kept at minus pageRoot's
        /// offset times daohanscale.
        /// </summary>
        private Rectangle showArea = new Rectangle()
        {
            Name = "showArea",
            Fill = new SolidColorBrush(Colors.White),
            Opacity = 0.5,
            StrokeThickness = 1,
            Stroke = new SolidColorBrush(Colors.Blue),
        };
        /// <summary>
        /// Holds showArea and the snapshot image. It is sized to the snapshot's pixels, and those
        /// bounds are what valitadata clamps the rectangle against.
        /// </summary>
        private Canvas daohanContainer = new Canvas();
        /// <summary>
        /// Created in InitPaper, shown by updatescaleAll, and closed whenever the page fits the
        /// viewport or the control unloads.
        /// </summary>
        private FloatableWindow daohanborder;
        /// <summary>
        /// Kept from the point-list constructors until Loaded, when they are passed to the editor.
        /// </summary>
        private List<Point> points;
        private bool isclosed;

        public static bool isGettingClonePoint = false;
        /// <summary>
        /// The bitmap is sized from imagewidth and imageheight, each truncated by the int cast, but
        /// the grids are built from the image's pixel size.
        /// </summary>
        public PenPainter(BitmapSource image, double imagewidth, double imageheight)
        {
            InitializeComponent();
            baseimage.Background = new ImageBrush { ImageSource = image }; viewModel = new PainterViewModel(new WriteableBitmap((int)imagewidth, (int)imageheight), true);
            updateGrid(image.PixelWidth, image.PixelHeight);
            DataContext = viewModel;
            Unloaded += PenPainter_Unloaded;
            InitPaper();
        }
        public PenPainter()
        {
        }
        public PenPainter(BitmapSource image)
        {
            InitializeComponent();
            baseimage.Background = new ImageBrush { ImageSource = image };
            viewModel = new PainterViewModel(new WriteableBitmap(image.PixelWidth, image.PixelHeight), true);
            updateGrid(image.PixelWidth, image.PixelHeight);
            DataContext = viewModel;
            Unloaded += PenPainter_Unloaded;
            InitPaper();
        }
        /// <summary>
        /// Takes an existing path on a white background. An empty list makes Last throw before
        /// anything is stored.
        /// </summary>
        public PenPainter(List<Point> ps, double imagewidth, double imageheight)
        {
            InitializeComponent();

            baseimage.Background = 
                                   new SolidColorBrush(Colors.White);
            viewModel = new PainterViewModel(new WriteableBitmap((int)imagewidth, (int)imageheight), true);

            
            // A path whose last point equals its first, for example (10,10) … (10,10), is treated
            // as closed. The flag goes both to the pen property and to the editor in
            // PenPainter_Loaded.
            if(ps.Last().X==ps.First().X&&ps.Last().Y==ps.First().Y)
            {
                (viewModel.EditingProperty as PenProperty).IsClosed = true;
                isclosed = true;
            }
            points = ps;
            updateGrid(imagewidth, imageheight);
            DataContext = viewModel;
            Unloaded += PenPainter_Unloaded;
            // The points reach currenteditor only through PenPainter_Loaded, not during
            // construction.
            Loaded += PenPainter_Loaded;
            InitPaper();
        }
        public PenPainter(List<Point> ps, double imagewidth, double imageheight,BitmapSource image)
        {
            InitializeComponent();
            baseimage.Background = new ImageBrush { ImageSource = image };
            viewModel = new PainterViewModel(new WriteableBitmap((int)imagewidth, (int)imageheight), true);


            if (ps.Last().X == ps.First().X && ps.Last().Y == ps.First().Y)
            {
                (viewModel.EditingProperty as PenProperty).IsClosed = true;
                isclosed = true;
            }
            points = ps;
            updateGrid(imagewidth, imageheight);
            DataContext = viewModel;
            Unloaded += PenPainter_Unloaded;
            Loaded += PenPainter_Loaded;
            InitPaper();
        }
        /// <summary>
        /// A shape of several figures: the editor draws a single path, so it takes the first
        /// figure (the outline).
        /// </summary>
        public PenPainter(List<List<Point>> pss, double imagewidth, double imageheight, BitmapSource image)
            : this(pss.First(), imagewidth, imageheight, image)
        {
        }
        private void PenPainter_Loaded(object sender, RoutedEventArgs e)
        {
            // Hands over the stored points together with the closed flag found by the constructor.
            currenteditor.InitPoints(points, isclosed);
        }
        /// <summary>
        /// Builds proportional grid lines: bigGrid cells every 100 units and smallGrid cells every
        /// 25, plus one remainder track when the size is not an exact multiple. Because tracks are
        /// star-sized, the grid keeps the image's proportions at any rendered size. Example,
        /// 450×230: bigGrid gets 4 columns of 100* plus 50*, and 2 rows of 100* plus 30*. smallGrid
        /// gets 18 columns with no remainder, and 9 rows of 25* plus 5*.
        /// </summary>
        private void updateGrid(double imagewidth,double imageheight)
        {
            double unit = 100;
            
            // Despite the names, column holds the height and row holds the width; the counts and
            // remainders below follow that swap consistently.
            double column = imageheight;
            double row = imagewidth;
          
            double  smallunitnumber = 4;
            double smallunit = unit / smallunitnumber;


            int columncount = (int)(row / unit);
            int rowcount = (int)(column / unit);
            int smallcolumncount = (int)(row / smallunit);
            int smallrowcount = (int)(column / smallunit);
            double smallcolumn = column % unit;
            double smallrow = row % unit;
            double smallsmallcolumn = column % smallunit;
            double smallsmallrow = row % smallunit;
      
            for (int a = 0; a < columncount; a++)
            {
                bigGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(unit, GridUnitType.Star)
                });
                
            }
            // A remainder track is added only when non-zero, so no empty star track appears.
            if(smallrow!=0)
            {
                bigGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(smallrow, GridUnitType.Star)
                });
            }
            int u;
            for (u = 0; u < rowcount; u++)
            {
                bigGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(unit, GridUnitType.Star)
                });

            }
            if (smallcolumn != 0)
            {
                bigGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(smallcolumn, GridUnitType.Star)
                });
            }
            int a2;
            for (a2 = 0; a2 < smallcolumncount; a2++)
            {
                smallGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(smallunit, GridUnitType.Star)
                });

            }
            if (smallsmallrow != 0)
            {
                smallGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(smallsmallrow, GridUnitType.Star)
                });
            }
            int u2;
            for (u2 = 0; u2 < smallrowcount; u2++)
            {
                smallGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(smallunit, GridUnitType.Star)
                });

            }
            if (smallsmallcolumn != 0)
            {
                smallGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(smallsmallcolumn, GridUnitType.Star)
                });
            }
        }
        /// <summary>
        /// Closes the navigator so it does not stay on screen after the control leaves the tree.
        /// </summary>
        private void PenPainter_Unloaded(object sender, RoutedEventArgs e)
        {
            if(daohanborder!=null)
            daohanborder.Close();
        }
        public Geometry geometry()
        {
            return currenteditor.ggg;
        }
        /// <summary>
        /// Raising these two properties makes bindings to ScaledHeight and ScaledWidth re-read them
        /// after the editor resizes.
        /// </summary>
        private void currenteditor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            viewModel.RaisePropertyChanged("ScaledHeight");
            viewModel.RaisePropertyChanged("ScaledWidth");
        }
        private bool isshouareachanging;
        private Point currentshowpointer;
        /// <summary>
        /// Starts at 0.1 and is recomputed in updatescaleAll as 140 divided by the page's larger
        /// side.
        /// </summary>
        private double daohanscale=0.1;
        private void showArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isshouareachanging = true;
            // MouseMove is attached only for the length of the drag, and mouse capture keeps moves
            // arriving even when the pointer leaves the small rectangle.
            showArea.MouseMove += showArea_MouseMove;
            showArea.CaptureMouse();
            currentshowpointer = e.GetPosition(null);
        }
        private void showArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isshouareachanging = false;
            showArea.MouseMove -= showArea_MouseMove;
            showArea.ReleaseMouseCapture();
        }
        /// <summary>
        /// Each move adds the change since the last pointer position to the rectangle's current
        /// offset and lets valitadata clamp it. The pointer is then stored again, so the next delta
        /// is incremental rather than measured from the press.
        /// </summary>
        private void showArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isshouareachanging) return;
            Rectangle showarea = sender as Rectangle;
            double differenceVertical, differencealHorizontal, newTop, newLeft;
            differenceVertical = e.GetPosition(null).Y - currentshowpointer.Y;
            differencealHorizontal = e.GetPosition(null).X - currentshowpointer.X;
            newTop = differenceVertical+Canvas.GetTop(showarea);
            newLeft = differencealHorizontal+Canvas.GetLeft(showarea);
            valitadata(newTop, newLeft);
            currentshowpointer = e.GetPosition(null);
        }
        /// <summary>
        /// Clamps the rectangle to stay inside the navigator canvas, then scrolls the page by the
        /// inverse scale. Example: with daohanscale 0.1 and newTop 12, pageRoot's top becomes -120.
        /// </summary>
        private void valitadata(double newTop, double newLeft)
        {
            if (newTop > daohanContainer.Height - showArea.Height)
                newTop = daohanContainer.Height - showArea.Height;
            if (newTop < 0)
                newTop = 0;
            if (newLeft > daohanContainer.Width - showArea.Width)
                newLeft = daohanContainer.Width - showArea.Width;
            if (newLeft < 0)
                newLeft = 0;

            showArea.SetValue(Canvas.TopProperty, newTop);
            showArea.SetValue(Canvas.LeftProperty, newLeft);

            pageRoot.SetValue(Canvas.TopProperty, -(newTop / daohanscale));
            pageRoot.SetValue(Canvas.LeftProperty, -(newLeft / daohanscale));
        }
        private DependencyObject GetClickedItem(DependencyObject clickSource, Type itemType)
        {
            if (clickSource != null && clickSource.GetType() == itemType)
            //though ideally we should just use "is Button" logic rather than a specific type
            {
                return clickSource;
            }
            else return GetClickedItem((DependencyObject)VisualTreeHelper.GetChild(clickSource, 0), itemType);
        }
        /// <summary>
        /// Creates the navigator window without showing it; updatescaleAll opens it once the page
        /// outgrows the viewport.
        /// </summary>
        private void InitPaper()
        {
            daohanborder = new FloatableWindow()
                {
                    Width = 150,
                    Height = 165,
                    HasCloseButton = false,
                    IsResizable = false,
                    Title = "导航器",
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                };
             daohanborder.FontFamily=this.FontFamily;
            daohanContainer.Children.Add(showArea);
            showArea.MouseLeftButtonDown += showArea_MouseLeftButtonDown;
            showArea.MouseLeftButtonUp += showArea_MouseLeftButtonUp;
            showArea.Cursor = Cursors.Hand;
            daohanborder.Content = daohanContainer;
            
            // Runs the rectangle's current canvas position through valitadata so pageRoot and
            // showArea start out consistent.
            valitadata(Canvas.GetTop(showArea), Canvas.GetLeft(showArea));
        }
        #region about fit child in parent
        /// <summary>
        /// Scales childSize uniformly so it fits inside parentSize, keeping its aspect ratio, and
        /// returns the modified copy. Example: child 200×100 in parent 400×400 compares 4 with 2,
        /// so height becomes 100*400/200 = 200 and the result is 400×200. A zero child dimension
        /// yields infinite or NaN values from the division.
        /// </summary>
        public static Size FitTosize(Size childSize, Size parentSize)
        {
            if (parentSize.Height / childSize.Height > parentSize.Width / childSize.Width)
            {
                childSize.Height = childSize.Height * parentSize.Width / childSize.Width;  
                childSize.Width = parentSize.Width;
            }
            else
            {
                childSize.Width = childSize.Width * parentSize.Height / childSize.Height;
                childSize.Height = parentSize.Height;
            }
            return childSize;  
        }
        #endregion
        /// <summary>
        /// Without a view model, the viewport size becomes pageRoot's minimum size; otherwise it is
        /// pushed into the view model. Any exception here is discarded.
        /// </summary>
        public void BgForclick_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            try {
                if (viewModel == null)
                {
                    pageRoot.MinWidth = BgForclick.ActualWidth;
                    pageRoot.MinHeight = BgForclick.ActualHeight;
                }
                else
                {
                    viewModel.WindowWidth = BgForclick.ActualWidth;
                    viewModel.WindowHeight = BgForclick.ActualHeight;
                }


            }
            catch { }

        }
        /// <summary>
        /// The rectangle is first re-synced to the page offset, then scale, snapshot and rectangle
        /// size are recomputed.
        /// </summary>
        private void pageRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Updatesclacanvasleftanddtop();
            updatescaleAll();
        }
        private void Updatesclacanvasleftanddtop()
        {
           
            // A 2-pixel tolerance treats a page that is only marginally larger than the viewport
            // as fitting, in which case no navigator is needed.
            if (pageRoot.ActualWidth <= BgForclick.ActualWidth + 2 && pageRoot.ActualHeight <= BgForclick.ActualHeight + 2)
            {
                if(daohanborder!=null)
                daohanborder.Close();
                return;
            }
            else
            {
                showArea.SetValue(Canvas.TopProperty, -Canvas.GetTop(pageRoot) * daohanscale);
                showArea.SetValue(Canvas.LeftProperty, -Canvas.GetLeft(pageRoot) * daohanscale);
            }
        }
        /// <summary>
        /// Renders pageRoot through a scale transform into a bitmap that becomes the navigator
        /// background. Passing true forces the render even while the window is closed. Stretch.None
        /// draws the snapshot at its pixel size, so it lines up with showArea's scaled coordinates.
        /// </summary>
        private void catchscaleImage(bool isfobiddenupdate)
        {
            if (!isfobiddenupdate && !daohanborder.IsOpen)
            {
                return;
            }
            ScaleTransform st = new ScaleTransform();
            st.ScaleX = daohanscale;
            st.ScaleY = daohanscale;
            WriteableBitmap WBitmap = new WriteableBitmap(pageRoot, st);
            daohanContainer.Width = WBitmap.PixelWidth;
            daohanContainer.Height = WBitmap.PixelHeight;
            daohanContainer.Background = new ImageBrush{ImageSource = WBitmap, Stretch = Stretch.None };
        }
        /// <summary>
        /// When the page fits, the navigator closes and both offsets reset to zero. Otherwise the
        /// page's larger side is mapped to 140 pixels. Example: a 2000×1000 page gives daohanscale
        /// 0.07 and a 140×70 snapshot, and an 800×600 viewport gives a 56×42 rectangle.
        /// </summary>
        private void updatescaleAll()
        {
           
            if (pageRoot.ActualWidth <= BgForclick.ActualWidth + 2 && pageRoot.ActualHeight <= BgForclick.ActualHeight + 2)
            {
                if (daohanborder != null)
                    daohanborder.Close();
                pageRoot.SetValue(Canvas.TopProperty, 0.0);
                pageRoot.SetValue(Canvas.LeftProperty, 0.0);
                showArea.SetValue(Canvas.TopProperty, 0.0);
                showArea.SetValue(Canvas.LeftProperty, 0.0);
                return;
            }
            double pageMax =Math.Max( pageRoot.ActualWidth,pageRoot.ActualHeight);
              daohanscale = 140 / pageMax;
            catchscaleImage(true);
            showArea.Width = BgForclick.ActualWidth * daohanscale;
            showArea.Height = BgForclick.ActualHeight * daohanscale;
            // Places the window 50 pixels in from the control's bottom-right corner.
            daohanborder.VerticalOffset = this.ActualHeight - daohanborder.Height-50;
            daohanborder.HorizontalOffset = this.ActualWidth - daohanborder.Width-50;
            if (!daohanborder.IsOpen)
                daohanborder.Show();
        }
        /// <summary>
        /// Static, so the panning flag is shared by every PenPainter instance.
        /// </summary>
        private static bool movingPageStart;
        double minpageheight;
        double minpagewidth;
        /// <summary>
        /// The lower offset limits are viewport minus page. Example: a 2000-wide page in an
        /// 800-wide viewport allows a left offset from -1200 to 0.
        /// </summary>
        private void frontclick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            movingPageStart = true;
            minpageheight = -pageRoot.ActualHeight + BgForclick.ActualHeight;
            minpagewidth = -pageRoot.ActualWidth + BgForclick.ActualWidth;
            currentshowpointer = e.GetPosition(null);
        }
        private static bool movingPage;
        /// <summary>
        /// While panning, moves pageRoot by the pointer delta and clamps it between the limits from
        /// the press and zero. The navigator rectangle is then mirrored at the same scale.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs args)
        {
            if (movingPageStart)
            {

                double differenceVertical, differencealHorizontal, newTop, newLeft;
                differenceVertical = args.GetPosition(null).Y - currentshowpointer.Y;
                differencealHorizontal = args.GetPosition(null).X - currentshowpointer.X;
                newTop =  differenceVertical+ Canvas.GetTop(pageRoot);
                newLeft = differencealHorizontal + Canvas.GetLeft(pageRoot);
                if (newTop < minpageheight)
                    newTop = minpageheight;
                if (newTop > 0)
                    newTop = 0;
                if (newLeft < minpagewidth)
                    newLeft = minpagewidth;
                if (newLeft > 0)
                    newLeft = 0;

                pageRoot.SetValue(Canvas.TopProperty, newTop);
                pageRoot.SetValue(Canvas.LeftProperty, newLeft);

                showArea.SetValue(Canvas.TopProperty, -(newTop) * daohanscale);
                showArea.SetValue(Canvas.LeftProperty, -(newLeft) * daohanscale);
                currentshowpointer = args.GetPosition(null);
            }
        }

        /// <summary>
        /// Releasing the left button anywhere over the control ends panning.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs args)
        {
            movingPageStart = false;
            base.OnMouseLeftButtonUp(args);
        }
        /// <summary>
        /// Taking focus lets the control receive the Space key that toggles panning.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }
        /// <summary>
        /// Holding Space makes frontclick hit-testable, so a press lands there and starts panning;
        /// releasing Space in UserControl_KeyUp turns it back off. Every key is marked handled,
        /// Space or not.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                (frontclick as Border).IsHitTestVisible = true;
            }
            e.Handled = true;
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                (frontclick as Border).IsHitTestVisible = false;
            }

            e.Handled = true;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
            // Registers LayoutRoot in a static member of PainterColorGeter, so the last loaded
            // instance replaces any earlier one.
            PainterColorGeter.pickerpage = LayoutRoot;
            
            this.Focus();
        }

        /// <summary>
        /// Taking focus on hover lets Space work without a prior click.
        /// </summary>
        private void BgForclick_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Asks bindings on the selected menu's ScaleValue to refresh. An exception, including one
        /// from a null along that chain, is discarded.
        /// </summary>
        private void scalechange(object sender, MouseButtonEventArgs e)
        {
            try
            {
                viewModel.SelectedMenu.p.RaisePropertyChanged("ScaleValue");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes the navigator and drops the reference to it, detaches the handlers listed here,
        /// and clears the background brush. The instance is not meant to be reused after this.
        /// </summary>
        public void Dispose()
        {
            if (daohanborder != null)
            {
                daohanborder.Close();
                daohanborder.Background = null;
                daohanborder = null;

            }
            this.KeyUp -= UserControl_KeyUp;
            this.KeyDown -= UserControl_KeyDown;
            this.MouseLeftButtonDown -= UserControl_MouseLeftButtonDown;

            if (showArea != null)
            {
                showArea.MouseLeftButtonDown -= showArea_MouseLeftButtonDown;
                showArea.MouseLeftButtonUp -= showArea_MouseLeftButtonUp;
            }
            pageRoot.MouseEnter -= BgForclick_MouseEnter;
            pageRoot.SizeChanged -= pageRoot_SizeChanged;
            currenteditor.SizeChanged -= currenteditor_SizeChanged;
            frontclick.MouseLeftButtonDown -= frontclick_MouseLeftButtonDown;
            baseimage.Background = null;
        }
    }
}
