/*
 * Interactive crop frame that the user can move, resize and rotate through Thumb handles. Position
 * and angle live in _x, _y and _angle, whose setters push the values straight into the trTranslate
 * and trRotate transforms. A DragStarted handler records which operation and thumb are active,
 * looked up in the _dragData table built in the constructor. Each MouseMove then applies the delta
 * since the previous mouse position, and DragCompleted clears the state. A cursor glyph (pathSize
 * or pathRotate) follows the mouse and turns with the frame. UpdateByScaleChanged resizes the
 * handles and glyphs against the editor's zoom.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace Quarafen.ImageEditor
{
    public partial class CutAdorner : UserControl
    {
        #region 变量声明
        /// <summary>
        /// 正在处理的拖动类型
        /// </summary>
        private DragType _currentDragOperation;
        /// <summary>
        /// 鼠标位置
        /// </summary>
        private Point _mousePosRelativeToThis;
        /// <summary>
        /// 记录最后一次鼠标位置
        /// </summary>
        private Point _lastMousePos;
        /// <summary>
        /// 鼠标光标信息
        /// </summary>
        private CursorData _currentCursorData = new CursorData();
        /// <summary>
        /// 是否初始化
        /// </summary>
        private bool _lastMousePosInitialized = false;
        /// <summary>
        /// Used by the radian/degree helpers and by the angle offset in GetRotateAdornerAngle.
        /// </summary>
        private const double PI = 3.14159265358979323846;
        private Rect _borderClipRect = new Rect(6, 6, 0, 0);
        #endregion
        #region 属性
        /// <summary>
        /// 正在拖拽的对象
        /// </summary>
        private Thumb _draggedThumb { get; set; }
        /// <summary>
        /// x 坐标属性
        /// </summary>
        private double __x;
        /// <summary>
        /// Writing _x also moves the trTranslate transform, so every drag step that changes _x
        /// moves the frame on screen at once; _y below works the same way.
        /// </summary>
        public double _x
        {
            get { return __x; }
            set { __x = value; trTranslate.X = value; }
        }
        /// <summary>
        /// y 坐标属性
        /// </summary>
        private double __y;
        public double _y
        {
            get { return __y; }
            set { __y = value; trTranslate.Y = value; }
        }
        /// <summary>
        /// 角度
        /// </summary>
        private double __angle;
        /// <summary>
        /// Writing _angle turns the trRotate transform. The rotate drag and UpdateCursorAngle both
        /// read it in degrees.
        /// </summary>
        public double _angle
        {
            get { return __angle; }
            set
            {
                __angle = value;
                trRotate.Angle = value;
            }
        }
        #endregion
        #region 辅助结构体
        /// <summary>
        /// 拖拽类型
        /// </summary>
        private enum DragType
        {
            None,
            /// <summary>
            /// Size, Rotate and Move are the types stored in _dragData. None only marks that no
            /// drag is active.
            /// </summary>
            Size,
            Rotate,
            Move
        }
        /// <summary>
        /// 拖拽数据 辅助结构体
        /// </summary>
        private class DragData
        {
            /// <summary>
            /// Base angle in degrees for the cursor glyph. UpdateCursorAngle adds the frame's
            /// current angle to it.
            /// </summary>
            public double CursorAngle;
            public DragType DragType;
            /// <summary>
            /// Filled at the start of each rotate drag by GetRotateAdornerAngle. It is the radian
            /// offset that makes grabbing the corner give no rotation until the mouse moves.
            /// </summary>
            public double RotateAdornerAngleRad;

            #region 拖动 设置
            /// <summary>
            /// WidthChange and HeightChange are -1, 0 or 1. They turn a mouse delta in the frame's
            /// own axes into a size change. For example, on the left and top handles, moving toward
            /// the outside gives a negative delta, and multiplying by -1 makes it growth.
            /// </summary>
            public double WidthChange;
            public double HeightChange;
            /// <summary>
            /// They pick which corner's offset from the center GetRotateAdornerAngle uses.
            /// </summary>
            public bool RotateIsLeft = true;
            public bool RotateIsTop = true;
            /// <summary>
            /// Sign factors for the half-size shift that keeps the opposite edge in place while
            /// resizing. The left and top sides use HSignInverse -1 and VSign 1; the right and
            /// bottom sides use 1 and -1.
            /// </summary>
            public double HSignInverse = 1;
            public double VSign;
            #endregion
        }
        /// <summary>
        /// 鼠标光标 辅助结构体
        /// </summary>
        private class CursorData
        {
            /// <summary>
            /// Translate and Rotate point at the transforms of the visible glyph, so one code path
            /// moves either glyph. A null Translate means no glyph is tracking the mouse.
            /// </summary>
            public TranslateTransform Translate;
            public RotateTransform Rotate;
            public double InitAngle;
        }
        #endregion

        /// <summary>
        /// Maps each handle to its drag settings. Every handler that receives a Thumb looks it up
        /// here, so a thumb missing from this table throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Thumb, DragData> _dragData = new Dictionary<Thumb, DragData>();

        public CutAdorner()
        {
            // Required to initialize variables
            InitializeComponent();
            #region 控制点信息 赋值
            // Corner handles change both size axes. Top-left and bottom-right share the 45° glyph,
            // and the other two corners use 135°.
            _dragData.Add(resize00, new DragData { CursorAngle = 45, DragType = DragType.Size, WidthChange = -1, HeightChange = -1, HSignInverse = -1, VSign = 1 });
            _dragData.Add(resize10, new DragData { CursorAngle = 135, DragType = DragType.Size, WidthChange = 1, HeightChange = -1, HSignInverse = 1, VSign = 1 });
            _dragData.Add(resize01, new DragData { CursorAngle = 135, DragType = DragType.Size, WidthChange = -1, HeightChange = 1, HSignInverse = -1, VSign = -1 });
            _dragData.Add(resize11, new DragData { CursorAngle = 45, DragType = DragType.Size, WidthChange = 1, HeightChange = 1, HSignInverse = 1, VSign = -1 });

            // Edge handles zero the other axis's change, so a top or bottom drag only changes
            // Height and a left or right drag only changes Width.
            _dragData.Add(resizeTop, new DragData { CursorAngle = 90, DragType = DragType.Size, WidthChange = 0, HeightChange = -1, HSignInverse = -1, VSign = 1 });
            _dragData.Add(resizeBottom, new DragData { CursorAngle = 90, DragType = DragType.Size, WidthChange = 0, HeightChange = 1, HSignInverse = 1, VSign = -1 });
            _dragData.Add(resizeLeft, new DragData { CursorAngle = 0, DragType = DragType.Size, WidthChange = -1, HeightChange = 0, HSignInverse = -1, VSign = 1 });
            _dragData.Add(resizeRight, new DragData { CursorAngle = 0, DragType = DragType.Size, WidthChange = 1, HeightChange = 0, HSignInverse = 1, VSign = -1 });

            // Each rotate handle flags its corner, and its glyph angle steps by 90° around the
            // frame.
            _dragData.Add(rotate00, new DragData { CursorAngle = 0, DragType = DragType.Rotate, RotateIsLeft = true, RotateIsTop = true });
            _dragData.Add(rotate10, new DragData { CursorAngle = 90, DragType = DragType.Rotate, RotateIsLeft = false, RotateIsTop = true });
            _dragData.Add(rotate01, new DragData { CursorAngle = 270, DragType = DragType.Rotate, RotateIsLeft = true, RotateIsTop = false });
            _dragData.Add(rotate11, new DragData { CursorAngle = 180, DragType = DragType.Rotate, RotateIsLeft = false, RotateIsTop = false });

            // The move handle only needs its type. ShowCursor shows no glyph for it, and
            // thumb_MouseMove applies the raw delta for it.
            _dragData.Add(thumbMove, new DragData { CursorAngle = 0, DragType = DragType.Move });
            #endregion
        }

        /// <summary>
        /// Holds the last factor from UpdateByScaleChanged.
        /// </summary>
        private double ChildScale = 1;
        //根据缩放比例设置控制点的大小
        public void UpdateByScaleChanged(double scalevalue)
        {
            // Inverse of the zoom percentage. With scalevalue 200 the factor is 0.5, so a 10-unit
            // handle is sized 5 and still shows about 10 pixels wide on a view zoomed to 200%.
            double scale = 100 / scalevalue;//toscale
            ChildScale = scale;
            resize01.Width = 10 * scale;
            resize10.Width = 10 * scale;
            resize11.Width = 10 * scale;
            resize00.Width = 10 * scale;

            resize00.Height = 10 * scale;
            resize01.Height = 10 * scale;
            resize10.Height = 10 * scale;
            resize11.Height = 10 * scale;
            // Margins scale with the same factor as the sizes, so the handles stay placed the same
            // relative to the border at any zoom.
            resize01.Margin = new Thickness(-10 * scale);
            resize10.Margin = new Thickness(-10 * scale);
            resize11.Margin = new Thickness(-10 * scale);
            resize00.Margin = new Thickness(-10 * scale);

            rotate00.Width = 30 * scale;
            rotate01.Width = 30 * scale;
            rotate10.Width = 30 * scale;
            rotate11.Width = 30 * scale;
            rotate00.Height = 30 * scale;
            rotate01.Height = 30 * scale;
            rotate10.Height = 30 * scale;
            rotate11.Height = 30 * scale;
            rotate00.Margin = new Thickness(-30 * scale);
            rotate01.Margin = new Thickness(-30 * scale);
            rotate10.Margin = new Thickness(-30 * scale);
            rotate11.Margin = new Thickness(-30 * scale);


            resizeTop.Width = 10 * scale;
            resizeRight.Width = 10 * scale;
            resizeBottom.Width = 10 * scale;
            resizeLeft.Width = 10 * scale;
            resizeTop.Height = 10 * scale;
            resizeRight.Height = 10 * scale;
            resizeBottom.Height = 10 * scale;
            resizeLeft.Height = 10 * scale;
            resizeTop.Margin = new Thickness(-10 * scale);
            resizeRight.Margin = new Thickness(-10 * scale);
            resizeBottom.Margin = new Thickness(-10 * scale);
            resizeLeft.Margin = new Thickness(-10 * scale);



            // Border and handle strokes stay about one screen pixel thick at every zoom.
            AdBorder.BorderThickness = new Thickness(scale);

            pathRotate.Width = 18 * scale;
            pathRotate.Height = 18 * scale;

            pathSize.Width = 22 * scale;
            pathSize.Height = 10 * scale;


            resizeLeft.BorderThickness = new Thickness(scale);
            resizeRight.BorderThickness = new Thickness(scale);
            resizeTop.BorderThickness = new Thickness(scale);
            resizeBottom.BorderThickness = new Thickness(scale);
            resize00.BorderThickness = new Thickness(scale);
            resize01.BorderThickness = new Thickness(scale);
            resize10.BorderThickness = new Thickness(scale);
            resize11.BorderThickness = new Thickness(scale);

            //箭头设置
            pathRotate.Width = 18 * scale;
            pathRotate.Height = 18 * scale;
            // The rotate glyph's margin and its rotation center (line below) both scale with the
            // zoom factor, so at any zoom the glyph turns about the same point of its own shape.
            pathRotate.Margin = new Thickness(-6 * scale, -6 * scale, -6 * scale, -6 * scale);
            pathRotate.StrokeThickness = 0.5 * scale;
            pathRotateRotate.CenterX = pathRotateRotate.CenterY = 6 * scale;

            // The size glyph is 22 by 10 before scaling. Its negative margins are half of those
            // values, and its rotation center is set to (11, 5) times the factor.
            pathSize.Width = 22 * scale;
            pathSize.Height = 10 * scale;
            pathSize.Margin = new Thickness(-11 * scale, -5 * scale, -11 * scale, -5 * scale);
            pathSize.StrokeThickness = 0.5 * scale;
            pathSizeRotate.CenterX = 11 * scale;
            pathSizeRotate.CenterY = 5 * scale;


            c1.Width = 9 * scale;
            c2.Height = 9 * scale;
            c1.Height = 1 * scale;
            c2.Width = 1 * scale;
            Canvas.SetLeft(c1, -4 * scale);
            Canvas.SetTop(c2, -4 * scale);
        }


        #region 事件处理程序
        /// <summary>
        /// 旋转按钮开始拖拽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rotate_DragStarted(object sender, DragStartedEventArgs e)
        {
            _currentDragOperation = DragType.Rotate;
            _draggedThumb = (Thumb)sender;
            // Removes the frame's translation from the drag start offset, then undoes the
            // rotation, giving the point in the frame's unrotated axes.
            Point p = trRotate.Inverse.Transform(new Point(e.HorizontalOffset - _x, e.VerticalOffset - _y));
            _mousePosRelativeToThis.X = p.X;
            _mousePosRelativeToThis.Y = p.Y;
            DragData data = _dragData[_draggedThumb];
            // The offset comes from half of the control's current Width and Height, so it matches
            // the frame size at the moment the drag starts.
            data.RotateAdornerAngleRad = GetRotateAdornerAngle(data, (Width) / 2, (Height) / 2);
        }

        /// <summary>
        /// 鼠标进入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            Thumb thumb = (Thumb)sender;
            DragData data = _dragData[thumb];
            // The glyph's starting angle comes from the handle's table entry, and the glyph is
            // placed at the mouse position in this control's coordinates.
            ShowCursor(data.DragType, e.GetPosition(this), data.CursorAngle);
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            // While a drag is active the glyph stays visible even when the mouse slips off the
            // handle. thumb_DragCompleted hides it instead.
            if (_draggedThumb == null)
                HideAllCursors();
        }

        /// <summary>
        /// 计算旋转角度 公式
        /// </summary>
        /// <param name="data"></param>
        /// <param name="centerX"></param>
        /// <param name="centerY"></param>
        /// <returns></returns>
        private double GetRotateAdornerAngle(DragData data, double centerX, double centerY)
        {
            // Atan2 takes the x offset first here, so the angle is measured from the vertical
            // axis. That matches the argument order used in the rotate branch of thumb_MouseMove.
            double xOffset;
            if (data.RotateIsLeft)
                xOffset = centerX;
            else
                xOffset = -centerX;
            double yOffset;
            if (data.RotateIsTop)
                yOffset = centerY;
            else
                yOffset = -centerY;

            // Example with a 100×100 frame and the top-left handle: Atan2(50, 50) is π/4, and
            // subtracting π gives -3π/4 (about -135°).
            return Math.Atan2(xOffset, yOffset) - PI;
        }

        /// <summary>
        /// 角度转弧度
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        private double RadFromDeg(double angle)
        {
            return angle * PI / 180;
        }
        /// <summary>
        /// 弧度转角度
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        private double DegFromRad(double angle)
        {
            return angle * 180 / PI;
        }
        /// <summary>
        /// 鼠标移动的回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void thumb_MouseMove(object sender, MouseEventArgs e)
        {
            // The first MouseMove after construction only records the position and returns.
            // _lastMousePosInitialized is never reset, so every later move is measured from the
            // previous one.
            _mousePosRelativeToThis = e.GetPosition(this);
            if (!_lastMousePosInitialized)
            {
                _lastMousePos.X = _mousePosRelativeToThis.X;
                _lastMousePos.Y = _mousePosRelativeToThis.Y;
                _lastMousePosInitialized = true;
                return;
            }
            Point deltaPos = new Point();
            DragData data;
            deltaPos.X = _mousePosRelativeToThis.X - _lastMousePos.X;
            deltaPos.Y = _mousePosRelativeToThis.Y - _lastMousePos.Y;
            // The glyph follows the mouse for resize and rotate drags. A Move drag gets no glyph
            // position update here.
            if (_currentDragOperation != DragType.Move)
            {
                UpdateCursorPos(_mousePosRelativeToThis);
            }
            switch (_currentDragOperation)
            {
                case DragType.Move:
                    // Moving adds the raw mouse delta to the translation, so the frame follows the
                    // mouse one to one.
                    _x += deltaPos.X; _y += deltaPos.Y;
                    break;
                case DragType.Rotate:
                    double halfWidth = Width / 2;
                    double halfHeight = Height / 2;
                    Point center = new Point(_x + halfWidth, _y + halfHeight);
                    data = _dragData[_draggedThumb];
                    // The angle between the center and the mouse, plus the offset stored at drag
                    // start. Example with a 100×100 frame at _x = _y = 0 and the top-left handle:
                    // with the mouse at (0, 0), Atan2(50, -50) = 3π/4, and adding -3π/4 gives 0°,
                    // so the frame does not jump when the drag begins.
                    _angle = DegFromRad(Math.Atan2(center.X - _mousePosRelativeToThis.X, -center.Y + _mousePosRelativeToThis.Y) + data.RotateAdornerAngleRad);
                    // The glyph angle adds the frame angle, so the glyph turns along with the
                    // frame.
                    UpdateCursorAngle();
                    break;
                case DragType.Size:
                    // The screen delta is rotated back into the frame's own axes. In a frame
                    // turned 90°, a horizontal mouse move changes Height, not Width.
                    Point delta = trRotate.Inverse.Transform(deltaPos);
                    data = _dragData[_draggedThumb];
                    double widthOffset = delta.X;
                    widthOffset *= data.WidthChange;
                    double heightOffset = delta.Y;
                    heightOffset *= data.HeightChange;

                    // A step that would make either size negative is dropped whole. Because this
                    // return skips the update of _lastMousePos at the end, the next move is
                    // measured from the older position and the skipped distance adds up.
                    if (Width + widthOffset < 0 || Height + heightOffset < 0)
                        return;

                    if (Width + widthOffset < 0)
                        widthOffset = -Width;

                    if (Height + heightOffset < 0)
                        heightOffset = -Height;

                    double halfWidthOffset = widthOffset / 2;
                    double halfHeightOffset = heightOffset / 2;
                    // Half of the size change, signed per side and rotated back. The offsets below
                    // shift the translation so the edge opposite the dragged handle stays put. At
                    // 0° the right handle dragged by 10 gives halfSizeDiff (5, 0) and offsetX 5 -
                    // 5 = 0, so _x stays. The left handle dragged outward by 10 gives (-5, 0) and
                    // offsetX -10, so the left edge moves with the mouse.
                    Point halfSizeDiff = new Point(data.HSignInverse * halfWidthOffset, data.VSign * halfHeightOffset);
                    Point rotatedHalfSizeDiff = trRotate.Inverse.Transform(halfSizeDiff);
                    double offsetX = rotatedHalfSizeDiff.X - halfWidthOffset;
                    // For the top handle dragged up by 10 at 0°, halfHeightOffset is 5 and VSign
                    // is 1, so offsetY is 5 + 5 = 10 and _y drops by 10. For the bottom handle,
                    // VSign -1 makes offsetY 0.
                    double offsetY = rotatedHalfSizeDiff.Y + halfHeightOffset;

                    // Size and translation change in the same step, so the frame does not flicker
                    // between an old position and a new size.
                    Width += widthOffset;
                    Height += heightOffset;
                    _x += offsetX;
                    _y -= offsetY;
                    break;
            }
            // Saving the position here makes every completed step use only the delta since the
            // previous event.
            _lastMousePos.X = _mousePosRelativeToThis.X;
            _lastMousePos.Y = _mousePosRelativeToThis.Y;
        }


        /// <summary>
        /// 开始拖拽时的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Resize and move drags start here, taking their type from the table. Rotate handles
            // use rotate_DragStarted instead, which also computes the corner offset.
            _currentDragOperation = _dragData[((Thumb)sender)].DragType;
            _draggedThumb = (Thumb)sender;
        }


        /// <summary>
        /// 拖拽结束后的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Ending any drag clears the active thumb, which lets thumb_MouseLeave hide the glyph
            // again, and hides it now.
            _currentDragOperation = DragType.None;
            _draggedThumb = null;
            HideAllCursors();
        }
        #endregion

        Point movefrom;
        #region 拖拽处理
        private void thumbMove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike thumb_DragCompleted, a plain button release on the move handle clears the
            // drag state but leaves the glyph visibility as it is.
            _currentDragOperation = DragType.None;
            _draggedThumb = null;
        }
        private Point oldposition;
        /// <summary>
        /// 隐藏所有光标
        /// </summary>
        private void HideAllCursors()
        {
            // Both glyphs are collapsed, and clearing Translate turns UpdateCursorPos into a no-op
            // until ShowCursor picks a glyph again.
            pathSize.Visibility = Visibility.Collapsed;
            pathRotate.Visibility = Visibility.Collapsed;
            _currentCursorData.Translate = null;
        }

        /// <summary>
        /// 显示光标
        /// </summary>
        /// <param name="type"></param>
        /// <param name="pos"></param>
        /// <param name="angle"></param>
        private void ShowCursor(DragType type, Point pos, double angle)
        {
            // Hiding first ensures at most one glyph is visible and tracked after a handle is
            // entered.
            HideAllCursors(); //重置
            // The handle's base angle is stored before the glyph is chosen; UpdateCursorAngle adds
            // the frame angle to it.
            _currentCursorData.InitAngle = angle;
            switch (type) //设置
            {
                case DragType.Rotate:
                    pathRotate.Visibility = Visibility.Visible;
                    _currentCursorData.Rotate = pathRotateRotate;
                    _currentCursorData.Translate = pathRotateTranslate;
                    break;
                case DragType.Size:
                    pathSize.Visibility = Visibility.Visible;
                    _currentCursorData.Rotate = pathSizeRotate;
                    _currentCursorData.Translate = pathSizeTranslate;
                    break;
                case DragType.Move:
                    // The move cursor is not drawn, so nothing is shown for the move thumb.
                    return;
                // Calls from thumb_MouseEnter pass types from the _dragData table, which holds
                // only Size, Rotate and Move entries.
                default:
                    // Any other drag type has no cursor glyph.
                    throw new ArgumentException("Unsupported mouse cursor: " + type);
            }
            // The glyph gets the combined angle and the current mouse position at once, so it does
            // not first appear unturned or at a stale place.
            UpdateCursorAngle();
            UpdateCursorPos(pos);
        }

        /// <summary>
        /// 更新角度
        /// </summary>
        private void UpdateCursorAngle()
        {
            // Example: a 45° resize handle on a frame rotated 30° draws its glyph at 75°.
            _currentCursorData.Rotate.Angle = _currentCursorData.InitAngle + _angle;
        }

        /// <summary>
        /// 更新位置
        /// </summary>
        /// <param name="pos"></param>
        private void UpdateCursorPos(Point pos)
        {
            UpdateCursorPos(pos.X, pos.Y);
        }

        /// <summary>
        /// 更新位置
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        private void UpdateCursorPos(double x, double y)
        {
            // Returns without doing anything after HideAllCursors or on the move handle, since no
            // glyph transform is tracked then.
            if (_currentCursorData.Translate == null)
                return;
            _currentCursorData.Translate.X = x;
            _currentCursorData.Translate.Y = y;
        }
        #endregion

        double z;
        double ctanangle;
        private void gridControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // z is the length of the grid's diagonal, and ctanangle is that diagonal's angle in
            // degrees. For a grid 4 wide and 3 high, z is 5 and the angle is about 36.87°.
            z = Math.Sqrt(e.NewSize.Height * e.NewSize.Height + e.NewSize.Width * e.NewSize.Width);
            ctanangle = Math.Atan2(e.NewSize.Height, e.NewSize.Width) * (180 / PI);
        }

        private void thumbMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stores the frame translation and the mouse position in this control's coordinates
            // when the left button goes down on the move handle.
            oldposition = new Point(_x, _y);
            movefrom = e.GetPosition(this);
        }
    }
}
