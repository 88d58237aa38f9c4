/*
 * Property panel for a PathTextContainer taken from the DataContext. On Loaded it turns the
 * container's path string into a Geometry for cur and selects the container's font in fontCombo.
 * The combo's font list is bound to MainPage.viewModel.ClientFonts the first time it loads with a
 * view model present. A mouse handler on a Path hands that path's geometry back to the container
 * through EndEdit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Data;

namespace ValriLia
{
    public partial class TextPathLeftProperty : UserControl
    {
        public TextPathLeftProperty()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(TextPathProperty_Loaded);
        }

        private void TextPathProperty_Loaded(object sender, RoutedEventArgs e)
        {
            PathTextContainer content = this.DataContext as PathTextContainer;
            // Nothing is shown unless the container and both levels of its Data exist.
            if (content == null || content.Data == null || content.Data.Data == null)
            {
                return; 
            }
            TextOnAPath.StringToPathGeometryConverter converter = new TextOnAPath.StringToPathGeometryConverter();
            System.Windows.Media.Geometry geo = converter.Convert(content.Data.Data);
            cur.Data = geo;
            fontCombo.SelectedItem = content.FontClass;

            // Writes the newly set SelectedItem to the binding source, if SelectedItem is bound.
            BindingExpression exp = fontCombo.GetBindingExpression(ComboBox.SelectedItemProperty);
            if (exp != null)
            {
                exp.UpdateSource();
            }
        }

        private void fontComboLoaded(object sender, RoutedEventArgs e)
        {
            if (MainPage.viewModel != null)
            {
                Binding bind = new Binding();
                bind.Path = new PropertyPath("ClientFonts");
                bind.Source = MainPage.viewModel;
                fontCombo.SetBinding(ComboBox.ItemsSourceProperty, bind);
                  // Detaching after the binding is set makes it happen once; while viewModel is
                  // null the handler stays attached and tries again on the next Loaded.
                  fontCombo.Loaded -=new RoutedEventHandler(fontComboLoaded);
            }
        
        }

        private void changepath(object sender, MouseButtonEventArgs e)
        {
            // The edited bounds are always passed as a 500 by 500 rectangle at the origin.
            Path p = sender as Path;
            (DataContext as PathTextContainer).EndEdit(p.Data,new Rect(0, 0, 500, 500), true);
        }
    }
}
