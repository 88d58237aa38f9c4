namespace ValriLia
{
    /// <summary>
    /// The words of the page set-up that its XAML binds (the window is its own DataContext).
    /// Margin hides FrameworkElement.Margin, which the window itself never sets: {Binding Margin}
    /// reads the most derived member, this one.
    /// </summary>
    public partial class PageSetUp
    {
        public string PaperPrint
        {
            get { return "打印设置"; }
        }
        public string Paper
        {
            get { return "纸张"; }
        }
        public string PrintPaper
        {
            get { return "纸张大小"; }
        }
        public string DirectionPaper
        {
            get { return "方向"; }
        }
        public string Vertical
        {
            get { return "纵向"; }
        }
        public string Horizontal
        {
            get { return "横向"; }
        }
        public new string Margin
        {
            get { return "页边距(毫米)"; }
        }
        public string Top
        {
            get { return "上"; }
        }
        public string Bottom
        {
            get { return "下"; }
        }
        public string Left
        {
            get { return "左"; }
        }
        public string Right
        {
            get { return "右"; }
        }
        public string PageName
        {
            get { return "名称"; }
        }
        public string Allocation
        {
            get { return "尺寸"; }
        }
        public string Page
        {
            get { return "页面字号"; }
        }
        /// <summary>
        /// Shown without elevated permissions, when the paper and orientation are not pushed to the printer.
        /// </summary>
        public string MayFail
        {
            get { return "没有提升的权限：纸张大小和方向可能无法设为打印机的默认设置"; }
        }
        public string OK
        {
            get { return "确定"; }
        }
        public string Cancel
        {
            get { return "取消"; }
        }
        public string WPrintViewCustom
        {
            get { return "自定义"; }
        }
    }
}
