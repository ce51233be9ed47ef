/*
 * Builds a legacy .xls workbook from either a WPF DataGrid's displayed cell text or a DataTable's
 * raw values, saves it in the app temp folder and returns the saved path. Both methods write a
 * header row at sheet row 0, then one sheet row per item, auto-size columns and write to a
 * randomly suffixed file name. Any exception is logged and becomes an empty-string result, so
 * callers must check for "" rather than catch. FromDataGrid reads what the grid shows, so it must
 * run on the grid's UI thread and may scroll the grid.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
namespace lorvonex.Classes
{
    public class ExportExcel
    {


        /// <summary>
        /// Reads the grid as displayed, not its bound data: each value is the text of the TextBlock
        /// a column renders, so template or non-text columns come out as blank cells. numberFormat
        /// applies only to cells written as numbers.
        /// </summary>
        public static string FromDataGrid(DataGrid grid, string FileName, string numberFormat = "#,##0.00")
        {
            try
            {
                var workbook = new HSSFWorkbook();
                ISheet sheet1 = workbook.CreateSheet("Report");
                ICellStyle style = workbook.CreateCellStyle();
                style.DataFormat = workbook.CreateDataFormat().GetFormat(numberFormat);

                //make a header row  
                IRow row1 = sheet1.CreateRow(0);

                // j counts only written columns, so after a hidden column is skipped the next
                // header lands in the adjacent sheet column, matching columnCounter in the data
                // loop.
                int j = 0;
                for (int i = 0; i < grid.Columns.Count; i++)
                {
                    // Only Visibility.Hidden is skipped, so a Collapsed column is still exported.
                    // Both loops must use the same test, or headers and data drift apart.
                    if (grid.Columns[i].Visibility == Visibility.Hidden) { continue; }
                    //(the first row is the head row)
                    row1.CreateCell(j).SetCellValue(grid.Columns[i].Header.ToString());
                    j++;
                }

                //loop through the data  
                var items = grid.Items;
                int rowcounter = 1;

                foreach (var item in items)
                {
                    IRow newRow = sheet1.CreateRow(rowcounter);
                    // a virtualized grid makes a row's cells only when the row is in view
                    if (grid.ItemContainerGenerator.ContainerFromItem(item) == null)
                    {
                        // Scrolling realizes the row and UpdateLayout builds its cells at once, so
                        // GetCellContent below returns an element instead of null; the grid's
                        // scroll position moves during export.
                        grid.ScrollIntoView(item);
                        grid.UpdateLayout();
                    }

                    int columnCounter = 0;
                    foreach (var column in grid.Columns)
                    {
                        if (column.Visibility == Visibility.Hidden) { continue; }
                        // get the bound value  
                        TextBlock cell = column.GetCellContent(item) as TextBlock;
                        if (cell != null)
                        {
                            // Example: the text "1,234.50" parses to 1234.5 under a culture using
                            // comma grouping, is stored as a number and displayed through the
                            // style as 1,234.50. Text that fails to parse is written as a string.
                            if (cell.HorizontalAlignment == System.Windows.HorizontalAlignment.Right  // if true, then it is a value to be written in number format
                                && double.TryParse(cell.Text, out double dNumeric))
                            {
                                newRow.CreateCell(columnCounter).SetCellValue(dNumeric);
                                newRow.GetCell(columnCounter).CellStyle = style;
                            }
                            else
                            {
                                newRow.CreateCell(columnCounter).SetCellValue(cell.Text);
                            }
                        }
                        // Advances even when no TextBlock was found, leaving an empty cell so
                        // later values stay under their headers.
                        columnCounter++;
                    }
                    rowcounter++;
                }

                for (int i1 = 1; i1 < grid.Columns.Count; i1++)
                {
                    sheet1.AutoSizeColumn(i1);
                }

                //now write to file
                var tmpName = FileName + "_" + Functions.RandomString(10) + ".xls";
                // Example: FileName "Salary" gives "Salary_", then the RandomString(10) suffix,
                // then ".xls", inside EnVar.AppTempPath. FileMode.Create overwrites any file with
                // the same name.
                tmpName = Path.Combine(EnVar.AppTempPath, tmpName);
                var fs = new FileStream(tmpName, FileMode.Create);
                workbook.Write(fs);
                fs.Close();

                //return the file name            
                return tmpName;

            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptSalaryRegister | ExportExcel.GetFilePath() | " + ex.Message);
                // The empty string is the only failure signal; the exception is not rethrown.
                return "";
            }

        }


        /// <summary>
        /// Writes every column and row, each value as text via ToString, so numbers and dates
        /// become strings in the sheet and a DBNull becomes empty text.
        /// </summary>
        public static string FromTable(DataTable table, string FileName)
        {
            try
            {
                var workbook = new HSSFWorkbook();
                ISheet sheet1 = workbook.CreateSheet("Report");

                ICellStyle style = workbook.CreateCellStyle();
                style.DataFormat = workbook.CreateDataFormat().GetFormat("#0");

                //make a header row  
                IRow row1 = sheet1.CreateRow(0);

                int j = 0;
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    //(the first row is the head row)
                    row1.CreateCell(j).SetCellValue(table.Columns[i].ColumnName);
                    j++;
                }

                //loop through the data  
                int rowcounter = 1;
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // An HSSF sheet holds at most 65,536 rows; a larger table throws here, and the
                    // method returns "".
                    IRow newRow = sheet1.CreateRow(rowcounter);

                    int columnCounter = 0;
                    for (int j1 = 0; j1 < table.Columns.Count; j1++)
                    {
                        newRow.CreateCell(columnCounter).SetCellValue(table.Rows[i][j1].ToString());
                        columnCounter++;
                    }
                    rowcounter++;
                }

                // Sizing covers every column, starting from index 0.
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    sheet1.AutoSizeColumn(i);
                }


                //now write to file
                var tmpName = FileName + "_" + Functions.RandomString(10) + ".xls";
                tmpName = Path.Combine(EnVar.AppTempPath, tmpName);
                var fs = new FileStream(tmpName, FileMode.Create);
                workbook.Write(fs);
                fs.Close();

                //return the file name  
                return tmpName;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "ExportExcel.FromTable | " + ex.Message);
                return "";
            }


        }

    }
}
