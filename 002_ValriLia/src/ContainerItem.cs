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
            var layer = new DataTypeSelector
            {
                TextTemplate = LayerTemplate("TextTemplate"), ImageTemplate = LayerTemplate("ImageTemplate"), VectorTemplate = LayerTemplate("VectorTemplate"),
                ShaderTemplate = LayerTemplate("ShaderTemplate"), FolderTemplate = LayerTemplate("FolderTemplate"), IndexPaperTemplate = LayerTemplate("IndexPaperTemplate")
            };
            layer.SetBinding(ContentControl.ContentProperty, new Binding());
            var canvas = new Canvas();
            canvas.SetBinding(FrameworkElement.WidthProperty, new Binding("Width"));
            canvas.SetBinding(FrameworkElement.HeightProperty, new Binding("Height"));
            canvas.Children.Add(layer);
            var viewbox = new Viewbox();
            viewbox.Child = canvas;
            Content = new ContentPresenter() { Content = viewbox };
        }

        /// <summary>The template of that key in MainPage's resources (whose text template measures the text), else in the application's.</summary>
        static DataTemplate LayerTemplate(string key)
        {
            return (MainPage.Current?.Resources[key] ?? Application.Current.Resources[key]) as DataTemplate;
        }
    }
}
