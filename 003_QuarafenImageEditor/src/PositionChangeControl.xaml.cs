/*
 * Warps the image gg in place where the user right-clicks, using the brush in DataContext. Expand
 * and anti-expand brushes go to Bloat and every other brush goes to Twirl. Both read gg's current
 * rendering into a WriteableBitmap and remap the pixels inside a circle of the brush diameter.
 * They then set the result back as gg's source, so the next click builds on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
  

namespace Quarafen.ImageEditor
{
    public partial class PositionChangeControl : UserControl
    {
        public PositionChangeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The click point is taken relative to gg, so it is already in the bitmap's pixel space.
        /// Strength is divided by 200 for bloat and by 10000 for twirl.
        /// </summary>
        private void Image_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point currentpoint = e.GetPosition(gg);
              
                if (this.DataContext is ExpandBrush || this.DataContext is AntiExpandBrush)
                {
                    StrenthBrush para = this.DataContext as StrenthBrush;
                    Bloat((int)currentpoint.X, (int)currentpoint.Y, (int)para.Diameter, para.Strenth / 200d);
                    para.IsPainted = true;
                }
                else
                {
                    StrenthBrush para = this.DataContext as StrenthBrush;
                    para.IsPainted = true;
                    Twirl((int)currentpoint.X, (int)currentpoint.Y, (int)para.Diameter, para.Strenth / 10000d);
                }
        }

        /// <summary>
        /// Each pixel inside the radius samples from a point pulled toward (x, y) by the factor 1 -
        /// strength*scale², where scale falls from 1 at the centre to 0 at the rim. Example: radius
        /// 50, distance 25, strength 0.5 gives scale 0.5 and factor 0.875. That pixel then shows
        /// the source pixel 21.875 away, which spreads the middle outward.
        /// </summary>
        private void Bloat(int x, int y, int size, double strength)
        {
            WriteableBitmap wb = new WriteableBitmap(gg, null);
            int[] sourcePixels = wb.Pixels;
            // Samples are read from this copy, so pixels already rewritten in this pass never feed
            // later samples.
            int[] tempPixels = (int[])wb.Pixels.Clone();

            int width = wb.PixelWidth;
            int height = wb.PixelHeight;
            double radius = size / 2.0;
            // This is half the diameter rounded to the nearest integer; the size-by-size loops
            // start this far left of and above the click.
            int bounding = (int)(radius + 0.5);

            for (int dy = 0; dy < size; dy++)
            {
                int py = y + dy - bounding;
                double fy = py;
                double off_y = fy - y;


                for (int dx = 0; dx < size; dx++)
                {
		    int px = x+dx-bounding;
		    double fx = px;
		    double off_x = fx-x;

		    // Parts of the brush square that fall off the image are skipped.
		    if (!PixelOps.IsPixelInside(width, height, px, py))
			continue;

                    int offset = PixelOps.GetPixelPosition(width, height, px, py);


                        double distance = ExtendedMath.Distance(off_x, off_y);
                        double scale = 1.0 - distance / radius;
                        if (scale >= 0)
                        {
                            double factor = 1.0 - strength * scale * scale;
                            fx = off_x * factor + x;
                            fy = off_y * factor + y;

                            sourcePixels[offset] = PixelOps.GetPixel(tempPixels, width, height, fx, fy);
                        }
                        else
                        {
                            //same position
                            sourcePixels[offset] = PixelOps.GetPixel(tempPixels, width, height, px, py);
                        }
                }
            }

            // Invalidate shows the changed Pixels array, and assigning wb back as gg's source
            // keeps the edit.
            wb.Invalidate();
            gg.Source = wb;

        }

        /// <summary>
        /// A pixel inside the radius samples at the same distance from (x, y), but at an angle
        /// reduced by strength / radius * (radius - distance)². The turn is therefore largest at
        /// the centre and zero at the rim. Example: radius 50, distance 40, strength 0.01 turns by
        /// 0.01/50*100 = 0.02 radians.
        /// </summary>
        private void Twirl(int x, int y, int size, double strength)
        {
            WriteableBitmap wb = new WriteableBitmap(gg, null);
            int[] sourcePixels = wb.Pixels;
            int[] tempPixels = (int[])wb.Pixels.Clone();

            int width = wb.PixelWidth;
            int height = wb.PixelHeight;
            double radius = size / 2.0;
            int bounding = (int)(radius + 0.5);

            for (int dy = 0; dy < size; dy++)
            {
                int py = y + dy - bounding;
                double fy = py;
                double off_y = fy - y;


                for (int dx = 0; dx < size; dx++)
                {
		    int px = x+dx-bounding;
		    double fx = px;
		    double off_x = fx-x;

		    if (!PixelOps.IsPixelInside(width, height, px, py))
			continue;

                    int offset = PixelOps.GetPixelPosition(width, height, px, py);

                

                        double distance = ExtendedMath.Distance(off_x, off_y);
                        if (distance <= radius)
                        {
                            //Rotate
                            double angle = Math.Atan2(off_y, off_x);
                            double scale = radius - distance;
                            angle -= strength / radius * scale * scale;

                            fx = x + distance * Math.Cos(angle);
                            fy = y + distance * Math.Sin(angle);

                            sourcePixels[offset] = PixelOps.GetPixel(tempPixels, width, height, fx, fy);
                        }
                        else
                        {
                            //same position
                            sourcePixels[offset] = PixelOps.GetPixel(tempPixels, width, height, px, py);
                        }
                }
            }

            wb.Invalidate();
            gg.Source = wb;
        }
    }
}
