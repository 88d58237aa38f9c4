/*
 * Holds one animation frame for the GIF editor: its bitmap, an ImageBrush that paints it, its
 * display time in seconds, the paper size and background, and whether it is selected. The bitmap
 * and brush are fixed by the constructor, while the other settable members raise change
 * notifications through BaseViewModel so bound views refresh, Delay being the one setter that
 * raises none.
 */
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;

namespace ValriLia.Gif
{
    public class GifFrame : BaseViewModel
    {

        /// <summary>
        /// Selection is kept as a Visibility so a view can bind a highlight's visibility to it
        /// directly; it starts hidden.
        /// </summary>
        private Visibility _IsSelected = Visibility.Collapsed;
        private Color _Background;
        /// <summary>
        /// Seconds; the constructor always overwrites this default.
        /// </summary>
        private double _delay=0.1;
        
        private System.Windows.Media.ImageBrush imagebrush;
        private WriteableBitmap _img;
        private int _GifWidth;
        private int _GifHeight;
        private Stretch _stretch;

        public GifFrame(WriteableBitmap image,double delay,int gifwidth,int gifheight)
        {
            _img = image;
            _stretch = Stretch.Fill;
            // The brush wraps the same bitmap, and the Stretch setter keeps its Stretch in step
            // with _stretch.
            imagebrush = new ImageBrush { ImageSource = _img, Stretch = Stretch.Fill };
            this._delay = delay;
            _GifWidth = gifwidth;
            _GifHeight = gifheight;
        }

        public Color Background
        {
            get { return _Background; }
            set
            {
                _Background = value;
                this.RaisePropertyChanged("Background");
            }
        }

        public Visibility IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                this.RaisePropertyChanged("IsSelected");
            }
        }


        public WriteableBitmap Img
        {
            get { return _img; }
        }

        public double Delay
        {
            get
            {
                return _delay;
            }
            set
            {
                _delay = value;
            }
        }

        public System.Windows.Media.ImageBrush ImageBrush
        {
            get { return this.imagebrush; }
        }
        /// <summary>
        /// Pixel size of the bitmap itself, separate from GifWidth and GifHeight, which carry the
        /// paper size.
        /// </summary>
        public int Width { get { return this._img.PixelWidth; } }
        public int Height { get { return this._img.PixelHeight; } }

        public int GifWidth
        {
            get { return _GifWidth; }
            set { _GifWidth = value; this.RaisePropertyChanged("GifWidth"); }
        }
        public int GifHeight
        {
            get { return _GifHeight; }
            set { _GifHeight = value; this.RaisePropertyChanged("GifHeight"); }
        }
        public Stretch Stretch
        {
            get { return _stretch; }
            set
            {
                imagebrush.Stretch = value;
                _stretch = value;
                this.RaisePropertyChanged("Stretch");
                // The brush is the same object after the change, so ImageBrush is announced again
                // for bindings that read it to re-evaluate.
                this.RaisePropertyChanged("ImageBrush");
            }
        }
    }


}
