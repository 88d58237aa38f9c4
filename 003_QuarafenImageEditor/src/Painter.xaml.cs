using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// Paint panel hosted by the application's paint windows: a brush layer of the picture's size
    /// drawn over the picture. Catch returns the painted layer.
    /// </summary>
    public partial class Painter : UserControl
    {
        private PainterViewModel viewModel;

        public Painter()
        {
        }

        public Painter(BitmapSource image, double imagewidth, double imageheight)
        {
            InitializeComponent();
            baseimage.Background = new ImageBrush { ImageSource = image };
            viewModel = new PainterViewModel(new WriteableBitmap((int)imagewidth, (int)imageheight), false);
            DataContext = viewModel;
            currenteditor.DataContext = viewModel.EditingProperty;
        }

        /// <summary>
        /// Applies the strokes not yet applied and returns the painted layer.
        /// </summary>
        public WriteableBitmap Catch()
        {
            unload();
            return PropertyBase.editingImage as WriteableBitmap;
        }

        /// <summary>
        /// Applies the strokes not yet applied to the layer.
        /// </summary>
        public void unload()
        {
            if (viewModel != null)
                viewModel.EditingProperty.UnloadCatch();
        }

        /// <summary>
        /// Releases the picture and the layer.
        /// </summary>
        public void Dispose()
        {
            if (baseimage != null)
                baseimage.Background = null;
            NormalBrush.editingImage = null;
            PropertyBase.editingImage = null;
            PropertyBase.DefaultImage = null;
            viewModel = null;
        }
    }
}
