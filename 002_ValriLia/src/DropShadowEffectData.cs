/*
 * Keeps the editable settings of a drop shadow as undoable view-model state. Each setter ignores a
 * value equal to the current one. Otherwise it records the old and new values with AddUndo under
 * the property's name, stores the new value and raises PropertyChanged with that same name. The
 * defaults are a blur radius of 5, black, 315 degrees, opacity 0.75 and a depth of 5.
 */
using System.Windows;
using System.Windows.Media;

namespace ValriLia
{
    public class DropShadowEffectData : UndoableViewModelBase<DropShadowEffectData>
    {
        
        private double blurRadius = 5;

        public double BlurRadius
        {
            get
            {
                return blurRadius;
            }
            set
            {
                if (blurRadius != value)
                {
                    AddUndo(this, "BlurRadius", blurRadius, value);
                    blurRadius = value;
                    RaisePropertyChanged("BlurRadius");
                }
            }
        }

        private Color color = Colors.Black;

        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                if (color != value)
                {
                    AddUndo(this, "Color", color, value);
                    color = value;
                    RaisePropertyChanged("Color");
                }
            }
        }

        /// <summary>
        /// The angle is in degrees and defaults to 315.
        /// </summary>
        private double direction=315;

        public double Direction
        {
            get
            {
                return direction;
            }
            set
            {
                if (direction != value)
                {
                    // Negative angles are wrapped by adding 360 up to two times. For example, -30
                    // becomes 330, and -400 becomes -40 and then 320. Values below -720 stay
                    // negative, and values above 360 are left unchanged.
                    if (value < 0)
                    {
                        value = 360 + value;
                        if (value < 0)
                            value = 360 + value;
                    }
                    // The wrapped value, not the raw input, is what the undo entry and the field
                    // receive.
                    AddUndo(this, "Direction", direction, value);
                    direction = value;
                    RaisePropertyChanged("Direction");
                }
            }
        }

        /// <summary>
        /// Opacity defaults to 0.75. The setter does not clamp it to any range.
        /// </summary>
        private double opacity = 0.75d;

        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                if (opacity != value)
                {
                    AddUndo(this, "Opacity", opacity, value);
                    opacity = value;
                    RaisePropertyChanged("Opacity");
                }
            }
        }
        
        private double shadowDepth = 5;

        public double ShadowDepth
        {
            get
            {
                return shadowDepth;
            }
            set
            {
                if (shadowDepth != value)
                {
                    AddUndo(this, "ShadowDepth", shadowDepth, value);
                    shadowDepth = value;
                    RaisePropertyChanged("ShadowDepth");
                }
            }
        }

    }
}
