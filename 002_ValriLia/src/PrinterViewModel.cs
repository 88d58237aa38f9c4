using System.Windows;

namespace ValriLia
{
    /// <summary>
    /// The print preview's state: the page picked in the preview (SelectedContainer, bound two
    /// ways to the preview's adorner), which FitToPaper scales to the printable area.
    /// </summary>
    public class PrinterViewModel : BaseViewModel
    {
        PaperContainer selectedContainer;

        public PaperContainer SelectedContainer
        {
            get
            {
                return selectedContainer;
            }
            set
            {
                if (selectedContainer != value)
                {
                    selectedContainer = value;
                    RaisePropertyChanged("SelectedContainer");
                }
            }
        }

        public string OK
        {
            get { return "确定"; }
        }
        public string Cancel
        {
            get { return "取消"; }
        }
        public string Print
        {
            get { return "打印"; }
        }
        public string PageFit
        {
            get { return "适合纸张"; }
        }
        public string PageSetupIcon
        {
            get { return "页面设置"; }
        }
        public string ZoomTitle
        {
            get { return "缩放"; }
        }

        /// <summary>
        /// Scales the picked page, keeping its proportions, to fill the printable size (the page
        /// less its margins) and centres it there. Nothing happens with no page picked.
        /// </summary>
        public void FitToPaper(Size size)
        {
            PaperContainer pc = SelectedContainer;
            if (pc == null || pc.Width <= 0 || pc.Height <= 0)
            {
                return;
            }
            Size fit = Helps.FitTosize(new Size(pc.Width, pc.Height), size);
            pc.Width = fit.Width;
            pc.Height = fit.Height;
            pc.CanvasLeft = (size.Width - pc.Width) / 2;
            pc.CanvasTop = (size.Height - pc.Height) / 2;
        }
    }
}
