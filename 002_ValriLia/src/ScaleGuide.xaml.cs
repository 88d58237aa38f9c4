/*
 * Keeps Prison and Prison1 the same size as the element raising PrisonFloor_SizeChanged, and
 * passes Imagebase's size, relative to Prison, to Prisoner.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public partial class ScaleGuide : UserControl
    {
        public ScaleGuide()
        {
            InitializeComponent();
        }

        private void PrisonFloor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Prison.Width = e.NewSize.Width;
            Prison.Height = e.NewSize.Height;
            Prison1.Width = e.NewSize.Width;
            Prison1.Height = e.NewSize.Height;
        }

        private void Imagebase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The ratios use the Width and Height properties: an Imagebase 400 wide in an 800-wide
            // Prison gives 0.5.
            Prisoner.UpdateButtonSize(Imagebase.Width / Prison.Width, Imagebase.Height / Prison.Height);
        }

    }
}
