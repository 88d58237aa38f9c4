/*
 * Two user controls for editing content. EditObjectControl shows one container object over a
 * background image with a coarse and a fine grid. When the page (pageRoot) is larger than the
 * visible area (BgForclick), it opens a floating navigator holding a scaled snapshot and a
 * draggable view rectangle. Dragging the rectangle and space-dragging the page move each other,
 * linked by daohanscale. OK hands the object back to App after two delayed refresh notifications.
 * PainterControl wraps a Painter; on OK it trims the painting, saves it as a PNG and reports the
 * file name and trim offset to App.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using Quarafen.ImageEditor;
namespace ValriLia
{
    public partial class EditObjectControl : UserControl
    {

        public static bool isGettingClonePoint = false;
        /// <summary>
        /// Scale passed back to App when editing finishes.
        /// </summary>
        private double _scale = 1;
        private DialogViewModel viewModel;
        /// <summary>
        /// View rectangle in the navigator; its size is the visible area times daohanscale, and it
        /// is dragged within daohanContainer.
        /// </summary>
        private Rectangle showArea=new Rectangle()
        {
            Name="showArea",
            Fill = new SolidColorBrush(Colors.White),
            Opacity=0.5,
            StrokeThickness=1,
            Stroke = new SolidColorBrush(Colors.Blue)
        };
        /// <summary>
        /// Navigator canvas: the page snapshot is its background, showArea is its child, and its
        /// size equals the snapshot's pixel size.
        /// </summary>
        private Canvas daohanContainer = new Canvas();

        private FloatableWindow daohanborder;
        /// <summary>
        /// Last pointer position in root coordinates (GetPosition(null)), shared by the rectangle
        /// drag and the page pan; each move adds the delta from it, then replaces it, so movement
        /// is incremental.
        /// </summary>
        Point currentshowpointer = new Point();
        /// <summary>
        /// Navigator pixels per page pixel, recomputed in updatescaleAll as 140 divided by the
        /// page's longer side.
        /// </summary>
        double daohanscale = 0.1;

        public EditObjectControl(bool aa)
        {
        }

        /// <summary>
        /// The grid follows the image's pixel size when an image is given, otherwise the paper
        /// size; InitPaper then builds the navigator.
        /// </summary>
        public EditObjectControl(ContainerBase cb, WriteableBitmap image, double paperwidth, double paperheight, string title,double scale)
        {
            InitializeComponent();
            _scale = scale;
            viewModel = new DialogViewModel(cb, paperwidth, paperheight);
            if (image != null)
            {
                baseimage.Background = new ImageBrush()
                {
                    ImageSource = image
                };
                updateGrid(image.PixelWidth, image.PixelHeight);
            }
            else
            {
                updateGrid(paperwidth, paperheight);
            }
            this.DataContext = viewModel;
            this.Loaded += new RoutedEventHandler(PainterWindow_Loaded);
            InitPaper();
        }

        /// <summary>
        /// Splits each dimension into 400-unit cells for bigGrid and 100-unit cells for smallGrid,
        /// with any remainder as one last smaller cell; star sizing keeps these proportions at any
        /// actual size. Example: width 1000 gives big columns 400, 400, 200 and ten small columns
        /// of 100 with no remainder. Definitions are appended, not replaced.
        /// </summary>
        private void updateGrid(double imagewidth, double imageheight)
        {
            double rate = 400;
            double imageheight1 = (double)imageheight;
            double imagewidth1 = (double)imagewidth;
            double magicnum = 4f;
            double smallsize = rate / magicnum;
            int bigconnumcount = (int)(imagewidth1 / rate);
            int bigrownumcount = (int)(imageheight1 / rate);
            int smallconnumcount = (int)(imagewidth1 / smallsize);
            int smallrownumcount = (int)(imageheight1 / smallsize);
            double modHeight = imageheight1 % rate;
            double modWidth = imagewidth1 % rate;
            double smallmodHeight = imageheight1 % smallsize;
            double smallmodWidth = imagewidth1 % smallsize;
            for (int i = 0; i < bigconnumcount; i++)
            {
                bigGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(rate, GridUnitType.Star)
                });
            }
            // A remainder column is added only when the width is not an exact multiple, so no
            // zero-width star column appears.
            if (modWidth != 0)
            {
                bigGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(modWidth, GridUnitType.Star)
                });
            }
            for (int i = 0; i < bigrownumcount; i++)
            {
                bigGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(rate, GridUnitType.Star)
                });
            }

            if (modHeight != 0)
            {
                bigGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(modHeight, GridUnitType.Star)
                });
            }
            for (int i = 0; i < smallconnumcount; i++)
            {
                smallGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(smallsize, GridUnitType.Star)
                });
            }
            if (smallmodWidth != 0)
            {
                smallGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(smallmodWidth, GridUnitType.Star)
                });
            }
            for (int i = 0; i < smallrownumcount; i++)
            {
                smallGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(smallsize, GridUnitType.Star)
                });
            }
            if (smallmodHeight != 0)
            {
                smallGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(smallmodHeight, GridUnitType.Star)
                });
            }
          
        }

        /// <summary>
        /// Captures the mouse so moves keep arriving outside the rectangle, and subscribes
        /// MouseMove only for the duration of the drag.
        /// </summary>
        private void showArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isshouareachanging = true;
            showArea.MouseMove += new MouseEventHandler(showArea_MouseMove);
            showArea.CaptureMouse();
            currentshowpointer = e.GetPosition(null);
        }

        private void showArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isshouareachanging = false;
           
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added on press.
            showArea.MouseMove -= new MouseEventHandler(showArea_MouseMove);
            showArea.ReleaseMouseCapture();
        }
        bool isshouareachanging = false;
        /// <summary>
        /// Adds the pointer delta to the rectangle's Canvas position and lets valitadata clamp it
        /// and move the page to match.
        /// </summary>
        private void showArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isshouareachanging)
            {
                return;
            }
            Rectangle showArea1 = (Rectangle)sender;
            
            double deltaY, deltaX, newTop, newLeft;
            deltaY = e.GetPosition(null).Y - currentshowpointer.Y;
            deltaX = e.GetPosition(null).X - currentshowpointer.X;
            newTop = deltaY + Canvas.GetTop(showArea1);
            newLeft = deltaX + Canvas.GetLeft(showArea1);
                valitadata(newTop,newLeft);
            currentshowpointer = e.GetPosition(null);
        }

        /// <summary>
        /// Clamps the rectangle to 0 through container size minus rectangle size on each axis, then
        /// moves the page by the opposite scaled offset, the inverse of the mapping in OnMouseMove.
        /// Example: daohanscale 0.05 and rectangle left 10 give page left -200. If the rectangle is
        /// larger than the container, the later lower-bound check wins and the value becomes 0.
        /// </summary>
        private void valitadata(double newTop, double newLeft)
        {
            var container = showArea;
            var daohan = daohanContainer;
            if (newTop > daohan.Height - container.Height)
            {
                newTop = daohan.Height - container.Height;
            }
            if (newTop < 0)
            {
                newTop = 0;
            }
            if (newLeft > daohan.Width - container.Width)
            {
                newLeft = daohan.Width - container.Width;
            }
            if (newLeft < 0)
            {
                newLeft = 0;
            }
            container.SetValue(Canvas.TopProperty, newTop);
            container.SetValue(Canvas.LeftProperty, newLeft);
            pageRoot.SetValue(Canvas.TopProperty, -newTop / daohanscale);
            pageRoot.SetValue(Canvas.LeftProperty, -newLeft / daohanscale);
        }

        /// <summary>
        /// Follows only the first-child chain of the visual tree and returns the first element
        /// whose exact runtime type equals itemType; subclasses do not match. Returns null for null
        /// input or when a leaf is reached.
        /// </summary>
        private DependencyObject GetClickedItem(DependencyObject clickSource, Type itemType)
        {
            if (clickSource == null)
            {
                return null;
            }

            if (clickSource.GetType() == itemType)
            {
                return clickSource;
            }

            if (VisualTreeHelper.GetChildrenCount(clickSource) == 0)
            {
                return null;
            }

            return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 0), itemType);
        }

        /// <summary>
        /// Builds the fixed 150x165 navigator window with no close button and no resizing, and
        /// wires the rectangle's press and release handlers. The window is not shown here;
        /// updatescaleAll opens it once the page overflows.
        /// </summary>
        private void InitPaper()
        {
            double width = viewModel.WindowWidth, height = viewModel.WindowHeight;
            daohanborder = new FloatableWindow()
            {
                Width = 150,
                Height = 165,
                HasCloseButton = false,
                IsResizable = false,
                Title = "导航器",
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top
            };
            this.daohanborder.FontFamily = FontFamily;
            daohanContainer.Children.Add(showArea);
            showArea.MouseLeftButtonDown += new MouseButtonEventHandler(showArea_MouseLeftButtonDown);
            showArea.MouseLeftButtonUp += new MouseButtonEventHandler(showArea_MouseLeftButtonUp);
            showArea.Cursor = Cursors.Hand;
            daohanborder.Content=daohanContainer;
            
            valitadata(Canvas.GetTop(showArea), Canvas.GetLeft(showArea));
        }
        /// <summary>
        /// Scales childSize to fit inside parentSize while keeping its aspect ratio, matching the
        /// axis with the smaller ratio. Example: child 200x100 into 400x400 has a height ratio of 4
        /// and a width ratio of 2, so the result is 400x200. Height is computed before Width is
        /// overwritten because it uses the old width.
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

        private bool isedit = false;
        static bool movingPage = false;

        /// <summary>
        /// Without a view model, the visible area becomes the page's minimum size; otherwise the
        /// visible size is pushed into the view model's window size. Exceptions are swallowed.
        /// </summary>
        public void BgForclick_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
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
            catch
            { }
        }

        /// <summary>
        /// First repositions the rectangle from the current page offset, then rebuilds the scale,
        /// snapshot and navigator.
        /// </summary>
        private void pageRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Updatesclacanvasleftanddtop();
            updatescaleAll();
        }

        private void Updatesclacanvasleftanddtop()
        {
            // A 2-pixel tolerance counts a page that nearly fits as fitting, and in that case no
            // navigator is needed.
            if (pageRoot.ActualWidth <= BgForclick.ActualWidth+2 &&
                           pageRoot.ActualHeight <= BgForclick.ActualHeight+2)
            {
                if (daohanborder != null)
                {
                    daohanborder.Close();
                }
                
                return;
            }

                // Rectangle position is minus the page offset times daohanscale; daohanscale here
                // is still the value from before updatescaleAll recomputes it.
                showArea.SetValue(Canvas.TopProperty, -Canvas.GetTop(pageRoot) * daohanscale);
                showArea.SetValue(Canvas.LeftProperty, -Canvas.GetLeft(pageRoot) * daohanscale);
            
            
        }

        /// <summary>
        /// Renders pageRoot scaled by daohanscale into a bitmap and uses it unstretched as the
        /// container background, so container coordinates line up with rectangle coordinates. Does
        /// nothing when the navigator is closed, unless the caller forces it.
        /// </summary>
        private void catchscaleImage(bool isfobiddenupdate)
        {
            if (!isfobiddenupdate && !daohanborder.IsOpen)
            {
                return;
            }
            
            var scalea = new ScaleTransform()
            {
                ScaleX = daohanscale,
                ScaleY = daohanscale
            };
            WriteableBitmap image = new WriteableBitmap(pageRoot,scalea);
            daohanContainer.Width = image.PixelWidth;
            daohanContainer.Height = image.PixelHeight;
            daohanContainer.Background = new ImageBrush()
            {
                ImageSource = image,
                Stretch= System.Windows.Media.Stretch.None,
            };           
        }

        private void updatescaleAll()
        {
           
            if (pageRoot.ActualWidth <= BgForclick.ActualWidth + 2 &&
                          pageRoot.ActualHeight <= BgForclick.ActualHeight + 2)
            {
                if (daohanborder != null)
                {
                    daohanborder.Close();
                }
                // When the page fits, both the page and the rectangle reset to the origin.
                pageRoot.SetValue(Canvas.TopProperty, 0.0d);
                pageRoot.SetValue(Canvas.LeftProperty, 0.0d);
                showArea.SetValue(Canvas.TopProperty, 0.0d);
                showArea.SetValue(Canvas.LeftProperty, 0.0d);
                return;
            }
            
            // Example: a 1400x700 page gives maxstep 1400 and daohanscale 0.1, so the snapshot's
            // longer side is 140 px and fits the 150-wide window.
            var maxstep = Math.Max(pageRoot.ActualWidth, pageRoot.ActualHeight);
            daohanscale =  140/maxstep;

            catchscaleImage(true);

            showArea.Width = BgForclick.ActualWidth * daohanscale;
            showArea.Height = BgForclick.ActualHeight * daohanscale;
            // Places the navigator near the control's bottom-right corner, 100 px above the bottom
            // edge and 50 px in from the right edge.
            daohanborder.VerticalOffset = this.ActualHeight - daohanborder.Height-100;
            daohanborder.HorizontalOffset = this.ActualWidth - daohanborder.Width-50;
            if (!daohanborder.IsOpen)
            {
                daohanborder.Show();
            }
        }

        static bool movingPageStart = false;
      
        
        /// <summary>
        /// Starts a page pan; frontclick is hit-testable only while Space is held. The minimum
        /// offsets let the page move until its far edge meets the visible area; example: page width
        /// 1400 and view width 1000 give -400.
        /// </summary>
        private void frontclick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            movingPageStart = true;
            minpageheight = -pageRoot.ActualHeight + BgForclick.ActualHeight;
            minpagewidth = -pageRoot.ActualWidth + BgForclick.ActualWidth;
            currentshowpointer = e.GetPosition(null);
            
        }
        double minpageheight;
        double minpagewidth;
        /// <summary>
        /// While panning, the new page offset is clamped into [minimum, 0] on each axis, applied,
        /// and mirrored onto the navigator rectangle.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs args)
        {
            if (movingPageStart)
            {
                double deltaY, deltaX, newTop, newLeft;
                deltaY = args.GetPosition(null).Y - currentshowpointer.Y;
                deltaX = args.GetPosition(null).X - currentshowpointer.X;
                newTop = deltaY + Canvas.GetTop(pageRoot);
                newLeft = deltaX + Canvas.GetLeft(pageRoot);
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
                var container = showArea;

                container.SetValue(Canvas.TopProperty, -newTop * daohanscale);
                container.SetValue(Canvas.LeftProperty, -newLeft * daohanscale);
                currentshowpointer = args.GetPosition(null);
            }
        }

        /// <summary>
        /// Handled on the whole control, so releasing anywhere over it ends the pan.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs args)
        {
            movingPageStart = false;
            base.OnMouseLeftButtonUp(args);
        }
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Holding Space makes frontclick catch clicks so they start panning; every key is marked
        /// handled, so none bubbles further.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                this.frontclick.IsHitTestVisible = true;
            }
            e.Handled = true;
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                this.frontclick.IsHitTestVisible = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Registers LayoutRoot as the color picker's page; Dispose clears this reference.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Quarafen.CommonControls.PainterColorGeter.pickerpage = this.LayoutRoot;
            this.Focus();
        }

        private void BgForclick_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Focus();
        }

        private void PainterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Raises "UndateAndReInit", waits 1.5 s, saves position and size, raises it again, then
        /// waits another 1.5 s before finishing. Path text gets its saved left and top back. Other
        /// objects shift so the bottom-right corner stays put; example: left 100, width 50 and new
        /// width 80 give left 70.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.EditingProperty.RaisePropertyChanged("UndateAndReInit");
            Action a = () =>
            {
                var left = viewModel.EditingProperty.CanvasLeft;
                var top = viewModel.EditingProperty.CanvasTop;
                var width = viewModel.EditingProperty.Width;
                var height = viewModel.EditingProperty.Height;
                viewModel.EditingProperty.RaisePropertyChanged("UndateAndReInit");
                Action aa = () =>
                    {
                        if (viewModel.EditingProperty is PathTextContainer)
                        {
                            viewModel.EditingProperty.CanvasLeft = left;
                            viewModel.EditingProperty.CanvasTop = top;
                            App.FinishEditTextPath(true,viewModel.EditingProperty,_scale);
                        }
                        else
                        {
                            var newwidth = viewModel.EditingProperty.Width;
                            var newHeight = viewModel.EditingProperty.Height;
                            viewModel.EditingProperty.CanvasLeft =left + width- newwidth;
                            viewModel.EditingProperty.CanvasTop =top + height - newHeight;
                            App.FinishEditTextPath(true, viewModel.EditingProperty, _scale);
                        }
                    };
                UIHelper.SetTimeout(1500, aa);
            };
            UIHelper.SetTimeout(1500, a);
            
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Reports a cancelled edit with no object and scale 1.
            App.FinishEditTextPath(false, null,1);
        }

        /// <summary>
        /// Asks the edited object to raise ScaleValue; a missing view model or object is ignored by
        /// the empty catch.
        /// </summary>
        private void scalechange(object sender, MouseButtonEventArgs e)
        {
            try
            {
                viewModel.EditingProperty.RaisePropertyChanged("ScaleValue");
            }
            catch
            { }
        }

        /// <summary>
        /// Closes the navigator, detaches the rectangle and control handlers, and clears the
        /// color-picker page and the background image.
        /// </summary>
        public void Dispose()
        {
            if (daohanborder != null)
            {
                daohanborder.Close();
                daohanborder.Background = null;
                daohanborder = null;
            }
            this.KeyUp -= new KeyEventHandler(UserControl_KeyUp);
            this.KeyDown -= new KeyEventHandler(UserControl_KeyDown);
            this.MouseLeftButtonDown -= new MouseButtonEventHandler(UserControl_MouseLeftButtonDown);
            if (showArea != null)
            {
                showArea.MouseLeftButtonDown -= new MouseButtonEventHandler(showArea_MouseLeftButtonDown);
                showArea.MouseLeftButtonUp -= new MouseButtonEventHandler(showArea_MouseLeftButtonUp);
            }
            this.pageRoot.MouseEnter -= new System.Windows.Input.MouseEventHandler(BgForclick_MouseEnter);
            this.pageRoot.SizeChanged -= new System.Windows.SizeChangedEventHandler(pageRoot_SizeChanged);
            frontclick.MouseLeftButtonDown -= new MouseButtonEventHandler(frontclick_MouseLeftButtonDown);
            Quarafen.CommonControls.PainterColorGeter.pickerpage = null;
            baseimage.Background = null;
                new EditObjectControl(true);
        }
        ~EditObjectControl()
        {
            Console.Write("aa");
        }
    }

    public partial class PainterControl : UserControl
    {
        /// <summary>
        /// The Painter is inserted at index 0 of LayoutRoot, and OK and Dispose find it at that
        /// index, so that position must hold.
        /// </summary>
        private Quarafen.ImageEditor.Painter imageditor;
        private double _scale=1;
        public PainterControl(BitmapSource image,double scale)
        {
            InitializeComponent();
            _scale = scale;
            
            // The Painter is sized to the image's pixel dimensions.
            imageditor = new Painter(image, image.PixelWidth, image.PixelHeight);
            LayoutRoot.Children.Insert(0,imageditor);
            this.Loaded += new RoutedEventHandler(PainterControl_Loaded);
        }

        public PainterControl()
        {
            new Painter();
        }
        public void Dispose()
        {
            var image = this.LayoutRoot.Children[0] as Painter;
            image.Dispose();
            new PaintControl();
           
        }
        private void PainterControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Captures the painting, trims it (the trim offset is returned through the ref point),
        /// saves it under a new GUID .png name in the "image" store, and passes the name, offset
        /// and scale to App. Any failure is swallowed and App is not told.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var painterimage = this.LayoutRoot.Children[0] as Painter;
                var finalimage = painterimage.Catch();
                Point cuttingpoint = new Point();
                var cuttedimage = Helps.TrimImage(finalimage, ref cuttingpoint);
               string aa=System.Guid.NewGuid()+".png";
                             LoadUtils.SaveICOToStore(cuttedimage, aa,"image");
               App.FinishPaint(true, aa, cuttingpoint.X, cuttingpoint.Y, _scale);
             }
            catch
            {
                
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Reports cancellation with no file and a zero offset, keeping the scale.
            App.FinishPaint(false,null,0, 0,_scale);
        }
    }
}
