/*
 * On left click, moves this control's canvas position to match the screen position of its inner
 * element ccc, then toggles one fill-color popup that is created once and shared by every
 * FillColorButton.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriLia
{
    public partial class FillColorButton : UserControl
    {
        static FillColorPopup ColorDialog;
        public FillColorButton()
        {
            InitializeComponent();
        }
       
        private void Button_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // GetPosition(null) gives the click point relative to the root and GetPosition(ccc)
            // gives it relative to ccc, so p1 minus p2 is ccc's top-left corner in root
            // coordinates.
            Point p1 = e.GetPosition(null);
            Point p2 = e.GetPosition(this.ccc);
            Canvas.SetTop(this, p1.Y - p2.Y);
            Canvas.SetLeft(this, p1.X - p2.X);

            // The popup field is static, so it is created on the first click only.
            if (ColorDialog == null)
                ColorDialog = new FillColorPopup();
            ColorDialog.Show(this);
            e.Handled = true;
        }


    }
}
