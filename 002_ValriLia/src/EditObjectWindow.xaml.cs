/*
 * Shows an image or blank paper page (pageRoot) inside a smaller viewport (BgForclick), with two
 * grid overlays sized to it and a floating navigator that appears only when the page is larger
 * than the viewport. The navigator holds a shrunken snapshot of the page and a rectangle
 * (showArea) marking the visible part. Dragging that rectangle pans the page, and dragging the
 * page while Tab is held moves the rectangle. The shared factor daohanscale converts between page
 * offsets and navigator positions in both directions. Size changes recompute that factor, retake
 * the snapshot and reopen or close the navigator.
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
using System.Windows.Controls.Primitives;
 
namespace ValriLia
{
    public partial class EditObjectWindow : System.Windows.Controls.FloatableWindow
    {
        /// <summary>
        /// Static, so its value is shared by every instance of this window.
        /// </summary>
        public static Boolean isGettingClonePoint = false;

        DialogViewModel viewModel;
        Rectangle showArea = new Rectangle()//导航控件
        {
            Name = "showArea",
            Fill = new SolidColorBrush(Colors.White),
            Opacity = 0.5,
            StrokeThickness = 1f,
            Stroke = new SolidColorBrush(Colors.Blue)
        };
        Canvas daohanContainer = new Canvas();//导航控件的 Canvas 容器
        FloatableWindow daohanborder;//导航控件的 border 容器
        bool isshouareachanging = false;//标记导航控件是否可以拖动

        Point currentshowpointer;//记录拖动时的临时坐标值


        private double daohanscale = .1;//导航控件缩小比例
        /// <summary>
        /// Static drag flag, so it is shared by every instance. It is set by frontclick and cleared
        /// by the window's left-button-up override.
        /// </summary>
        private static bool movingPageStart = false;
        /// <summary>
        /// Lower bounds for the page offsets during a drag, captured when the drag starts. They are
        /// viewport size minus page size, so they are negative when the page overflows.
        /// </summary>
        private double minpageheight, minpagewidth;

        /// <summary>
        /// Reset to null by the first constructor each time a window is built.
        /// </summary>
        public static object ResultObject { get; set; }

        private static bool movingPage = false;

        private bool isedit = false;

        public EditObjectWindow(ContainerBase cb, WriteableBitmap image, double paperwidth, double paperheight, string title)
        {
            this.InitializeComponent();
            this.Title = title;
            // Window size is fixed arithmetic on the shared view-model values: WW + 180 wide and
            // HH + 150 tall.
            this.Width = MoldViewModel.WW + 220 - 40;
            this.Height = MoldViewModel.HH + 200 - 50;
            viewModel = new DialogViewModel(cb, paperwidth, paperheight);
            // With an image, the grids follow its pixel size. Without one, they follow the paper
            // size.
            if (image != null)
            {
                baseimage.Background = new ImageBrush { ImageSource = image };
                updateGrid(image.PixelWidth, image.PixelHeight);
            }
            else
            {
                updateGrid(paperwidth, paperheight);
            }
            
            ResultObject = null;
            this.DataContext = this.viewModel;
            this.Unloaded += PenPainter_Unloaded;
            // InitPaper must run after viewModel is created, because it reads WindowWidth and
            // WindowHeight from it.
            InitPaper();
            this.Loaded += new RoutedEventHandler(PainterWindow_Loaded);
        }

        /// <summary>
        /// Fills bigGrid with 100-pixel cells and smallGrid with 25-pixel cells (100 / 4). A last
        /// narrower row or column takes any remainder. For example, 250×130 gives bigGrid columns
        /// 100,100,50 and rows 100,30, and smallGrid ten 25-pixel columns with no remainder and
        /// rows of five 25s plus 5. Definitions are appended, not cleared, so each call adds to
        /// whatever is already there.
        /// </summary>
        private void updateGrid(double imagewidth, double imageheight)
        {
            double smallGridSize = 100;
            double bigheight = imageheight;
            double bigwidth = imagewidth;
            double smallheight = imageheight;
            double smallwidth = imagewidth;
            double smallcount = 4;

            double daxiao = smallGridSize / smallcount;
            int zhengBigcount = (int)(bigwidth / smallGridSize);//横向
            int zhengSmallcount = (int)(bigheight / smallGridSize);//竖向

            int zhengsmallcount3 = (int)(smallwidth / daxiao);//横向
            int zhengsmallcount4 = (int)(smallheight / daxiao);//竖向

            double xunhuan = bigheight % smallGridSize;
            double xunhuan2 = bigwidth % smallGridSize;
            double xunhuan3 = smallheight % daxiao;
            double xunhuan4 = smallwidth % daxiao;


            for (int i = 0; i < zhengBigcount; i++)//列    横
            {
                bigGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(smallGridSize, GridUnitType.Pixel) });
            }
            if (xunhuan2 != 0)
            {
                bigGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(xunhuan2, GridUnitType.Pixel) });
            }

            for (int i = 0; i < zhengSmallcount; i++)//竖．
            {
                bigGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(smallGridSize, GridUnitType.Pixel) });
            }
            if (xunhuan != 0)
            {
                bigGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(xunhuan, GridUnitType.Pixel) });
            }

            for (int i = 0; i < zhengsmallcount3; i++)//列    横
            {
                smallGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(daxiao, GridUnitType.Pixel) });
            }
            if (xunhuan4 != 0)
            {
                smallGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(xunhuan4, GridUnitType.Pixel) });
            }

            for (int i = 0; i < zhengsmallcount4; i++)//竖．
            {
                smallGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(daxiao, GridUnitType.Pixel) });
            }
            if (xunhuan3 != 0)
            {
                smallGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(xunhuan3, GridUnitType.Pixel) });
            }
        }

        /// <summary>
        /// Closes the navigator and drops references to it, the view model and the layout content.
        /// Afterwards BgForclick_SizeChanged takes its viewModel == null branch.
        /// </summary>
        private void PenPainter_Unloaded(object sender, RoutedEventArgs e)
        {
            if (daohanborder != null)
            {
                daohanborder.Close();
            }

            daohanborder = null;
            showArea = null;
            daohanContainer = null;
            this.DataContext = null;
            viewModel = null;
            this.LayoutRoot.Children.Clear();
        }
        /// <summary>
        /// Starts a navigator drag. It captures the mouse so moves outside the small rectangle
        /// still arrive, and it records the pointer in root coordinates as the drag origin.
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
            // Removal works with a new delegate instance because delegates to the same method on
            // the same target compare equal.
            showArea.MouseMove -= new MouseEventHandler(showArea_MouseMove);
            showArea.ReleaseMouseCapture();
        }

        /// <summary>
        /// Adds the pointer movement since the last event to the rectangle's Canvas position. The
        /// origin is updated afterwards, so each step applies only the new delta.
        /// </summary>
        private void showArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isshouareachanging) { return; }

            Rectangle showarea = (Rectangle)sender;
            double currenty, currentx, newTop, newLeft;
            currenty = e.GetPosition(null).Y - currentshowpointer.Y;
            currentx = e.GetPosition(null).X - currentshowpointer.X;
            newTop = currenty + Canvas.GetTop(showarea);
            newLeft = currentx + Canvas.GetLeft(showarea);
            valitadata(newTop, newLeft);  //对更改后的值进行验证
            currentshowpointer = e.GetPosition(null);
        }

        /// <summary>
        /// Clamps the rectangle to [0, container size − rectangle size] on each axis, then moves
        /// pageRoot the opposite way at full size. For example, with scale 0.1, a rectangle top of
        /// 20 puts the page top at −200.
        /// </summary>
        private void valitadata(double newTop, double newLeft)
        {
            Rectangle showarea = showArea;
            Canvas daohancontainer = daohanContainer;
            
            if (newTop > daohancontainer.Height - showarea.Height)
                newTop = daohancontainer.Height - showarea.Height;
            if (newTop < 0)
                newTop = 0;
            if (newLeft > daohancontainer.Width - showarea.Width)
                newLeft = daohancontainer.Width - showarea.Width;
            if (newLeft < 0)
                newLeft = 0;
            showarea.SetValue(Canvas.TopProperty, newTop);
            showarea.SetValue(Canvas.LeftProperty, newLeft);
            pageRoot.SetValue(Canvas.TopProperty, -(newTop / daohanscale));
            pageRoot.SetValue(Canvas.LeftProperty, -(newLeft / daohanscale));
        }

        /// <summary>
        /// Walks down the visual tree following only the first child at each level. It returns the
        /// first element whose exact runtime type equals itemType, so subclasses do not match, or
        /// null when the chain ends.
        /// </summary>
        private DependencyObject GetClickedItem(DependencyObject clickSource, Type itemType)
        {
            if (null == clickSource) return null;

            if (clickSource.GetType() == itemType)
            {
                return clickSource;
            }

            if (VisualTreeHelper.GetChildrenCount(clickSource) == 0) { return null; }

            return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 0), itemType);
        }

        /// <summary>
        /// Builds the 150×165 navigator window and puts the rectangle in its canvas. The window is
        /// not shown here; updatescaleAll shows it once the page overflows the viewport.
        /// </summary>
        private void InitPaper()
        {
            double wW = viewModel.WindowWidth;
            double wH = viewModel.WindowHeight;

            daohanborder = new FloatableWindow()
            {
               
                Width = 150,
                Height = 165,
                HasCloseButton = false,
                IsResizable = false,
                Title = "导航器",
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top

            };
            daohanborder.FontFamily = this.FontFamily;
            daohanContainer.Children.Add(showArea);
            showArea.MouseLeftButtonDown += new MouseButtonEventHandler(showArea_MouseLeftButtonDown);
            showArea.MouseLeftButtonUp += new MouseButtonEventHandler(showArea_MouseLeftButtonUp);

            showArea.Cursor = Cursors.Hand;
            daohanborder.Content = daohanContainer;
            // Aligns pageRoot with the rectangle's current position before any drag.
            valitadata(Canvas.GetTop(showArea), Canvas.GetLeft(showArea));
        }


        /// <summary>
        /// Scales childSize to fit inside parentSize while keeping its aspect ratio. The side with
        /// the tighter ratio is matched exactly. Example: child 200×100 in parent 100×100 has
        /// ratios 1 and 0.5, so the width branch gives 100×50. Size is a struct, so the caller's
        /// value is not changed.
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

        public void BgForclick_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // viewModel is null in the BitmapSource constructor and after unload. In that case
                // the page is instead made at least as large as the viewport.
                if (viewModel == null)
                {
                    pageRoot.MinWidth = this.BgForclick.ActualWidth;
                    pageRoot.MinHeight = this.BgForclick.ActualHeight;
                }
                else
                {
                    viewModel.WindowWidth = this.BgForclick.ActualWidth;
                    viewModel.WindowHeight = this.BgForclick.ActualHeight;
                }
            }
            catch { }
            finally { updatescaleAll(); }

        }

        private void pageRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The rectangle is repositioned with the current scale before updatescaleAll computes
            // a new one.
            Updatesclacanvasleftanddtop();
            updatescaleAll();
        }
        private void Updatesclacanvasleftanddtop()
        {
            // A 2-pixel tolerance counts a page that is barely larger than the viewport as
            // fitting, so no navigator is needed.
            if (pageRoot.ActualWidth <= BgForclick.ActualWidth + 2 && pageRoot.ActualHeight <= BgForclick.ActualHeight + 2)
            {
                if (daohanborder != null)
                {
                    daohanborder.Close();
                }
                return;
            }
            showArea.SetValue(Canvas.TopProperty, -Canvas.GetTop(pageRoot) * daohanscale);
            showArea.SetValue(Canvas.LeftProperty, -Canvas.GetLeft(pageRoot) * daohanscale);
        }

        /// <summary>
        /// Unless forced, the snapshot is skipped while the navigator is closed. The container is
        /// sized to the bitmap's pixel size, and Stretch.None is used, so navigator coordinates map
        /// one-to-one onto snapshot pixels.
        /// </summary>
        private void catchscaleImage(bool isfobiddenupdate)
        {
            if (!isfobiddenupdate && !daohanborder.IsOpen)
                return;
            ScaleTransform scaletransform = new ScaleTransform();
            scaletransform.ScaleX = daohanscale;
            scaletransform.ScaleY = daohanscale;
            WriteableBitmap imagewritebit = new WriteableBitmap(pageRoot, scaletransform);
            daohanContainer.Width = (double)imagewritebit.PixelWidth;//设置导航控件大小
            daohanContainer.Height = (double)imagewritebit.PixelHeight;
            daohanContainer.Background = new ImageBrush { ImageSource = imagewritebit, Stretch = Stretch.None };
        }



        /// <summary>
        /// Recomputes the navigator state after any size change. When the page fits, the navigator
        /// is closed and both offsets are reset to zero.
        /// </summary>
        private void updatescaleAll()
        {
            if (pageRoot.ActualWidth <= BgForclick.ActualWidth + 2 && pageRoot.ActualHeight <= BgForclick.ActualHeight + 2)
            {
                if (daohanborder != null)
                {
                    daohanborder.Close();
                }
                pageRoot.SetValue(Canvas.TopProperty, 0.0);
                pageRoot.SetValue(Canvas.LeftProperty, 0.0);
                showArea.SetValue(Canvas.TopProperty, 0.0);
                showArea.SetValue(Canvas.LeftProperty, 0.0);
                return;
            }



            double max = Math.Max(pageRoot.ActualWidth, pageRoot.ActualHeight);
            // The scale makes the page's longer side 140 navigator pixels, which fits the 150-wide
            // window. For example, a 2000×1000 page gives 0.07, a 140×70 snapshot, and a 49×35
            // rectangle for a 700×500 viewport.
            daohanscale = 140 / max;
            catchscaleImage(true);
            showArea.Width = BgForclick.ActualWidth * daohanscale;
            showArea.Height = BgForclick.ActualHeight * daohanscale;


            // Null in the BitmapSource constructor. The scale and snapshot are still updated, but
            // there is no navigator to place.
            if (daohanborder == null)
                return;
            // Places the navigator 50 pixels in from this window's bottom-right corner.
            daohanborder.VerticalOffset = this.ActualHeight - daohanborder.Height - 50;
            daohanborder.HorizontalOffset = this.ActualWidth - daohanborder.Width - 50;

            if (!daohanborder.IsOpen)//判断是否要重新显示导航
                daohanborder.Show();
        }

        /// <summary>
        /// Starts a page drag. This is only reachable while Tab keeps frontclick hit-testable.
        /// Example: a 1000-high page in a 600-high viewport gives a minimum top of −400.
        /// </summary>
        private void frontclick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            
            movingPageStart = true;
            minpageheight = -pageRoot.ActualHeight + BgForclick.ActualHeight;
            minpagewidth = -pageRoot.ActualWidth + BgForclick.ActualWidth;
            currentshowpointer = e.GetPosition(null);
            return;
        }


        /// <summary>
        /// Handles the page drag at window level, so moves anywhere over the window continue it.
        /// Offsets are clamped to [min, 0]. When the page is smaller than the viewport, min is
        /// positive and the clamps leave 0. The rectangle follows at −offset × scale.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs args)
        {
            if (movingPageStart)
            {
                double currenty, currentx, newTop, newLeft;
                currenty = args.GetPosition(null).Y - currentshowpointer.Y;
                currentx = args.GetPosition(null).X - currentshowpointer.X;
                newTop = currenty + Canvas.GetTop(pageRoot);
                newLeft = currentx + Canvas.GetLeft(pageRoot);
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
                Rectangle showarea = showArea;
                showarea.SetValue(Canvas.TopProperty, -newTop * daohanscale);
                showarea.SetValue(Canvas.LeftProperty, -newLeft * daohanscale);
                currentshowpointer = args.GetPosition(null);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs args)
        {
           

            // Ends a page drag wherever in the window the button is released.
            movingPageStart = false;
            base.OnMouseLeftButtonUp(args);
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Hosts a PenPainter placed beneath the existing layout children. No view model or
        /// navigator is created here, so daohanborder stays null.
        /// </summary>
        public EditObjectWindow(BitmapSource image)
        {
            this.InitializeComponent();
            PenPainter currenteditor = new PenPainter(image);
            LayoutRoot.Children.Insert(0, currenteditor);
            this.Width = MoldViewModel.WW + 220 - 40;
            this.Height = MoldViewModel.HH + 200 - 50;
            this.Loaded += new RoutedEventHandler(PainterWindow_Loaded);
        }


        /// <summary>
        /// Tells bindings on ScaledHeight and ScaledWidth to re-read after the editor resizes.
        /// </summary>
        private void currenteditor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.viewModel.RaisePropertyChanged("ScaledHeight");
            this.viewModel.RaisePropertyChanged("ScaledWidth");
        }

        /// <summary>
        /// Holding Tab makes frontclick catch clicks, which enables page dragging. Every key press
        /// is marked handled, not just Tab.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                this.frontclick.IsHitTestVisible = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Releasing Tab makes frontclick stop catching clicks again. All key releases are marked
        /// handled.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                this.frontclick.IsHitTestVisible = false;
            }
            e.Handled = true;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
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
        /// Both branches report acceptance through DialogResult.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (isedit)
            {
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = true;
            }

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Keeps the mask rectangle covering the window from its origin to the new size.
        /// </summary>
        private void FloatableWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.mask.Rect = new Rect(new Point(0, 0), e.NewSize);
        }
    }
}
