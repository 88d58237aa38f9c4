// Stands in for Silverlight 5's System.Windows.Media.Effects: Effect, BlurEffect, DropShadowEffect, ShaderEffect and PixelShader.
// Nothing is drawn: shaders are kept with their values, not run (no registry serves Silverlight).
using System.Collections.Generic;

namespace System.Windows.Media.Effects
{
    public abstract class Effect : DependencyObject { }

    public sealed class BlurEffect : Effect
    {
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(BlurEffect), new PropertyMetadata(5.0));
        public double Radius { get { return (double)GetValue(RadiusProperty); } set { SetValue(RadiusProperty, value); } }
    }

    public sealed class DropShadowEffect : Effect
    {
        public static readonly DependencyProperty BlurRadiusProperty = DependencyProperty.Register("BlurRadius", typeof(double), typeof(DropShadowEffect), new PropertyMetadata(5.0));
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(DropShadowEffect), new PropertyMetadata(Colors.Black));
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(double), typeof(DropShadowEffect), new PropertyMetadata(315.0));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(DropShadowEffect), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register("ShadowDepth", typeof(double), typeof(DropShadowEffect), new PropertyMetadata(5.0));
        public double BlurRadius { get { return (double)GetValue(BlurRadiusProperty); } set { SetValue(BlurRadiusProperty, value); } }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public double Direction { get { return (double)GetValue(DirectionProperty); } set { SetValue(DirectionProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public double ShadowDepth { get { return (double)GetValue(ShadowDepthProperty); } set { SetValue(ShadowDepthProperty, value); } }
    }

    /// <summary>A compiled pixel shader named by UriSource; kept, not run.</summary>
    public sealed class PixelShader : DependencyObject
    {
        public static readonly DependencyProperty UriSourceProperty = DependencyProperty.Register("UriSource", typeof(Uri), typeof(PixelShader), null);
        public Uri UriSource { get { return (Uri)GetValue(UriSourceProperty); } set { SetValue(UriSourceProperty, value); } }
    }

    public abstract class ShaderEffect : Effect
    {
        public static readonly DependencyProperty PixelShaderProperty = DependencyProperty.Register("PixelShader", typeof(PixelShader), typeof(ShaderEffect), null);

        /// <summary>The values last handed to the shader: constant registers and samplers by index.</summary>
        internal readonly Dictionary<int, object> Constants = new Dictionary<int, object>();
        internal readonly Dictionary<int, object> Samplers = new Dictionary<int, object>();

        protected PixelShader PixelShader { get { return (PixelShader)GetValue(PixelShaderProperty); } set { SetValue(PixelShaderProperty, value); } }
        /// <summary>
        /// Silverlight widens the area the effect draws into by these paddings; here they are only
        /// stored.
        /// </summary>
        protected double PaddingLeft { get; set; }
        protected double PaddingTop { get; set; }
        protected double PaddingRight { get; set; }
        protected double PaddingBottom { get; set; }
        protected int DdxUvDdyUvRegisterIndex { get; set; }

        protected static PropertyChangedCallback PixelShaderConstantCallback(int register)
        {
            // Silverlight passes the new value into the shader's constant register; here it is
            // only recorded in Constants under that index, and a later value replaces an earlier
            // one.
            return (d, e) => ((ShaderEffect)d).Constants[register] = e.NewValue;
        }

        static PropertyChangedCallback PixelShaderSamplerCallback(int register)
        {
            return (d, e) => ((ShaderEffect)d).Samplers[register] = e.NewValue;
        }

        protected static DependencyProperty RegisterPixelShaderSamplerProperty(string dpName, Type ownerType, int samplerRegisterIndex)
        {
            return DependencyProperty.Register(dpName, typeof(Brush), ownerType, new PropertyMetadata(null, PixelShaderSamplerCallback(samplerRegisterIndex)));
        }

        /// <summary>Hands the property's current value to the shader, as its change callback would.</summary>
        protected void UpdateShaderValue(DependencyProperty dp)
        {
            if (dp == null) return;
            var cb = dp.GetMetadata(GetType()).PropertyChangedCallback;
            object v = GetValue(dp);
            if (cb != null) cb(this, new DependencyPropertyChangedEventArgs(dp, v, v));
        }
    }
}
