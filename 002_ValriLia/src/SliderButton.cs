/*
 * Marker control placed on a Canvas parent. Its Value sets the horizontal position as a fraction
 * of the canvas width, and its Color paints the template parts. OnApplyTemplate looks up the parts
 * and draws once. Later Value or Color changes redraw only after that, since the callbacks wait
 * for the parts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ValriLia
{
    public class SliderButton : Control
    {
        Canvas parentCanvas;
        Border _BottomICO;
        System.Windows.Shapes.Path _TopICO;
        public SliderButton()
        {
            this.DefaultStyleKey = typeof(SliderButton);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _BottomICO = GetTemplateChild("BottomICO") as Border;
            _TopICO = GetTemplateChild("TopICO") as System.Windows.Shapes.Path;
            // Parent must be the Canvas whose width updateVisual scales Value against.
            parentCanvas = (Canvas)Parent;
            updateVisual();
        }
        void updateVisual()
        {
            // Value 0.25 on a canvas 200 wide puts the left edge at 50.
            double left = parentCanvas.Width*Value;
            Canvas.SetLeft(this, left);
            _BottomICO.Background=new SolidColorBrush(Color);
            // The top part is filled only while selected, and clearing IsSelected leaves the old
            // fill. IsSelected has no change callback, so it takes effect on the next Value or
            // Color change.
            if (IsSelected)
            {
                _TopICO.Fill = new SolidColorBrush(Color);
            }
        }
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(Boolean), typeof(SliderButton), null
        );
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(Double), typeof(SliderButton), new PropertyMetadata(ValueChanged));
        public Double Value
        {
            get { return (Double)GetValue(ValueProperty); }
            set
            { SetValue(ValueProperty, value); }
        }
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Skips changes made before the template is applied; OnApplyTemplate draws them then.
            SliderButton _this = d as SliderButton; if (_this._BottomICO == null) return;
            _this.updateVisual();
        }
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SliderButton), new PropertyMetadata(ColorChanged));
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set
            { SetValue(ColorProperty, value); }
        }
        private static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderButton _this = d as SliderButton; if (_this._BottomICO == null) return;
            _this.updateVisual();
        }
    }
}
