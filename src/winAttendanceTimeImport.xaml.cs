/*
 * Lets a user load attendance punches for a chosen date range from a text file, an Excel workbook
 * or an Access database, review them in a grid, and then save them as attendance punches.
 * Window_Loaded reads the import settings and the active period. The Load button checks the range
 * and runs the importer that matches the configured source on a worker thread. Each importer fills
 * the shared gridItems and importLog lists and updates the progress bar through the Dispatcher.
 * The grid buttons edit gridItems, and Save writes each remaining item to the database unless a
 * punch with the same employee and time already exists. A separate Delete button removes saved
 * punches and slots for the selected range.
 */
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ToastNotifications.Messages;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAttendanceTimeImport.xaml
    /// </summary>
    public partial class winAttendanceTimeImport : Window
    {
        public winAttendanceTimeImport()
        {
            InitializeComponent();
        }

        //Data
        AttendanceImportSetting setting = null;
        /// <summary>
        /// Active period loaded in Window_Loaded; the date pickers are limited to it, and
        /// BtnImport_Click rejects ranges outside it.
        /// </summary>
        Period period = null;
        /// <summary>
        /// Range shared with the importers and the delete handler; both handlers move DateTo to the
        /// last second of its day before use, so punches made during the final day fall inside the
        /// range.
        /// </summary>
        DateTime DateFrom, DateTo;
        /// <summary>
        /// Rows shown in the grid. The importers append to this list on a worker thread, the grid
        /// buttons edit it, and SaveData reads it; BtnImport_Click replaces it with a fresh list
        /// before every import.
        /// </summary>
        List<GridItem> gridItems = new List<GridItem>();
        /// <summary>
        /// Per-line messages from the importers; BtnImport_Click offers them as a text file once
        /// the import ends, if any were written.
        /// </summary>
        List<String> importLog = new List<String>();
        /// <summary>
        /// Set by SaveData on its worker thread and read by btnSave_Click after the await to choose
        /// the success or error toast.
        /// </summary>
        bool SaveResult = false;

        /// <summary>
        /// One imported punch as shown in the grid. The properties are plain auto-properties with
        /// no change notification, which is why the handlers below detach and reattach ItemsSource
        /// after editing items.
        /// </summary>
        public class GridItem
        {
            public int empid { get; set; }
            public DateTime datetime { get; set; }
            /// <summary>
            /// Grid checkbox value; Select All sets it on every item, and Delete Selected removes
            /// the items that have it.
            /// </summary>
            public bool selected { get; set; }
            public string empcode { get; set; }
            public int machinecode { get; set; }
            public string empname { get; set; }
            /// <summary>
            /// Timestamp preformatted as dd-MM-yyyy HH:mm:ss with invariant culture for display;
            /// datetime keeps the real value used for sorting and saving.
            /// </summary>
            public string datetimedisplay { get; set; }
        }

        #region Control Events
        /// <summary>
        /// Lets the window be dragged by its title label; DragMove is only valid while the left
        /// button is pressed, hence the button check.
        /// </summary>
        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Loads the first import settings row and the active period into the fields, shows the
        /// source type, and clamps both date pickers to the period. If either is missing, a warning
        /// is shown and the fields stay null, which makes BtnImport_Click refuse to run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext cc = new AppDbContext())
                {
                    setting = cc.AttendanceImportSettings.FirstOrDefault();

                    if (setting == null)
                    {
                        MessageBox.Show("Import settings are not defined. Cannot proceed with import. \n\nGo to Setup > Leaves & Attendance > Attendance Import Settings to define import source.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // ImportType codes: T is a text file, E is an Excel file, A is an Access
                    // database. Any other value is only labelled here and rejected later in
                    // BtnImport_Click.
                    if (setting.ImportType == "T")
                        lblSource.Content = "Source: Text File";
                    else if (setting.ImportType == "E")
                        lblSource.Content = "Source: Excel File";
                    else if (setting.ImportType == "A")
                        lblSource.Content = "Source: Access Database (mdb)";
                    else
                        lblSource.Content = "Unknown Source";

                    period = cc.Periods.Where(a => a.IsActive == true).FirstOrDefault();

                    if (period == null)
                    {
                        MessageBox.Show("Active Period not found. Cannot proceed with import. \n\nGo to Setup > Manage Periods and set a period as active.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // DisplayDateStart and DisplayDateEnd limit the calendar navigation to the
                    // period; the range is still checked again in BtnImport_Click.
                    txtDtFrom.DisplayDateStart = period.DateStart;
                    txtDtFrom.DisplayDateEnd = period.DateEnd;

                    txtDtTo.DisplayDateStart = period.DateStart;
                    txtDtTo.DisplayDateEnd = period.DateEnd;

                    txtDtFrom.SelectedDate = period.DateStart;
                    txtDtTo.SelectedDate = period.DateEnd;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImport | Window_Loaded | " + ex.Message);
                MessageBox.Show("A problem occurred while loading settings.\n" + ex.Message, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Validates the settings, period and date range, clears earlier results, and runs the
        /// matching importer on a worker thread. Afterwards it sorts the rows by time, binds them
        /// to the grid, and offers to open the import log.
        /// </summary>
        async void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            if (setting == null)
            {
                MessageBox.Show("Import settings are not defined. Cannot proceed with import. \n\nGo to Setup > Leaves & Attendance > Attendance Import Settings to define import source.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (period == null)
            {
                MessageBox.Show("Active Period not found. Cannot proceed with import. \n\nGo to Setup > Manage Periods and set a period as active.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!txtDtFrom.SelectedDate.HasValue || !txtDtTo.SelectedDate.HasValue)
            {
                MessageBox.Show("Please select date range", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                txtDtFrom.Focus();
                return;
            }

            DateFrom = txtDtFrom.SelectedDate.Value;
            DateTo = txtDtTo.SelectedDate.Value;

            if (DateFrom > DateTo)
            {
                MessageBox.Show("Please select a valid date range.\n\n'Date From' should be earlier than 'Date To'", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                txtDtFrom.Focus();
                return;
            }

            // Both ends must lie inside the active period; DateTo is compared here before it is
            // moved to the end of its day.
            if (DateFrom < period.DateStart || DateTo > period.DateEnd)
            {
                MessageBox.Show("Selected date range should be within active period.\n\nActive Period Start Date: "
                    + period.DateStart.ToString("dd-MM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo) + " End Date: " + period.DateEnd.ToString("dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo), "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                txtDtFrom.Focus();
                return;
            }

            // Turns a To date at midnight into 23:59:59 of that same day, so every punch on the
            // last selected day passes the importers' TimeStamp > DateTo test.
            DateTo = DateTo.AddDays(1).AddSeconds(-1);

            prog1.Visibility = Visibility.Visible;
            prog1.Value = 0;
            lblProgress.Visibility = Visibility.Visible;
            lblProgress.Content = "";
            // Detaching the grid before the import starts keeps it from showing a list that a
            // worker thread is filling.
            dataGrid.ItemsSource = null;

            gridItems = new List<GridItem>();
            importLog = new List<string>();

            // Locks the buttons and date pickers while the worker runs, because the importers read
            // DateFrom, DateTo and gridItems and must not see them change midway.
            EnableDisable(false);

            if (setting.ImportType == "T")
            {
                await Task.Run(() => ImportTextAsync());
            }
            else if (setting.ImportType == "E")
            {
                await Task.Run(() => ImportExcel());
            }
            else if (setting.ImportType == "A")
            {
                await Task.Run(() => ImportAccess());
            }
            else
            {
                MessageBox.Show("Import settings are not valid. Please check Import settings and try again.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                EnableDisable(true);
                return;
            }

            prog1.Visibility = Visibility.Hidden;
            lblProgress.Visibility = Visibility.Hidden;

            // Importers add rows in source order; sorting by timestamp here gives the grid
            // chronological order for all three sources.
            gridItems = gridItems.OrderBy(a => a.datetime).ToList();
            dataGrid.ItemsSource = gridItems;
            EnableDisable(true);

            if (importLog.Count > 0)
            {
                var mbr = MessageBox.Show("Import finished. Do you want to see the import log?", "Import Finished", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (mbr == System.Windows.MessageBoxResult.No)
                    return;

                // A random five-character suffix gives each log its own file in the app temp
                // folder, so an earlier log still open in an editor does not block the write.
                string filename = Path.Combine(EnVar.AppTempPath, "attendance_import_" + Functions.RandomString(5) + ".txt");

                using (StreamWriter writer = new StreamWriter(filename))
                {
                    foreach (string line in importLog)
                        writer.WriteLine(line);
                }

                // UseShellExecute opens the file with whatever program the system has registered
                // for .txt files.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filename) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Deletes saved punches and punch slots for the picker range after confirmation. Unlike
        /// the import, it does not check the active period or that From is not after To; an
        /// inverted range just matches nothing.
        /// </summary>
        void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!txtDtFrom.SelectedDate.HasValue || !txtDtTo.SelectedDate.HasValue)
            {
                MessageBox.Show("Please select date range", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                txtDtFrom.Focus();
                return;
            }

            DateFrom = txtDtFrom.SelectedDate.Value;
            DateTo = txtDtTo.SelectedDate.Value;

            DateTo = DateTo.AddDays(1).AddSeconds(-1);

            var es = MessageBox.Show("Are you sure you want to delete the data for selected range?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (es == System.Windows.MessageBoxResult.No)
                return;

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Punches are matched by TimeStamp inside the inclusive range extended to
                    // 23:59:59 of the To day.
                    db.AttendancePunches.RemoveRange(db.AttendancePunches.Where(a => a.TimeStamp >= DateFrom && a.TimeStamp <= DateTo).ToList());
                    db.SaveChanges();

                    // Only slots that lie wholly inside the range are removed; a slot that starts
                    // before DateFrom or ends after DateTo is kept.
                    db.AttendancePunchSlots.RemoveRange(db.AttendancePunchSlots.Where(a => a.Start >= DateFrom && a.End <= DateTo).ToList());
                    db.SaveChanges();
                }

                EnVar.toastNotifier.ShowSuccess("Data successfully removed");
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImport | ImportExcel | " + ex.Message);
                EnVar.toastNotifier.ShowError("A problem occurred. Please try again.");
            }
        }
        #endregion

        #region Process
        /// <summary>
        /// Reads the text file line by line, splits each line on the configured separator, takes
        /// the code and timestamp from the configured 1-based columns, and adds a grid row for each
        /// line whose code matches an employee. Each line that is rejected for format or range gets
        /// a log entry.
        /// </summary>
        async Task ImportTextAsync()
        {
            // All four text settings are required; without them the columns and timestamp format
            // cannot be located, so nothing is read.
            if (string.IsNullOrEmpty(setting.TextColSeparator)
                || setting.TextCodeColumn == null
                || setting.TextDateTimeColumn == null
                || string.IsNullOrEmpty(setting.TextDateTimeFormat))
            {
                MessageBox.Show("Import settings are not defined correctly. Cannot proceed with import. \n\nGo to Setup > Leaves & Attendance > Attendance Import Settings to define import source.", "Warning", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "Text File|*.txt;*.csv";
            ofd.Title = "Select Attendance File";

            if (ofd.ShowDialog() == false)
                return;

            string FileName = ofd.FileName;

            // Tab is the fallback; only the exact strings Comma, Semicolon and Space choose
            // another character, so any other setting value splits on tab.
            char colSeparator = '\t';

            if (setting.TextColSeparator == "Comma")
                colSeparator = ',';

            if (setting.TextColSeparator == "Semicolon")
                colSeparator = ';';

            if (setting.TextColSeparator == "Space")
                colSeparator = ' ';

            try
            {
                StreamReader reader = new StreamReader(FileName);
                // 1-based line counter used in log messages and the progress label.
                int Count = 1;

                while (!reader.EndOfStream)
                {
                    int Code;

                    var line = await reader.ReadLineAsync();
                    var lineparts = line.Split(colSeparator);

                    // Column settings are 1-based, so a line needs at least as many parts as the
                    // column number; for example, column 3 needs three parts and is read from
                    // index 2.
                    if (lineparts.Length < setting.TextCodeColumn && setting.TextCodeColumn != null)
                    {
                        importLog.Add("Line No. " + Count + " skipped due to invalid format (Collection size smaller than Code Column # Specification)");
                    }
                    else if (lineparts.Length < setting.TextDateTimeColumn && setting.TextDateTimeColumn != null)
                    {
                        importLog.Add("Line No. " + Count + " skipped due to invalid format (Collection size smaller than DateTime Column # Specification)");
                    }
                    else if (!int.TryParse(lineparts[setting.TextCodeColumn.Value - 1], out Code))
                    {
                        importLog.Add("Line No. " + Count + " skipped due to invalid format (Code value not numeric)");
                    }
                    else if (!DateTime.TryParseExact(lineparts[setting.TextDateTimeColumn.Value - 1], setting.TextDateTimeFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out DateTime TimeStamp))
                    {
                        importLog.Add("Line No. " + Count + " skipped due to invalid format (Date/Time value not valid)");
                    }
                    else if (TimeStamp < DateFrom || TimeStamp > DateTo)
                    {
                        importLog.Add("Line No. " + Count + " Skipped : Date out of selected date range");
                    }
                    else
                    {
                        using (AppDbContext db = new AppDbContext())
                        {
                            // Employees are matched on AttendanceMachineCode; a new context per
                            // line keeps each lookup short-lived.
                            var emp = db.Employees.Where(a => a.AttendanceMachineCode == Code).FirstOrDefault();

                            if (emp == null)
                            {
                                // A code with no matching employee is skipped without a log entry.
                                // Count is advanced here because the continue bypasses both the
                                // progress update and the increment at the end of the loop.
                                Count++;
                                continue;
                            }

                            gridItems.Add(new GridItem
                            {
                                empid = emp.Id,
                                datetime = TimeStamp,
                                selected = false,
                                empcode = emp.EmployeeCode,
                                machinecode = emp.AttendanceMachineCode.Value,
                                empname = emp.DisplayName,
                                datetimedisplay = TimeStamp.ToString("dd-MM-yyyy HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                            });

                            importLog.Add("Line No. " + Count + " imported successfully");
                        }
                    }

                    // This method runs on a worker thread, so the progress controls are updated
                    // through the window's Dispatcher.
                    this.Dispatcher.Invoke(() =>
                    {
                        prog1.Value++;
                        lblProgress.Content = "Record No. " + Count;
                    });

                    Count++;
                }

                reader.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImport | ImportTextAsync | " + ex.Message);
                importLog.Add("A problem occurred. Please try again.");
            }
        }

        /// <summary>
        /// Reads the first sheet of an .xls or .xlsx workbook into a DataTable. The first row
        /// supplies the column names, and column 0 holds the machine code while column 1 holds the
        /// date and time. Each row with a positive code, a parseable date inside the range and a
        /// known employee becomes a grid row, and each other row gets a log entry.
        /// </summary>
        void ImportExcel()
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "Excel File|*.xls;*.xlsx";
            ofd.Title = "Select Attendance File";

            if (ofd.ShowDialog() == false)
                return;

            string FileName = ofd.FileName;

            try
            {
                DataTable importDataTable = new DataTable();

                try
                {
                    using (FileStream reader = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        //1. Reading from a binary Excel file ('97-2003 format; *.xls)
                        string fileExtension = System.IO.Path.GetExtension(ofd.FileName);
                        IWorkbook workbook;

                        // The reader is chosen only by extension: .xls uses the binary HSSF
                        // reader, and anything else uses the OpenXml XSSF reader.
                        if (fileExtension == ".xls")
                        {
                            workbook = new HSSFWorkbook(reader);
                        }
                        else //2. Reading from a OpenXml Excel file (2007 format; *.xlsx)
                        {
                            workbook = new XSSFWorkbook(reader);
                        }

                        ISheet worksheet = workbook.GetSheetAt(0);

                        //We will assume the first row in the cells contain the column definitions
                        IRow headerRow = worksheet.GetRow(0);
                        // The header row fixes the column count; data cells beyond it are never
                        // read.
                        foreach (ICell headerCell in headerRow)
                            importDataTable.Columns.Add(headerCell.ToString());

                        //We will process row per row
                        int rowCounter = 0;
                        foreach (IRow row in worksheet)
                        {
                            //We will ignore the row with the column definitions
                            rowCounter++;
                            // rowCounter is 1 on the first row the sheet yields, which holds the
                            // column names, so it is skipped.
                            if (rowCounter < 2)
                            {
                                continue;
                            }

                            List<ICell> cells = new List<ICell>();
                            for (int cellCounter = 0; cellCounter < importDataTable.Columns.Count; cellCounter++)
                            {
                                // CREATE_NULL_AS_BLANK returns a blank cell for gaps, so every row
                                // yields exactly one value per header column and no null cell
                                // reaches the Select below.
                                cells.Add(row.GetCell(cellCounter, MissingCellPolicy.CREATE_NULL_AS_BLANK));
                            }

                            // Excel stores dates as numbers; cells with a date format are turned
                            // into yyyy-MM-dd HH:mm:ss text so the later DateTime.TryParse reads
                            // the real date instead of the serial number. Other cells use their
                            // ToString text.
                            importDataTable.Rows.Add(cells.Select(c => c.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(c) ? c.DateCellValue.Value.ToString("yyyy-MM-dd HH:mm:ss") : c.ToString()).ToArray());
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

                if (importDataTable.Rows.Count < 1)
                {
                    importLog.Add("Selected file does not contain any data.");
                    return;
                }

                // Counts exclude the header row, so up to 10001 data rows pass this check.
                if (importDataTable.Rows.Count > 10001)
                {
                    importLog.Add("Maximum allowed rows are 10,000 at a time.");
                    return;
                }

                int ColumnCount = importDataTable.Columns.Count;
                if (ColumnCount < 2)
                {
                    importLog.Add("Invalid file format. Expected columns: 2; Columns found: " + ColumnCount);
                    return;
                }

                for (int i = 0; i < importDataTable.Rows.Count; i++)
                {
                    // i is the 0-based index into the data rows, so log row numbers start at 0 for
                    // the first row under the header.
                    if (string.IsNullOrWhiteSpace(importDataTable.Rows[i][0].ToString()))
                    {
                        importLog.Add("Row No: " + i + " Skipped: Code is empty");
                        continue;
                    }

                    int MachineCode = 0;
                    if (!int.TryParse(importDataTable.Rows[i][0].ToString(), out MachineCode))
                    {
                        importLog.Add("Row No: " + i + " Skipped: Code is not a valid");
                        continue;
                    }

                    // Zero and negative codes are rejected even when they parse.
                    if (!(MachineCode > 0))
                    {
                        importLog.Add("Row No: " + i + " Skipped: Code is not valid");
                        continue;
                    }

                    if (string.IsNullOrEmpty(importDataTable.Rows[i][1].ToString().Trim()))
                    {
                        importLog.Add("Row No: " + i + " Skipped: Date/Time Empty");
                        continue;
                    }

                    // Unlike the text import, this uses the current culture's parsing rules, which
                    // accept the yyyy-MM-dd HH:mm:ss text produced above for date cells.
                    if (!DateTime.TryParse(importDataTable.Rows[i][1].ToString(), out DateTime TimeStamp))
                    {
                        importLog.Add("Row No: " + i + " Skipped: Invalid Date/Time");
                        continue;
                    }

                    if (TimeStamp < DateFrom || TimeStamp > DateTo)
                    {
                        importLog.Add("Row No: " + i + " Skipped: Date out of selected date range");
                        continue;
                    }

                    using (AppDbContext db = new AppDbContext())
                    {
                        var emp = db.Employees.Where(a => a.AttendanceMachineCode == MachineCode).FirstOrDefault();

                        if (emp == null)
                        {
                            importLog.Add("Row No: " + i + " Skipped: Code not found");
                            continue;
                        }

                        gridItems.Add(new GridItem
                        {
                            empid = emp.Id,
                            datetime = TimeStamp,
                            selected = false,
                            empcode = emp.EmployeeCode,
                            machinecode = MachineCode,
                            empname = emp.DisplayName,
                            datetimedisplay = TimeStamp.ToString("dd-MM-yyyy HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                        });

                        importLog.Add("Line No. " + i + " imported successfully");
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        // Percentage of rows reached; for example, row index 50 of 200 gives 25.
                        double perc = (Double)(i * 100) / importDataTable.Rows.Count;

                        prog1.Value = perc;
                        lblProgress.Content = "Record No. " + i + " (" + perc + "%)";
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImport | ImportExcel | " + ex.Message);
                importLog.Add("A problem occurred. Please try again.");
            }
        }

        /// <summary>
        /// Opens the configured Access database through the Jet OLEDB provider and selects the code
        /// and timestamp columns for rows inside the date range. Each row whose code parses and
        /// matches an employee becomes a grid row.
        /// </summary>
        void ImportAccess()
        {
            try
            {
                OleDbConnection conn = new OleDbConnection();
                // The three blocks below build the connection string from the credentials that are
                // set. With no credentials, the plain database path is used. With a username but
                // no workgroup file, it uses a user id and database password. With both a
                // workgroup file and a username, it uses the workgroup file with a user and
                // password. When only a workgroup path is set, no block assigns a string, Open
                // fails, and the catch below logs the error.
                if (string.IsNullOrWhiteSpace(setting.AccessPassword) && string.IsNullOrWhiteSpace(setting.AccessUsername) && string.IsNullOrWhiteSpace(setting.AccessMdwPath))
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + setting.AccessMdbPath + ";Mode=Share Deny None";
                }

                if (string.IsNullOrWhiteSpace(setting.AccessMdwPath) && !string.IsNullOrWhiteSpace(setting.AccessUsername))
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + setting.AccessMdbPath + ";User Id=" + setting.AccessUsername + ";Jet OLEDB:Database Password=" + setting.AccessPassword;
                }

                if (!string.IsNullOrWhiteSpace(setting.AccessMdwPath) && !string.IsNullOrWhiteSpace(setting.AccessUsername))
                {
                    conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + setting.AccessMdbPath + ";Jet OLEDB:System database=" + setting.AccessMdwPath + ";User Id=" + setting.AccessUsername + ";Password=" + setting.AccessPassword;
                }

                conn.Open();

                // Table and column names come from the settings and are placed into the SQL text;
                // only the two dates are passed as parameters.
                var selectSql = "SELECT " + setting.AcceseCodeColumn + ", " + setting.AccessDateTimeColumn + " FROM " + setting.AccessTable + " WHERE " + setting.AccessDateTimeColumn + " >= @startdate AND " + setting.AccessDateTimeColumn + " <= @enddate ";

                OleDbDataAdapter adapter = new OleDbDataAdapter(selectSql, conn);
                // OleDb binds parameters by position rather than by name, so these two must be
                // added in the same order as they appear in the WHERE clause.
                adapter.SelectCommand.Parameters.AddWithValue("@startdate", DateFrom);
                adapter.SelectCommand.Parameters.AddWithValue("@enddate", DateTo);

                DataTable table = new DataTable();
                adapter.Fill(table);
                adapter.Dispose();
                conn.Close();

                // The date filter is already applied by the query, so unlike the other importers
                // there is no range check inside the loop.
                if (table == null || table.Rows.Count == 0)
                {
                    importLog.Add("No records found for selected date range");
                    return;
                }

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    int Code;

                    if (!int.TryParse(table.Rows[i][0].ToString(), out Code))
                    {
                        importLog.Add("Row No: " + i + " Skipped: Invalid Code");
                        continue;
                    }

                    if (!DateTime.TryParse(table.Rows[i][1].ToString(), out DateTime TimeStamp))
                    {
                        importLog.Add("Row No: " + i + " Skipped: Invalid Date/Time");
                        continue;
                    }

                    using (AppDbContext db = new AppDbContext())
                    {
                        var emp = db.Employees.Where(a => a.AttendanceMachineCode == Code).FirstOrDefault();

                        if (emp == null)
                        {
                            importLog.Add("Row No: " + i + " Skipped: Code not found");
                            continue;
                        }

                        gridItems.Add(new GridItem
                        {
                            empid = emp.Id,
                            datetime = TimeStamp,
                            selected = false,
                            empcode = emp.EmployeeCode,
                            machinecode = emp.AttendanceMachineCode.Value,
                            empname = emp.DisplayName,
                            datetimedisplay = TimeStamp.ToString("dd-MM-yyyy HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                        });

                        importLog.Add("Line No. " + i + " : Successfully imported");
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        // Cast to double before dividing so the fraction is not truncated; for
                        // example, i = 3 of 12 gives 25.
                        prog1.Value = (Double)i / table.Rows.Count * 100;
                        lblProgress.Content = "Record No. " + i;
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImport | ImportAccessAsync | " + ex.Message);
                importLog.Add("A problem occurred. Please try again.");
            }
        }

        /// <summary>
        /// Marks every row as selected. ItemsSource is detached and reattached because GridItem
        /// raises no change notifications, and the checkboxes would not otherwise refresh.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (gridItems == null || gridItems.Count == 0)
                return;

            dataGrid.ItemsSource = null;
            foreach (GridItem a in gridItems)
            {
                a.selected = true;
            }
            dataGrid.ItemsSource = gridItems;
        }

        /// <summary>
        /// Removes the checked rows from gridItems, then rebinds the grid so it shows the shortened
        /// list.
        /// </summary>
        private void btnDeleteSelected_Click(object sender, RoutedEventArgs e)
        {
            if (gridItems == null || gridItems.Count == 0)
                return;

            dataGrid.ItemsSource = null;
            gridItems.RemoveAll(a => a.selected);
            dataGrid.ItemsSource = gridItems;
        }

        /// <summary>
        /// Replaces the list rather than clearing it, so later Select All, Delete and Save calls
        /// see an empty collection.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            dataGrid.ItemsSource = null;
            gridItems = new List<GridItem>();
        }

        /// <summary>
        /// Runs SaveData on a worker thread with the controls locked, then restores the UI and
        /// reports the outcome through the SaveResult field.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (gridItems == null || gridItems.Count == 0)
            {
                MessageBox.Show("No data found to save.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Reset before every save so an earlier success cannot be reported for this run.
            SaveResult = false;

            EnableDisable(false);

            prog1.Visibility = Visibility.Visible;
            prog1.Value = 0;
            lblProgress.Visibility = Visibility.Visible;
            lblProgress.Content = "Starting...";

            await Task.Factory.StartNew(() => SaveData());

            EnableDisable(true);

            prog1.Visibility = Visibility.Hidden;
            prog1.Value = 0;
            lblProgress.Visibility = Visibility.Hidden;
            lblProgress.Content = "";

            if (SaveResult) EnVar.toastNotifier.ShowSuccess("Records successfully saved");
            else EnVar.toastNotifier.ShowError("A problem occurred. Please try again.");
        }

        /// <summary>
        /// Toggles every control that could start another load or save or change the date range
        /// while a worker thread is using the shared fields.
        /// </summary>
        void EnableDisable(bool Enable)
        {
            btnSave.IsEnabled = Enable;
            btnCancel.IsEnabled = Enable;
            btnSelectAll.IsEnabled = Enable;
            btnRemoveSelected.IsEnabled = Enable;
            btnRemoveAll.IsEnabled = Enable;
            btnLoad.IsEnabled = Enable;
            txtDtFrom.IsEnabled = Enable;
            txtDtTo.IsEnabled = Enable;
        }

        /// <summary>
        /// Inserts one non-manual punch per grid item, skipping any item whose employee already has
        /// a punch at exactly that timestamp. This makes repeated saves of the same rows harmless.
        /// Each item uses its own context and SaveChanges, so rows saved before an exception stay
        /// saved.
        /// </summary>
        async void SaveData()
        {
            try
            {
                int i = 1;

                foreach (GridItem item in gridItems)
                {
                    using (AppDbContext db = new AppDbContext())
                    {
                        // Duplicate check is an exact timestamp match; a punch even a second apart
                        // counts as new.
                        if (db.AttendancePunches.Where(a => a.EmployeeId == item.empid && a.TimeStamp == item.datetime).Count() == 0)
                        {
                            db.AttendancePunches.Add(new AttendancePunch
                            {
                                EmployeeId = item.empid,
                                TimeStamp = item.datetime,
                                Manual = false
                            });

                            db.SaveChanges();
                        }
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        // Integer division truncates before the value becomes double; for example,
                        // item 1 of 3 gives 33, and only the last item gives 100.
                        double perc = i * 100 / gridItems.Count;

                        prog1.Value = perc;
                        lblProgress.Content = "Record No. " + i + " (" + perc + "%)";
                    });

                    i++;
                }

                // Reached only after every item was processed without an exception.
                SaveResult = true;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImport | btnSave_Click | " + ex.Message);
                SaveResult = false;
            }
        }

        /// <summary>
        /// Moves focus to the main window before closing so it comes to the front; First requires a
        /// MainWindow to be open.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MainWindow wnd = Application.Current.Windows.OfType<MainWindow>().First();
            wnd.Focus();
            Close();
        }
        #endregion
    }
}
