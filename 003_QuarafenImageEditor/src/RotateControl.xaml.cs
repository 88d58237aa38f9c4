/*
 * Commits the current view by rendering paper into a WriteableBitmap and passing it to the
 * PropertyBase's UpdateImage whenever its catch command fires. The command handler is attached on
 * Loaded and detached on Unloaded, so DataContext must be a PropertyBase at both times.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    public partial class RotateControl : UserControl, ICatchUserControl
    {
        public RotateControl()
        {
            // Required to initialize variables
            InitializeComponent();
            Loaded += new RoutedEventHandler(RotateControl_Loaded);
            Unloaded += new RoutedEventHandler(RotateControl_Unloaded);
        }

        void RotateControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PropertyBase pb = DataContext as PropertyBase;
            pb.CatchCommandEvent -= new EventHandler(pb_CatchCommandEvent);
        }

        void pb_CatchCommandEvent(object sender, EventArgs e)
        {
            Catch();
        }

        void RotateControl_Loaded(object sender, RoutedEventArgs e)
        {
            PropertyBase pb = DataContext as PropertyBase;
            pb.CatchCommandEvent += new EventHandler(pb_CatchCommandEvent);

        }

        public void Catch()
        {

            (this.DataContext as PropertyBase).UpdateImage(new WriteableBitmap(paper, null));
        }

        private void paper_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps r's center at paper's midpoint as paper resizes, e.g. an 800x600 size gives
            // (400, 300).
            r.CenterX = e.NewSize.Width/2;
            r.CenterY = e.NewSize.Height/2;
        }
    }
}
