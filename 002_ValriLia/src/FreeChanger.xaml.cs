/*
 * A layer control that can be dragged as a whole and distorted by dragging four corner handles.
 * distortedImage draws the picture, and after every handle drag its Quadrilateral is rebuilt from
 * the handle centres. Both kinds of drag divide the mouse movement by the zoom read at button
 * down, CurScaleValue/100. Handle size scales inversely with the zoom and is recomputed whenever
 * GlobalConfig.ScaleValueChanged fires; that subscription is removed on Unloaded. When a
 * BitmapImage has not finished loading, the first handle layout waits for the image's ImageLoaded
 * event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ValriLia
{
    public partial class FreeChanger : UserControl
    {
        /// <summary>
        /// Side of each handle in control units, set by resetbuttons so that it appears as 20
        /// screen pixels at the current zoom.
        /// </summary>
        private double buttonwidth = 20;
        /// <summary>
        /// The offset between a handle's top-left position and the corner point it marks.
        /// </summary>
        private double halfbuttonwidth = 10;
        /// <summary>
        /// 原容器
        /// </summary>
        public ContainerBase FromContainer;
        public int layerIndex;
        /// <summary>
        /// isMovingCaptured and movingPosition track dragging the whole control; isMouseCaptured
        /// and mousePosition track dragging one handle; positions are in root coordinates.
        /// </summary>
        private bool isMovingCaptured;
        private Point movingPosition;
        private bool isMouseCaptured;
        private Point mousePosition;
        /// <summary>
        /// Zoom as a fraction, for example a CurScaleValue of 150 gives 1.5; it is refreshed at the
        /// start of each drag.
        /// </summary>
        double sclae = 1;
        public FreeChanger(BitmapSource image, ContainerBase cb, int index)
        {
            InitializeComponent();
            // Handles are first sized and placed from distortedImage's current Quadrilateral,
            // before any image-based layout.
            resetbuttons();
            layerIndex = index;
            FromContainer = cb;
            // A WriteableBitmap already holds its pixels, so the handles can be laid out at once.
            if (image is WriteableBitmap)
            {
                distortedImage.Source = image;
                Canvas.SetLeft(this, cb.CanvasLeft);
                Canvas.SetTop(this, cb.CanvasTop);
                imageloaded();
            }
            else
            {
                distortedImage.Source = image;
                Canvas.SetLeft(this, cb.CanvasLeft);
                Canvas.SetTop(this, cb.CanvasTop);
                // A BitmapImage with PixelHeight 0 has not loaded yet, so layout is deferred until
                // distortedImage raises ImageLoaded.
                if ((image as BitmapImage).PixelHeight == 0)
                {
                    distortedImage.ImageLoaded += new EventHandler(distortedImage_ImageLoaded);
                }
                else
                {
                    imageloaded();
                }

            }
            // All four handles share these handlers, and the sender tells them apart.
            lbRect.MouseLeftButtonDown += new MouseButtonEventHandler(Rect_MouseLeftButtonDown);
            ltRect.MouseLeftButtonDown += new MouseButtonEventHandler(Rect_MouseLeftButtonDown);
            rbRect.MouseLeftButtonDown += new MouseButtonEventHandler(Rect_MouseLeftButtonDown);
            rtRect.MouseLeftButtonDown += new MouseButtonEventHandler(Rect_MouseLeftButtonDown);
            lbRect.MouseLeftButtonUp += new MouseButtonEventHandler(Rect_MouseLeftButtonUp);
            ltRect.MouseLeftButtonUp += new MouseButtonEventHandler(Rect_MouseLeftButtonUp);
            rbRect.MouseLeftButtonUp += new MouseButtonEventHandler(Rect_MouseLeftButtonUp);
            rtRect.MouseLeftButtonUp += new MouseButtonEventHandler(Rect_MouseLeftButtonUp);
            lbRect.MouseMove += new MouseEventHandler(Rect_MouseMove);
            ltRect.MouseMove += new MouseEventHandler(Rect_MouseMove);
            rbRect.MouseMove += new MouseEventHandler(Rect_MouseMove);
            rtRect.MouseMove += new MouseEventHandler(Rect_MouseMove);


            MouseLeftButtonDown += new MouseButtonEventHandler(Page_MouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(Page_MouseLeftButtonUp);
            MouseMove += new MouseEventHandler(Page_MouseMove);
            // GlobalConfig's event is static, so without the Unloaded removal it would keep this
            // control referenced and resizing after removal.
            GlobalConfig.ScaleValueChanged += GlobalConfig_ScaleValueChanged;
            this.Unloaded += new RoutedEventHandler(FreeChanger_Unloaded);
        }

        void FreeChanger_Unloaded(object sender, RoutedEventArgs e)
        {
            GlobalConfig.ScaleValueChanged -= GlobalConfig_ScaleValueChanged;
        }

        void GlobalConfig_ScaleValueChanged(object sender, EventArgs e)
        {
            resetbuttons();
        }

        #region layer's left top,left bottom,right bottom,right top buttons
        private void Page_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing the handle flag ensures only the body drag is active.
            isMouseCaptured = false;
            this.movingPosition.Y = e.GetPosition(null).Y;
            this.movingPosition.X = e.GetPosition(null).X;

            isMovingCaptured = true;
            var y = GlobalConfig.CurScaleValue;
            sclae = y / 100;
            // Capture keeps MouseMove arriving even when the pointer leaves the control.
            this.CaptureMouse();

        }

        private void Page_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isMovingCaptured)
            {
                isMovingCaptured = false;
                this.ReleaseMouseCapture();
                // The -1 values are only a reset; moves are ignored because isMovingCaptured is
                // now false.
                movingPosition.Y = -1;
                movingPosition.X = -1;
            }
        }

        private void Page_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMovingCaptured)
            {
                double deltaY, deltaX,left,top;
                deltaY = e.GetPosition(null).Y - movingPosition.Y;
                deltaX =  e.GetPosition(null).X - movingPosition.X;
                left = Canvas.GetLeft(this);
                top = Canvas.GetTop(this);
                // The root-space distance is turned into canvas units, for example 30 px at a zoom
                // of 1.5 moves the control by 20.
                Canvas.SetLeft(this, left + (deltaX / sclae));
                Canvas.SetTop(this, top + (deltaY / sclae));
                // Storing the latest point makes each delta incremental rather than measured from
                // the press.
                movingPosition.Y = e.GetPosition(null).Y;
                movingPosition.X = e.GetPosition(null).X;
            }
        }

        private void Rect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rect = sender as Rectangle;
            mousePosition.Y = e.GetPosition(null).Y;
            mousePosition.X = e.GetPosition(null).X;
            isMouseCaptured = true;
            rect.CaptureMouse();
            var y = GlobalConfig.CurScaleValue;
            sclae = y / 100;
            // Marking the event handled stops it bubbling to Page_MouseLeftButtonDown, which would
            // otherwise start moving the whole control too.
            e.Handled = true;
        }

        private void Rect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isMouseCaptured)
            {
                Rectangle rect = sender as Rectangle;
                isMouseCaptured = false;
                rect.ReleaseMouseCapture();
                mousePosition.Y = -1;
                mousePosition.X = -1;
            }
        }

        private void Rect_MouseMove(object sender, MouseEventArgs e)
        {
            Rectangle rect = sender as Rectangle;
            if (isMouseCaptured)
            {
                double deltaY, deltaX,top,left;

                deltaY = e.GetPosition(null).Y - mousePosition.Y;
                deltaX = e.GetPosition(null).X - mousePosition.X;
                // The handle moves by the same zoom-corrected delta as a body drag.
                top =  deltaY/sclae + (double)rect.GetValue(Canvas.TopProperty);
                left= deltaX/sclae + (double)rect.GetValue(Canvas.LeftProperty);
                    
                rect.SetValue(Canvas.TopProperty, top);
                rect.SetValue(Canvas.LeftProperty, left);
                mousePosition.Y = e.GetPosition(null).Y;
                mousePosition.X = e.GetPosition(null).X;
                // The corner points are the handle centres (top-left plus halfbuttonwidth), and
                // assigning a new Quadrilateral applies the distortion.
                Quadrilateral q = new Quadrilateral();
                q.TopLeftPoint = new Point(Canvas.GetLeft(ltRect) + halfbuttonwidth, Canvas.GetTop(ltRect) + halfbuttonwidth);
                q.BottomLeftPoint = new Point(Canvas.GetLeft(lbRect) + halfbuttonwidth, Canvas.GetTop(lbRect) + halfbuttonwidth);
                q.TopRightPoint = new Point(Canvas.GetLeft(rtRect) + halfbuttonwidth, Canvas.GetTop(rtRect) + halfbuttonwidth);
                q.BottomRightPoint = new Point(Canvas.GetLeft(rbRect) + halfbuttonwidth, Canvas.GetTop(rbRect) + halfbuttonwidth);
                distortedImage.Quadrilateral = q;
            }
        }
        void distortedImage_ImageLoaded(object sender, EventArgs e)
        {
            imageloaded();
        }
        void imageloaded()
        {
            // ltRect keeps the position given by resetbuttons; the other three go to the corners
            // of a FromContainer width by Height box from the top-left point, for example top-left
            // (0,0), a 200×100 box and half 10 put rbRect at (190,90).
            Canvas.SetLeft(lbRect, distortedImage.Quadrilateral.BottomLeftPoint.X - halfbuttonwidth);
            Canvas.SetTop(lbRect, distortedImage.Quadrilateral.TopLeftPoint.Y + this.FromContainer.Height - halfbuttonwidth);
            Canvas.SetLeft(rtRect, distortedImage.Quadrilateral.TopLeftPoint.X + this.FromContainer.width - halfbuttonwidth);
            Canvas.SetTop(rtRect, distortedImage.Quadrilateral.TopRightPoint.Y - halfbuttonwidth);
            Canvas.SetLeft(rbRect, distortedImage.Quadrilateral.TopLeftPoint.X + this.FromContainer.width - halfbuttonwidth);
            Canvas.SetTop(rbRect, distortedImage.Quadrilateral.TopLeftPoint.Y + this.FromContainer.Height - halfbuttonwidth);
            // The quad is rebuilt from the newly placed handles so the image matches them.
            Quadrilateral q = new Quadrilateral();
            q.TopLeftPoint = new Point(Canvas.GetLeft(ltRect) + halfbuttonwidth, Canvas.GetTop(ltRect) + halfbuttonwidth);
            q.BottomLeftPoint = new Point(Canvas.GetLeft(lbRect) + halfbuttonwidth, Canvas.GetTop(lbRect) + halfbuttonwidth);
            q.TopRightPoint = new Point(Canvas.GetLeft(rtRect) + halfbuttonwidth, Canvas.GetTop(rtRect) + halfbuttonwidth);
            q.BottomRightPoint = new Point(Canvas.GetLeft(rbRect) + halfbuttonwidth, Canvas.GetTop(rbRect) + halfbuttonwidth);
            distortedImage.Quadrilateral = q;
        }
        void resetbutton()
        {
            // Each handle is centred on the matching corner of the current Quadrilateral.
            Canvas.SetLeft(ltRect, distortedImage.Quadrilateral.TopLeftPoint.X - halfbuttonwidth);
            Canvas.SetTop(ltRect, distortedImage.Quadrilateral.TopLeftPoint.Y - halfbuttonwidth);
            Canvas.SetLeft(lbRect, distortedImage.Quadrilateral.BottomLeftPoint.X - halfbuttonwidth);
            Canvas.SetTop(lbRect, distortedImage.Quadrilateral.BottomLeftPoint.Y - halfbuttonwidth);
            Canvas.SetLeft(rtRect, distortedImage.Quadrilateral.TopRightPoint.X - halfbuttonwidth);
            Canvas.SetTop(rtRect, distortedImage.Quadrilateral.TopRightPoint.Y - halfbuttonwidth);
            Canvas.SetLeft(rbRect, distortedImage.Quadrilateral.BottomRightPoint.X - halfbuttonwidth);
            Canvas.SetTop(rbRect, distortedImage.Quadrilateral.BottomRightPoint.Y - halfbuttonwidth);
        }
        void resetbuttonsize()
        {
            ltRect.Width = ltRect.Height = buttonwidth;
            lbRect.Width = lbRect.Height = buttonwidth;
            rtRect.Width = rtRect.Height = buttonwidth;
            rbRect.Width = rbRect.Height = buttonwidth;
        }
        void resetbuttons()
        {
            // At a zoom of 200 this gives 10 and 5, so the handles still appear as 20 screen
            // pixels.
            buttonwidth = 20 / GlobalConfig.CurScaleValue * 100;
            halfbuttonwidth = 10 / GlobalConfig.CurScaleValue * 100;
            // Size comes before position because resetbutton uses the new halfbuttonwidth.
            resetbuttonsize();
            resetbutton();
        }
        #endregion
        /// <summary>
        /// 得到当前控件上交点的坐标，存在Rect的左上角和右下角，注意这是一个控件未变形前的矩形
        /// </summary>
        public Rect GePosition()
        {
            // The bounding box is taken over handle top-left positions and then shifted by half of
            // ltRect's rendered size, for example lefts 0 to 190 with width 20 give 10 to 200.
            double left = Math.Min(Math.Min(Canvas.GetLeft(ltRect), Canvas.GetLeft(lbRect)), Math.Min(Canvas.GetLeft(rtRect), Canvas.GetLeft(rbRect)));
            double top = Math.Min(Math.Min(Canvas.GetTop(ltRect), Canvas.GetTop(lbRect)), Math.Min(Canvas.GetTop(rtRect), Canvas.GetTop(rbRect)));
            double right = Math.Max(Math.Max(Canvas.GetLeft(ltRect), Canvas.GetLeft(lbRect)), Math.Max(Canvas.GetLeft(rtRect), Canvas.GetLeft(rbRect)));
            double botton = Math.Max(Math.Max(Canvas.GetTop(ltRect), Canvas.GetTop(lbRect)), Math.Max(Canvas.GetTop(rtRect), Canvas.GetTop(rbRect)));
            return new Rect(new Point(left + ltRect.ActualWidth / 2, top + ltRect.ActualHeight / 2), new Point(right + ltRect.ActualWidth / 2, botton + ltRect.ActualHeight / 2));
        }
    }
}
