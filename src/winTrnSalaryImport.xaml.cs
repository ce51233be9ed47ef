/*
 * Imports salary amounts per employee and pay component from an Excel sheet in a fixed layout. The
 * hyperlink handler builds the template: row 0 holds titles, row 1 holds component ids under each
 * amount column (with a date-format hint in column 2), and one row per employee follows. Browse
 * loads a filled sheet into importDataTable, checks the row-1 ids against the database and binds
 * the table to the grid. Check and Save both run CheckRecords on a background task, which writes a
 * status per employee row and, when saving, adds Salary records and then refreshes active salaries
 * for the active period.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winTrnSalaryImport.xaml
    /// </summary>
    public partial class winTrnSalaryImport : UserControl
    {
        /// <summary>
        /// Rows 0 and 1 hold the template's title and component-id rows, and employee data starts
        /// at row 2. Browse appends two extra columns, Result and Visibility.
        /// </summary>
        DataTable importDataTable;
        List<string> results = new List<string>();

        public winTrnSalaryImport() { InitializeComponent(); }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Period period;
                List<EmpDTO> employees = new List<EmpDTO>();
                List<Component> components = new List<Component>();

                using (AppDbContext db = new AppDbContext())
                {
                    period = db.Periods.Find(EnVar.ActivePeriodId);
                    if (period == null)
                    {
                        MessageBox.Show("Active period not found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Keeps active employees whose employment overlaps the period: joined by its
                    // end and either not exited or exited on or after its start.
                    employees = db.Employees
                        .Where(a =>
                            a.IsActive == true
                            && a.DateOfJoining <= period.DateEnd
                            && (a.DateOfExit == null || a.DateOfExit >= period.DateStart)
                            )
                        .Select(emp => new EmpDTO { code = emp.EmployeeCode, name = emp.DisplayName })
                        .OrderBy(a => a.code)
                        .ToList();

                    // Only active components of type F, R or T become amount columns in the
                    // template.
                    components = db.Components
                        .Where(a => a.IsActive == true && (a.CompType == "F" || a.CompType == "R" || a.CompType == "T"))
                        .ToList();
                }

                HSSFWorkbook wb = new HSSFWorkbook();
                ISheet ws = wb.CreateSheet("Report");
                ICellStyle style = wb.CreateCellStyle();
                // Text format "@" keeps the effective-date strings as text, so they come back as
                // "yyyy-MM-dd" strings and match the exact parse in CheckRecords.
                style.DataFormat = wb.CreateDataFormat().GetFormat("@");

                ws.CreateRow(0);
                ws.GetRow(0).CreateCell(0).SetCellValue("Code");
                ws.GetRow(0).CreateCell(1).SetCellValue("Employee Name");
                ws.GetRow(0).CreateCell(2).SetCellValue("Effective Date");

                ws.CreateRow(1);
                ws.GetRow(1).CreateCell(0).SetCellValue("");
                ws.GetRow(1).CreateCell(1).SetCellValue("");
                ws.GetRow(1).CreateCell(2).SetCellValue("yyyy-MM-dd");

                // Amount columns start at index 3, after Code, Employee Name and Effective Date.
                // Row 1 gets each component's Id, which Browse and Save read back.
                int col = 3;
                for (int j = 0; j < components.Count; j++)
                {
                    ws.GetRow(0).CreateCell(col).SetCellValue(components[j].Name);
                    ws.GetRow(1).CreateCell(col).SetCellValue(components[j].Id.ToString());
                    col++;
                }

                int row = 2;
                for (int k = 0; k < employees.Count; k++)
                {
                    ws.CreateRow(row);
                    ws.GetRow(row).CreateCell(0).SetCellValue(employees[k].code);
                    ws.GetRow(row).CreateCell(1).SetCellValue(employees[k].name);
                    // Each employee row is prefilled with the period start date, formatted with
                    // the invariant culture.
                    ws.GetRow(row).CreateCell(2).SetCellValue(period.DateStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture.DateTimeFormat));
                    ws.GetRow(row).GetCell(2).CellStyle = style; row++;
                }

                for (int i = 0; i < components.Count + 2; i++) ws.AutoSizeColumn(i);
                // A random suffix gives each generated template its own file name in the temp
                // folder.
                string fileName = "import_salary_" + Functions.RandomString(10) + ".xls";
                fileName = Path.Combine(EnVar.AppTempPath, fileName);

                using (FileStream file = new FileStream(fileName, FileMode.Create))
                {
                    wb.Write(file);
                }

                // Opens the file through the shell, so whatever program is registered for .xls
                // files shows it.
                if (File.Exists(fileName)) Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winEmployeeSalaryImport | Hyperlink_Click | " + ex.Message);
                MessageBox.Show("An error occurred. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xls";
            dlg.Filter = "Microsoft Excel Files | *.xls;*.xlsx";
            dlg.Title = "Import Employees";
            if (dlg.ShowDialog() == false) return;

            try
            {
                dataGrid.ItemsSource = null;
                if (importDataTable != null) importDataTable.Clear();
                importDataTable = new DataTable();

                using (FileStream file = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    IWorkbook wb;

                    string ext = Path.GetExtension(dlg.FileName);
                    // Only the exact lowercase ".xls" extension selects the HSSF reader, and any
                    // other extension is opened as XSSF.
                    if (ext == ".xls") { wb = new HSSFWorkbook(file); }
                    else { wb = new XSSFWorkbook(file); }

                    ISheet sh = wb.GetSheetAt(0);
                    IRow headerRow = sh.GetRow(0);

                    // Header cell texts become the DataTable column names, so the grid shows the
                    // template titles.
                    foreach (ICell cell in headerRow) importDataTable.Columns.Add(cell.ToString());

                    // The header row is also read as a data row, which is why the table's first
                    // two rows are the title and component-id rows.
                    foreach (IRow row in sh)
                    {
                        List<ICell> cells = new List<ICell>();
                        for (int j = 0; j < importDataTable.Columns.Count; j++)
                            cells.Add(row.GetCell(j, MissingCellPolicy.CREATE_NULL_AS_BLANK));
                        importDataTable.Rows.Add(cells.Select(c => c.ToString()).ToArray());
                    }
                }


                // Fewer than 3 rows means only the title and id rows are present, with no employee
                // rows.
                if (importDataTable.Rows.Count < 3)
                {
                    MessageBox.Show("No records were found to import.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Every column from index 3 on must carry a whole-number id in row 1 that matches
                // an existing component. Otherwise the import stops before the grid is bound.
                for (int j = 3; j < importDataTable.Columns.Count; j++)
                {
                    int compId;
                    if (!int.TryParse(importDataTable.Rows[1][j].ToString(), out compId)) 
                    {
                        MessageBox.Show("Data format is not valid. Make sure you have not deleted the first two rows of import template.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    using (AppDbContext db = new AppDbContext())
                    {
                        Component comp = db.Components.Find(compId);
                        if(comp == null)
                        {
                            MessageBox.Show("Data format is not valid. Make sure you have not changed data in the first two rows of import template.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                }

            }
            catch (Exception ex) { MessageBox.Show("The file could not be opened. \n" + ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            // The two extra columns come last, which is why CheckRecords stops its amount loops at
            // Columns.Count - 2.
            importDataTable.Columns.Add(new DataColumn() { ColumnName = "Result" });
            importDataTable.Columns.Add(new DataColumn() { ColumnName = "Visibility" });
            // The title and id rows are marked "Hidden" in the Visibility column, which is itself
            // hidden in the grid.
            importDataTable.Rows[0]["Visibility"] = "Hidden";
            importDataTable.Rows[1]["Visibility"] = "Hidden";
            dataGrid.ItemsSource = importDataTable.DefaultView;
            dataGrid.Columns[(dataGrid.Columns.Count - 1)].Visibility = Visibility.Hidden;

        }

        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            if (importDataTable == null || importDataTable.Rows.Count == 0) return;
            prog1.Value = 0; lblprog.Content = "Ready";
            // Runs on a thread-pool task, so CheckRecords changes grid controls only through
            // Dispatcher.Invoke.
            Task.Factory.StartNew(() => CheckRecords(false));
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            prog1.Value = 0; lblprog.Content = "Ready";
            if (importDataTable == null || importDataTable.Rows.Count == 0) return;
            Task.Factory.StartNew(() => CheckRecords(true));
        }

        /// <summary>
        /// Validates each employee row in order. Each failing check writes an "Error: ..." status
        /// and moves to the next row; a row that passes gets "OK: Ready to import". With
        /// SaveRecords set, a passing row's nonzero amounts are saved in one SaveChanges per
        /// employee, so one row's failure does not undo rows already saved.
        /// </summary>
        private async Task CheckRecords(bool SaveRecords)
        {
            try
            {
                for (int i = 2; i < importDataTable.Rows.Count; i++)
                {
                    // The result column is cleared first, so the "Error" test below sees only
                    // problems found in this pass.
                    importDataTable.Rows[i]["result"] = "";
                    // Check if row has all data
                    var empCode = importDataTable.Rows[i][0].ToString();
                    if (string.IsNullOrWhiteSpace(empCode))
                    {
                        importDataTable.Rows[i]["result"] = "Error: Employee code missing";
                        continue;
                    }

                    var effdate = importDataTable.Rows[i][2].ToString();
                    DateTime dateEffective;
                    // Only the exact "yyyy-MM-dd" form is accepted. For example "2/3/2024" fails,
                    // and the row is marked as having an invalid date.
                    if (!DateTime.TryParseExact(effdate, "yyyy-MM-dd", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AdjustToUniversal, out dateEffective))
                    {
                        importDataTable.Rows[i]["result"] = "Error: Invalid effective date";
                        continue;
                    }

                    int EmployeeId = 0;
                    using (AppDbContext db = new AppDbContext())
                    {
                        var emp = db.Employees.FirstOrDefault(a => a.EmployeeCode == empCode);
                        if (emp == null)
                        {
                            importDataTable.Rows[i]["result"] = "Error: Employee code is not valid";
                            continue;
                        }
                        EmployeeId = emp.Id;

                        // A salary that already exists for this employee with the same start date
                        // blocks the whole row, which stops duplicate imports of the same sheet.
                        if (db.Salaries.Where(a => a.EmployeeId == EmployeeId && a.StartDate == dateEffective).Count() > 0)
                        {
                            importDataTable.Rows[i]["result"] = "Error: Record for selected date already exist";
                            continue;
                        }
                    }

                    // Every amount cell must parse as a decimal of zero or more. Later columns
                    // overwrite the message, so only the last bad column is named.
                    for (int j = 3; j < importDataTable.Columns.Count - 2; j++)
                    {
                        decimal amt;
                        if (!decimal.TryParse(importDataTable.Rows[i][j].ToString(), out amt))
                        {
                            importDataTable.Rows[i]["result"] = "Error: Invalid amount for " + importDataTable.Columns[j].ColumnName;
                        }
                        else if (amt < 0)
                        {
                            importDataTable.Rows[i]["result"] = "Error: Invalid amount for " + importDataTable.Columns[j].ColumnName;
                        }

                    }

                    if (importDataTable.Rows[i]["result"].ToString().StartsWith("Error")) continue;
                    importDataTable.Rows[i]["result"] = "OK: Ready to import";

                    if (!SaveRecords) continue;

                    results = new List<string>();
                    try
                    {
                        using (AppDbContext db = new AppDbContext())
                        {
                            for (int j = 3; j < importDataTable.Columns.Count - 2; j++)
                            {
                                int compId = 0;
                                decimal amt = 0;

                                if (!int.TryParse(importDataTable.Rows[1][j].ToString(), out compId)) { continue; }

                                if (!decimal.TryParse(importDataTable.Rows[i][j].ToString(), out amt)) { continue; }
                                // Zero amounts pass validation but are skipped here, so no Salary
                                // record is stored for them.
                                if (amt <= 0) continue;

                                db.Salaries.Add(new Salary
                                {
                                    EmployeeId = EmployeeId,
                                    StartDate = dateEffective,
                                    ComponentId = compId,
                                    Amount = amt,
                                    IsActive = true
                                });
                            }

                            // All component amounts for this employee are saved together. An
                            // exception marks only this row and the loop continues.
                            db.SaveChanges();

                            importDataTable.Rows[i]["result"] = "Successfully imported";
                        }
                    }
                    catch (Exception ex)
                    {
                        importDataTable.Rows[i]["result"] = "Error: " + ex.Message;
                    }

                    Dispatcher.Invoke(() =>
                    {
                        // Progress is computed from the row index, e.g. row 5 of 10 gives 5 * 100
                        // / 10 = 50. Rows that leave the loop early, including every row in
                        // check-only mode, skip this update.
                        var val = (i * 100 / importDataTable.Rows.Count);
                        prog1.Value = val; lblprog.Content = val.ToString() + "%";
                    });
                }

                // Runs after every pass, in check-only mode as well, to refresh the active
                // salaries for the active period.
                DbFunctions.SetActiveSalaries(EnVar.ActivePeriodId);
                Dispatcher.Invoke(() => { prog1.Value = 0; lblprog.Content = "Ready"; });
            }
            catch (Exception ex) { throw ex; }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            dataGrid.ItemsSource = null;
            if (importDataTable != null) importDataTable.Clear();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // Clears the main window's content panel, which removes this control from view.
            mw.panelMainArea.Children.Clear();
        }
        /// <summary>
        /// Holds the code and display name of each employee row written to the template.
        /// </summary>
        public class EmpDTO { public string code; public string name; }
    }
}
