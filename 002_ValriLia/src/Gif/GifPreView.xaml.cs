/*
 * Writes the frames shown in the preview list to a GIF file chosen by the user. The export reads
 * the GifViewModel in the DataContext, finds each frame's generated container in PaperLBX, renders
 * its content into a bitmap and hands it to the encoder with the frame's delay in milliseconds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;

namespace ValriLia.Gif
{
    public partial class GifPreView : UserControl
    {
        public GifPreView()
        {
            // Required to initialize variables
            InitializeComponent();
        }
        #region 导出GIF
        /// <summary>
        /// Frames with a Delay of zero are left out of the file, and each bitmap is taken from the
        /// element the list generated for that frame.
        /// </summary>
        private void stop_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog()
            {
                DefaultExt = "gif",
                Filter = "gif (*.gif)|*.gif",
                FilterIndex = 1,
                DefaultFileName = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now)
            };
            if (sfd.ShowDialog() == true)
            {
                var viewmodel = this.DataContext as GifViewModel;
                using (Stream stream = sfd.OpenFile())
                {

                    QuarafenGif.AnimatedGifEncoder encoder = new QuarafenGif.AnimatedGifEncoder();
                    encoder.Start(stream);
                    encoder.SetRepeat(0);
                    //防止透明背景时，白色作为背景色
                    if (viewmodel.Background == Color.FromArgb(0, 255, 255, 255))
                        viewmodel.Background = Color.FromArgb(0, 0, 0, 0);
                    // The reassignment above goes through the Background setter, so every frame
                    // already has the new color when it is rendered; transparency is switched on
                    // only for fully transparent black.
                    encoder.SetTrans(viewmodel.Background == Color.FromArgb(0, 0, 0, 0));
                    foreach (var p in viewmodel.GifFrames.Where(p => p.Delay != 0))
                    {
                        var Item = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(p), typeof(Viewbox));
                        Viewbox cell = Item as Viewbox;
                        // Renders the first child of the Viewbox's Grid with no transform.
                        WriteableBitmap image1 = new WriteableBitmap((cell.Child as Grid).Children.First(), null);
                        // Seconds to whole milliseconds, truncated: a Delay of 0.1 gives 100.
                        var dltime = (int)(p.Delay * 1000);
                        encoder.SetDelay(dltime);
                        encoder.AddFrame(image1);
                    }

                    encoder.Finish();
                }
            }
        }
        #endregion



        #region Something
        /// <summary>
        /// Follows a single path down the visual tree and returns the first element whose exact
        /// type is itemType, so subclasses do not match. Each level takes the first child, unless
        /// that child is a Border, in which case it takes the second; a null start, a childless
        /// node, or a Border with no sibling returns null.
        /// </summary>
        private DependencyObject GetClickedItem(DependencyObject clickSource, Type itemType)
        {
            if (clickSource == null)
                return null;

            if (clickSource.GetType() == itemType)
            {
                return clickSource;
            }
            int num = System.Windows.Media.VisualTreeHelper.GetChildrenCount(clickSource);
            if (num == 0)
            {
                return null;
            }
            if (System.Windows.Media.VisualTreeHelper.GetChild(clickSource, 0).GetType() ==
                typeof(System.Windows.Controls.Border))
            {
                if (num > 1)
                {
                    return GetClickedItem(System.Windows.Media.VisualTreeHelper.GetChild(clickSource, 1), itemType);
                }
                return null;
            }
            else
            {
                return GetClickedItem(System.Windows.Media.VisualTreeHelper.GetChild(clickSource, 0), itemType);
            }
        }

        #endregion



    }
}
