/*
 * Binds an EraserableEffect to the brush list inherited from EraserPropertyBase and keeps the
 * effect's image in step with the editing image. Reading Effect rebuilds the effect's Image brush
 * from EditingImage, and setting EditingImage clears the brushes' shared writeable bitmap and then
 * raises change notices for size, image and effect, and for EditingImage and Image on the selected
 * brush.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Media;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// 可擦除的效果的属性，包括了EraserProperty的所有属性
    /// </summary>
    public class EraserableEffectProperty : EraserPropertyBase
    {

        private EraserableEffectProperty()
        {
        }

        public EraserableEffectProperty(EraserableEffect effect, List<NormalBrush> brushes)
        {
            this.effect = effect;
            tools = brushes;
        }

        private EraserableEffect effect;

        /// <summary>
        /// 包括了本编辑器中原始的图片，画布上的图片，擦除力度（绘制的强度），以及蒙版，用户通过擦除与绘制，来绘制蒙版，通过所选择的特效，来绘制Image元素，作为画布上的其中一个元素，之后由框架合并。
        /// </summary>
        public EraserableEffect Effect
        {
            get
            {
                // A new ImageBrush is built on every read, so the effect always wraps whatever
                // EditingImage currently returns.
                effect.Image = new ImageBrush() { ImageSource = EditingImage };
                return effect;
            }
        }

        /// <summary>
        /// 将工具处理的图片设定为这个类的文件图片
        /// </summary>
        public override BitmapSource EditingImage
        {
            get
            {
                // Falls back to DefaultImage while the shared static editingImage is still null.
                if (editingImage == null) { editingImage = DefaultImage; }
                return editingImage;
            }
            set
            {
                // Unlike the base setter, this one does not update ImageWidth or ImageHeight and
                // does not drop NormalBrush.editingImage; it only clears it when it is a
                // WriteableBitmap.
                editingImage = value;
                if (NormalBrush.editingImage is WriteableBitmap)
                {
                    (NormalBrush.editingImage as WriteableBitmap).Clear();
                }
                RaisePropertyChanged("ImageWidth");
                RaisePropertyChanged("ImageHeight");
                RaisePropertyChanged("EditingImage");
                RaisePropertyChanged("Effect");
                // SelectedTool must already be set when this setter runs, or these calls throw on
                // null.
                SelectedTool.RaisePropertyChanged("EditingImage");
                SelectedTool.RaisePropertyChanged("Image");
            }
        }
    }
}
