/*
 * Shows a guide whose storyboard plays when the window loads; the start button closes it with a
 * true DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class ScreenshotGuideWindow2 : FloatableWindow
    {
        public ScreenshotGuideWindow2()
        {
            InitializeComponent();

            Loaded += (s, e) =>
            {
                GuideStoryboard.Begin();
            };
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Plays the guide storyboard again on demand.
        /// </summary>
        private void bub(object s, RoutedEventArgs e)
        {
            GuideStoryboard.Begin();
        }

    }
}
