/*
 * Builds a resizable overlay grid for the TableContainer found in DataContext. reset turns each
 * row and column length into a fixed pixel line with a splitter on its far edge, then adds one
 * bound ContentPresenter per cell. Loaded takes the table, builds once, then subscribes to row and
 * column changes, a "reset" property notification and the global scale event; Unloaded removes
 * those same four handlers. Focusing a splitter records which line is being dragged, and while
 * that record is set, LayoutRoot size changes are forwarded to table.UpdateSize until a mouse-up
 * clears it.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ValriLia
{
    public partial class TableControlForAdorner : UserControl
    {
        /// <summary>
        /// Set on Loaded by an as-cast, so every handler below needs DataContext to be a
        /// TableContainer by then.
        /// </summary>
        TableContainer table;
        /// <summary>
        /// Drag record: an active drag holds the line index on one axis and -1 on the other, so 0,0
        /// only ever means idle (e.g. dragging the first row's splitter gives row 0, column -1).
        /// </summary>
        private int changeingrow = 0;
        private int changeingcolumn = 0;
        
		public TableControlForAdorner()
		{
			this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(UserControl_Loaded);
            this.Unloaded += new RoutedEventHandler(TableControlForAdorner_Unloaded);
        }

        /// <summary>
        /// Removes exactly the handlers Loaded added; a new delegate over the same target and
        /// method compares equal, so each removal matches. Without this, the table and the scale
        /// event would keep referencing this control and keep rebuilding or resizing it after it
        /// leaves the tree.
        /// </summary>
        void TableControlForAdorner_Unloaded(object sender, RoutedEventArgs e)
        {
            table.Rows.CollectionChanged -= new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
            table.Columns.CollectionChanged -= new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
            GlobalConfig.ScaleValueChanged -= new EventHandler(GlobalConfig_ScaleValueChanged);
            table.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(table_PropertyChanged);
        }

        /// <summary>
        /// Any other property name is ignored; only "reset" forces a full rebuild.
        /// </summary>
        void table_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "reset")
            {
                this.reset();
            }
        }

        private void UserControl_Loaded(object sender, EventArgs e)
        {
            // Builds before subscribing, so the first layout comes from the current table rather
            // than waiting for a change event.
            table = DataContext as TableContainer;
            
            reset();
            table.Rows.CollectionChanged += new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
            table.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
            GlobalConfig.ScaleValueChanged += new EventHandler(GlobalConfig_ScaleValueChanged);
            table.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(table_PropertyChanged);
        }

        void GlobalConfig_ScaleValueChanged(object sender, EventArgs e)
        {
            var cs = LayoutRoot.Children;
            // Splitter thickness shrinks as the scale value grows: CurScaleValue 1000 gives 3,
            // with a margin of -1.5.
            double ss = 3000 / GlobalConfig.CurScaleValue;
            foreach (var c in cs)
            {
                if (c.GetType() == typeof(GridSplitter))
                {
                    (c as GridSplitter).Width = ss;
                    (c as GridSplitter).Height = ss;
                    var m = (c as GridSplitter).Margin;
                    // Orientation is read back from the margin reset gave: vertical splitters
                    // carry a negative left margin, and horizontal ones keep left at 0 with a
                    // negative top.
                    if (m.Left != 0)
                    {
                        (c as GridSplitter).Margin = new Thickness(-ss / 2, 0, 0, 0);
                    }
                    else
                    {
                        (c as GridSplitter).Margin = new Thickness(0, -ss / 2, 0, 0);
                    }
                }
            }
        }

        private void reset()
        {
            // Full rebuild: every splitter, presenter and definition is discarded and recreated
            // from the table on each row, column or reset change.
            LayoutRoot.Children.Clear();
            LayoutRoot.RowDefinitions.Clear();
            LayoutRoot.ColumnDefinitions.Clear();
            double ss = 3000 / GlobalConfig.CurScaleValue;
            foreach (var h in table.Rows)
            {
                var r = new RowDefinition();
                // Heights are fixed pixels from the model, not star sizes, so the grid's height is
                // the sum of the row lengths.
                r.Height = new GridLength(h.Length);
                LayoutRoot.RowDefinitions.Add(r);
                var g = new GridSplitter();
                // The splitter for row i goes in row i+1, and a negative top margin of half its
                // thickness centres it on the boundary below row i.
                Grid.SetRow(g, table.Rows.IndexOf(h) + 1);
                Canvas.SetZIndex(g, 10000);
                g.Style = this.Resources["GridSplitterH"] as Style;
                
                g.Width = ss;
                g.Height = ss;
                g.Margin = new Thickness(0, -ss / 2, 0, 0);

                g.GotFocus += new RoutedEventHandler(GridSplitter_GotFocus);
                g.MouseLeftButtonUp += new MouseButtonEventHandler(dragcomplete);
                LayoutRoot.Children.Add(g);
            }
            // This zero-height trailing row gives the last row's splitter a slot. Grid clamps
            // out-of-range indices, so without it that splitter would land inside the last real
            // row.
            LayoutRoot.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0) });

            foreach (var h in table.Columns)
            {
                var r = new ColumnDefinition();
                r.Width = new GridLength(h.Length);
                LayoutRoot.ColumnDefinitions.Add(r);

                var g = new GridSplitter();
                // Columns follow the same layout: the splitter for column i sits in column i+1,
                // shifted left by half its thickness.
                Grid.SetColumn(g, table.Columns.IndexOf(h) + 1);
                Canvas.SetZIndex(g, 10000);
                g.Style = this.Resources["GridSplitterV"] as Style;
                
                g.Width = ss;
                g.Height = ss;
                g.Margin = new Thickness(-ss / 2, 0, 0, 0);

                g.GotFocus += new RoutedEventHandler(GridSplitter_GotFocus);
                g.MouseLeftButtonUp += new MouseButtonEventHandler(dragcomplete);
                LayoutRoot.Children.Add(g);
            }
            // This zero-width trailing column plays the same role for the last column's splitter.
            LayoutRoot.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0) });

            foreach (var c in table.Containers)
            {
                var cc = new ContentPresenter() { Content = c };
                cc.MouseLeftButtonDown += new MouseButtonEventHandler(cc_MouseLeftButtonDown);
                // Either button selects the cell; the right-button handler is attached to button
                // release.
                cc.MouseRightButtonUp += new MouseButtonEventHandler(cc_MouseRightButtonDown);
                Binding b1 = new Binding();
                b1.Path = new PropertyPath("IsFocused");
                b1.Converter = new BoolOppositeConverter();
                b1.Source = c;
                // Hit testing follows the cell's IsFocused through BoolOppositeConverter, which
                // decides whether clicks reach this presenter.
                cc.SetBinding(ContentPresenter.IsHitTestVisibleProperty, b1);

                // Position and span bindings move the presenter when a cell's Row, Column or
                // display spans change, without a rebuild.
                Binding b2 = new Binding();
                b2.Path = new PropertyPath("Column");
                b2.Source = c;
                cc.SetBinding(Grid.ColumnProperty, b2);

                Binding b3 = new Binding();
                b3.Path = new PropertyPath("ColumnSpanForDisplay");
                b3.Source = c;
                cc.SetBinding(Grid.ColumnSpanProperty, b3);

                Binding b4 = new Binding();
                b4.Path = new PropertyPath("Row");
                b4.Source = c;
                cc.SetBinding(Grid.RowProperty, b4);

                Binding b5 = new Binding();
                b5.Path = new PropertyPath("RowSpanForDisplay");
                b5.Source = c;
                cc.SetBinding(Grid.RowSpanProperty, b5);

                Binding b6 = new Binding();
                b6.Path = new PropertyPath("Visibility");
                b6.Source = c;
                cc.SetBinding(ContentPresenter.VisibilityProperty, b6);
                
                LayoutRoot.Children.Add(cc);
            }
        }

        private void cc_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A Content that is not a GridTextContainer yields a null SelectedCell.
            var c = sender as ContentPresenter;
            (DataContext as TableContainer).SelectedCell = c.Content as GridTextContainer;
        }

        private void cc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var c = sender as ContentPresenter;
            (DataContext as TableContainer).SelectedCell = c.Content as GridTextContainer;
        }

        /// <summary>
        /// Shared by the Rows and Columns change events, so any insert, removal or move rebuilds
        /// the grid.
        /// </summary>
        private void Containers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            reset();
        }

        private void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Forwards only during a recorded drag. Example: the width goes from 500 to 520 with
            // the height unchanged while column 2 is dragged, so UpdateSize gets 20, 0, -1 and 2.
            if (changeingrow != 0 || changeingcolumn != 0)
            {
                table.UpdateSize(e.NewSize.Width - e.PreviousSize.Width,
                    e.NewSize.Height - e.PreviousSize.Height,
                    changeingrow, changeingcolumn);
            }
        }

        private void GridSplitter_GotFocus(object sender, RoutedEventArgs e)
        {
            var g = sender as GridSplitter;
            // Each splitter sits one slot after the line it resizes, hence the -1. The attached
            // property left unset on the other axis reads 0, which gives -1 there.
            changeingrow = Grid.GetRow(g) - 1;
            changeingcolumn = Grid.GetColumn(g) - 1;
        }
        private void GridSplitter_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            changeingrow = 0;
            changeingcolumn = 0;
        }
        /// <summary>
        /// Ends the drag, so later LayoutRoot size changes no longer reach the table.
        /// </summary>
        private void dragcomplete(object sender, MouseButtonEventArgs e)
        {
            changeingrow = 0;
            changeingcolumn = 0;
        }

	}
}
