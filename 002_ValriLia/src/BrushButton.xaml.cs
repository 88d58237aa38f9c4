/*
 * Places a brush button on its Canvas and toggles one popup shared by all instances, held in the
 * static BrushDialog. open() shows that popup, then steps the bound CustomerBrush's TypeBrush from
 * 3 down to 0 on a 20 ms timer, rebuilding the brush at each step. After the last step it closes
 * the popup and discards it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace ValriLia
{
    public partial class BrushButton : UserControl
    {
        public static BrushPopup BrushDialog;
        public BrushButton()
        {
            InitializeComponent();          
        }


        private void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point P = e.GetPosition(null);//取得相对于整个屏幕的位置值
            Point P2 = e.GetPosition(ccc);
            // P minus P2 is where ccc's origin sits in root coordinates, and the control is moved
            // there on its Canvas.
            Canvas.SetTop(this, P.Y - P2.Y);
            Canvas.SetLeft(this, P.X - P2.X);
            // Created lazily and shared through the static field, so each button reuses the same
            // popup.
            if (BrushDialog == null)
            {
                BrushDialog = new BrushPopup();
            }
            BrushDialog.Show(this);     
            e.Handled = true;
        }


        public void open()
        {
            if (BrushDialog == null)
            {
                return;
            }
            CustomerBrush currentBrush = this.DataContext as CustomerBrush;
            if (currentBrush == null)
            {
                return;
            }


            BrushDialog.Show(this);
            // Each tick applies i and then decrements it. Ticks run for 3, 2, 1 and 0, about 80 ms
            // in total. At 0 the handler unhooks itself, stops the timer and nulls BrushDialog, so
            // the next click builds a new popup.
            int i = 3;

            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(20);
            EventHandler windowcloseevent2 = null;
            windowcloseevent2 = delegate(object ticksender, EventArgs tickargs)
            {
                currentBrush.TypeBrush = (TypeBrush)i;
                currentBrush.MakeBrush();
                if (i == 0)
                {
                    timer.Tick -= windowcloseevent2;
                    timer.Stop();
                    BrushDialog.Close();
                    BrushDialog = null;
                }
                i--;
            };
            timer.Tick += windowcloseevent2;
            timer.Start();
        }
    }
}
