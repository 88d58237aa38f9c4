/*
 * Wraps a compiled pixel shader so that six colour adjustments can be bound from the editor and
 * reset. Each double dependency property is wired through PixelShaderConstantCallback to one float
 * constant register of the shader. Setting a wrapper such as BrightnessValue calls SetValue, which
 * re-uploads that register, and then raises PropertyChanged under the wrapper's name. isdefault
 * and SetToDefault share the same defaults: every value is 0 except GloomSaturation, which is 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Effects;

namespace Quarafen.ImageEditor
{
    public class ScphEffect : ShaderEffect, ICustomEffect,INotifyPropertyChanged
    {
        /// <summary>
        /// The callback's number is the shader constant slot, not the order of declaration: Red,
        /// Green and Blue use 0 to 2, Brightness 3, Contrast 4 and GloomSaturation 5.
        /// </summary>
        public static readonly DependencyProperty BrightnessProperty = DependencyProperty.Register
       ("Brightness",typeof(double),typeof(ScphEffect), new PropertyMetadata((double)0.0,PixelShaderConstantCallback(3)));

        public static readonly DependencyProperty ContrastProperty = DependencyProperty.Register
        ("Contrast", typeof(double), typeof(ScphEffect), new PropertyMetadata((double)0.0,PixelShaderConstantCallback(4)));

        public static readonly DependencyProperty RedProperty = DependencyProperty.Register
        ("Red", typeof(double), typeof(ScphEffect), new PropertyMetadata((double)0.0,PixelShaderConstantCallback(0)));


        public static readonly DependencyProperty GreenProperty = DependencyProperty.Register
        ("Green", typeof(double), typeof(ScphEffect), new PropertyMetadata((double)0.0,PixelShaderConstantCallback(1)));

        public static readonly DependencyProperty BlueProperty = DependencyProperty.Register
       ("Blue", typeof(double), typeof(ScphEffect), new PropertyMetadata((double)0.0,PixelShaderConstantCallback(2)));

        /// <summary>
        /// Its default is 1 rather than 0, and isdefault and SetToDefault both follow that.
        /// </summary>
        public static readonly DependencyProperty GloomSaturationProperty = DependencyProperty.Register
      ("GloomSaturation", typeof(double), typeof(ScphEffect), new PropertyMetadata((double)1.0,PixelShaderConstantCallback(5)));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when a handler is attached, under the wrapper's name (e.g.
        /// BrightnessValue) rather than the registered name.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public ScphEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/Quarafen.ImageEditor;component/Effects/scph.ps", UriKind.Relative);
            PixelShader = pixelShader;

            // Change callbacks fire only when a value changes, so without these uploads the
            // registered defaults would never reach the shader.
            UpdateShaderValue(BrightnessProperty);
            UpdateShaderValue(ContrastProperty);
            UpdateShaderValue(RedProperty);
            UpdateShaderValue(GreenProperty);
            UpdateShaderValue(BlueProperty);
            UpdateShaderValue(GloomSaturationProperty);

        }

        /// <summary>
        /// The comparison is exact, so a value left at 0.0001 counts as changed, while the literals
        /// written by SetToDefault compare equal.
        /// </summary>
        public bool isdefault()
        {
            if (BrightnessValue == 0 && ContrastValue == 0 && RedValue == 0 && GreenValue == 0 && BlueValue == 0 && GloomSaturationValue == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 恢复特效到默认
        /// </summary>
        public void SetToDefault()
        {
            // Each assignment goes through its setter, so a reset makes six register uploads and
            // raises six notifications.
            BrightnessValue = 0;
            ContrastValue = 0;
            RedValue = 0;
            GreenValue = 0;
            BlueValue = 0;
            GloomSaturationValue = 1;
        }
        public double BrightnessValue
        {
            get { return (double)GetValue(BrightnessProperty); }
            // SetValue runs the constant callback first, so the shader holds the new value before
            // listeners hear of it; the event fires even when the value is unchanged.
            set { SetValue(BrightnessProperty, value); RaisePropertyChanged("BrightnessValue"); }
        }

        public double ContrastValue
        {
            get { return (double)GetValue(ContrastProperty); }
            set { SetValue(ContrastProperty, value); RaisePropertyChanged("ContrastValue"); }
        }

        public double RedValue
        {
            get { return (double)GetValue(RedProperty); }
            set { SetValue(RedProperty, value); RaisePropertyChanged("RedValue"); }
        }
        public double GreenValue
        {
            get { return (double)GetValue(GreenProperty); }
            set { SetValue(GreenProperty, value); RaisePropertyChanged("GreenValue"); }
        }

        public double BlueValue
        {
            get { return (double)GetValue(BlueProperty); }
            set { SetValue(BlueProperty, value); RaisePropertyChanged("BlueValue"); }
        }

        public double GloomSaturationValue
        {
            get { return (double)GetValue(GloomSaturationProperty); }
            set { SetValue(GloomSaturationProperty, value); RaisePropertyChanged("GloomSaturationValue"); }
        }
    }
}
