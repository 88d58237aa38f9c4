// Stands in for Silverlight 5's System.Windows.Controls.Image: with no Width/Height it is as large as its bitmap;
// ImageOpened/ImageFailed come from its BitmapImage (no registry serves Silverlight).
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(null, OnSourceChanged));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var img = (Image)d;
            var old = e.OldValue as BitmapImage;
            if (old != null) { old.ImageOpened -= img.SourceOpened; old.ImageFailed -= img.SourceFailed; }
            var b = e.NewValue as BitmapImage;
            if (b != null) { b.ImageOpened += img.SourceOpened; b.ImageFailed += img.SourceFailed; }
            img.QueueSizeChanged();
        }

        void SourceOpened(object sender, RoutedEventArgs e)
        {
            QueueSizeChanged();
            var h = ImageOpened;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
        }

        void SourceFailed(object sender, ExceptionRoutedEventArgs e)
        {
            var h = ImageFailed;
            if (h != null) h(this, new ExceptionRoutedEventArgs(e.ErrorException) { OriginalSource = this });
        }

        internal override Size AutoSize()
        {
            Size s = base.AutoSize();
            var b = Source as BitmapSource;
            if (s.Width > 0 || s.Height > 0 || b == null) return s;
            return new Size(b.PixelWidth, b.PixelHeight);
        }
    }
}
