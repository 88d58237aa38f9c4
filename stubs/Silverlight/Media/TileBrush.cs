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
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageBrush), null);
        public ImageSource ImageSource { get { return (ImageSource)GetValue(ImageSourceProperty); } set { SetValue(ImageSourceProperty, value); } }
    }
}
