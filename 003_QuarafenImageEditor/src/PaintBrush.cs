/*
 * Concrete brush types built on NormalBrush, most only changing defaults. PaintBrush starts from a
 * blank image the size of the working image. FilterStrenthBrush lists filter styles and, through
 * OKCommand, applies the selected style and strength to the current effect control. MagicBrush
 * keeps its own diameter and derives from it a radius relative to the image width.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GeneralInterFace;

namespace Quarafen.ImageEditor
{
    public class PaintBrush : NormalBrush
    {
        public PaintBrush() { }

        /// <summary>
        /// Sets the inherited IsOpposite flag.
        /// </summary>
        public PaintBrush(bool isopposite)
        {
            this.IsOpposite = isopposite;
        }

        public override System.Windows.Media.Imaging.BitmapSource EditingImage
        {
            get
            {
                // An empty shared image starts as a blank bitmap sized to the working image, which
                // then serves every brush through the static field.
                if (editingImage == null)
                    editingImage = new WriteableBitmap(PropertyBase.imageWidth, PropertyBase.imageHeight);
                return editingImage;
            }
            set
            {
                editingImage = value;
                RaisePropertyChanged("EditingImage");
            }
        }
    }

    public class ColorBrush : PaintBrush
    {

    }
    public class MatBrush : PaintBrush
    {

    }

    public class FilterStrenthBrush : NormalBrush
    {
        /// <summary>
        /// Style names offered for selection; SelectedStyles holds the chosen one and starts as
        /// null.
        /// </summary>
        string[] styles = new string[] { "默认","向日葵", "桔梗","垦丁", "大理","丽江" };
        public string[] Styles
        {
            get { return styles; }
            set
            {
                styles = value; RaisePropertyChanged("Styles");
            }
        }
        string selectStyles;
        public string SelectedStyles
        {
            get { return selectStyles; }
            set { selectStyles = value; RaisePropertyChanged("SelectedStyles"); }
        }

        double strenth;
        public double Strenth
        {
            get { return strenth; }
            // Rounds to one decimal through a formatted string, e.g. 0.46 becomes 0.5; formatting
            // and parsing both use the current culture.
            set { strenth = Convert.ToDouble(value.ToString("F1")); RaisePropertyChanged("Strenth"); }
        }

        ICommand okCommand;
        public ICommand OKCommand
        {
            get
            {
                // Created on first use and reused afterwards.
                if (okCommand == null)
                    okCommand = new ExcuteCommand(UserCatch);
                return okCommand;
            }
        }
        public void UserCatch()
        {
            // Hands itself, the chosen style and the rounded strength to the effect control held
            // by PropertyBase, which must be a ListEraserableEffectControl.
            var efc = PropertyBase.effectControl as ListEraserableEffectControl;
            efc.FilterFace(efc, this.SelectedStyles, strenth);
        }

    }

    /// <summary>
    /// 上色
    /// </summary>
    public class ColorStrenthBrush : PaintBrush
    {
        private double strenth = 60;

        public double Strenth
        {
            get { return strenth; }
            set { strenth = value; RaisePropertyChanged("Strenth"); }
        }

    }

    public class RevertBrush : NormalBrush
    {
        
    }
    public class ReMatBrush : NormalBrush
    {

    }

    public class RevertBrush1 : NormalBrush
    {
        
    }

    public class MagicBrush : NormalBrush
    {
        /// <summary>
        /// Own diameter, separate from NormalBrush's field and defaulting to 40; radius and
        /// tolerance start at 0.05 and 0.15.
        /// </summary>
        private double diameter1=40;

        private double radius = 0.05;
        private double tolerance = 0.15;

        public override double HalfDiameter
        {
            get { return -diameter1 / 2; }
        }

        public override Thickness BrushMargin
        {
            get
            {
                return new Thickness(-diameter1/2, -diameter1 / 2, 0, 0);
            }
        }
        public override double Diameter
        {
            get
            {
                // Reading Diameter also resets Radius to half the diameter as a fraction of the
                // image width, e.g. 40 on an 800-wide image gives 0.025, and raises its change
                // notice.
                Radius = diameter1 / PropertyBase.imageWidth / 2;
                return diameter1;
            }
            set
            {
                diameter1 = value;
                RaisePropertyChanged("Diameter");
                RaisePropertyChanged("BrushMargin");
                RaisePropertyChanged("HalfDiameter");
                // The setter divides by the editing image's PixelWidth.
                Radius = diameter1 / PropertyBase.editingImage.PixelWidth / 2;
            }
        }
        public double Radius
        {
            get
            {
                return radius;
            }
            set
            {
                radius = value;
                RaisePropertyChanged("Radius");
            }
        }

        public double AspectRatio
        {
            // Width over height as a double, e.g. 800×600 gives about 1.333.
            get { return (double)PropertyBase.imageWidth  / (double)PropertyBase.imageHeight; }
        }
        public double Tolerance
        {
            get
            {
                return tolerance;
            }
            set
            {
                tolerance = value;
                RaisePropertyChanged("Tolerance");
            }
        }
    }
}
