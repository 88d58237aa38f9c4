/*
 * Provides a draggable clip rectangle with edge handles, corner handles and a movable fill. The
 * left and top inner edges are stored in startLeft and startTop, while the public StartLeft and
 * StartTop report them shifted outward by the handle size iCOWidth; the right and bottom edges are
 * stored and exposed unchanged. Each edge setter clamps its value so the clip stays at least
 * minwidth wide and high and, when OnlyInParent is set, inside ParentWidth by ParentHeight. It
 * then raises PropertyChanged, which also repositions ClipBorder and the mask rectangle. Mouse
 * handlers capture the pressed element, turn each move into a delta from startfrom and feed it
 * into these setters; mouse-up ends the drag.
 */
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace ValriLia
{
    //一般Clip都不允许左右上下相反的情况，就是左边缘的位置肯定小于右边缘的位置。
    public partial class ClipRectangle : UserControl,INotifyPropertyChanged
    {
        /// <summary>
        /// This is the smallest allowed width and height of the clip, enforced by all four edge
        /// setters.
        /// </summary>
        private const double minwidth = 10;
        /// <summary>
        /// Only the six-argument constructor sets this. It makes the edges clamp to 0 and to the
        /// parent size, and it bounds moves of the whole fill.
        /// </summary>
        private bool OnlyInParent = false;
        //Canvas的左边边缘相对于父级容器的距离
        private double startLeft;
        //Canvas的上边边缘相对于父级容器的距离
        private double startTop;

        private bool isFixSize = false;
        /// <summary>
        /// Setting this captures the current width, height and their ratio. For example, a 200 by
        /// 100 clip gives FixScaleValue 0.5, which the edge drags then use to move the other axis
        /// in step.
        /// </summary>
        public bool IsFixSize
        {
            get { return isFixSize; }
            set
            {
                isFixSize = value;
                fixWidth = endLeft - startLeft;
                fixHeight = endTop - startTop;
                FixScaleValue = fixHeight / fixWidth;
            }
        }
        double FixScaleValue = 0;
        double fixWidth;
        double fixHeight;

        /// <summary>
        /// This is the handle size by which StartLeft, StartTop, MiddleTop and CenterLeft are
        /// offset.
        /// </summary>
        double iCOWidth = 10;
        public double ClipHeight
        {
            get
            {
                return endTop - startTop;
            }
            set
            {
                // Only the bottom edge moves, and it goes through EndTop's clamps.
                EndTop = value + startTop;
            }
        }
        public double ClipWidth
        {
            get
            {
                return endLeft - startLeft;
            }
            set
            {
                // Only the right edge moves, and it goes through EndLeft's clamps.
                EndLeft = value + startLeft;
            }
        }
        //控制圆心的直径多大
        public double ICOWidth
        {
            get { return iCOWidth; }
            set { iCOWidth = value; }
        }

        public double StartLeft
        {
            get
            {
                // The getter and setter differ by iCOWidth, so a value round-trips: setting
                // StartLeft to x stores startLeft as x + iCOWidth.
                return startLeft - iCOWidth;
            }
            set
            {
                // The clamp keeps startLeft at most endLeft minus minwidth. For example, with
                // endLeft 100 and iCOWidth 10, setting 95 is cut to 80, which gives startLeft 90
                // and a width of 10.
                if (value > endLeft - iCOWidth - minwidth)
                {
                    value = endLeft - iCOWidth - minwidth;
                }
                // Inside a parent, an edge that would fall left of 0 is pinned at 0.
                if (OnlyInParent && value + iCOWidth < 0)
                {
                    startLeft = 0;
                }
                else
                {
                    startLeft = value + iCOWidth;
                }
                NotifyPropertyChanged("StartLeft");
                NotifyPropertyChanged("CenterLeft");
                NotifyPropertyChanged("ClipWidth");
            }
        }
        public double StartTop
        {
            get
            {
                return startTop-iCOWidth;
            }
            set
            {
                // These are the same clamps as StartLeft, applied on the vertical axis.
                if (value > endTop - iCOWidth-minwidth)
                {
                    value = endTop - iCOWidth-minwidth;
                }
                if (OnlyInParent && value + iCOWidth < 0)
                {
                    startTop = 0;
                }
                else
                {
                    startTop = value + iCOWidth;
                }
                NotifyPropertyChanged("StartTop");
                NotifyPropertyChanged("MiddleTop");
                NotifyPropertyChanged("ClipHeight");
            }
        }
        //Canvas的右边边缘相对于父级容器的距离
        private double endLeft;
        public double EndLeft
        {
            get
            {
                return endLeft;
            }
            set
            {
                // The right edge can come no nearer than minwidth to the left edge and, inside a
                // parent, is capped at ParentWidth.
                if (value<startLeft+minwidth)
                {
                    value = startLeft + minwidth;
                }
                if (OnlyInParent && value>ParentWidth)
                {
                    endLeft = ParentWidth;
                }
                else
                {
                    endLeft = value;
                }
                NotifyPropertyChanged("EndLeft");
                NotifyPropertyChanged("CenterLeft");
                NotifyPropertyChanged("ClipWidth");
            }
        }
        //Canvas的下边边缘相对于父级容器的距离
        private double endTop;
        public double EndTop
        {
            get
            {
                return endTop;
            }
            set
            {
                // The bottom edge keeps at least minwidth below the top edge and, inside a parent,
                // is capped at ParentHeight.
                if (value < startTop+minwidth)
                {
                    value = startTop + minwidth;
                }
                if (OnlyInParent && value > ParentHeight)
                {
                    endTop = ParentHeight;
                }
                else
                {
                    endTop = value;
                }
                NotifyPropertyChanged("EndTop");
                NotifyPropertyChanged("MiddleTop");
                NotifyPropertyChanged("ClipHeight");
            }
        }

        public double MiddleTop//设置每次的中心点就OK
        {
            get
            {
                // This is the midpoint of the top and bottom edges minus half a handle, so a
                // handle of size iCOWidth is centered on it. For example, startTop 40, endTop 140
                // and iCOWidth 10 give 85.
                return startTop + (endTop - startTop) / 2-iCOWidth/2;
            }
        }
        
        public double CenterLeft//设置每次的中心点就OK
        {
            get
            {
                // The same formula gives the horizontal midpoint from startLeft and endLeft.
                return startLeft + (endLeft - startLeft) / 2-iCOWidth/2;
            }

        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // Every edge setter comes through here, but the mask and border geometry below is
            // updated only while PropertyChanged has at least one handler.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                maskArea.X = startLeft;
                maskArea.Y = startTop;
                // Width and height come from the stored inner edges, not from the iCOWidth-shifted
                // public values.
                ClipBorder.Width = maskArea.Width = endLeft - startLeft;
                ClipBorder.Height = maskArea.Height = endTop - startTop;
                Canvas.SetLeft(ClipBorder, startLeft);
                Canvas.SetTop(ClipBorder, startTop);
                // maskArea is a Rect struct, so it is assigned to Rrect2.Rect again after each
                // change.
                Rrect2.Rect = maskArea;
            }
        }

        Rect maskArea = new Rect();
        /// <summary>
        /// Starts a clip at a click point and begins resizing at once by capturing the mouse on
        /// BottomRight.
        /// </summary>
        public ClipRectangle(Point startpoint)
        {
            this.InitializeComponent();
            this.aaaa.DataContext = this;

            this.isResizing = true;
            this.startfrom = startpoint;
            // The end edges are set before the start edges so the start clamps compare against a
            // real end. For example, with X 50, EndLeft becomes 50 and StartLeft 50 is cut to 30,
            // which leaves startLeft 40 and a clip 10 wide with its right edge at the click.
            this.EndLeft = startpoint.X;
            this.EndTop = startpoint.Y;
            this.StartLeft = startpoint.X;
            this.StartTop = startpoint.Y;
            this.BottomRight.CaptureMouse();
        }

        /// <summary>
        /// Places a clip of the given size at the given position, with no parent bounds.
        /// </summary>
        public ClipRectangle(double selfWidth, double selfHeight, double CanvasLeft, double CanvasTop)
        {
            this.InitializeComponent();
            this.aaaa.DataContext = this;

            this.startfrom = new Point(CanvasLeft, CanvasTop);
            this.EndLeft = CanvasLeft + selfWidth;
            this.EndTop = CanvasTop + selfHeight;
            this.StartLeft = CanvasLeft;
            this.StartTop = CanvasTop;
        }

        public ClipRectangle(double bgWidth, double bgHeight, double selfWidth, double selfHeight, double CanvasLeft, double CanvasTop)
        {
            this.InitializeComponent();
            this.aaaa.DataContext = this;

            // The parent size and OnlyInParent are set before any edge, so the very first clamps
            // already use them. MaxMask is then removed from mask.
            this.ParentWidth = bgWidth;
            this.ParentHeight = bgHeight;
            this.OnlyInParent = true;
            this.startfrom = new Point(CanvasLeft, CanvasTop);
            this.EndLeft = CanvasLeft + selfWidth;
            this.EndTop = CanvasTop + selfHeight;
            this.StartLeft = CanvasLeft;
            this.StartTop = CanvasTop;
            this.mask.Children.Remove(MaxMask);
        }

        private bool isResizing = false;
        private Point startfrom;
        /// <summary>
        /// This is the shared mouse-down for the handles. It starts a resize, captures the mouse so
        /// moves keep arriving outside the handle, and records the starting point.
        /// </summary>
        private void BottomRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isResizing = true;
            (sender as Rectangle).CaptureMouse();
            startfrom = e.GetPosition(this);
        }

        private void BottomRight_MouseMove(object sender, MouseEventArgs e)
        {
            // Handles are told apart by Name. startfrom is reset after every step, so each delta
            // is measured from the previous move, not from the button-down point.
            if (!isResizing)
            {
                return;
            }
            double deltaY, deltaX;
            Point CurrentPoint = e.GetPosition(this);
            deltaY = CurrentPoint.Y - startfrom.Y;
            deltaX = e.GetPosition(this).X - startfrom.X;

            // An edge handle moves one edge. With IsFixSize on, the adjacent edge moves by the
            // delta times FixScaleValue; for example, a ratio of 0.5 and a deltaX of -20 also move
            // StartTop by -10.
            if ((sender as Rectangle).Name == "MiddleLeft")
            {
                StartLeft = StartLeft + deltaX;
                //当左边中点Rectangle在移动时，只能设置左边的Canvas宽度。
                startfrom = e.GetPosition(this);
                if (isFixSize)
                {
                    StartTop = StartTop + deltaX * FixScaleValue;
                }
                return;
            }
            if ((sender as Rectangle).Name == "MiddleRight")
            {
                EndLeft = EndLeft + deltaX;
                startfrom = e.GetPosition(this);
                if (isFixSize)
                {
                    EndTop = EndTop + deltaX * FixScaleValue;
                }
                return;

            }
            // The vertical handles divide by the ratio instead. With a ratio of 0.5, a deltaY of
            // 10 moves the horizontal edge by 20.
            if ((sender as Rectangle).Name == "TopCenter")
            {
                StartTop = StartTop + deltaY;
                startfrom = e.GetPosition(this);
                if (isFixSize)
                {
                    StartLeft = StartLeft + deltaY / FixScaleValue;
                }
                return;
            }
            if ((sender as Rectangle).Name == "BottomCenter")
            {
                EndTop = EndTop + deltaY;
                startfrom = e.GetPosition(this);
                if (isFixSize)
                {
                    EndLeft = EndLeft + deltaY / FixScaleValue;
                }
                return;
            }
            // Corner handles only move their own rectangle on the Canvas and do not change the
            // stored edges here. With IsFixSize on, deltaX is ignored and the horizontal step is
            // deltaY divided by FixScaleValue: positive for BottomRight and TopLeft, negative for
            // any other corner.
            if (isFixSize)
            {
                Canvas.SetTop(sender as Rectangle, Canvas.GetTop(sender as Rectangle) + deltaY);
                if ((sender as Rectangle).Name == "BottomRight" || (sender as Rectangle).Name == "TopLeft")
                {
                    Canvas.SetLeft(sender as Rectangle, Canvas.GetLeft(sender as Rectangle) + deltaY / FixScaleValue);
                }
                else
                {
                    Canvas.SetLeft(sender as Rectangle, Canvas.GetLeft(sender as Rectangle) - deltaY / FixScaleValue);
                }
                startfrom = e.GetPosition(this);
                return;
            }
            Canvas.SetLeft(sender as Rectangle, Canvas.GetLeft(sender as Rectangle) + deltaX);
            Canvas.SetTop(sender as Rectangle, Canvas.GetTop(sender as Rectangle) + deltaY);

            startfrom = e.GetPosition(this);
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isResizing = false;
            isMoving = false;
            // The handle or fill that took the capture on button down lets it go.
            foreach (UIElement element in aaaa.Children)
            {
                element.ReleaseMouseCapture();
            }
        }


        private bool isMoving = false;
        /// <summary>
        /// Mouse-down on the fill starts moving the whole clip rather than a single edge.
        /// </summary>
        private void ClipFill_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isMoving = true;
            (sender as Rectangle).CaptureMouse();
            startfrom = e.GetPosition(this);
        }

        private void ClipFill_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isMoving)
            {
                return;
            }

            double deltaY, deltaX;
            Point CurrentPoint = e.GetPosition(this);
            deltaY = CurrentPoint.Y - startfrom.Y;
            deltaX = e.GetPosition(this).X - startfrom.X;
            if (OnlyInParent)
            {
                // Inside a parent, the delta is clamped so both edges stay in range. For example,
                // with startLeft 5, endLeft 95 and ParentWidth 100, a deltaX of -8 becomes -5 and
                // a deltaX of 8 becomes 5.
                deltaX = System.Math.Max(-startLeft, System.Math.Min(deltaX, ParentWidth - endLeft));
                deltaY = System.Math.Max(-startTop, System.Math.Min(deltaY, ParentHeight - endTop));
                if (!(startLeft == 0 && deltaX < 0) && !(endLeft == ParentWidth && deltaX > 0))
                {
                    StartLeft = StartLeft + deltaX;
                    EndLeft = EndLeft + deltaX;
                }
                if (!(startTop == 0 && deltaY < 0) && !(endTop == ParentHeight && deltaY > 0))
                {
                    StartTop = StartTop + deltaY;
                    EndTop = EndTop + deltaY;
                }
            }
            else
            {
                StartLeft = StartLeft + deltaX;
                EndLeft = EndLeft + deltaX;
                StartTop = StartTop + deltaY;
                EndTop = EndTop + deltaY;
            }
            startfrom = e.GetPosition(this);
        }

        /// <summary>
        /// Stores the new parent size, then resets the clip to the top-left corner with the size
        /// that Helps.FitTosize returns for the fit size and the parent size.
        /// </summary>
        public void ParentSizeChanged(double newParentWidth, double newParentHeight, double FitToNewWidth, double FitToNewHeight)
        {
            ParentWidth = newParentWidth;
            ParentHeight = newParentHeight;
            MaxSize(FitToNewWidth, FitToNewHeight);
        }
        private double ParentWidth;
        private double ParentHeight;

        void MaxSize(double FitToNewWidth, double FitToNewHeight)
        {
            // A StartLeft of -iCOWidth stores an inner edge of 0. The start edges are set first so
            // the end clamps compare against 0.
            StartLeft = -iCOWidth;
            StartTop =- iCOWidth;
            Size s = Helps.FitTosize(new Size(FitToNewWidth, FitToNewHeight), new Size(ParentWidth, ParentHeight));
            EndLeft = s.Width;
            EndTop = s.Height;
        }
    }
}
