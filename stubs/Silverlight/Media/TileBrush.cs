// Stands in for Silverlight 5's System.Windows.Media TileBrush and ImageBrush (no registry serves Silverlight).
namespace System.Windows.Media
{
    public enum AlignmentX { Left, Center, Right }
    public enum AlignmentY { Top, Center, Bottom }

    public abstract class TileBrush : Brush
    {
        public static readonly DependencyProperty AlignmentXProperty = DependencyProperty.Register("AlignmentX", typeof(AlignmentX), typeof(TileBrush), new PropertyMetadata(AlignmentX.Center));
        public static readonly DependencyProperty AlignmentYProperty = DependencyProperty.Register("AlignmentY", typeof(AlignmentY), typeof(TileBrush), new PropertyMetadata(AlignmentY.Center));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(TileBrush), new PropertyMetadata(Stretch.Fill));
        public AlignmentX AlignmentX { get { return (AlignmentX)GetValue(AlignmentXProperty); } set { SetValue(AlignmentXProperty, value); } }
        public AlignmentY AlignmentY { get { return (AlignmentY)GetValue(AlignmentYProperty); } set { SetValue(AlignmentYProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }
    }

    public sealed class ImageBrush : TileBrush
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageBrush), new PropertyMetadata(null, OnImageSourceChanged));

        public ImageSource ImageSource { get { return (ImageSource)GetValue(ImageSourceProperty); } set { SetValue(ImageSourceProperty, value); } }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
        public event EventHandler<RoutedEventArgs> ImageOpened;

        // the brush reports its image's opening and failure as its own
        static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var brush = (ImageBrush)d;
            var old = e.OldValue as Imaging.BitmapImage;
            if (old != null) { old.ImageOpened -= brush.OnOpened; old.ImageFailed -= brush.OnFailed; }
            var bi = e.NewValue as Imaging.BitmapImage;
            if (bi != null) { bi.ImageOpened += brush.OnOpened; bi.ImageFailed += brush.OnFailed; }
        }

        void OnOpened(object sender, RoutedEventArgs e) { var h = ImageOpened; if (h != null) h(this, e); }
        void OnFailed(object sender, ExceptionRoutedEventArgs e) { var h = ImageFailed; if (h != null) h(this, e); }
    }
}
