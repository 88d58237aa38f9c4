using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    /// <summary>
    /// View model of the drawing panels (PenPainter, Painter): one tool on a canvas of the
    /// picture's size, the pen (path drawing) or the paint brush.
    /// </summary>
    public class PainterViewModel : EditorViewModel
    {
        public PainterViewModel(WriteableBitmap canvas, bool ispen)
            : base(canvas, new List<NavMenu>
                {
                    ispen ? new NavMenu { Text = "钢笔", p = new PenProperty() }
                          : new NavMenu { Text = "画笔", p = new PaintProperty() }
                }, 0)
        {
        }
    }
}
