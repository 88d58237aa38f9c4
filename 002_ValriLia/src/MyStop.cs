/*
 * Represents one editable gradient stop: a colour and an offset whose setters record undo and
 * raise change notifications. It converts into WPF GradientStop objects, optionally with another
 * colour's RGB.
 */
using System.Windows.Media;

namespace ValriLia {
    public class MyStop : UndoableViewModelBase<MyStop> {
        private Color color;
        private double offset;
        /// <summary>
        /// The constructors assign the fields directly, so creating a stop records no undo and
        /// raises nothing.
        /// </summary>
        public MyStop(Color color, double offset) {
            this.color = color;
            this.offset = offset;
        }
        public MyStop(GradientStop g) {
            color = g.Color;
            offset = g.Offset;
        }
        public MyStop() {

        }
        /// <summary>
        /// The undo entry stores the old value before assignment, so undo can restore it.
        /// </summary>
        public Color Color {
            get { return color; }
            set {
                AddUndo(this, "Color", color, value);
                color = value;
                RaisePropertyChanged("Color");
            }
        }

        public double Offset {
            get { return offset; }
            set {
                AddUndo(this, "Offset", offset, value);
                offset = value;
                RaisePropertyChanged("Offset");
            }
        }

        /// <summary>Index of the stop's colour in a swatch list; 0 unless set.</summary>
        public int ColorIndex { get; set; }

        public GradientStop ConverToGradientStop() {
            return new GradientStop {
                Color = this.Color,
                Offset = this.Offset
            };
        }

        /// <summary>
        /// Keeps this stop's alpha but takes the red, green and blue of the given colour.
        /// </summary>
        public GradientStop ConverToGradientStop(System.Windows.Media.Color replacecolor) {
            return new GradientStop {
                Color = System.Windows.Media.Color.FromArgb(this.Color.A, replacecolor.R, replacecolor.G, replacecolor.B),
                Offset = this.Offset
            };
        }
    }
}
