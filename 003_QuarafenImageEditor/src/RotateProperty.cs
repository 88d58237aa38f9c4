/*
 * Rotation and flip panel. It keeps an angle in 90-degree steps and two flip flags, and exposes
 * flip effects for the view. ImageWidth and ImageHeight swap the image's pixel sides at 90 and 270
 * degrees, and changing RotateAngle notifies both. Any non-zero angle or set flip makes
 * IsAutoCatch return null and lets UnloadCatch commit through the base step and CatchCommandEvent.
 */
namespace Quarafen.ImageEditor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using GeneralInterFace;

    public class RotateProperty : PropertyBase
    {
        // Methods
        public override event EventHandler CatchCommandEvent;

        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            // false only at 0 degrees with neither flip set.
            if (((this.rotateAngle == 0.0) && !this.IsXFlipRotate) && !this.IsYFlipRotate)
            {
                return false;
            }
            return null;
        }

        public override void SetToDefault()
        {
            base.SetToDefault();
            // Fields are written directly, so no change notifications fire for the angle, sizes or
            // flip effects.
            this.rotateAngle = 0.0;
            this.isXFlipRotate = false;
            this.isYFlipRotate = false;
        }

        public override void UnloadCatch()
        {
            if (((this.rotateAngle != 0.0) || this.IsXFlipRotate) || this.IsYFlipRotate)
            {
                base.UnloadCatch();
                this.CatchCommandEvent(this, null);
            }
        }

        public override void UpdateImage(BitmapSource image)
        {
           base.UpdateImage(image);
        
        }

        private void rightRotate()
        {
            // The angle cycles 0, 90, 180, 270 and wraps from 270 back to 0.
            if (this.RotateAngle == 270.0)
            {
                this.RotateAngle = 0.0;
            }
            else
            {
                this.RotateAngle += 90.0;
            }
        }

        private void leftRotate()
        {
            // Turning left from 0 wraps to 270; otherwise it subtracts 90.
            if (this.RotateAngle == 0.0)
            {
                this.RotateAngle = 270.0;
            }
            else
            {
                this.RotateAngle -= 90.0;
            }
        }

        private void XFlipRotate()
        {
            this.IsXFlipRotate = !this.IsXFlipRotate;
        }

        private void YFlipRotate()
        {
            this.IsYFlipRotate = !this.IsYFlipRotate;
        }

        // Properties
        public override int ImageHeight
        {
            get
            {
                if (base.EditingImage != null)
                {
                    // Only the exact values 90 and 270 swap sides. Example: an 800x600 image at 90
                    // degrees reports a height of 800.
                    if ((this.rotateAngle == 270.0) || (this.rotateAngle == 90.0))
                    {
                        return base.EditingImage.PixelWidth;
                    }
                    return base.EditingImage.PixelHeight;
                }
                // With no image, both sizes are 0.
                return 0;
            }
        }

        public ICommand LeftRotatecommand
        {
            get
            {
                if (this.leftRotatecommand == null)
                {
                    this.leftRotatecommand = new ExcuteCommand(new Action(this.leftRotate));
                }
                return this.leftRotatecommand;
            }
        }

        public ICommand RightRotatecommand
        {
            get
            {
                if (this.rightRotatecommand == null)
                {
                    this.rightRotatecommand = new ExcuteCommand(new Action(this.rightRotate));
                }
                return this.rightRotatecommand;
            }
        }

        public double RotateAngle
        {
            get
            {
                return this.rotateAngle;
            }
            set
            {
                this.rotateAngle = value;
                // The sizes are derived from the angle, so they are notified together with it.
                base.RaisePropertyChanged("ImageWidth");
                base.RaisePropertyChanged("ImageHeight");
                base.RaisePropertyChanged("RotateAngle");
            }
        }

        public override int ImageWidth
        {
            get
            {
                if (base.EditingImage != null)
                {
                    // Mirrors ImageHeight: at 90 or 270 degrees a 800x600 image reports a width of
                    // 600.
                    if ((this.rotateAngle == 270.0) || (this.rotateAngle == 90.0))
                    {
                        return base.EditingImage.PixelHeight;
                    }
                    return base.EditingImage.PixelWidth;
                }
                return 0;
            }
        }

        public ICommand XFlipRotateCommand
        {
            get
            {
                if (this.xFlipRotateCommand == null)
                {
                    this.xFlipRotateCommand = new ExcuteCommand(new Action(this.XFlipRotate));
                }
                return this.xFlipRotateCommand;
            }
        }

        public System.Windows.Media.Effects.Effect XFlipEffect
        {
            get
            {
                if (this.IsXFlipRotate)
                {
                    // A new effect instance on each read; null means no flip is applied.
                    return new XFlipEffect(true);
                }
                return null;
            }
        }

        public bool IsXFlipRotate
        {
            get
            {
                return this.isXFlipRotate;
            }
            set
            {
                this.isXFlipRotate = value;
                // The setter notifies the effect property, which is what the view binds to, rather
                // than IsXFlipRotate.
                base.RaisePropertyChanged("XFlipEffect");
            }
        }

        public ICommand YFlipRotateCommand
        {
            get
            {
                if (this.yFlipRotateCommand == null)
                {
                    this.yFlipRotateCommand = new ExcuteCommand(new Action(this.YFlipRotate));
                }
                return this.yFlipRotateCommand;
            }
        }

        public Effect YFlipEffect
        {
            get
            {
                if (this.IsYFlipRotate)
                {
                    // The vertical flip reuses XFlipEffect, with false selecting the other axis.
                    return new XFlipEffect(false);
                }
                return null;
            }
        }

        public bool IsYFlipRotate
        {
            get
            {
                return this.isYFlipRotate;
            }
            set
            {
                this.isYFlipRotate = value;
                base.RaisePropertyChanged("YFlipEffect");
            }
        }

        // Fields
        private bool isXFlipRotate;
        private bool isYFlipRotate;
        private ICommand leftRotatecommand;
        private ICommand rightRotatecommand;
        private double rotateAngle;
        private ICommand xFlipRotateCommand;
        private ICommand yFlipRotateCommand;

    }
}
