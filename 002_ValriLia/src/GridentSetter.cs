/*
 * Provides a templated WPF control for editing a gradient's geometry by dragging handles. In
 * linear mode it shows a start handle and an end handle joined by an arrow. In radial mode it
 * shows a single center handle. OnApplyTemplate finds the named template parts, wires mouse
 * handlers to them and syncs the visuals. Dragging writes normalized coordinates into the
 * StartPoint, EndPoint or CenterPoint dependency properties, and their change callbacks then
 * reposition the handles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ValriLia
{
    public class GridentSetter : Control
    {
        /// <summary>
        /// Mode buttons: clicking one switches GradientType, and the active one is painted white.
        /// </summary>
        Border m_LinearButton;
        Border m_RadialButton;

        FrameworkElement m_StartPointICO;
        FrameworkElement m_EndPointICO;
        FrameworkElement m_CenterPointICO;
        Line m_ArrowBody;

        /// <summary>
        /// Rotations from the template for the start and end handles, both set to the arrow's
        /// angle.
        /// </summary>
        RotateTransform m_StartRotate;
        RotateTransform m_EndRotate;

        public GridentSetter()
        {
            // Makes WPF look up this control's default style, and with it the template supplying
            // the named parts, by this type.
            this.DefaultStyleKey = typeof(GridentSetter);
        }


        /// <summary>
        /// 应用视觉模板
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must provide every named part with a compatible type, because the
            // wiring below and the update methods use these fields directly.
            m_LinearButton = GetTemplateChild("LinearButton") as Border;
            m_ArrowBody = GetTemplateChild("ArrowBody") as Line;
            m_StartRotate = GetTemplateChild("StartRotate") as RotateTransform;
            m_EndRotate = GetTemplateChild("EndRotate") as RotateTransform;

            m_RadialButton = GetTemplateChild("RadialButton") as Border;
            m_StartPointICO = GetTemplateChild("StartPointICO") as FrameworkElement;
            m_EndPointICO = GetTemplateChild("EndPointICO") as FrameworkElement;
            m_CenterPointICO = GetTemplateChild("CenterPointICO") as FrameworkElement;

            m_RadialButton.MouseLeftButtonDown += new MouseButtonEventHandler(m_RadialButton_MouseLeftButtonDown);
            m_LinearButton.MouseLeftButtonDown += new MouseButtonEventHandler(m_RadialButton_MouseLeftButtonDown);
            // All three handles share one set of down, up and move handlers; the move handler
            // picks the property to write by comparing sender.
            m_StartPointICO.MouseLeftButtonDown += new MouseButtonEventHandler(m_StartPointICO_MouseLeftButtonDown);
            m_StartPointICO.MouseLeftButtonUp += new MouseButtonEventHandler(m_StartPointICO_MouseLeftButtonUp);
            m_StartPointICO.MouseMove += new MouseEventHandler(m_StartPointICO_MouseMove);
            m_EndPointICO.MouseLeftButtonDown += new MouseButtonEventHandler(m_StartPointICO_MouseLeftButtonDown);
            m_EndPointICO.MouseLeftButtonUp += new MouseButtonEventHandler(m_StartPointICO_MouseLeftButtonUp);
            m_EndPointICO.MouseMove += new MouseEventHandler(m_StartPointICO_MouseMove);
            m_CenterPointICO.MouseLeftButtonDown += new MouseButtonEventHandler(m_StartPointICO_MouseLeftButtonDown);
            m_CenterPointICO.MouseLeftButtonUp += new MouseButtonEventHandler(m_StartPointICO_MouseLeftButtonUp);
            m_CenterPointICO.MouseMove += new MouseEventHandler(m_StartPointICO_MouseMove);
            // Property callbacks that fired before the template existed returned early, so the
            // visuals are synced once here to the values already set.
            updateGradientTypeChanged();
        }

        void m_RadialButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any sender other than the linear button selects radial mode; setting the property
            // runs GradientTypeChanged, which restyles the buttons and handles.
            if (sender == m_LinearButton)
                GradientType = GradientBrushType.LinearGradientBrush;
            else
                GradientType = GradientBrushType.RadialGradientBrush;
        }

        /// <summary>
        /// Shared by all three handles: set on button down and cleared on button up, so only moves
        /// during a press change a point.
        /// </summary>
        bool draging = false;
        void m_StartPointICO_MouseMove(object sender, MouseEventArgs e)
        {
            if (!draging) return;
            // The position is relative to the control, clamped into 0..Width and 0..Height, then
            // divided by those sizes; with Width 200 and Height 100, a pointer at (250, 40) clamps
            // to (200, 40) and yields (1, 0.4).
            var p = e.GetPosition(this);
            if (p.X > this.Width) p.X = this.Width;
            if (p.Y > this.Height) p.Y = this.Height;

            if (p.X < 0) p.X = 0;
            if (p.Y < 0) p.Y = 0;
            if (sender == m_StartPointICO)
            {
                // Assigning the property runs its change callback, which moves the handle and
                // arrow.
                StartPoint = new Point(p.X / this.Width, p.Y / this.Height);
            }
            else if (sender == m_EndPointICO)
            {
                EndPoint = new Point(p.X / this.Width, p.Y / this.Height);
            }
            else
            {
                CenterPoint = new Point(p.X / this.Width, p.Y / this.Height);
            }
        }

        void updateGradientTypeChanged()
        {
            // Linear mode shows the start and end handles and the arrow and hides the center
            // handle; radial mode does the reverse, and the inactive button gets a fixed non-white
            // color.
            if (GradientType == GradientBrushType.LinearGradientBrush)
            {
                m_EndPointICO.Visibility = Visibility.Visible;
                m_StartPointICO.Visibility = Visibility.Visible;
                m_CenterPointICO.Visibility = Visibility.Collapsed;
                m_ArrowBody.Visibility = Visibility.Visible;

                m_LinearButton.Background = new SolidColorBrush(Colors.White);
                m_RadialButton.Background = new SolidColorBrush(Color.FromArgb(0xff, 0xec, 0xe9, 0xd8));

                updateLinearVisual();
            }
            else
            {
                m_EndPointICO.Visibility = Visibility.Collapsed;
                m_StartPointICO.Visibility = Visibility.Collapsed;
                m_CenterPointICO.Visibility = Visibility.Visible;
                m_ArrowBody.Visibility = Visibility.Collapsed;

                m_LinearButton.Background = new SolidColorBrush(Color.FromArgb(0xff, 0xec, 0xe9, 0xd8));
                m_RadialButton.Background = new SolidColorBrush(Colors.White);


                updateRadialVisual();

            }
        }

        void m_StartPointICO_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!draging) return;
            (sender as FrameworkElement).ReleaseMouseCapture();
            draging = false;
        }

        void m_StartPointICO_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).CaptureMouse();
            draging = true;
        }


        /// <summary>
        /// 更新界面
        /// </summary>
        void updateLinearVisual()
        {
            // Normalized points are scaled back by Width and Height: StartPoint (0.5, 0.25) in a
            // 200 by 100 control places the handle at left 100, top 25.
            Canvas.SetLeft(m_StartPointICO, StartPoint.X * this.Width);
            Canvas.SetTop(m_StartPointICO, StartPoint.Y * this.Height);
            Canvas.SetLeft(m_EndPointICO, EndPoint.X * this.Width);
            Canvas.SetTop(m_EndPointICO, EndPoint.Y * this.Height);
            m_ArrowBody.X1 = StartPoint.X * this.Width;
            m_ArrowBody.X2 = EndPoint.X * this.Width;
            m_ArrowBody.Y1 = StartPoint.Y * this.Height;
            m_ArrowBody.Y2 = EndPoint.Y * this.Height;

            // The angle in degrees comes from the normalized points with Y pointing down: start
            // (0, 0.5) to end (1, 0.5) gives 0, and start (0.5, 0) to end (0.5, 1) gives 90.
            double angle = Math.Atan2(EndPoint.Y - StartPoint.Y, EndPoint.X - StartPoint.X) * 180 / Math.PI;
            m_StartRotate.Angle = angle;
            m_EndRotate.Angle = angle;
        }

        void updateRadialVisual()
        {
            Canvas.SetLeft(m_CenterPointICO, CenterPoint.X * this.Width);
            Canvas.SetTop(m_CenterPointICO, CenterPoint.Y * this.Height);
        }

        public GradientBrushType GradientType
        {
            get { return (GradientBrushType)GetValue(GradientTypeProperty); }
            set { SetValue(GradientTypeProperty, value); }
        }


        /// <summary>
        /// No default is given, so GradientType starts at its enum's default value.
        /// </summary>
        public static readonly DependencyProperty GradientTypeProperty = DependencyProperty.Register("GradientType", typeof(GradientBrushType), typeof(GridentSetter), new PropertyMetadata(new PropertyChangedCallback(GradientTypeChanged)));
        private static void GradientTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            GridentSetter setter = d as GridentSetter;
            // A null button means OnApplyTemplate has not run and the parts are missing;
            // OnApplyTemplate performs this update itself later.
            if (setter.m_LinearButton == null)
                return;
            setter.updateGradientTypeChanged();
        }

        public Point CenterPoint
        {
            get { return (Point)GetValue(CenterPointProperty); }
            set { SetValue(CenterPointProperty, value); }
        }


        public static readonly DependencyProperty CenterPointProperty = DependencyProperty.Register("CenterPoint", typeof(Point), typeof(GridentSetter), new PropertyMetadata(new PropertyChangedCallback(CenterPointChanged)));
        private static void CenterPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            GridentSetter setter = d as GridentSetter;
            if (setter.m_LinearButton == null)
                return;
            // The center handle is repositioned even while it is hidden in linear mode.
            setter.updateRadialVisual();
        }

        public Point StartPoint
        {
            get { return (Point)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }


        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register("StartPoint", typeof(Point), typeof(GridentSetter), new PropertyMetadata(new PropertyChangedCallback(StartPointChanged)));
        private static void StartPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            GridentSetter setter = d as GridentSetter;
            if (setter.m_LinearButton == null)
                return;
            // The arrow and angle depend on both points, so start and end changes each refresh the
            // whole linear visual.
            setter.updateLinearVisual();
        }

        public Point EndPoint
        {
            get { return (Point)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }


        public static readonly DependencyProperty EndPointProperty = DependencyProperty.Register("EndPoint", typeof(Point), typeof(GridentSetter), new PropertyMetadata(new PropertyChangedCallback(EndPointChanged)));
        private static void EndPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            GridentSetter setter = d as GridentSetter;
            if (setter.m_LinearButton == null)
                return;
            setter.updateLinearVisual();
        }


    }
}
