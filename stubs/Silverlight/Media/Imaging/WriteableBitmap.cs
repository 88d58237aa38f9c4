// Stands in for Silverlight 5's System.Windows.Media.Imaging.WriteableBitmap: real pixels (int[] Pixels, premultiplied ARGB).
// Nothing is drawn: an element rendered into it leaves the pixels as they were (transparent for a new bitmap) (no registry serves Silverlight).
namespace System.Windows.Media.Imaging
{
    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            if (pixelWidth < 0 || pixelHeight < 0) throw new ArgumentOutOfRangeException();
            SetPixels(pixelWidth, pixelHeight, new int[pixelWidth * pixelHeight]);
        }

        public WriteableBitmap(BitmapSource source)
        {
            if (source == null) throw new ArgumentNullException("source");
            SetPixels(source.PixelWidth, source.PixelHeight, (int[])source.pixels.Clone());
        }

        /// <summary>A bitmap of the element's size (after the transform), transparent: nothing is drawn.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            var fe = element as FrameworkElement;
            double w = fe == null ? 0 : fe.ActualWidth, h = fe == null ? 0 : fe.ActualHeight;
            if (transform != null && w > 0 && h > 0)
            {
                Rect r = transform.TransformBounds(new Rect(0, 0, w, h));
                w = r.Width; h = r.Height;
            }
            int pw = (int)Math.Ceiling(w), ph = (int)Math.Ceiling(h);
            SetPixels(pw, ph, new int[pw * ph]);
        }

        public int[] Pixels { get { return pixels; } }

        /// <summary>Draws the element into the bitmap: nothing is drawn by this stand-in.</summary>
        public void Render(UIElement element, Transform transform) { }

        public void Invalidate() { }
    }
}
