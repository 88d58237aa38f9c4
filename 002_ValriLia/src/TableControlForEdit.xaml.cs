/*
 * Edit-mode version of the same table grid. reset turns rows and columns into fixed pixel lines
 * with a styled splitter after each, then adds one presenter per cell bound to its Row, Column
 * and, through BoolOppositeConverter, IsFocused. Unlike the overlay, it has no span bindings and
 * no scale-based splitter sizing. Loaded reads the TableContainer from DataContext, builds once,
 * then rebuilds on every change to the cell collection. Splitter focus, LayoutRoot resizing and
 * mouse-up share one drag record that drives table.UpdateSize.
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
	public partial class TableControlForEdit : UserControl
    {
        /// <summary>
        /// Assigned by an as-cast on Loaded, so DataContext must already be a TableContainer at
        /// that point.
        /// </summary>
        TableContainer table;
        /// <summary>
        /// Drag record: during a drag, one axis holds the line index and the other holds -1, so 0,0
        /// means idle.
        /// </summary>
        private int changeingrow = 0;
        private int changeingcolumn = 0;
        
		public TableControlForEdit()
		{
			this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(UserControl_Loaded);
        }
        private void UserControl_Loaded(object sender, EventArgs e)
        {
            table = DataContext as TableContainer;
            reset();
            // Rebuilds are triggered by the cell collection only, and the subscription is made
            // after the first build.
            table.Containers.CollectionChanged += new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
        }

        private void reset()
        {
            // Every child and definition is dropped and rebuilt from the table.
            LayoutRoot.Children.Clear();
            LayoutRoot.RowDefinitions.Clear();
            LayoutRoot.ColumnDefinitions.Clear();
            foreach (var h in table.Rows)
            {
                var r = new RowDefinition();
                r.Height = new GridLength(h.Length);
                LayoutRoot.RowDefinitions.Add(r);
                var g = new GridSplitter();
                // The splitter for row i sits in row i+1. With no offset margin, it keeps the size
                // and alignment its style gives.
                Grid.SetRow(g, table.Rows.IndexOf(h) + 1);
                Canvas.SetZIndex(g, 10000);
                g.Style = this.Resources["GridSplitterH"] as Style;
                g.GotFocus += new RoutedEventHandler(GridSplitter_GotFocus);
                g.MouseLeftButtonUp += new MouseButtonEventHandler(dragcomplete);
                LayoutRoot.Children.Add(g);
            }
            // A zero-height trailing row holds the last row's splitter; otherwise Grid would clamp
            // it into the last real row.
            LayoutRoot.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0) });

            foreach (var h in table.Columns)
            {
                var r = new ColumnDefinition();
                r.Width = new GridLength(h.Length);
                LayoutRoot.ColumnDefinitions.Add(r);

                var g = new GridSplitter();
                Grid.SetColumn(g, table.Columns.IndexOf(h) + 1);
                Canvas.SetZIndex(g, 10000);
                g.Style = this.Resources["GridSplitterV"] as Style;
                g.GotFocus += new RoutedEventHandler(GridSplitter_GotFocus);
                g.MouseLeftButtonUp += new MouseButtonEventHandler(dragcomplete);
                LayoutRoot.Children.Add(g);
            }
            // A zero-width trailing column does the same for the last column's splitter.
            LayoutRoot.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0) });
            // With no span bindings here, each cell occupies exactly one grid slot.
            foreach (var c in table.Containers)
            {
                var cc = new ContentPresenter() { Content = c };
                cc.MouseLeftButtonDown+=new MouseButtonEventHandler(cc_MouseLeftButtonDown);
                Binding b1 = new Binding();
                b1.Path = new PropertyPath("IsFocused");
                b1.Converter = new BoolOppositeConverter();
                b1.Source = c;
                cc.SetBinding(ContentPresenter.IsHitTestVisibleProperty, b1);

                Binding b2 = new Binding();
                b2.Path = new PropertyPath("Column");
                b2.Source = c;
                cc.SetBinding(Grid.ColumnProperty, b2);

                Binding b3 = new Binding();
                b3.Path = new PropertyPath("Row");
                b3.Source = c;
                cc.SetBinding(Grid.RowProperty, b3);
                
                LayoutRoot.Children.Add(cc);
            }
        }

        private void cc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var c=sender as ContentPresenter;
            (DataContext as TableContainer).SelectedCell = c.Content as GridTextContainer;
        }

        private void Containers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            reset();
        }

        private void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // UpdateSize runs only during a recorded drag, with the width and height deltas plus
            // the dragged indices.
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
            // Subtracting 1 maps the splitter's slot back to the line it resizes; the unset axis
            // reads 0 and becomes -1.
            changeingrow = Grid.GetRow(g) - 1;
            changeingcolumn = Grid.GetColumn(g) - 1;
        }
        private void GridSplitter_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            changeingrow = 0;
            changeingcolumn = 0;
        }
        private void dragcomplete(object sender, MouseButtonEventArgs e)
        {
            changeingrow = 0;
            // Mouse-up clears the record, so later size changes are not forwarded.
            changeingcolumn = 0;
        }

	}
}
