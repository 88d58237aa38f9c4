/*
 * Provides a button that shows a single ColorPopup for its DataContext; the popup is shared by
 * every ColorButton and created lazily on the first click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class ColorButton : UserControl
    {
        private static ColorPopup ColorDialog;
        public ColorButton()
        {
            InitializeComponent();
        }

        void Button_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // p minus p1 is ccc's top-left corner in root coordinates. For example, a click at
            // (300, 120) that lies (5, 8) inside ccc places this control at (295, 112) on its
            // Canvas, and Show reads that position.
            Point p = e.GetPosition(null);
            System.Windows.Point p1 = e.GetPosition(ccc);//ccc是自身的宽、高
            Canvas.SetTop(this, p.Y - p1.Y);
            Canvas.SetLeft(this, p.X - p1.X);
            if (ColorDialog == null)//只有在为null时，新建
            {
                ColorDialog = new ColorPopup();
            }
            ColorDialog.Show(this);
            // Marks the press as handled so it does not bubble further.
            e.Handled = true;
        }
    }
}
