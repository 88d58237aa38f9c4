/*
 * Lets the user pick a mold type from a category list or define a custom blank size, and returns
 * the choice through public fields that the caller reads after the dialog closes. Choosing a
 * category fills the type list. A type that is not resettable is returned at once. A resettable
 * type, or the custom button, opens a BlankMoldDialog, and its Closed handler builds a new
 * MoldType from that dialog's inputs. DialogResult true means mt holds the result, while false
 * with isopenmoldfiles or isopenpsdfiles set asks the caller to open files instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValriLia {
    public partial class BlankTypesDialog : FloatableWindow {
        public MoldType mt;

        public bool isopenmoldfiles;

        public bool isopenpsdfiles;

        public BlankTypesDialog() {
            InitializeComponent();

            List<MoldClass> mold = CreateNewData.MoldClasses();
            this.moldclass.ItemsSource = mold;
            // Selecting the first category raises moldclass_SelectionChanged, which fills the type
            // list before the user does anything.
            this.moldclass.SelectedIndex = 0;
        }

        private void moldclass_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Reads only the first added item and shows that category's types.
            this.moldlist.ItemsSource = (e.AddedItems[0] as MoldClass).MoldTypes;
        }

        private void moldlist_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ListBox lbx = sender as ListBox;
            // This local shadows the field, and the field is set explicitly through this.mt below.
            MoldType mt = lbx.SelectedItem as MoldType;
            // A null item arrives when the selection is cleared at the end of this handler, which
            // raises this handler again.
            if (mt == null)
                return;
            if (mt.IsResetable) {
                BlankMoldDialog bmd = new BlankMoldDialog(mt);
                bmd.ShowDialog();
                bmd.Closed += new EventHandler(bmd_Closed);
            }
            else {
                this.mt = mt;
                this.DialogResult = true;
            }
            // Clearing the selection lets the same type be picked again later.
            lbx.SelectedIndex = -1;
        }

        void bmd_Closed(object sender, EventArgs e) {
            BlankMoldDialog bmd = sender as BlankMoldDialog;
            bmd.Closed -= new EventHandler(bmd_Closed);
            // Only a confirmed BlankMoldDialog builds a type, and any other result leaves this
            // dialog open.
            if (bmd.DialogResult.GetValueOrDefault() && bmd.DialogResult.HasValue) {
                mt = new MoldType();
                mt.Title = bmd.MoldTitle.Text.Trim();
                mt.Width = (double)bmd.PaperWidth.Value;
                mt.Height = (double)bmd.PaperHeight.Value;
                if (bmd.mmradio.IsChecked.GetValueOrDefault() && bmd.mmradio.IsChecked.HasValue) {
                    // Millimetre mode takes its DPI from the text of the selected DPIControl
                    // value.
                    int laydpi = int.Parse(bmd.DPIControl.SelectedValue.ToString());
                    // When either paper dimension exceeds 10000, the DPI is capped instead of
                    // taken as chosen.
                    if (mt.PaperHeight > 10000 || mt.PaperWidth > 10000) {
                        // The smaller of the two per-side limits from GlobalConfig governs.
                        double maxdpi = Math.Min(GlobalConfig.MaxDPI(mt.Width), GlobalConfig.MaxDPI(mt.Height));
                        // Picks the highest listed DPI that does not exceed that limit.
                        DpiItem di = (from p in GlobalConfig.DPIList orderby p.DPI descending select p).Where((p) => p.DPI <= maxdpi).FirstOrDefault();
                        if (di != null) {
                            // For example, if the best allowed entry is 150 and the user chose
                            // 300, the message shows the size in metres (Width / 1000, so 2000
                            // becomes 2) and the DPI drops to 150.
                            if (di.DPI >= laydpi)
                                mt.DPI = laydpi;
                            else {
                                MessageBox.Show(string.Format("自定义的尺寸为{0}米*{1}米，最高分辨率只能是{2}", mt.Width / 1000, mt.Height / 1000, di.DPI));
                                mt.DPI = (int)di.DPI;
                            }

                        }
                        else {
                            // When no listed DPI fits, OK proceeds with a DPI of 15, and Cancel
                            // returns without setting DialogResult, so this dialog stays open.
                            if (MessageBox.Show(string.Format("自定义的尺寸为{0}米*{1}米太大了，可能导致导出失败！", mt.Width / 1000, mt.Height / 1000), "请确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK) {
                                mt.DPI = 15;
                            }
                            else {
                                return;
                            }

                        }
                    }
                    else
                        mt.DPI = laydpi;
                    mt.DW = "毫米";
                }
                else {
                    // Pixel sizes always use a fixed DPI of 72.
                    mt.DW = "像素";
                    mt.DPI = 72;
                }
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Hover highlight is black, and leaving the grid restores the dark grey of 51,51,51.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e) {
            (sender as Grid).Background = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e) {
            (sender as Grid).Background = new SolidColorBrush(Color.FromArgb(255, 51, 51, 51));
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // A custom size starts from an empty MoldType and goes through the same bmd_Closed
            // path as a resettable type.
            BlankMoldDialog bmd = new BlankMoldDialog(new MoldType());
            bmd.ShowDialog();
            bmd.Closed += new EventHandler(bmd_Closed);
        }

        private void Button1_Click(object sender, RoutedEventArgs e) {
            // Closes with false, and the flag tells the caller to open mold files instead.
            this.isopenmoldfiles = true;
            this.DialogResult = false;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            this.isopenpsdfiles = true;
            this.DialogResult = false;
        }
    }
}
