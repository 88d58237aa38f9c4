/*
 * Dialog for a new image size that keeps the aspect ratio: editing either box sets the other from
 * the stored ratio, and OK returns both values in ReturnSize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace Quarafen.ImageEditor
{
    public partial class ResizeWidow : FloatableWindow
    {
        /// <summary>
        /// Width divided by height of the original image, e.g. 800x600 gives about 1.333.
        /// </summary>
        double ratio;
        public Size ReturnSize;

        public ResizeWidow(Size imgsize)
        {
            InitializeComponent();
            PXWidth.Value = imgsize.Width;
            PXHeight.Value = imgsize.Height;
            // Maxima equal the original size, so the dialog can only keep or reduce it.
            PXWidth.Maximum = imgsize.Width;
            PXHeight.Maximum = imgsize.Height;
            ratio = imgsize.Width / imgsize.Height;
            this.PXWidth.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PXWidth_ValueChanged);
            PXHeight.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PXHeight_ValueChanged);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Callers read ReturnSize after DialogResult is true; on cancel it stays at its
            // default.
            this.ReturnSize = new Size(PXWidth.Value, PXHeight.Value);
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        void PXWidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The partner handler is detached while its value is set, so the two handlers do not
            // fire each other in a loop; width 400 with ratio 1.333 gives height 300.
            PXHeight.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(PXHeight_ValueChanged);
            PXHeight.Value = e.NewValue / ratio;
            PXHeight.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PXHeight_ValueChanged);
        }

        void PXHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            PXWidth.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(PXWidth_ValueChanged);
            // Same guard the other way: height 300 with ratio 1.333 sets width back to 400.
            PXWidth.Value = e.NewValue * ratio;
            PXWidth.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PXWidth_ValueChanged);
        }

    }
}
