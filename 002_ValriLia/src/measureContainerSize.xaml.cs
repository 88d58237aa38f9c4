/*
 * Sizes a UserControl to a ContainerBase's outer box and applies the container's skew and
 * rotation, enlarging the box when RotateX or RotateY is non-zero.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValriLia;

namespace ValriLia
{
    public partial class measureContainerSize : UserControl
    {
        public measureContainerSize(ContainerBase cb)
        {
            InitializeComponent();
            // Borders count on both sides: a width of 100 with a border of 2 gives 104.
            measureobject.Width = cb.Width + cb.borderThickness * 2;
            measureobject.Height = cb.Height + cb.borderThickness * 2;

            if ((cb.RotateX != 0) || (cb.RotateY != 0))
            {
                // Both new sizes use the unenlarged width and height, because Width is assigned
                // last. Example: 100 by 50 gives 2000*100/1950 ≈ 102.6 wide and 2000*50/1900 ≈
                // 52.6 high; each result is capped at twice the size, but never falls below an
                // original size of up to 3000.
                double testvalue = Math.Abs(2000 * measureobject.Width / (2000 - measureobject.Height));

                testvalue = Math.Max(Math.Min(3000, measureobject.Width), Math.Min(measureobject.Width * 2, testvalue));

                double testvalueh = Math.Abs(2000 * measureobject.Height / (2000 - measureobject.Width));

                measureobject.Height = Math.Max(Math.Min(3000, measureobject.Height), Math.Min(measureobject.Height * 2, testvalueh));

                measureobject.Width = testvalue;

            }
            //给skew transform赋值。
            SkewTran.AngleX = cb.SkewX;
            SkewTran.AngleY = cb.SkewY;

            //给rotatetransform赋值。
            RotateTran.Angle = cb.RotateAngle;

        }

        private void ContainerItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
