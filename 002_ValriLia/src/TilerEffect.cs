/*
 * Two shader effects that load compiled pixel shaders from this assembly's resources. TilerEffect
 * samples its Input at sampler register 0 and a TextureMap at register 1. It passes
 * VerticalTileCount, HorizontalTileCount and IsBorder to shader constant registers 1 to 3, each
 * defaulting to 1. XFlipEffect picks one of two flip shaders when it is constructed and samples
 * only its Input. The register numbers must match those declared in the shader files.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ValriLia
{
    public class TilerEffect : ShaderEffect
    {
        public TilerEffect()
        {
            PixelShader pixel = new PixelShader();
            pixel.UriSource = new Uri(@"/ValriLia;component/Model/EffectModel/Tiler.ps", UriKind.Relative);//路径
            this.PixelShader = pixel;

            // Property callbacks fire only on change, so these calls push the current default
            // values to the shader once at construction.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(VerticalTileCountProperty);
            UpdateShaderValue(HorizontalTileCountProperty);
            UpdateShaderValue(IsBorderProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        /// <summary>
        /// When the effect is applied to an element, this sampler receives the element's rendered
        /// content unless another brush is assigned.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(TilerEffect), 0);

        public static readonly DependencyProperty TextureMapProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("TextureMap", typeof(TilerEffect), 1);

        public Brush TextureMap
        {
            get { return (Brush)GetValue(TextureMapProperty); }
            set { SetValue(TextureMapProperty, value); }
        }

        /// <summary>
        /// Changes are copied to shader constant register 1; the horizontal count and IsBorder use
        /// registers 2 and 3.
        /// </summary>
        public static readonly DependencyProperty VerticalTileCountProperty = DependencyProperty.Register("VerticalTileCount", typeof(double), typeof(TilerEffect), new PropertyMetadata((double)1, PixelShaderConstantCallback(1)));

        public double VerticalTileCount
        {
            get { return (double)GetValue(VerticalTileCountProperty); }
            set { SetValue(VerticalTileCountProperty, value); }
        }

        public static readonly DependencyProperty HorizontalTileCountProperty = DependencyProperty.Register("HorizontalTileCount", typeof(double), typeof(TilerEffect), new PropertyMetadata((double)1, PixelShaderConstantCallback(2)));

        public double HorizontalTileCount
        {
            get { return (double)GetValue(HorizontalTileCountProperty); }
            set { SetValue(HorizontalTileCountProperty, value); }
        }

        public static readonly DependencyProperty IsBorderProperty = DependencyProperty.Register("IsBorder", typeof(double), typeof(TilerEffect), new PropertyMetadata((double)1, PixelShaderConstantCallback(3)));

        public double IsBorder
        {
            get { return (double)GetValue(IsBorderProperty); }
            set { SetValue(IsBorderProperty, value); }
        }


    }

    public class XFlipEffect : ShaderEffect
    {
        public XFlipEffect(bool isX)
        {
            PixelShader pixel = new PixelShader();
            // The shader is fixed at construction, so flipping the other way needs a new effect
            // instance.
            if (isX)
            {
                pixel.UriSource = new Uri(@"/ValriLia;component/Model/EffectModel/XFlip.ps", UriKind.Relative);//路径
            }
            else
            {
                pixel.UriSource = new Uri(@"/ValriLia;component/Model/EffectModel/YFlip.ps", UriKind.Relative);//路径
            }
            this.PixelShader = pixel;

            UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(XFlipEffect), 0);



    }
}
