/*
 * Builds and reads an Excel attendance sheet for the active period and writes its contents into
 * the attendance captures table. Window_Loaded must run first: it loads the period and the
 * attendance-type list that every later step reads. The template writer makes one row per eligible
 * employee and one column per day, with existing captures filled in. The import reads the first
 * sheet on a background task, checks each cell against employees, the period and known aliases,
 * and queues SaveItemDTO rows. Save then inserts or updates one capture per queued item, and
 * progress reaches the UI through the Dispatcher.
 */
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using lorvonex.Classes;
using lorvonex.Models;
using ToastNotifications.Messages;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAttendanceImport.xaml
    /// </summary>
    public partial class winAttendanceImport : Window
    {
        /// <summary>
        /// Stays null until Window_Loaded finds the active period, so each action checks it before
        /// doing anything.
        /// </summary>
        private Period period = null;
        /// <summary>
        /// Lookup list of attendance types, sorted by alias. It is filled only when a period
        /// exists. The template uses it for its legend and for prefilled cells, and the import uses
        /// it to turn typed aliases into ids.
        /// </summary>
        private List<attType> attTypes = new List<attType>();
        public class attType
        {
            public int id { get; set; }
            public string alias { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Small projection of an employee row, used only to fill the template.
        /// </summary>
        public class employee
        {
            public int id;
            public string empcode;
            public string empname;
        }

        /// <summary>
        /// One queued write: a single employee on a single date, with one or two attendance type
        /// ids. Name strings travel alongside the ids.
        /// </summary>
        public class SaveItemDTO
        {
            public DateTime date { get; set; }
            public string datedisplay { get; set; }
            public int empid { get; set; }
            public string empcode { get; set; }
            public string empname { get; set; }
            public int attid1 { get; set; }
            /// <summary>
            /// Null when the cell held a single alias. A value means a half-day pair such as "P/A".
            /// </summary>
            public int? attid2 { get; set; }
            public string attid1display { get; set; }
            public string attid2display { get; set; }
        }

        /// <summary>
        /// Built by ImportExcel and read by SaveData. It is replaced with a new list before each
        /// import and on clear.
        /// </summary>
        List<SaveItemDTO> SaveItems = new List<SaveItemDTO>();
        /// <summary>
        /// Raw cell text of the last file read. Row 0 of the sheet supplies the column names, and
        /// each later row becomes one string row. The grid is bound to it.
        /// </summary>
        DataTable importDataTable;
        /// <summary>
        /// Messages from one import run. A non-empty log is what makes BtnImport_Click offer to
        /// show it.
        /// </summary>
        List<string> importLog = new List<string>();
        /// <summary>
        /// Written by SaveData on the worker thread and read by btnSave_Click after the await
        /// finishes.
        /// </summary>
        private bool SaveResult = false;
        public winAttendanceImport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the borderless window be dragged by its title label, for the left button only.
        /// </summary>
        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Loads the active period and the attendance types in one context. If there is no period
        /// it returns early, so attTypes stays empty. Any exception is shown as a generic error and
        /// nothing else is set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    period = db.Periods.Find(EnVar.ActivePeriodId);
                    if (period == null)
                    {
                        MessageBox.Show("No active period found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.lblPeriod.Content = "None";
                        return;
                    }

                    this.lblPeriod.Content = "Period: " + period.Name;

                    attTypes = (
                        from att in db.AttendanceTypes
                        orderby att.Alias
                        select new attType() { id = att.Id, alias = att.Alias, name = att.Name }
                    ).ToList();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        /// <summary>
        /// Writes a fresh .xls template for the active period and opens it with the shell. The
        /// layout here must match what ImportExcel expects: row 0 holds headers, column A the
        /// employee code, column B the name, and from column C one date per day.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (period == null)
            {
                MessageBox.Show("No active period found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                var wb = new HSSFWorkbook();
                var sheet = wb.CreateSheet("Report");
                sheet.CreateRow(0);
                sheet.GetRow(0).CreateCell(0).SetCellValue("Employee Code");
                sheet.GetRow(0).CreateCell(1).SetCellValue("Employee Name");
                // Date columns start at index 2. Example: a period from the 1st to the 3rd gives
                // headers in C, D and E, and leaves colIndex at 5.
                int colIndex = 2;

                var tmpDate = period.DateStart;
                // The comparison is inclusive, so the end date gets its own column. ImportExcel
                // later parses these header texts back into dates.
                while(tmpDate <= period.DateEnd)
                {
                    sheet.GetRow(0).CreateCell(colIndex).SetCellValue(tmpDate.ToString("MMM dd, yyyy"));
                    tmpDate = tmpDate.AddDays(1);
                    colIndex++;
                }

                List<employee> emps = new List<employee>();
                using (AppDbContext db = new AppDbContext())
                {
                    // Includes only active employees whose employment overlaps the period: they
                    // joined on or before its end, and they have no exit date or exited on or
                    // after its start. Rows are sorted by display name.
                    emps = (
                        from emp in db.Employees
                        where emp.IsActive == true
                        && emp.DateOfJoining <= period.DateEnd
                        && (emp.DateOfExit == null || emp.DateOfExit >= period.DateStart)
                        select new employee() { id = emp.Id, empcode = emp.EmployeeCode, empname = emp.DisplayName }
                    ).OrderBy(a => a.empname).ToList();
                }

                var rowIndex = 1;
                foreach (var emp in emps)
                {
                    sheet.CreateRow(rowIndex).CreateCell(0).SetCellValue(emp.empcode);
                    sheet.GetRow(rowIndex).CreateCell(1).SetCellValue(emp.empname);

                    colIndex = 2;
                    tmpDate = period.DateStart;
                    // Prefills each day cell from an existing capture. A new context and query run
                    // for every employee and every day, so the query count is employees times
                    // days.
                    while (tmpDate <= period.DateEnd)
                    {
                        using (AppDbContext db = new AppDbContext())
                        {
                            var capture = db.AttendanceCaptures.Where(a => a.Date == tmpDate && a.EmployeeId == emp.id).FirstOrDefault();
                            if(capture != null)
                            {
                                string attalias = "";
                                // A capture whose type id is not in attTypes leaves the cell text
                                // empty, or starts it with "/" when a second type is found.
                                var att1 = attTypes.Where(a => a.id == capture.AttendanceId1).FirstOrDefault();
                                if (att1 != null)
                                    attalias = att1.alias;
                                if (capture.AttendanceId2 != null)
                                {
                                    var att2 = attTypes.Where(a => a.id == capture.AttendanceId2).FirstOrDefault();
                                    if(att2 != null)
                                        attalias += "/" + att2.alias;
                                }
                                // Cells are created only where a capture exists, so days without
                                // one stay blank in the sheet.
                                sheet.GetRow(rowIndex).CreateCell(colIndex).SetCellValue(attalias);
                            }                            
                        }
                        colIndex++;
                        tmpDate = tmpDate.AddDays(1);
                    }

                    rowIndex++;
                }

                // Terminator row: ImportExcel stops reading at the first row whose column A is
                // blank or "-". The legend below it is therefore never imported.
                sheet.CreateRow(rowIndex).CreateCell(0).SetCellValue("-");
                sheet.GetRow(rowIndex).CreateCell(1).SetCellValue("Do not delete this row");
                rowIndex++;

                // Leaves one blank row before the alias legend.
                rowIndex++;
                sheet.CreateRow(rowIndex).CreateCell(0).SetCellValue("Short Name");
                sheet.GetRow(rowIndex).CreateCell(1).SetCellValue("Full Name");
                rowIndex++;
                foreach (var att in attTypes)
                {
                    sheet.CreateRow(rowIndex).CreateCell(0).SetCellValue(att.alias);
                    sheet.GetRow(rowIndex).CreateCell(1).SetCellValue(att.name);
                    rowIndex++;
                }

                rowIndex++;
                rowIndex++;
                sheet.CreateRow(rowIndex).CreateCell(0).SetCellValue("Enter short names in cells above. For half-day attendances, use two alias separated by '/'. For e.g. P/A");

                // Autosizes columns 1 through the last date column. colIndex still holds the value
                // left by the final employee row, or by the header loop if there were no
                // employees.
                for (int i = 1; i < colIndex; i++)
                {
                    sheet.AutoSizeColumn(i);
                }
                // A random file name in the app temp folder, so that repeated downloads do not
                // overwrite each other.
                var reportPath = "att_import_" + Functions.RandomString(10) + ".xls";
                reportPath = Path.Combine(EnVar.AppTempPath, reportPath);
                using (System.IO.FileStream fs = new System.IO.FileStream(reportPath, System.IO.FileMode.Create))
                {
                    wb.Write(fs);
                }
                // Opens the file with its associated application through the shell.
                if (System.IO.File.Exists(reportPath))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(reportPath) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImport | btnSave_Click | " + ex.Message);
                MessageBox.Show("A problem occurred while generating template. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Resets the grid, the queue and the log, then runs ImportExcel off the UI thread while
        /// the buttons are disabled. When the dialog is cancelled, ImportExcel returns before
        /// replacing importDataTable, so the grid is rebound to the previous table, and the empty
        /// log means no prompt appears.
        /// </summary>
        private async void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            if(period == null)
            {
                MessageBox.Show("Active Period not found. Cannot proceed with import. \n\nGo to Setup > Manage Periods and set a period as active.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            prog1.Visibility = Visibility.Visible;
            prog1.Value = 0;
            lblProgress.Visibility = Visibility.Visible;
            lblProgress.Content = "";
            dataGrid.Columns.Clear();
            dataGrid.ItemsSource = null;
            SaveItems = new List<SaveItemDTO>();
            importLog = new List<string>();
            EnableDisable(false);

            // ImportExcel updates controls only through Dispatcher.Invoke, because it runs on a
            // thread-pool thread.
            await Task.Run(() => ImportExcel());

            prog1.Visibility = Visibility.Collapsed;
            lblProgress.Visibility = Visibility.Collapsed;
            if (importDataTable != null)
                dataGrid.ItemsSource = importDataTable.DefaultView;
            EnableDisable(true);
            if (importLog.Count > 0)
            {
                var mbr = MessageBox.Show("Import finished. Do you want to see the import log?", "Import Finished", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (mbr == MessageBoxResult.No)
                    return;
                // The log goes to a random .txt file in the temp folder and opens with the shell.
                string filename = System.IO.Path.Combine(EnVar.AppTempPath, "attendance_import_" + Functions.RandomString(5) + ".txt");
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filename))
                {
                    foreach (var line in importLog)
                        writer.WriteLine(line);
                }
                Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
            }
            
        }

        /// <summary>
        /// Reads the chosen workbook into importDataTable, checks the data, then turns each valid
        /// cell into a SaveItemDTO. Problems are logged rather than thrown, and each check that
        /// fails skips only its own row or cell. Progress is pushed to the UI once per data row.
        /// </summary>
        private void ImportExcel()
        {
            OpenFileDialog dlg = new OpenFileDialog()
            {
                Filter = "Excel File|*.xls;*.xlsx",
                Title = "Select Attendance File"
            };
            if (dlg.ShowDialog() == false)
                return;
            string filePath = dlg.FileName;
            try
            {
                importDataTable = new DataTable();
                int colCount = 0;
                try
                {
                    using (FileStream stream = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        IWorkbook xssWorkbook;
                        var extension = System.IO.Path.GetExtension(dlg.FileName);
                        // Only the exact lowercase ".xls" extension picks the old binary reader.
                        // Every other extension, ".XLS" included, is opened as .xlsx.
                        if (extension == ".xls")
                        {
                            xssWorkbook = new HSSFWorkbook(stream);
                        }
                        else
                        {
                            xssWorkbook = new XSSFWorkbook(stream);
                        }
                        ISheet xssSheet = xssWorkbook.GetSheetAt(0);

                        // Header cell texts become the column names, so the date columns are named
                        // with the text written by the template. Sheet row 0 must exist.
                        IRow headerRow = xssSheet.GetRow(0);
                        foreach (ICell headerCell in headerRow)
                        {
                            importDataTable.Columns.Add(headerCell.ToString());
                        }
                        var rowIndex = 0;
                        foreach (IRow row in xssSheet)
                        {
                            rowIndex++;
                            // Skips the header row, which is already used as column names.
                            if (rowIndex == 1)
                                continue;
                            var currCell = row.GetCell(0, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                            // Reading stops, and does not skip, at the first row whose column A is
                            // blank or "-". That matches the template's terminator row, and the
                            // legend below it is never read.
                            if (string.IsNullOrWhiteSpace(currCell.StringCellValue) || currCell.StringCellValue == "-")
                            {
                                break;
                            }
                            List<ICell> tmpCells = new List<ICell>();
                            for (int ci = 0; ci < importDataTable.Columns.Count; ci++)
                            {
                                // Blank cells are created for missing ones, so every row has
                                // exactly as many values as there are header columns.
                                tmpCells.Add(row.GetCell(ci, MissingCellPolicy.CREATE_NULL_AS_BLANK));
                            }
                            importDataTable.Rows.Add(tmpCells.Select(c => c.ToString()).ToArray());
                        }
                    }
                }
                catch (IOException ex)
                {
                    importLog.Add("Unable to open selected excel file. Make sure the file is not already open elsewhere.\n" + ex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    importLog.Add("Unable to read selected excel file\n" + ex.Message);
                    return;
                }

                if(importDataTable.Rows.Count < 1)
                {
                    importLog.Add("Selected file does not contain any data.");
                    return;
                }
                // More than 10001 data rows ends the import before any employee lookup.
                if(importDataTable.Rows.Count > 10001)
                {
                    importLog.Add("Maximum allowed rows are 10,000 at a time.");
                    return;
                }
                colCount = importDataTable.Columns.Count;
                if(colCount < 2)
                {
                    importLog.Add("Invalid file format. Expected columns: 2; Columns found: " + colCount);
                    return;
                }

                // Here i is the zero-based data-row index, so the first employee row under the
                // header is logged as row 0.
                for (int i = 0; i < importDataTable.Rows.Count; i++)
                {
                    var EmpCode = importDataTable.Rows[i][0].ToString();
                    
                    if (string.IsNullOrWhiteSpace(EmpCode))
                    {
                        importLog.Add("Row No: " + i.ToString() + " Skipped: Employee Code is empty");
                    }
                    else
                    {
                        Models.Employee emp = null;

                        using (AppDbContext db = new AppDbContext())
                        {
                            // Exact match on employee code. An employee's active flag is not
                            // checked here, though the template lists only active employees.
                            emp = db.Employees.Where(a => a.EmployeeCode == EmpCode).FirstOrDefault();
                            if(emp == null)
                            {
                                importLog.Add("Row No: " + i.ToString() + " Skipped: Employee Code is not valid");
                            }
                            else
                            {
                                // Columns 0 and 1 are code and name, so dates start at index 2. A
                                // header that fails to parse skips that whole column for this row.
                                for (int colIndex = 2; colIndex < importDataTable.Columns.Count; colIndex++)
                                {
                                    DateTime Date;
                                    // DateTime.TryParse uses the current culture, and the
                                    // template's "MMM dd, yyyy" headers must parse under it.
                                    if(!DateTime.TryParse(importDataTable.Columns[colIndex].ColumnName, out Date))
                                    {
                                        importLog.Add("Line No. " + i.ToString() + " Date: " + Date.ToString("yyyy/MM/dd") + " skipped. Invalid date header.");
                                        continue;
                                    }
                                    // The checks run in order: employment dates first, then period
                                    // range. Each failure logs and moves on to the next column.
                                    if(emp.DateOfJoining > Date || (emp.DateOfExit != null && emp.DateOfExit < Date))
                                    {
                                        importLog.Add("Line No. " + i.ToString() + " Date: " + Date.ToString("yyyy/MM/dd") + " skipped. Date beyond employee joining/exit date.");
                                        continue;
                                    }
                                    if(Date < period.DateStart || Date > period.DateEnd)
                                    {
                                        importLog.Add("Line No. " + i.ToString() + " Date: " + Date.ToString("yyyy/MM/dd") + " skipped. Date out of period range.");
                                        continue;
                                    }

                                    string AttInput = importDataTable.Rows[i][colIndex].ToString();
                                    if (string.IsNullOrWhiteSpace(AttInput))
                                    {
                                        importLog.Add("Line No. " + i.ToString() + " Date: " + Date.ToString("yyyy/MM/dd") + " skipped. No attendance found.");
                                        continue;
                                    }
                                    int _attId1 = 0; int? _attId2 = null;
                                    string _attName1 = "", _attName2 = "";

                                    // For a half day, only the first two parts of the split are
                                    // used. Example: "p/a" becomes ["p","a"], and each part is
                                    // matched to an alias case-insensitively through ToUpper,
                                    // giving attid1 and attid2.
                                    if (AttInput.Contains('/'))
                                    {
                                        var atts = AttInput.Split('/');
                                        var att1 = attTypes.Where(a => a.alias.ToUpper() == atts[0].ToUpper()).FirstOrDefault();
                                        if(att1 == null)
                                        {
                                            importLog.Add("Line No. " + i.ToString() + " Date: " + Date.ToString("yyyy/MM/dd") + " skipped. Invalid attendance.");
                                            continue;
                                        }
                                        _attId1 = att1.id;
                                        _attName1 = att1.name;
                                        var att2 = attTypes.Where(a => a.alias.ToUpper() == atts[1].ToUpper()).FirstOrDefault();
                                        if (att2 == null)
                                        {
                                            importLog.Add("Line No. " + i.ToString() + " Date: " + Date.ToString("yyyy/MM/dd") + " skipped. Invalid attendance.");
                                            continue;
                                        }
                                        _attId2 = att2.id;
                                        _attName2 = att2.name;
                                    }
                                    else
                                    {
                                        // For a single alias, the whole cell text must equal an
                                        // alias, ignoring case, so surrounding spaces make it fail
                                        // to match.
                                        var att1 = attTypes.Where(a => a.alias.ToUpper() == AttInput.ToUpper()).FirstOrDefault();
                                        if (att1 == null)
                                        {
                                            importLog.Add("Line No. " + i.ToString() + " Date: " + Date.ToString("yyyy/MM/dd") + " skipped. Invalid attendance.");
                                            continue;
                                        }
                                        _attId1 = att1.id;
                                        _attName1 = att1.name;
                                    }



                                    // Queues one write for each accepted cell. Nothing reaches the
                                    // database until Save is pressed.
                                    SaveItems.Add(new SaveItemDTO() { 
                                        date = Date,
                                        empid = emp.Id,
                                        empcode = EmpCode,
                                        empname = emp.DisplayName,
                                        datedisplay = Date.ToString("dd/MM/yyyy"),
                                        attid1 = _attId1,
                                        attid2 = _attId2,
                                        attid1display = _attName1,
                                        attid2display = _attName2
                                    });
                                    importLog.Add("Line No. " + i.ToString() + " Date: " + Date.ToString("yyyy/MM/dd") + " imported successfully");
                                }
                            }
                        }
                    }
                    // Integer percentage of rows done. Example: i = 3 of 8 rows gives 300 / 8 =
                    // 37, so 37%. Because i is zero-based, the last row reports less than 100.
                    this.Dispatcher.Invoke(() =>
                    {
                        double progress = (i * 100) / (importDataTable.Rows.Count);
                        prog1.Value = progress;
                        lblProgress.Content = "Record No. " + i.ToString() + " (" + progress.ToString() + "%)";
                    });
                    
                }
            }
            catch (Exception ex)
            {
                // Any failure after the file is read ends the import. Cells already queued stay in
                // SaveItems.
                Logger.LogIt("error", "winAttendanceImport | ImportExcel | " + ex.Message);
                importLog.Add("A problem occurred. Please try again.");
            }
        }

        /// <summary>
        /// Empties both the queue and the table. btnSave_Click then finds zero rows and refuses to
        /// save.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            SaveItems = new List<SaveItemDTO>();
            importDataTable = new DataTable();
            dataGrid.ItemsSource = null;
        }

        /// <summary>
        /// The guard checks rows in importDataTable, not SaveItems. A file whose cells were all
        /// skipped still runs the save, which writes nothing and reports success.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if(importDataTable == null || importDataTable.Rows.Count == 0)
            {
                MessageBox.Show("No data found to save.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            SaveResult = false;
            EnableDisable(false);
            prog1.Visibility = Visibility.Visible;
            prog1.Value = 0;
            lblProgress.Visibility = Visibility.Visible;
            lblProgress.Content = "Starting...";
            // SaveData has no await inside it, so it runs to completion within the started task,
            // and SaveResult is set by the time this await returns.
            await Task.Factory.StartNew(() => SaveData());
            EnableDisable(true);
            prog1.Visibility = Visibility.Collapsed;
            prog1.Value = 0;
            lblProgress.Visibility = Visibility.Collapsed;
            lblProgress.Content = "";
            if(SaveResult)
                EnVar.toastNotifier.ShowSuccess("Records successfully saved");
            else
                EnVar.toastNotifier.ShowError("A problem occurred. Please try again.");
        }

        /// <summary>
        /// Disables load, save, clear and close together while an import or save runs, so that a
        /// second one cannot start, and enables them again afterwards.
        /// </summary>
        private void EnableDisable(bool Enable)
        {
            this.btnSave.IsEnabled = Enable;
            this.btnCancel.IsEnabled = Enable;
            this.btnRemoveAll.IsEnabled = Enable;
            this.btnLoad.IsEnabled = Enable;
        }

        /// <summary>
        /// Upserts one attendance capture per queued item, keyed by employee id and date. Each item
        /// uses its own context and its own SaveChanges, so items saved before a failure stay
        /// saved, and SaveResult becomes false.
        /// </summary>
        private async void SaveData()
        {
            try
            {
                var index = 1;
                foreach (var item in SaveItems)
                {
                    using (AppDbContext db = new AppDbContext())
                    {
                        // If several queued items share an employee and date, later ones overwrite
                        // earlier ones, because each is looked up again after the previous commit.
                        var curr = db.AttendanceCaptures.Where(a => a.EmployeeId == item.empid && a.Date == item.date).FirstOrDefault();
                        if (curr == null)
                        {
                            // New rows are marked as imported and not default, with pay factor
                            // zero.
                            db.AttendanceCaptures.Add(new AttendanceCapture()
                            {
                                Date = item.date,
                                EmployeeId = item.empid,
                                AttendanceId1 = item.attid1,
                                AttendanceId2 = item.attid2,
                                Comments = "Imported from excel",
                                IsDefault = false,
                                PayFactor = 0m
                            });
                            db.SaveChanges();
                        }
                        else
                        {
                            // An existing row gets the same fields as a new one. A null attid2
                            // clears any earlier half-day second type.
                            curr.AttendanceId1 = item.attid1;
                            curr.AttendanceId2 = item.attid2;
                            curr.Comments = "Imported from excel";
                            curr.IsDefault = false;
                            curr.PayFactor = 0m;
                            db.Entry(curr).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        // Integer percentage from a one-based index. Example: item 4 of 8 gives
                        // 400 / 8 = 50, and the last item reaches 100.
                        double progress = (index * 100) / (SaveItems.Count);
                        prog1.Value = progress;
                        lblProgress.Content = "Record No. " + index.ToString() + " (" + progress.ToString() + "%)";
                    });
                    index++;
                }

                // Set only after every queued item has been committed.
                SaveResult = true;
            } catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImport | btnSave_Click | " + ex.Message);
                SaveResult = false;
            }
        }

        /// <summary>
        /// Returns focus to the first open MainWindow, then closes this window.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
