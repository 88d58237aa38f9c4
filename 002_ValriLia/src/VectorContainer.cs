/*
 * A container that shows a VectorResource, identified by the resource ID kept in FileName, inside
 * a clip box with its own size and translation. The constructors switch undo recording off while
 * they set up state, either from a bare resource or by copying the visual settings of an
 * ImageContainer. The Data getter keeps the cached resource while its ID still matches FileName.
 * Otherwise it fetches the resource from the main view model and lowers the old resource's
 * UserCount, which SetUsedTime raises. After Dispose, Data returns null.
 */
using System.Runtime.Serialization;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.Windows.Threading;

namespace ValriLia
{
    [DataContract]
    public class VectorContainer : ContainerBase
    {
        private ICommand changeCommand;

        private string fileName;

        private VectorResource data;

        private double clipwidth;
        private double clipheight;
        private double tranX;
        private double tranY;

        private bool _isContainerDisposed = false;

        public VectorContainer(VectorResource vector)
        {
            // Undo is disabled so the setup assignments are not recorded, and it is switched back
            // on at the end of the constructor.
            UndoManager.IsUndoEnable = false;
            Fill.TypeBrush = TypeBrush.TransParent;
            fileName = vector.ID;
            // The clip box starts at the resource's own size, and no position or translation is
            // set here.
            clipwidth = vector.Width;
            clipheight = vector.Height;
            data = vector;
            UndoManager.IsUndoEnable = true;
        }

        public override bool IsFormatFirst()
        {
            return true;
        }

        public VectorContainer(ImageContainer cb, VectorResource vector)
        {
            UndoManager.IsUndoEnable = false;

            // Every visual setting of the image container is copied over, so the vector takes its
            // place with the same position, size, effects, mask and flips.
            this.BlurData = cb.BlurData;         
            this.BorderBrush = cb.BorderBrush;
            this.BorderThickness = cb.BorderThickness;
            this.CanvasLeft = cb.CanvasLeft;
            this.CanvasTop = cb.CanvasTop;
            this.CornerRadius = cb.CornerRadius;
            this.Height = cb.Height;
            this.Fill = cb.Fill;
            this.PaddingBottom = cb.PaddingBottom;
            this.PaddingLeft = cb.PaddingLeft;
            this.PaddingTop = cb.PaddingTop;
            this.PaddingRight = cb.PaddingRight;
            this.OutLighterEffectData = cb.OutLighterEffectData;
            this.RotateAngle = cb.RotateAngle;
            this.RotateX = cb.RotateX;
            this.RotateY = cb.RotateY;
            this.ShadowEffectData = cb.ShadowEffectData;
            this.showBlured = cb.showBlured;
            this.showOutLighter = cb.showOutLighter;
            this.showShadowed = cb.showShadowed;
            this.SkewX = cb.SkewX;
            this.SkewY = cb.SkewY;
            this.width = cb.Width;
            this.ShowMask = cb.ShowMask;
            this.ShowMaskImage = cb.ShowMaskImage;
            this.MaskImageBrush = cb.MaskImageBrush;
            this.Mask = cb.Mask;
            this.showXFlip = cb.ShowXFlip;
            this.showYFlip = cb.ShowYFlip;

            fileName = vector.ID;
            data = vector;

            // The container's size and the resource's size go to Helps.FitTosize, and the result
            // becomes the clip box. The translation is reset to 0.
            Size newsize = Helps.FitTosize(new Size(Width, Height), new Size(data.Width, data.Height));

            TranX = 0;
            TranY = 0;
            ClipWidth = newsize.Width;
            ClipHeight = newsize.Height;
            UndoManager.IsUndoEnable = true;
        }

        public override void resetsize()
        {
            Width = ClipWidth;
            Height = ClipHeight;
        }

        public override void resetFitSize()
        {
            // The clip size is fitted into the current width and height, and the result becomes
            // the new size.
            Size newsize = Helps.FitTosize(new Size(ClipWidth, ClipHeight), new Size(width, height));
            Width = newsize.Width;
            Height = newsize.Height;
        }


        public ICommand ChangeCommand
        {
            get
            {
                // The command is created on first read and then reused, so every binding gets the
                // same instance.
                if (changeCommand == null)
                {
                    changeCommand = new RelayCommand(changeFile);
                }
                return changeCommand;
            }
        }

        internal void changeFile()
        {
            MainPage.viewModel.ChangeVector(this);
        }

        [DataMember]
        public string FileName
        {
            get { return fileName; }
            set
            {
                if (fileName == value)
                    return;

                fileName = value;
                // This raises "Data" rather than "FileName", so bindings re-read Data, whose
                // getter then fetches the resource for the new ID.
                RaisePropertyChanged("Data");
            }
        }

        public void ChangeVector(string newfilename)
        {
            FileName = newfilename;
            // data here is the field, which is only replaced when the Data getter next runs. The
            // fitted size comes from whatever resource the field holds at this point.
            Size newsize = Helps.FitTosize(new Size(Width, Height), new Size(data.Width, data.Height));

            TranX = 0;
            TranY = 0;
            ClipWidth = newsize.Width;
            ClipHeight = newsize.Height;
        }

        public VectorResource Data
        {
            get
            {
                if (_isContainerDisposed)
                {
                    data = null;
                    return null;
                }
                if (data != null)
                {
                    // For example, if the cached resource has ID "a", FileName is "b" and its
                    // UserCount is 2, the count drops to 1 and the resource for "b" is fetched. A
                    // count of 0 is left at 0.
                    if (data.ID == fileName)
                        return data;
                    else
                    {
                        if (data.UserCount > 0)
                        {
                            data.UserCount -= 1;
                        }

                        data = MainPage.viewModel.GetVector(fileName, false);
                        return data;
                    }
                }
                // With no cached resource, the lookup always runs, and its result, even null, is
                // cached.
                data = MainPage.viewModel.GetVector(fileName, false);
                return data;
            }
            set
            {
                // The setter stores the resource as given and does not change FileName or any
                // UserCount.
                data = value;
            }
        }


        /// <summary>
        /// The clip size and translation raise change notices but record no undo entries.
        /// </summary>
        [DataMember]
        public double ClipWidth
        {
            get { return clipwidth; }
            set
            {
                if (clipwidth != value)
                {
                    clipwidth = value;
                    RaisePropertyChanged("ClipWidth");
                }
            }
        }

        [DataMember]
        public double ClipHeight
        {
            get { return clipheight; }
            set
            {
                if (clipheight != value)
                {
                    clipheight = value;
                    RaisePropertyChanged("ClipHeight");
                }
            }
        }

        [DataMember]
        public double TranX
        {
            get { return tranX; }
            set
            {
                if (tranX != value)
                {

                    tranX = value;
                    RaisePropertyChanged("TranX");
                }
            }
        }

        [DataMember]
        public double TranY
        {
            get { return tranY; }
            set
            {
                if (tranY != value)
                {

                    tranY = value;
                    RaisePropertyChanged("TranY");
                }
            }
        }


        public override void SetUsedTime()
        {
            base.SetUsedTime();
            try
            {
                // This uses the field, so if no resource is cached yet the resulting exception is
                // swallowed and the count is not raised.
                data.UserCount += 1;
            }
            catch { }
        }

        /// <summary>
        /// StrokeAngle is serialized but raises no change notice when set.
        /// </summary>
        [DataMember]
        public double StrokeAngle { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (!_isContainerDisposed)
            {
                if (disposing)
                {
                    // The resource is released without lowering its UserCount. The flag below is
                    // set even when disposing is false.
                    data = null;
                    base.Dispose(disposing);
                }
            }
            _isContainerDisposed = true;
        }
    }
}
