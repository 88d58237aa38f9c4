/*
 * A line or arrow shape built on a path container with a black solid stroke. It counts as empty
 * when either dimension is zero or NaN. It reports an image brush found on the base first, then on
 * its stroke, then on its fore fill.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;
using System.Windows.Media.Effects;

namespace ValriLia
{
    //////线段，箭头。
    [DataContract]
    public class LineContainer : PathContainer
    {
        public LineContainer()
            : base()
        {
            // Undo is off while the stroke is created and is then set to true, not back to the
            // caller's earlier state.
            UndoManager.IsUndoEnable = false;
            Stroke = new CustomerBrush(true, Visibility.Visible, false);
            Stroke.SolidColor = Colors.Black;
           
            UndoManager.IsUndoEnable = true;
        }
        public override bool IsEmpty()
        {
            return width == 0 || height == 0 || double.IsNaN(width) || double.IsNaN(height);
        }
        public override ImageType GetImageType(ImageBrushValue imagebrush)
        {

            ImageType val = base.GetImageType(imagebrush);
            if (val != ImageType.NotFoundImage)
            {
                return val;
            }
            if (Stroke != null && Stroke.ImageBrushValue != null && Stroke.TypeBrush == TypeBrush.ImageBrush &&
                Stroke.ImageBrushValue == imagebrush)
            {
                return ImageType.StrokeBrushImage;
            }
            if (ForeFill != null && ForeFill.ImageBrushValue != null && ForeFill.TypeBrush == TypeBrush.ImageBrush &&
                ForeFill.ImageBrushValue == imagebrush)
            {
                return ImageType.ForeFillBrushImage;
            }
            return ImageType.NotFoundImage;
        }

    }
}
