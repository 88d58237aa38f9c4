/*
 * Moves virtualcursor to follow the pointer within this control: it becomes visible on mouse
 * enter, is placed at the pointer position relative to this control on every move, and collapses
 * on leave. Border_SizeChanged shifts eee left by half the new height and up by half the new
 * width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Quarafen.ImageEditor
{
    public partial class EffectControl : UserControl, ICatchUserControl
    {
        public EffectControl()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(EffectControl_Loaded);
        }

        void EffectControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Empty here; it exists to satisfy ICatchUserControl.
        /// </summary>
        public void Catch()
        {
        }

        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Canvas.SetLeft(this.eee, -e.NewSize.Height / 2);
            Canvas.SetTop(this.eee, -e.NewSize.Width / 2);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            this.virtualcursor.Visibility = Visibility.Visible;
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs args)
        {
            Point p = args.GetPosition(this);
            Canvas.SetLeft(this.virtualcursor, p.X);
            Canvas.SetTop(this.virtualcursor, p.Y);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            this.virtualcursor.Visibility = Visibility.Collapsed;
        }
    }
}
