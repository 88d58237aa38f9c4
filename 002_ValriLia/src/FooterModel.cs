/*
 * Holds a footer's current page number, total page count and an attached tag object.
 */
using System.Windows;

namespace ValriLia
{
    public class FooterModel
    {
        public int CurrentPageNumber { get; set; }
        public int TotalPageCount { get; set; }
        public object TagData { get; set; }
    }
}
