/*
 * Reads the first worksheet of a workbook through Excel automation and returns its header row and
 * the data rows below it as strings. IsExcelInstalled checks for Excel by starting an instance and
 * quitting it. ImportExcelToDictionary starts Excel the same way but does not catch a failure
 * there, so callers should run the check first. Header cells are read left to right, and their
 * count sets how many cells each data row reads. The workbook and the Excel instance are closed in
 * a finally block even if reading throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.Automation;

namespace ValriLia
{
    public static class ExcelParser
    {
        public static bool IsExcelInstalled()
        {
            try
            {
                // Any failure to create the object, including automation being unavailable, is
                // reported as false.
                dynamic excel = AutomationFactory.CreateObject("Excel.Application");
                // Quitting keeps the probe from leaving a hidden Excel instance running.
                excel.Quit();
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// 注意：调用前请检查excel是否已经安装
        /// </summary>
        /// <param name="filePath">绝对路径 如 AppDomain.CurrentDomain.BaseDirectory + "Temp\\upload.xls" </param>
        /// <returns></returns>
        public static Tuple<List<string>, List<List<string>>> ImportExcelToDictionary(string filePath)
        {
            var header = new List<string>();
            var body = new List<List<string>>();

            dynamic excel = null;
            dynamic wb = null;
            dynamic ws = null;
            dynamic userRange = null;
            try
            {
                excel = AutomationFactory.CreateObject("Excel.Application");
                excel.Visible = false;
                // Turning off alerts keeps Open and Close from waiting on a dialog.
                excel.DisplayAlerts = false;
                wb = excel.Workbooks.Open(filePath);
                // Sheets is one-based, so index 1 is the first sheet.
                ws = wb.Sheets[1];
                userRange = ws.UsedRange;
                var rowsCount = (int)userRange.Rows.Count;
                var colsCount = (int)userRange.Columns.Count;

                for (int i = 1; i <= colsCount; i++)
                {
                    string headerText = Convert.ToString(userRange.Cells[1, i].Value);
                    // The first empty header cell ends the header, so any columns after a gap are
                    // ignored.
                    if (string.IsNullOrEmpty(headerText))
                    {
                        break;
                    }
                    header.Add(headerText);
                }
                var count = Helps.Count(header);
                // Row 1 of the used range is the header, so data starts at row 2.
                for (int i = 2; i <= rowsCount; i++)
                {
                    var rowData = new List<string>(count);
                    var isBreak = false;
                    for (int j = 0; j < count; j++)
                    {
                        string cellValue = Convert.ToString(userRange.Cells[i, j + 1].Value);
                        rowData.Add(cellValue);
                        if (!string.IsNullOrEmpty(cellValue))
                        {
                            // A row with no non-empty cell leaves this false and stops reading.
                            isBreak = true;
                        }
                    }
                    if (!isBreak)
                    {
                        break;
                    }
                    body.Add(rowData);
                    if (Helps.Count(body) >= 21)
                    {
                        break;
                    }
                }
            }
            finally
            {
                if (wb != null)
                {
                    try
                    {
                        // Passing false closes without saving, and errors are swallowed so that
                        // Quit still runs.
                        wb.Close(false);
                    }
                    catch { }
                }
                if (excel != null)
                {
                    try
                    {
                        excel.Quit();
                    }
                    catch { }
                }
            }
            return new Tuple<List<string>, List<List<string>>>(header, body);
        }
    }
}
