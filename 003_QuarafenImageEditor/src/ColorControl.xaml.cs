/*
 * Base for colour-adjustment controls: on load it subscribes to the CatchCommandEvent of the
 * PropertyBase in DataContext, and on that event Catch renders paper into a WriteableBitmap and
 * passes it to UpdateImage. Unloading removes the subscription so a detached control no longer
 * responds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Quarafen.ImageEditor
{
    //色彩调整的控件，无论是滑块还是下拉，都继承这个控件，所以继承IcatchUserControl接口
    public partial class ColorControl : UserControl, ICatchUserControl
    {
        #region 构造
        public ColorControl()
        {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(ColorControl_Unloaded);
            this.Loaded += new RoutedEventHandler(ColorControl_Loaded);
        }
        #endregion

        #region ColorControl_Unloaded
        /// <summary>
        /// Removing a new delegate works because delegates built on the same method and target
        /// compare equal.
        /// </summary>
        void ColorControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PropertyBase pb = this.DataContext as PropertyBase;
            pb.CatchCommandEvent -= new EventHandler(pb_CatchCommandEvent);
        }
        #endregion

        #region ColorControl_Loaded
        void ColorControl_Loaded(object sender, RoutedEventArgs e)
        {
            PropertyBase pb = this.DataContext as PropertyBase;
            pb.CatchCommandEvent += new EventHandler(pb_CatchCommandEvent);
        }
        #endregion

        #region pb_CatchCommandEvent
        void pb_CatchCommandEvent(object sender, EventArgs e)
        {
            this.Catch();
        }
        #endregion

        #region 缓存
        /// <summary>
        /// Takes a snapshot of paper as it is rendered now and hands it to the PropertyBase as the
        /// new image.
        /// </summary>
        public void Catch()
        {
            PropertyBase pb = this.DataContext as PropertyBase;
            pb.UpdateImage(new WriteableBitmap(this.paper, null));
        }
        #endregion

        #region UserControl_Unloaded
        /// <summary>
        /// Does the same unsubscription as ColorControl_Unloaded for the same DataContext.
        /// </summary>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PropertyBase pb = this.DataContext as PropertyBase;
            pb.CatchCommandEvent -= new EventHandler(pb_CatchCommandEvent);
        }
        #endregion
    }
}
