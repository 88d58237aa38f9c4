/*
 * Eraser panel with three tools, added in a fixed order: a plain eraser, a background eraser and a
 * restore brush. UnloadCatch marks the editor as busy and raises CatchCommandEvent when any of the
 * three tools has a non-null IsPainted. UpdateImage replaces the image directly instead of calling
 * the base method, and it turns off the catch-before-unload flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// 橡皮擦
    /// </summary>
    public class EraserProperty:EraserPropertyBase
    {
        public EraserProperty()
        {
            tools.Add(new NormalBrush() { Title = "橡皮擦", Opacity = 255 });
            tools.Add(new MagicBrush() { Title = "背景橡皮擦" });
            tools.Add(new RevertBrush() { Title = "还原笔", Opacity = 255 });
        }
        public override event System.EventHandler CatchCommandEvent;
        public override void UnloadCatch()
        {
            // Indexes 0 to 2 rely on the order in which the constructor adds the tools.
            if (tools[0].IsPainted != null || tools[1].IsPainted != null || tools[2].IsPainted != null)
            {
                // isbusy is set before the event is raised, so handlers already see the editor as
                // busy.
                EditorViewModel.isbusy = true;
                CatchCommandEvent(this, null);
            }
        }

        public override void UpdateImage(BitmapSource image)
        {
            EditingImage = image;
            // Only the image is replaced here; the base UpdateImage is not called.
            IsCatchBeforeUnload = false;
        }
    }
}
