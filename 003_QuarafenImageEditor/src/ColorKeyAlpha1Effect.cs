/*
 * Attaches a compiled pixel shader to WPF rendering and feeds it three constants plus the sampled
 * input, each held in a dependency property. Every property change is pushed to its shader
 * register through PixelShaderConstantCallback, so setting a property from code or a binding
 * updates the picture without further calls. The constructor loads the shader before it pushes the
 * starting values. isdefault and SetToDefault work as a pair: SetToDefault restores exactly the
 * two values isdefault checks and leaves CenterValue and Input as they are.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// Wraps the compiled ColorKeyAlpha1.ps shader of the magic tools: pixels near the key colour
    /// (ColorKeyValue, c1) become transparent, ColorKey (c0) is the tolerance and CenterValue (c2)
    /// the picked point in 0-1 coordinates. A tolerance of 0 and a transparent key key nothing.
    /// </summary>
    public class ColorKeyAlpha1Effect : ShaderEffect, ICustomEffect
    {
        /// <summary>
        /// Binds Input to sampler register s0, which the shader reads as the image it keys.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
                RegisterPixelShaderSamplerProperty("Input", typeof(ColorKeyAlpha1Effect), 0);

        /// <summary>
        /// A double reaches the shader as a float in the first component of register c0.
        /// </summary>
        public static readonly DependencyProperty ColorKeyProperty = DependencyProperty.Register("ColorKey", typeof(double), typeof(ColorKeyAlpha1Effect),
                                        new PropertyMetadata(0.0, PixelShaderConstantCallback(0)));

        /// <summary>
        /// The default of Transparent together with a ColorKey of 0 is the state that isdefault
        /// reports as untouched.
        /// </summary>
        public static readonly DependencyProperty ColorKeyValueProperty = DependencyProperty.Register("ColorKeyValue", typeof(Color), typeof(ColorKeyAlpha1Effect),
                                        new PropertyMetadata(Colors.Transparent, PixelShaderConstantCallback(1)));

        /// <summary>
        /// A Point reaches register c2 as its X and Y components, so the default of (0.5, 0.5)
        /// starts at the middle of the input.
        /// </summary>
        public static readonly DependencyProperty CenterValueProperty = DependencyProperty.Register("CenterValue", typeof(Point), typeof(ColorKeyAlpha1Effect),
                                        new PropertyMetadata(new Point(0.5, 0.5), PixelShaderConstantCallback(2)));

        public ColorKeyAlpha1Effect()
        {
            PixelShader pixelShader = new PixelShader();
            // The shader is read as a resource compiled into the assembly named
            // Quarafen.ImageEditor, so renaming that assembly or moving the .ps file breaks this
            // path.
            pixelShader.UriSource = new Uri("/Quarafen.ImageEditor;component/Effects/ColorKeyAlpha1.ps", UriKind.Relative);
            PixelShader = pixelShader;

            // Property-changed callbacks do not run for metadata defaults, so without these four
            // calls the registers would keep zeros, and CenterValue would reach the shader as (0,
            // 0) rather than (0.5, 0.5).
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(ColorKeyProperty);
            UpdateShaderValue(ColorKeyValueProperty);
            UpdateShaderValue(CenterValueProperty);
        }

        public bool isdefault()
        {
            // Both tests are exact: a ColorKey of 0.0001 is not default, and a colour that differs
            // from Transparent in any channel is not default either, for example a fully
            // transparent black.
            return ColorKey == 0 && ColorKeyValue == Colors.Transparent;
        }

        /// <summary>
        /// 恢复特效到默认
        /// </summary>
        public void SetToDefault()
        {
            // After these two assignments isdefault returns true; CenterValue keeps whatever point
            // was last picked.
            ColorKey = 0;
            ColorKeyValue = Colors.Transparent;
        }

        public Brush Input
        {
            get { return ((Brush)(GetValue(InputProperty))); }
            set { SetValue(InputProperty, value); }
        }

        public double ColorKey
        {
            get { return (double)GetValue(ColorKeyProperty); }
            set { SetValue(ColorKeyProperty, value); }
        }

        public Color ColorKeyValue
        {
            get { return (Color)GetValue(ColorKeyValueProperty); }
            set { SetValue(ColorKeyValueProperty, value); }
        }

        public Point CenterValue
        {
            get { return (Point)GetValue(CenterValueProperty); }
            set { SetValue(CenterValueProperty, value); }
        }
    }
}
