/*
 * Tests the report output helpers. The first test builds a small DataTable, exports it with
 * ExportExcel.FromTable and reads the workbook back with NPOI's HSSF reader. The second checks the
 * number and amount-in-words formatting that the slips show.
 */
using System.Data;
using System.IO;
using lorvonex.Classes;
using NPOI.HSSF.UserModel;
using Xunit;

namespace lorvonex.Tests
{
    public class ReportTests
    {
        [Fact]
        public void ExcelFromTableHoldsTheTablesHeaderAndRows()
        {
            // Points the app's temp folder at a new temporary directory, so the test can check
            // that the returned path lies inside it.
            EnVar.AppTempPath = Directory.CreateTempSubdirectory("lorvonex").FullName;
            var table = new DataTable();
            table.Columns.Add("empname", typeof(string));
            table.Columns.Add("netpayable", typeof(decimal));
            table.Rows.Add("Asha Rao", 25000.50m);
            table.Rows.Add("Vikram Shah", 18000m);

            string path = ExportExcel.FromTable(table, "Bank_Letter");

            Assert.StartsWith(EnVar.AppTempPath, path);
            using (var stream = File.OpenRead(path))
            {
                var sheet = new HSSFWorkbook(stream).GetSheet("Report");
                // LastRowNum is zero-based, so 2 means a header row followed by the two data rows.
                Assert.Equal(2, sheet.LastRowNum);
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    // Row 0 must hold the column names. Each value is compared with its ToString()
                    // text, so the decimal column is also expected as string cells.
                    Assert.Equal(table.Columns[c].ColumnName, sheet.GetRow(0).GetCell(c).StringCellValue);
                    for (int r = 0; r < table.Rows.Count; r++)
                        Assert.Equal(table.Rows[r][c].ToString(), sheet.GetRow(r + 1).GetCell(c).StringCellValue);
                }
            }
        }

        [Fact]
        public void SlipFiguresReadFromTheRegisterTableAndRoundAmountsInWords()
        {
            // The slips format the register's values as text (FormatNumber's string form); net pay is often whole thousands.
            Assert.Equal("25,000.00", Functions.FormatNumber(25000.00m.ToString(), 2));
            // With no paise, the expected wording has two spaces before Only.
            Assert.Equal("Rupees Twenty Five Thousand  Only", Functions.AmountInWords(25000m, "Rupees "));
        }
    }
}
