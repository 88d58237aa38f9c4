/*
 * Overlays a selected IAdornedObject with a frame whose translate transform, rotate transform and
 * Width/Height mirror the object's CanvasLeft/CanvasTop, RotateAngle and size, and lets the user
 * move, rotate and resize it through thumbs. SetAdornedObject (also reached through the
 * _adornedObject dependency property) copies the object's geometry in. Each drag then runs a
 * DragStarted handler, then repeated thumb_MouseMove calls that turn the mouse delta since the
 * previous event into new _x, _y, _angle or size and write them straight back to the object, then
 * thumb_DragCompleted, which resets state and treats two completions within 400 ms as a request to
 * edit. Every assignment to _x, _y or _angle repositions four guide lines through updategridline,
 * using the diagonal length and angle cached by gridControl_SizeChanged. A scale change from
 * GlobalConfig resizes handles, strokes and the keyboard step by the inverse of the scale value.
 */
namespace ValriLia {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    /// <summary>
    /// Provides drag, rotate and resize capabilites to an object.
    /// </summary>
    public partial class PrintAdorner : UserControl {

        #region Class Data

        /// <summary>
        /// Static data for each drag thumb.
        /// </summary>
        private class DragData {
            /// <summary>
            /// The corresponding cursor angle of the current drag thumb. Given in degrees.
            /// </summary>
            public double CursorAngle;

            /// <summary>
            /// The current type of drag.
            /// </summary>
            public DragType DragType;

            /// <summary>
            /// Precalculated angle of this thumb's bound rotate adorner. Only used when <see cref="CurrentDragType"/> equals <see cref="DragType.Rotate"/> and is set when rotation begins.
            /// </summary>
            public double RotateAdornerAngleRad;

            /// <summary>
            /// Sign applied to the delta along the frame's own X axis: -1 makes dragging toward
            /// negative X widen the frame and 1 makes dragging toward positive X widen it;
            /// HeightChange does the same for the Y axis.
            /// </summary>
            public double WidthChange;
            public double HeightChange;
            /// <summary>
            /// VSign and HSignInverse (set per corner in the constructor) give the signs of the
            /// half-size change that is used to shift the frame's origin so the opposite corner
            /// stays put; see the Size case of thumb_MouseMove.
            /// </summary>
            public double VSign;

            /// <summary>
            /// Read only by GetRotateAdornerAngle; when true, the positive half-width or
            /// half-height is used there instead of its negation.
            /// </summary>
            public bool RotateIsLeft = true;
            public bool RotateIsTop = true;
            public double HSignInverse = 1;
        }

        /// <summary>
        /// Data used to control a mouse cursor.
        /// </summary>
        private class CursorData {
            /// <summary>
            /// Transformation that sets the overlapping cursor's position.
            /// </summary>
            public TranslateTransform Translate;

            /// <summary>
            /// Transformation that sets the overlapping cursor's rotation.
            /// </summary>
            public RotateTransform Rotate;

            /// <summary>
            /// The initial angle of the cursor. This must be applied to obtain the final angle.
            /// </summary>
            public double InitAngle;
        }

        /// <summary>
        /// Indicates the current drag type being performed. We don't use the manipulation events here, so we use these constants instead to indicate the current type of drag being performed.
        /// </summary>
        private enum DragType {
            /// <summary>
            /// With None, thumb_MouseMove only tracks the pointer and changes no geometry.
            /// </summary>
            None,
            Size,
            Rotate,
            Move
        }

        #endregion

        #region Member Data

        /// <summary>
        /// Approximation of PI used for angle conversions.
        /// </summary>
        const double PI = 3.14159265;

        //position, size, and angle of main adorner from source object
        double __x = 100;
        double __y;
        /// <summary>
        /// Setting _x, _y or _angle always redraws the guide lines, so a method that sets all
        /// three, such as SetAdornedObject, recomputes them three times; the backing field __x
        /// starts at 100, __y and __angle at 0.
        /// </summary>
        double _x {
            get { return __x; }
            set {
                __x = value;
                updategridline();
            }
        }
        double _y {
            get { return __y; }
            set {
                __y = value;
                updategridline();
            }
        }
        double __angle;
        double _angle {
            get { return __angle; }
            set {
                __angle = value;
                updategridline();
            }
        }

        // this is for dragging operations
        DragType _currentDragOperation = DragType.None;
        /// <summary>
        /// Pointer position relative to this control from the latest thumb_MouseMove; _lastMousePos
        /// keeps the previous one so each event works on the delta between the two.
        /// </summary>
        System.Windows.Point _mousePosRelativeToThis;
        System.Windows.Point _lastMousePos;
        /// <summary>
        /// False only until the first thumb_MouseMove, which records a baseline position and exits
        /// without moving anything; nothing in this class sets it back.
        /// </summary>
        bool _lastMousePosInitialized = false;

        //record off moving position
        System.Windows.Point movefrom;

        // store properties of the resize and rotate thumbs
        Dictionary<Thumb, DragData> _dragData = new Dictionary<Thumb, DragData>();

        // resize thumbs should perserve fix
        bool _preserveFixOnResize = false;

        //auto shift thumb move
        public bool _preserveCenterOnResize = false;
        /// <summary>
        /// When true, moves are axis-locked and need at least 2 units of travel, and keyboard steps
        /// are 10 units instead of 1.
        /// </summary>
        public bool _preserveShiftMove = false;
        //oldposition记录禁止跳帧特性
        System.Windows.Point oldposition;

        //按栅格大小移动的真实值
        double ChildScale = 1;

        /// <summary>
        /// True for 400 ms after a drag completes or a new object is selected; a drag completing
        /// while it is true counts as a double click and calls Edit.
        /// </summary>
        bool isclickonce = false;

        /// <summary>
        /// Data for the current mouse cursor.
        /// </summary>
        CursorData _currentCursorData = new CursorData();

        /// <summary>
        /// 当前拖图块
        /// </summary>
        private Thumb _draggedThumb {
            get {
                return _dragedthumb;
            }
            // Assigning a thumb whose Tag is non-null turns on aspect-ratio locking for the
            // resize; assigning null leaves the flag as it was. Each assignment, null included,
            // also moves keyboard focus to the UserControl that is the content of the
            // application's root visual.
            set {
                _dragedthumb = value;
                if (_dragedthumb != null) {
                    if (_dragedthumb.Tag != null) {
                        _preserveFixOnResize = true;
                    }
                    else {
                        _preserveFixOnResize = false;
                    }
                }
                ((((System.Windows.Application.Current.RootVisual as ContentControl).Content) as UserControl)).Focus();
            }
        }
        private Thumb _dragedthumb;

        /// <summary>
        /// Clip rect of the internal border.
        /// </summary>
        Rect _borderClipRect = new Rect(6, 6, 0, 0);

        /// <summary>
        /// Diagonal length of the frame and the angle of that diagonal in degrees, both set in
        /// gridControl_SizeChanged; they stay 0 until the first size change, and updategridline
        /// then places every guide line exactly on _x or _y.
        /// </summary>
        double z;
        double ctanangle;
        #endregion

        /// <summary>
        /// The four corner thumbs are registered as Size thumbs with their per-corner signs and
        /// thumbMove as a Move thumb. A thumb wired to these handlers but absent from _dragData
        /// makes the dictionary lookups throw KeyNotFoundException.
        /// </summary>
        public PrintAdorner() {
            // Required to initialize variables
            this.InitializeComponent();

            #region Building Event Data

            // resize00 gets -1 for both width and height signs, so dragging it toward negative X
            // or Y enlarges the frame; resize11 gets +1 for both, and resize10 and resize01 each
            // mix one of each.
            _dragData.Add(this.resize00, new DragData() { CursorAngle = 45, DragType = DragType.Size, WidthChange = -1, HeightChange = -1, HSignInverse = -1, VSign = 1 });
            _dragData.Add(this.resize10, new DragData() { CursorAngle = 135, DragType = DragType.Size, WidthChange = 1, HeightChange = -1, HSignInverse = 1, VSign = 1 });
            _dragData.Add(this.resize01, new DragData() { CursorAngle = 135, DragType = DragType.Size, WidthChange = -1, HeightChange = 1, HSignInverse = -1, VSign = -1 });
            _dragData.Add(this.resize11, new DragData() { CursorAngle = 45, DragType = DragType.Size, WidthChange = 1, HeightChange = 1, HSignInverse = 1, VSign = -1 });

            // The handler is removed on Unloaded so the event source no longer holds a reference
            // to, and keeps resizing, a control that has left the tree.
            GlobalConfig.ScaleValueChanged += LayouterConfig_ScaleValueChanged;
            this.Unloaded += PrintAdorner_Unloaded;

            _dragData.Add(thumbMove, new DragData() { CursorAngle = 0, DragType = DragType.Move });

            #endregion

        }

        void PrintAdorner_Unloaded(object sender, RoutedEventArgs e) {
            GlobalConfig.ScaleValueChanged -= LayouterConfig_ScaleValueChanged;
        }

        /// <summary>
        /// The factor is 100 divided by the scale value, so a value of 200 gives 0.5: corner
        /// handles become 5 units wide with -5 margins and all strokes shrink by half. ChildScale
        /// keeps the same factor for keyboard moves.
        /// </summary>
        void LayouterConfig_ScaleValueChanged(object sender, System.EventArgs e) {
            double newscale = 100 / GlobalConfig.CurScaleValue;
            ChildScale = newscale;
            resize01.Width = 10 * newscale; resize10.Width = 10 * newscale; resize11.Width = 10 * newscale; resize00.Width = 10 * newscale;
            resize00.Height = 10 * newscale; resize01.Height = 10 * newscale; resize10.Height = 10 * newscale; resize11.Height = 10 * newscale;
            resize01.Margin = new Thickness(-10 * newscale); resize10.Margin = new Thickness(-10 * newscale); resize11.Margin = new Thickness(-10 * newscale); resize00.Margin = new Thickness(-10 * newscale);
            AdBorder.BorderThickness = new Thickness(newscale);
            pathRotate.Width = 18 * newscale; pathRotate.Height = 18 * newscale;
            pathSize.Width = 22 * newscale; pathSize.Height = 10 * newscale;
            resize00.BorderThickness = new Thickness(newscale); resize01.BorderThickness = new Thickness(newscale);
            resize10.BorderThickness = new Thickness(newscale); resize11.BorderThickness = new Thickness(newscale);
            pathRotate.Width = 18 * newscale; pathRotate.Height = 18 * newscale; pathRotate.Margin = new Thickness(-6 * newscale, -6 * newscale, -6 * newscale, -6 * newscale);
            pathRotate.StrokeThickness = 0.5 * newscale;
            pathRotateRotate.CenterX = pathRotateRotate.CenterY = 6 * newscale;
            pathSize.Width = 22 * newscale; pathSize.Height = 10 * newscale; pathSize.Margin = new Thickness(-11 * newscale, -5 * newscale, -11 * newscale, -5 * newscale);
            pathSize.StrokeThickness = 0.5 * newscale;
            pathSizeRotate.CenterX = 11 * newscale; pathSizeRotate.CenterY = 5 * newscale;
            leftline.StrokeThickness = rightline.StrokeThickness = bottomline.StrokeThickness = topline.StrokeThickness = 0.5 * newscale;
            c1.Width = 9 * newscale; c2.Height = 9 * newscale; c1.Height = newscale; c2.Width = newscale;
            Canvas.SetLeft(c1, -4 * newscale); Canvas.SetTop(c2, -4 * newscale);
            // Guide-line end points depend on the same factor and on the selected paper's canvas
            // offset, so they are recomputed here too.
            setLinePosition(newscale);
        }

        #region Thumb Events

        /// <summary>
        /// Begins a rotation: records the operation and thumb, caches this thumb's angle offset
        /// from the current half-size, and for group containers collapses each member's group
        /// visual and shows gg for the duration of the drag.
        /// </summary>
        private void rotate_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e) {
            _currentDragOperation = DragType.Rotate;

            _draggedThumb = (Thumb)sender;
            // The drag offset is moved into the frame's unrotated coordinates by the inverse
            // rotation; thumb_MouseMove replaces this position with the raw pointer position on
            // its next call.
            Point ptClicked = this.trRotate.Inverse.Transform(new Point(e.HorizontalOffset - _x, e.VerticalOffset - _y));
            _mousePosRelativeToThis.X = ptClicked.X;
            _mousePosRelativeToThis.Y = ptClicked.Y;

            DragData dragData = _dragData[_draggedThumb];
            dragData.RotateAdornerAngleRad = GetRotateAdornerAngle(dragData, this.Width / 2.0, this.Height / 2.0);
            if (_adornedObject is GroupContainer) {
                GroupContainer gc = _adornedObject as GroupContainer;
                foreach (ContainerBase cb in gc.BaseContainers) {
                    cb.GroupVisibility = System.Windows.Visibility.Collapsed;
                }
                this.gg.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// More performance friendly to display the thumb's associated cursor on mouse enter.
        /// </summary>
        private void thumb_MouseEnter(object sender, MouseEventArgs e) {
            // Looks up the thumb's drag type and base cursor angle; ShowCursor throws
            // ArgumentException for any type other than Rotate and Size.
            Thumb thumb = (Thumb)sender;
            DragData dragData = _dragData[thumb];
            ShowCursor(dragData.DragType, e.GetPosition(this), dragData.CursorAngle);
        }

        private void thumb_MouseLeave(object sender, MouseEventArgs e) {
            // While a drag is in progress the cursor stays visible even when the pointer leaves
            // the thumb.
            if (_draggedThumb == null) {
                HideAllCursors();
            }
        }

        /// <summary>
        /// With RotateIsLeft and RotateIsTop true this is Atan2(centerX, centerY) - PI; for a 100
        /// by 100 frame that is Atan2(50, 50) - PI = PI/4 - PI, about -2.356 rad or -135 degrees.
        /// </summary>
        double GetRotateAdornerAngle(DragData data, double centerX, double centerY) {
            double absCenterX;
            if (data.RotateIsLeft) {
                absCenterX = centerX;
            }
            else {
                absCenterX = -(centerX);
            }

            double absCenterY;
            if (data.RotateIsTop) {
                absCenterY = centerY;
            }
            else {
                absCenterY = -(centerY);
            }

            return (Math.Atan2(absCenterX, absCenterY) - (PI));
        }

        double RadFromDeg(double angle) {
            return ((angle * PI) / 180.0);
        }

        double DegFromRad(double angle) {
            return ((angle * 180.0) / PI);
        }

        /// <summary>
        /// Nudges the frame and the object horizontally by one step, or ten when _preserveShiftMove
        /// is set, times ChildScale, so at a scale value of 200 a plain step is 0.5 units;
        /// _adornedObject must be set.
        /// </summary>
        public void ChangeContainerLPosition(bool isleft) {
            int ystep = _preserveShiftMove ? 10 : 1;
            if (isleft) {
                _x -= ystep * ChildScale;
            }
            else {
                _x += ystep * ChildScale;
            }
            trTranslate.X = _x;
            _adornedObject.CanvasLeft = _x;
        }

        /// <summary>
        /// Vertical counterpart of ChangeContainerLPosition with the same step rules; true moves
        /// up.
        /// </summary>
        public void ChangeContainerVPosition(bool istop) {
            int ystep = _preserveShiftMove ? 10 : 1;
            if (istop) {
                _y -= ystep * ChildScale;
            }
            else {
                _y += ystep * ChildScale;
            }
            trTranslate.Y = _y;
            _adornedObject.CanvasTop = _y;
        }

        /// <summary>
        /// Handles every drag kind on each pointer move: the delta since the previous event is
        /// applied according to _currentDragOperation and written both to the transforms and to the
        /// adorned object. Early returns skip the update of _lastMousePos, so a rejected movement
        /// is folded into the next event's delta.
        /// </summary>
        private void thumb_MouseMove(object sender, MouseEventArgs e) {
            _mousePosRelativeToThis = e.GetPosition(this);
            if (_lastMousePosInitialized == false) {
                _lastMousePos.X = _mousePosRelativeToThis.X;
                _lastMousePos.Y = _mousePosRelativeToThis.Y;
                _lastMousePosInitialized = true;
                return;
            }
            DragData dragData;
            Point deltaMouse;
            deltaMouse = new Point();
            deltaMouse.X = _mousePosRelativeToThis.X - _lastMousePos.X;
            deltaMouse.Y = _mousePosRelativeToThis.Y - _lastMousePos.Y;

            // need to update the mouse cursor position to follow the mouse (while still overlapping)
            // But handled differently depending on shift move.
            if (_currentDragOperation != DragType.Move || !_preserveShiftMove) {
                // During an axis-locked move the cursor overlay is instead moved only along the
                // axis actually applied, inside the Move case.
                UpdateCursorPos(_mousePosRelativeToThis);
            }

            switch (_currentDragOperation) {
                case DragType.Move:
                    if (_preserveShiftMove) {
                        // Moves under 2 units on both axes are ignored and, since _lastMousePos is
                        // kept, accumulate until one axis reaches 2. Only the axis with the larger
                        // delta moves, and a tie moves Y: a delta of (3, 3) changes only _y.
                        if (Math.Abs(deltaMouse.X) < 2 && Math.Abs(deltaMouse.Y) < 2) {
                            return;
                        }
                        if (Math.Abs(deltaMouse.X) >= 2 || Math.Abs(deltaMouse.Y) >= 2) {
                            if (Math.Abs(deltaMouse.X) > Math.Abs(deltaMouse.Y)) {
                                if (_currentCursorData.Translate != null) {
                                    _currentCursorData.Translate.X = _mousePosRelativeToThis.X;
                                }

                                _x += deltaMouse.X;
                                trTranslate.X = _x;
                                if (_adornedObject != null) {
                                    _adornedObject.CanvasLeft = _x;
                                }
                            }
                            else {
                                if (_currentCursorData.Translate != null) {
                                    _currentCursorData.Translate.Y = _mousePosRelativeToThis.Y;
                                }

                                _y += deltaMouse.Y;
                                trTranslate.Y = _y;
                                if (_adornedObject != null) {
                                    _adornedObject.CanvasTop = _y;
                                }
                            }
                        }
                    }
                    else {
                        // Free move: both components of the delta are applied unchanged.
                        _x += deltaMouse.X;
                        _y += deltaMouse.Y;

                        trTranslate.X = _x;
                        trTranslate.Y = _y;
                        if (_adornedObject != null) {
                            _adornedObject.CanvasLeft = _x;
                            _adornedObject.CanvasTop = _y;
                        }
                    }

                    break;
                case DragType.Rotate:
                    // The angle comes from the vector from the frame's centre (_x, _y plus half
                    // the size) to the pointer, with Y flipped, plus the offset cached at drag
                    // start. For a 100 by 100 frame at (0, 0) the centre is (50, 50); a pointer at
                    // (0, 0) gives Atan2(50, -50) = 3PI/4 and, with -3PI/4 added, 0 degrees, while
                    // a pointer at (100, 0) gives -3PI/4 - 3PI/4, or -270 degrees.
                    double halfWidth = this.Width / 2.0;
                    double halfHeight = this.Height / 2.0;
                    Point centerPoint = new Point(_x + halfWidth, _y + halfHeight);

                    dragData = _dragData[_draggedThumb];
                    _angle = DegFromRad(Math.Atan2(centerPoint.X - _mousePosRelativeToThis.X, -centerPoint.Y + _mousePosRelativeToThis.Y) + dragData.RotateAdornerAngleRad);

                    trRotate.Angle = _angle;
                    if (_adornedObject != null) {
                        _adornedObject.RotateAngle = _angle;
                    }

                    UpdateCursorAngle();
                    break;
                case DragType.Size:
                    // The pointer delta is rotated back into the frame's own axes, so resizing a
                    // rotated frame follows its edges rather than the screen axes.
                    Point unrotatedDelta = this.trRotate.Inverse.Transform(deltaMouse);
                    dragData = _dragData[_draggedThumb];

                    double dx = unrotatedDelta.X;
                    double dy = unrotatedDelta.Y;
                    // Centre-preserving resize: the delta is doubled and signed per corner because
                    // both opposite edges move; a 5-unit drag of a +1 corner gives dx = 10, the
                    // width grows by 10 and _x moves back by 5. With the aspect lock, dy is
                    // derived from dx in the current height-to-width ratio.
                    if (_preserveCenterOnResize) {
                        dx *= (dragData.WidthChange * 2);
                        if (_preserveFixOnResize) {
                            dy = (dx * this.Height) / (this.Width);
                        }
                        else {
                            dy *= (dragData.HeightChange * 2);
                        }

                        // A change that would make either side negative, or leave it under 1 unit
                        // further down, is dropped for this event.
                        if ((this.Width + dx < 0) ||
                            (this.Height + dy < 0)) {
                            return;
                        }
                        if ((this.Width + dx) < 0.0) {
                            dx = -this.Width;
                        }
                        if ((this.Height + dy) < 0.0) {
                            dy = -this.Height;
                        }
                                            
                        double dxHalf = dx / 2.0;
                        double dyHalf = dy / 2.0;
                        //增加宽度和高度后查看宽度是否大于1
                        double pixewidth = this.Width + dx;
                        double pixeheight = this.Height + dy;
                        if (pixewidth < 1 || pixeheight < 1) {
                            return;
                        }

                        this.Width += dx;
                        this.Height += dy;
                        if (_adornedObject != null) {
                            _adornedObject.Width = this.Width;
                            _adornedObject.Height = this.Height;
                        }
                        _x -= dxHalf;
                        _y -= dyHalf;
                    }
                    else {
                        // Opposite-corner resize: with the aspect lock the larger side drives the
                        // other, so in a 200 by 100 frame dx = 10 gives dy = 5.
                        dx *= dragData.WidthChange;
                        dy *= dragData.HeightChange;
                        if (_preserveFixOnResize) {
                            if (this.Width > this.Height) {
                                dy = (dx * this.Height) / (this.Width);
                            }
                            else {
                                dx = (dy * this.Width) / (this.Height);
                            }
                        }

                        if ((this.Width + dx < 0) ||
                            (this.Height + dy < 0)) {
                            return;
                        }
                        if ((this.Width + dx) < 0.0) {
                            dx = -this.Width;
                        }
                        if ((this.Height + dy) < 0.0) {
                            dy = -this.Height;
                        }

                        double dxHalf = dx / 2.0;
                        double dyHalf = dy / 2.0;

                        // The signed half-change is passed through the inverse rotation to find
                        // how far the origin must shift so the opposite corner stays put. At angle
                        // 0, resize00 dragged by (-4, -6) gives dx = 4, dy = 6, old = (-2, 3),
                        // deltaHalfWidth = -4 and deltaHalfHeight = 6, so _x falls by 4 and _y by
                        // 6; resize11 dragged by (4, 6) gives shifts of 0.
                        Point old = new Point(dragData.HSignInverse * dxHalf, dragData.VSign * dyHalf);
                        Point newOne = this.trRotate.Inverse.Transform(old);

                        double deltaHalfWidth = newOne.X - dxHalf;
                        double deltaHalfHeight = newOne.Y + dyHalf;

                        //增加宽度和高度后查看宽度是否大于1
                        double pixewidth = this.Width + dx;
                        double pixeheight = this.Height + dy;
                        if (pixewidth < 1 || pixeheight < 1) {
                            return;
                        }
                        this.Width += dx;
                        this.Height += dy;
                        if (_adornedObject != null) {
                            _adornedObject.Width = this.Width;
                            _adornedObject.Height = this.Height;
                        }
                        _x += deltaHalfWidth;
                        _y -= deltaHalfHeight;
                    }

                    // Both resize modes end by pushing the new origin to the transform and the
                    // object.
                    trTranslate.X = _x;
                    trTranslate.Y = _y;
                    if (_adornedObject != null) {
                        _adornedObject.CanvasLeft = _x;
                        _adornedObject.CanvasTop = _y;
                    }
                    break;

                case DragType.None:
                default:
                    break;
            }

            // Recorded for every event that gets here, including moves with no drag in progress,
            // so the next delta is always measured from the previous event that reached this
            // point.
            _lastMousePos.X = _mousePosRelativeToThis.X;
            _lastMousePos.Y = _mousePosRelativeToThis.Y;
        }

        /// <summary>
        /// Starts a move or resize, taking the drag type from the thumb's entry in _dragData. Group
        /// containers hide their members' group visuals and show gg; for table containers, any
        /// thumb other than thumbMove clears gg's table control, which thumb_DragCompleted
        /// rebuilds.
        /// </summary>
        private void thumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e) {
            _currentDragOperation = _dragData[((Thumb)sender)].DragType;
            _draggedThumb = (Thumb)sender;
            if (_adornedObject is GroupContainer) {
                GroupContainer gc = _adornedObject as GroupContainer;
                foreach (ContainerBase cb in gc.BaseContainers) {
                    cb.GroupVisibility = System.Windows.Visibility.Collapsed;
                }
                this.gg.Visibility = System.Windows.Visibility.Visible;
            }
            else if (_adornedObject is TableContainer) {
                if (_draggedThumb != this.thumbMove) {
                    this.gg.Content = null;
                }
            }
        }

        /// <summary>
        /// 坐标轴(gridline)调整
        /// </summary>
        void updategridline() {
            //根据angle得到实际angle
            double realan = 360 + _angle;
            // Adding 360 up to three times lifts angles down to -1080 into the non-negative range;
            // -30 becomes 330.
            if (realan < 0) {
                realan = 360 + realan;
            }
            if (realan < 0) {
                realan = 360 + realan;
            }
            // Angles strictly inside 90..180 or 270..360 are mirrored so one sine or cosine of the
            // angle plus the diagonal's angle gives the rotated frame's axis-aligned half-extent;
            // 330 becomes 30.
            if ((realan > 90 && realan < 180) || (realan > 270 && realan < 360)) {
                realan = 360 - realan;
            }
            double realanr = (realan + ctanangle) / 180 * PI;
            double realsin = Math.Sin(realanr) / 2;
            bottomline.Y1 = _y + z * realsin;
            bottomline.Y2 = _y + z * realsin;
            topline.Y1 = _y - z * realsin;
            topline.Y2 = _y - z * realsin;

            realan = 360 - realan;
            realanr = (realan + ctanangle) / 180 * PI;
            double realcos = Math.Cos(realanr) / 2;
            leftline.X1 = _x + z * realcos;
            leftline.X2 = _x + z * realcos;
            rightline.X1 = _x - z * realcos;
            rightline.X2 = _x - z * realcos;
        }

        /// <summary>
        /// Ends any drag: clears the operation and thumb, hides the cursor overlay, restores group
        /// visuals and calls UpdateBase(false) for groups, and rebuilds a table's control if the
        /// drag cleared it. Finally the object's size is set from the frame's ActualWidth and
        /// ActualHeight.
        /// </summary>
        private void thumb_DragCompleted(object sender, DragCompletedEventArgs e) {
            _currentDragOperation = DragType.None;
            _draggedThumb = null;
            HideAllCursors();
            if (_adornedObject is GroupContainer) {
                GroupContainer gc = _adornedObject as GroupContainer;
                foreach (ContainerBase cb in gc.BaseContainers) {
                    cb.GroupVisibility = System.Windows.Visibility.Visible;
                }
                this.gg.Visibility = System.Windows.Visibility.Collapsed;
                gc.UpdateBase(false);
            }
            else if (_adornedObject is TableContainer) {
                if (this.gg.Content == null) {
                    TableControlForAdorner tcfa = new TableControlForAdorner();
                    tcfa.DataContext = _adornedObject;
                    this.gg.Content = tcfa;
                }
            }

            // Double-click detection: a first completion starts a 400 ms timer that clears
            // isclickonce, and a second completion inside that window calls Edit instead.
            // SetAdornedObject also sets the flag, so finishing a drag within 400 ms of selecting
            // an object triggers Edit.
            if (isclickonce == false) {
                isclickonce = true;
                System.Windows.Threading.DispatcherTimer timer1 = new System.Windows.Threading.DispatcherTimer();
                timer1.Interval = TimeSpan.FromMilliseconds(400);
                timer1.Tick += new EventHandler(timer1_Tick);
                timer1.Start();
            }
            else {
                isclickonce = false;
                _adornedObject.Edit();
            }
            if (_adornedObject != null) {
                _adornedObject.Width = this.ActualWidth;
                _adornedObject.Height = this.ActualHeight;
            }
        }

        /// <summary>
        /// Clears the drag state when the button is released on thumbMove, without hiding the
        /// cursor overlay.
        /// </summary>
        private void thumbMove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            _currentDragOperation = DragType.None;
            _draggedThumb = null;
        }

        /// <summary>
        /// Stops the timer so each one ticks only once, then closes the double-click window.
        /// </summary>
        void timer1_Tick(object sender, EventArgs e) {
            System.Windows.Threading.DispatcherTimer timer = sender as System.Windows.Threading.DispatcherTimer;
            timer.Stop();
            timer = null;
            isclickonce = false;
        }

        #endregion

        #region Cursors


        /// <summary>
        /// Clearing Translate turns later UpdateCursorPos calls into no-ops until ShowCursor picks
        /// a cursor again; Rotate keeps its last value.
        /// </summary>
        private void HideAllCursors() {
            this.pathSize.Visibility = Visibility.Collapsed;
            this.pathRotate.Visibility = Visibility.Collapsed;
            _currentCursorData.Translate = null;
        }

        /// <summary>
        /// Shows the Rotate or Size cursor path, points _currentCursorData at that path's
        /// transforms, then sets its angle and position; any other drag type throws.
        /// </summary>
        private void ShowCursor(DragType type, Point pos, double angle) {
            HideAllCursors();

            _currentCursorData.InitAngle = angle;

            switch (type) {
                case DragType.Rotate:
                    this.pathRotate.Visibility = Visibility.Visible;
                    _currentCursorData.Rotate = pathRotateRotate;
                    _currentCursorData.Translate = pathRotateTranslate;
                    break;
                case DragType.Size:
                    this.pathSize.Visibility = Visibility.Visible;
                    _currentCursorData.Rotate = pathSizeRotate;
                    _currentCursorData.Translate = pathSizeTranslate;
                    break;
                default:
                    throw new ArgumentException("Unsupported mouse cursor: " + type);
            }

            UpdateCursorAngle();
            UpdateCursorPos(pos);
        }

        /// <summary>
        /// The cursor angle is the thumb's base angle plus the frame rotation, so a 45-degree
        /// cursor on a frame rotated by 30 degrees points at 75; ShowCursor must have run once so
        /// Rotate is set.
        /// </summary>
        private void UpdateCursorAngle() {
            _currentCursorData.Rotate.Angle = (_currentCursorData.InitAngle + _angle);
        }

        private void UpdateCursorPos(Point pos) {
            UpdateCursorPos(pos.X, pos.Y);
        }

        private void UpdateCursorPos(double x, double y) {
            //this seems to occur even with guards, doing this just to be safe
            if (_currentCursorData.Translate == null) {
                return;
            }

            _currentCursorData.Translate.X = x;
            _currentCursorData.Translate.Y = y;
        }

        #endregion

        /// <summary>
        /// Assigning this property, from code or a binding, runs SetAdornedObject with the new
        /// value through _adornedObjectChanged.
        /// </summary>
        public readonly static System.Windows.DependencyProperty _adornedObjectProperty = System.Windows.DependencyProperty.Register(
                    "_adornedObject", typeof(IAdornedObject), typeof(PrintAdorner),
                    new PropertyMetadata(new System.Windows.PropertyChangedCallback(_adornedObjectChanged)));
        public IAdornedObject _adornedObject {
            get { return (IAdornedObject)GetValue(_adornedObjectProperty); }
            set { SetValue(_adornedObjectProperty, value); }
        }

        private static void _adornedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PrintAdorner ctrl = d as PrintAdorner;
            ctrl.SetAdornedObject((IAdornedObject)e.NewValue);
        }

        /// <summary>
        /// Guide lines run from 2000 units before the selected paper's left or top offset to the
        /// window width or height past it, all times the scale factor; for offset 100, window width
        /// 1000 and factor 0.5 the horizontal lines span -1050 to 450.
        /// </summary>
        private void setLinePosition(double newscale) {
            double childcanvasleft = MainPage.viewModel.SelectedPaper.CanvasLeft;
            double childcanvastop = MainPage.viewModel.SelectedPaper.CanvasTop;
            double viewwidth = MainPage.viewModel.WindowWidth;
            double viewheight = MainPage.viewModel.WindowHeight;
            topline.X1 = bottomline.X1 = (-childcanvasleft - 2000) * newscale;
            leftline.Y1 = rightline.Y1 = (-childcanvastop - 2000) * newscale;
            topline.X2 = bottomline.X2 = (viewwidth - childcanvasleft) * newscale;
            leftline.Y2 = rightline.Y2 = (viewheight - childcanvastop) * newscale;
        }

        /// <summary>
        /// Copies position, angle and size from the object into the frame, picks what gg shows (the
        /// group itself without hit testing, a new table control, or nothing), makes the frame
        /// visible and opens the 400 ms double-click window. Null hides the frame and clears gg
        /// without touching geometry or assigning _adornedObject.
        /// </summary>
        public void SetAdornedObject(IAdornedObject notify) {
            if (notify == null) {
                isclickonce = false;
                this.gg.Content = null;
                this.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            _adornedObject = notify;
            _x = _adornedObject.CanvasLeft;
            _y = _adornedObject.CanvasTop;
            _angle = _adornedObject.RotateAngle;
            this.Width = _adornedObject.Width;
            this.Height = _adornedObject.Height;
            trTranslate.X = _x;
            trTranslate.Y = _y;
            trRotate.Angle = _angle;
            if (notify is GroupContainer) {
                this.gg.IsHitTestVisible = false;
                this.gg.Content = notify;
            }
            else if (notify is TableContainer) {
                this.gg.IsHitTestVisible = true;
                this.gg.Visibility = System.Windows.Visibility.Visible;
                TableControlForAdorner tcfa = new TableControlForAdorner();
                tcfa.DataContext = notify as TableContainer;
                this.gg.Content = tcfa;
            }
            else {
                this.gg.Content = null;
            }
            this.Visibility = System.Windows.Visibility.Visible;
            isclickonce = true;
            System.Windows.Threading.DispatcherTimer timer1 = new System.Windows.Threading.DispatcherTimer();
            timer1.Interval = TimeSpan.FromMilliseconds(400);
            timer1.Tick += new EventHandler(timer1_Tick);
            timer1.Start();
        }

        /// <summary>
        /// Walks down one path of the visual tree, following the first child, or the second when
        /// the first is a Rectangle, and returns the first element whose exact runtime type is
        /// itemType, so subclasses do not match. Returns null for a null start, a leaf, or a
        /// Rectangle-only branch.
        /// </summary>
        private DependencyObject GetClickedItem(DependencyObject clickSource, Type itemType) {
            if (clickSource == null) {
                return null;
            }
            if (clickSource.GetType() == itemType) {
                return clickSource;
            }
            int count = VisualTreeHelper.GetChildrenCount(clickSource);
            if (count == 0) {
                return null;
            }

            if (VisualTreeHelper.GetChild(clickSource, 0).GetType() == typeof(Rectangle)) {
                if (count > 1) {
                    return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 1), itemType);
                }
                else {
                    return null;
                }
            }
            return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 0), itemType);
        }

        /// <summary>
        /// Shows the event's OriginalSource, read as a string, in a message box.
        /// </summary>
        void Adorner_AlignEvent(object sender, RoutedEventArgs e) {
            string align = e.OriginalSource as string;
            MessageBox.Show(align);
        }

        /// <summary>
        /// Turns only the frame, not the adorned object or the cursor; 360 is subtracted, so an
        /// input of 30 is stored as -330, the same orientation.
        /// </summary>
        public void SetAngleValue(double angle) {
            if (_adornedObject == null) return;
            _angle = angle - 360.0;

            trRotate.Angle = _angle;
        }

        /// <summary>
        /// Moves only the frame and guide lines; the adorned object's CanvasLeft is not written,
        /// and SetYValue does the same for the vertical axis.
        /// </summary>
        public void SetXValue(double x) {
            if (_adornedObject == null) return;
            _x = x;
            trTranslate.X = _x;
        }

        public void SetYValue(double y) {
            if (_adornedObject == null) return;
            _y = y;
            trTranslate.Y = _y;
        }
        /// <summary>
        /// 尺寸改变时更新坐标轴参数
        /// </summary>
        private void gridControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            // z is the frame diagonal and ctanangle its angle in degrees, the constant converting
            // radians: a 300 by 400 size gives z = 500 and about 53.13 degrees.
            z = Math.Sqrt(e.NewSize.Height * e.NewSize.Height + e.NewSize.Width * e.NewSize.Width);
            ctanangle = Math.Atan2(e.NewSize.Height, e.NewSize.Width) * 57.29577951308232;
            // For groups, position and angle are reloaded from the object before the lines are
            // redrawn.
            if (_adornedObject is GroupContainer) {
                _x = _adornedObject.CanvasLeft;
                _y = _adornedObject.CanvasTop;
                trTranslate.X = _adornedObject.CanvasLeft;
                trTranslate.Y = _adornedObject.CanvasTop;
                _angle = _adornedObject.RotateAngle;
                trRotate.Angle = _angle;
            }
            updategridline();
        }
        //原有storyboard所更新参数不触发任何事件，建立对外接口用于更新
        public void UpdateFromSource() {
            // The angle is not re-read here; _angle and trRotate keep their current values.
            _x = _adornedObject.CanvasLeft;
            _y = _adornedObject.CanvasTop;
            trTranslate.X = _adornedObject.CanvasLeft;
            trTranslate.Y = _adornedObject.CanvasTop;
            this.Width = _adornedObject.Width;
            this.Height = _adornedObject.Height;
            updategridline();
        }

        /// <summary>
        /// Records the frame origin and the pointer position at the press, only when an object is
        /// adorned.
        /// </summary>
        private void thumbMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (_adornedObject != null) {
                oldposition = new Point(_x, _y);
                movefrom = e.GetPosition(this);
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e) {
        }
    }
}
