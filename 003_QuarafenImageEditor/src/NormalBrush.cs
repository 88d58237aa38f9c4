/*
 * Bindable settings for a painting brush: size, opacity, hardness and colour, plus values derived
 * from them for layout and effects. Setters raise PropertyChanged for the property and for the
 * values derived from it. Size defaults come from the image dimensions in PropertyBase. The
 * editing image sits in a static field shared by every brush and subclass.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;

namespace Quarafen.ImageEditor
{
    public class NormalBrush : BaseViewModel
    {

        public bool IsOpposite = false;
        /// <summary>
        /// Static: once set, every brush instance and every override of EditingImage sees the same
        /// image.
        /// </summary>
        public static BitmapSource editingImage = null;

        /// <summary>
        /// Null until first set; the painting controls set it true on mouse down and false once the
        /// painting is baked.
        /// </summary>
        public bool? IsPainted { get { return isPainted; } set { isPainted = value; } }

        public virtual BitmapSource EditingImage
        {
            get
            {
                // Falls back to PropertyBase's image the first time it is read while empty.
                if (editingImage == null)
                    editingImage = PropertyBase.editingImage;
                return editingImage;
            }
            set
            {
                editingImage = value;
                RaisePropertyChanged("EditingImage");
            }
        }

        public virtual BitmapSource Image
        {
            get
            {
                return PropertyBase.editingImage;
            }
        }

        public string Title
        {
            get;
            set;
        }
        private double diameter = 0;
        public virtual double Diameter
        {
            get
            {
                // Zero means unset, so the first read picks a quarter of the smaller image side,
                // e.g. 800×600 gives 150.
                if (diameter == 0)
                {
                    diameter = Math.Min(PropertyBase.imageHeight, PropertyBase.imageWidth) / 4;
                }
                return diameter;
            }
            set
            {
                diameter = value;
                RaisePropertyChanged("Diameter");
                RaisePropertyChanged("HalfDiameter");
                RaisePropertyChanged("BrushMargin");
            }
        }

        private double opacity = 255;
        public virtual double Opacity
        {
            get
            {
                return opacity;
            }

            set
            {
                opacity = value;
                RaisePropertyChanged("Opacity");
                RaisePropertyChanged("Opacity1");
            }
        }

        /// <summary>
        /// Opacity scaled to 0–1, e.g. 255 gives 1; writes are ignored.
        /// </summary>
        public double Opacity1
        {
            get
            {
                return opacity / 255;
            }

            set
            {
            }
        }

        public double MaxBrushSize
        {
            get
            {
                // Half the smaller image side, e.g. 800×600 gives 300.
                double size = Math.Min(PropertyBase.imageHeight, PropertyBase.imageWidth) / 2;

                return size;
            }
        }
        private double hardness = 0.4;
        public virtual double Hardness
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
        bool? isPainted = null;
        private Color brushColor = Colors.Black;
        public virtual Color BrushColor
        {
            get
            {
                return brushColor;
            }
            set
            {
                brushColor = value;

                RaisePropertyChanged("BrushColor");
                RaisePropertyChanged("OpacityBrushColor");
            }
        }

        public virtual Color OpacityBrushColor
        {
            get
            {
                // The same colour with zero alpha.
                return Color.FromArgb(0,brushColor.R,brushColor.G,brushColor.B);
            }
        }
        /// <summary>
        /// Negative half of the stored diameter, used as an offset that centres a dab on the
        /// pointer. It reads the field, so it stays 0 until Diameter is read or set.
        /// </summary>
        public virtual double HalfDiameter
        {
            get
            {
                return -diameter / 2;
            }
        }
        public virtual Thickness BrushMargin
        {
            get
            {
                return new Thickness(-diameter / 2, -diameter / 2, 0, 0);
            }
        }
        public static RadialGradientBrush ColorBrush { get; set; }
    }
}
