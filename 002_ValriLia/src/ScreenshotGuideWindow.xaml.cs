/*
 * Guide dialog that plays GuideStoryboard once loaded and closes with DialogResult true when the
 * start button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public partial class ScreenshotGuideWindow : FloatableWindow
    {
        public ScreenshotGuideWindow()
        {
            InitializeComponent();
            this.Loaded += (s, e) => GuideStoryboard.Begin();
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
