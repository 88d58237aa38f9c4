/*
 * Crops and resizes the editing image. Width and Height hold the target size and raise change
 * notifications. When they differ from the image's pixel size, IsAutoCatch returns null and
 * UnloadCatch commits through the base unload step and CatchCommandEvent. Resizing goes through a
 * dialog, or through CutToBest for a size given directly. Both routes redraw EditingImage scaled
 * into a new WriteableBitmap and then copy its pixel size back into Width and Height. ScoreCommand
 * only checks the image's resolution limits before raising a "SuperScore" notification.
 */
namespace Quarafen.ImageEditor
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using Quarafen.ImageEditor;
    using GeneralInterFace;

    public class CutProperty : PropertyBase
    {
        // Methods
        public override event EventHandler CatchCommandEvent;

        /// <summary>
        /// Returns false when there is no image or the size is unchanged, and null otherwise.
        /// </summary>
        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            if (base.EditingImage == null)
            {
                return false;
            }
            // Width and Height are truncated to int before the comparison, so a target of 800.6
            // counts as equal to an 800-pixel ImageWidth.
            if (!((((int)this.Width) != this.ImageWidth) || (((int)this.Height) != this.ImageHeight)))
            {
                return false;
            }
            return null;
        }

        /// <summary>
        /// Each scale factor is the target size divided by the current pixel size. Example: a
        /// 1000x500 image and a bestsize of 500x250 give ScaleX = ScaleY = 0.5. The bitmap size is
        /// truncated to int while the scale uses the unrounded size.
        /// </summary>
        public void CutToBest(System.Windows.Size bestsize)
        {
            WriteableBitmap bitmap = new WriteableBitmap((int)bestsize.Width, (int)bestsize.Height);
            Image image = new Image();
            image.Source = base.EditingImage;
            ScaleTransform scaleTransform = new ScaleTransform();
            scaleTransform.ScaleX = bestsize.Width / base.EditingImage.PixelWidth;
            scaleTransform.ScaleY = bestsize.Height / base.EditingImage.PixelHeight;
            // The image is drawn through an Image element so that the ScaleTransform applies while
            // it is rendered into the bitmap.
            bitmap.Render(image, scaleTransform);
            // Invalidate is called so the rendered content is applied to the bitmap before it
            // becomes EditingImage.
            bitmap.Invalidate();
            base.EditingImage = bitmap;
            // Width and Height are copied from the new bitmap, so after this they match its pixel
            // size and IsAutoCatch/UnloadCatch see no pending change.
            this.Width = bitmap.PixelWidth;
            this.Height = bitmap.PixelHeight;
        }

        /// <summary>
        /// Opens a ResizeWidow seeded with the current pixel size and applies the same
        /// scale-and-render steps as CutToBest when the dialog closes.
        /// </summary>
        private void resize()
        {
            ResizeWidow resizeWindow = new ResizeWidow(new System.Windows.Size(base.EditingImage.PixelWidth, base.EditingImage.PixelHeight));
            EventHandler windowcloseevent = null;
            windowcloseevent = delegate(object s, EventArgs e)
            {
                // The handler removes itself first, so it runs once for this window.
                resizeWindow.Closed -= windowcloseevent;
                // Only a DialogResult of true resizes; false or null leaves the image untouched.
                if (resizeWindow.DialogResult.GetValueOrDefault() && resizeWindow.DialogResult.HasValue)
                {
                    WriteableBitmap bitmap = new WriteableBitmap((int)resizeWindow.ReturnSize.Width, (int)resizeWindow.ReturnSize.Height);
                    Image image = new Image();
                    image.Source = base.EditingImage;
                    ScaleTransform scaleTransform = new ScaleTransform();
                    scaleTransform.ScaleX = resizeWindow.ReturnSize.Width / base.EditingImage.PixelWidth;
                    scaleTransform.ScaleY = resizeWindow.ReturnSize.Height / base.EditingImage.PixelHeight;
                    bitmap.Render(image, scaleTransform);
                    bitmap.Invalidate();
                    base.EditingImage = bitmap;
                    this.Width = bitmap.PixelWidth;
                    this.Height = bitmap.PixelHeight;
                }
            };
            resizeWindow.Closed += windowcloseevent;
            resizeWindow.ShowDialog();
        }

        private void Superscore()
        {
            // Rejects a side under 32 or over 1920 pixels, both sides over 1080, or an area over
            // 700000. Example: 1000x800 is refused because both sides exceed 1080 is false but
            // 800000 exceeds 700000; 1920x360 (691200) passes.
            if ((base.EditingImage.PixelWidth < 32) || (base.EditingImage.PixelHeight < 32) || (base.EditingImage.PixelWidth > 1920) || (base.EditingImage.PixelHeight > 1920) || (((base.EditingImage.PixelHeight > 1080) && (base.EditingImage.PixelWidth > 1080)) || ((base.EditingImage.PixelWidth * base.EditingImage.PixelHeight) > 700000)))
            {
                MessageBox.Show("图像分辨率不符合要求,必须在32*32至1920像素宽，1080像素高或宽*高<700000之间：\r\n 建议【裁切指定区域】再试！");
            }
            else
            {
                // The check only raises a "SuperScore" notification; listeners on that name do the
                // actual work.
                base.RaisePropertyChanged("SuperScore");
            }
        }

        /// <summary>
        /// The OK button goes through the same size-changed test as an automatic unload.
        /// </summary>
        public override void UserCatch()
        {
            this.UnloadCatch();
        }

        public override void UnloadCatch()
        {
            if (base.EditingImage == null)
            {
                return;
            }
            // Compares against the image's pixel size; an unchanged size commits nothing.
            if ((((int)this.Width) != base.EditingImage.PixelWidth) || (((int)this.Height) != base.EditingImage.PixelHeight))
            {
                base.UnloadCatch();
                this.CatchCommandEvent(this, null);
            }
        }

        // Properties
        public static bool CanOK
        {
            get
            {
                return canOK;
            }
            set
            {
                canOK = value;
            }
        }

        public double Height
        {
            get
            {
                return this.height;
            }
            set
            {
                this.height = value;
                base.RaisePropertyChanged("Height");
            }
        }

        public ICommand OKCommand
        {
            get
            {
                // Commands are created on first access and cached, so every binding gets the same
                // instance.
                if (this.okCommand == null)
                {
                    this.okCommand = new ExcuteCommand(new Action(this.UserCatch));
                }
                return this.okCommand;
            }
        }

        public ICommand ResizeCommand
        {
            get
            {
                if (this.resizeCommand == null)
                {
                    this.resizeCommand = new ExcuteCommand(new Action(this.resize));
                }
                return this.resizeCommand;
            }
        }

        public ICommand ScoreCommand
        {
            get
            {
                if (this.scoreCommand == null)
                {
                    this.scoreCommand = new ExcuteCommand(new Action(this.Superscore));
                }
                return this.scoreCommand;
            }
        }

        public double Width
        {
            get
            {
                return this.width;
            }
            set
            {
                this.width = value;
                base.RaisePropertyChanged("Width");
            }
        }

        // Fields
        private static bool canOK = true;
        private double height;
        private ICommand okCommand;
        private ICommand resizeCommand;
        private ICommand scoreCommand;
        private double width;
    }
}
