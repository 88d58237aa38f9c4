/*
 * Applies one hue-shift parameter through a pixel shader and exposes it for binding and reset.
 * Input is sampler register 0, the image the shader reads, and HueShift is float constant register
 * 0. Sampler and constant registers are numbered separately, so both can use 0. Only HueShiftValue
 * raises PropertyChanged, and only HueShiftValue decides isdefault.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Media.Effects;

namespace Quarafen.ImageEditor
{
    public class ShiftHueEffect : ShaderEffect, ICustomEffect,INotifyPropertyChanged
    {
        public static readonly DependencyProperty InputProperty =
                RegisterPixelShaderSamplerProperty("Input", typeof(ShiftHueEffect), 0);


        public static readonly DependencyProperty HueShiftProperty = DependencyProperty.Register("HueShift", typeof(double), typeof(ShiftHueEffect),
                                        new PropertyMetadata(0.0,PixelShaderConstantCallback(0)));
        

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public ShiftHueEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/Quarafen.ImageEditor;component/Effects/ShiftHue.ps", UriKind.Relative);
            PixelShader = pixelShader;

            // Pushes the registered defaults to the shader once, because no change callback would
            // ever deliver them.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(HueShiftProperty);
        }

        public bool isdefault()
        {
            if (HueShiftValue == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 恢复特效到默认
        /// </summary>
        public void SetToDefault()
        {
            // Going through the setter updates the shader register and also notifies listeners.
            HueShiftValue = 0;
        }

        public Brush Input
        {
            get { return ((Brush)(GetValue(InputProperty))); }
            // Unlike HueShiftValue, setting Input raises no PropertyChanged.
            set { SetValue(InputProperty, value); }
        }

        public double HueShiftValue
        {
            get { return (double)GetValue(HueShiftProperty); }
            set { SetValue(HueShiftProperty, value); RaisePropertyChanged("HueShiftValue");}
        }
    }

}
