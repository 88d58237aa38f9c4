/*
 * Print preview window whose pages are the children of a StackPanel inside the layout element,
 * scrolled by Sv. An attached property bound to Sv's vertical offset turns each scroll into a
 * VerticalScrollChanged event, which updates the report's current page. Typing in the page box
 * scrolls to that page. The window also offers print, zoom, fit-to-paper and page setup. Page
 * setup converts margins from 96-per-inch pixels to the dialog's unit and back, then
 * re-initializes the report and rebuilds the pages.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ValriLia
{
    public partial class PrintPreview : ChildWindow
    {
        public Report Report
        {
            get;
            set;
        }
        private bool isJump = false;
        public event EventHandler VerticalScrollChanged;
        public PrintPreview(PrinterViewModel pvm)
        {
            InitializeComponent();
            // The attached property's change callback is the only hook that notices scrolling,
            // because it is bound to Sv.VerticalOffset.
            this.SetBinding(DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), GetType(), new PropertyMetadata(OnVerticalOffsetChanged)), new Binding("VerticalOffset") { Source = Sv });
            VerticalScrollChanged += PrintPreview_VerticalScrollChanged;
            txtPageNo.GotFocus += new RoutedEventHandler(txtPageNo_GotFocus);
            layout.Loaded += new RoutedEventHandler(layout_Loaded);
            // The viewer fills the host content, divided by the system scale, less 80 in width and
            // 120 in height.
            Sv.Width = (Application.Current.Host.Content.ActualWidth / GlobalConfig.SystemScale) - 80;
            Sv.Height = (Application.Current.Host.Content.ActualHeight / GlobalConfig.SystemScale) - 120;
            ToolPanel.DataContext = pvm;
        }

        private void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (VerticalScrollChanged != null)
                VerticalScrollChanged(this, EventArgs.Empty);
        }

        protected override void OnOpened()
        {
            // Removing the handler before adding it keeps a second open from attaching it twice.
            if (Report.AutoResziePreview)
            {
                FrameworkElement root = (Application.Current.RootVisual as FrameworkElement);
                if (root != null)
                {
                    root.SizeChanged -= Report_SizeChanged;
                    root.SizeChanged += Report_SizeChanged;
                }
            }
            base.OnOpened();
        }

        private void Report_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Deferred so the host's ActualWidth and ActualHeight are final when read; like the
            // constructor this divides by the system scale.
            Dispatcher.BeginInvoke(() =>
                {
                    Sv.Width = (Application.Current.Host.Content.ActualWidth / GlobalConfig.SystemScale) - 80;
                    Sv.Height = (Application.Current.Host.Content.ActualHeight / GlobalConfig.SystemScale) - 120;
                });
        }

        private void layout_Loaded(object sender, RoutedEventArgs e)
        {
            // Pins the viewer to its measured size as explicit Width and Height.
            Sv.Width = Sv.ActualWidth;
            Sv.Height = Sv.ActualHeight;
        }

        #region 分页显示输出
        private void txtPageNo_GotFocus(object sender, RoutedEventArgs e)
        {
            // Text changes only scroll after the box has had focus, so edits made before it is
            // focused do not jump.
            isJump = true;
        }

        private void PrintPreview_VerticalScrollChanged(object sender, EventArgs e)
        {
            // Page equals floor(offset / page height) + 1. With a height of 1122 and an offset of
            // 2500, that is floor(2.23) + 1 = 3. The index is written only when it is in range and
            // differs from the current one.
            int pageCurrent = (int)Math.Floor((Sv.VerticalOffset) / Report.DefaultPageSize.Height) + 1;
            if (pageCurrent > 0 && pageCurrent <= Report.TotalPageCount)
            {
                if (pageCurrent != Report.CurrentPageIndex)
                    Report.CurrentPageIndex = pageCurrent;
            }
        }
        #endregion 分页显示输出
        #region 输出
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion 输出
        #region 分页控制
        private void txtPageNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            int pageNo = 0;
            // A successful jump clears isJump, so another jump needs the box to be focused again.
            if (int.TryParse(txtPageNo.Text, out pageNo) && isJump)
            {
                if (pageNo > (layout.Content as StackPanel).Children.Count())
                {
                    // Setting Text raises TextChanged again while isJump is still true, and that
                    // second pass scrolls to the last page.
                    txtPageNo.Text = (layout.Content as StackPanel).Children.Count().ToString();
                    return;
                }
                else if (pageNo < 1)
                {
                    pageNo = 1;
                    txtPageNo.Text = "1";
                }
                var panel = ((layout.Content as StackPanel).Children[pageNo - 1]) as FrameworkElement;
                // The layout slot's top is the page's offset within the stack, and it is used as
                // the scroll target.
                Rect rect = LayoutInformation.GetLayoutSlot(panel);
                Sv.ScrollToVerticalOffset(rect.Top);
                isJump = false;
            }
        }

        private void print_Click(object sender, RoutedEventArgs e)
        {
            Report.Busy = true;
            // The page count is kept across printing and written back afterwards.
            int pagecount = Report.TotalPageCount;
            Report.PrintForceVector(false);
            Report.TotalPageCount = pagecount;
            Report.Busy = false;
        }

        private void Setup_Click(object sender, RoutedEventArgs e)
        {
            PageSetUp psu = new PageSetUp();
            psu.Closed += new EventHandler(psu_Closed);
            // Pixels become the spinner unit through px / 96 × inchtomm, so 96 px becomes exactly
            // GlobalConfig.inchtomm.
            psu.PageMargin = new Thickness(Report.Margin.Left / 96.0 * GlobalConfig.inchtomm, Report.Margin.Top / 96.0 * GlobalConfig.inchtomm, Report.Margin.Right / 96.0 * GlobalConfig.inchtomm, Report.Margin.Bottom / 96.0 * GlobalConfig.inchtomm);
            psu.PageSize = Report.DefaultPageSize;
            // Setting PageSize above raised the flag, so it is cleared here to measure only what
            // happens in the dialog.
            psu.PropertyChanged = false;
            psu.Show();
        }

        private void psu_Closed(object sender, EventArgs e)
        {
            var psu = sender as PageSetUp;
            psu.Closed -= psu_Closed;
            // Nothing is applied unless the dialog closed with OK and the flag is set.
            if (psu.DialogResult == true && psu.PropertyChanged)
            {
                if (Application.Current.HasElevatedPermissions)
                {
                    PrinterApi api = new PrinterApi();
                    api.SetDefaultPrinterSettings(new PrinterSettings()
                    {
                        Orientation = (psu.IsVertical ? PrintOrientation.Portrait : PrintOrientation.Landscape),
                        PaperSize = PageSizes.ToPaperSize(psu.PrintPageSize)
                    });
                }
                // This is the inverse of the conversion in Setup_Click, turning spinner units back
                // to pixels. InitPrint then runs with the new margins and size before the pages
                // are rebuilt.
                Report.Margin = new Thickness(psu.PageMargin.Left / GlobalConfig.inchtomm * 96, psu.PageMargin.Top / GlobalConfig.inchtomm * 96, psu.PageMargin.Right / GlobalConfig.inchtomm * 96, psu.PageMargin.Bottom / GlobalConfig.inchtomm * 96);
                Report.DefaultPageSize = psu.PageSize;
                Report.InitPrint();
                layout.Content = Report.GetResizedPages();
            }
        }
        #endregion 页面设置
        #region 缩放
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (slider != null)
            {
                // The slider is a percentage, so 150 gives a uniform scale of 1.5. The transform
                // is then re-applied to the layout.
                scaleTransform.ScaleX = slider.Value / 100;
                scaleTransform.ScaleY = scaleTransform.ScaleX;
                layout.ApplyLayoutTransform();
            }
        }

        private void FittoPaperButton_Click(object sender, RoutedEventArgs e)
        {
            Size printablearea = Report.DefaultPageSize;
            // The printable area is the page minus its margins. A 793×1122 page with 50 on every
            // side gives 693×1022.
            Size size = new Size(printablearea.Width - Report.Margin.Left - Report.Margin.Right, Report.DefaultPageSize.Height - Report.Margin.Top - Report.Margin.Bottom);
            (((sender as Button).DataContext) as PrinterViewModel).FitToPaper(size);
        }
        #endregion 缩放
    }
}
