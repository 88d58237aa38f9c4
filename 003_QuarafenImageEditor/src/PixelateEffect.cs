/*
 * Wraps a WPF pixel shader loaded from the assembly's Pixelate.ps resource as an effect, feeding
 * it an input brush in sampler register 0, a PixelCounts size in constant register 0 and a
 * BrickOffset value in constant register 1. PixelWCounts and PixelHCounts read and write the two
 * halves of PixelCounts and raise PropertyChanged, so bindings to either half get notified. The
 * default size is 60 by 40, which isdefault and SetToDefault check against.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.ComponentModel; 

namespace Quarafen.ImageEditor
{
    public class PixelateEffect : ShaderEffect , ICustomEffect , INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged
        {    
            // Lock-free add: it builds the combined delegate from a snapshot and keeps it only if
            // CompareExchange finds the field unchanged, retrying when another thread got in
            // between.
            add
            {
                PropertyChangedEventHandler handler;
                do
                {
                    handler = _propertyChanged;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(handler, value);
                    if (System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newHandler, handler) == handler)
                        break;
                }
                while (true);
            }
            // Same retry loop as add; Delegate.Remove yields null once the last handler is gone.
            remove
            {
                PropertyChangedEventHandler handler;
                do
                {
                    handler = _propertyChanged;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(handler, value);
                    if (System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newHandler, handler) == handler)
                        break;
                }
                while (true);
            }
        }
        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// Only the PixelWCounts and PixelHCounts setters call this; setting PixelCounts or
        /// BrickOffset directly raises no PropertyChanged.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        public PixelateEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/Quarafen.ImageEditor;component/Effects/Pixelate.ps", UriKind.Relative);
            this.PixelShader = pixelShader;
            // Pushes the current values to the shader once, so its registers hold the defaults
            // before any property is set.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(PixelCountsProperty);
            this.UpdateShaderValue(BrickOffsetProperty);
        }
        public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(PixelateEffect), 0);

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        /// <summary>
        /// The callback copies each new Size into constant register 0.
        /// </summary>
        public static readonly DependencyProperty PixelCountsProperty = DependencyProperty.Register("PixelCounts", typeof(Size),
                  typeof(PixelateEffect), new PropertyMetadata(new Size(60, 40), PixelShaderConstantCallback(0)));//60,40

        public Size PixelCounts
        {
            get { return (Size)GetValue(PixelCountsProperty); }
            set { SetValue(PixelCountsProperty, value); }

        }
        /// <summary>
        /// Exact equality on doubles, so 60.0001 by 40 counts as not default.
        /// </summary>
        public bool isdefault()
        {
            if ((PixelWCounts == 60) && (PixelHCounts == 40))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Two separate writes: each builds a new Size and raises its own notification.
        /// </summary>
        public void SetToDefault()
        {
            PixelWCounts = 60;
            PixelHCounts = 40;
        }
        /// <summary>
        /// With PixelCounts at 60 by 40, setting 80 gives a new Size of 80 by 40, updates register
        /// 0, then raises "PixelWCounts".
        /// </summary>
        public double PixelWCounts
        {
            get { return PixelCounts.Width; }
            set 
            { 
                PixelCounts = new Size(value, PixelCounts.Height);
                RaisePropertyChanged("PixelWCounts");
            }
        }
        public double PixelHCounts
        {
            get { return PixelCounts.Height; }
            set
            {
                PixelCounts = new Size(PixelCounts.Width, value);
                RaisePropertyChanged("PixelHCounts");
            }
        }

        /// <summary>
        /// Defaults to 0 and goes to constant register 1.
        /// </summary>
        public static readonly DependencyProperty BrickOffsetProperty = DependencyProperty.Register("BrickOffset", typeof(double),
          typeof(PixelateEffect), new PropertyMetadata((double)0, PixelShaderConstantCallback(1)));

        public double BrickOffset
        {
            get { return (double)GetValue(BrickOffsetProperty); }
            set { SetValue(BrickOffsetProperty, value); }

        }
    }
}
