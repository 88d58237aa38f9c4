// Stands in for the Silverlight SDK's DataGrid with its columns and DataPager (System.Windows.Controls.Data, ...Data.Input;
// no registry serves them). Nothing is drawn: the grid keeps its items, columns and selection; the pager moves the pages of
// a PagedCollectionView.
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace System.Windows.Controls
{
    /// <summary>
    /// Keeps a grid's items, columns and selection without generating, drawing or editing rows, and
    /// lets a pager move a PagedCollectionView between pages; unlike the SDK grid, at most one row
    /// is ever selected.
    /// </summary>
    public enum DataGridLengthUnitType { Auto, Pixel, SizeToCells, SizeToHeader, Star }

    public struct DataGridLength
    {
        public DataGridLength(double value) : this(value, DataGridLengthUnitType.Pixel) { }
        public DataGridLength(double value, DataGridLengthUnitType type) : this() { Value = value; UnitType = type; }
        public double Value { get; private set; }
        public DataGridLengthUnitType UnitType { get; private set; }
        public static DataGridLength Auto { get { return new DataGridLength(1, DataGridLengthUnitType.Auto); } }
        public static DataGridLength SizeToCells { get { return new DataGridLength(1, DataGridLengthUnitType.SizeToCells); } }
        public static DataGridLength SizeToHeader { get { return new DataGridLength(1, DataGridLengthUnitType.SizeToHeader); } }

        /// <summary>"Auto", "SizeToCells", "SizeToHeader", "2*", "*" or a number of pixels, as XAML writes it.</summary>
        public static DataGridLength Parse(string s)
        {
            s = s.Trim();
            DataGridLengthUnitType t;
            if (Enum.TryParse(s, true, out t) && !char.IsDigit(s[0])) return new DataGridLength(1, t);
            if (s.EndsWith("*")) return new DataGridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), DataGridLengthUnitType.Star);
            return new DataGridLength(double.Parse(s, CultureInfo.InvariantCulture));
        }

        public static implicit operator DataGridLength(double value) { return new DataGridLength(value); }
    }

    public enum DataGridSelectionMode { Extended, Single }
    public enum DataGridHeadersVisibility { None, Column, Row, All }
    public enum DataGridGridLinesVisibility { None, Horizontal, Vertical, All }

    public abstract class DataGridColumn : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(DataGridColumn), null);
        public object Header { get; set; }
        public Style HeaderStyle { get; set; }
        public Style CellStyle { get; set; }
        public DataGridLength Width { get; set; }
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; }
        public bool IsReadOnly { get; set; }
        public bool CanUserSort { get; set; }
        public bool CanUserResize { get; set; }
        public bool CanUserReorder { get; set; }
        public string SortMemberPath { get; set; }
        public int DisplayIndex { get; set; }
        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }

        /// <summary>The value the column shows for an item (the bound property's value for a bound column).</summary>
        public virtual object GetCellValue(object item) { return null; }
    }

    public abstract class DataGridBoundColumn : DataGridColumn
    {
        public Binding Binding { get; set; }
        public Style ElementStyle { get; set; }
        public Style EditingElementStyle { get; set; }

        public override object GetCellValue(object item)
        {
            if (item == null || Binding == null || Binding.Path == null || string.IsNullOrEmpty(Binding.Path.Path)) return item;
            object v = item;
            foreach (var part in Binding.Path.Path.Split('.'))
            {
                if (v == null) return null;
                var p = v.GetType().GetProperty(part);
                if (p == null) return null;
                v = p.GetValue(v, null);
            }
            return Binding.Converter != null ? Binding.Converter.Convert(v, typeof(object), Binding.ConverterParameter, CultureInfo.CurrentCulture) : v;
        }
    }

    public class DataGridTextColumn : DataGridBoundColumn
    {
        public double FontSize { get; set; }
    }

    public class DataGridCheckBoxColumn : DataGridBoundColumn
    {
        public bool IsThreeState { get; set; }
    }

    public class DataGridTemplateColumn : DataGridColumn
    {
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate CellEditingTemplate { get; set; }
    }

    public class DataGridRowEventArgs : EventArgs
    {
        public DataGridRowEventArgs(object item) { Item = item; }
        public object Item { get; private set; }
    }

    /// <summary>Rows of items (ItemsSource) in columns; SelectedItem/SelectedIndex select a row.</summary>
    public class DataGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataGrid), new PropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataGrid), new PropertyMetadata(null, OnSelectedItemChanged));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(DataGrid), new PropertyMetadata(-1, OnSelectedIndexChanged));
        /// <summary>
        /// Unlike the SDK grid, a true AutoGenerateColumns makes no columns here: only the columns
        /// added to Columns exist.
        /// </summary>
        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register("AutoGenerateColumns", typeof(bool), typeof(DataGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DataGrid), null);
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(DataGridSelectionMode), typeof(DataGrid), null);
        public static readonly DependencyProperty HeadersVisibilityProperty = DependencyProperty.Register("HeadersVisibility", typeof(DataGridHeadersVisibility), typeof(DataGrid), new PropertyMetadata(DataGridHeadersVisibility.Column));
        public static readonly DependencyProperty GridLinesVisibilityProperty = DependencyProperty.Register("GridLinesVisibility", typeof(DataGridGridLinesVisibility), typeof(DataGrid), null);
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register("RowHeight", typeof(double), typeof(DataGrid), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty CanUserReorderColumnsProperty = DependencyProperty.Register("CanUserReorderColumns", typeof(bool), typeof(DataGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty CanUserResizeColumnsProperty = DependencyProperty.Register("CanUserResizeColumns", typeof(bool), typeof(DataGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty CanUserSortColumnsProperty = DependencyProperty.Register("CanUserSortColumns", typeof(bool), typeof(DataGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty ColumnWidthProperty = DependencyProperty.Register("ColumnWidth", typeof(DataGridLength), typeof(DataGrid), new PropertyMetadata(DataGridLength.Auto));

        readonly ObservableCollection<DataGridColumn> columns = new ObservableCollection<DataGridColumn>();
        bool syncing;

        public ObservableCollection<DataGridColumn> Columns { get { return columns; } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        /// <summary>
        /// Holds at most the one SelectedItem, in a new array at each call, whatever SelectionMode
        /// says; the SDK grid keeps a live list that Extended mode can fill with many rows.
        /// </summary>
        public IList SelectedItems { get { return SelectedItem == null ? new object[0] : new[] { SelectedItem }; } }
        public bool AutoGenerateColumns { get { return (bool)GetValue(AutoGenerateColumnsProperty); } set { SetValue(AutoGenerateColumnsProperty, value); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public DataGridSelectionMode SelectionMode { get { return (DataGridSelectionMode)GetValue(SelectionModeProperty); } set { SetValue(SelectionModeProperty, value); } }
        public DataGridHeadersVisibility HeadersVisibility { get { return (DataGridHeadersVisibility)GetValue(HeadersVisibilityProperty); } set { SetValue(HeadersVisibilityProperty, value); } }
        public DataGridGridLinesVisibility GridLinesVisibility { get { return (DataGridGridLinesVisibility)GetValue(GridLinesVisibilityProperty); } set { SetValue(GridLinesVisibilityProperty, value); } }
        public double RowHeight { get { return (double)GetValue(RowHeightProperty); } set { SetValue(RowHeightProperty, value); } }
        public bool CanUserReorderColumns { get { return (bool)GetValue(CanUserReorderColumnsProperty); } set { SetValue(CanUserReorderColumnsProperty, value); } }
        public bool CanUserResizeColumns { get { return (bool)GetValue(CanUserResizeColumnsProperty); } set { SetValue(CanUserResizeColumnsProperty, value); } }
        public bool CanUserSortColumns { get { return (bool)GetValue(CanUserSortColumnsProperty); } set { SetValue(CanUserSortColumnsProperty, value); } }
        public DataGridLength ColumnWidth { get { return (DataGridLength)GetValue(ColumnWidthProperty); } set { SetValue(ColumnWidthProperty, value); } }

        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<DataGridRowEventArgs> LoadingRow;

        /// <summary>The rows: the items of ItemsSource.</summary>
        public IList Rows { get { return ItemsSource == null ? new object[0] : ItemsSource.Cast<object>().ToList(); } }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var g = (DataGrid)d;
            g.SelectedItem = null;
            // The SDK grid raises LoadingRow as each row is made for display and passes the row
            // itself; here it runs for every item at once when ItemsSource is set, with only the
            // item, and not again when the collection changes.
            if (g.LoadingRow != null) foreach (var item in g.Rows) g.LoadingRow(g, new DataGridRowEventArgs(item));
        }

        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var g = (DataGrid)d;
            if (g.syncing) return;
            g.Select(g.Rows.IndexOf(e.NewValue), e.OldValue);
        }

        static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var g = (DataGrid)d;
            if (g.syncing) return;
            g.Select((int)e.NewValue, g.SelectedItem);
        }

        void Select(int index, object old)
        {
            var rows = Rows;
            object item = index >= 0 && index < rows.Count ? rows[index] : null;
            syncing = true;
            try { SelectedItem = item; SelectedIndex = item == null ? -1 : index; }
            finally { syncing = false; }
            if (Equals(item, old)) return;
            var h = SelectionChanged;
            if (h != null) h(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, item == null ? new object[0] : new[] { item }) { OriginalSource = this });
        }

        /// <summary>
        /// Nothing is shown, so ScrollIntoView does nothing, and BeginEdit only reports whether a
        /// row could be edited: no cell enters edit mode.
        /// </summary>
        public void ScrollIntoView(object item, DataGridColumn column) { }
        public bool BeginEdit() { return !IsReadOnly && SelectedItem != null; }
        public bool CommitEdit() { return true; }
        public bool CancelEdit() { return true; }
    }

    public enum PagerDisplayMode { FirstLastNumeric, FirstLastPreviousNext, FirstLastPreviousNextNumeric, Numeric, PreviousNext, PreviousNextNumeric }

    /// <summary>Moves the pages of its Source (a PagedCollectionView): PageSize and PageIndex are the source's.</summary>
    public class DataPager : Control
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(IEnumerable), typeof(DataPager), new PropertyMetadata(null, OnSourceChanged));
        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register("PageSize", typeof(int), typeof(DataPager), new PropertyMetadata(0, OnPageSizeChanged));
        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register("PageIndex", typeof(int), typeof(DataPager), new PropertyMetadata(-1, OnPageIndexChanged));
        /// <summary>
        /// DisplayMode, NumericButtonCount, AutoEllipsis and IsTotalItemCountFixed are only stored,
        /// since no buttons are drawn.
        /// </summary>
        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register("DisplayMode", typeof(PagerDisplayMode), typeof(DataPager), null);
        public static readonly DependencyProperty NumericButtonCountProperty = DependencyProperty.Register("NumericButtonCount", typeof(int), typeof(DataPager), new PropertyMetadata(5));
        public static readonly DependencyProperty AutoEllipsisProperty = DependencyProperty.Register("AutoEllipsis", typeof(bool), typeof(DataPager), null);
        public static readonly DependencyProperty IsTotalItemCountFixedProperty = DependencyProperty.Register("IsTotalItemCountFixed", typeof(bool), typeof(DataPager), null);

        public IEnumerable Source { get { return (IEnumerable)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public int PageSize { get { return (int)GetValue(PageSizeProperty); } set { SetValue(PageSizeProperty, value); } }
        public int PageIndex { get { return (int)GetValue(PageIndexProperty); } set { SetValue(PageIndexProperty, value); } }
        public PagerDisplayMode DisplayMode { get { return (PagerDisplayMode)GetValue(DisplayModeProperty); } set { SetValue(DisplayModeProperty, value); } }
        public int NumericButtonCount { get { return (int)GetValue(NumericButtonCountProperty); } set { SetValue(NumericButtonCountProperty, value); } }
        public bool AutoEllipsis { get { return (bool)GetValue(AutoEllipsisProperty); } set { SetValue(AutoEllipsisProperty, value); } }
        public bool IsTotalItemCountFixed { get { return (bool)GetValue(IsTotalItemCountFixedProperty); } set { SetValue(IsTotalItemCountFixedProperty, value); } }

        public event EventHandler<EventArgs> PageIndexChanged;

        /// <summary>
        /// Only a PagedCollectionView is paged here, whereas the SDK pager works with any
        /// IPagedCollectionView; with another source, PageIndex goes to -1 and PageCount stays 1.
        /// </summary>
        PagedCollectionView View { get { return Source as PagedCollectionView; } }
        public int PageCount { get { return View == null || PageSize <= 0 ? 1 : Math.Max(1, (View.ItemCount + PageSize - 1) / PageSize); } }
        public bool CanMoveToNextPage { get { return PageIndex + 1 < PageCount; } }
        public bool CanMoveToPreviousPage { get { return PageIndex > 0; } }

        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (DataPager)d;
            var v = p.View;
            if (v == null) { p.PageIndex = -1; return; }
            if (p.PageSize > 0) v.PageSize = p.PageSize; else p.PageSize = v.PageSize;
            p.PageIndex = v.PageIndex < 0 ? 0 : v.PageIndex;
        }

        static void OnPageSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (DataPager)d;
            if (p.View != null && p.View.PageSize != p.PageSize) p.View.PageSize = p.PageSize;
        }

        /// <summary>
        /// Unlike the SDK pager, which follows the view's page changes, this one never listens to
        /// the view, so a MoveToPage made elsewhere leaves PageIndex behind.
        /// </summary>
        static void OnPageIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (DataPager)d;
            if (p.View != null && (int)e.NewValue >= 0) p.View.MoveToPage((int)e.NewValue);
            var h = p.PageIndexChanged;
            if (h != null) h(p, EventArgs.Empty);
        }

        public void MoveToFirstPage() { PageIndex = 0; }
        public void MoveToLastPage() { PageIndex = PageCount - 1; }
        public void MoveToNextPage() { if (CanMoveToNextPage) PageIndex++; }
        public void MoveToPreviousPage() { if (CanMoveToPreviousPage) PageIndex--; }
    }
}
