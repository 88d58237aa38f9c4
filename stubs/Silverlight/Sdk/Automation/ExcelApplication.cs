// Stands in for the Excel.Application COM server that the project reaches through AutomationFactory: it reads the workbook
// with the ExcelDataReader package (xls and xlsx) and offers the members the project calls (Workbooks.Open, Sheets[n],
// UsedRange, Rows/Columns.Count, Cells[r, c].Value, Close, Quit). There is no Excel here.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelDataReader;

namespace System.Runtime.InteropServices.Automation
{
    /// <summary>
    /// Loads every sheet into memory at Workbooks.Open, as rows of the values ExcelDataReader
    /// reads, and answers the sheet, range and cell calls from those rows; setting Visible or
    /// DisplayAlerts changes nothing.
    /// </summary>
    public sealed class ExcelApplication : IDisposable
    {
        public ExcelApplication() { Workbooks = new ExcelWorkbooks(); }
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public ExcelWorkbooks Workbooks { get; private set; }
        public void Quit() { Workbooks.Clear(); }
        public void Dispose() { Quit(); }
    }

    public sealed class ExcelWorkbooks
    {
        readonly List<ExcelWorkbook> open = new List<ExcelWorkbook>();

        public int Count { get { return open.Count; } }

        public ExcelWorkbook Open(string fileName)
        {
            var sheets = new List<List<object[]>>();
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++) row[i] = reader.GetValue(i);
                        rows.Add(row);
                    }
                    sheets.Add(rows);
                } while (reader.NextResult());
            }
            var wb = new ExcelWorkbook(fileName, sheets.Select(s => new ExcelWorksheet(s)).ToList());
            open.Add(wb);
            return wb;
        }

        internal void Clear() { open.Clear(); }
    }

    public sealed class ExcelWorkbook
    {
        internal ExcelWorkbook(string fullName, List<ExcelWorksheet> sheets) { FullName = fullName; Sheets = new ExcelSheets(sheets); }
        public string FullName { get; private set; }
        public ExcelSheets Sheets { get; private set; }
        public ExcelSheets Worksheets { get { return Sheets; } }
        /// <summary>
        /// Unlike Excel, Close saves nothing and leaves the workbook in Workbooks, so
        /// Workbooks.Count drops only at Quit.
        /// </summary>
        public void Close() { }
        public void Close(bool saveChanges) { }
    }

    public sealed class ExcelSheets
    {
        readonly List<ExcelWorksheet> sheets;
        internal ExcelSheets(List<ExcelWorksheet> s) { sheets = s; }
        public int Count { get { return sheets.Count; } }
        /// <summary>1-based, as in Excel.</summary>
        public ExcelWorksheet this[int index] { get { return sheets[index - 1]; } }
    }

    public sealed class ExcelWorksheet
    {
        readonly List<object[]> rows;
        internal ExcelWorksheet(List<object[]> rows) { this.rows = rows; }
        /// <summary>The rectangle from A1 to the last row and column that hold a value.</summary>
        public ExcelRange UsedRange
        {
            get
            {
                // Excel's UsedRange begins at the first used cell, but here leading empty rows and
                // columns are counted too.
                int lastRow = 0, lastCol = 0;
                for (int r = 0; r < rows.Count; r++)
                    for (int c = 0; c < rows[r].Length; c++)
                        if (rows[r][c] != null && Convert.ToString(rows[r][c]) != "") { lastRow = Math.Max(lastRow, r + 1); lastCol = Math.Max(lastCol, c + 1); }
                return new ExcelRange(rows, lastRow, lastCol);
            }
        }
        public ExcelCells Cells { get { return new ExcelCells(rows); } }
    }

    public sealed class ExcelRange
    {
        internal ExcelRange(List<object[]> rows, int rowCount, int columnCount)
        {
            Rows = new ExcelCount(rowCount); Columns = new ExcelCount(columnCount); Cells = new ExcelCells(rows);
        }
        public ExcelCount Rows { get; private set; }
        public ExcelCount Columns { get; private set; }
        public ExcelCells Cells { get; private set; }
    }

    public sealed class ExcelCount
    {
        internal ExcelCount(int n) { Count = n; }
        public int Count { get; private set; }
    }

    public sealed class ExcelCells
    {
        readonly List<object[]> rows;
        internal ExcelCells(List<object[]> rows) { this.rows = rows; }
        /// <summary>1-based row and column, as in Excel.</summary>
        public ExcelCell this[int row, int column]
        {
            get { return new ExcelCell(row <= rows.Count && column <= rows[row - 1].Length ? rows[row - 1][column - 1] : null); }
        }
    }

    public sealed class ExcelCell
    {
        internal ExcelCell(object value) { Value = value; }
        public object Value { get; private set; }
        public string Text { get { return Convert.ToString(Value); } }
    }
}
