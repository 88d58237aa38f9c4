/*
 * Applies an emboss pixel shader that is loaded from an assembly resource. It is fed the element
 * as sampler 0 plus three double constants: an amount in register c0, and X and Y offsets in c1
 * and c2. Each dependency property's PixelShaderConstantCallback copies later changes into its
 * register. The constructor pushes the starting values once, because those callbacks only run on
 * change.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ValriLia
{
    public class EmbossedEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty(
            "Input", typeof(EmbossedEffect), 0);

        /// <summary>
        /// The amount defaults to 0.5 and is written to register c0.
        /// </summary>
        public static readonly DependencyProperty EmbossedAmountProperty =
                DependencyProperty.Register("EmbossedAmount", typeof(double), typeof(EmbossedEffect),
                                         new PropertyMetadata(0.5,
                                                             PixelShaderConstantCallback(0)));

        /// <summary>
        /// The X offset defaults to 0.01 and goes to register c1. OffsetY below mirrors it, in
        /// register c2.
        /// </summary>
        public static readonly DependencyProperty OffsetXProperty =
            DependencyProperty.Register("OffsetX", typeof(double), typeof(EmbossedEffect),
                        new PropertyMetadata(0.01,
                        PixelShaderConstantCallback(1)));
        public static readonly DependencyProperty OffsetYProperty =
            DependencyProperty.Register("OffsetY", typeof(double), typeof(EmbossedEffect),
                         new PropertyMetadata(0.01,
                         PixelShaderConstantCallback(2)));

        public EmbossedEffect()
        {
            PixelShader pixelShader = new PixelShader();
            // The .ps file must be built into the ValriLia assembly as a resource at this
            // component path for the relative URI to resolve.
            pixelShader.UriSource = new Uri(@"/ValriLia;component/Model/EffectModel/EmbossedEffect.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            // Without these calls, the shader would run with its registers unset until each
            // property is assigned for the first time.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(EmbossedAmountProperty);
            UpdateShaderValue(OffsetXProperty);
            UpdateShaderValue(OffsetYProperty);
        }
        /// <summary>
        /// The element or brush assigned here becomes sampler register 0 through the sampler
        /// dependency property.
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
        /// The value is read from the dependency property. Its callback is what keeps the c0
        /// register in step.
        /// </summary>
        public double EmbossedAmount
        {
            get
            {
                return ((double)(GetValue(EmbossedAmountProperty)));
            }
            set
            {
                SetValue(EmbossedAmountProperty, value);
            }
        }

        public double OffsetX
        {
            get
            {
                return ((double)(GetValue(OffsetXProperty)));
            }
            set
            {
                SetValue(OffsetXProperty, value);
            }
        }
        public double OffsetY
        {
            get
            {
                return ((double)(GetValue(OffsetYProperty)));
            }
            set
            {
                SetValue(OffsetYProperty, value);
            }
        }
    }
}
