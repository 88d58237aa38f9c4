/*
 * Draws a TableContainer taken from the DataContext as a Grid. Its Rows and Columns become
 * star-sized grid rows and columns, and each item in Containers gets a ContentPresenter placed by
 * bindings to its own Row, Column and span properties. Transparent rectangles sized from each
 * Length are laid along the first row and the first column. Loaded must set the shared table field
 * before Reset runs, and every change to Rows or Columns triggers a full rebuild until Unloaded
 * detaches the handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Collections.Specialized;
using LoginInterFace;
using GeneralInterFace;

using System.Windows.Data;

namespace ValriLia
{
    public partial class TableControl : UserControl
    {
        /// <summary>
        /// Set on Loaded and null until then, which Unloaded checks before detaching.
        /// </summary>
        TableContainer table;
        public TableControl()
        {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(TableControl_Unloaded);
        }

        void TableControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.table == null)
            {
                return;
            }
            // A newly created delegate can remove the handler because delegate equality compares
            // target and method. Detaching here keeps a later Loaded from leaving two handlers,
            // each of which would rebuild the grid.
            this.table.Rows.CollectionChanged -= new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
            this.table.Columns.CollectionChanged -= new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
            this.table = this.DataContext as TableContainer;
            Reset();
            // Handlers are attached only after the first Reset, and only to Rows and Columns, so a
            // change to Containers alone does not rebuild the grid.
            this.table.Rows.CollectionChanged += new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
            this.table.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler(Containers_CollectionChanged);
        }

        void Reset()
        {
            // All children and definitions are cleared, so each rebuild starts from an empty grid
            // and drops earlier presenters and bindings.
            this.LayoutRoot.Children.Clear();
            this.LayoutRoot.RowDefinitions.Clear();
            this.LayoutRoot.ColumnDefinitions.Clear();
            foreach (TableSchemal item in this.table.Rows)
            {
                // Star sizing shares space by ratio: rows with Length 1 and 3 get one quarter and
                // three quarters of the height.
                this.LayoutRoot.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(item.Length, GridUnitType.Star)
                });
            }           

            foreach (var item in this.table.Columns)
            {
                this.LayoutRoot.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(item.Length, GridUnitType.Star)
                });
            }

            

            foreach (var item in this.table.Containers)
            {
                // Position and span are bound to the item itself rather than copied, so the
                // presenter follows the item's current values.
                ContentPresenter presenter = new ContentPresenter() { Content = item };

                Binding b0 = new Binding();
                b0.Path = new PropertyPath("Column");
                b0.Source = item;

                presenter.SetBinding(Grid.ColumnProperty, b0);

                Binding b1 = new Binding();
                b1.Path = new PropertyPath("ColumnSpanForDisplay");
                b1.Source = item;
                presenter.SetBinding(Grid.ColumnSpanProperty, b1);

                Binding b2 = new Binding();
                b2.Path = new PropertyPath("Row");
                b2.Source = item;
                presenter.SetBinding(Grid.RowProperty, b2);


                Binding b3 = new Binding();
                b3.Path = new PropertyPath("RowSpanForDisplay");
                b3.Source = item;
                presenter.SetBinding(Grid.RowSpanProperty, b3);

                this.LayoutRoot.Children.Add(presenter);
            }


            int index = 0;
            foreach (var item in this.table.Columns)
            {
                // Added after the presenters, these rectangles sit above them in z-order, and a
                // Transparent brush, unlike a null fill, still takes hit tests. Width is Length in
                // device-independent units, not a star share.
                Rectangle rect = new Rectangle() { Fill = new SolidColorBrush(Colors.Transparent) };
                Grid.SetRow(rect, 0);
                Grid.SetColumn(rect, index);
                Binding b = new Binding();
                b.Path = new PropertyPath("Length");
                b.BindsDirectlyToSource = true;
                b.Source = item;
                rect.SetBinding(Rectangle.WidthProperty, b);
                this.LayoutRoot.Children.Add(rect);
                index++;
            }


            int cIndex = 0;
            foreach (var item in this.table.Rows)
            {
                Rectangle rect = new Rectangle() { Fill = new SolidColorBrush(Colors.Transparent) };
                // cIndex places one rectangle per row down column 0, mirroring the column loop
                // above.
                Grid.SetRow(rect, cIndex);
                Grid.SetColumn(rect, 0);
                Binding b = new Binding();
                b.Path = new PropertyPath("Length");
                b.BindsDirectlyToSource = true;
                b.Source = item;
                rect.SetBinding(Rectangle.HeightProperty, b);
                this.LayoutRoot.Children.Add(rect);
                cIndex++;
            }

        }

        private void Containers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            // Any change, whatever its action, rebuilds the whole grid.
            Reset();
        }
    }
}
