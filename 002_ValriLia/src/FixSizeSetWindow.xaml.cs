/*
 * Dialog that collects a paper size in pixels or millimetres plus a DPI, and on OK turns it into a
 * pixel Size in ReturnSize with the chosen DPI in DPI. The DPI combo box mirrors
 * GlobalConfig.DPIList, and SelectDPI keeps both in the same order when it inserts a new value.
 * The radio handlers convert the width and height fields between units through mmtopx and pxtomm,
 * which both read the DPI field, so that field must be set before each conversion. In millimetre
 * mode OK refuses sizes whose pixel sides or area exceed the GlobalConfig limits, and shows
 * suggested DPIs instead of closing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace ValriLia
{
    public partial class FixSizeSetWindow : FloatableWindow
    {
        /// <summary>
        /// Result of the dialog in pixels; assigned only by OKButton_Click, just before
        /// DialogResult becomes true.
        /// </summary>
        public Size ReturnSize;
        /// <summary>
        /// Conversion DPI read by mmtopx and pxtomm; an OK in pixel mode resets it to 72.
        /// </summary>
        public double DPI = 72.0;
        public bool usetoall=false;
        public FixSizeSetWindow(Size imgsize, double dpi = 72.0)
        {
            InitializeComponent();
            foreach (var item in GlobalConfig.DPIList)
                DPIControl.Items.Add(item);

            // DPI and the list selection are set before the size is written, so a unit switch
            // caused by checking mmradio converts with the passed dpi either way.
            DPI = dpi;
            SelectDPI(dpi);
            PaperWidth.Value = imgsize.Width;
            PaperHeight.Value = imgsize.Height;
            if (dpi != 72.0)
            {
                mmradio.IsChecked = true;
            }


        }
        private void DPIControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((double)DPIControl.SelectedValue == 0)//如果选择自定义分辨率
            {
                SetdoubleWindow sw = new SetdoubleWindow(300, 15, 72, 0, 10, "自定义分辨率对话框", "请输入分辨率值：", "像素/英寸", "1.网页72；2.印刷200-300;3.喷绘100以下\n值过高喷绘机不支持");
                sw.ShowDialog();
                sw.Closed += new System.EventHandler(ss_Closed);
            }
        }
        void ss_Closed(object sender, System.EventArgs e)
        {
            SetdoubleWindow sw = sender as SetdoubleWindow;
            double customdpi = sw.ReturnValue.Value;
            SelectDPI(customdpi);
        }
        private void SelectDPI(double newdpi)//选中一个已存的DPI或更新列表
        {
            // An exact match only selects the existing entry and changes neither list.
            var find = GlobalConfig.DPIList.Where(p => p.DPI == newdpi).FirstOrDefault();
            if (find != null)
            {
                DPIControl.SelectedValue = find.DPI;
                return;//如果找到，则返回
            }
            // Otherwise the new value goes before the smallest stored DPI above it: with 72, 150
            // and 300 stored, 200 finds 300 at index 2 and is inserted there in both
            // GlobalConfig.DPIList and the combo items, which works only while the two share one
            // order.
            var finrindexv = GlobalConfig.DPIList.OrderBy(p => p.DPI).Where(p => p.DPI > newdpi).FirstOrDefault();
            // A value above every stored DPI is appended to the combo items alone, leaving
            // GlobalConfig.DPIList as it was.
            if (finrindexv == null)//如果比这数都大
            {
                var item = new DpiItem(newdpi, "");
                DPIControl.Items.Add(item);
                DPIControl.SelectedItem = item;
                return;
            }
            int ibody = GlobalConfig.DPIList.IndexOf(finrindexv);
            var set = new DpiItem(newdpi, "");
            GlobalConfig.DPIList.Insert(ibody, set);
            DPIControl.Items.Insert(ibody, set);
            DPIControl.SelectedItem = set;
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // In pixel mode the size is returned without the limit check below, and DPI is
            // reported as 72.
            if (dw1.Text == "像素(px)")//指输入的单位为 px
            {
                if (!(bool)pxradio.IsChecked)//如果dpi不是72，则需转换
                {
                    ReturnSize = new Size(mmtopx(PaperWidth.Value), mmtopx(PaperHeight.Value));
                }
                else
                {
                    ReturnSize = new Size(PaperWidth.Value, PaperHeight.Value);
                }
                this.DPI = 72;
                DialogResult = true;
                return;
            }
            // A selection that does not parse as a number falls back to 72.
            if (!double.TryParse(DPIControl.SelectedValue.ToString(), out DPI))
            {
                this.DPI = 72;
            }
            Size pixelsize = new Size(GlobalConfig.MMTOPX(this.DPI, this.PaperWidth.Value), GlobalConfig.MMTOPX(this.DPI, this.PaperHeight.Value));

            double totalpx = pixelsize.Width * pixelsize.Height;

            // Both sides are compared with MaxPaperWidth, and the area with MaxTotalPX.
            if (pixelsize.Width > GlobalConfig.MaxPaperWidth || pixelsize.Height > GlobalConfig.MaxPaperWidth || totalpx > GlobalConfig.MaxTotalPX)
            {
                double mm = GlobalConfig.PXTOMM(this.DPI, GlobalConfig.MaxPaperWidth);
                int bestdpi = 0; int minidpi = 0;
                if (totalpx > GlobalConfig.MaxTotalPX)
                {
                    // best and mini are the width and height that keep the aspect ratio at the
                    // area limit: with a limit of 100 and a 4:1 image, best is sqrt(400) = 20 and
                    // mini is sqrt(25) = 5, and 20 × 5 = 100.
                    int best = (int)Math.Sqrt((GlobalConfig.MaxTotalPX * pixelsize.Width / pixelsize.Height));
                    int mini = (int)Math.Sqrt((GlobalConfig.MaxTotalPX * pixelsize.Height / pixelsize.Width));
                    if (this.PaperWidth.Value > this.PaperHeight.Value)
                    {
                        minidpi = GlobalConfig.GetMiniDPI(this.PaperWidth.Value, best);
                        bestdpi = GlobalConfig.GetBestDPI(this.PaperWidth.Value);
                    }
                    else
                    {
                        minidpi = GlobalConfig.GetMiniDPI(this.PaperHeight.Value, mini);
                        bestdpi = GlobalConfig.GetBestDPI(this.PaperHeight.Value);
                    }
                }
                else if (pixelsize.Width > pixelsize.Height)
                {
                    minidpi = GlobalConfig.GetMiniDPI(this.PaperWidth.Value, GlobalConfig.MaxPaperWidth);
                    bestdpi = GlobalConfig.GetBestDPI(this.PaperWidth.Value);
                }
                else
                {
                    minidpi = GlobalConfig.GetMiniDPI(this.PaperHeight.Value, GlobalConfig.MaxPaperWidth);
                    bestdpi = GlobalConfig.GetBestDPI(this.PaperHeight.Value);
                }
                // Both messages return without setting DialogResult, so the dialog stays open for
                // the values to be changed.
                if (minidpi == 0)//如果无法通过更改分辨率来解决
                {
                    MessageBox.Show(string.Format("图旺旺目前无法做{0:0}毫米*{1:0}毫米的图;", this.PaperWidth.Value, this.PaperHeight.Value));
                    return;
                }
                else
                {
                    MessageBox.Show(string.Format("如果您要做{0:0}毫米*{1:0}毫米的图;\r\n建议降低分辨率到{2}以下,推荐分辨率{3};", this.PaperWidth.Value, this.PaperHeight.Value, minidpi, bestdpi));
                    return;
                }
            }

            // Reached only once the limits pass; DPI now holds the parsed selection, so mmtopx
            // converts with it.
            if (!(bool)pxradio.IsChecked)//如果dpi不是72，则需转换
            {
                ReturnSize = new Size(mmtopx(PaperWidth.Value), mmtopx(PaperHeight.Value));
            }
            else
            {
                ReturnSize = new Size(PaperWidth.Value, PaperHeight.Value);
            }
            DialogResult = true;
        }
        private double pxtomm(double px)
        {
            return GlobalConfig.PXTOMM(this.DPI, px);
        }
        /// <summary>
        /// Both helpers read the DPI field at call time, so their result follows the last
        /// assignment to that field, not the current list selection.
        /// </summary>
        private double mmtopx(double mm)
        {
            return GlobalConfig.MMTOPX(this.DPI, mm);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Switching to pixels converts the current millimetre values at the DPI selected in the
        /// list, then resets the DPI to 72.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still loading the markup, before dw1
            // is assigned; this guard skips that call.
            if (dw1 == null)
                return;
            var button = sender as RadioButton;
            double selecteddpi;
            // Only a positive parsed selection replaces DPI, so a null or zero entry keeps the
            // previous value.
            if (DPIControl.SelectedValue != null && double.TryParse(DPIControl.SelectedValue.ToString(), out selecteddpi) && selecteddpi > 0)
                this.DPI = selecteddpi;

            dw1.Text = dw2.Text = button.Content as string;
            PaperWidth.Value = mmtopx(PaperWidth.Value);
            PaperHeight.Value = mmtopx(PaperHeight.Value);
            // After conversion the fields hold pixels, so DPI drops to 72 and SelectDPI selects or
            // adds a 72 entry.
            this.DPI = 72;
            SelectDPI(DPI);
        }

        private void pxradio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (dw1 == null)
                return;

            dw1.Text = dw2.Text = mmradio.Content as string;
            // Converts with the DPI field as it stands; selecting a list entry alone does not
            // change that field.
            PaperWidth.Value = pxtomm(PaperWidth.Value);
            PaperHeight.Value = pxtomm(PaperHeight.Value);
        }
    }
}
