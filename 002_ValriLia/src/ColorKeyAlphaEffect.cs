/*
 * A Silverlight ShaderEffect that loads a compiled pixel shader from the ValriLia assembly and
 * exposes that shader's input sampler as the Input brush. What the effect does to pixels is
 * decided entirely inside the .ps file.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace ValriLia
{
    /// <summary>
    /// Color key effect.
    /// </summary>
    public class ColorKeyAlphaEffect : ShaderEffect
    {
        /// <summary>
        /// Initializes a new instance of the ColorKeyAlphaEffect class.
        /// </summary>
        public ColorKeyAlphaEffect()
        {
            PixelShader pixelShader = new PixelShader();

            // The component URI resolves inside the ValriLia assembly, so the .ps file has to be
            // built into it as a resource.
            pixelShader.UriSource = new Uri("/ValriLia;component/Model/EffectModel/ColorKeyAlphaEffect.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            // This pushes the current Input value to the shader once the shader is attached.
            this.UpdateShaderValue(InputProperty);
        }
        
        /// <summary>
        /// Gets or sets the input.
        /// </summary>
        public System.Windows.Media.Brush Input
        {
            get
            {                
                return ((System.Windows.Media.Brush)(this.GetValue(InputProperty)));
            }
            set
            {
                this.SetValue(InputProperty, value);
            }
        }

        /// <summary>
        /// Sampler register 0 is the shader's first input; when Input is left unset, it receives
        /// the rendered content of the element the effect is applied to.
        /// </summary>
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(ColorKeyAlphaEffect), 0);
    }
}
