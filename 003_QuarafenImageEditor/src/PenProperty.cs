/*
 * Rough pen panel. It combines free drawing, tracked by IsPainted, with a ColorKeyAlpha1Effect
 * whose colour key follows ColorKey. IsAutoCatch and UnloadCatch treat drawing or a non-default
 * effect as a pending edit. Brush size defaults to a quarter of the image's shorter side and can
 * go up to half of it. Clear, ClearErrase and OK only raise named notifications that the view
 * reacts to. A new image resets the effect, the drawn flag, the key, the brush size and the
 * selected index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using GeneralInterFace;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// 草笔
    /// </summary>
    public class PenProperty:PropertyBase
    {
        public override event System.EventHandler CatchCommandEvent;
        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            // false only when nothing was drawn and the effect is at default, null otherwise.
            if (IsPainted == false && scphEffect.isdefault() == true)
            {
                return false;
            }
            return null;
        }
        public override void UnloadCatch()
        {
            if (IsPainted || !scphEffect.isdefault())
            {
                base.UnloadCatch();
                CatchCommandEvent.Invoke(this, null);
            }
        }
        public PenProperty()
        {
            //只抠出颜色       
            scphEffect = new ColorKeyAlpha1Effect();
            // Repeats the field initializer value of 0.5, so it also raises a Hardness
            // notification.
            Hardness = 0.5;
        }
        
        private ICustomEffect scphEffect;
        public ICustomEffect ScphEffect
        {
            set
            {
                scphEffect = value;
            }
            get
            {
                return scphEffect;
            }
        }

        int selectedIndex;
        public int SelectedIndex
        {
            set
            {
                selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
            get
            {
                return selectedIndex;
            }
        }
        double colorKey;
        public double ColorKey
        {
            set
            {
                colorKey = value;
                (scphEffect as ColorKeyAlpha1Effect).ColorKey = value;
                RaisePropertyChanged("ColorKey");
            }
            get
            {
                return colorKey;
            }
        }

        double brushSize;
        public double Diameter
        {
            set
            {
                brushSize = value;
                RaisePropertyChanged("Diameter");
                // HalfDiameter depends on the same field, so it is notified too.
                RaisePropertyChanged("HalfDiameter");
            }
            get
            {
                // Zero means unset. Example: an 800x600 image gives min(800, 600)/4 = 150 and
                // stores it.
                if (brushSize == 0)
                {
                    brushSize = Math.Min(imageWidth, imageHeight) / 4d;
                }
                return brushSize;
            }
        }

        double hardness = 0.5;
        public double Hardness
        {
            get
            {
                return hardness;
            }
            set
            {
                hardness = value;

                RaisePropertyChanged("Hardness");
            }
        }

        public double HalfDiameter
        {
            get
            {
                // Reads the field, not Diameter, so it is 0 until the diameter has been set or
                // read once. The value is negative half the diameter, for example -75 for 150.
                return -brushSize / 2;
            }
        }

        public double MaxBrushSize
        {
            get 
            {
                // Example: 800x600 gives 300, twice the default diameter.
                return Math.Min(imageWidth, imageHeight) / 2d;  
            }
        }

        bool isClosed;
        public bool IsClosed
        {
            set
            {
                isClosed = value;
                RaisePropertyChanged("IsClosed");
            }
            get
            {
                return isClosed;
            }
        }


        bool isErrase;
        public bool IsErrase
        {
            set
            {
                isErrase = value;
                RaisePropertyChanged("IsErrase");
            }
            get
            {
                return isErrase;
            }
        }

        public bool IsPainted { set; get; }

        public override void UpdateImage(System.Windows.Media.Imaging.BitmapSource image)
        {
            base.UpdateImage(image);
            // Runs after the base update so that the brush size recomputed on the next Diameter
            // read uses the new image size.
            SetToDefault();
        }
        public override void SetToDefault()
        {
            // The base SetToDefault is not called here.
            scphEffect.SetToDefault();
            IsPainted = false;
            // Goes through the property so the effect's key is zeroed and notified. brushSize and
            // selectedIndex are written to the fields without notifications.
            ColorKey = 0;
            brushSize = 0;
            selectedIndex = 0;
        }


        ICommand clearCommand;
        public ICommand ClearCommand
        {
            get 
            {
                if (clearCommand == null)
                {
                    clearCommand = new ExcuteCommand(clearPoints);
                }
                return clearCommand;
            }
        }

        private void clearPoints()
        {
            // "Clear" has no backing property; the notification is the whole action.
            RaisePropertyChanged("Clear");
        }

        ICommand okCommand;
        public ICommand OKCommand
        {
            get 
            {
                if (okCommand == null)
                {
                    okCommand = new ExcuteCommand(ok);
                }
                return okCommand; 
            }
        }

        public void ok()
        {
            // "OK" is raised before the index and key are reset, so listeners still see the
            // current values.
            RaisePropertyChanged("OK");
            SelectedIndex = 0;
            colorKey = 0;
            (scphEffect as ColorKeyAlpha1Effect).ColorKey = 0;
            RaisePropertyChanged("ColorKey");
        }


        ICommand clearErraseCommand;
        public ICommand ClearErraseCommand
        {
            get
            {
                if (clearErraseCommand == null)
                {
                    clearErraseCommand = new ExcuteCommand(clearErrase);
                }
                return clearErraseCommand;
            }
        }

        private void clearErrase()
        {
            // Like clearPoints, this only signals the view through the "ClearErrase" name.
            RaisePropertyChanged("ClearErrase");
        }
    }
}
