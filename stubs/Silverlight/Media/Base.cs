// Stands in for Silverlight 5's System.Windows.Media ImageSource, FontFamily, Projection, CacheMode and Stretch (no registry serves Silverlight).
namespace System.Windows.Media
{
    public abstract class ImageSource : DependencyObject { }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
        public override bool Equals(object o) { var f = o as FontFamily; return f != null && f.Source == Source; }
        public override int GetHashCode() { return Source == null ? 0 : Source.GetHashCode(); }
        public override string ToString() { return Source; }
    }

    public abstract class Projection : DependencyObject { }

    public abstract class CacheMode : DependencyObject { }

    public enum Stretch { None, Fill, Uniform, UniformToFill }
}
