/*
 * Shows a dialog where the user picks a rectangle on an image and a cut mode, then hands the cut
 * to LoadUtils.CutFinish. The constructor shows a thumbnail made by LoadUtils.CreateThumbnailImage
 * and keeps the scale factor it reports in ScaleScale. The image, the Prison frame and the
 * Prisoner rectangle all start at the thumbnail's pixel size. On OK, the rectangle's position and
 * size are divided by ScaleScale to turn thumbnail pixels into source image units. A size within
 * one unit of the full image is snapped to the full width or height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValriLia.Web.Models;

namespace ValriLia
{
    public partial class ImageCutControl : FloatableWindow
    {
        private ImageCutControl()
        {
        }

        public ImageCutControl(string filename, string fileFullName, string fileExtension, long fileLength, double scale, ResourceTypeEnum type)
        {
            InitializeComponent();
            double scal = 1;
            this.Scale = scale;
            // The starting value of 1 is always replaced, because an out argument must be assigned
            // by the call.
            var bp = LoadUtils.CreateThumbnailImage(filename, 300, out scal);
            this.ScaleScale = scal;
            this.FileFullName = fileFullName;
            // The extension is lower-cased first, so ".JPEG" and ".BMP" also become ".jpg" before
            // CutFinish gets it.
            this.FileExtension = fileExtension.ToLower().Replace(".jpeg", ".jpg").Replace(".bmp", ".jpg");
            this.FileLength = fileLength;
            this.FileName = filename;

            // The image, the frame and the rectangle all get the thumbnail's pixel size, so the
            // rectangle starts out covering the whole image.
            int w = bp.PixelWidth;
            int h = bp.PixelHeight;
            Imagebase.Source = bp;
            Imagebase.Width = w;
            Imagebase.Height = h;
            cb.Width = w;
            cb.Height = h;

            // The thumbnail size is kept here and later divided by ScaleScale to get back the full
            // image size for the snapping step.
            OldHeight = h;
            OldWidth = w;
            Prisoner.Width = w;
            Prisoner.Height = h;
            Prison.Width = w;
            Prison.Height = h;
           
            this.RT = type;
        }

        private void PrisonFloor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The handler removes itself, so the button size update runs only on the first size
            // change of the frame.
            Prison.SizeChanged -= PrisonFloor_SizeChanged;
            Prisoner.UpdateButtonSize(1, 1);

        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            
            // The button is disabled at once, so a second click cannot start another cut while
            // this one runs.
            Imagebase.Source = null;
            OKButton.IsEnabled = false;
            // The stored Scale is passed on only for the original-size option; every other mode
            // passes 1.
            double scale = 1;
            // The first checked option wins, in this order: original size, 2500, 2000, 1500, 1000.
            // If none of them is checked, SC3200 stays.
            CutMode c = CutMode.SC3200;
            if (oldimagesize.IsChecked == true)
            {
                scale = Scale;
                c = CutMode.Original;
            }
            else
            {
                if (sc2500.IsChecked == true)
                {
                    c = CutMode.SC2500;
                }
                else
                {
                    if (sc2000.IsChecked == true)
                    {
                        c = CutMode.SC2000;
                    }
                    else
                    {
                        if (sc1500.IsChecked == true)
                        {
                            c = CutMode.SC1500;
                        }
                        else
                        {
                            if (sc1000.IsChecked == true)
                            {
                                c = CutMode.SC1000;
                            }
                        }

                    }
                }
            }
            // Example: ScaleScale 0.25, thumbnail width 300 and rectangle width 299.8. CutWidth is
            // 1199.2 and ow is 1200, which is within one of it, so CutWidth becomes 1200.
            double CutWidth = Prisoner.ActualWidth / ScaleScale;

            int ow = (int)(OldWidth / ScaleScale);
            CutWidth = ow >= CutWidth - 1 && ow <= CutWidth + 1 ? ow : CutWidth; //如果选取图片和原来图片宽度一样，直接决定剪裁图片的宽度为原来图片宽度

            double CutHeight = Prisoner.ActualHeight / ScaleScale;

            int oh = (int)(OldHeight / ScaleScale);
            CutHeight = oh >= CutHeight - 1 && oh <= CutHeight + 1 ? oh : CutHeight; //如果选取图片和原来图片高度度一样，直接决定剪裁图片的高度为原来图片高度
            // The rectangle's canvas position is scaled the same way as its size, so the offsets
            // are in source image units too.
            LoadUtils.CutFinish(c, remme.IsChecked.Value,
                    this.FileFullName, this.FileName, this.FileExtension,
                    Canvas.GetLeft(Prisoner) / ScaleScale, Canvas.GetTop(Prisoner) / ScaleScale,
                    CutWidth,
                    CutHeight, ow, oh, scale);
                Root.Children.Clear();
                DialogResult = true;


        }
        public void updateitems()
        {
        }
        /// <summary>
        /// A NaN value is stored as 0. Because NaN never equals anything, a NaN always gets past
        /// the inequality check and becomes 0.
        /// </summary>
        public double TranX
        {
            get { return tranX; }
            set
            {

                if (tranX != value)
                {
                    tranX = double.IsNaN(value) ? 0 : value;


                }
            }

        }


        public double TranY
        {
            get { return tranY; }
            set
            {

                if (tranY != value)
                {
                    tranY = double.IsNaN(value) ? 0 : value;
                }
            }

        }

        private double tranX;

        private double tranY;


        public ResourceTypeEnum RT { get; set; }

        public string FileFullName { get; set; }

        public long FileLength { get; set; }

        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public int OldWidth { set; get; }
        public int OldHeight { set; get; }
        public double Scale { set; get; }
        public double ScaleScale { set; get; }

        /// <summary>
        /// Choosing the original size clears remme and locks it. Unchecking that option only
        /// unlocks remme and does not restore its earlier check.
        /// </summary>
        private void oldimagesizechecked(object sender, RoutedEventArgs e)
        {
            remme.IsChecked = false;
            remme.IsEnabled = false;
        }

        private void oldimagesize_Unchecked_1(object sender, RoutedEventArgs e)
        {
            remme.IsEnabled = true;
        }






    }
}
