/*
 * Wraps a Welmenex.Silverlight.Vector as a point with integer X and Y that read and write the
 * stored vector, built from a vector, from two ints, from a Point, or at Vector.Zero, and printed
 * as "(X, Y)".
 */
using System.Linq;
using System.Windows;

namespace Quarafen.ImageEditor {
    public class ControlPoint {
        private Welmenex.Silverlight.Vector point;//this is where all the data really goes
        public int X {
            get { return point.X; }
            set { point.X = value; }
        }

        public int Y {
            get { return point.Y; }
            set { point.Y = value; }
        }

        public ControlPoint(Welmenex.Silverlight.Vector point) {
            this.point = point;//construct from vector
        }

        public ControlPoint() : this(Welmenex.Silverlight.Vector.Zero) { }

        public ControlPoint(int x, int y) : this(new Welmenex.Silverlight.Vector(x, y)) { }

        /// <summary>
        /// The (int) casts truncate toward zero, so a Point of (2.7, -1.5) becomes (2, -1).
        /// </summary>
        public ControlPoint(Point point)
            : this((int)point.X, (int)point.Y) {
        }

        public override string ToString() {
            return string.Format("({0}, {1})", X, Y);
        }
    }
}
