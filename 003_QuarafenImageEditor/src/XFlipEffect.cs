/*
 * A WPF pixel-shader effect that mirrors its input, loading a horizontal or vertical flip shader
 * from the assembly's resources according to the constructor flag. Input is bound to sampler
 * register 0 of the shader. isdefault always returns true and SetToDefault does nothing, since the
 * effect has no other settings.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Quarafen.ImageEditor
{
    public class XFlipEffect : ShaderEffect, ICustomEffect
    {
        public XFlipEffect(bool isX)
            : base()
        {
            PixelShader pixelShader = new PixelShader();
            // true selects XFlip.ps and false selects YFlip.ps.
            if (isX)
            {
                pixelShader.UriSource = new Uri("/Quarafen.ImageEditor;component/Effects/XFlip.ps", UriKind.Relative);
            }
            else
            {
                pixelShader.UriSource = new Uri("/Quarafen.ImageEditor;component/Effects/YFlip.ps", UriKind.Relative);
            }
            base.PixelShader = pixelShader;
            // Pushes Input's current value to the shader so sampler 0 is set before the first
            // render.
            UpdateShaderValue(InputProperty);
        }

        #region Dependency Properties

        /// <summary>
        /// Registers Input as the shader's sampler at register index 0.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(XFlipEffect), 0);

        public Brush Input
        {
            get
            {
                return (Brush)GetValue(InputProperty);
            }
            set
            {
                SetValue(InputProperty, value);
            }
        }
        #endregion
        public bool isdefault()
        {
            return true;
        }


        public void SetToDefault()
        {
        }
    }
}
