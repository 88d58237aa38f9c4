// Stands in for Silverlight 5's System.Windows.PropertyPath (no registry serves Silverlight).
namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public PropertyPath(object parameter) { Path = parameter is DependencyProperty ? ((DependencyProperty)parameter).Name : Convert.ToString(parameter); }
        public string Path { get; private set; }
    }
}
