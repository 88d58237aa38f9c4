/*
 * Brush whose editing image defaults to MatProperty.MattedImage; the backing field is
 * NormalBrush's static one, so whichever brush fills it first sets the image for all.
 */
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    public class MatNormalBrush:NormalBrush
    {
        public override BitmapSource EditingImage
        {
            get
            {
                if (editingImage == null)
                    editingImage = MatProperty.MattedImage;
                return editingImage;
            }
            set
            {
                editingImage = value;
                RaisePropertyChanged("EditingImage");
            }
        }
    }
}
