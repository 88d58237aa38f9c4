// Stands in for the Silverlight SDK's TabControl/TabItem and DatePicker/Calendar (System.Windows.Controls.dll; no registry
// serves them). Nothing is drawn: they keep their selection and dates.
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;

namespace System.Windows.Controls
{
    public class TabItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(TabItem), null);
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(TabItem), null);
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TabItem), new PropertyMetadata(false, OnIsSelectedChanged));

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public DataTemplate HeaderTemplate { get { return (DataTemplate)GetValue(HeaderTemplateProperty); } set { SetValue(HeaderTemplateProperty, value); } }
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (TabItem)d;
            var tabs = t.Parent as TabControl;
            if ((bool)e.NewValue && tabs != null && tabs.SelectedItem != t) tabs.SelectedItem = t;
        }
    }

    /// <summary>Tabs (TabItems); one is selected, the first by default.</summary>
    public class TabControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(TabControl), new PropertyMetadata(-1, OnSelectedIndexChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(TabControl), new PropertyMetadata(null, OnSelectedItemChanged));
        public static readonly DependencyProperty SelectedContentProperty = DependencyProperty.Register("SelectedContent", typeof(object), typeof(TabControl), null);
        public static readonly DependencyProperty TabStripPlacementProperty = DependencyProperty.Register("TabStripPlacement", typeof(Dock), typeof(TabControl), new PropertyMetadata(Dock.Top));

        bool syncing;

        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public object SelectedContent { get { return GetValue(SelectedContentProperty); } }
        public Dock TabStripPlacement { get { return (Dock)GetValue(TabStripPlacementProperty); } set { SetValue(TabStripPlacementProperty, value); } }

        public event SelectionChangedEventHandler SelectionChanged;

        static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (TabControl)d;
            if (t.syncing) return;
            int i = (int)e.NewValue;
            t.Select(i >= 0 && i < t.Items.Count ? t.Items[i] : null, t.SelectedItem);
        }

        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (TabControl)d;
            if (t.syncing) return;
            t.Select(t.Items.Contains(e.NewValue) ? e.NewValue : null, e.OldValue);
        }

        void Select(object item, object old)
        {
            syncing = true;
            try
            {
                SelectedItem = item;
                SelectedIndex = item == null ? -1 : Items.IndexOf(item);
                var tab = item as TabItem;
                SetValue(SelectedContentProperty, tab != null ? tab.Content : item);
                foreach (var x in Items.OfType<TabItem>()) x.IsSelected = x == item;
            }
            finally { syncing = false; }
            if (Equals(item, old)) return;
            var h = SelectionChanged;
            if (h != null) h(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, item == null ? new object[0] : new[] { item }) { OriginalSource = this });
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            EnsureSelection();
        }

        internal override void OnJoinedTree()
        {
            base.OnJoinedTree();
            EnsureSelection();
        }

        void EnsureSelection()
        {
            if (SelectedItem != null && !Items.Contains(SelectedItem)) Select(null, SelectedItem);
            if (SelectedItem == null && Items.Count > 0) Select(Items.OfType<TabItem>().FirstOrDefault(x => x.IsSelected) ?? Items[0], null);
        }
    }

    public enum DatePickerFormat { Long, Short }
    public enum CalendarMode { Month, Year, Decade }
    public enum CalendarSelectionMode { SingleDate, SingleRange, MultipleRange, None }

    public class DatePickerDateValidationErrorEventArgs : EventArgs
    {
        public DatePickerDateValidationErrorEventArgs(Exception exception, string text) { Exception = exception; Text = text; }
        public Exception Exception { get; private set; }
        public string Text { get; private set; }
        public bool ThrowException { get; set; }
    }

    /// <summary>A date typed or picked; Text follows SelectedDate in the chosen format.</summary>
    public class DatePicker : Control
    {
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(DatePicker), new PropertyMetadata(null, OnSelectedDateChanged));
        public static readonly DependencyProperty DisplayDateProperty = DependencyProperty.Register("DisplayDate", typeof(DateTime), typeof(DatePicker), new PropertyMetadata(DateTime.Today));
        /// <summary>
        /// DisplayDateStart and DisplayDateEnd only hold their values here, and SelectedDate is
        /// never checked against them, whereas the SDK's DatePicker rejects a selected date outside
        /// that range.
        /// </summary>
        public static readonly DependencyProperty DisplayDateStartProperty = DependencyProperty.Register("DisplayDateStart", typeof(DateTime?), typeof(DatePicker), null);
        public static readonly DependencyProperty DisplayDateEndProperty = DependencyProperty.Register("DisplayDateEnd", typeof(DateTime?), typeof(DatePicker), null);
        public static readonly DependencyProperty SelectedDateFormatProperty = DependencyProperty.Register("SelectedDateFormat", typeof(DatePickerFormat), typeof(DatePicker), new PropertyMetadata(DatePickerFormat.Short));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DatePicker), new PropertyMetadata("", OnTextChanged));
        /// <summary>
        /// IsDropDownOpen only stores its value in this stub: no calendar opens and no
        /// CalendarOpened or CalendarClosed is raised, unlike the SDK's DatePicker.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DatePicker), null);

        bool syncing;

        public DateTime? SelectedDate { get { return (DateTime?)GetValue(SelectedDateProperty); } set { SetValue(SelectedDateProperty, value); } }
        public DateTime DisplayDate { get { return (DateTime)GetValue(DisplayDateProperty); } set { SetValue(DisplayDateProperty, value); } }
        public DateTime? DisplayDateStart { get { return (DateTime?)GetValue(DisplayDateStartProperty); } set { SetValue(DisplayDateStartProperty, value); } }
        public DateTime? DisplayDateEnd { get { return (DateTime?)GetValue(DisplayDateEndProperty); } set { SetValue(DisplayDateEndProperty, value); } }
        public DatePickerFormat SelectedDateFormat { get { return (DatePickerFormat)GetValue(SelectedDateFormatProperty); } set { SetValue(SelectedDateFormatProperty, value); } }
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public bool IsDropDownOpen { get { return (bool)GetValue(IsDropDownOpenProperty); } set { SetValue(IsDropDownOpenProperty, value); } }

        public event EventHandler<SelectionChangedEventArgs> SelectedDateChanged;
        public event EventHandler<DatePickerDateValidationErrorEventArgs> DateValidationError;

        static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (DatePicker)d;
            var date = (DateTime?)e.NewValue;
            if (!p.syncing)
            {
                p.syncing = true;
                try { p.Text = date == null ? "" : date.Value.ToString(p.SelectedDateFormat == DatePickerFormat.Short ? "d" : "D", CultureInfo.CurrentCulture); }
                finally { p.syncing = false; }
            }
            if (date != null) p.DisplayDate = date.Value;
            var h = p.SelectedDateChanged;
            if (h != null) h(p, new SelectionChangedEventArgs(e.OldValue == null ? new object[0] : new[] { e.OldValue }, date == null ? new object[0] : new object[] { date.Value }));
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (DatePicker)d;
            if (p.syncing) return;
            string text = (string)e.NewValue;
            DateTime date;
            p.syncing = true;
            try
            {
                if (string.IsNullOrEmpty(text)) p.SelectedDate = null;
                else if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date)) p.SelectedDate = date;
                else
                {
                    var args = new DatePickerDateValidationErrorEventArgs(new FormatException("The text is not a date."), text);
                    var h = p.DateValidationError;
                    if (h != null) h(p, args);
                    if (args.ThrowException) throw args.Exception;
                }
            }
            finally { p.syncing = false; }
        }
    }

    public class Calendar : Control
    {
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(Calendar), new PropertyMetadata(null, OnSelectedDateChanged));
        public static readonly DependencyProperty DisplayDateProperty = DependencyProperty.Register("DisplayDate", typeof(DateTime), typeof(Calendar), new PropertyMetadata(DateTime.Today));
        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register("DisplayMode", typeof(CalendarMode), typeof(Calendar), null);
        /// <summary>
        /// SelectionMode is stored but never consulted, so SelectedDate takes a date in every mode,
        /// None included, where the SDK's Calendar refuses one; there is no SelectedDates
        /// collection either.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(CalendarSelectionMode), typeof(Calendar), null);

        public DateTime? SelectedDate { get { return (DateTime?)GetValue(SelectedDateProperty); } set { SetValue(SelectedDateProperty, value); } }
        public DateTime DisplayDate { get { return (DateTime)GetValue(DisplayDateProperty); } set { SetValue(DisplayDateProperty, value); } }
        public CalendarMode DisplayMode { get { return (CalendarMode)GetValue(DisplayModeProperty); } set { SetValue(DisplayModeProperty, value); } }
        public CalendarSelectionMode SelectionMode { get { return (CalendarSelectionMode)GetValue(SelectionModeProperty); } set { SetValue(SelectionModeProperty, value); } }

        public event EventHandler<SelectionChangedEventArgs> SelectedDatesChanged;

        static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (Calendar)d;
            if (e.NewValue != null) c.DisplayDate = (DateTime)e.NewValue;
            var h = c.SelectedDatesChanged;
            if (h != null) h(c, new SelectionChangedEventArgs(e.OldValue == null ? new object[0] : new[] { e.OldValue }, e.NewValue == null ? new object[0] : new[] { e.NewValue }));
        }
    }
}
