/*
 * Draws one freehand brush stroke as a single path figure. The constructor takes its look and
 * start point from a NormalBrush, and each call to Add appends a straight segment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Quarafen.ImageEditor
{
    public partial class PathG : UserControl
    {
        public PathG(NormalBrush br, Point startpoint)
        {
            InitializeComponent();
            p.StrokeThickness = br.Diameter;
            p.Stroke = new SolidColorBrush(br.BrushColor);
            p.Opacity = br.Opacity1;
            // The blur radius is 1 over Hardness to the fourth power, so a Hardness of 0.5 gives
            // 16.
            blur.Radius = 1 / (br.Hardness * br.Hardness * br.Hardness * br.Hardness );

            fig.StartPoint = startpoint;

        }
        public void Add(Point point)
        {

            fig.Segments.Add(new LineSegment { Point = point });
        }
    }
}
