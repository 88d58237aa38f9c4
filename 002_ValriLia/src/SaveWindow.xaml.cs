/*
 * A confirmation dialog with no inputs: OK closes it with DialogResult true and Cancel with false,
 * so the caller reads only the result.
 */
namespace ValriLia
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public partial class SaveWindow : FloatableWindow
    {
        public SaveWindow()
        {
            InitializeComponent();
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = new bool?(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = new bool?(false);
        }
    }
}
