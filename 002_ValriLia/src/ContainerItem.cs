using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ValriLia
{
    /// <summary>
    /// Shows one layer (its DataContext, a ContainerBase) in the layer lists: a presenter holding a Viewbox with a
    /// canvas of the layer's size, on which the layer itself is presented. Background, border and the layer's
    /// size are the control's own, so an export can take its picture without the selection look.
    /// </summary>
    public class ContainerItem : ContentControl
    {
        public ContainerItem()
        {
            var layer = new DataTypeSelector { FolderTemplate = Application.Current.Resources["FolderTemplate"] as DataTemplate };
            layer.SetBinding(ContentControl.ContentProperty, new Binding());
            var canvas = new Canvas();
            canvas.SetBinding(FrameworkElement.WidthProperty, new Binding("Width"));
            canvas.SetBinding(FrameworkElement.HeightProperty, new Binding("Height"));
            canvas.Children.Add(layer);
            var viewbox = new Viewbox();
            viewbox.Child = canvas;
            Content = new ContentPresenter() { Content = viewbox };
        }
    }
}
