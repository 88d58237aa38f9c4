using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    /// <summary>
    /// The page strip's size button and the add menu's designer file, whose windows the view
    /// model opens.
    /// </summary>
    public partial class MainPage : UserControl
    {
        private void resizepaper_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ShowResizeWindow();
        }

        private void addpaperbyxaml_Click(object sender, RoutedEventArgs e)
        {
            additems.Visibility = Visibility.Collapsed;
            viewModel.ShowAddPaperByXAML();
        }
    }
}
