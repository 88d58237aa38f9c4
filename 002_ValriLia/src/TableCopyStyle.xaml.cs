/*
 * Dialog for copying properties from the table's selected cell to other cells. The constructor
 * copies the table's fill and border onto a preview border, builds a grid of cell presenters
 * scaled through Helps.FitTosize against a 970 by 490 box with a zoom slider, and then shows
 * itself. Pressing on or dragging across cell tiles toggles each tile's check box. On OK, every
 * focused cell other than the source is unfocused and takes style, text, height or width from the
 * source, as the four check boxes choose; Cancel only unfocuses those cells.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;

namespace ValriLia
{
    public partial class TableCopyStyleDialog : FloatableWindow
    {
        TableContainer table;
        public TableCopyStyleDialog(TableContainer tablecontainer)
		{
            InitializeComponent();

            table = tablecontainer;

            // If the brush or thickness copy fails (e.g. a null Fill), the empty catch leaves the
            // preview border at its defaults and the dialog still opens.
            try
            {
                bo.Background = table.Fill.LayouterBrush;
                bo.BorderBrush = table.BorderBrush.LayouterBrush;
                bo.BorderThickness = new Thickness(table.BorderThickness);
            }
            catch
            {
            }

            DataContext = table;
            Reset();
            // Shows itself from the constructor, so creating the dialog is enough to open it.
            ShowDialog();
        }


        private void Reset()
        {

            // Default star definitions split the preview evenly and ignore stored lengths;
            // Helps.Count supplies how many to add.
            for (int i = 1; i <= Helps.Count(table.Rows); i++)
            {
                LayoutRoot.RowDefinitions.Add(new RowDefinition());
            }
            for (int i = 1; i <= Helps.Count(table.Columns); i++)
            {
                LayoutRoot.ColumnDefinitions.Add(new ColumnDefinition());
            }
            foreach (var c in table.Containers)
            {
                ContentPresenter cc = new ContentPresenter() { Content = c };

                Binding b2 = new Binding();
                b2.Path = new PropertyPath("Column");
                b2.Source = c;
                cc.SetBinding(Grid.ColumnProperty, b2);

                Binding b3 = new Binding();
                b3.Path = new PropertyPath("Row");
                b3.Source = c;
                cc.SetBinding(Grid.RowProperty, b3);

                // Span bindings make merged cells cover the same extent as they do in the table.
                Binding b4 = new Binding();
                b4.Path = new PropertyPath("ColumnSpanForDisplay");
                b4.Source = c;
                cc.SetBinding(Grid.ColumnSpanProperty, b4);

                Binding b5 = new Binding();
                b5.Path = new PropertyPath("RowSpanForDisplay");
                b5.Source = c;
                cc.SetBinding(Grid.RowSpanProperty, b5);

                LayoutRoot.Children.Add(cc);
            }
            // The slider value is the ratio of preview size to table size: a fitted height of 490
            // for a 980-high table gives 0.5, and Maximum never drops below 2.
            var s = Helps.FitTosize(new Size(table.Width, table.Height), new Size(970, 490));
            scc.Height = s.Height;
            scc.Width = s.Width;
            ss.Maximum = Math.Max(2, s.Height / table.Height);
            ss.Value = s.Height / table.Height;
            // Subscribed after Value is set, so the initial value does not run the handler.
            ss.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ss_ValueChanged);
        }

        void ss_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The preview scales linearly: value 1.5 on a 400 by 200 table gives 600 by 300.
            scc.Height = table.Height * e.NewValue;
            scc.Width = table.Width * e.NewValue;
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            var sts = table.SelectedCell;
            // Targets are the focused cells other than the source; each is unfocused as it is
            // processed.
            var ts = from p in table.Containers where p != table.SelectedCell && p.IsFocused == true select p;
            foreach (var c in ts)
            {
                c.IsFocused = false;
                // IsChecked is bool?, and comparing it to true treats an indeterminate box as
                // unchecked.
                if (copystyle.IsChecked == true)
                {
                    c.FontSize = sts.FontSize;
                    c.SetFontFamily(sts.FontFamily);
                    // Brushes are deep-cloned so each target gets its own brush objects instead of
                    // sharing the source's; MakeBrush runs after every field is set.
                    c.ForeFill = Helps.DeepClone(sts.ForeFill);
                    c.Fill = Helps.DeepClone(sts.Fill);
                    c.IsBold = sts.IsBold;
                    c.IsUnderline = sts.IsUnderline;
                    c.IsItalic = sts.IsItalic;
                    c.CharacterSpacing = sts.CharacterSpacing;
                    c.LineHeight = sts.LineHeight;
                    c.TextAlign = sts.TextAlign;
                    c.TextVAlign = sts.TextVAlign;
                    c.PaddingLeft = sts.PaddingLeft;
                    c.PaddingTop = sts.PaddingTop;
                    c.PaddingRight = sts.PaddingRight;
                    c.PaddingBottom = sts.PaddingBottom;
                    c.MakeBrush();
                }
                if (copycontent.IsChecked == true)
                {
                    c.Text = sts.Text;
                }
                if (copyheight.IsChecked == true)
                {
                    c.Height = sts.Height;
                    // Copying the height also sets the model row's length, so the whole row c.Row
                    // takes the source height; width does the same for column c.Column.
                    table.Rows[c.Row].Length = sts.Height;
                }
                if (copywidth.IsChecked == true)
                {
                    c.Width = sts.Width;
                    table.Columns[c.Column].Length = sts.Width;
                }
            }
            // The source is marked focused again after the loop, since only targets were unfocused
            // above.
            sts.IsFocused = true;
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel clears the targets' focus without copying anything and closes without setting
            // DialogResult.
            var ts = from p in table.Containers where p != table.SelectedCell && p.IsFocused == true select p;
            foreach (var c in ts)
            {
                c.IsFocused = false;
            }
            Close();
        }
        /// <summary>
        /// True from a left press on a tile until the next left release on the window; while it is
        /// set, entering a tile toggles it.
        /// </summary>
        bool isselecting = false;
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            isselecting = false;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isselecting = true;
            var h = (sender as Grid).Children.Last() as CheckBox;
            // Toggles the tile grid's last child CheckBox; an indeterminate value stays null.
            h.IsChecked = h.IsChecked == null ? (bool?)null : !(bool)h.IsChecked;
            // Re-marks the source as focused after every toggle, so it keeps IsFocused whatever
            // the tiles changed.
            table.SelectedCell.IsFocused = true;
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            var h = (sender as Grid).Children.Last() as CheckBox;
            // During a drag, each entry toggles once, so re-entering a tile flips it back.
            if (isselecting)
            {
                h.IsChecked = h.IsChecked == null ? (bool?)null : !(bool)h.IsChecked;
            }
            table.SelectedCell.IsFocused = true;
        }
    }
}
