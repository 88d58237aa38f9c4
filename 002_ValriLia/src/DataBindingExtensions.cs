using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace ValriLia
{
    /// <summary>
    /// Builds bindings in code, as the sign-in status does for the welcome text.
    /// </summary>
    public static class DataBindingExtensions
    {
        /// <summary>
        /// A one-way binding to the property path of source, its value passed through converter.
        /// </summary>
        public static Binding CreateOneWayBinding(this INotifyPropertyChanged source, string path, IValueConverter converter)
        {
            return new Binding
            {
                Source = source,
                Path = new PropertyPath(path),
                Mode = BindingMode.OneWay,
                Converter = converter
            };
        }
    }
}
