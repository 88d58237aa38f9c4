/*
 * Base for effects without parameters: Catch snapshots paper into a WriteableBitmap and passes it
 * to UpdateImage on the PropertyBase in DataContext. On unload this happens only when that
 * PropertyBase has IsCatchBeforeUnload set. A virtual cursor follows the pointer while it is over
 * the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    //无参数效果的控件基类，所有必须没有参数效果的控件都继承这个控件
    public partial class EffectLessControl : UserControl,ICatchUserControl
    {
        #region EffectControl
        public EffectLessControl()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(EffectControl_Loaded);
        }
        #endregion

        #region EffectControl_Loaded
        void EffectControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region 缓存
        public void Catch()
        {
            PropertyBase pb = this.DataContext as PropertyBase;
            pb.UpdateImage(new WriteableBitmap(paper, null));
        }
        #endregion

        #region UserControl_Unloaded
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A null DataContext skips caching; otherwise the PropertyBase decides whether the
            // effect is committed on unload.
            if (this.DataContext != null && (this.DataContext as PropertyBase).IsCatchBeforeUnload)//如果是自动立刻缓存
            {
                Catch();
            }
        }
        #endregion

        #region EffectControl_CommandEvent
        void EffectControl_CommandEvent(object sender, EventArgs e)
        {
            Catch();
        }
        #endregion

        #region Border_SizeChanged
        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Moves eee back by half of the new height on the left and half of the new width on
            // the top.
            Canvas.SetLeft(eee, -e.NewSize.Height / 2);
            Canvas.SetTop(eee, -e.NewSize.Width / 2);
        }
        #endregion

        #region OnMouseMove
        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            virtualcursor.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Places virtualcursor at the pointer position relative to this control.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs args)
        {
             Point pos = args.GetPosition(this);
             Canvas.SetLeft(virtualcursor, pos.X);
             Canvas.SetTop(virtualcursor, pos.Y);
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            virtualcursor.Visibility = Visibility.Collapsed;
        }
        #endregion
    }
}
