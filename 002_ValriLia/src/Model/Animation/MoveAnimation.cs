/*
 * A movement animation whose target is a comma-separated formula over the element's and the
 * paper's position and size. PointStartAndEnd substitutes the current values, evaluates each
 * coordinate and writes the numeric result back into EndPosition. ResetPoint later wraps that
 * stored point in offsets taken from a minimum point.
 */
using System;
using System.Windows;
using System.Globalization;

namespace ValriLia.Model.Animation
{
    [System.Runtime.Serialization.DataContract]
    public class MoveAnimation : AnimationBase
    {
        String endPosition = "x-100,y";

        [System.Runtime.Serialization.DataMember]
        public String EndPosition
        {
            get { return endPosition; }
            set { endPosition = value; RaisePropertyChanged("EndPosition"); }
        }

        [System.Runtime.Serialization.DataMember]
        public SpeedStyleEnum SpeedStyle
        {
            set;
            get;
        }

        public MoveAnimation(double _playtime)
            : base(StartConditionEnum.BrotherEnd, 0, _playtime, false)
        {
            endPosition = "x-100,y";
            this.SpeedStyle = SpeedStyleEnum.Normal;
        }

        /// <summary>
        /// Tokens are replaced case-sensitively: x/X and y/Y become selfx and selfy, W and H the
        /// paper size, and w and h the element size, all in invariant culture. The default
        /// "x-100,y" at selfx 50, selfy 20 becomes "50-100,20". Its first part is not a plain
        /// number, so both parts go to FormulaDeal.ExpressionToDouble. EndPosition must contain a
        /// comma because index 1 is read.
        /// </summary>
        public override Point PointStartAndEnd(double paperwidth, double paperheight, double selfwidth, double selfheight, double selfx, double selfy, out Point nextstartpoint)
        {

            String templyendpoint = this.EndPosition.Replace("x", selfx.ToString(CultureInfo.InvariantCulture)).Replace("X", selfx.ToString(CultureInfo.InvariantCulture)).Replace("Y", selfy.ToString(CultureInfo.InvariantCulture)).Replace("y", selfy.ToString(CultureInfo.InvariantCulture)).Replace("W", paperwidth.ToString(CultureInfo.InvariantCulture)).Replace("w", selfwidth.ToString(CultureInfo.InvariantCulture)).Replace("H", paperheight.ToString(CultureInfo.InvariantCulture)).Replace("h", selfheight.ToString(CultureInfo.InvariantCulture));
            String[] endpoint = templyendpoint.Split(',');
            double thepositionx = 0.0;
            double thepositiony = 0.0;
            Point currentendpoint = new Point();
            // Both parts must parse as plain numbers to skip the expression evaluator; if either
            // fails, both are evaluated as expressions.
            if (Double.TryParse(endpoint[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out thepositionx) && Double.TryParse(endpoint[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out thepositiony))
            {
                currentendpoint = new Point(thepositionx, thepositiony);
            }
            else
            {
                mymathhelper.FormulaDeal test = new mymathhelper.FormulaDeal();
                currentendpoint = new Point(test.ExpressionToDouble(endpoint[0]), test.ExpressionToDouble(endpoint[1]));
            }
            // Storing the resolved numbers means later calls parse plain values and no longer
            // depend on the element's position at that time.
            this.EndPosition = currentendpoint.X.ToString(CultureInfo.InvariantCulture) + "," + currentendpoint.Y.ToString(CultureInfo.InvariantCulture);
            nextstartpoint = currentendpoint;
            return new Point(currentendpoint.X, currentendpoint.Y);
        }

        /// <summary>
        /// Puts the negated X in front and the negated Y at the end, and the comma in the middle
        /// keeps each offset with its own coordinate. With minpoint (-10, 5) and EndPosition
        /// "30,40", the result is "10+30,40+-5", which the next PointStartAndEnd evaluates.
        /// </summary>
        internal override void ResetPoint(Point minpoint)
        {
            this.EndPosition = (-minpoint.X).ToString(CultureInfo.InvariantCulture) + "+" + this.EndPosition + "+" + (-minpoint.Y).ToString(CultureInfo.InvariantCulture);
        }
    }
}
