using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// Wraps the compiled Clone.ps shader of the clone stamp: each pixel shows the input sampled
    /// Offset away (c0, as a fraction of the element's size), so strokes copy the picked source.
    /// </summary>
    public class CloneEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty =
                RegisterPixelShaderSamplerProperty("Input", typeof(CloneEffect), 0);

        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(Point), typeof(CloneEffect),
                                        new PropertyMetadata(new Point(0, 0), PixelShaderConstantCallback(0)));

        public CloneEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/Quarafen.ImageEditor;component/Effects/Clone.ps", UriKind.Relative);
            PixelShader = pixelShader;

            UpdateShaderValue(InputProperty);
            UpdateShaderValue(OffsetProperty);
        }

        public Brush Input
        {
            get { return ((Brush)(GetValue(InputProperty))); }
            set { SetValue(InputProperty, value); }
        }

        public Point Offset
        {
            get { return (Point)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }
    }
}
