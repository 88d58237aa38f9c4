/*
 * A dialog for choosing a new image size and resolution, in pixels or millimetres, that keeps the
 * starting width-to-height ratio. The constructor fills the resolution list, selects the starting
 * DPI and fills the size fields. It then links the width and height fields so that editing one
 * recomputes the other. On OK, millimetre sizes are turned into pixels with GlobalConfig.MMTOPX at
 * the current DPI and checked against GlobalConfig.MaxPaperWidth and MaxTotalPX. If the size is
 * too large, the user is offered a lower resolution from GlobalConfig.GetMiniDPI. The caller reads
 * ReturnSize, DPI, IsFixSize and usetoall after DialogResult becomes true.
 */
namespace ValriLia
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Linq;
    public partial class ResizeWindow : FloatableWindow
    {
        /// <summary>
        /// Width divided by height of the starting image, fixed for the dialog's lifetime; with
        /// 800x600 it is 1.333, so typing a width of 400 sets the height to 300.
        /// </summary>
        private double bl;
        /// <summary>
        /// Pixel size handed back to the caller; it is set only on the OK paths that also set
        /// DialogResult to true.
        /// </summary>
        public Size ReturnSize;
        public bool IsFixSize = true;
        /// <summary>
        /// Resolution read by mmtopx and pxtomm, so every conversion uses whatever value was last
        /// stored here.
        /// </summary>
        public double DPI = 72;
        public bool usetoall = false;
        public ResizeWindow(Size imgsize, bool showall = false, double dpi = 72)
        {
            InitializeComponent();
            foreach (DpiItem d in GlobalConfig.DPIList)
            {
                DPIControl.Items.Add(d);
            }
            // SelectDPI may add dpi to GlobalConfig.DPIList and to the combo box when the list
            // lacks it.
            DPI = dpi;
            SelectDPI(dpi);
            
            PaperWidth.Value = imgsize.Width;
            PaperHeight.Value = imgsize.Height;
            // The ratio is taken before the ValueChanged handlers are attached, so filling both
            // fields above does not make them rewrite each other.
            bl = imgsize.Width / imgsize.Height;
            if (MainPage.viewModel.IseditingFolder == System.Windows.Visibility.Visible)
            {
                // Opacity 0 hides the checkbox but leaves it in the layout, unlike the Collapsed
                // state used below.
                isusedtoall.Opacity = 0;
            }
            PaperWidth.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PaperWidth_ValueChanged);
            PaperHeight.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PaperHeight_ValueChanged);
            // Any starting resolution other than 72 switches the dialog to millimetre mode.
            if (dpi != 72)
            {
                mmradio.IsChecked = true;
               
            }
            if (!showall)
            {
                isusedtoall.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


        private void DPIControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A list value of 0 opens a dialog for a custom resolution; its Closed handler passes
            // the entered number to SelectDPI.
            if ((double)DPIControl.SelectedValue == 0)
            {
                var setdouble = new SetdoubleWindow(300, 15, 72, 0, 10, "自定义分辨率对话框", "请输入分辨率值：", "像素/英寸", "1.网页72；2.印刷200-300;3.喷绘100以下\n值过高喷绘机不支持");
                setdouble.ShowDialog();
                setdouble.Closed += new EventHandler(ss_Closed);
            }
            else
            {
                DPI = (double)DPIControl.SelectedValue;
            }
        }

        /// <summary>
        /// Selecting the entered value in SelectDPI raises SelectionChanged again, which is what
        /// stores it in DPI.
        /// </summary>
        void ss_Closed(object sender, EventArgs e)
        {
            var ss = sender as SetdoubleWindow;
            var newdpi = ss.ReturnValue.Value;

            SelectDPI(newdpi);
        }

        /// <summary>
        /// Selects the entry equal to newdpi; otherwise it creates a new entry before the first
        /// larger one. For the list 72, 150, 300 and newdpi 200, the entry goes in at index 2. For
        /// newdpi 600 nothing is larger, so the entry is appended to the combo box only, not to
        /// GlobalConfig.DPIList.
        /// </summary>
        private void SelectDPI(double newdpi)
        {


            DpiItem d1 = GlobalConfig.DPIList.Where(p => p.DPI == newdpi).FirstOrDefault();
            if (d1 != null)
            {
                DPIControl.SelectedValue = d1.DPI;
                return;
            }
            else
            {
                var ll = GlobalConfig.DPIList.OrderBy(p => p.DPI);
                DpiItem d = ll.Where(p => p.DPI > newdpi).FirstOrDefault();
                if (d == null)
                {
                    DpiItem newdp = new DpiItem(newdpi, "");
                    DPIControl.Items.Add(newdp);
                    DPIControl.SelectedItem = newdp;
                    return;
                }
                else
                {
                    // The index is taken from GlobalConfig.DPIList but used for the combo box too,
                    // so both must hold their entries in the same order.
                    int i = GlobalConfig.DPIList.IndexOf(d);
                    var newdp = new DpiItem(newdpi, "");
                    GlobalConfig.DPIList.Insert(i, newdp);
                    DPIControl.Items.Insert(i, newdp);
                    DPIControl.SelectedItem = newdp;
                    return;
                }
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The unit label text decides the branch; in pixel mode the resolution is always 72.
            if (dw1.Text == "像素(px)")
            {
                this.DPI = 72;
                if (!(bool)pxradio.IsChecked)
                {

                    this.ReturnSize = new Size(mmtopx(PaperWidth.Value), mmtopx(PaperHeight.Value));
                }
                else
                {
                    this.ReturnSize = new Size(PaperWidth.Value, PaperHeight.Value);
                }

                if ((bool)isusedtoall.IsChecked)
                {
                    usetoall = true;
                }
                this.IsFixSize = (bool)isfixsize.IsChecked;
                base.DialogResult = new bool?(true);
            }
            else
            {

                // DPI is parsed from the selected list value, falling back to 72 when parsing
                // fails.
                if (!double.TryParse(DPIControl.SelectedValue.ToString(), out DPI))
                {
                    DPI = 72;
                }
                double x = GlobalConfig.MMTOPX(DPI, PaperWidth.Value);
                double y = GlobalConfig.MMTOPX(DPI, PaperHeight.Value);
                double total = x * y;
                if (x > GlobalConfig.MaxPaperWidth || y > GlobalConfig.MaxPaperWidth || total > GlobalConfig.MaxTotalPX)
                {
                    double PaperHeightMM = 1;
                    double PaperWidthMM = 1;
                    double minwidth = 1;
                   
                    
                    // Largest side length in millimetres that stays within MaxPaperWidth pixels at
                    // this DPI, truncated to a whole number.
                    minwidth = (int)GlobalConfig.PXTOMM(DPI, GlobalConfig.MaxPaperWidth);
                    int bestdpi=0;
                    if (total > GlobalConfig.MaxTotalPX)
                    {
                        // Scales both sides so their product equals MaxTotalPX while keeping the
                        // ratio x/y. For x=4000, y=2000 and MaxTotalPX=2,000,000, this gives 2000
                        // by 1000 pixels.
                        int PaperWidthPX = (int)Math.Sqrt(GlobalConfig.MaxTotalPX * x / y);
                        int PaperHeightPX = (int)Math.Sqrt(GlobalConfig.MaxTotalPX * y / x);
                        PaperWidthMM = (int)GlobalConfig.PXTOMM(DPI, PaperWidthPX);
                        PaperHeightMM = (int)GlobalConfig.PXTOMM(DPI, PaperHeightPX);

                        // The minimum resolution is worked out from the longer side and the pixel
                        // length it must fit into.
                        if (PaperWidth.Value > PaperHeight.Value)
                        {
                            bestdpi = GlobalConfig.GetMiniDPI(PaperWidth.Value, PaperWidthPX);
                            GlobalConfig.GetBestDPI(PaperWidth.Value);
                        }
                        else
                        {
                            bestdpi = GlobalConfig.GetMiniDPI(PaperHeight.Value, PaperHeightPX);
                             GlobalConfig.GetBestDPI(PaperHeight.Value);
                        }

                    }
                    else if (x > y)
                    {
                        PaperWidthMM = (int)minwidth;
                        bestdpi = GlobalConfig.GetMiniDPI(PaperWidth.Value, GlobalConfig.MaxPaperWidth);

                        PaperHeightMM = (int)(minwidth * PaperHeight.Value / PaperWidth.Value);
                        GlobalConfig.GetBestDPI(PaperWidthMM);
                    }
                    else
                    {
                        PaperHeightMM = (int)minwidth;
                        bestdpi = GlobalConfig.GetMiniDPI(PaperHeight.Value, GlobalConfig.MaxPaperWidth);

                        PaperWidthMM = (int)(minwidth * PaperWidth.Value / PaperHeight.Value);
                        GlobalConfig.GetBestDPI(PaperHeightMM);
                    }

                    // A result of 0 means no resolution fits; the message reports the largest size
                    // possible at the current DPI, and returning leaves the dialog open.
                    if (bestdpi == 0)
                    {
                        MessageBox.Show(string.Format("{0}分辨率下宽度最多{1}毫米，高度最多{2}毫米\r\n图旺旺目前无法做{3:0}毫米*{4:0}毫米的图;", DPI,  PaperWidthMM, PaperHeightMM, PaperWidth.Value, PaperHeight.Value));
                        return;
                    }

                    // On OK, DPI is replaced before mmtopx runs, so ReturnSize is computed at the
                    // new resolution; on Cancel the dialog stays open.
                    if (MessageBox.Show(string.Format("要做{3:0}毫米*{4:0}毫米的图,无法采用{0}分辨率，\r\n是否采用{5}？", DPI,  PaperWidthMM, PaperHeightMM, PaperWidth.Value, PaperHeight.Value,bestdpi), "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        DPI = bestdpi;
                        this.ReturnSize = new Size(mmtopx(PaperWidth.Value), mmtopx(PaperHeight.Value));
                        if ((bool)isusedtoall.IsChecked)
                        {
                            usetoall = true;
                        }
                        if ((bool)isfixsize.IsChecked)
                        {
                            this.IsFixSize = true;
                        }
                        else
                        {
                            this.IsFixSize = false;
                        }

                        base.DialogResult = new bool?(true);
                    }
                }
                else
                {
                    // The size is within limits; millimetres are converted at the chosen DPI,
                    // while pixel mode keeps the values and resets DPI to 72.
                    if (!(bool)pxradio.IsChecked)
                    {

                        this.ReturnSize = new Size(mmtopx(PaperWidth.Value), mmtopx(PaperHeight.Value));
                    }
                    else
                    {
                        this.DPI = 72;
                        this.ReturnSize = new Size(PaperWidth.Value, PaperHeight.Value);
                    }

                    if ((bool)isusedtoall.IsChecked)
                    {
                        usetoall = true;
                    }
                    if ((bool)isfixsize.IsChecked)
                    {
                        this.IsFixSize = true;
                    }
                    else
                    {
                        this.IsFixSize = false;
                    }
                    base.DialogResult = new bool?(true);
                }
            } 
        }

        private double pxtomm(double px)
        {
            return GlobalConfig.PXTOMM(DPI, px);
        }

        private double mmtopx(double mm)
        {
            return GlobalConfig.MMTOPX(DPI, mm);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = new bool?(false);
        }

        /// <summary>
        /// Returns while dw1 is not yet available, as happens when a radio button is checked during
        /// loading.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.dw1 == null)
            {
                return;
            }
            RadioButton s = sender as RadioButton;
            this.dw1.Text = this.dw2.Text = s.Content as string;
            // Only the width is converted; the height follows through PaperWidth_ValueChanged and
            // the fixed ratio.
            this.PaperWidth.Value = mmtopx(PaperWidth.Value);
           
            SelectDPI(72);
        }
        /// <summary>
        /// The other field's handler is detached while it is updated, so the two handlers do not
        /// call each other in a loop.
        /// </summary>
        void PaperWidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            PaperHeight.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(PaperHeight_ValueChanged);
            PaperHeight.Value = e.NewValue / bl;
            PaperHeight.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PaperHeight_ValueChanged);
        }

        void PaperHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            PaperWidth.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(PaperWidth_ValueChanged);
            PaperWidth.Value = e.NewValue * bl;
            PaperWidth.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PaperWidth_ValueChanged);
        }

        /// <summary>
        /// Converts the width from pixels to millimetres at the current DPI; the height again
        /// follows through the ratio handler.
        /// </summary>
        private void pxradio_Unchecked(object sender, RoutedEventArgs e)
        {

            if (this.dw1 == null)
            {
                return;
            }
            this.dw1.Text = this.dw2.Text = mmradio.Content as string;
            this.PaperWidth.Value = pxtomm(PaperWidth.Value);
        }

    }
}
