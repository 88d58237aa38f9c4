using System.Windows;

namespace ValriLia
{
    /// <summary>
    /// 页面尺寸
    /// </summary>
    public class PrintPageSize
    {
        /// <summary>
        /// 尺寸
        /// </summary>
        public Size Size
        {
            // Page size in the same units the report uses for DefaultPageSize.
            get;
            set;
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get;
            set;
        }
    }
}
