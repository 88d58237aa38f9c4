// Stands in for Silverlight 5's System.Windows.Media.Colors (no registry serves Silverlight).
namespace System.Windows.Media
{
    /// <summary>
    /// Silverlight's Colors also has Brown, Cyan, DarkGray and Magenta, which this stub lacks.
    /// </summary>
    public sealed class Colors
    {
        static Color C(uint v) { return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v); }
        public static Color Black { get { return C(0xFF000000); } }
        public static Color Blue { get { return C(0xFF0000FF); } }
        public static Color Gray { get { return C(0xFF808080); } }
        public static Color Green { get { return C(0xFF008000); } }
        public static Color LightGray { get { return C(0xFFD3D3D3); } }
        public static Color Orange { get { return C(0xFFFFA500); } }
        public static Color Purple { get { return C(0xFF800080); } }
        public static Color Red { get { return C(0xFFFF0000); } }
        public static Color Transparent { get { return C(0x00FFFFFF); } }
        public static Color White { get { return C(0xFFFFFFFF); } }
        public static Color Yellow { get { return C(0xFFFFFF00); } }
    }
}
