/*
 * A templated colour picker made of a vertical hue strip, a saturation/value square, three R/G/B
 * number boxes and a button that opens a screen-sampling dialog. SelectedColor drives the display:
 * each change maps back through updateHSV into pixel positions on the strip and square. Dragging
 * runs the other way, from clamped positions through GetColor into SelectedColor. OnApplyTemplate
 * must run before the mouse and number handlers, because the template-part fields stay null until
 * then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Quarafen.CommonControls
{
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
                new PropertyMetadata(new PropertyChangedCallback(SelectedColorChanged)));

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Before the template is applied m_hueMonitor is null, so a colour set early is only shown
        /// later, when OnApplyTemplate calls updateHSV.
        /// </summary>
        private static void SelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = d as ColorPicker;
            if (picker.m_hueMonitor != null)
            {
                picker.updateHSV((Color)e.NewValue);
            }
        }

        /// <summary>
        /// Tell DragSliders which drag is under way; the hue strip is checked first.
        /// </summary>
        bool m_hueMonitorMouseCaptured;
        bool m_sampleMouseCaptured;

        /// <summary>
        /// Positions in pixels: m_huePos runs from 0 to the strip's Height, m_sampleX (saturation)
        /// from 0 to the square's Width, and m_sampleY from 0 at value 1 down to Height at value 0.
        /// </summary>
        double m_huePos;
        double m_sampleX;
        double m_sampleY;

        Rectangle m_hueMonitor;
        Canvas m_sampleSelector;
        Canvas m_hueSelector;
        Rectangle m_colorSample;
        NumericUpDown m_rValue;
        NumericUpDown m_gValue;
        NumericUpDown m_bValue;
        Rectangle m_Colorpk;

        public ColorPicker()
        {
            DefaultStyleKey = typeof(ColorPicker);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_hueMonitor = GetTemplateChild("HueMonitor") as Rectangle;
            m_sampleSelector = GetTemplateChild("SampleSelector") as Canvas;
            m_hueSelector = GetTemplateChild("HueSelector") as Canvas;
            m_rValue = GetTemplateChild("rValue") as NumericUpDown;
            m_gValue = GetTemplateChild("gValue") as NumericUpDown;
            m_bValue = GetTemplateChild("bValue") as NumericUpDown;
            m_colorSample = GetTemplateChild("ColorSample") as Rectangle;
            m_Colorpk = GetTemplateChild("Colorpk") as Rectangle;
            m_Colorpk.MouseLeftButtonDown+=new MouseButtonEventHandler(m_Colorpk_MouseLeftButtonDown);

            m_hueMonitor.MouseLeftButtonDown += rectHueMonitor_MouseLeftButtonDown;
            m_hueMonitor.MouseLeftButtonUp += rectHueMonitor_MouseLeftButtonUp;
            m_hueMonitor.MouseMove += rectHueMonitor_MouseMove;
            m_colorSample.MouseLeftButtonDown += rectSampleMonitor_MouseLeftButtonDown;
            m_colorSample.MouseLeftButtonUp += rectSampleMonitor_MouseLeftButtonUp;
            m_colorSample.MouseMove += rectSampleMonitor_MouseMove;

            // Positions the selectors for whatever colour was set before the template existed.
            updateHSV(SelectedColor);
        }

        /// <summary>
        /// The dialog is shown without waiting; its result is read in con_Closed.
        /// </summary>
        void m_Colorpk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PainterColorGeter con=new PainterColorGeter();
            con.Closed += new EventHandler(con_Closed);
            con.Show();
        }

        /// <summary>
        /// The colour is taken only when OK set dialogresult; the view's Fill read here is the
        /// SolidColorBrush the dialog sets on a click.
        /// </summary>
        void con_Closed(object sender, EventArgs e)
        {
            PainterColorGeter con = sender as PainterColorGeter;
            if (con.dialogresult)
            {
                SelectedColor = ((con.SelectedColorView.Fill as SolidColorBrush).Color);
            }
        }
        /// <summary>
        /// Each channel handler copies the current colour, replaces one byte (a value of 200.7
        /// becomes 200) and stores it back, which fires SelectedColorChanged and moves the
        /// selectors.
        /// </summary>
        void m_rValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Color c = (Color)GetValue(SelectedColorProperty);
            c.R = (byte)e.NewValue;
            SetValue(SelectedColorProperty, c);
        }
        void m_gValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Color c = (Color)GetValue(SelectedColorProperty);
            c.G = (byte)e.NewValue;
            SetValue(SelectedColorProperty, c);
        }
        void m_bValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Color c = (Color)GetValue(SelectedColorProperty);
            c.B = (byte)e.NewValue;
            SetValue(SelectedColorProperty, c);
        }

        /// <summary>
        /// With a strip Height of 200 and a square of 150 by 100, hue 180, saturation 0.5 and value
        /// 0.25 give m_huePos 100, m_sampleX 75 and m_sampleY -1 * (0.25 - 1) * 100 = 75.
        /// </summary>
        void updateHSV(Color selectedColor)
        {
            HSV hsv = ColorSpace.ConvertRgbToHsv(selectedColor);

            // A NaN hue keeps the previous hue and saturation positions, so the selectors stay
            // put.
            if (!double.IsNaN(hsv.Hue))
            {
                m_huePos = hsv.Hue * m_hueMonitor.Height / 360;
                m_sampleX = hsv.Saturation * m_colorSample.Width;
            }

            m_sampleY = -1 * (hsv.Value - 1) * m_colorSample.Height;

            UpdateVisuals();
        }

        void rectHueMonitor_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            m_hueMonitorMouseCaptured = true;
            m_hueMonitor.CaptureMouse();
            // The flag is set before DragSliders so it takes the hue branch; the x argument is not
            // used there.
            DragSliders(0, e.GetPosition(sender as UIElement).Y);
        }

        void rectHueMonitor_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            m_hueMonitor.ReleaseMouseCapture();
            m_hueMonitorMouseCaptured = false;
        }

        void rectHueMonitor_MouseMove(object sender, MouseEventArgs e)
        {
            if (!m_hueMonitorMouseCaptured)
                return;

            DragSliders(0, e.GetPosition(sender as UIElement).Y);
        }

        void rectSampleMonitor_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // The result of CaptureMouse becomes the flag, so if capture is refused, mouse moves
            // do not drag.
            m_sampleMouseCaptured = m_colorSample.CaptureMouse();
            var pos = e.GetPosition(sender as UIElement);
            DragSliders(pos.X, pos.Y);
        }

        void rectSampleMonitor_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            m_colorSample.ReleaseMouseCapture();
            m_sampleMouseCaptured = false;
        }

        void rectSampleMonitor_MouseMove(object sender, MouseEventArgs e)
        {
            if (!m_sampleMouseCaptured)
                return;

            var pos = e.GetPosition(sender as UIElement);
            DragSliders(pos.X, pos.Y);
        }

        /// <summary>
        /// Reverses updateHSV: m_sampleY 75 of 100 gives value 0.25, m_sampleX 75 of 150 gives
        /// saturation 0.5, and m_huePos 100 of 200 gives hue 180.
        /// </summary>
        Color GetColor()
        {
            double vPos = 1 - m_sampleY / m_colorSample.Height;
            double sPos = m_sampleX / m_colorSample.Width;
            double hPos = (m_huePos / m_hueMonitor.Height) * 360;

            var selectedColor = ColorSpace.ConvertHsvToRgb(hPos, sPos, vPos);

            return selectedColor;
        }

        /// <summary>
        /// Nothing to draw before the template is applied.
        /// </summary>
        void UpdateVisuals()
        {
            if (m_hueMonitor == null)
                return;

            Color selectedColor = SelectedColor;

            // The handlers are taken off while the boxes are written, so these writes do not go
            // back into SelectedColor.
            m_rValue.ValueChanged -= m_rValue_ValueChanged;
            m_gValue.ValueChanged -= m_gValue_ValueChanged;
            m_bValue.ValueChanged -= m_bValue_ValueChanged;
            m_rValue.Value = selectedColor.R;
            m_gValue.Value = selectedColor.G;
            m_bValue.Value = selectedColor.B;
            m_rValue.ValueChanged += m_rValue_ValueChanged;
            m_gValue.ValueChanged += m_gValue_ValueChanged;
            m_bValue.ValueChanged += m_bValue_ValueChanged;

            // Centres each selector on its position by subtracting half its Height.
            m_sampleSelector.SetValue(Canvas.LeftProperty, m_sampleX - m_sampleSelector.Height / 2);
            m_sampleSelector.SetValue(Canvas.TopProperty, m_sampleY - m_sampleSelector.Height / 2);

            if (!double.IsNaN(m_huePos))
                m_hueSelector.SetValue(Canvas.TopProperty, m_huePos - m_hueSelector.Height / 2);
            
            // The hue position is scaled to 0–255 for GetColorFromPosition, so 100 of 200 gives
            // 127.5, and that colour fills the square.
            var hClrPos = (m_huePos / m_hueMonitor.Height) * 255;
            m_colorSample.Fill = new SolidColorBrush(ColorSpace.GetColorFromPosition(hClrPos));
        }

        /// <summary>
        /// Clamps the pointer to the active area: with a strip Height of 200, y of -10 gives 0 and
        /// y of 250 gives 200.
        /// </summary>
        void DragSliders(double x, double y)
        {
            if (m_hueMonitorMouseCaptured)
            {
                if (y < 0) {
                    m_huePos = 0;
                }
                else if (y > m_hueMonitor.Height) {
                    m_huePos = m_hueMonitor.Height;
                }
                else {
                    m_huePos = y;
                }
            }
            else if (m_sampleMouseCaptured)
            {
                if (x < 0) {
                    m_sampleX = 0;
                }
                else if (x > m_colorSample.Width) {
                    m_sampleX = m_colorSample.Width;
                }
                else {
                    m_sampleX = x;
                }

                if (y < 0) {
                    m_sampleY = 0;
                }
                else if (y > m_colorSample.Height) {
                    m_sampleY = m_colorSample.Height;
                }
                else {
                    m_sampleY = y;
                }
            }

            // When the colour changes, the property callback already redraws; when R, G and B come
            // out the same, for example on a drag too small to change any byte, no change fires,
            // so the selectors are moved here. Alpha is not compared.
            Color oldColor = SelectedColor;
            SelectedColor = GetColor();

            if (SelectedColor.R == oldColor.R &&
                SelectedColor.G == oldColor.G &&
                SelectedColor.B == oldColor.B)
                UpdateVisuals();
        }

    }
}
