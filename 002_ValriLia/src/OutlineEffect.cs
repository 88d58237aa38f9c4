/*
 * Draws an outline with a pixel shader. The shader gets a colour in register c1 and a strength in
 * register c2, while register c0 is left to the texture-coordinate derivatives that WPF fills in.
 * The constructor pushes the two constants once, because their callbacks only run on change.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ValriLia
{
    public class OutlineEffect : ShaderEffect
    {
        /// <summary>
        /// The colour defaults to black and is copied into register c1.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(OutlineEffect),
                                        new PropertyMetadata(Colors.Black,
                                                             PixelShaderConstantCallback(1)));

        /// <summary>
        /// The strength defaults to 1.0 and is copied into register c2.
        /// </summary>
        public static readonly DependencyProperty StrengthProperty =
                DependencyProperty.Register("Strength", typeof(double), typeof(OutlineEffect),
                                         new PropertyMetadata(1.0, PixelShaderConstantCallback(2)));

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Strength
        {
            get { return (double)GetValue(StrengthProperty); }
            set { SetValue(StrengthProperty, value); }
        }

        public OutlineEffect()
        {
            PixelShader = new PixelShader { UriSource = new System.Uri(@"/ValriLia;component/Model/EffectModel/outline.ps", UriKind.Relative) };
            // This makes WPF write the per-pixel ddx/ddy of the texture coordinates into c0, which
            // is why Color and Strength start at c1.
            DdxUvDdyUvRegisterIndex = 0;
            UpdateShaderValue(ColorProperty);
            UpdateShaderValue(StrengthProperty);
        }
    }
}
