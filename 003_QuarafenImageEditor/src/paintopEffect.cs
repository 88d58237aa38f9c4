/*
 * Tints a stroke by passing the sampled input, a colour and a strength to a compiled pixel shader
 * held as an assembly resource, with each dependency property pushed to its register whenever it
 * changes. Unlike ColorKeyAlpha1Effect, it offers no default check and no reset.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// Wraps the compiled paintop.ps shader that tints a brush stroke: ColorKey is the stroke
    /// colour (register c0) and Opacity its strength from 0 to 1 (register c1).
    /// </summary>
    public class paintopEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty =
                RegisterPixelShaderSamplerProperty("Input", typeof(paintopEffect), 0);

        public static readonly DependencyProperty ColorKeyProperty = DependencyProperty.Register("ColorKey", typeof(Color), typeof(paintopEffect),
                                        new PropertyMetadata(Colors.Black, PixelShaderConstantCallback(0)));

        /// <summary>
        /// The default of 1.0 together with Black gives a full-strength black tint until a caller
        /// sets other values.
        /// </summary>
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(paintopEffect),
                                        new PropertyMetadata(1.0, PixelShaderConstantCallback(1)));

        public paintopEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/Quarafen.ImageEditor;component/Effects/paintop.ps", UriKind.Relative);
            PixelShader = pixelShader;

            // Defaults do not trigger the constant callbacks, so these calls are what first load
            // Black and 1.0 into c0 and c1.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(ColorKeyProperty);
            UpdateShaderValue(OpacityProperty);
        }

        public Brush Input
        {
            get { return ((Brush)(GetValue(InputProperty))); }
            set { SetValue(InputProperty, value); }
        }

        public Color ColorKey
        {
            get { return (Color)GetValue(ColorKeyProperty); }
            set { SetValue(ColorKeyProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }
    }
}
