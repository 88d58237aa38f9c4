/*
 * Shows a virtual cursor that follows the pointer while it is over the control. On each
 * CatchCommandEvent from the PropertyBase in DataContext, it renders paper into a WriteableBitmap
 * and hands it back through UpdateImage. The subscription is added on Loaded and removed on
 * Unloaded, so DataContext must be a PropertyBase at both moments, or the cast yields null and the
 * handler throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Quarafen.ImageEditor
{
    public partial class EraserControl : UserControl, ICatchUserControl
    {
        public EraserControl()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(EraserControl_Loaded);
            Unloaded += new RoutedEventHandler(EraserControl_Unloaded);
        }

        void EraserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            var pb = DataContext as PropertyBase;
            // Removing a newly created delegate works because delegates compare equal when they
            // wrap the same method on the same instance.
            pb.CatchCommandEvent -= new EventHandler(pb_CatchCommandEvent);
        }

        void EraserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var pb = DataContext as PropertyBase;
            pb.CatchCommandEvent += new EventHandler(pb_CatchCommandEvent);

        }
        /// <summary>
        /// Renders paper with no transform at its current layout size; any exception reaches
        /// pb_CatchCommandEvent, which turns it into a message box.
        /// </summary>
        public void Catch()
        {  
            (DataContext as PropertyBase).UpdateImage(new System.Windows.Media.Imaging.WriteableBitmap(paper, null));
        }

        void pb_CatchCommandEvent(object sender, EventArgs e)
        {
            try
            {
                Catch();
            }
            catch (OutOfMemoryException)
            {
                MessageBox.Show("生成图片内存不足,请保存快照后重启软件再试下，客服QQ：12345678");
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("生成图片失败,请保存快照后重启软件再试下，客服QQ：12345678，错误内容{0}", ex.Message));
            }
        }
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            virtualcursor.Visibility = Visibility.Visible;
        }

        protected override void OnMouseMove(MouseEventArgs args)
        {
            Point p = args.GetPosition(this);
            Canvas.SetLeft(virtualcursor, p.X);
            Canvas.SetTop(virtualcursor, p.Y);
        }
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            virtualcursor.Visibility = Visibility.Collapsed;
        }
    }
}
