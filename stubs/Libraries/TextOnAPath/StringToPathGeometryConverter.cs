// Stands in for TextOnAPath's StringToPathGeometryConverter (assembly TextOnAPathSilverlight; no registry serves it):
// it reads path markup ("M 0,0 L 10,10 C ... Z") into a PathGeometry, through XamlReader as Silverlight code does.
using System.Security;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TextOnAPath
{
    public class StringToPathGeometryConverter
    {
        public PathGeometry Convert(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return new PathGeometry();
            var xaml = "<Path xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" Data=\"" + SecurityElement.Escape(path) + "\"/>";
            return ((Path)XamlReader.Load(xaml)).Data as PathGeometry ?? new PathGeometry();
        }
    }
}
