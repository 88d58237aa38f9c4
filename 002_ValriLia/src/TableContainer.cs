/*
 * Models an editable table as a flat list of GridTextContainer cells laid over two lists of
 * TableSchemal track lengths, one for rows and one for columns, where each cell's Row and Column
 * index those lists and its spans say how many tracks it covers. Structural commands (insert,
 * delete, merge, unmerge, moving row and column blocks) rewrite cell coordinates, spans and track
 * lists, after which ResetTable recomputes every cell's size from the track lengths and sets its
 * edge alignment. The Width and Height setters scale tracks and cells proportionally, while
 * UpdateSize shifts a single track by an offset. Most content operations, such as text
 * replacement, fonts, images and disposal, are passed on to each cell in turn.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace ValriLia
{
    /// <summary>
    /// The constructor creates one cell per row and column position, and the insert methods add one
    /// per position of the new track. A cell absorbed by a merge stays in the list with RowSpan and
    /// ColumnSpan of 0, and its area is covered by the merging cell's spans.
    /// </summary>
    [DataContract]
    public class TableContainer : ContainerBase
    {
        /// <summary>
        /// Builds a rowcount by columncount grid of equal tracks filling tablewidth by tableheight.
        /// Both counts must be at least 1, because the first cell is selected at the end.
        /// </summary>
        public TableContainer(int rowcount, int columncount, double tablewidth, double tableheight)
        {
            // Undo is switched off for the whole setup and back on at the end, so assignments such
            // as BorderThickness below run while IsUndoEnable is false.
            UndoManager.IsUndoEnable = false;
            // The ID is a new GUID's text with ".png" appended; UserName is taken from the current
            // WebContext user, which IsAuthor later compares against.
            this.ID = Guid.NewGuid() + ".png";
            UserName = WebContext.Current.User.Name;
            this.IsLocal = true;
            width = tablewidth;
            height = tableheight;
            containers = new ObservableCollection<GridTextContainer>();
            // Tracks share the space evenly: 3 rows in a height of 300 give 100 each, and 4
            // columns in a width of 200 give 50 each.
            double rowheight = tableheight / rowcount;
            double columnlength = tablewidth / columncount;
            // Cells are appended row by row, so in a new table the cell at row r and column c sits
            // at index r * columncount + c; with 3 columns, row 1 column 2 is at index 5.
            for (int r = 0; r < rowcount; r++)
            {
                rows.Add(new TableSchemal() { Length = rowheight });
                for (int c = 0; c < columncount; c++)
                {
                    GridTextContainer cell = new GridTextContainer(r, c, columnlength, rowheight);
                    // Every cell shares the table's borderBrush; MakeBrush and ResetBorder assign
                    // it again later.
                    cell.BorderBrush = borderBrush;
                    containers.Add(cell);

                }
            }
            // Runs from 1 to columncount inclusive, adding one column entry per column.
            for (int c = 1; c <= columncount; c++)
            {
                columns.Add(new TableSchemal() { Length = columnlength });
            }
            SelectedCell = containers[0];
            Fill.SolidColor = Colors.White;
            Fill.TypeBrush = TypeBrush.TransParent;
            // Goes through the BorderThickness setter, which rounds the value and calls
            // ResetTable.
            this.BorderThickness = 1;
            // Sizes every cell from the row and column lengths and sets its edge alignments; reset
            // then sets width and height to the track sums.
            ResetTable();
            UndoManager.IsUndoEnable = true;
        }
        /// <summary>
        /// Returns the base result in both branches, so the table adds no image types of its own.
        /// </summary>
        public override ImageType GetImageType(ImageBrushValue imagebrush)
        {
            ImageType type = base.GetImageType(imagebrush);
            if (type != ImageType.NotFoundImage) return type;
            return ImageType.NotFoundImage;
        }
        /// <summary>
        /// Brushes belonging to the table itself, its fill or its border, are fitted to the whole
        /// table's size; any other brush is passed to the selected cell's FitSize.
        /// </summary>
        public override Size FitSize(Size prisonsize, ImageBrushValue brush)
        {
            if (brush == Fill.ImageBrushValue || brush == borderBrush.ImageBrushValue) return Helps.FitTosize(new Size(width, height), prisonsize);
            return SelectedCell.FitSize(prisonsize, brush);
        }
        /// <summary>
        /// Runs the replacement in every cell in list order; ReplaceAllText and ReplaceSplitText
        /// below pass on to the cells the same way.
        /// </summary>
        public override void ReplaceText(string searchtext, string newtext, bool isignoreupper)
        {
            foreach (var item in containers)
            {

                item.ReplaceText(searchtext, newtext, isignoreupper);

            }
        }
        public override void ReplaceAllText(string oldtext, string newtext, Type type)
        {
            foreach (var item in containers)
            {
                item.ReplaceAllText(oldtext, newtext, type);
            }
        }
        public override void ReplaceSplitText(string newtext)
        {
            foreach (var item in containers)
            {
                item.ReplaceSplitText(newtext);
            }
        }
        /// <summary>
        /// Hides every cell without touching the table's own visibility; SetChildRenVisible sets
        /// them all back to Visible.
        /// </summary>
        public void SetChildRenCollapsed()
        {
            foreach (var item in containers)
            {
                item.IsVisible = Visibility.Collapsed;
            }
        }
        public void SetChildRenVisible()
        {
            foreach (var item in containers)
            {
                item.IsVisible = Visibility.Visible;
            }
        }
        /// <summary>
        /// Adds the cells, not the table itself, so callers see each cell as a separate text
        /// container.
        /// </summary>
        public override void GetTextContainers(List<ContainerBase> texts)
        {
            texts.AddRange(Containers.ToList());
        }
        /// <summary>
        /// Stops at the first cell that contains the text; a table with no cells returns false.
        /// </summary>
        public override bool IsContentText(string searchtext, bool isignoreupper)
        {
            foreach (var item in containers)
            {
                if (item.IsContentText(searchtext, isignoreupper)) return true;
            }
            return false;
        }
        /// <summary>
        /// Yields the same value as base.IsFormatFirst in both branches.
        /// </summary>
        public override bool IsFormatFirst()
        {
            bool type = base.IsFormatFirst();
            if (type) return type;
            return false;
        }
        internal override void ReplaceR2N()
        {
            foreach (var item in this.Containers)
            {
                item.ReplaceR2N();
            }
        }
        /// <summary>
        /// Renames the table's own image references through the base class, then each cell's; the
        /// null check lets this run after Dispose has set Containers to null.
        /// </summary>
        internal override void RenameImageReferences(Func<string, string> rename)
        {
            base.RenameImageReferences(rename);
            if (this.containers != null)
            {
                foreach (var item in this.Containers)
                {
                    item.RenameImageReferences(rename);
                }
            }
        }
        /// <summary>
        /// Starts editing in the selected cell, which must not be null.
        /// </summary>
        public override void Edit()
        {
            selectedCell.Edit();
        }
        /// <summary>
        /// Rebuilds the base brushes, then each cell's, and gives each cell the table's borderBrush
        /// again. Any exception inside the loop, such as the index error on an empty table, is
        /// caught and dropped, so cells after a failing one keep their previous brushes and the
        /// selection is not reset.
        /// </summary>
        public override void MakeBrush()
        {
            base.MakeBrush();
            try
            {
                foreach (var item in containers)
                {

                    item.MakeBrush();
                    item.BorderBrush = borderBrush;
                }
                SelectedCell = containers[0];
            }
            catch
            {

            }
        }
        /// <summary>
        /// Each cell appends to the same usedfonts list in turn; UsedFontText does the same with
        /// the texts list.
        /// </summary>
        public override void UsedFonts(List<FontClass> usedfonts)
        {
            foreach (var item in Containers)
            {
                item.UsedFonts(usedfonts);
            }
        }
        public override void UsedFontText(List<ITextContainer> texts)
        {
            foreach (GridTextContainer textbox in Containers)
            {
                textbox.UsedFontText(texts);
            }
        }
        /// <summary>
        /// Recomputes sizes before borders; it does nothing while containers is null, as after
        /// Dispose.
        /// </summary>
        public void ResetTable()
        {
            if (containers == null) return;
            tableresetsize();
            ResetBorder();
        }
        /// <summary>
        /// Gives each cell the table's border brush and thickness and marks cells on the last row
        /// or last column with Bottom or Right, all others with Stretch.
        /// </summary>
        void ResetBorder()
        {
            foreach (var container in containers)
            {
                container.BorderBrush = borderBrush;
                container.BorderThickness = BorderThickness;
                // Three tests mark a cell as bottom edge: a single-row table, a cell whose span
                // ends on the last row, or a cell anchored on the last row. The third catches
                // absorbed cells: with 3 rows, a cell at row 2 with RowSpan 0 gives 2 + 0 = 2 and
                // misses the second test, but 2 + 1 = 3 passes the third. A cell at row 1 with
                // RowSpan 2 passes the second, as 1 + 2 = 3.
                if (Helps.Count(this.rows) == 1)
                {
                    container.TopBottomPosition = VerticalAlignment.Bottom;
                }
                else if (container.Row + container.RowSpan == Helps.Count(this.rows))
                {
                    container.TopBottomPosition = VerticalAlignment.Bottom;
                }
                else if (container.Row + 1 == Helps.Count(this.rows))//最后一行
                {
                    container.TopBottomPosition = VerticalAlignment.Bottom;
                }
                else
                {
                    container.TopBottomPosition = VerticalAlignment.Stretch;
                }

                // The same three tests decide the right edge, measured against the column count.
                if (Helps.Count(this.Columns) == 1)
                {
                    container.LeftRightPosition = HorizontalAlignment.Right;
                }
                else if (container.Column + container.ColumnSpan == Helps.Count(this.Columns))
                {
                    container.LeftRightPosition = HorizontalAlignment.Right;
                }
                else if (container.Column + 1 == Helps.Count(this.Columns))
                {
                    container.LeftRightPosition = HorizontalAlignment.Right;
                }
                else
                {
                    container.LeftRightPosition = HorizontalAlignment.Stretch;
                }
            }
        }
        /// <summary>
        /// Serialized property; the stored value is rounded to one decimal.
        /// </summary>
        [DataMember]
        public override double BorderThickness
        {
            get
            {
                return borderThickness;
            }
            set
            {
                // Once init is true, a thickness more than half the width or the height is
                // ignored; with width 10, a value of 6 gives 12 > 10 and the call returns without
                // change.
                if ((width < value * 2) && init) return;
                if ((height < value * 2) && init) return;
                // Compares against the rounded value, so 1.04 counts as equal to 1.0 and nothing
                // happens; the undo entry records the unrounded value passed in.
                if (borderThickness != Math.Round(value, 1))
                {
                    AddUndo(this, "BorderThickness", borderThickness, value);
                    borderThickness = Math.Round(value, 1);
                    RaisePropertyChanged("BorderThickness");
                    RaisePropertyChanged("ClipRect");
                    RaisePropertyChanged("ClipRect1");
                    RaisePropertyChanged("ClipRadius");
                    // Pushes the new thickness to every cell and recomputes sizes.
                    ResetTable();
                }
                // Set after any call that passes the size guards, whether or not the value
                // changed, so after the first such call the guards apply.
                init = true;
            }
        }
        /// <summary>
        /// True only when the UserName stored with the table equals the current WebContext user's
        /// name.
        /// </summary>
        public bool IsAuthor
        {
            get
            {
                if (UserName!=WebContext.Current.User.Name) return false;
                return true;
            }
        }
        /// <summary>
        /// ID, UserName and IsLocal are serialized with the table; the constructor sets all three.
        /// </summary>
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public bool IsLocal { get; set; }
        /// <summary>
        /// Gathers the base names and every cell's names, then drops null entries and names without
        /// a dot and removes duplicates, so a name used by several cells is listed once.
        /// </summary>
        public override List<string> GetImageNameList(bool isincludeBrushTypeNotImage)
        {
            List<string> names = base.GetImageNameList(isincludeBrushTypeNotImage);


            foreach (var item in containers)
            {
                names.AddRange(item.GetImageNameList(isincludeBrushTypeNotImage));
            }
            names = names.Where(p => p != null && p.Contains(".")).Distinct().ToList();
            return names;
        }
        /// <summary>
        /// Unlike GetImageNameList, this list is not deduplicated: an image used by two cells
        /// appears twice.
        /// </summary>
        public override List<BaseImage> GetImages()
        {
            List<BaseImage> list = base.GetImages();

            foreach (var item in containers)
            {
                list.AddRange(item.GetImages());
            }
            return list;
        }
        /// <summary>
        /// Skips when containers is null; each cell appends its texts to the shared list.
        /// </summary>
        public override void GetContainerTextsForReplace(List<string> texts)
        {
            if (this.containers != null)
            {
                foreach (var item in this.Containers)
                {
                    item.GetContainerTextsForReplace(texts);
                }
            }
        }
        public override void ClearData()
        {
            base.ClearData();
            foreach (var item in containers)
            {
                item.ClearData();
            }
        }
        /// <summary>
        /// Applies to the table's base part first, then to each cell; the overload below passes
        /// imageid through the same way.
        /// </summary>
        public override void SetUsedTime()
        {
            base.SetUsedTime();
            foreach (var item in containers)
            {
                item.SetUsedTime();
            }
        }
        public override void SetUsedTime(string imageid)
        {
            base.SetUsedTime(imageid);
            foreach (var item in containers)
            {
                item.SetUsedTime(imageid);
            }
        }

        #region 固定属性
        /// <summary>
        /// Serialized cell list; the setter replaces the collection without raising a change
        /// notification.
        /// </summary>
        [DataMember]
        public ObservableCollection<GridTextContainer> Containers
        {
            get { return containers; }
            set { containers = value; }
        }
        /// <summary>
        /// Returns null instead of throwing when the list is empty or null, because any exception
        /// from the index is caught.
        /// </summary>
        public GridTextContainer FirstContainer
        {
            get
            {
                try
                {
                    return containers[0];
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Tracks the focused cell and keeps IsFocused in step with it.
        /// </summary>
        public GridTextContainer SelectedCell
        {
            get { return selectedCell; }
            set
            {
                // The old cell loses focus before the new value is checked.
                if (selectedCell != null)
                {
                    selectedCell.IsFocused = false;

                }
                // A cell with CellOpacity 0 cannot be selected; the setter returns after
                // unfocusing the old cell, which stays stored in selectedCell without focus.
                if (value.CellOpacity == 0) return;
                selectedCell = value;
                selectedCell.IsFocused = true;
                RaisePropertyChanged("SelectedCell");
            }
        }
        /// <summary>
        /// Row track lengths indexed by cell Row; Columns below does the same for cell Column. Both
        /// setters replace the lists without notification.
        /// </summary>
        [DataMember]
        public ObservableCollection<TableSchemal> Rows
        {
            get { return rows; }
            set { rows = value; }
        }
        [DataMember]
        public ObservableCollection<TableSchemal> Columns
        {
            get { return columns; }
            set { columns = value; }
        }
        /// <summary>
        /// Serialized width; the getter rounds to a whole number while the field keeps full
        /// precision.
        /// </summary>
        [DataMember]
        public override double Width
        {
            get
            {
                return Math.Round(width, 0);
            }
            set
            {
                if (width != value)
                {
                    // Scales columns and cells by the ratio of new to old width: going from 200 to
                    // 300 gives 1.5, so a column of 50 becomes 75 and a cell of 100 becomes 150.
                    // Cell heights and fonts are left alone.
                    double percentage = value / width;
                    width = value;
                    RaisePropertyChanged("Width");
                    RaiseEffectsPropertyChanged();
                    if (columns != null)
                    {
                        foreach (var item in columns)
                        {
                            item.Length *= percentage;
                        }
                    }
                    if (containers != null)
                    {
                        foreach (var item in containers)
                        {
                            item.Width = item.Width * percentage;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Serialized height, rounded in the getter like Width.
        /// </summary>
        [DataMember]
        public override double Height
        {
            get
            {
                return Math.Round(height, 0);
            }
            set
            {
                if (height != value)
                {
                    // Uses the ratio of new to old height for row lengths and cell heights, e.g.
                    // 300 to 150 gives 0.5, and unlike Width also scales each cell's LineHeight
                    // and FontSize, so a font size of 12 becomes 6.
                    double percentage = value / height;
                    height = value;
                    RaisePropertyChanged("Height");
                    RaiseEffectsPropertyChanged();
                    if (rows != null)
                    {
                        foreach (var item in rows)
                        {
                            item.Length *= percentage;
                        }
                    }
                    if (containers != null)
                    {
                        foreach (var item in containers)
                        {
                            item.Height *= percentage;
                            item.LineHeight *= percentage;
                            item.FontSize *= percentage;
                        }
                    }
                }
            }
        }
        #endregion
        #region 命令

        /// <summary>
        /// Created on first use and reused; its string parameter picks the operation in insert.
        /// </summary>
        public ICommand InsertCommand
        {
            get
            {
                if (insertCommand == null)
                {
                    insertCommand = new ExcuteParaCommand(insert);
                }
                return insertCommand;
            }
        }
        //插入删除等命令
        private void insert(Object p)
        {
            // The parameter is cast to string and lower-cased, so "InsertBeforeRow" and
            // "insertbeforerow" select the same case.
            string insertpara = ((string)p).ToLower();
            switch (insertpara)
            {

                // Every structural case is followed by ResetTable, which recomputes cell sizes
                // from the changed track lengths and refreshes edge alignments.
                case "insertbeforerow":
                    instertBeforRow();
                    ResetTable();
                    break;
                case "insertafterrow":
                    insterAfterRow();
                    ResetTable();
                    break;
                case "delrow":
                    delRow();
                    ResetTable();
                    break;
                case "delcolumn":
                    delColumn();
                    ResetTable();
                    break;
                case "insertbeforecolumn":
                    instertBeforColumn();
                    ResetTable();
                    break;
                case "insertaftercolumn":
                    instertAfterColumn();
                    ResetTable();
                    break;
                case "spanright":
                    SpanRight();
                    ResetTable();
                    break;
                case "spanbottom":
                    SpanBottom();
                    ResetTable();
                    break;
                case "unspan":
                    UnSpan();
                    ResetTable();
                    break;
                // Opens the style dialog on this table; the layout does not change, so there is no
                // ResetTable.
                case "copystyle":
                    copystyle();
                    break;
                // An unknown parameter only shows an error message.
                default:
                    MessageBox.Show("参数错误!");
                    break;
            }
        }

        /// <summary>
        /// Resets to 1 by 1 every cell anchored inside the selected cell's area, the selected cell
        /// included. With the selection at row 1, column 1 spanning 2 by 2, the cells at (1,1),
        /// (1,2), (2,1) and (2,2) all become single cells again.
        /// </summary>
        private void UnSpan()
        {
            List<GridTextContainer> cells = containers.Where(p => p.Column >= selectedCell.Column && p.Row >= selectedCell.Row && p.Column < selectedCell.Column + selectedCell.ColumnSpan && p.Row < selectedCell.Row + selectedCell.RowSpan).ToList();
            foreach (var c in cells)
            {
                c.RowSpan = 1;
                c.ColumnSpan = 1;
            }
        }
        /// <summary>
        /// Merges the block directly below the selection into it, provided that block lines up
        /// exactly with the selection's columns.
        /// </summary>
        private void SpanBottom()
        {
            // Candidates are the cells anchored on the first row below the selection, within its
            // columns, ordered left to right.
            List<GridTextContainer> cells = containers.Where(p => p.Column >= selectedCell.Column && p.Column < selectedCell.Column + selectedCell.ColumnSpan && p.Row == selectedCell.Row + selectedCell.RowSpan).OrderBy(p => p.Column).ToList();
            if (Helps.Count(cells) == 0) { MessageBox.Show("下方没有单元格"); return; }
            // The leftmost candidate must have a nonzero CellOpacity.
            if (cells.First().CellOpacity == 0) { MessageBox.Show("请先拆分下方单元格"); return; }
            // The local rows shadows the field and holds the leftmost candidate's RowSpan, which
            // every candidate with a nonzero ColumnSpan must match.
            int rows = cells.First().RowSpan; int span = 0;
            foreach (var item in cells)
            {
                if (rows != item.RowSpan && item.ColumnSpan != 0) { MessageBox.Show("请先拆分下方单元格"); return; }
                span += item.ColumnSpan;
            }
            // Candidate ColumnSpans must add up to the selection's width, with absorbed cells
            // counting 0. Example: selection at (0,0) with ColumnSpan 2 and RowSpan 1, and below
            // it (1,0) and (1,1) each 1 by 1; the sum is 2, so the selection's RowSpan becomes 1 +
            // 1 = 2.
            if (span != selectedCell.ColumnSpan) { MessageBox.Show("请先拆分下方单元格"); return; }
            selectedCell.RowSpan += cells.First().RowSpan;

            // The absorbed cells keep their places with spans of 0, so tableresetsize and
            // ResetBorder still visit them.
            foreach (var item in cells)
            {
                item.ColumnSpan = 0;
                item.RowSpan = 0;
            }
        }
        /// <summary>
        /// Mirrors SpanBottom across the diagonal: the cells in the column just right of the
        /// selection, within its rows, must have matching ColumnSpans and RowSpans summing to the
        /// selection's RowSpan; the selection's ColumnSpan then grows by the first one's
        /// ColumnSpan, and the absorbed cells get spans of 0.
        /// </summary>
        private void SpanRight()
        {
            List<GridTextContainer> cells = containers.Where(p => p.Row >= selectedCell.Row && p.Row < selectedCell.Row + selectedCell.RowSpan && p.Column == selectedCell.Column + selectedCell.ColumnSpan).OrderBy(p => p.Row).ToList();
            if (Helps.Count(cells) == 0) { MessageBox.Show("右侧没有单元格"); return; }
            if (cells.First().CellOpacity == 0) { MessageBox.Show("请先拆分右侧单元格"); return; }
            int columns = cells.First().ColumnSpan; int span = 0;
            foreach (var item in cells)
            {
                if (columns != item.ColumnSpan && item.RowSpan != 0) { MessageBox.Show("请先拆分右侧单元格"); return; }
                span += item.RowSpan;
            }
            if (span != selectedCell.RowSpan) { MessageBox.Show("请先拆分右侧单元格"); return; }
            selectedCell.ColumnSpan += cells.First().ColumnSpan;

            foreach (var item in cells)
            {
                item.ColumnSpan = 0;
                item.RowSpan = 0;
            }
        }

        public void replacefamilytoid()
        {
            foreach (GridTextContainer gtc in this.Containers)
            {
                gtc.replacefamilytoid();
            }
        }
        /// <summary>
        /// Collects each cell's FontClass once: a font already in the list, by FontClass equality,
        /// is not added again.
        /// </summary>
        public ObservableCollection<FontClass> getandreplacefamilytoid()
        {
            ObservableCollection<FontClass> list = new ObservableCollection<FontClass>();
            FontClass tempfc;
            foreach (GridTextContainer gtc in this.Containers)
            {
                tempfc = gtc.getandreplacefamilytoid();
                if (!list.Contains(tempfc))
                {
                    list.Add(tempfc);
                }
            }
            return list;
        }

        /// <summary>
        /// After the base resize, divides each cell's font size and paddings by the smaller of the
        /// two scale values. With width scale 2 and height scale 0.5, scale is 0.5, so a font size
        /// of 12 becomes 24 and a padding of 4 becomes 8.
        /// </summary>
        public override void ReSize(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
            double scale = Math.Min(widthscaleValue, heightscaleValue);
            foreach (GridTextContainer gtc in this.Containers)
            {
                gtc.FontSize /= scale;
                gtc.PaddingLeft /= scale;
                gtc.PaddingTop /= scale;
                gtc.PaddingRight /= scale;
                gtc.PaddingBottom /= scale;
            }
            ResetTable();
        }

        /// <summary>
        /// Same as ReSize but leaves font sizes as they are; only the paddings are divided by the
        /// scale.
        /// </summary>
        public void ReSize1(double startLeftFrom, double startTopFrom, double widthscaleValue, double heightscaleValue)
        {
            base.ReSize(startLeftFrom, startTopFrom, widthscaleValue, heightscaleValue);
            double scale = Math.Min(widthscaleValue, heightscaleValue);
            foreach (GridTextContainer gtc in this.Containers)
            {
                gtc.PaddingLeft /= scale;
                gtc.PaddingTop /= scale;
                gtc.PaddingRight /= scale;
                gtc.PaddingBottom /= scale;
            }
            ResetTable();
        }

        /// <summary>
        /// Sets each cell's size to the total length of the tracks it covers, then updates the
        /// table size through reset. The locals width and height shadow the fields, which only
        /// reset changes here.
        /// </summary>
        private void tableresetsize()
        {
            foreach (var cell in containers)
            {
                double width = 0;
                double height = 0;
                // A cell with span 0 is given its own single track. With column lengths 40, 60 and
                // 80, a cell at column 1 with ColumnSpan 2 gets 60 + 80 = 140, while a cell at
                // column 2 with ColumnSpan 0 gets 80.
                if (cell.ColumnSpan == 0)
                {
                    width += columns[cell.Column].Length;
                }
                else
                {
                    for (int c = cell.Column; c < cell.Column + cell.ColumnSpan; c++)
                    {
                        width += columns[c].Length;
                    }
                }
                if (cell.RowSpan == 0)
                {
                    height += rows[cell.Row].Length;
                }
                else
                {
                    for (int r = cell.Row; r < cell.Row + cell.RowSpan; r++)
                    {
                        height += rows[r].Length;
                    }
                }
                cell.Width = width;
                cell.Height = height;
            }
            reset();
        }

        /// <summary>
        /// Recalculates the table size as the sum of row lengths and of column lengths and notifies
        /// both properties, bypassing the scaling setters.
        /// </summary>
        public void reset()
        {
            double height = rows.Sum(p => p.Length);
            double width = columns.Sum(p => p.Length);
            this.width = width;
            this.height = height;
            RaisePropertyChanged("Width");
            RaisePropertyChanged("Height");
        }
        private void copystyle()
        {
            new TableCopyStyleDialog(this);
        }
        /// <summary>
        /// Deletes the rows covered by the selected cell. Step order matters: spans and heights are
        /// fixed while rows and cells still have their old numbering, and only then are cells
        /// removed and shifted and the track entries deleted.
        /// </summary>
        private void delRow()
        {
            if (Helps.Count(this.Rows) == 1)
            {
                MessageBox.Show("仅剩一行，无法删除"); return;
            }
            // Refuses when the selection spans every row, since nothing would remain.
            if (Helps.Count(this.Rows) == selectedCell.RowSpan)
            {
                MessageBox.Show("删除将没任何行，删除失败"); return;
            }
            // Cancel in the confirmation box stops before anything changes.
            if (MessageBox.Show("本操作无法恢复，是否删除行？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return;
            }
            // For a selection at row 2 with RowSpan 2, rows 2 to 3 are deleted and span is 2.
            int mindelrow = selectedCell.Row;
            int maxdelrow = selectedCell.Row + selectedCell.RowSpan - 1;
            int span = selectedCell.RowSpan;

            // Cells starting above and reaching into the deleted rows lose the overlap from their
            // span and height. A cell at row 1 with RowSpan 4 covers rows 1 to 4; the overlap is
            // min(2, 1 + 4 - 2) = 2, so its RowSpan becomes 2 and the lengths of rows 2 and 3 come
            // off its height.
            List<GridTextContainer> rs = containers.Where(p => p.Row < mindelrow && p.Row + p.RowSpan > mindelrow).ToList();
            foreach (var item in rs)
            {
                int delspan = Math.Min(span, item.Row + item.RowSpan - mindelrow);
                item.RowSpan -= delspan;
                for (int delrow = 0; delrow < delspan; delrow++)
                {
                    item.Height -= rows[mindelrow + delrow].Length;
                }
            }

            // Cells anchored in the deleted rows but reaching past them hand their remainder to
            // the cell just below in the same column. A cell at row 3 with RowSpan 3 covers rows 3
            // to 5; the cell at row 4 takes RowSpan 3 + 3 - 1 - 3 = 2 and the same ColumnSpan.
            foreach (var cell in containers.Where(p => p.Row >= mindelrow && p.Row <= maxdelrow && p.Row + p.RowSpan - 1 > maxdelrow))
            {
                GridTextContainer pcell = containers.OrderBy(p => p.Column).FirstOrDefault(p => p.Column == cell.Column && p.Row == maxdelrow + 1);
                if (pcell != null)
                {
                    pcell.RowSpan = cell.Row + cell.RowSpan - 1 - maxdelrow;
                    pcell.ColumnSpan = cell.ColumnSpan;
                }
            }

            // Removes every cell anchored in the deleted rows, the selected cell included.
            List<GridTextContainer> cells = containers.Where(p => p.Row >= mindelrow && p.Row <= maxdelrow).ToList();

            foreach (var item in cells)
            {
                containers.Remove(item);
            }
            // Cells further down move up by the number of deleted rows, so their Row again indexes
            // the shortened Rows list.
            var moveCells = containers.Where(p => p.Row > maxdelrow);
            foreach (var item in moveCells)
            {
                item.Row -= span;
            }
            // Collects the track entries first and removes them afterward, since removing by index
            // inside the loop would shift the positions still to be read.
            List<TableSchemal> selectedrows = new List<TableSchemal>();
            for (int i = mindelrow; i <= maxdelrow; i++)
            {
                selectedrows.Add(Rows[i]);
            }
            foreach (var item in selectedrows)
            {
                rows.Remove(item);
            }
            // The removed selected cell still holds its height, the total of the deleted rows,
            // which comes off the table height; the first remaining cell is then selected.
            this.height -= selectedCell.Height;
            RaisePropertyChanged("Height");
            SelectedCell = containers[0];


        }
        /// <summary>
        /// Column counterpart of delRow, with the same step order: shorten cells reaching into the
        /// deleted columns, hand the remainder of cells crossing the right edge to the next column,
        /// remove, shift left, drop the column entries, and take the selected cell's width off the
        /// table width.
        /// </summary>
        private void delColumn()
        {
            if (Helps.Count(this.Columns) == 1)
            {
                MessageBox.Show("仅剩一列，无法删除"); return;
            }
            if (Helps.Count(this.Columns) == selectedCell.ColumnSpan)
            {
                MessageBox.Show("删除将没任何行，删除失败"); return;
            }
            if (MessageBox.Show("本操作无法恢复，是否删除列？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return;
            }
            int mindelcolumn = selectedCell.Column;
            int maxdelcolumn = selectedCell.Column + selectedCell.ColumnSpan - 1;
            int span = selectedCell.ColumnSpan;




            List<GridTextContainer> cs = containers.Where(p => p.Column < mindelcolumn && p.Column + p.ColumnSpan > mindelcolumn).ToList();
            foreach (var item in cs)
            {
                int delspan = Math.Min(span, item.Column + item.ColumnSpan - mindelcolumn);
                item.ColumnSpan -= delspan;
                for (int delcolumn = 0; delcolumn < delspan; delcolumn++)
                {
                    item.Width -= columns[mindelcolumn + delcolumn].Length;
                }
            }



            foreach (var cell in containers.Where(p => p.Column >= mindelcolumn && p.Column <= maxdelcolumn && p.Column + p.ColumnSpan - 1 > maxdelcolumn))
            {
                GridTextContainer pcell = containers.OrderBy(p => p.Row).FirstOrDefault(p => p.Row == cell.Row && p.Column == maxdelcolumn + 1);
                if (pcell != null)
                {
                    pcell.ColumnSpan = cell.Column + cell.ColumnSpan - 1 - maxdelcolumn;
                    pcell.RowSpan = cell.RowSpan;
                }
            }
            List<GridTextContainer> cells = containers.Where(p => p.Column >= mindelcolumn && p.Column <= maxdelcolumn).ToList();
            foreach (var item in cells)
            {
                containers.Remove(item);
            }
            var moveCells = containers.Where(p => p.Column > maxdelcolumn);
            foreach (var item in moveCells)
            {
                item.Column -= span;
            }
            List<TableSchemal> selectedcolumns = new List<TableSchemal>();
            for (int i = mindelcolumn; i <= maxdelcolumn; i++)
            {
                selectedcolumns.Add(Columns[i]);
            }
            foreach (var item in selectedcolumns)
            {
                columns.Remove(item);
            }
            this.width -= selectedCell.Width;
            RaisePropertyChanged("Width");
            SelectedCell = containers[0];
        }
        /// <summary>
        /// Inserts a row above the nearest row, at or above the selection, that has as many cells
        /// with RowSpan 1 as there are columns; absorbed cells and cells reaching downward are not
        /// counted.
        /// </summary>
        private void instertBeforRow()
        {
            // Rows are grouped and scanned from the selected row upward, so the first qualifying
            // group is the closest one.
            var groups = containers.Where(cs => cs.Row <= selectedCell.Row).OrderByDescending(cs => cs.Row).GroupBy(cs => cs.Row).Select(gs => new { row = gs.Key, rows = gs });
            int? currentrow = null;
            foreach (var group in groups)
            {
                int count = Helps.Count(group.rows.Where(p => p.RowSpan == 1));
                if (count == Helps.Count(columns))
                {
                    currentrow = group.row; break;
                }
            }
            // With no qualifying row, the new row goes on top: every cell moves down one, the
            // cells now in row 1 are cloned into row 0 as single cells, each inserted just before
            // its source, and the first row's entry is cloned for the new track.
            if (currentrow == null)
            {
                foreach (var item in containers)
                {
                    item.Row += 1;
                }
                List<GridTextContainer> bs = containers.Where(p => p.Row == 1).OrderBy(p => p.Column).ToList();
                foreach (var item in bs)
                {
                    GridTextContainer gtc = Helps.DeepClone(item);
                    gtc.Row = 0;
                    gtc.RowSpan = 1;
                    gtc.ColumnSpan = 1;
                    int index = containers.IndexOf(item);
                    Containers.Insert(index, gtc);
                }
                TableSchemal temp = Helps.DeepClone(rows.First());
                rows.Insert(0, temp);
                this.height += temp.Length;
                RaisePropertyChanged("Height");
                return;
            }
            int currentrow1 = currentrow.Value;
            // Cells from the qualifying row down move down one; the cells now just below the gap
            // are then cloned up into it as single cells, each inserted before its source in the
            // list.
            var moveCells = containers.Where(p => p.Row >= currentrow1);
            foreach (var item in moveCells)
            {
                item.Row += 1;
            }
            List<GridTextContainer> bs1 = containers.Where(p => p.Row == currentrow1 + 1).ToList();
            foreach (var item in bs1)
            {
                int index = containers.IndexOf(item);
                GridTextContainer gtc = Helps.DeepClone(item);
                gtc.Row -= 1;
                gtc.RowSpan = 1;
                gtc.ColumnSpan = 1;
                Containers.Insert(index, gtc);

            }
            // rows[currentrow1] is still the row that was pushed down, so the new row copies its
            // length; after the insert the same index holds the new entry, whose length is added
            // to the height.
            Rows.Insert(currentrow1, new TableSchemal() { Length = rows[currentrow1].Length });
            this.height += rows[currentrow1].Length;
            RaisePropertyChanged("Height");
        }

        /// <summary>
        /// Inserts a row below the nearest row, at or below the selection, whose cells with RowSpan
        /// 1 number as many as the columns.
        /// </summary>
        private void insterAfterRow()
        {
            var groups = containers.Where(cs => cs.Row >= selectedCell.Row).OrderBy(cs => cs.Row).GroupBy(cs => cs.Row).Select(gs => new { row = gs.Key, rows = gs });
            int? currentrow = null;
            foreach (var group in groups)
            {
                int count = Helps.Count(group.rows.Where(p => p.RowSpan == 1));
                if (count == Helps.Count(columns))
                {
                    currentrow = group.row; break;
                }
            }
            if (currentrow == null)
            {
                // With no qualifying row, the last row's cells are cloned into a new last row as
                // single cells and appended, and the last row's entry is cloned.
                foreach (var item in containers.Where(p => p.Row == Helps.Count(rows) - 1).OrderBy(p => p.Column).ToList())
                {
                    GridTextContainer gtc = Helps.DeepClone(item);
                    gtc.Row += 1;
                    gtc.ColumnSpan = 1;
                    gtc.RowSpan = 1;
                    containers.Add(gtc);

                }
                TableSchemal temp = Helps.DeepClone(rows.Last());
                rows.Add(temp);
                this.height += temp.Length;
                RaisePropertyChanged("Height");
                return;
            }
            int currentrow1 = currentrow.Value;
            var moveCells = containers.Where(p => p.Row > currentrow1);
            foreach (var item in moveCells)
            {
                item.Row += 1;
            }
            // After the later rows have moved down to make room, the qualifying row's cells are
            // cloned one row lower as single cells and appended to the end of the list.
            foreach (var item in containers.Where(p => p.Row == currentrow1).ToList())
            {
                GridTextContainer gtc = Helps.DeepClone(item);
                gtc.Row += 1;
                gtc.ColumnSpan = 1;
                gtc.RowSpan = 1;
                Containers.Add(gtc);

            }
            // The new row takes the qualifying row's length and goes right after it.
            Rows.Insert(currentrow1 + 1, new TableSchemal() { Length = rows[currentrow1].Length });
            this.height += rows[currentrow1].Length;
            RaisePropertyChanged("Height");
        }

        /// <summary>
        /// Column counterpart of instertBeforRow: scans columns from the selection leftward for one
        /// with as many cells with ColumnSpan 1 as there are rows, and inserts before it, or before
        /// column 0 when none qualifies.
        /// </summary>
        private void instertBeforColumn()
        {
            var groups = containers.Where(cs => cs.Column <= selectedCell.Column).OrderByDescending(cs => cs.Column).GroupBy(cs => cs.Column).Select(gs => new { column = gs.Key, columns = gs });
            int? currentcolumn = null;
            foreach (var group in groups)
            {
                int count = Helps.Count(group.columns.Where(p => p.ColumnSpan == 1));
                if (count == Helps.Count(rows))
                {
                    currentcolumn = group.column; break;
                }
            }
            if (currentcolumn == null)
            {
                foreach (var item in containers)
                {
                    item.Column += 1;
                }
                List<GridTextContainer> bs = containers.Where(p => p.Column == 1).OrderBy(p => p.Row).ToList();
                foreach (var item in bs)
                {
                    GridTextContainer gtc = Helps.DeepClone(item);
                    gtc.Column = 0;
                    gtc.ColumnSpan = 1;
                    gtc.RowSpan = 1;
                    int index = containers.IndexOf(item);
                    Containers.Insert(index, gtc);
                }
                TableSchemal temp = Helps.DeepClone(columns.First());
                columns.Insert(0, temp);
                this.width += temp.Length;
                RaisePropertyChanged("Width");
                return;
            }
            int currentcolumn1 = currentcolumn.Value;
            var moveCells = containers.Where(p => p.Column >= currentcolumn1);
            foreach (var item in moveCells)
            {
                item.Column += 1;
            }
            List<GridTextContainer> bs1 = containers.Where(p => p.Column == currentcolumn1 + 1).ToList();
            foreach (var item in bs1)
            {
                int index = containers.IndexOf(item);
                GridTextContainer gtc = Helps.DeepClone(item);
                gtc.Column -= 1;
                gtc.RowSpan = 1;
                gtc.ColumnSpan = 1;
                Containers.Insert(index, gtc);
            }
            Columns.Insert(currentcolumn1, new TableSchemal() { Length = columns[currentcolumn1].Length });
            this.width += columns[currentcolumn1].Length;
            RaisePropertyChanged("Width");
        }
        /// <summary>
        /// Column counterpart of insterAfterRow, scanning from the selection rightward. When no
        /// column qualifies, each last-column cell's clone is inserted right after that cell in the
        /// list, not at the end.
        /// </summary>
        private void instertAfterColumn()
        {
            var groups = containers.Where(cs => cs.Column >= selectedCell.Column).OrderBy(cs => cs.Column).GroupBy(cs => cs.Column).Select(gs => new { column = gs.Key, columns = gs });
            int? currentcolumn = null;
            foreach (var group in groups)
            {
                int count = Helps.Count(group.columns.Where(p => p.ColumnSpan == 1));
                if (count == Helps.Count(rows))
                {
                    currentcolumn = group.column; break;
                }
            }
            if (currentcolumn == null)
            {
                var cs1 = Helps.DeepClone(columns.Last());
                foreach (var item in containers.Where(p => p.Column == Helps.Count(columns) - 1).OrderBy(p => p.Row).ToList())
                {
                    int index = containers.IndexOf(item);
                    GridTextContainer gtc = Helps.DeepClone(item);
                    gtc.Column += 1;
                    gtc.ColumnSpan = 1;
                    gtc.RowSpan = 1;
                    containers.Insert(index + 1, gtc);

                }
                columns.Add(cs1);
                this.width += cs1.Length;
                RaisePropertyChanged("Width");
                return;
            }
            int currentcolumn1 = currentcolumn.Value;
            var cs2 = containers.Where(p => p.Column > currentcolumn1);
            foreach (var item in cs2)
            {
                item.Column += 1;
            }
            foreach (var item in containers.Where(p => p.Column == currentcolumn1).ToList())
            {
                GridTextContainer gtc = Helps.DeepClone(item);
                gtc.ColumnSpan = 1;
                gtc.RowSpan = 1;
                gtc.Column += 1;
                Containers.Add(gtc);

            }
            Columns.Insert(currentcolumn1 + 1, new TableSchemal() { Length = columns[currentcolumn1].Length });
            this.width += columns[currentcolumn1].Length;
            RaisePropertyChanged("Width");
        }
        /// <summary>
        /// Applies a drag offset to one track. A changingrow of -1 means column changingcolumn is
        /// resized; any other value resizes row changingrow.
        /// </summary>
        public void UpdateSize(double widthoffset, double heightoffset, int changingrow, int changingcolumn)
        {
            if (changingrow == -1)
            {
                this.width += widthoffset;
                // Each cell anchored in the column grows by the offset, absorbed cells included.
                foreach (var cell in containers.Where(p => p.Column == changingcolumn))
                {
                    cell.Width += widthoffset;
                    // For an absorbed cell, the merged cell covering it from the left also grows:
                    // the nearest cell to its left in the same row with ColumnSpan above 1 whose
                    // span reaches the column. A cell at column 1 with ColumnSpan 3 covers columns
                    // 1 to 3, so 3 + 1 - 1 = 3 is not below 3 and it matches an absorbed cell at
                    // column 3.
                    if (cell.CellOpacity == 0)
                    {
                        GridTextContainer righttosize = containers.OrderByDescending(p => p.Column).Where(p => p.Column < cell.Column && p.Row == cell.Row&&p.ColumnSpan>1&&!(p.ColumnSpan+p.Column-1<cell.Column)).FirstOrDefault();
                        if (righttosize != null) righttosize.Width += widthoffset;
                    }
                }

                columns[changingcolumn].Length += widthoffset;
                RaisePropertyChanged("Width");
            }
            else
            {
                // The table height never drops below 1: a height of 5 with an offset of -10 gives
                // 1. The row length itself still changes by the full offset.
                this.height = Math.Max(this.height + heightoffset, 1);
                foreach (var cell in containers.Where(p => p.Row == changingrow))
                {
                    cell.Height += heightoffset;
                    if (cell.CellOpacity == 0)
                    {
                        GridTextContainer bottomtosize = containers.OrderByDescending(p => p.Row).Where(p => p.Row < cell.Row && p.Column == cell.Column&&p.RowSpan>1&&!(p.RowSpan+p.Row-1<cell.Row)).FirstOrDefault();
                        if (bottomtosize != null) bottomtosize.Height += heightoffset;
                    }
                }
                rows[changingrow].Length += heightoffset;
                RaisePropertyChanged("Height");
            }

        }
        /// <summary>
        /// Created on first use and reused; runs rowposition with the command's parameter.
        /// </summary>
        public ICommand UpCommand
        {
            get
            {
                if (upCommand == null)
                {
                    upCommand = new ExcuteParaCommand(rowposition);
                }
                return upCommand;
            }
        }

        /// <summary>
        /// Swaps the row block containing the selection with the block above (parameter "up") or
        /// below (any other value). A block is widened by searchminrow and searchmaxrow until no
        /// vertical merge crosses its edges, so merged cells move as a whole.
        /// </summary>
        private void rowposition(Object para)
        {
            string UpOrDown = (string)para;

            int maxrow = searchmaxrow(selectedCell.Row);
            int minrow = searchminrow(selectedCell.Row);


            // Snapshot of row lengths taken before any move, because the loops below overwrite
            // Rows entries while still needing the old length of each cell's original row.
            List<double> heightList = new List<double>();
            foreach (var item in rows)
            {
                heightList.Add(item.Length);
            }

            if (UpOrDown == "up")
            {
                if (minrow == 0)
                {
                    MessageBox.Show("无法上移");
                    return;
                }
                // Example: the selection's block is rows 2 to 3 and the block above is row 1.
                // Cells of rows 2 to 3 move up by 1 to rows 1 to 2, the row 1 cells move down by 2
                // to row 3, and each destination row takes the old length of the row its cells
                // came from.
                int premaxrow = minrow - 1;
                int preminrow = searchminrow(premaxrow);
                var preContainers = containers.Where(p => p.Row >= minrow && p.Row <= maxrow).ToList();
                List<GridTextContainer> precells = containers.Where(p => p.Row >= preminrow && p.Row <= premaxrow).ToList();
                foreach (var container in preContainers) { double prepreheight = heightList[container.Row]; container.Row -= (premaxrow - preminrow + 1); TableSchemal tsch = rows[container.Row]; tsch.Length = prepreheight; }
                foreach (var container2 in precells) { double prepreheight = heightList[container2.Row]; container2.Row += (maxrow - minrow + 1); TableSchemal tsch = rows[container2.Row]; tsch.Length = prepreheight; }
                // Rebuilds the list in a fixed order. The second OrderBy becomes the primary key
                // and OrderBy is stable, so the result is ordered by Column and then by Row.
                var temp = containers.OrderBy(p => p.Row).OrderBy(p => p.Column).ToList();
                containers.Clear();
                foreach (var item in temp)
                {
                    Containers.Add(item);
                }
            }
            else
            {
                // A block already ending on the last row cannot move down.
                if (maxrow == Helps.Count(rows) - 1)
                {
                    MessageBox.Show("无法下移");
                    return;
                }
                // The block below starts right after this one and is extended downward by
                // searchmaxrow; its cells move up by this block's size while this block moves down
                // by the size of the block below.
                int nextminrow = maxrow + 1;
                int nextmaxrow = searchmaxrow(nextminrow);

                List<GridTextContainer> nextcells = containers.Where(p => p.Row >= nextminrow && p.Row <= nextmaxrow).ToList();
                var nextcontainers = containers.Where(p => p.Row >= minrow && p.Row <= maxrow).ToList();
                foreach (var container in nextcells) { double nextpreheight = heightList[container.Row]; container.Row -= (maxrow - minrow + 1); TableSchemal tsch = rows[container.Row]; tsch.Length = nextpreheight; }
                foreach (var container2 in nextcontainers) { double preheight = heightList[container2.Row]; container2.Row += (nextmaxrow - nextminrow + 1); TableSchemal tsch = rows[container2.Row]; tsch.Length = preheight; }
                var temp = containers.OrderBy(p => p.Row).OrderBy(p => p.Column).ToList();
                containers.Clear();
                foreach (var item in temp)
                {
                    Containers.Add(item);

                }
            }
            // Resizes cells from the swapped row lengths and refreshes edge alignments, then
            // raises a change for the name "reset".
            this.ResetTable();
            RaisePropertyChanged("reset");
        }

        /// <summary>
        /// Returns the first row of the smallest block containing searchrow that no vertical merge
        /// crosses at its top. Only cells whose span covers searchrow count; absorbed cells with
        /// RowSpan 0 end at Row - 1 and never qualify. Min throws on an empty match, so some cell
        /// must cover the row.
        /// </summary>
        public int searchminrow(int searchrow)
        {
            var cells = containers.Where(p => p.Row + p.RowSpan - 1 >= searchrow && p.Row <= searchrow);
            int searchrow2 = cells.Min(p => p.Row);
            // If a covering cell starts higher, the search repeats from that row to catch merges
            // reaching further up. Example: a cell at row 2 spans rows 2 to 3 and one at row 1
            // spans rows 1 to 2; searching row 3 finds 2, then from 2 finds 1, then from 1 returns
            // 1. Row 0 needs no further search.
            if (searchrow2 < searchrow && searchrow2 != 0)
            {
                return Math.Min(searchrow2, searchminrow(searchrow2));
            }
            else
            {
                return searchrow2;
            }
        }


        /// <summary>
        /// Mirror of searchminrow: takes the largest last row among cells covering searchrow and
        /// repeats from it while that lies below searchrow, returning the last row of the block.
        /// </summary>
        public int searchmaxrow(int searchrow)
        {
            var cells = containers.Where(p => p.Row + p.RowSpan - 1 >= searchrow && p.Row <= searchrow);
            int searchrow2 = cells.Max(p => p.Row + p.RowSpan - 1);
            if (searchrow2 > searchrow)
            {
                return Math.Max(searchrow2, searchmaxrow(searchrow2));
            }
            else
            {
                return searchrow2;
            }

        }


        /// <summary>
        /// Created on first use and reused; runs leftrightposition with the command's parameter.
        /// </summary>
        public ICommand LeftRightCommand
        {
            get
            {
                if (leftrightCommand == null)
                {
                    leftrightCommand = new ExcuteParaCommand(leftrightposition);
                }
                return leftrightCommand;
            }
        }

        /// <summary>
        /// Column counterpart of rowposition: "left" swaps the selection's column block with the
        /// block to its left, any other value with the block to its right, carrying the column
        /// lengths along through a snapshot taken before moving.
        /// </summary>
        private void leftrightposition(Object para)
        {
            string LeftOrRight = (string)para;
            int maxcolumn = searchmaxcolumn(selectedCell.Column);
            int mincolumn = searchmincolumn(selectedCell.Column);

            if (LeftOrRight == "left")
            {

                if (mincolumn == 0)
                {
                    MessageBox.Show("无法左移");
                    return;
                }
                int precolumn = mincolumn - 1;
                int premincolumn = searchmincolumn(precolumn);

                var precontainers = containers.Where(p => p.Column >= mincolumn && p.Column <= maxcolumn).ToList();
                List<GridTextContainer> precells = containers.Where(p => p.Column >= premincolumn && p.Column <= precolumn).ToList();

                List<double> widthList = new List<double>();
                foreach (var item in columns)
                {
                    widthList.Add(item.Length);
                }

                foreach (var container in precontainers)
                {
                    double columnwidth = widthList[container.Column];
                    container.Column -= (precolumn - premincolumn + 1);

                    var tempColumnWidth = columns[container.Column];
                    tempColumnWidth.Length = columnwidth;
                }

                foreach (var container2 in precells)
                {
                    double columnwidth = widthList[container2.Column];
                    container2.Column += (maxcolumn - mincolumn + 1);
                    var tempColumnWidth2 = columns[container2.Column];
                    tempColumnWidth2.Length = columnwidth;
                }

                // Both OrderBy calls use Column, so the rebuilt list is ordered by Column with the
                // previous relative order kept within each column.
                List<GridTextContainer> temp = containers.OrderBy(p => p.Column).OrderBy(p => p.Column).ToList();
                containers.Clear();
                foreach (var item in temp)
                {
                    Containers.Add(item);

                }
            }
            else
            {
                if (maxcolumn == Helps.Count(columns) - 1)
                {
                    MessageBox.Show("无法右移");
                    return;
                }
                int nextmincolumn = maxcolumn + 1;
                int nextmaxcolumn = searchmaxcolumn(nextmincolumn);

                List<GridTextContainer> nextcells = containers.Where(p => p.Column >= nextmincolumn && p.Column <= nextmaxcolumn).ToList();
                var nextContainers = containers.Where(p => p.Column >= mincolumn && p.Column <= maxcolumn).ToList();

                List<double> widthList = new List<double>();
                foreach (var item in columns)
                {
                    widthList.Add(item.Length);
                }
                foreach (var container in nextcells)
                {
                    double columnwidth = widthList[container.Column];
                    container.Column -= (maxcolumn - mincolumn + 1);


                    var tempColumnWidth = columns[container.Column];
                    tempColumnWidth.Length = columnwidth;
                }
                foreach (var container2 in nextContainers)
                {
                    double columnwidth = widthList[container2.Column];
                    container2.Column += (nextmaxcolumn - nextmincolumn + 1);

                    var tempColumnWidth = columns[container2.Column];
                    tempColumnWidth.Length = columnwidth;
                }
                List<GridTextContainer> temp = containers.OrderBy(p => p.Column).OrderBy(p => p.Column).ToList();
                containers.Clear();
                foreach (var item in temp)
                {
                    Containers.Add(item);

                }
            }
            ResetTable();
            RaisePropertyChanged("reset");
        }


        /// <summary>
        /// Column counterpart of searchminrow, with the same recursion and the same need for at
        /// least one cell covering searchcolumn.
        /// </summary>
        public int searchmincolumn(int searchcolumn)
        {
            var cells = containers.Where(p => p.Column + p.ColumnSpan - 1 >= searchcolumn && p.Column <= searchcolumn);
            int searchcolumn2 = cells.Min(p => p.Column);
            if (searchcolumn2 < searchcolumn && searchcolumn2 != 0)
            {
                return Math.Min(searchcolumn2, searchmincolumn(searchcolumn2));
            }
            else
            {
                return searchcolumn2;
            }
        }


        /// <summary>
        /// Column counterpart of searchmaxrow; Max also throws when no cell covers searchcolumn.
        /// </summary>
        public int searchmaxcolumn(int searchcolumn)
        {
            var cells = containers.Where(p => p.Column + p.ColumnSpan - 1 >= searchcolumn && p.Column <= searchcolumn);
            int searchcolumn2 = cells.Max(p => p.Column + p.ColumnSpan - 1);
            if (searchcolumn2 > searchcolumn)
            {
                return Math.Max(searchcolumn2, searchmaxcolumn(searchcolumn2));
            }
            else
            {
                return searchcolumn2;
            }
        }
        #endregion
        #region 面纸自定特征

        /// <summary>
        /// The cell list and the row and column track lists; a cell's Row and Column index rows and
        /// columns, and its spans count tracks.
        /// </summary>
        ObservableCollection<GridTextContainer> containers = new ObservableCollection<GridTextContainer>();
        ObservableCollection<TableSchemal> rows = new ObservableCollection<TableSchemal>();
        ObservableCollection<TableSchemal> columns = new ObservableCollection<TableSchemal>();

        /// <summary>
        /// Assigned through SelectedCell, so the focus flags stay in step with it.
        /// </summary>
        GridTextContainer selectedCell;
        ICommand insertCommand;
        ICommand upCommand;
        ICommand leftrightCommand;



        /// <summary>
        /// Prevents the disposal steps from running a second time.
        /// </summary>
        bool _isPaperDisposed = false;
        /// <summary>
        /// Only the disposing path does work: base disposal, each cell's Dispose, clearing the list
        /// and setting Containers to null. The flag is set on every call, so a call with disposing
        /// false blocks any later disposing call from releasing the cells.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isPaperDisposed)
            {
                if (disposing)
                {
                    base.Dispose(disposing);

                    if (containers != null)
                    {
                        foreach (var item in containers)
                        {
                            item.Dispose();
                        }
                        containers.Clear();
                    }
                    this.Containers = null;
                }
            }
            _isPaperDisposed = true;
        }

        #endregion

    }
}
