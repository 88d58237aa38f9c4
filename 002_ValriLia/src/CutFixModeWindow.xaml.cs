/*
 * Code-behind for a confirmation dialog that displays a locked width and height and reports the
 * user's choice through DialogResult. The constructor rounds the given pixel size into finalwidth
 * and finalheight. It then writes the info text either in pixels with a fixed resolution of 72,
 * or, when ispx is false, in millimetres converted at the supplied DPI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class CutFixModeWindow : FloatableWindow
    {
        /// <summary>
        /// These defaults are replaced in the constructor; DPI is the value pxtomm converts with.
        /// </summary>
        public double finalwidth = 10;
        public double finalheight = 10;
        public double DPI = 72;

        /// <summary>
        /// 调用时通过触发显示窗口的PopUp事件处理方法的第二个参数e的属性DialogResult的值判断对话框点击了确认还是取消链接
        /// </summary>
        public CutFixModeWindow(Size FixPXSize, double dpi,bool ispx)
        {
            InitializeComponent();
            DPI = dpi;
            finalwidth = Math.Round(FixPXSize.Width, 0);
            finalheight = Math.Round(FixPXSize.Height);
            if (ispx)
            {
                info.Text = string.Format("已锁定尺寸宽{0}像素 × 高{1}像素\r分辨率72", Math.Round(FixPXSize.Width, 0), Math.Round(FixPXSize.Height, 0));
            }
            else
            {
                // Millimetres come from GlobalConfig.PXTOMM(DPI, px), rounded to whole numbers, so
                // the same pixel size reads differently at different DPI.
                info.Text = string.Format("已锁定尺寸宽{0}毫米 × 高{1}毫米\r分辨率{2}", Math.Round(pxtomm(FixPXSize.Width),0), Math.Round(pxtomm(FixPXSize.Height),0),DPI);
            }

        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private double pxtomm(double px)
        {
            return GlobalConfig.PXTOMM(DPI, px);
        }
    }
}
