/*
 * Applies a zoom blur through a pixel shader, driven by a centre point and a blur strength. Input
 * is sampler register 0. Center is a Point sent to the shader as two floats in constant register
 * 0, and BlurAmount uses register 1. The default state depends on BlurAmount alone: isdefault and
 * SetToDefault both treat 0.1 as neutral and leave Center as it is.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System;
using System.Windows.Controls;
using System.ComponentModel;

namespace Quarafen.ImageEditor
{
    public class ZoomBlurEffect : ShaderEffect, ICustomEffect,INotifyPropertyChanged
    {
        public static readonly DependencyProperty InputProperty =
                ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ZoomBlurEffect), 0);

        /// <summary>
        /// The default centre (0.9, 0.6) stays until Center is set, and SetToDefault does not
        /// restore it.
        /// </summary>
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(Point), typeof(ZoomBlurEffect),
                                         new PropertyMetadata(new System.Windows.Point(.9, .6), ShaderEffect.PixelShaderConstantCallback(0)));

        public static readonly DependencyProperty BlurAmountProperty = DependencyProperty.Register("BlurAmount", typeof(double), typeof(ZoomBlurEffect),
                                         new PropertyMetadata(0.1, ShaderEffect.PixelShaderConstantCallback(1)));

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public ZoomBlurEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/Quarafen.ImageEditor;component/Effects/ZoomBlur.ps", UriKind.Relative);
            PixelShader = pixelShader;

            // All three defaults are uploaded here, because a default value never triggers the
            // constant callback.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(CenterProperty);
            UpdateShaderValue(BlurAmountProperty);
        }
        
        public bool isdefault()
        {
            // The comparison is exact, so the literal written by SetToDefault matches, but a
            // computed 0.3 - 0.2, which gives 0.09999999999999998, does not.
            if (BlurAmountValue == 0.1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 恢复特效到默认
        /// </summary>
        public void SetToDefault()
        {
            BlurAmountValue = 0.1;
        }

        public Brush Input
        {
            get { return ((Brush)(GetValue(InputProperty))); }
            set { SetValue(InputProperty, value); }
        }
        
        public Point Center
        {
            get { return ((Point)(GetValue(CenterProperty))); }
            // Setting Center updates the shader but raises no PropertyChanged, unlike
            // BlurAmountValue.
            set { SetValue(CenterProperty, value); }
        }

        public double BlurAmountValue
        {
            get { return (double)GetValue(BlurAmountProperty); }
            set { SetValue(BlurAmountProperty, value); RaisePropertyChanged("BlurAmountValue"); }
        }

      }
}
