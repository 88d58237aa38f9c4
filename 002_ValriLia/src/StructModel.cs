/*
 * Defines two mutable value types: a four-corner shape given by points, and a pair of integer
 * horizontal and vertical counts. Each has a copy constructor and value equality implemented as
 * field-by-field comparison. The instance Equals of each delegates to that type's static
 * two-argument overload.
 */
using System.Windows;

namespace ValriLia
{
    // 四边形参数
    public struct Quadrilateral
    {
        private Point _topLeftPoint;
        private Point _topRightPoint;
        private Point _bottomRightPoint;
        private Point _bottomLeftPoint;

        /// <summary>
        /// Corners are passed clockwise from the top-left: top-left, top-right, bottom-right,
        /// bottom-left.
        /// </summary>
        public Quadrilateral(Point topLeft, Point topRight, Point bottomRight, Point bottomLeft)
        {
            this._topLeftPoint = topLeft;
            this._topRightPoint = topRight;
            this._bottomRightPoint = bottomRight;
            this._bottomLeftPoint = bottomLeft;
        }

        /// <summary>
        /// Copies corner by corner through the public properties.
        /// </summary>
        public Quadrilateral(Quadrilateral quadrilateral)
        {
            this._topLeftPoint = quadrilateral.TopLeftPoint;
            this._topRightPoint = quadrilateral.TopRightPoint;
            this._bottomRightPoint = quadrilateral.BottomRightPoint;
            this._bottomLeftPoint = quadrilateral.BottomLeftPoint;
        }

        public Point TopLeftPoint
        {
            get { return _topLeftPoint; }
            set { _topLeftPoint = value; }
        }

        public Point TopRightPoint
        {
            get { return _topRightPoint; }
            set { _topRightPoint = value; }
        }

        public Point BottomRightPoint
        {
            get { return _bottomRightPoint; }
            set { _bottomRightPoint = value; }
        }

        public Point BottomLeftPoint
        {
            get { return _bottomLeftPoint; }
            set { _bottomLeftPoint = value; }
        }

        public bool Equals(Quadrilateral q)
        {
            return Equals(this, q);
        }

        public static bool Equals(Quadrilateral q1, Quadrilateral q2)
        {
            // Point equality compares X and Y exactly, so corners differing by 0.0001 make the
            // shapes unequal.
            if (q1.TopLeftPoint == q2.TopLeftPoint &&
                q1.TopRightPoint == q2.TopRightPoint &&
                q1.BottomRightPoint == q2.BottomRightPoint &&
                q1.BottomLeftPoint == q2.BottomLeftPoint)
                return true;

            return false;
        }
    }

    // 精细度参数
    public struct Precision
    {
        private int _horizontalPrecision;
        private int _verticalPrecision;

        /// <summary>
        /// Values are stored as given; zero or negative counts are not rejected.
        /// </summary>
        public Precision(int hPrecision, int vPrecision)
        {
            this._horizontalPrecision = hPrecision;
            this._verticalPrecision = vPrecision;
        }

        public Precision(Precision precision)
        {
            this._horizontalPrecision = precision._horizontalPrecision;
            this._verticalPrecision = precision._verticalPrecision;
        }

        public int HorizontalPrecision
        {
            get { return _horizontalPrecision; }
            set { _horizontalPrecision = value; }
        }

        public int VerticalPrecision
        {
            get { return _verticalPrecision; }
            set { _verticalPrecision = value; }
        }

        public bool Equals(Precision p)
        {
            return Equals(this, p);
        }

        public static bool Equals(Precision p1, Precision p2)
        {
            // Equal only when both counts match, so (4, 8) and (8, 4) differ.
            if (p1.HorizontalPrecision == p2.HorizontalPrecision && p1.VerticalPrecision == p2.VerticalPrecision)
                return true;
            return false;
        }
    }
}
