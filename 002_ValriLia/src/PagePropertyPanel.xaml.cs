/*
 * Keeps the print size in millimetres (PrintWidth, PrintHeight) and in pixels (PXWidth, PXHeight)
 * in step, and caps the millimetre size against a limit from GlobalConfig. Each millimetre handler
 * converts to pixels with mmtopx, and each pixel handler converts back with pxtomm, using the DPI
 * of the Paper in DataContext. Before writing to the partner control, a handler detaches the
 * partner's ValueChanged handler and reattaches it afterwards, so the write does not bounce back
 * and forth between the two controls. The remaining handlers forward to MainPage.viewModel for
 * resizing and undo merging.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class PagePropertyPanel : UserControl
    {
        public PagePropertyPanel()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        

        /// <summary>
        /// Only text that parses as a number gets feedback. Zero and values from 15 to 300 pass
        /// silently, while anything above 300 or below 15, such as 400, shows the DPI range
        /// message. The control's value is not changed here.
        /// </summary>
        private void DomainUpDown_ParseError(object sender, UpDownParseErrorEventArgs e)
        {
            Double newValue;
            if (double.TryParse(e.Text, out newValue))
            {
                if (newValue == 0)
                {

                }
                else
                {

                    var sen = sender as DomainUpDown;
                    if (newValue>300)
                    {
                        MessageBox.Show("最高只能300DPI,最低15DPI!");
                    }
                    else if (newValue<15)
                    {
                        MessageBox.Show("最高只能300DPI,最低15DPI!");
                    }
                }
              
            }   

        }

        private void PrintHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Returns early while PrintWidth is null, since the height limit depends on the
            // current width.
            if (this.PrintWidth == null) { return; }
            double value = e.NewValue;
            var item = sender as NumericUpDown;
            // The maximum height comes from GlobalConfig.DPI and the current width, while the
            // pixel conversion below uses the Paper's DPI.
            var maxmm = GlobalConfig.GetMaxMM(GlobalConfig.DPI, this.PrintWidth.Value);
            if (value > maxmm)
            {
                MessageBox.Show(string.Format("在{0}dpi和宽度{1}时，高度最大只能{2}建议降低分辨率（DPI)",
                        GlobalConfig.DPI, this.PrintWidth.Value, maxmm));
                // Both handlers are detached so that clamping the height and writing the pixel
                // height raise no nested ValueChanged. The clamp truncates, so a limit of 420.7
                // sets 420 mm while PXHeight is computed from 420.7.
                this.PXHeight.ValueChanged -= PXHeight_ValueChanged;
                this.PrintHeight.ValueChanged -= PrintHeight_ValueChanged;
                item.Value = (int) maxmm;
                this.PXHeight.Value = this.mmtopx(maxmm);
                this.PrintHeight.ValueChanged += PrintHeight_ValueChanged;
                this.PXHeight.ValueChanged += PXHeight_ValueChanged;
              
            }
            else
            {
               if(this.PXHeight==null)
               {
                   return;
               }
                this.PXHeight.ValueChanged -= PXHeight_ValueChanged;
                this.PXHeight.Value = this.mmtopx(e.NewValue);
                this.PXHeight.ValueChanged += PXHeight_ValueChanged;
                
            }  
        }

        /// <summary>
        /// Falls back to 72 DPI when DataContext is not a Paper; pxtomm below uses the same
        /// fallback.
        /// </summary>
        private double mmtopx(double mm)
        {
            double dpi = 72;
            var ppt = this.DataContext as Paper;
            if (ppt != null)
            {
                dpi = ppt.DPI;
            }

            return GlobalConfig.MMTOPX(dpi, mm);
        }
        private double pxtomm(double px)
        {
            double dpi = 72;
            var ppt = this.DataContext as Paper;
            if (ppt != null)
            {
                dpi = ppt.DPI;
            }
            return GlobalConfig.PXTOMM(dpi, px);
        }

        private void PrintWidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.PrintHeight == null) { return; }
            double value = e.NewValue;
            var item = sender as NumericUpDown;
            // Mirrors PrintHeight_ValueChanged with width and height swapped: the width limit uses
            // the current height.
            var maxmm = GlobalConfig.GetMaxMM(GlobalConfig.DPI, this.PrintHeight.Value);
            if (value > maxmm)
            {
                MessageBox.Show(string.Format("在{0}dpi和高度{1}时，宽度最大只能{2}建议降低分辨率（DPI)",
                        GlobalConfig.DPI, this.PrintHeight.Value, maxmm));
                this.PXWidth.ValueChanged -= PXWidth_ValueChanged;
                this.PrintWidth.ValueChanged -= PrintWidth_ValueChanged;
                item.Value = (int)maxmm;
                this.PXWidth.Value = this.mmtopx(maxmm);
                this.PrintWidth.ValueChanged += PrintWidth_ValueChanged;
                this.PXWidth.ValueChanged += PXWidth_ValueChanged;
            }
            else
            {

                if (this.PXWidth == null)
                {
                    return;
                }
                this.PXWidth.ValueChanged -= PXWidth_ValueChanged;
                this.PXWidth.Value = this.mmtopx(e.NewValue);
                this.PXWidth.ValueChanged += PXWidth_ValueChanged;
            }  
        }

        private void PXWidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.PrintWidth == null) { return; }
            // Detaching PrintWidth's handler keeps this write from running the width limit check
            // and writing PXWidth back.
            this.PrintWidth.ValueChanged -= PrintWidth_ValueChanged;
            this.PrintWidth.Value = this.pxtomm(e.NewValue);
            this.PrintWidth.ValueChanged += PrintWidth_ValueChanged;
        }

        private void PXHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.PrintHeight == null) { return; }
            this.PrintHeight.ValueChanged -= PrintHeight_ValueChanged;
            this.PrintHeight.Value = this.pxtomm(e.NewValue);
            this.PrintHeight.ValueChanged += PrintHeight_ValueChanged;
        }

        /// <summary>
        /// Checks the toggle button as soon as it has loaded.
        /// </summary>
        private void arraytoggleloaded(object sender, RoutedEventArgs e)
        {
            (sender as ToggleButton).IsChecked = true;
        }

        private void SetMerge(object sender, MouseEventArgs e)
        {
            // Clears the undo merge flag first, then asks the selected paper to show its effect at
            // its current width and height.
            UndoManager.isMerge = false;
            MainPage.viewModel.SelectedPaper.MakeEffectVisible(MainPage.viewModel.SelectedPaper.Width, MainPage.viewModel.SelectedPaper.Height);
        }

        private void ResizePaper(object sender, RoutedEventArgs e)
        {
            MainPage.viewModel.ResizePaper();
        }
      
    }
}
