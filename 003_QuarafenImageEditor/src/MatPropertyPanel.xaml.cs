using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Quarafen.ImageEditor
{
    public partial class MatPropertyPanel : UserControl
    {
        public MatPropertyPanel()
        {
            // Loads the XAML; LayoutRoot stays null until this call returns.
            InitializeComponent();
            // The modes and the chosen one are static members of MatProperty (MatControl reads the static), which a
            // binding does not reach.
            modes.ItemsSource = MatProperty.MatModeClasses;
            modes.SelectedItem = MatProperty.SelectedMatModeClass;
        }

        private void modes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MatProperty.SelectedMatModeClass = modes.SelectedItem as MatModeClass;
        }
    }
}
