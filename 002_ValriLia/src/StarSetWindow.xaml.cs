/*
 * Dialog that previews a star outline and redraws it whenever the value of sl or bian changes.
 * drawstar places the vertices on circles centred on the origin, alternating an inner and an outer
 * radius. It writes a start point to pf and three points per edge to pb. The constructor draws a
 * five-pointed star at depth 0.5 before wiring the change handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GeneralInterFace;

namespace ValriLia
{
    public partial class StarSetWindow : FloatableWindow
    {
        public StarSetWindow()
        {
            InitializeComponent();
            drawstar(5, 0.5);
            sl.ValueChanged +=new RoutedPropertyChangedEventHandler<double>(sl_ValueChanged);
            bian.ValueChanged += new RoutedPropertyChangedEventHandler<double>(bian_ValueChanged);
        }

        void bian_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            drawstar((int)bian.Value, sl.Value);
        }

        void sl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            drawstar((int)bian.Value, sl.Value);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void drawstar(int num,double deep)
        {
            // Each point of the star needs an outer and an inner vertex, so 5 points give 10
            // vertices spaced 2π/10 (36°) apart.
            num *= 2;
            int r = 100;
            double angelspace = Math.PI * 2 / num;
            double angel = Math.PI / 2;
            // Starts straight up at angle π/2; y is negated so the vertices run counter-clockwise
            // on a screen whose y axis points down.
            Point p = new Point(r * (float)Math.Cos(angel), -r * (float)Math.Sin(angel));
            pf.StartPoint = p;
            PointCollection pc = new PointCollection();
            Point previousPoint = p;
            for (int i = 0; i < num; i++)
            {
                // Even steps land on the inner radius 100·(1−deep) truncated to int (50 for deep
                // 0.5), odd steps on the outer radius 100; with num 10 the last step, i = 9, is
                // odd and reaches π/2 + 2π, closing on the start point.
                if (i % 2 == 0)
                {
                    r = (int)(100 * (1 - deep));
                }
                else
                {
                    r = 100;
                }
                angel += angelspace;
                Point pointnow = new Point(r * (float)Math.Cos(angel), -r * (float)Math.Sin(angel));
                double convertangel = Helps.ConvertPositionAngel(new Point(previousPoint.X, previousPoint.Y), new Point(pointnow.X, pointnow.Y));
                double sin = Math.Sin(convertangel);
                double cos = Math.Cos(convertangel);
                // tmp1 lies 10 units from the previous vertex and tmp2 10 units before the current
                // one, both along the angle from Helps.ConvertPositionAngel, and both are added
                // ahead of the vertex itself.
                Point tmp1 = new Point(cos * 10 + previousPoint.X, sin * 10 + previousPoint.Y);
                Point tmp2 = new Point(pointnow.X - cos * 10, -sin * 10 + pointnow.Y);
                pc.Add(tmp1);
                pc.Add(tmp2);
                pc.Add(pointnow);
                previousPoint = pointnow;
            }
            pb.Points = pc;
        }

    }
}
