/*
 * A Silverlight ShaderEffect that loads a compiled pixel shader from the ValriLia assembly and
 * exposes three shader inputs. Input is sampler register 0, Bordercolor is constant register 1
 * (default opaque black) and Strend is constant register 2 (default 6.4). The constructor attaches
 * the shader first and then pushes each property's current value, so the shader registers start
 * from the metadata defaults rather than the shader's own. Setting any property later updates its
 * register through the PixelShaderConstantCallback attached in its metadata.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace ValriLia
{
    /// <summary>
    /// SingleBorderEffect 效果。
    /// </summary>
    public class SingleBorderEffect : ShaderEffect
    {
        /// <summary>
        /// Initializes a new instance of the SingleBorderEffect class.
        /// </summary>
        public SingleBorderEffect()
        {
            PixelShader pixelShader = new PixelShader();
            // The relative component URI requires the .ps file to be built into the ValriLia
            // assembly as a resource.
            pixelShader.UriSource = new Uri("/ValriLia;component/Model/EffectModel/SingleBorderEffect.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            // Without these three calls, the registers would keep the shader's built-in values
            // until each property was first changed.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(BordercolorProperty);
            this.UpdateShaderValue(StrendProperty);
        }

        /// <summary>
        /// Gets or sets the input.
        /// </summary>
        public System.Windows.Media.Brush Input
        {
            get
            {
                // When Input is left unset, sampler 0 receives the rendered content of the element
                // that carries the effect.
                return ((System.Windows.Media.Brush)(this.GetValue(InputProperty)));
            }
            set
            {
                this.SetValue(InputProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the Bordercolor.
        /// </summary>
        public System.Windows.Media.Color Bordercolor
        {
            get
            {
                // Until Bordercolor is set, this returns opaque black, the default in its
                // metadata.
                return ((System.Windows.Media.Color)(this.GetValue(BordercolorProperty)));
            }
            set
            {
                this.SetValue(BordercolorProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the Strend.
        /// </summary>
        public double Strend
        {
            get
            {
                // Until Strend is set, this returns 6.4, and each new value is copied into shader
                // constant register 2.
                return ((double)(this.GetValue(StrendProperty)));
            }
            set
            {
                this.SetValue(StrendProperty, value);
            }
        }
        /// <summary>
        /// 输入.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(SingleBorderEffect), 0);
        /// <summary>
        /// 边框颜色.
        /// </summary>
        public static readonly DependencyProperty BordercolorProperty = DependencyProperty.Register("Bordercolor", typeof(System.Windows.Media.Color), typeof(SingleBorderEffect), new PropertyMetadata(System.Windows.Media.Color.FromArgb(255, 0, 0, 0), ShaderEffect.PixelShaderConstantCallback(1)));
        /// <summary>
        /// 边框粗细.
        /// </summary>
        public static readonly DependencyProperty StrendProperty = DependencyProperty.Register("Strend", typeof(double), typeof(SingleBorderEffect), new PropertyMetadata(6.4, ShaderEffect.PixelShaderConstantCallback(2)));

    }
}
