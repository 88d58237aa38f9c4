/*
 * Builds one shared list of three portrait page sizes (A3, A4, B5) the first time it is asked, and
 * returns the same list and entry objects to every caller. The named properties read entries by
 * fixed position. ToPaperSize turns an entry into a printer paper constant by its name.
 */
using System.Collections.Generic;
using System.Windows;

namespace ValriLia
{
    public class PageSizes
    {
        /// <summary>
        /// Cached list, created on the first GetPages call. PageSetUp binds to this same instance.
        /// </summary>
        private static List<PrintPageSize> _pages;
        public static Size A3
        {
            get
            {
                // Index 0 is A3, 1 is A4 and 2 is B5, following the order built in GetPages.
                // Reordering that list changes what every property here returns.
                return GetPages()[0].Size;
            }
        }

        public static Size A4
        {
            get
            {
                return GetPages()[1].Size;
            }
        }

        public static Size B5
        {
            get
            {
                return GetPages()[2].Size;
            }
        }

        public static Size B5_Landscape
        {
            get
            {
                // The B5 entry with width and height exchanged, so 687×971 becomes 971×687.
                Size size = GetPages()[2].Size;
                return new Size()
                {
                    Width = size.Height,
                    Height = size.Width
                };
            }
        }

        public static PrintPageSize Page_A3
        {
            get
            {
                return GetPages()[0];
            }
        }

        public static PrintPageSize Page_A4
        {
            get
            {
                return GetPages()[1];
            }
        }

        public static PrintPageSize Page_B5
        {
            get
            {
                return GetPages()[2];
            }
        }

        internal static List<PrintPageSize> GetPages()
        {
            // Built once; later calls return the same list.
            if (_pages == null)
            {
                _pages = new List<PrintPageSize>()
                {
                    new PrintPageSize()
                    {
                        Name="A3",
                        Size=new Size(1122, 1587)
                    },
                    new PrintPageSize()
                    {
                        Name="A4",
                        Size=new Size(793, 1122)
                    },
                    new PrintPageSize()
                    {
                        Name="B5",
                        Size=new Size(687, 971)
                    },
                };
            }
            return _pages;
        }

        public static PaperSize ToPaperSize(PrintPageSize pageSize)
        {
            // The match is exact and case-sensitive. Any other name, or a null name, falls to the
            // default.
            switch (pageSize.Name)
            {
                case "A3":
                    return PaperSize.DMPAPER_A3;
                case "A4":
                    return PaperSize.DMPAPER_A4;
                case "B5":
                    return PaperSize.DMPAPER_B5;
                default:
                    return PaperSize.DMPAPER_A4;
            }
        }
    }
}
