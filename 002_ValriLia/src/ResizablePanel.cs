/*
 * Lets the user drag a panel around its parent Canvas and resize it with eight small Border
 * handles that are added to the template's root Grid. OnApplyTemplate finds the template parts and
 * hooks mouse handlers on the body, then calls addButtons to create the handles and wire them. A
 * press on a handle captures the mouse and sets resizing. Each move turns the pointer delta into
 * changes of Width, Height, Canvas.Left and Canvas.Top, and a release clears the flag. Dragging
 * the body works the same way through isMoving, and startPoint is shared by both and reset after
 * every step. OnlyInPrison clamps position and size to the cached parent size, and IsFixSize
 * scales both sides together by the current Height/Width ratio.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValriLia
{
    /// <summary>
    /// The template is expected to supply a Grid named RootElement, a Border named FocusVisual and
    /// a Viewbox named PanelBody. Dragging, handles and UpdateButtonSize all work through these
    /// parts.
    /// </summary>
    public class ResizablePanel : ContentControl
    {
        #region Fields and Properties
        // Dependency properties
        public static readonly DependencyProperty ResizableProperty =
            DependencyProperty.Register("Resizable", typeof(bool), typeof(ResizablePanel),
                new PropertyMetadata(true,
                    new PropertyChangedCallback(OnResizablePropertyChanged)));

        /// <summary>
        /// When false, a press on a handle returns at once, so no resize starts. The handles are
        /// still created and shown.
        /// </summary>
        public bool Resizable
        {
            get { return (bool)GetValue(ResizableProperty); }
            set { SetValue(ResizableProperty, value); }
        }

        static private void OnResizablePropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ResizablePanel resizablePanelCurrent = d as ResizablePanel;           
        }

          public static readonly DependencyProperty IsMovableProperty =
            DependencyProperty.Register("IsMovable", typeof(bool), typeof(ResizablePanel),
                new PropertyMetadata(true, null));

          /// <summary>
          /// Read only when the body is pressed. Turning it off during a drag does not end that
          /// drag, because m_PanelBody_MouseMove checks only isMoving.
          /// </summary>
          public bool IsMovable
          {
              get { return (bool)GetValue(IsMovableProperty); }
              set { SetValue(IsMovableProperty, value); }
          }

          public static readonly DependencyProperty IsFixSizeProperty =
          DependencyProperty.Register("IsFixSize", typeof(bool), typeof(ResizablePanel),
              new PropertyMetadata(false, null));

          /// <summary>
          /// Read on every handle move. When true, the handle changes width and height together
          /// through the fixBy methods, with the second step derived from the first by the current
          /// ratio.
          /// </summary>
          public bool IsFixSize
          {
              get { return (bool)GetValue(IsFixSizeProperty); }
              set { SetValue(IsFixSizeProperty, value); }
          }

          #region OnlyInPrison
          public static readonly DependencyProperty OnlyInPrisonProperty =
        DependencyProperty.Register("OnlyInPrison", typeof(bool), typeof(ResizablePanel),
            new PropertyMetadata(false, new PropertyChangedCallback(OnlyInPrisonPropertyChanged)));

          /// <summary>
          /// When true, moves and resizes are clamped to parentWidth and parentHeight. Those values
          /// are read only from a Canvas that is this panel's direct Parent.
          /// </summary>
          public bool OnlyInPrison
          {
              get { return (bool)GetValue(OnlyInPrisonProperty); }
              set { SetValue(OnlyInPrisonProperty, value); }
          }

          static private void OnlyInPrisonPropertyChanged(DependencyObject d,
              DependencyPropertyChangedEventArgs e)
          {
              ResizablePanel item = d as ResizablePanel;
              // Once the template has been applied, parentCanvas is looked up here if it was not
              // found in OnApplyTemplate. Turning the property on before the template is applied does
              // nothing here.
              if ((bool)e.NewValue)
              {
                  // A Parent that is not a Canvas yields null here. The subscription below is then
                  // skipped, and parentWidth and parentHeight keep whatever they held before.
                  if (item.parentCanvas == null && item.m_RootElement != null)
                      item.parentCanvas = item.Parent as Canvas;
                  if (item.parentCanvas != null)
                  {
                      // The size is read right after subscribing so the panel is pulled inside the
                      // canvas at once, not only on the canvas's next resize.
                      item.parentCanvas.SizeChanged += new SizeChangedEventHandler(item.parentCanvas_SizeChanged);
                      item.getParentSize();
                  }
              }
              else
              {
                  if (item.parentCanvas != null)
                  {
                      // A new delegate for the same instance and method compares equal to the one
                      // added earlier, so this detaches it.
                      item.parentCanvas.SizeChanged -= new SizeChangedEventHandler(item.parentCanvas_SizeChanged);
                  }
              }
          }
          #endregion
        // Control parts and component resources
        private Border TopLeftButton;
        private Border TopCenterButton;
        private Border TopRightButton;
        private Border MiddleLeftButton;
        private Border MiddleRightButton;
        private Border BottomLeftButton;
        private Border BottomCenterButton;
        private Border BottomRightButton;
        /// <summary>
        /// One brush pair is shared by all eight handles, so changing a brush recolours every
        /// handle.
        /// </summary>
        private SolidColorBrush buttonBG = new SolidColorBrush(Colors.White);
        private SolidColorBrush buttonStroke = new SolidColorBrush(Colors.Black);

        // Template children
        private Grid m_RootElement;
        private Border m_FocusVisual;
        private Viewbox m_PanelBody;
        /// <summary>
        /// Stays null unless OnlyInPrison was on when the template was applied or was switched on
        /// later.
        /// </summary>
        private Canvas parentCanvas;
        /// <summary>
        /// Cached parent size, 0 until getParentSize first runs. It is refreshed only through the
        /// canvas SizeChanged subscription, which exists only while OnlyInPrison is on.
        /// </summary>
        private double parentWidth;
        private double parentHeight;

        // Other members
        private double buttonSize = 10;
        private double buttonBorderSize = 1;
        private bool resizing = false;
        /// <summary>
        /// Pointer position relative to this panel at the last press or step. Move and resize
        /// handlers subtract it to get only the delta since the previous event.
        /// </summary>
        private Point startPoint;

        private bool isMoving = false;

        #endregion

         public ResizablePanel()
        {
            this.GotFocus += new RoutedEventHandler(ResizablePanel_GotFocus);
            this.SizeChanged += new SizeChangedEventHandler(ResizablePanel_SizeChanged);         
            // Makes the control take the default style keyed by this type, which is where the
            // named template parts come from.
            this.DefaultStyleKey = typeof(ResizablePanel);
        }    

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The 'as' casts leave a field null when the part is missing or has another type.
            m_RootElement = GetTemplateChild("RootElement") as Grid;
            m_FocusVisual = GetTemplateChild("FocusVisual") as Border;            
            m_PanelBody = GetTemplateChild("PanelBody") as Viewbox;
            // Everything below depends on RootElement being found. PanelBody is used without its
            // own null check, so the template needs both parts.
            if (m_RootElement != null)
            {               
                m_RootElement.MouseLeftButtonDown += new MouseButtonEventHandler(m_RootElement_MouseLeftButtonDown);
                m_PanelBody.MouseLeftButtonDown += new MouseButtonEventHandler(m_PanelBody_MouseLeftButtonDown);
                m_PanelBody.MouseLeftButtonUp += new MouseButtonEventHandler(m_PanelBody_MouseLeftButtonUp);
                m_PanelBody.MouseMove += new MouseEventHandler(m_PanelBody_MouseMove);
                if (OnlyInPrison)
                {
                    // This is a hard cast, so with OnlyInPrison set before the template is applied
                    // the panel's Parent must be a Canvas. The property-changed callback uses a
                    // soft cast instead.
                    parentCanvas = (Canvas)this.Parent;
                    parentCanvas.SizeChanged += new SizeChangedEventHandler(parentCanvas_SizeChanged);                  
                    getParentSize();
                }
                // The handles are added after the template's own children, so they are later
                // children of the Grid.
                addButtons();
            }
        }

        /// <summary>
        /// Prefers ActualWidth/ActualHeight and falls back to the canvas's Width/Height when
        /// ActualWidth is still 0 before layout. Both sizes come from the same source, chosen by
        /// ActualWidth alone. If the left or top edge is at or past the parent's far edge, that
        /// edge is moved back to 0. The zero-step updateWidth/updateHeight calls then let their
        /// clamps shrink the panel to fit. Example: parent 300 wide, Left 250, Width 100: Left
        /// stays, since 250 &lt; 300, and updateWidth(0) cuts Width to 300 − 250 = 50, or to
        /// MinWidth if that is larger.
        /// </summary>
        private void getParentSize()
        {
            if (parentCanvas == null)
                return;
            if (parentCanvas.ActualWidth != 0)
            {
                parentWidth = parentCanvas.ActualWidth;
                parentHeight = parentCanvas.ActualHeight;
            }
            else
            {
                parentWidth = parentCanvas.Width;
                parentHeight = parentCanvas.Height;
            }
            if (Canvas.GetLeft(this) >= parentWidth)
                Canvas.SetLeft(this, 0);
            if (Canvas.GetTop(this) >= parentHeight)
                Canvas.SetTop(this, 0);
            updateWidth(0);
            updateHeight(0);
        }

        private void parentCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            getParentSize();
        }

        /// <summary>
        /// Moves the panel to the canvas origin and gives it the size that Helps.FitTosize returns
        /// for the given size against the cached parent size.
        /// </summary>
        private void FitContainerToParent(double containerWidth, double containerHeight)
        {
            Size fitSize = Helps.FitTosize(new Size(containerWidth, containerHeight), new Size(parentWidth, parentHeight));
            Canvas.SetLeft(this, 0);
            Canvas.SetTop(this, 0);
            Width = fitSize.Width;
            Height = fitSize.Height;
        }


        #region CORNER RESIZING

        /// <summary>
        /// Shared by all eight handles. Releasing capture on the sender and clearing the flag ends
        /// the resize for whichever handle held it.
        /// </summary>
        private void ResizeButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((Border)sender).ReleaseMouseCapture();
            resizing = false;
        }

        /// <summary>
        /// Capturing the mouse on the small handle keeps its MouseMove events coming when the
        /// pointer leaves it. Every handle shares this one resizing flag, so each move handler
        /// checks it first.
        /// </summary>
        private void ResizeButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!Resizable) return;
            ((Border)sender).CaptureMouse();
            resizing = true;
            startPoint = e.GetPosition(this);

        }

        #region VERTICAL RESIZING
        /// <summary>
        /// A positive offset (dragging down) raises Top and lowers Height by the same amount, so
        /// the bottom edge stays put. Example: Top 100, Height 200, drag down 10 gives Top 110 and
        /// Height 190.
        /// </summary>
        private void TopCenterButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (!resizing)
                return;
            double TopOffset = e.GetPosition(this).Y - startPoint.Y;
            if (IsFixSize)
            {
                fixByHeightTopCenterButton(TopOffset);
            }
            else
            {
                updateHeightAndCanvasTop(TopOffset);
            }
            startPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Only the bottom edge moves. Example: dragging down 15 on a 200-high panel gives Height
        /// 215, subject to the parent and MinHeight clamps in updateHeight.
        /// </summary>
        private void BottomCenterButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (!resizing)
                return;
            double BottomOffset = e.GetPosition(this).Y - startPoint.Y;
            if (IsFixSize)
            {
                fixByHeight(BottomOffset);
            }
            else
            {
                updateHeight(BottomOffset);
            }
            startPoint = e.GetPosition(this);
        }
        #endregion

        #region Top Left RESIZING
        /// <summary>
        /// Without IsFixSize the X and Y deltas act independently: X moves the left edge and Y
        /// moves the top edge. With IsFixSize only the X delta is used, and the height follows it
        /// by the ratio.
        /// </summary>
        private void TopLeftButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (!resizing)
                return;
            var pt = e.GetPosition(this);
            var leftOffset = pt.X - startPoint.X;
            if (IsFixSize)
            {
                fixByWidthLeftButton(leftOffset);
            }
            else
            {
                updateWidthAndCanvasLeft(leftOffset);
                var TopOffset = e.GetPosition(this).Y - startPoint.Y;
                updateHeightAndCanvasTop(TopOffset);
            }
            startPoint = e.GetPosition(this);
        }
        #endregion

        #region Middle Left RESIZING
        /// <summary>
        /// With IsFixSize this shares fixByWidthLeftButton with the top-left handle, so the top
        /// edge moves along with the left edge.
        /// </summary>
        private void MiddleLeftButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (!resizing)
                return;
            double leftOffset = e.GetPosition(this).X - startPoint.X;
            if (IsFixSize)
            {
                fixByWidthLeftButton(leftOffset);
            }
            else
            {
                updateWidthAndCanvasLeft(leftOffset);
            }
            startPoint = e.GetPosition(this);
        }
        #endregion

        #region Bottom Left RESIZING
        /// <summary>
        /// X moves the left edge and Y moves the bottom edge, so the top-right corner stays fixed
        /// when IsFixSize is off.
        /// </summary>
        private void BottomLeftButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (!resizing)
                return;
            var pt = e.GetPosition(this);
            var leftOffset = pt.X - startPoint.X;
            if (IsFixSize)
            {
                fixByWidthLeftBottom(leftOffset);
            }
            else
            {
                updateWidthAndCanvasLeft(leftOffset);
                var BottomOffset = e.GetPosition(this).Y - startPoint.Y;
                updateHeight(BottomOffset);
            }
            startPoint = e.GetPosition(this);
        }
        #endregion

        #region Top Right RESIZING
        /// <summary>
        /// X moves the right edge and Y moves the top edge, so the bottom-left corner stays fixed
        /// when IsFixSize is off.
        /// </summary>
        private void TopRightButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (!resizing)
                return;
            var pt = e.GetPosition(this);
            var rightOffset = pt.X - startPoint.X;
            if (IsFixSize)
            {
                fixByWidthRightTop(rightOffset);
            }
            else
            {
                updateWidth(rightOffset);
                var TopOffset = e.GetPosition(this).Y - startPoint.Y;
                updateHeightAndCanvasTop(TopOffset);
            }
            startPoint = e.GetPosition(this);
        }
        #endregion

        #region Middle Right RESIZING
        /// <summary>
        /// With IsFixSize the bottom edge also moves, by the ratio-scaled step that fixByWidth
        /// computes.
        /// </summary>
        private void MiddleRightButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (!resizing)
                return;
            var pt = e.GetPosition(this);
            var rightOffset = pt.X - startPoint.X;
            if (IsFixSize)
            {
                fixByWidth(rightOffset);
            }
            else
            {
                updateWidth(rightOffset);
            }
            startPoint = e.GetPosition(this);
        }
        #endregion

        /// <summary>
        /// Clears only the resize flag. Handle mouse capture and isMoving are left as they are.
        /// </summary>
        public void LostFocus()
        {
            resizing = false;
        }
        #region Bottom Right RESIZING
        /// <summary>
        /// Without IsFixSize the right and bottom edges follow the X and Y deltas independently.
        /// With IsFixSize the height follows the width step by the ratio.
        /// </summary>
        private void BottomRightButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (!resizing)
                return;
            var pt = e.GetPosition(this);
            var rightOffset = pt.X - startPoint.X;

            if (IsFixSize)
            {
                fixByWidth(rightOffset);
            }
            else
            {
                updateWidth(rightOffset);
                var BottomOffset = e.GetPosition(this).Y - startPoint.Y;
                updateHeight(BottomOffset);
            }
            startPoint = e.GetPosition(this);
        }
        #endregion

        #region fix size Event
        /// <summary>
        /// Caps a horizontal step for ratio-keeping resizes. For growth, a box offset wide and
        /// offset × Height/Width high is passed to Helps.FitTosize along with the free room. If the
        /// returned width is smaller than the step, that width becomes the step. For shrinking (an
        /// offset of 0 included), the room is how far the panel can shrink before reaching
        /// MinWidth/MinHeight, and the negated returned width caps the step. Width and Height must
        /// be real and non-zero for the ratio.
        /// </summary>
        private double checkHOffset(double offset, Size Prison)
        {
            if (offset > 0)
            {
                Size S = Helps.FitTosize(new Size(offset, offset * this.Height / this.Width),Prison);
                if (S.Width < offset) offset = S.Width;
            }
            else
            {
                Size S = Helps.FitTosize(new Size(-offset, -offset * this.Height / this.Width), new Size(this.Width - MinWidth, this.Height - MinHeight));
                if (S.Width < -offset) offset = -S.Width;
            }
            return offset;
        }
        /// <summary>
        /// Works like checkHOffset with the axes swapped: the box is built from the height step,
        /// and the returned height caps it.
        /// </summary>
        private double checkVOffset(double offset, Size Prison)
        {
            if (offset > 0)
            {
                Size S = Helps.FitTosize(new Size(offset * this.Width / this.Height, offset), Prison);
                if (S.Height < offset) offset = S.Height;
            }
            else
            {
                Size S = Helps.FitTosize(new Size(- offset * this.Width / this.Height,- offset), new Size(this.Width - MinWidth, this.Height - MinHeight));
                if (S.Height < -offset) offset = -S.Height;
            }
            return offset;
        }
        /// <summary>
        /// Resizes from the right edge while keeping the ratio. Voffset = Hoffset × Height / Width
        /// is taken before either side changes. Example: 200×100 with Hoffset 20 gives Voffset 10
        /// and a result of 220×110. updateWidth and updateHeight then clamp each side separately,
        /// so parent or minimum limits can still change the ratio.
        /// </summary>
        private void fixByWidth(double Hoffset)
        {
            double Voffset;
            // Free room to the right of and below the panel. It goes negative if the panel already
            // overflows the parent, and Width, Height and parentWidth must be real numbers for the
            // clamp to mean anything. The parent's size is read only with OnlyInPrison, so only then
            // is there a room (and growth checked against it); a shrinking step is always checked.
            Size Prison = OnlyInPrison ? new Size(parentWidth - Canvas.GetLeft(this) - this.Width, parentHeight - Canvas.GetTop(this) - this.Height) : new Size();
            if (OnlyInPrison || Hoffset < 0)
                Hoffset=checkHOffset(Hoffset, Prison);
            Voffset = Hoffset * Height / Width;
            updateWidth(Hoffset);
            updateHeight(Voffset);
        }
        /// <summary>
        /// A positive Hoffset widens the panel to the right. Through
        /// updateHeightAndCanvasTop(−Voffset) it also raises Top by Voffset while Height grows by
        /// the same amount, so the bottom edge stays put. Example: 200×100 at Top 50 with Hoffset
        /// 20 gives Voffset 10, Width 220, Top 40 and Height 110.
        /// </summary>
        private void fixByWidthRightTop(double Hoffset) 
        {
            double Voffset;
            // The width is limited by the room to the right of the panel; the height is limited by
            // the room above it (its Top) because growing this corner moves the top edge upward.
            if (OnlyInPrison || Hoffset < 0)
                Hoffset = checkHOffset(Hoffset, OnlyInPrison ? new Size(parentWidth - Canvas.GetLeft(this) - this.Width, Canvas.GetTop(this)) : new Size());
            Voffset = Hoffset * Height / Width;
            updateWidth(Hoffset);
            updateHeightAndCanvasTop(-Voffset);
        }
        /// <summary>
        /// The step is negated so that a drag to the left counts as growth for checkHOffset, and
        /// the result is negated back. For growth the room is the space left of the panel and the
        /// space below it. Voffset keeps the sign of Hoffset, so the height changes by −Voffset.
        /// Example: dragging left 20 on 200×100 gives Voffset −10, Height 110, Left −20 and Width
        /// 220.
        /// </summary>
        private void fixByWidthLeftBottom(double Hoffset) 
        {
            double Voffset;
            if (OnlyInPrison || Hoffset > 0)
                Hoffset = -checkHOffset(-Hoffset, OnlyInPrison ? new Size(Canvas.GetLeft(this), parentHeight - Canvas.GetTop(this) - this.Height) : new Size());
            Voffset = Hoffset * Height / Width;
            updateHeight(-Voffset);
            updateWidthAndCanvasLeft(Hoffset);
        }
        /// <summary>
        /// Serves the top-left and middle-left handles. The left-drag step is negated into growth
        /// and checked against the room to the left (Left) and above (Top), whatever OnlyInPrison
        /// is, and then negated back. Both the left and top edges move, so the bottom-right corner
        /// stays fixed. Example: if a −20 step on 200×100 is not cut, Voffset is −10 and the panel
        /// becomes 220×110, with Left −20 and Top −10.
        /// </summary>
        private void fixByWidthLeftButton(double Hoffset)
        {
            double Voffset;
            Hoffset = checkHOffset(-Hoffset, new Size(Canvas.GetLeft(this),Canvas.GetTop(this)));
            Hoffset = -Hoffset;
            Voffset = Hoffset * Height / Width;
            updateWidthAndCanvasLeft(Hoffset);
            updateHeightAndCanvasTop(Voffset);
        }
        /// <summary>
        /// Same as fixByWidthLeftButton with the vertical step leading. Dragging up 10 on 200×100
        /// gives Hoffset −20, so the left and top edges move out and the right and bottom edges
        /// stay fixed.
        /// </summary>
        private void fixByHeightTopCenterButton(double Voffset)
        {
            double Hoffset;
            Voffset = checkVOffset(-Voffset, new Size(Canvas.GetLeft(this), Canvas.GetTop(this)));
            Voffset = -Voffset;
            Hoffset = Voffset * Width / Height;
            updateWidthAndCanvasLeft(Hoffset);
            updateHeightAndCanvasTop(Voffset);
        }
        /// <summary>
        /// Resizes from the bottom edge while keeping the ratio. Hoffset is derived from the old
        /// Height/Width before either update, then the height and the width to the right are grown
        /// or shrunk.
        /// </summary>
        private void fixByHeight(double Voffset)
        {
            double Hoffset;
            Size Prison = OnlyInPrison ? new Size(parentWidth - Canvas.GetLeft(this) - this.Width, parentHeight - Canvas.GetTop(this) - this.Height) : new Size();
            if (OnlyInPrison || Voffset < 0)
                Voffset = checkVOffset(Voffset, Prison);
            Hoffset = Voffset * Width / Height;
            updateHeight(Voffset);
            updateWidth(Hoffset);
        }
          #endregion
        #region Add or Update Event
        /// <summary>
        /// Adds the step, then clamps. With OnlyInPrison the height may not pass the parent's
        /// bottom (parentHeight − Top). MinHeight is checked last, so it wins when both limits
        /// apply. Example: parentHeight 400, Top 300, Height 80 and a step of +50 give 130, which
        /// is cut to 100. A NaN Height stays NaN, because every comparison with it is false.
        /// </summary>
        private void updateHeight(double Voffset)
        {


            double tempHeight = Height + Voffset;


            if (this.OnlyInPrison && tempHeight > parentHeight - Canvas.GetTop(this))
            {
                tempHeight = parentHeight - Canvas.GetTop(this);
            }
            if (tempHeight < MinHeight)
                tempHeight = MinHeight;
            Height = tempHeight;
        }

        /// <summary>
        /// Moves the top edge by Voffset and changes Height by the opposite amount so the bottom
        /// edge stays put. A panel already at MinHeight cannot shrink further, and a step that
        /// would reach MinHeight or go below it is cut to land exactly on it. Example: Height 60,
        /// MinHeight 20 and Voffset 50 give Voffset 40, so Top rises by 40 and Height becomes 20.
        /// </summary>
        private void updateHeightAndCanvasTop(double Voffset)
        {
            if (Height == MinHeight && Voffset > 0)
                return;
            if (Height - Voffset <= MinHeight)
                Voffset = Height - MinHeight;

            // With OnlyInPrison the top may not go above 0. The step becomes minus the current
            // Top, so the top edge stops at 0.
            if (OnlyInPrison && Canvas.GetTop(this) + Voffset < 0)
            {
                Voffset = -Canvas.GetTop(this);
            }

            // Top is set before updateHeight runs, so its parent clamp measures from the moved top
            // edge.
            Canvas.SetTop(this, Canvas.GetTop(this) + Voffset);
            updateHeight(-Voffset);

        }

        /// <summary>
        /// Mirrors updateHeight on the horizontal axis. Example: parentWidth 500, Left 420, Width
        /// 60 and a step of +40 give 100, which is cut to 80. MinWidth is applied last.
        /// </summary>
        private void updateWidth(double Hoffset)
        {


            double tempWidth = Width + Hoffset;

            if (this.OnlyInPrison && tempWidth > parentWidth - Canvas.GetLeft(this))
                tempWidth = parentWidth - Canvas.GetLeft(this);

            if (tempWidth < MinWidth)
                tempWidth = MinWidth;
            Width = tempWidth;

        }
        /// <summary>
        /// Moves the left edge by Hoffset and changes Width by the opposite amount so the right
        /// edge stays put, with the same MinWidth rules as updateHeightAndCanvasTop. Example with
        /// OnlyInPrison: Left 10 and Hoffset −30 are cut to −10, giving Left 0 and a Width 10
        /// larger.
        /// </summary>
        private void updateWidthAndCanvasLeft(double Hoffset)
        {
            if (Width == MinWidth && Hoffset > 0)
                return;
            if (Width - Hoffset <= MinWidth)
                Hoffset = Width - MinWidth;


            if (OnlyInPrison && Canvas.GetLeft(this) + Hoffset < 0)
            {
                Hoffset = -Canvas.GetLeft(this);
            }


            Canvas.SetLeft(this, Canvas.GetLeft(this) + Hoffset);
            updateWidth(-Hoffset);

        }
        #endregion

        #endregion

    #region MOVING
        /// <summary>
        /// Shifts Canvas.Left/Top by the pointer delta since the last event. With OnlyInPrison the
        /// new position is clamped into the range from 0 to parent size minus panel size. The
        /// far-edge checks run last, so a panel larger than the parent ends with a negative Top or
        /// Left. Example: parent 300 wide, Width 100, Left 180 and a delta of +50 give 230, which
        /// is cut to 200.
        /// </summary>
        private void m_PanelBody_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isMoving)
                return;
            double ytemp = e.GetPosition(this).Y - startPoint.Y;
            double xtemp = e.GetPosition(this).X - startPoint.X;
            double Top = ytemp + Canvas.GetTop(this);
            double Left = xtemp + Canvas.GetLeft(this);
            if (this.OnlyInPrison)
            {
                if (Top < 0)
                {
                    Top = 0;
                }
                if (Top + Height > parentHeight)
                {
                    Top = parentHeight - Height;
                }
                if (Left < 0)
                {
                    Left = 0;
                }
                if (Left + Width > parentWidth)
                {
                    Left = parentWidth - Width;
                }
            }
            Canvas.SetTop(this, Top);
            Canvas.SetLeft(this, Left);
            startPoint = e.GetPosition(this);
        }

        private void m_PanelBody_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture and clearing isMoving ends the drag. Move events after this return
            // at once.
            m_PanelBody.ReleaseMouseCapture();
            isMoving = false;
        }

        private void m_PanelBody_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsMovable) return;
            // Capturing on the body keeps move events arriving when the pointer outruns the panel.
            // startPoint is the same field the handles use for resizing.
            m_PanelBody.CaptureMouse();
            isMoving = true;
            startPoint = e.GetPosition(this);
        }
        #endregion

        /// <summary>
        /// Scales the base handle size and border width by separate horizontal and vertical
        /// factors. Each handle gets negative margins equal to its own size on all sides. Example:
        /// factors 2 and 0.5 give 20×5 handles, borders of 2 and 0.5, and margins of −20 and −5.
        /// MinWidth and MinHeight are both set to the sum of the two scaled border widths plus 1,
        /// here 3.5. It writes to the handles and to FocusVisual, so it needs the template applied
        /// first.
        /// </summary>
        public void UpdateButtonSize(double widthscale, double heightscale)
        {
            // Either factor being NaN leaves everything unchanged. Zero, negative or infinite
            // factors are not filtered.
            if (double.IsNaN(widthscale) || double.IsNaN(heightscale)) return;
            double tempsize = buttonSize * (widthscale);
            double tempsize1 = buttonSize * (heightscale);
            double tempborder = buttonBorderSize * (widthscale);
            double tempborder1 = buttonBorderSize * (heightscale);
            Thickness tempBorderTime = new Thickness(tempborder, tempborder1, tempborder, tempborder1);
            var buttonMargin = new Thickness(-tempsize, -(tempsize1), -tempsize, -(tempsize1));

            TopLeftButton.Margin = TopCenterButton.Margin = TopRightButton.Margin = buttonMargin;
            MiddleLeftButton.Margin = MiddleRightButton.Margin = buttonMargin;
            BottomLeftButton.Margin = BottomCenterButton.Margin = BottomRightButton.Margin = buttonMargin;
            TopLeftButton.Width = TopCenterButton.Width = TopRightButton.Width = tempsize;
            MiddleLeftButton.Width = MiddleRightButton.Width = tempsize;
            BottomLeftButton.Width = BottomCenterButton.Width = BottomRightButton.Width = tempsize;
            TopLeftButton.Height = TopCenterButton.Height = TopRightButton.Height = tempsize1;
            MiddleLeftButton.Height = MiddleRightButton.Height = tempsize1;
            BottomLeftButton.Height = BottomCenterButton.Height = BottomRightButton.Height = tempsize1;

            TopLeftButton.BorderThickness = tempBorderTime;
            TopCenterButton.BorderThickness = tempBorderTime;
            TopRightButton.BorderThickness = tempBorderTime;
            MiddleLeftButton.BorderThickness = tempBorderTime;
            MiddleRightButton.BorderThickness = tempBorderTime;
            BottomLeftButton.BorderThickness = tempBorderTime;
            BottomCenterButton.BorderThickness = tempBorderTime;
            BottomRightButton.BorderThickness = tempBorderTime;

            m_FocusVisual.BorderThickness = tempBorderTime;

            MinHeight = this.MinWidth = tempborder + tempborder1 + 1;
        }
        /// <summary>
        /// Creates the eight handles at the Grid's corners and edge midpoints, using alignment
        /// alone, with resize cursors that match their direction. No Width or Height is set here,
        /// so the sizes come from UpdateButtonSize. Every handle shares the press and release
        /// handlers and gets its own move handler.
        /// </summary>
        private void addButtons()
        {
            TopLeftButton=new Border() 
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Background = buttonBG,
                BorderBrush=buttonStroke,
                Cursor=Cursors.SizeNWSE
            };
            TopCenterButton = new Border() 
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Background = buttonBG,
                BorderBrush = buttonStroke,
                Cursor = Cursors.SizeNS
            };
            TopRightButton = new Border() 
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Background = buttonBG,
                BorderBrush = buttonStroke,
                Cursor = Cursors.SizeNESW
            };
            MiddleLeftButton = new Border() 
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Background = buttonBG,
                BorderBrush = buttonStroke,
                Cursor = Cursors.SizeWE
            };
            MiddleRightButton = new Border() 
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Background = buttonBG,
                BorderBrush = buttonStroke,
                Cursor = Cursors.SizeWE
            };
            BottomLeftButton = new Border() 
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Background = buttonBG,
                BorderBrush = buttonStroke,
                Cursor = Cursors.SizeNESW
            };
            BottomCenterButton = new Border() 
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Background = buttonBG,
                BorderBrush = buttonStroke,
                Cursor = Cursors.SizeNS
            };
            BottomRightButton = new Border() 
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Background = buttonBG,
                BorderBrush = buttonStroke,
                Cursor = Cursors.SizeNWSE
            };
            m_RootElement.Children.Add(TopLeftButton);
            m_RootElement.Children.Add(TopCenterButton);
            m_RootElement.Children.Add(TopRightButton);
            m_RootElement.Children.Add(MiddleLeftButton);
            m_RootElement.Children.Add(MiddleRightButton);
            m_RootElement.Children.Add(BottomLeftButton);
            m_RootElement.Children.Add(BottomCenterButton);
            m_RootElement.Children.Add(BottomRightButton);
            #region event
            m_RootElement.MouseLeftButtonDown += new MouseButtonEventHandler(m_RootElement_MouseLeftButtonDown);

            BottomRightButton.MouseLeftButtonDown += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonDown);
            BottomRightButton.MouseMove += new MouseEventHandler(BottomRightButton_MouseMove);
            BottomRightButton.MouseLeftButtonUp += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonUp);
            // Setup MiddleRightButton event handlers
            MiddleRightButton.MouseLeftButtonDown += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonDown);
            MiddleRightButton.MouseMove += new MouseEventHandler(MiddleRightButton_MouseMove);
            MiddleRightButton.MouseLeftButtonUp += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonUp);
            // Setup TopRightButton event handlers
            TopRightButton.MouseLeftButtonDown += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonDown);
            TopRightButton.MouseMove += new MouseEventHandler(TopRightButton_MouseMove);
            TopRightButton.MouseLeftButtonUp += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonUp);
            // Setup TopLeftButton event handlers
            TopLeftButton.MouseLeftButtonDown += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonDown);
            TopLeftButton.MouseMove += new MouseEventHandler(TopLeftButton_MouseMove);
            TopLeftButton.MouseLeftButtonUp += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonUp);
            // Setup MiddleLeftButton event handlers
            MiddleLeftButton.MouseLeftButtonDown += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonDown);
            MiddleLeftButton.MouseMove += new MouseEventHandler(MiddleLeftButton_MouseMove);
            MiddleLeftButton.MouseLeftButtonUp += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonUp);
            // Setup BottomLeftButton event handlers
            BottomLeftButton.MouseLeftButtonDown += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonDown);
            BottomLeftButton.MouseMove += new MouseEventHandler(BottomLeftButton_MouseMove);
            BottomLeftButton.MouseLeftButtonUp += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonUp);
            // Setup TopCenterButton event handlers
            TopCenterButton.MouseLeftButtonDown += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonDown);
            TopCenterButton.MouseMove += new MouseEventHandler(TopCenterButton_MouseMove);
            TopCenterButton.MouseLeftButtonUp += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonUp);
            // Setup BottomCenterButton event handlers
            BottomCenterButton.MouseLeftButtonDown += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonDown);
            BottomCenterButton.MouseMove += new MouseEventHandler(BottomCenterButton_MouseMove);
            BottomCenterButton.MouseLeftButtonUp += new MouseButtonEventHandler(ResizeButton_MouseLeftButtonUp);
            #endregion
        }
        #region Events
        private void m_RootElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }


        private void ResizablePanel_GotFocus(object sender, RoutedEventArgs e)
        {
          
        }


        private void ResizablePanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }
        #endregion
}
}
