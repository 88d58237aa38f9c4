/*
 * Paper size and orientation to use as printer defaults. IsEmpty is true only when both enum
 * values are still zero.
 */
using System.Windows;

namespace ValriLia
{
    public class PrinterSettings
    {
        public bool IsEmpty
        {
            get
            {
                if (this.PaperSize == 0 && this.Orientation == 0) return true;
                return false;
            }
        }

        public PaperSize PaperSize
        {
            get;
            set;
        }
        public PrintOrientation Orientation
        {
            get;
            set;
        }
    }
}
