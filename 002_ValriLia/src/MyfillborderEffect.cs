using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace ValriLia
{
    /// <summary>
    /// MyfillborderEffect 效果: fills a text's stroked outline inwards with the border colour
    /// (TextContainer.BorderInnerEffect), a pixel shader like SingleBorderEffect.
    /// </summary>
    public class MyfillborderEffect : ShaderEffect
    {
        public MyfillborderEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/ValriLia;component/Model/EffectModel/MyfillborderEffect.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(BordercolorProperty);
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
        /// Gets or sets the Bordercolor.
        /// </summary>
        public System.Windows.Media.Color Bordercolor
        {
            get
            {
                return ((System.Windows.Media.Color)(this.GetValue(BordercolorProperty)));
            }
            set
            {
                this.SetValue(BordercolorProperty, value);
            }
        }

        /// <summary>
        /// 输入.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(MyfillborderEffect), 0);
        /// <summary>
        /// 边框颜色.
        /// </summary>
        public static readonly DependencyProperty BordercolorProperty = DependencyProperty.Register("Bordercolor", typeof(System.Windows.Media.Color), typeof(MyfillborderEffect), new PropertyMetadata(System.Windows.Media.Color.FromArgb(255, 0, 0, 0), ShaderEffect.PixelShaderConstantCallback(1)));
    }
}
