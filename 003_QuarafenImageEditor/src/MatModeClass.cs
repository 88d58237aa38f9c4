/*
 * Pairs a display title with a MatMode value; the constructor sets both, and both stay publicly
 * settable.
 */
namespace Quarafen.ImageEditor
{
    public class MatModeClass : BaseViewModel
    {
        public MatModeClass(string _title,MatMode _mode)
        {
            this.Title = _title;
            this.Mode = _mode;
        }
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 抠图模式
        /// </summary>
        public MatMode Mode { get; set; }
    }
}
