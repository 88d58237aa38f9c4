/*
 * Contract for types that expose a readable and writable Brush named Image.
 */
using System.Windows.Media;

namespace Quarafen.ImageEditor
{
    public interface EraserableEffect
    {
        Brush Image { get; set; }
    }
}
