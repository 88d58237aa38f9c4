/*
 * Wraps a pixel shader in a ShaderEffect that takes two brush samplers and one colour constant.
 * The constructor loads the compiled shader from an assembly resource, then pushes each property's
 * starting value to the shader.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.ServiceModel.DomainServices.Client;

namespace ValriLia
{
    /// <summary>
    /// Runs brushOn.ps with the element as sampler 0, TextureMap as sampler 1 and PaintColor in
    /// register c0. The .ps file must be a resource at this path in the ValriLia assembly.
    /// </summary>
    public class BrushOnEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty(
            "Input", typeof(BrushOnEffect), 0);

        public static readonly DependencyProperty TextureMapProperty = RegisterPixelShaderSamplerProperty(
            "TextureMap", typeof(BrushOnEffect), 1);

        public static readonly DependencyProperty PaintColorProperty =
            DependencyProperty.Register("PaintColor", typeof(Color), typeof(BrushOnEffect),
                                        new PropertyMetadata(Color.FromArgb(0, 0, 0, 0), PixelShaderConstantCallback(0)));

        public BrushOnEffect()
        {
            PixelShader pixelShader = new PixelShader();
            // The relative component URI only resolves if brushOn.ps is compiled into the ValriLia
            // assembly at exactly this path.
            pixelShader.UriSource = new Uri("/ValriLia;component/Model/EffectModel/brushOn.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            // The sampler and constant callbacks only fire when a value changes. Without these
            // three calls, the default values would not reach the shader until each property is
            // set for the first time.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(TextureMapProperty);
            UpdateShaderValue(PaintColorProperty);
        }

        /// <summary>
        /// Setting this goes through the sampler dependency property, which binds the brush to
        /// sampler register 0.
        /// </summary>
        public Brush Input
        {
            get
            {
                return ((Brush)(GetValue(InputProperty)));
            }
            set
            {
                SetValue(InputProperty, value);
            }
        }

        /// <summary>
        /// The brush here is bound to sampler register 1 and is read alongside Input.
        /// </summary>
        public Brush TextureMap
        {
            get
            {
                return ((Brush)(GetValue(TextureMapProperty)));
            }
            set
            {
                SetValue(TextureMapProperty, value);
            }
        }

        public Color PaintColor
        {
            get
            {
                return ((Color)(GetValue(PaintColorProperty)));
            }
            set
            {
                SetValue(PaintColorProperty, value);
            }
        }
    }
}
