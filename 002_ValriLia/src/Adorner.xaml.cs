/*
 * Draws and drives the selection chrome over one canvas object in a Silverlight page: resize,
 * rotate, move and clip thumbs, rotated guide lines, and an inline editor host (gg). Assigning
 * _adornedObject runs SetAdornedObject, which copies the object's position, size and angle into
 * _x, _y, _angle and the trTranslate/trRotate transforms and fills gg according to the object's
 * type. A drag starts in rotate_DragStarted or thumb_DragStarted, which record the drag kind in a
 * static field and take an undo snapshot. thumb_MouseMove then applies mouse deltas to the control
 * and the object, and dragcomplete commits the undo, rounds the geometry and uses a 400 ms timer
 * to treat a quick second completion as a request to edit. Every assignment to _x, _y or _angle
 * recomputes the guide lines, and dragging a guide line shifts layers on the selected paper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;
using System.Windows.Browser;
using GeneralInterFace;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace ValriLia
{
    public partial class Adorner : UserControl
    {

        /// <summary>
        /// Registered under the name "_adornedObject". Every value change goes through
        /// _adornedObjectChanged, so setting the property is enough to rebuild the chrome for a new
        /// object.
        /// </summary>
        public static readonly DependencyProperty _adornedObjectProperty = DependencyProperty.Register("_adornedObject", typeof(IAdornedObject), typeof(Adorner),
        new PropertyMetadata(_adornedObjectChanged));

        /// <summary>
        /// Setting this from code re-runs SetAdornedObject through the change callback. Setting it
        /// to null hides the control.
        /// </summary>
        public IAdornedObject _adornedObject
        {
            get { return (IAdornedObject)GetValue(_adornedObjectProperty); }
            set { SetValue(_adornedObjectProperty, value); }
        }

         /// <summary>
         /// Reads the static drag state, so the answer is shared by every Adorner instance, not
         /// only this one.
         /// </summary>
         public static bool IsCliping()
        {
            return _currentDragOperation == DragType.Clip;
        }

        /// <summary>
        /// Drops any pending undo snapshot, sets up the new object, and only then releases the old
        /// one. Tables get ResetTable. A group is disposed after a 2000 ms delay through
        /// UIHelper.SetTimeout rather than immediately.
        /// </summary>
        private static void _adornedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Adorner aa = d as Adorner;
            aa.undops = null;
            object oo = e.OldValue;
            aa.SetAdornedObject(e.NewValue as IAdornedObject);
            if (oo != null)
            {
                if (oo is TableContainer || oo is ImageTableContainer)
                {
                    (oo as TableContainer).ResetTable();//减少内存
                }
                if (oo is GroupContainer)
                {
                    UIHelper.SetTimeout(2000, () => { (oo as ContainerBase).Dispose(); });//及时清理
                }
                else
                {
                    oo = null;
                }
            }

        }

        private void SetLinePosition()//调整标线的位置
        {
            // Uses the current zoom factor; the overload below lets the scale handler pass a
            // freshly computed factor.
            setLinePosition(ChildScale);
        }
        /// <summary>
        /// Lays the guide lines out across the whole window, scaled by newscale. With CanvasLeft
        /// 50, WindowWidth 800 and scale 1, the horizontal lines run from X = -1050 to X = 750.
        /// With CanvasTop 30, WindowHeight 600 and scale 1, the vertical lines run from Y = -2030
        /// to Y = 570. Does nothing when no paper is selected.
        /// </summary>
        private void setLinePosition(double newscale)//调整标线的位置
        {
            if (MainPage.viewModel == null || MainPage.viewModel.SelectedPaper == null) return;
            double aa = MainPage.viewModel.SelectedPaper.CanvasLeft;
            double bb = MainPage.viewModel.SelectedPaper.CanvasTop;
            double cc = MainPage.viewModel.WindowWidth;
            double dd = MainPage.viewModel.WindowHeight;
            topline2.X1 = topline.X1 = bottomline.X1 = (0 - aa - 1000) * newscale;
            leftline.Y1 = rightline.Y1 = (0 - bb - 2000) * newscale;
            topline2.X2 = topline.X2 = bottomline.X2 = (cc - aa) * newscale;
            leftline.Y2 = rightline.Y2 = (dd - bb) * newscale;
        }

        /// <summary>
        /// Ends any drag from outside. A thumb that is still dragging has its drag cancelled before
        /// the reference is cleared. The reference is cleared through the _draggedThumb setter,
        /// which also moves keyboard focus.
        /// </summary>
        public void ReleaseDrag()
        {
            _currentDragOperation = DragType.None;
            if (_draggedThumb != null && _draggedThumb.IsDragging)
            {
                _draggedThumb.CancelDrag();
            }
            _draggedThumb = null;
        }

        /// <summary>
        /// Rebuilds the chrome for notify. For null it collapses the control and clears all drag
        /// state. Otherwise it copies geometry into the transforms and configures the clip thumbs
        /// and the gg host by type. Images size-gate the clip thumbs; groups show the group itself
        /// non-hit-testable; tables get a TableControlForAdorner; text and rectangles bind clip
        /// thumb visibility to a CilpVisibility property. Other types hide clip thumbs and empty
        /// the host.
        /// </summary>
        public void SetAdornedObject(IAdornedObject notify)
        {
            // Any snapshot from an earlier drag belongs to the previous object and must not be
            // committed against this one.
            undops = null;
            _lastMousePosInitialized = false;
            if (notify == null)
            {
                finishbutton.Visibility = System.Windows.Visibility.Collapsed;
                isclickonce = false;

                gg.Content = null;
                this.Visibility = Visibility.Collapsed;
                if (_adornedObject != null)
                {
                    _adornedObject = null;
                }
                _currentDragOperation = DragType.None;
                this._draggedThumb = null;
                return;

            }
            notify.IsEditing = false;
            gg.Content = null;
            finishbutton.Visibility = System.Windows.Visibility.Collapsed;

            // When called directly with a new object, this assignment re-enters through the change
            // callback, which runs this method again for the same object before the rest of this
            // call continues.
            if (_adornedObject != notify)
            {
                _adornedObject = notify;
            }
            setLinePosition(ChildScale);
            // Each of these three setters calls updategridline. Width and Height are still the
            // previous object's size at this point.
            _x = _adornedObject.CanvasLeft;
            _y = _adornedObject.CanvasTop;
            _angle = _adornedObject.RotateAngle;
            this.Width = _adornedObject.Width;
            this.Height = _adornedObject.Height;
            trTranslate.X = _x;
            trTranslate.Y = _y;
            trRotate.Angle = _angle;
            if (notify is ImageContainer)
            {
                // Lets updateClip show the clip thumbs only when the image is large enough
                // relative to them.
                updateClip();
            }
            else if (notify is GroupContainer)
            {
                clipTop.Visibility = clipRight.Visibility = clipLeft.Visibility = clipBottom.Visibility = System.Windows.Visibility.Collapsed;
                gg.IsHitTestVisible = false;
                gg.Content = notify;
            }
            else if (notify is TableContainer)
            {
                clipTop.Visibility = clipRight.Visibility = clipLeft.Visibility = clipBottom.Visibility = System.Windows.Visibility.Collapsed;
                gg.IsHitTestVisible = true;
                gg.Visibility = System.Windows.Visibility.Visible;
                TableControlForAdorner tr = new TableControlForAdorner();
                tr.DataContext = notify as TableContainer;
                gg.Content = tr;
            }
            else if (notify is TextContainer)
            {
                gg.IsHitTestVisible = true;
                Binding b = new Binding();
                b.Path = new PropertyPath("CilpVisibility");
                b.Source = notify;
                clipTop.SetBinding(VisibilityProperty, b);
                clipRight.SetBinding(VisibilityProperty, b);
                clipLeft.SetBinding(VisibilityProperty, b);
                clipBottom.SetBinding(VisibilityProperty, b);
            }
            else if (notify is RectangleContainer)
            {
                gg.IsHitTestVisible = true;
                Binding b = new Binding();
                b.Path = new PropertyPath("CilpVisibility");
                b.Source = (notify as RectangleContainer).ForeFill;
                clipTop.SetBinding(VisibilityProperty, b);
                clipRight.SetBinding(VisibilityProperty, b);
                clipLeft.SetBinding(VisibilityProperty, b);
                clipBottom.SetBinding(VisibilityProperty, b);
                // The rectangle's clip-thumb check runs 200 ms later through UIHelper.SetTimeout
                // instead of immediately.
                UIHelper.SetTimeout(200, () =>
                {
                    updateClip();
                });
            }
            else
            {
                clipTop.Visibility = clipRight.Visibility = clipLeft.Visibility = clipBottom.Visibility = System.Windows.Visibility.Collapsed;
                gg.Content = null;
            }
            this.Visibility = Visibility.Visible;
            // Opens a 400 ms window in which a drag that completes counts as a second click;
            // dragcomplete then starts editing. timer1_Tick closes the window.
            isclickonce = true;
            DispatcherTimer _dt = new DispatcherTimer();
            _dt.Interval = TimeSpan.FromMilliseconds(400);
            _dt.Tick += new EventHandler(timer1_Tick);
            _dt.Start();
        }

        /// <summary>
        /// Walks down the visual tree along the first child, stepping over a leading Rectangle
        /// child to the second child, until it finds a node whose exact type equals itemType.
        /// Subclasses do not match. Returns null at a leaf, or when the only child is a Rectangle.
        /// </summary>
        private DependencyObject GetClickedItem(DependencyObject clickSource, Type itemType)
        {
            if (clickSource == null)
                return null;
            else if (clickSource.GetType() == itemType)
                return clickSource;
            else
            {
                int childrenCoubnt = VisualTreeHelper.GetChildrenCount(clickSource);
                if (childrenCoubnt == 0)
                    return null;
                if (VisualTreeHelper.GetChild(clickSource, 0).GetType() == typeof(Rectangle))
                {
                    if (childrenCoubnt > 1)
                        return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 1), itemType);
                    else
                        return null;
                }
                else
                    return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 0), itemType);
            }
        }


        /// <summary>
        /// Shows the routed event's original source, cast to string, in a message box.
        /// </summary>
        private void Adorner_AlignEvent(object sender, RoutedEventArgs e)
        {
            string btn = e.OriginalSource as string;
            MessageBox.Show(btn);
        }

        /// <summary>
        /// Rotates only the chrome, not the object. The input is shifted by -360, so 30 becomes
        /// -330, the same visual rotation. updategridline adds 360 back when it normalises the
        /// angle. Ignored when nothing is adorned.
        /// </summary>
        public void SetAngleValue(double angle)
        {
            if (_adornedObject == null)
            {
                return;
            }
            _angle = angle - 360;
            this.trRotate.Angle = _angle;
        }

        /// <summary>
        /// Moves only the chrome's horizontal position; the object's CanvasLeft is left unchanged.
        /// </summary>
        public void SetXValue(double x)
        {
            if (_adornedObject == null)
            {
                return;
            }
            _x = x;
            trTranslate.X = _x;
        }

        /// <summary>
        /// Moves only the chrome's vertical position; the object's CanvasTop is left unchanged.
        /// </summary>
        public void SetYValue(double y)
        {
            if (_adornedObject == null)
            {
                return;
            }
            _y = y;
            trTranslate.Y = _y;
        }


        /// <summary>
        /// The kind of drag in progress; held in the static _currentDragOperation while a thumb is
        /// being dragged.
        /// </summary>
        enum DragType
        {
            None,
            Size,
            Rotate,
            Move,
            Clip,
        }

        /// <summary>
        /// Fixed per-thumb configuration, built once in the constructor and looked up by thumb. The
        /// only field written after construction is RotateAdornerAngleRad.
        /// </summary>
        class DragData
        {
            /// <summary>
            /// Base angle in degrees of the cursor glyph; the adorner's rotation is added to it.
            /// </summary>
            public double CursorAngle;
            public DragType DragType;
            /// <summary>
            /// Which corner a rotate thumb sits on; GetRotateAdornerAngle uses these to pick the
            /// corner's direction from the center.
            /// </summary>
            public bool RotateIsLeft = true;
            public bool RotateIsTop = true;
            public double RotateAdornerAngleRad;
            /// <summary>
            /// Sign multipliers (-1, 0 or 1) that turn an unrotated mouse delta into a width or
            /// height change for the thumb's edge. For example, -1 on the left edge makes a
            /// leftward drag grow the width.
            /// </summary>
            public double WidthChange;
            public double HeightChange;
            /// <summary>
            /// Sign of the half-change offset fed through the inverse rotation in Size and Clip
            /// drags. These signs keep the opposite edge in place.
            /// </summary>
            public double HSignInverse = 1;
            public double VSign;
        }

        /// <summary>
        /// The transforms of whichever cursor glyph is currently shown. A null Translate means no
        /// glyph follows the mouse.
        /// </summary>
        class CursorData
        {
            public TranslateTransform Translate;
            public RotateTransform Rotate;
            public double InitAngle;
        }

        /// <summary>
        /// Thumb-to-configuration map filled in the constructor. The indexer throws
        /// KeyNotFoundException for any thumb not added there.
        /// </summary>
        Dictionary<Thumb, DragData> _dragData = new Dictionary<Thumb, DragData>();
        /// <summary>
        /// Static, so a drag in one Adorner is visible to IsCliping and to updateClip in every
        /// instance.
        /// </summary>
        static DragType _currentDragOperation = DragType.None;
        /// <summary>
        /// False until the first mouse move of a drag records a baseline position.
        /// </summary>
        public static bool _lastMousePosInitialized = false;
        /// <summary>
        /// Reciprocal of the zoom percentage, set in LayouterConfig_ScaleValueChanged.
        /// CurScaleValue 200 gives 0.5, so a 10-unit handle is laid out 5 units wide.
        /// </summary>
        private double ChildScale = 1;
        private double __x = 100;
        /// <summary>
        /// Horizontal position of the chrome. Every assignment recomputes the guide lines and
        /// clip-thumb visibility through updategridline.
        /// </summary>
        private double _x
        {
            get { return __x; }
            set
            {
                __x = value; updategridline();
            }
        }
        private double __y;
        /// <summary>
        /// Vertical counterpart of _x, with the same recompute on every assignment.
        /// </summary>
        private double _y
        {
            get { return __y; }
            set
            {
                __y = value;
                updategridline();
            }
        }
        private double __angle;
        /// <summary>
        /// Rotation in degrees; assignment also recomputes the guide lines.
        /// </summary>
        private double _angle
        {
            get { return __angle; }
            set
            {
                __angle = value;

                updategridline();
            }
        }

        CursorData _currentCursorData = new CursorData();

        const double PI = System.Math.PI;
        Rect _borderClipRect = new Rect(6, 6, 0, 0);

        /// <summary>
        /// Registers each thumb's drag behaviour. In the resize and rotate names, the first digit
        /// is 0 for left and 1 for right, and the second is 0 for top and 1 for bottom; resize00
        /// therefore has -1 for both width and height changes. Edge and clip thumbs change a single
        /// dimension. The constructor also subscribes to the static GlobalConfig.ScaleValueChanged
        /// event.
        /// </summary>
        public Adorner()
        {
            InitializeComponent();
            _dragData.Add(resize00, new DragData() { CursorAngle = 45, DragType = DragType.Size, WidthChange = -1, HeightChange = -1, HSignInverse = -1, VSign = 1 });
            _dragData.Add(resize10, new DragData() { CursorAngle = 135, DragType = DragType.Size, WidthChange = 1, HeightChange = -1, HSignInverse = 1, VSign = 1 });
            _dragData.Add(resize01, new DragData() { CursorAngle = 135, DragType = DragType.Size, WidthChange = -1, HeightChange = 1, HSignInverse = -1, VSign = -1 });
            _dragData.Add(resize11, new DragData() { CursorAngle = 45, DragType = DragType.Size, WidthChange = 1, HeightChange = 1, HSignInverse = 1, VSign = -1 });


            _dragData.Add(resizeTop, new DragData() { CursorAngle = 90, DragType = DragType.Size, WidthChange = 0, HeightChange = -1, HSignInverse = -1, VSign = 1 });
            _dragData.Add(resizeBottom, new DragData() { CursorAngle = 90, DragType = DragType.Size, WidthChange = 0, HeightChange = 1, HSignInverse = 1, VSign = -1 });
            _dragData.Add(resizeLeft, new DragData() { CursorAngle = 0, DragType = DragType.Size, WidthChange = -1, HeightChange = 0, HSignInverse = -1, VSign = 1 });
            _dragData.Add(resizeRight, new DragData() { CursorAngle = 0, DragType = DragType.Size, WidthChange = 1, HeightChange = 0, HSignInverse = 1, VSign = -1 });


            _dragData.Add(clipTop, new DragData() { CursorAngle = 90, DragType = DragType.Clip, WidthChange = 0, HeightChange = -1, HSignInverse = -1, VSign = 1 });
            _dragData.Add(clipBottom, new DragData() { CursorAngle = 90, DragType = DragType.Clip, WidthChange = 0, HeightChange = 1, HSignInverse = 1, VSign = -1 });
            _dragData.Add(clipLeft, new DragData() { CursorAngle = 0, DragType = DragType.Clip, WidthChange = -1, HeightChange = 0, HSignInverse = -1, VSign = 1 });
            _dragData.Add(clipRight, new DragData() { CursorAngle = 0, DragType = DragType.Clip, WidthChange = 1, HeightChange = 0, HSignInverse = 1, VSign = -1 });

            _dragData.Add(rotate00, new DragData() { CursorAngle = 0, DragType = DragType.Rotate, RotateIsLeft = true, RotateIsTop = true });
            _dragData.Add(rotate10, new DragData() { CursorAngle = 90, DragType = DragType.Rotate, RotateIsLeft = false, RotateIsTop = true });
            _dragData.Add(rotate01, new DragData() { CursorAngle = 270, DragType = DragType.Rotate, RotateIsLeft = true, RotateIsTop = false });
            _dragData.Add(rotate11, new DragData() { CursorAngle = 180, DragType = DragType.Rotate, RotateIsLeft = false, RotateIsTop = false });
            GlobalConfig.ScaleValueChanged += LayouterConfig_ScaleValueChanged;
            _dragData.Add(thumbMove, new DragData() { CursorAngle = 0, DragType = DragType.Move });

        }
        /// <summary>
        /// Recomputes ChildScale and rescales every handle, glyph, line thickness and margin by it,
        /// then re-lays the guide lines and re-checks clip visibility. For example, CurScaleValue
        /// 50 gives scale 2: corner handles become 20x20 with -20 margins and rotate handles 60x60.
        /// </summary>
        void LayouterConfig_ScaleValueChanged(object sender, EventArgs e)
        {
            double scale = 100 / GlobalConfig.CurScaleValue;
            this.ChildScale = scale;
            resize01.Width = 10 * scale;
            resize10.Width = 10 * scale;
            resize11.Width = 10 * scale;
            resize00.Width = 10 * scale;
            resize00.Height = 10 * scale;
            resize01.Height = 10 * scale;
            resize10.Height = 10 * scale;
            resize11.Height = 10 * scale;
            resize01.Margin = new Thickness(-10 * scale);
            resize10.Margin = new Thickness(-10 * scale);
            resize11.Margin = new Thickness(-10 * scale);
            resize00.Margin = new Thickness(-10 * scale);
            resize00.BorderThickness = new Thickness(scale);
            resize01.BorderThickness = new Thickness(scale);
            resize10.BorderThickness = new Thickness(scale);
            resize11.BorderThickness = new Thickness(scale);

            fixThumb.Width = 16 * scale;
            fixThumb.Height = 16 * scale;
            fixThumb.Margin = new Thickness(-12 * scale, 0, 0, -28 * scale);
            fixThumb.BorderThickness = new Thickness(scale);

            rotate00.Width = 30 * scale;
            rotate01.Width = 30 * scale;
            rotate11.Width = 30 * scale;
            rotate00.Height = 30 * scale;
            rotate01.Height = 30 * scale;
            rotate11.Height = 30 * scale;
            rotate00.Margin = new Thickness(-30 * scale);
            rotate01.Margin = new Thickness(-30 * scale);
            rotate11.Margin = new Thickness(-30 * scale);
            finishbutton.Width = 20 * scale;
            finishbutton.Height = 20 * scale;
            finishbutton.Margin = new Thickness(0, 0, -40 * scale, 0);
            rotate10.Width = 30 * scale;
            rotate10.Height = 30 * scale;
            rotate10.Margin = new Thickness(-30 * scale);
            rotated.Height = 20 * scale;
            rotated.Width = 20 * scale;
            rotated.Margin = new Thickness(0, -30 * scale, -30 * scale, 0);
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

            clipTop.Width = 20 * scale;
            clipRight.Width = 10 * scale;
            clipBottom.Width = 20 * scale;
            clipLeft.Width = 10 * scale;
            clipTop.Height = 10 * scale;
            clipRight.Height = 20 * scale;
            clipBottom.Height = 10 * scale;
            clipLeft.Height = 20 * scale;

            clipLeft.BorderThickness = new Thickness(scale);
            clipRight.BorderThickness = new Thickness(scale);
            clipTop.BorderThickness = new Thickness(scale);
            clipBottom.BorderThickness = new Thickness(scale);

            AdBorder.BorderThickness = new Thickness(scale);
            pathRotate.Width = 18 * scale;
            pathRotate.Height = 18 * scale;

            resizeLeft.BorderThickness = new Thickness(scale);
            resizeRight.BorderThickness = new Thickness(scale);
            resizeTop.BorderThickness = new Thickness(scale);
            resizeBottom.BorderThickness = new Thickness(scale);

            pathRotate.Width = 18 * scale;
            pathRotate.Height = 18 * scale;
            pathRotate.Margin = new Thickness(-6 * scale, -6 * scale, -6 * scale, -6 * scale);
            pathRotate.StrokeThickness = 0.5 * scale;
            // Rotation pivots equal half of the glyphs' base 12-unit and 22x10 sizes at the same
            // scale.
            pathRotateRotate.CenterX = pathRotateRotate.CenterY = 6 * scale;

            pathSize.Width = 22 * scale;
            pathSize.Height = 10 * scale;
            pathSize.Margin = new Thickness(-11 * scale, -5 * scale, -11 * scale, -5 * scale);
            pathSize.StrokeThickness = 0.5 * scale;
            pathSizeRotate.CenterX = 11 * scale;
            pathSizeRotate.CenterY = 5 * scale;

            leftline.StrokeThickness = rightline.StrokeThickness = bottomline.StrokeThickness = topline2.StrokeThickness = 0.5 * scale;
            topline.StrokeThickness = 5 * scale;

            c1.Width = 9 * scale;
            c2.Height = 9 * scale;
            c1.Height = scale;
            c2.Width = scale;

            Canvas.SetLeft(c1, -4 * scale);
            Canvas.SetTop(c2, -4 * scale);
            clipheight.FontSize = 20 * scale;
            setLinePosition(scale);
            updateClip();
        }


        /// <summary>
        /// Shows or hides the four clip thumbs from the control's size. Nothing changes during a
        /// clip drag, so the thumb being dragged cannot vanish. Images hide them when both Width
        /// &lt; 4x clipTop.Width and Height &lt; 4x clipTop.Height; at scale 1 this means smaller
        /// than 80x40. Rectangles apply the same test only when ForeFill.CilpVisibility is Visible.
        /// Other types are left as they are.
        /// </summary>
        void updateClip()
        {
            if (_currentDragOperation == DragType.Clip) return;
            if (_adornedObject is ImageContainer)
            {
                if (clipTop.Width * 4 > Width
                    && clipTop.Height * 4 > Height)
                {
                    this.clipTop.Visibility = this.clipRight.Visibility = this.clipLeft.Visibility = this.clipBottom.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.clipTop.Visibility = this.clipRight.Visibility = this.clipLeft.Visibility = this.clipBottom.Visibility = System.Windows.Visibility.Visible;
                }
            }
            if (_adornedObject is RectangleContainer)
            {
                // Any exception here, such as one from a null ForeFill, is swallowed and the
                // thumbs keep their current visibility.
                try
                {
                    if ((_adornedObject as RectangleContainer).ForeFill.CilpVisibility == System.Windows.Visibility.Visible)
                    {
                        if (clipTop.Width * 4 > Width
                         && clipTop.Height * 4 > Height)
                        {
                            this.clipTop.Visibility = this.clipRight.Visibility = this.clipLeft.Visibility = this.clipBottom.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            this.clipTop.Visibility = this.clipRight.Visibility = this.clipLeft.Visibility = this.clipBottom.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Starts a rotation drag. The undo snapshot covers only position and angle, not size.
        /// Setting _draggedThumb also sets the aspect-lock flag from the thumb's Tag.
        /// </summary>
        private void rotate_DragStarted(object sender, DragStartedEventArgs e)
        {
            undops = new UndoablePropertys(_adornedObject, new string[]{
                "CanvasLeft",
                "CanvasTop",
                "RotateAngle"
            });
            _currentDragOperation = DragType.Rotate;
            this._draggedThumb = (Thumb)sender;
            
            // Seeds the mouse position; thumb_MouseMove overwrites it on the first move.
            var offsetFromThis = trRotate.Inverse.Transform(new Point(e.HorizontalOffset - _x, e.VerticalOffset - _y));
            _mousePosRelativeToThis.X = offsetFromThis.X;
            _mousePosRelativeToThis.Y = offsetFromThis.Y;

            var data = _dragData[_draggedThumb];
            // Stores the fixed angle between the grabbed corner and the center, so the rotation
            // tracks the corner rather than the top edge.
            data.RotateAdornerAngleRad = GetRotateAdornerAngle(data, Width / 2, Height / 2);
            // While a group rotates, its members are hidden and the gg host, which holds the
            // group, is shown instead. dragcomplete reverses this.
            if (_adornedObject is GroupContainer)
            {
                GroupContainer gp = _adornedObject as GroupContainer;
                foreach (ContainerBase x in gp.BaseContainers)
                {
                    x.GroupVisibility = System.Windows.Visibility.Collapsed;
                }
                gg.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the glyph for the thumb's drag type at the mouse. A thumb registered as Move
        /// reaches ShowCursor's default branch, which throws.
        /// </summary>
        private void thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            Thumb draggedThumb = (Thumb)sender;
            var data = _dragData[draggedThumb];
            ShowCursor(data.DragType, e.GetPosition(this), data.CursorAngle);
        }

        private void thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            // Mouse might not be over this thumb, but in order to keep (for example) still resizing,
            // we cannot disable all cursors.
            if (_draggedThumb == null)
            {
                HideAllCursors();
            }
        }

        /// <summary>
        /// Returns the angle of the grabbed corner relative to the center, minus π. For the
        /// top-left corner of a 200x100 control: Atan2(100, 50) ≈ 1.107 rad, minus π ≈ -2.034 rad.
        /// The flags flip the signs for the other corners.
        /// </summary>
        private double GetRotateAdornerAngle(DragData data, double centerX, double centerY)
        {
            double x, y;
            if (data.RotateIsLeft)
                x = centerX;
            else
                x = -centerX;
            if (data.RotateIsTop)
                y = centerY;
            else
                y = -centerY;
            return Math.Atan2(x, y) - PI;
        }

        private double RadFromDeg(double angle)
        {
            return angle / 180 * PI;
        }

        private double DegFromRad(double angle)
        {
            // Inverse of RadFromDeg; π rad gives 180.
            return angle * 180 / PI;
        }

        /// <summary>
        /// Nudges the object horizontally by 1 unit, or by 10 when shift-move is on, times
        /// ChildScale. At ChildScale 0.5 with shift, the step is 5. Requires an adorned object. No
        /// undo snapshot is taken and no guide lines are re-laid.
        /// </summary>
        public void ChangeContainerLPosition(bool isleft)
        {
            int step = _preserveShiftMove ? 10 : 1;
            if (isleft) _x -= step * ChildScale;
            else _x += step * ChildScale;
            trTranslate.X = _x;
            _adornedObject.CanvasLeft = _x;
        }

        /// <summary>
        /// Vertical counterpart of ChangeContainerLPosition, with the same step rule.
        /// </summary>
        public void ChangeContainerVPosition(bool istop)
        {
            int step = _preserveShiftMove ? 10 : 1;
            if (istop) _y -= step * ChildScale;
            else _y += step * ChildScale;
            trTranslate.Y = _y;
            _adornedObject.CanvasTop = _y;
        }

        /// <summary>
        /// Applies one mouse step of the current drag, using the delta since the previous move.
        /// Every branch that breaks stores the new position as the next baseline. The early returns
        /// skip that update, so the next delta still includes the rejected movement.
        /// </summary>
        private void thumb_MouseMove(object sender, MouseEventArgs e)
        {

            _mousePosRelativeToThis = e.GetPosition(this);
            // The first move of a drag only records the baseline; without it the first delta would
            // be measured from a stale position.
            if (!_lastMousePosInitialized && _currentDragOperation != DragType.None)
            {
                _lastMousePos.X = _mousePosRelativeToThis.X;
                _lastMousePos.Y = _mousePosRelativeToThis.Y;
                _lastMousePosInitialized = true;
                return;
            }
            Point delta = new Point();
            delta.X = _mousePosRelativeToThis.X - _lastMousePos.X;
            delta.Y = _mousePosRelativeToThis.Y - _lastMousePos.Y;
            // The cursor glyph follows the mouse except during a shift-constrained move, where the
            // branch below moves it along one axis only.
            if (_currentDragOperation != DragType.Move || !_preserveShiftMove)
                UpdateCursorPos(_mousePosRelativeToThis);

            switch (_currentDragOperation)
            {
                case DragType.Move:
                    if (_preserveShiftMove)
                    {
                        // Steps under 2 units on both axes are dropped. Because the baseline is
                        // still updated afterwards, such small steps never accumulate.
                        if (Math.Abs(delta.X) < 2 && Math.Abs(delta.Y) < 2)
                            break;
                        // Only the dominant axis moves. A delta of (5, 2) moves right 5 and
                        // ignores the 2.
                        if (Math.Abs(delta.X) > Math.Abs(delta.Y))  // Horizontal translation preserved
                        {
                            if (_currentCursorData.Translate != null)
                                _currentCursorData.Translate.X = _mousePosRelativeToThis.X;
                            _x += delta.X;
                            trTranslate.X = _x;
                            if (_adornedObject != null) _adornedObject.CanvasLeft = _x;
                        }
                        else    // Vertical translation preserved
                        {

                            if (_currentCursorData.Translate != null)
                                _currentCursorData.Translate.Y = _mousePosRelativeToThis.Y;
                            _y += delta.Y;
                            trTranslate.Y = _y;
                            if (_adornedObject != null) _adornedObject.CanvasTop = _y;
                        }
                    }
                    else
                    {
                        _x = _x + delta.X;
                        _y = _y + delta.Y;
                        trTranslate.X = _x;
                        trTranslate.Y = _y;
                        if (_adornedObject != null)
                        {
                            _adornedObject.CanvasLeft = _x;
                            _adornedObject.CanvasTop = _y;
                        }

                    }

                    break;
                case DragType.Rotate:
                    // Center of the control = Center of rotation
                    double width = this.Width;
                    double height = this.Height;
                    // Pivot is the control's center in position coordinates. The corner offset
                    // stored at drag start is added before converting to degrees.
                    Point rotationCenter = new Point(_x + width / 2, _y + height / 2);
                    var data = _dragData[_draggedThumb];
                    _angle = DegFromRad(System.Math.Atan2(rotationCenter.X - _mousePosRelativeToThis.X, -rotationCenter.Y + _mousePosRelativeToThis.Y) + data.RotateAdornerAngleRad);
                    trRotate.Angle = _angle;
                    if (_adornedObject != null)
                    {
                        _adornedObject.RotateAngle = _angle;
                    }
                    UpdateCursorAngle();
                    break;
                case DragType.Size:
                    {
                        // Undoes the rotation so the delta is measured along the object's own
                        // axes. The local names are swapped: heightChange carries the X (width)
                        // change and widthChange the Y (height) change.
                        Point transformedDelta = trRotate.Inverse.Transform(delta);
                        data = _dragData[_draggedThumb];
                        // Change control size and position (around its center)
                        double heightChange = transformedDelta.X;
                        double widthChange = transformedDelta.Y;

                        // Preserve center
                        if (_preserveCenterOnResize)
                        {
                            // Both opposite edges move, so the change is doubled and the position
                            // shifts back by half. Example: 200x100, corner resize11 dragged right
                            // by 10 with aspect lock. Width change 20, height change 20 * 100 /
                            // 200 = 10, giving 220x110 with _x reduced by 10 and _y by 5.
                            heightChange *= data.WidthChange * 2;
                            if (_preserveFixOnResize)
                                widthChange = heightChange * Height / Width;
                            else
                                widthChange *= data.HeightChange * 2;

                            // A change that would make either side negative discards the step.
                            if (Width + heightChange < 0 | Height + widthChange < 0) return;

                            // Not inverted
                            if (Width + heightChange < 0)
                                heightChange = -Width;
                            if (Height + widthChange < 0)
                                widthChange = -Height;
                            double newXOffset = heightChange / 2;
                            double newYOffset = widthChange / 2;
                            double newWidth = Width + heightChange;
                            double newHeight = Height + widthChange;
                            // Sizes below 1 unit are rejected.
                            if (newWidth < 1 || newHeight < 1) return;

                            Width += heightChange;
                            Height += widthChange;
                            if (_adornedObject != null)
                            {
                                _adornedObject.Width = Width;
                                _adornedObject.Height = Height;
                            }

                            // InverseTransformed orientation, the effect remains.
                            _x -= newXOffset;
                            _y -= newYOffset; ;
                        }
                        else
                        {
                            heightChange *= data.WidthChange;
                            widthChange *= data.HeightChange;

                            // Aspect lock uses the longer side as the driver. At 200x100, a width
                            // change of 10 forces a height change of 5.
                            if (_preserveFixOnResize)
                            {
                                if (Width > Height)
                                    widthChange = heightChange * Height / Width;
                                else
                                    heightChange = widthChange * Width / Height;
                            }
                            else
                            {
                                Thumb current = sender as Thumb;
                                // For path text, only the edge thumbs keep the aspect ratio here:
                                // their names (resizeTop and the rest) are longer than 8
                                // characters, while the four corner names are exactly 8.
                                if (current.Name.Length > 8 && _adornedObject != null && _adornedObject is PathTextContainer)
                                {
                                    if (heightChange != 0)
                                        widthChange = heightChange * Height / Width;
                                    else
                                        heightChange = widthChange * Width / Height;
                                }
                            }


                            if (Width + heightChange < 0 | Height + widthChange < 0) return;

                            // Normal condition
                            if (Width + heightChange < 0)
                                heightChange = -Width;
                            if (Height + widthChange < 0)
                                widthChange = -Height;
                            double newXOffset = heightChange / 2;
                            double newYOffset = widthChange / 2;
                            // Keeps the opposite edge fixed under rotation. At angle 0 the inverse
                            // is identity. Dragging resizeLeft 10 units left gives a width change
                            // of 10 and a point of (-5, 0), so the X offset is -5 - 5 = -10 and
                            // the left edge moves out 10. For resizeRight the point is (5, 0), the
                            // offset is 0, and _x stays put.
                            Point rotatedPoint = new Point(data.HSignInverse * newXOffset, data.VSign * newYOffset);

                            Point rotatedResult = trRotate.Inverse.Transform(rotatedPoint);
                            double newRotationOffsetX = rotatedResult.X - newXOffset;
                            double newRotationOffsetY = rotatedResult.Y + newYOffset;

                            double newWidth = Width + heightChange;
                            double newHeight = Height + widthChange;
                            if (newWidth < 1 || newHeight < 1) return;

                            Width += heightChange;
                            Height += widthChange;
                            if (_adornedObject != null)
                            {
                                _adornedObject.Width = this.Width;
                                _adornedObject.Height = Height;
                            }
                            _x += newRotationOffsetX;
                            // Subtracted because the Y offset was formed with +newYOffset. For
                            // resizeTop dragged up 10 the offset is 5 + 5 = 10, raising _y by 10;
                            // for resizeBottom it is -5 + 5 = 0.
                            _y -= newRotationOffsetY;

                        }

                        trTranslate.X = _x;
                        trTranslate.Y = _y;
                        if (_adornedObject != null)
                        {
                            _adornedObject.CanvasLeft = _x;
                            _adornedObject.CanvasTop = _y;
                        }

                        break;
                    }
                case DragType.Clip:
                    {
                        {
                            // Same unrotated delta and sign handling as Size, but no aspect lock
                            // and no center mode.
                            Point transformedDelta = trRotate.Inverse.Transform(delta);
                            data = _dragData[_draggedThumb];
                            // Change control size and position (around its center)
                            double heightChange = transformedDelta.X;
                            double widthChange = transformedDelta.Y;


                            heightChange *= data.WidthChange;
                            widthChange *= data.HeightChange;

                            if (Width + heightChange < 0 | Height + widthChange < 0) return;

                            // Normal condition
                            if (Width + heightChange < 0)
                                heightChange = -Width;
                            if (Height + widthChange < 0)
                                widthChange = -Height;
                            if (_adornedObject != null)
                            {
                                // The thumb's Name selects which of UpdateImageClip's four
                                // arguments carries the change, with the left and top values
                                // negated. The returned value replaces the change, so the object
                                // decides how much of the drag takes effect. Any name other than
                                // the first three takes the last branch.
                                if (_draggedThumb.Name == "clipRight")
                                {
                                    heightChange = _adornedObject.UpdateImageClip(0, 0, heightChange, 0);
                                }
                                else if (_draggedThumb.Name == "clipLeft")
                                {
                                    heightChange = _adornedObject.UpdateImageClip(-heightChange, 0, 0, 0);
                                }
                                else if (_draggedThumb.Name == "clipTop")
                                {
                                    widthChange = _adornedObject.UpdateImageClip(0, -widthChange, 0, 0);
                                }
                                else
                                {
                                    widthChange = _adornedObject.UpdateImageClip(0, 0, 0, widthChange);
                                }
                            }
                            // Same opposite-edge correction as the Size branch, applied to the
                            // change the object accepted.
                            double newXOffset = heightChange / 2;
                            double newYOffset = widthChange / 2;
                            Point rotatedPoint = new Point(data.HSignInverse * newXOffset, data.VSign * newYOffset);
                            Point rotatedResult = trRotate.Inverse.Transform(rotatedPoint);
                            double newRotationOffsetX = rotatedResult.X - newXOffset;
                            double newRotationOffsetY = rotatedResult.Y + newYOffset;

                            double newWidth = Width + heightChange;
                            double newHeight = Height + widthChange;
                            if (newWidth < 1 || newHeight < 1) return;

                            Width = newWidth;
                            Height = newHeight;
                            if (_adornedObject != null)
                            {
                                _adornedObject.Width = this.Width;
                                _adornedObject.Height = Height;
                            }
                            _x += newRotationOffsetX;
                            _y -= newRotationOffsetY;

                            trTranslate.X = _x;
                            trTranslate.Y = _y;
                            if (_adornedObject != null)
                            {
                                _adornedObject.CanvasLeft = _x;
                                _adornedObject.CanvasTop = _y;
                            }

                        }
                        break;
                    }

            }

            _lastMousePos.X = _mousePosRelativeToThis.X;
            _lastMousePos.Y = _mousePosRelativeToThis.Y;
        }

        /// <summary>
        /// Starts a size, clip or move drag. It re-lays the guide lines and records the drag type
        /// before taking the undo snapshot. Text being clipped also snapshots BaseWidth and
        /// BaseHeight.
        /// </summary>
        private void thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (_adornedObject != null)
            { SetLinePosition(); }
            _currentDragOperation = _dragData[(Thumb)sender].DragType;
            if (_currentDragOperation == DragType.Clip && _adornedObject is TextContainer)
            {
                undops = new UndoablePropertys(_adornedObject, new string[]{
                "BaseWidth",
                "BaseHeight",
                "Width",
                "Height",
                "CanvasLeft",
                "CanvasTop",
                "RotateAngle"
                });
            }
            else
            {
                undops = new UndoablePropertys(_adornedObject, new string[]{
                "Width",
                "Height",
                "CanvasLeft",
                "CanvasTop",
                "RotateAngle"
                });
            }
            // Set after the snapshot. The setter turns aspect lock on when the thumb has a
            // non-null Tag.
            this._draggedThumb = (Thumb)sender;
            if (_adornedObject is GroupContainer)
            {
                GroupContainer gp = _adornedObject as GroupContainer;
                foreach (ContainerBase x in gp.BaseContainers)
                {
                    x.GroupVisibility = System.Windows.Visibility.Collapsed;
                }
                gg.Visibility = System.Windows.Visibility.Visible;
            }
            else if (_adornedObject is TableContainer && _draggedThumb != thumbMove)
            {
                gg.Content = null;
            }
        }
        #region work on adorner borders size and linepositions
        /// <summary>
        /// Places the guide lines at the edges of the rotated control's bounding box. The angle is
        /// first brought to A ≥ 0 by adding 360 up to three times, then folded by 360 - A when it
        /// lies in (90, 180) or (270, 360). Example at angle 0 with a 200x100 grid: z ≈ 223.6 and
        /// ctanangle ≈ 26.57°. The horizontal lines sit 223.6 * sin(26.57°) / 2 = 50 from center,
        /// at _y and _y + 100. The vertical lines sit 100 from center, with leftline at _x + 200
        /// and rightline at _x.
        /// </summary>
        void updategridline()
        {
            double A = 360 + _angle;
            if (A < 0)
            {
                A = 360 + A;
            }
            if (A < 0)
            {
                A = 360 + A;
            }
            if ((A > 90 && A < 180) || (A > 270 && A < 360))
            {
                A = 360 - A;
            }
            double angz = (A + ctanangle) / 180 * Math.PI;
            double cosangz = Math.Sin(angz) / 2;

            bottomline.Y1 = _y + z * cosangz + Height / 2;
            bottomline.Y2 = _y + z * cosangz + Height / 2;

            topline2.Y1 = topline.Y1 = _y - z * cosangz + Height / 2;
            topline2.Y2 = topline.Y2 = _y - z * cosangz + Height / 2;
            A = 360 - A;
            angz = (A + ctanangle) / 180 * Math.PI;
            cosangz = Math.Cos(angz) / 2;
            leftline.X1 = _x + z * cosangz + Width / 2;
            leftline.X2 = _x + z * cosangz + Width / 2;
            rightline.X1 = _x - z * cosangz + Width / 2;
            rightline.X2 = _x - z * cosangz + Width / 2;
            updateClip();
        }
        /// <summary>
        /// Angle of the grid's diagonal in degrees, from gridControl_SizeChanged.
        /// </summary>
        double ctanangle;
        private void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            Thumb dd = sender as Thumb;
            // Only thumbs whose Name starts with "resize" count as a resize; clip, move and rotate
            // thumbs do not.
            bool isresize = (dd.Name.StartsWith("resize"));
            dragcomplete(isresize);
        }

        /// <summary>
        /// Finishes any drag. It clears drag state and the glyph, and does type-specific cleanup: a
        /// group restores its members and calls UpdateBase(false), path text resets its fit size
        /// after a resize, and a table rebuilds its editor host if the drag emptied it. In every
        /// branch a pending undo snapshot is committed once and dropped. It then applies the
        /// click-timing rule and normalises the geometry.
        /// </summary>
        private void dragcomplete(bool isresize)
        {
            _lastMousePosInitialized = false;
            _currentDragOperation = DragType.None;
            this._draggedThumb = null;
            HideAllCursors();
            if (_adornedObject is GroupContainer)
            {
                GroupContainer gp = _adornedObject as GroupContainer;
                if (gp.BaseContainers == null) gp.BaseContainers = new ObservableCollection<ContainerBase>();
                foreach (ContainerBase x in gp.BaseContainers)
                {
                    x.GroupVisibility = System.Windows.Visibility.Visible;
                }
                gg.Visibility = System.Windows.Visibility.Collapsed;

                if (undops != null)
                {
                    undops.PropertysChanged();
                }
                undops = null;
                gp.UpdateBase(false);
            }
            else if (isresize && _adornedObject is PathTextContainer)
            {
                (_adornedObject as PathTextContainer).resetFitSize();
                if (undops != null)
                {
                    undops.PropertysChanged();
                }
                undops = null;
            }
            else if (_adornedObject is TableContainer)
            {
                if (gg.Content == null)
                {
                    TableControlForAdorner tr = new TableControlForAdorner();
                    tr.DataContext = _adornedObject;
                    gg.Content = tr;
                    (_adornedObject as TableContainer).ResetTable();//减少内存
                }
                if (undops != null)
                {
                    undops.PropertysChanged();
                }
                undops = null;
            }
            else
            {
                if (undops != null)
                {
                    undops.PropertysChanged();
                }
                undops = null;
            }
            // The first completion opens a 400 ms window. A second completion inside that window
            // calls Edit instead. Text that enters editing gets a MyTextBox in gg bound to
            // FontClass, plus the finish button.
            if (!isclickonce)
            {
                isclickonce = true;
                DispatcherTimer _dt = new DispatcherTimer();
                _dt.Interval = TimeSpan.FromMilliseconds(400);
                _dt.Tick += new EventHandler(timer1_Tick);
                _dt.Start();
            }
            else
            {
                isclickonce = false;
                _adornedObject.Edit();
                if (_adornedObject is TextContainer && _adornedObject.IsEditing)
                {
                    gg.Visibility = Visibility.Visible;
                    MyTextBox c = new MyTextBox();
                    c.DataContext = this._adornedObject;
                    gg.Content = c;
                    Binding fontbind = new Binding();
                    fontbind.Path = new PropertyPath("FontClass");
                    fontbind.Source = this._adornedObject;
                    c.SetBinding(MyTextBox.FontClassProperty, fontbind);
                    finishbutton.Visibility = Visibility.Visible;
                }
            }
            if (_adornedObject != null)
            {
                // Size is truncated and position rounded half-to-even. For example, 120.7 wide
                // becomes 120, _x 33.5 becomes 34 and _y 32.5 becomes 32. These assignments also
                // re-run updategridline through the setters.
                _adornedObject.Width = Width = (int)Width;
                _adornedObject.Height = Height = (int)Height;
                _adornedObject.CanvasLeft = _x = Math.Round(_x, 0);
                _adornedObject.CanvasTop = _y = Math.Round(_y, 0);
            }
        }

        /// <summary>
        /// Clears the drag state without committing undo or rounding the geometry; those happen
        /// only in dragcomplete.
        /// </summary>
        private void thumbMove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _currentDragOperation = DragType.None;
            this._draggedThumb = null;
        }
        /// <summary>
        /// True while a 400 ms double-click window is open, after selection or after a drag
        /// completion.
        /// </summary>
        bool isclickonce = false;  //检测是否同次单击
        /// <summary>
        /// Each timer is one-shot: it unsubscribes and stops itself on its first tick.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)   //计时器结束后判断是否双击
        {
            DispatcherTimer dt = sender as DispatcherTimer;
            dt.Tick -= new EventHandler(timer1_Tick);
            dt.Stop();
            dt = null;
            isclickonce = false;
        }

        /// <summary>
        /// Clearing Translate turns UpdateCursorPos into a no-op. The Rotate reference stays as it
        /// is.
        /// </summary>
        private void HideAllCursors()
        {
            pathSize.Visibility = pathRotate.Visibility = System.Windows.Visibility.Collapsed;
            _currentCursorData.Translate = null;
        }

        /// <summary>
        /// Points the cursor data at the glyph for the drag type and aligns it. Clip reuses the
        /// size glyph's transforms but does not make it visible. Move and None throw
        /// ArgumentException.
        /// </summary>
        private void ShowCursor(DragType type, Point pos, double angle)
        {
            HideAllCursors();
            // Setup current cursor
            _currentCursorData.InitAngle = angle;
            switch (type)
            {
                case DragType.Rotate:
                    pathRotate.Visibility = System.Windows.Visibility.Visible;
                    _currentCursorData.Rotate = pathRotateRotate;
                    _currentCursorData.Translate = pathRotateTranslate;
                    break;
                case DragType.Size:
                    pathSize.Visibility = System.Windows.Visibility.Visible;
                    _currentCursorData.Rotate = pathSizeRotate;
                    _currentCursorData.Translate = pathSizeTranslate;
                    break;
                case DragType.Clip:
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
        /// Glyph angle is the thumb's base angle plus the adorner's rotation; resizeRight (0) on a
        /// 30° object shows 30.
        /// </summary>
        private void UpdateCursorAngle()
        {
            _currentCursorData.Rotate.Angle = _currentCursorData.InitAngle + _angle;
        }

        private void UpdateCursorPos(Point pos)
        {
            UpdateCursorPos(pos.X, pos.Y);
        }

        /// <summary>
        /// Does nothing while no glyph is shown.
        /// </summary>
        private void UpdateCursorPos(double x, double y)
        {
            if (_currentCursorData.Translate == null)
                return;
            _currentCursorData.Translate.X = x;
            _currentCursorData.Translate.Y = y;
        }


        /// <summary>
        /// The thumb currently being dragged, or null. Every assignment, including null, moves
        /// focus to the UserControl inside the root visual. This assumes RootVisual is a
        /// ContentControl whose Content is a UserControl. A non-null value also sets aspect lock
        /// from the thumb's Tag.
        /// </summary>
        private Thumb _draggedThumb
        {
            get
            {
                return __dragedthumb;
            }
            set
            {
                __dragedthumb = value;
                if (__dragedthumb != null)
                {
                    if (__dragedthumb.Tag != null)
                    {
                        _preserveFixOnResize = true;
                    }
                    else
                    {
                        _preserveFixOnResize = false;
                    }
                }
                ((Application.Current.RootVisual as ContentControl).Content as UserControl).Focus();
            }
        }
        Thumb __dragedthumb;

        /// <summary>
        /// Caches the grid's diagonal length and angle for updategridline. A 200x100 grid gives z ≈
        /// 223.6 and ctanangle ≈ 26.57°. For a group, position and angle are reloaded from the
        /// object before the lines are recomputed.
        /// </summary>
        private void gridControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            z = Math.Sqrt(e.NewSize.Height * e.NewSize.Height + e.NewSize.Width * e.NewSize.Width);
            ctanangle = Math.Atan2(e.NewSize.Height, e.NewSize.Width) * (180 / Math.PI);
            if (_adornedObject is GroupContainer)
            {
                _x = _adornedObject.CanvasLeft;
                _y = _adornedObject.CanvasTop;
                trTranslate.X = _adornedObject.CanvasLeft;
                trTranslate.Y = _adornedObject.CanvasTop;
                _angle = _adornedObject.RotateAngle;
                trRotate.Angle = _angle;
            }
            updategridline();
        }
        private void thumbMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Diagonal length of the grid, from gridControl_SizeChanged.
        /// </summary>
        double z;
        #endregion
        #region mask move
        /// <summary>
        /// Vertical distance a guide line has been dragged. Writing _mw refreshes the mask, while
        /// writing the backing field directly does not.
        /// </summary>
        double __mw;
        private double _mw
        {
            get { return __mw; }
            set { __mw = value; 
                updatemask();
            }
        }
        /// <summary>
        /// Sizes the mask to the drag distance, anchored at topline.Y1. A drag of +30 covers Y1 to
        /// Y1+30; -30 covers Y1-30 to Y1. The label reads "move down" or "move up" with the
        /// distance rounded to 0.1. Zero hides the mask.
        /// </summary>
        void updatemask()
        {
            clipmask.Height = Math.Abs(__mw);
            Canvas.SetTop(clipmask, topline.Y1 +Math.Min(0, __mw));
            if (__mw != 0)
            {
                clipmask.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                clipmask.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            if (__mw > 0)
            {
                clipheight.Text = "向下移动"+Math.Round(clipmask.Height, 1)+"px";
            }
            else
            {
                clipheight.Text = "向上移动"+Math.Round(clipmask.Height, 1)+"px";
            }
        }
        #endregion

        /// <summary>
        /// Starts a guide-line drag for a non-group object. It captures the mouse on the line,
        /// records the start point and lays the mask across at least 1000 units from topline.X1.
        /// </summary>
        private void expendMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_adornedObject == null || _adornedObject is GroupContainer) return;
            (sender as Line).CaptureMouse();
            _lastMousePos = e.GetPosition(this);
            __mw = 0;
            Canvas.SetLeft(clipmask, topline.X1);
            clipmask.Width = Math.Max(1000,topline.X2 - topline.X1);
            isexpending = true;
        }

        /// <summary>
        /// Loses capture if the object goes away or is a group; otherwise it feeds the vertical
        /// offset into _mw.
        /// </summary>
        private void expendMouseMove(object sender, MouseEventArgs e)
        {
            if (_adornedObject == null || _adornedObject is GroupContainer)
            {
                isexpending = false;
                (sender as Line).ReleaseMouseCapture();
                return;
            }
            if (isexpending)
            {
                _mw = e.GetPosition(this).Y - _lastMousePos.Y;
            }
        }
        bool isexpending = false;
        /// <summary>
        /// On release, a non-zero offset is passed with the object's ActualCanvaTop to the selected
        /// paper's MoveLayers. The chrome is then shifted by the same amount. Resetting _mw through
        /// its setter hides the mask.
        /// </summary>
        private void expendMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_adornedObject == null || _adornedObject is GroupContainer)
            {
                __mw = 0;
                 isexpending = false;
                (sender as Line).ReleaseMouseCapture();
                return;
            }
            (sender as Line).ReleaseMouseCapture();
            if (isexpending && MainPage.viewModel.SelectedPaper != null)
            {
                isexpending = false;
                if (_mw != 0)
                {
                    MainPage.viewModel.SelectedPaper.MoveLayers(_adornedObject.ActualCanvaTop, _mw);

                    _y += _mw;
                    trTranslate.Y = _y;
                    _mw = 0;
                }
            }
        }


        /// <summary>
        /// Latest mouse position in this control's coordinates, set on each thumb move.
        /// </summary>
        private Point _mousePosRelativeToThis;
        /// <summary>
        /// Baseline for the next mouse delta; also the start point of a guide-line drag.
        /// </summary>
        private Point _lastMousePos;
        /// <summary>
        /// Keeps width and height in proportion during Size drags; set from the dragged thumb's
        /// Tag.
        /// </summary>
        private bool _preserveFixOnResize = false;

        /// <summary>
        /// When true, resizing moves both opposite edges and keeps the center in place.
        /// </summary>
        public bool _preserveCenterOnResize = false;
        /// <summary>
        /// When true, a move follows only the dominant axis and keyboard nudges step 10 instead of
        /// 1.
        /// </summary>
        public bool _preserveShiftMove = false;
        /// <summary>
        /// Snapshot taken at drag start; dragcomplete commits it with PropertysChanged. Cleared
        /// whenever the adorned object changes.
        /// </summary>
        private UndoablePropertys undops;


        /// <summary>
        /// Resets the object's fit size when a drag starts.
        /// </summary>
        private void resize(object sender, DragStartedEventArgs e)
        {
            _adornedObject.resetFitSize();
        }

        /// <summary>
        /// Closes the inline editor by emptying and hiding gg and hiding the finish button.
        /// </summary>
        private void FinishEdit(object sender, MouseButtonEventArgs e)
        {
            gg.Content = null;
            gg.Visibility = Visibility.Collapsed;
            finishbutton.Visibility = System.Windows.Visibility.Collapsed;
        }



    }
}
