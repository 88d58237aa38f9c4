/*
 * A size dialog that keeps millimetre fields (PrintWidth, PrintHeight) and pixel fields (PXWidth,
 * PXHeight) in step, converting between them with GlobalConfig at GlobalConfig.DPI. Each
 * ValueChanged handler sets its partner control while that partner's handler is detached, so one
 * edit makes exactly one conversion. OK copies the pixel values into finalwidth and finalheight
 * and sets DialogResult true, and the caller reads those fields afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Quarafen.ImageEditor;

namespace ValriLia
{
    public partial class ChildWindow1 : System.Windows.Controls.FloatableWindow
    {
        public ChildWindow1()
        {
            InitializeComponent();
            // All four controls, heights and millimetre fields included, share the single cap
            // GlobalConfig.MaxPaperWidth.
            PXWidth.Maximum = GlobalConfig.MaxPaperWidth;
            PXHeight.Maximum = GlobalConfig.MaxPaperWidth;
            PrintWidth.Maximum =GlobalConfig.MaxPaperWidth;
            PrintHeight.Maximum = GlobalConfig.MaxPaperWidth;
        }
        /// <summary>
        /// These are the results the caller reads; they stay at 10 unless OK is pressed.
        /// </summary>
        public double finalwidth = 10;
        public double finalheight = 10;
        /// <summary>
        /// Expects sender to be the SetdoubleWindow that closed, and reads its spinner value as a
        /// double.
        /// </summary>
        private void ss_Closed(object sender, EventArgs e)
        {
            SetdoubleWindow selectPagesWind = sender as SetdoubleWindow;
            double returnvalue = (double)selectPagesWind.ReturnValue.Value;
           
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            var data = DataContext;
            // Only the pixel values are kept, because the millimetre fields are derived from them.
            finalwidth = PXWidth.Value;
            finalheight = PXHeight.Value;
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void PrintHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The partner control may not be assigned yet while InitializeComponent is still
            // creating the controls and firing ValueChanged.
            if (PXHeight == null) return;
            // Detaching stops PXHeight_ValueChanged from converting back and setting PrintHeight
            // again, which would loop and pile up rounding.
            PXHeight.ValueChanged -= PXHeight_ValueChanged;
            PXHeight.Value = mmtopx(e.NewValue);
            PXHeight.ValueChanged += PXHeight_ValueChanged;
        }
        double mmtopx(double mm)
        {
            return GlobalConfig.MMTOPX(GlobalConfig.DPI, mm);
        }
        double pxtomm(double px)
        {
            return GlobalConfig.PXTOMM(GlobalConfig.DPI, px);
        }
        private void PrintWidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (PXWidth == null) return;
            PXWidth.ValueChanged -= PXWidth_ValueChanged;
            PXWidth.Value = mmtopx(e.NewValue);
            PXWidth.ValueChanged += PXWidth_ValueChanged;
        }

        private void PXWidth_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (PrintWidth == null) return;
            PrintWidth.ValueChanged -= PrintWidth_ValueChanged;
            PrintWidth.Value = pxtomm(e.NewValue);
            PrintWidth.ValueChanged += PrintWidth_ValueChanged;
        }

        private void PXHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (PrintHeight == null) return;
            PrintHeight.ValueChanged -= PrintHeight_ValueChanged;
            PrintHeight.Value = pxtomm(e.NewValue);
            PrintHeight.ValueChanged += PrintHeight_ValueChanged;
        }
    }
}
