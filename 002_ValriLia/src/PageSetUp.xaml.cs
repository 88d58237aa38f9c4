/*
 * Page setup dialog that is its own DataContext, with margins held in four numeric spinners and
 * with orientation, a chosen page size and a font size. The PropertyChanged flag is a plain bool,
 * not a change event. The orientation, page size and font size setters raise it, and so does any
 * spinner change. A caller seeds the values, resets the flag to false, and reads it after the
 * dialog closes. On OK the chosen page size is turned to match the orientation.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValriLia
{
    public partial class PageSetUp : FloatableWindow
    {
        public List<PrintPageSize> PageSizeList
        {
            get;
            set;
        }
        public List<double> FontSizeList
        {
            get;
            set;
        }
        public bool PropertyChanged
        {
            get;
            set;
        }
        public Thickness PageMargin
        {
            get
            {
                // The margin is read live from the spinners in Left, Top, Right, Bottom order. Its
                // unit is whatever the caller seeded.
                return new Thickness(NudLeft.Value, NudTop.Value, NudRight.Value, NudBottom.Value);
            }
            set
            {
                NudLeft.Value = value.Left;
                NudTop.Value = value.Top;
                NudRight.Value = value.Right;
                NudBottom.Value = value.Bottom;
            }
        }
        private bool _isVertical = true;
        /// <summary>
        /// 是否是纵向
        /// </summary>
        public bool IsVertical
        {
            get
            {
                return _isVertical;
            }
            set
            {
                // The flag is raised only on a real change, so setting the same orientation again
                // leaves it untouched.
                if (_isVertical != value)
                {
                    _isVertical = value;
                    this.PropertyChanged = true;
                }
            }
        }
        /// <summary>
        /// Inverse view of IsVertical; writes go through IsVertical, so they follow the same change
        /// rule.
        /// </summary>
        public bool IsNotVertical
        {
            get
            {
                return !IsVertical;
            }
            set
            {
                IsVertical = !value;
            }
        }
        private Size _pagesize;
        /// <summary>
        /// 页面尺寸
        /// </summary>
        public Size PageSize
        {
            get { return _pagesize; }
            // Unlike IsVertical, this setter raises the flag even when the size is unchanged.
            set { _pagesize = value; PropertyChanged = true; }
        }
        public PrintPageSize PrintPageSize
        {
            get;
            set;
        }
        private double _pagefontsize;
        /// <summary>
        /// 页面默认字体大小
        /// </summary>
        public double PageFontSize
        {
            get { return _pagefontsize; }
            set { _pagefontsize = value; PropertyChanged = true; }
        }

        public PageSetUp()
        {
            InitializeComponent();
            // PrintPreview applies printer defaults only with elevated permissions, so the notice
            // shows when they are absent.
            if (!Application.Current.HasElevatedPermissions)
                tbNotice.Visibility = Visibility.Visible;
            PageSizeList = PageSizes.GetPages();
            this.PrintPageSize = PageSizes.Page_A4;
            FontSizeList = new List<double>();
            // The list runs from 8 to 71 inclusive.
            for (int i = 8; i < 72; i++)
                FontSizeList.Add(i);
            // Index 3 is 10. This assignment already raises the flag, which is why callers reset
            // it after construction.
            PageFontSize = FontSizeList[3];
            this.DataContext = this;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The chosen size is swapped when it disagrees with the orientation. For example, A4
            // at 793×1122 in landscape becomes 1122×793. Assigning PageSize here raises the flag,
            // so every OK close reports a change.
            PageSize = PrintPageSize.Size;
            if (IsVertical && PageSize.Width > PageSize.Height ||
                (!IsVertical && PageSize.Width < PageSize.Height))
                PageSize = new Size(PageSize.Height, PageSize.Width);
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void NumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // NudLeft is null until InitializeComponent assigns it, so value changes raised before
            // then do not raise the flag.
            if (NudLeft != null)
                PropertyChanged = true;
        }
    }
}
