/*
 * Exports the preview's frames as an animated GIF. After the user picks a file, each frame with a
 * nonzero Delay goes to an AnimatedGifEncoder in list order. Each image is found with
 * GetClickedItem, which looks for the Viewbox inside that frame's PaperLBX item container. The
 * first child of the Viewbox's Grid is then snapshotted into a WriteableBitmap. The DataContext
 * must be a GifViewModel, and the export may rewrite its Background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValriLia.Model.Animation;
using ImageTools.IO.Gif;
using System.Linq;
using System.Windows.Media.Imaging;
using ImageTools.Controls;
using QuarafenGif;

namespace ValriLia.Gif
{
	public partial class MediaPreView : UserControl
	{
        public MediaPreView()
		{
			// Required to initialize variables
			InitializeComponent();
		}

        private void stop_Click(object sender, RoutedEventArgs e)
        {
            // The suggested file name is the current local time from year to second, as fourteen
            // digits.
            SaveFileDialog sfd = new SaveFileDialog { DefaultExt = "GIF", Filter = "GIF (*.GIF)|*.GIF", FilterIndex = 1, DefaultFileName = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now) };
            if (sfd.ShowDialog() == true)
            {
                GifViewModel paper = this.DataContext as GifViewModel;
                using (var stream = sfd.OpenFile())
                {
                    AnimatedGifEncoder e2 = new AnimatedGifEncoder();
                    e2.Start(stream);
                    e2.SetRepeat(0);
                    // Transparent white is rewritten to transparent black on the view model
                    // itself, so the SetTrans test below treats both as transparent. Any other
                    // colour, such as #00FF0000, makes SetTrans false.
                    if (paper.Background  == Color.FromArgb(0,255,255,255))
                    {
                        paper.Background = Color.FromArgb(0, 0, 0, 0);
                    }
                    e2.SetTrans(paper.Background == Color.FromArgb(0, 0, 0, 0));

                    foreach (var item in paper.GifFrames.Where(p => p.Delay != 0))
                    {
                        DependencyObject first = GetClickedItem(PaperLBX.ItemContainerGenerator.ContainerFromItem(item), typeof(Viewbox));
                        Viewbox viewBox = first as Viewbox;
                        WriteableBitmap bitmap = new WriteableBitmap((viewBox.Child as Grid).Children.First(), null);
                        // Delay is multiplied by 1000 and truncated, so 0.1234 becomes 123.
                        int delay = (int)(item.Delay * 1000);
                        e2.SetDelay(delay);
                        e2.AddFrame(bitmap);
                    }

                    e2.Finish();
                }
               
            }
        }



        /// <summary>
        /// Walks down the visual tree along the first child, or the second child when the first is
        /// a Border. Returns the first element whose runtime type is exactly itemType. A leaf, or a
        /// lone Border child, yields null.
        /// </summary>
        private DependencyObject GetClickedItem(DependencyObject clickSource, Type itemType)
        {
            if (clickSource == null)
            {
                return null;
            }
            else if (clickSource.GetType() == itemType)
            {
                return clickSource;
            }
            else
            {
                int count = VisualTreeHelper.GetChildrenCount(clickSource);
                if (count != 0)
                {
                    if (VisualTreeHelper.GetChild(clickSource, 0).GetType() == typeof(Border))
                    {
                        if (count > 1)
                        {
                            return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 1), itemType);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return GetClickedItem(VisualTreeHelper.GetChild(clickSource, 0), itemType);
                    }

                }
                else
                {
                    return null;
                }
            }
        }
      
    }
}
