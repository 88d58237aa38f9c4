/*
 * A dialog that edits the watermark's position and whether its size is fixed. The constructor
 * copies the caller's values into the public fields and checks the matching radio buttons, and the
 * radio handlers update those fields as the user picks. Once DialogResult is true, the caller
 * reads the fields back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class WaterMarkConfirm : FloatableWindow
    {
        public bool isfixwatermarksize = true;
        public HorizontalAlignment watermarkHorizontalAlignment = HorizontalAlignment.Center;
        public VerticalAlignment watermarkVerticalAlignment = VerticalAlignment.Center;
        public WaterMarkConfirm(bool _isfixwatermarksize, HorizontalAlignment _watermarkHorizontalAlignment, VerticalAlignment _watermarkVerticalAlignment)
        {
            InitializeComponent();
            try
            {
                isfixwatermarksize = _isfixwatermarksize;
                watermarkHorizontalAlignment = _watermarkHorizontalAlignment;
                watermarkVerticalAlignment = _watermarkVerticalAlignment;
                // Each position radio in wts carries its target position as its own alignments. If
                // none matches, First throws, the message box shows the error, and the size radios
                // stay unchecked.
                RadioButton rb = wts.Children.OfType<RadioButton>().First(p=>p.HorizontalAlignment==_watermarkHorizontalAlignment &&p.VerticalAlignment==_watermarkVerticalAlignment);
                rb.IsChecked = true;
                if (isfixwatermarksize)
                {
                    fix.IsChecked = true;
                }
                else
                {
                    unfix.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }


        private void sizepropButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                // Only a Tag of "fix" sets a fixed size, and any other tag means not fixed.
                isfixwatermarksize = ((string)rb.Tag == "fix");
            }
            catch { }
        }

        private void waterposition(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                // The radio's own layout alignment is stored as the watermark position, so its
                // XAML alignment defines what it selects.
                watermarkHorizontalAlignment = rb.HorizontalAlignment;
                watermarkVerticalAlignment = rb.VerticalAlignment;
            }
            catch{}
        }
    }
}
