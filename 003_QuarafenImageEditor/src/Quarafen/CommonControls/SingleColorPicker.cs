/*
 * A templated control that holds one color in the SelectedColor dependency property. After the
 * template is applied, clicking the Colorpk rectangle opens a PainterColorGeter dialog. When that
 * dialog closes with a positive result, its swatch color becomes the selection. Slider handlers
 * for red, green and blue each rewrite one byte of the stored color. Mouse-move handlers for the
 * hue and sample areas forward pointer positions to DragSliders only while their capture flags are
 * set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Quarafen.CommonControls
{
    /// <summary>
    /// Single color picker
    /// </summary>
    public class SingleColorPicker:Control
    {
        private bool m_hueMonitorMouseCaptured;
        private bool m_sampleMouseCaptured;
        private double m_huePos;
        private double m_sampleX;
        private double m_sampleY;
        private  Rectangle m_Colorpk;

        public SingleColorPicker()
        {
            // Makes the framework look up the default style, and so the template, keyed by this
            // type.
            this.DefaultStyleKey = typeof(SingleColorPicker);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must supply a Rectangle named Colorpk; if it does not, the cast yields
            // null and attaching the handler throws.
            m_Colorpk=GetTemplateChild("Colorpk") as Rectangle;
            m_Colorpk.MouseLeftButtonDown += new MouseButtonEventHandler(m_Colorpk_MouseLeftButtonDown);
            updateHSV(SelectedColor);
        }

        private void m_Colorpk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each click opens a new dialog instance, and con_Closed recovers that instance from
            // the sender.
            PainterColorGeter con = new PainterColorGeter();
            con.Closed += new System.EventHandler(con_Closed);
            con.Show();
        }

        void con_Closed(object sender, System.EventArgs e)
        {
            PainterColorGeter con = sender as PainterColorGeter;
            // The color is read only on a positive result, and the swatch's Fill must be a
            // SolidColorBrush, or the cast yields null and reading Color throws.
            if (con.dialogresult)
            {
                SelectedColor = (con.SelectedColorView.Fill as SolidColorBrush).Color;
            }
        }




        #region Change color through sliders

        private void m_rValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Color is a struct, so GetValue returns a copy; changing one channel and calling
            // SetValue is what stores it, for example a slider at 127.9 truncates to R = 127.
            Color c = (Color) GetValue(SelectedColorProperty);
            c.R = (byte) e.NewValue;
            SetValue(SelectedColorProperty, c);
        }

        private void m_gValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Color c = (Color)GetValue(SelectedColorProperty);
            c.G = (byte) e.NewValue;
            SetValue(SelectedColorProperty, c);
        }

        private void m_bValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Color c = (Color)GetValue(SelectedColorProperty);
            c.B = (byte) e.NewValue;
            SetValue(SelectedColorProperty, c);
        }

        #endregion

        private void updateHSV(Color selectedColor)
        {
           
        }

        private void rectHueMonitor_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {

        }

        private void rectHueMonitor_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
          
        }

        private void rectHueMonitor_MouseMove(object sender, MouseEventArgs e)
        {
          
            // Only vertical position matters for hue, so x is passed as 0.
            if (!m_hueMonitorMouseCaptured)
                return;
            DragSliders(0, e.GetPosition((UIElement)sender).Y);
        }

        private void rectSampleMonitor_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {

        }

        private void rectSampleMonitor_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
          
        }

        private void rectSampleMonitor_MouseMove(object sender, MouseEventArgs e)
        {
          
            if (!m_sampleMouseCaptured)
                return;
            Point p = e.GetPosition((UIElement)sender);
            DragSliders(p.X, p.Y);
        }

        private Color GetColor()
        {
            return Colors.Red;
        }

        private void UpdateVisuals()
        {
          
        }

        #region Helper methods

        private void DragSliders(double x, double y)
        {
         
        }


        #endregion

        #region Dependency properties

        public Color SelectedColor
        {
            get
            {
                return (Color) GetValue(SelectedColorProperty);
            }
            set
            {
                SetValue(SelectedColorProperty, value);
            }
        }

        /// <summary>
        /// Setting the color from the dialog, from the slider handlers or through a binding all go
        /// through this property and raise SelectedColorChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(SingleColorPicker), new PropertyMetadata(SelectedColorChanged));

        private static void SelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        
        }

        #endregion
    }
}
