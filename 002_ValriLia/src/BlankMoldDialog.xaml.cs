/*
 * Lets the user set the size and DPI of a blank canvas in millimetres or pixels, optionally
 * prefilled from a MoldType. Both constructors fill the DPI list from GlobalConfig and cap both
 * size inputs at MaxPaperWidth. In millimetre mode, OK converts the size to pixels at the chosen
 * DPI and refuses to close if a side or the total pixel count is over the GlobalConfig limits,
 * reporting the largest size allowed and suggested DPIs. Pixel mode is accepted as entered.
 * Switching the unit radio converts both values between units.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace ValriLia
{
	public partial class BlankMoldDialog : FloatableWindow
    {
        public BlankMoldDialog()
        {
            InitializeComponent();
            foreach (var d in GlobalConfig.DPIList)
            {
                DPIControl.Items.Add(d);
            }
            PaperWidth.Maximum = GlobalConfig.MaxPaperWidth;
            PaperHeight.Maximum = GlobalConfig.MaxPaperWidth;
            // Picks the 72-DPI entry as the default; FirstOrDefault leaves the selection null if
            // the list has no such entry.
            DPIControl.SelectedItem = GlobalConfig.DPIList.Where(p => p.DPI == 72).FirstOrDefault();
        }


        public BlankMoldDialog(MoldType mt)
        {
            InitializeComponent();
            MoldTitle.Text = mt.Title;
            foreach (var d in GlobalConfig.DPIList)
            {
                DPIControl.Items.Add(d);
            }
            PaperWidth.Maximum = GlobalConfig.MaxPaperWidth;
            PaperHeight.Maximum = GlobalConfig.MaxPaperWidth;
            // mt.DPI must match an entry in DPIList, because First throws when nothing matches.
            DPIControl.SelectedItem = GlobalConfig.DPIList.First(p => p.DPI == mt.DPI);
            // The unit is set before the sizes, so any conversion RadioButton_Checked does here
            // acts on the earlier values, and the mold's own sizes written below stand as given.
            if (mt.DW == "毫米")
            {
                mmradio.IsChecked = true;
            }
            else
            {
                pxradio.IsChecked = true;
            }
            PaperWidth.Value = mt.PaperWidth1;
            PaperHeight.Value = mt.PaperHeight1;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Pixel sizes are accepted as entered; only millimetre input is checked against the
            // pixel limits.
            if (dw1.Text == "像素(px)")
            {
                this.DialogResult = true;
                return;
            }
            double C = (double)DPIControl.SelectedValue;
            double W = GlobalConfig.MMTOPX(C, PaperWidth.Value);
            double H = GlobalConfig.MMTOPX(C, PaperHeight.Value);
            double T = W * H;
            // Rejects the size if either side exceeds MaxPaperWidth pixels or the area exceeds
            // MaxTotalPX, even when both sides fit.
            if (W > GlobalConfig.MaxPaperWidth || H > GlobalConfig.MaxPaperWidth || T > GlobalConfig.MaxTotalPX)
            {
                double MH=1,MW=1,MAXMM=1;
                // The longest side allowed at this DPI, in millimetres and truncated to a whole
                // number.
                MAXMM = (int)GlobalConfig.PXTOMM(C, GlobalConfig.MaxPaperWidth);
                int mdpi = 0,bdpi=0;
                if (T > GlobalConfig.MaxTotalPX)//如果面积太大，就缩小
                {
                    
                    // Shrinks both sides to about MaxTotalPX pixels while keeping the aspect
                    // ratio. For example, with a limit of 4,000,000 and 4000×2000 px, this gives
                    // sqrt(8,000,000)=2828 and sqrt(2,000,000)=1414, which is 2:1 and about
                    // 4,000,000 px.
                    int tempW = (int)Math.Sqrt(GlobalConfig.MaxTotalPX * W / H);
                    int tempH = (int)Math.Sqrt(GlobalConfig.MaxTotalPX * H / W);
                    MW   =   (int)GlobalConfig.PXTOMM(C, tempW);
                    MH = (int)GlobalConfig.PXTOMM(C, tempH);
                    // DPI suggestions are based on the longer of the two entered sides.
                    if (PaperWidth.Value > PaperHeight.Value)
                    {
                        mdpi = GlobalConfig.GetMiniDPI(PaperWidth.Value, tempW);//用户输入值对应dpi值
                        bdpi = GlobalConfig.GetBestDPI(PaperWidth.Value);//像素宽度对应dpi值
                    }
                    else
                    {
                        mdpi = GlobalConfig.GetMiniDPI(PaperHeight.Value, tempH);//用户输入值对应dpi值
                        bdpi = GlobalConfig.GetBestDPI(PaperHeight.Value);//像素宽度对应dpi值
                    }
                }
                else//宽度或者长度超长了
                {
                    // Pins the longer side to MAXMM and scales the other by the entered ratio. For
                    // example, MAXMM 500 and 1000×400 mm gives 500×200.
                    if (W > H)
                    {
                        MW = (int)MAXMM;
                        mdpi = GlobalConfig.GetMiniDPI(PaperWidth.Value, GlobalConfig.MaxPaperWidth);
                        MH = (int)(MAXMM * PaperHeight.Value / PaperWidth.Value);
                        bdpi = GlobalConfig.GetBestDPI(MW);
                    }
                    else
                    {
                        MH = (int)MAXMM;
                        mdpi = GlobalConfig.GetMiniDPI(PaperHeight.Value, GlobalConfig.MaxPaperWidth);
                        MW = (int)(MAXMM * PaperWidth.Value / PaperHeight.Value);
                        bdpi = GlobalConfig.GetBestDPI(MH);
                    }
                }
                // When GetMiniDPI returns 0, the message gives no DPI advice.
                if (mdpi == 0)
                {
                    MessageBox.Show(string.Format("{0}分辨率下宽度最多{1}毫米，高度最多{2}毫米\r\n图旺旺目前无法做{3:0}毫米*{4:0}毫米的图;", C, MW, MH, PaperWidth.Value, PaperHeight.Value));

                }
                else
                {
                    MessageBox.Show(string.Format("{0}分辨率下宽度最多{1}毫米，高度最多{2}毫米\r\n如果您要做{3:0}毫米*{4:0}毫米的图,\r\n建议降低分辨率到{5}以下,推荐分辨率{6};", C, MW, MH, PaperWidth.Value, PaperHeight.Value,mdpi,bdpi));
                }
                // Returning without setting DialogResult keeps the dialog open so the user can
                // change the values.
                return;

            }

            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Guards against the handler running before the dw1 field is assigned.
            if (dw1 == null)
            {
                return;
            }
            RadioButton rb = sender as RadioButton;
            // Both unit labels take the radio's Tag, and OKButton_Click reads dw1 to choose its
            // mode.
            dw1.Text = dw2.Text = rb.Tag as string;
            // The DPI is read before the pixel branch resets the selection to 72, so the
            // conversion uses the DPI the user had chosen.
            double C = double.Parse(DPIControl.SelectedValue.ToString());
            if (rb == pxradio)
            {
                PaperWidth.Value = GlobalConfig.MMTOPX(C, PaperWidth.Value);
                PaperHeight.Value = GlobalConfig.MMTOPX(C, PaperHeight.Value);
                DPIControl.SelectedItem = GlobalConfig.DPIList.Where(p => p.DPI == 72).FirstOrDefault();
                DPIControl.IsEnabled = false;
            }
            else
            {
                PaperWidth.Value = GlobalConfig.PXTOMM(C, PaperWidth.Value);
                PaperHeight.Value = GlobalConfig.PXTOMM(C, PaperHeight.Value);
                DPIControl.IsEnabled = true;
            }
        }

        private void PaperHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

    }
}
