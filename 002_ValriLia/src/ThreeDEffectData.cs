/*
 * Holds undoable, serializable emboss settings: an amount that defaults to 0.2, and X and Y
 * offsets that default to 0.01. Each setter returns early on an equal value. Otherwise it records
 * the old and new value with AddUndo under the property's name, stores the value and raises
 * PropertyChanged.
 */
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    [DataContract]
    public class ThreeDEffectData : UndoableViewModelBase<ThreeDEffectData>
    {
        private double embossedAmount = 0.2;

        [DataMember]
        public double EmbossedAmount
        {
            get
            {

                return embossedAmount;
            }
            set
            {
                // An equal value leaves both the undo history and the change notices untouched.
                if (embossedAmount == value) return;
                AddUndo(this, "EmbossedAmount", embossedAmount, value);
                embossedAmount = value;
                RaisePropertyChanged("EmbossedAmount");
            }

        }

        private double xOffset = 0.01;

        [DataMember]
        public double XOffset
        {
            get { return xOffset; }
            set
            {
                if (xOffset == value) return;
                AddUndo(this, "XOffset", xOffset, value);
                xOffset = value;
                RaisePropertyChanged("XOffset");
            }

        }

        private double yOffset=0.01;
        [DataMember]
        public double YOffset
        {
            get { return yOffset; }
            set
            {
                if (yOffset == value) return;
                AddUndo(this, "YOffset", yOffset, value);
                yOffset = value;
                RaisePropertyChanged("YOffset");
            }

        }

        /// <summary>
        /// Offset combines the two fields into a Point, which is (0.01, 0.01) by default. It is not
        /// a data member, and it raises no change notice of its own when XOffset or YOffset
        /// changes.
        /// </summary>
        public Point Offset
        {
            get
            {
                return new Point(xOffset, yOffset);
            }

        }

    }
}
