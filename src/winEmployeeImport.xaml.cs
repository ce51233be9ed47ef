/*
 * Imports employee records from an Excel workbook into the database through a WPF user control.
 * The browse handler reads the first sheet with NPOI into importDataTable. It takes column names
 * from the first row's cell texts, skips the first three rows and shows the table in dataGrid with
 * an added result column. The check and save handlers disable the buttons and run CheckEmp on a
 * worker thread: SaveRecords false only validates, and true also inserts each valid row. CheckEmp
 * walks the rows in order, writes a status text into each row's result cell and updates the
 * progress controls through the Dispatcher, because it runs off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using System.Data;
using lorvonex.Models;
using lorvonex.Classes;


namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winEmployeeImport.xaml
    /// </summary>
    public partial class winEmployeeImport : System.Windows.Controls.UserControl
    {
        public winEmployeeImport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Messages for rows that already exist are appended here, and the save path replaces the
        /// list with a new empty one before each insert.
        /// </summary>
        List<string> results = new List<string>();

        /// <summary>
        /// Shared by the browse, check, save and clear handlers. It is null until the first file
        /// loads and is rebuilt on every browse, and CheckEmp reads and writes its cells from a
        /// worker thread while the grid is bound to its DefaultView.
        /// </summary>
        DataTable importDataTable;

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The template is looked up in a Resources folder under the application path, and the
            // user gets a copy of it, so the bundled file itself is never opened.
            string templateFile = Path.Combine(EnVar.AppPath, "Resources", "empimport.xlsx");

            if (File.Exists(templateFile))
            {
                // A five-character random suffix gives each copy its own name, because File.Copy
                // without overwrite throws when the target file already exists.
                string tempfile = Path.Combine(EnVar.AppTempPath, "empimport_" + Functions.RandomString(5) + ".xlsx");
                File.Copy(templateFile, tempfile);
                // UseShellExecute true lets the operating system open the copy with the program
                // registered for .xlsx instead of trying to run the file as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tempfile) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("Template not found. Please contact support.");
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = ".xls";
            dialog.Filter = "Microsoft Excel Files | *.xls;*.xlsx";
            dialog.Title = "Import Employees";

            bool? result = dialog.ShowDialog();

            // ShowDialog returns false when the user cancels. Only false returns here, so a null
            // result would go on to the read.
            if (result == false)
                return;

            try
            {
                // The file is opened read-only with FileShare.Read so that a workbook open
                // elsewhere for reading can still be loaded, and the stream is closed once parsing
                // ends.
                using (FileStream file = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (importDataTable != null)
                        importDataTable.Clear();

                    importDataTable = new DataTable();
                    IWorkbook wb;

                    var ext = Path.GetExtension(dialog.FileName);

                    // The extension chooses the reader: exactly .xls uses HSSF for the older
                    // binary format, and anything else uses XSSF. The comparison is
                    // case-sensitive, so .XLS goes to XSSF.
                    if (ext == ".xls")
                    {
                        wb = new HSSFWorkbook(file);
                    }
                    else
                    {
                        wb = new XSSFWorkbook(file);
                    }

                    // Only the first sheet of the workbook is read.
                    ISheet sheet = wb.GetSheetAt(0);

                    //first row holds the column keys
                    IRow headerRow = sheet.GetRow(0);

                    // Each header cell's text becomes a column name, so CheckEmp's lookups such as
                    // fname and dob depend on these headers. A duplicate header makes Columns.Add
                    // throw into the catch below, and an empty sheet gives a null header row,
                    // which also ends in that catch.
                    foreach (ICell cell in headerRow)
                    {
                        importDataTable.Columns.Add(cell.ToString());
                    }

                    int increment = 0;

                    foreach (IRow row in sheet)
                    {
                        increment = increment + 1;
                        // The counter skips the first three rows the sheet yields, that is the
                        // header and two more, so data starts at the fourth. For example, a sheet
                        // with rows 0 to 9 gives seven table rows.
                        if (increment <= 3)
                            continue;

                        List<ICell> Cells = new List<ICell>();
                        // One cell is read per header column, so cells beyond the header width are
                        // ignored. CREATE_NULL_AS_BLANK returns a blank cell for a gap, so
                        // ToString gives an empty string instead of failing on null.
                        for (int i = 0; i < importDataTable.Columns.Count; i++)
                        {
                            Cells.Add(row.GetCell(i, MissingCellPolicy.CREATE_NULL_AS_BLANK));

                        }

                        // Every value is stored as the cell's ToString text, so dates and numbers
                        // reach CheckEmp as strings and are parsed there.
                        importDataTable.Rows.Add(Cells.Select(c => c.ToString()).ToArray());

                    }

                }
            }
            catch (Exception ex)
            {
                // After a failed read, importDataTable holds the new, possibly partly filled table
                // while the grid still shows the previous view.
                MessageBox.Show("The file could not be opened. \n" + ex.Message, "Warning",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A workbook holding only the header and the two skipped rows ends here.
            if (importDataTable.Rows.Count < 1)
            {
                MessageBox.Show("No records were found to import.", "Warning",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // show preview
            importDataTable.Columns.Add(new DataColumn { ColumnName = "result" });
            // Binding the DefaultView lets the status texts that CheckEmp writes into the result
            // column appear in the grid.
            dataGrid.ItemsSource = importDataTable.DefaultView;
        }

        private async void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            if (importDataTable == null || importDataTable.Rows.Count == 0)
                return;

            prog1.Value = 0;
            lblprog.Content = "Ready";
            // Every button stays disabled while CheckEmp runs, so the table cannot be replaced,
            // cleared or processed twice, and the control cannot be closed meanwhile.
            btnBrowse.IsEnabled = false;
            btnClear.IsEnabled = false;
            btnSave.IsEnabled = false;
            btnCheck.IsEnabled = false;
            btnClose.IsEnabled = false;
            try
            {
                // With SaveRecords false, every validation and the duplicate lookup run, but
                // nothing is written to the database.
                await System.Threading.Tasks.Task.Run(() => CheckEmp(false));
            }
            catch (Exception ex)
            {
                MessageBox.Show("The records could not be checked. \n" + ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // The buttons are re-enabled after both success and failure, because the catch does
            // not return.
            btnBrowse.IsEnabled = true;
            btnClear.IsEnabled = true;
            btnSave.IsEnabled = true;
            btnCheck.IsEnabled = true;
            btnClose.IsEnabled = true;
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Progress is reset before the empty-table check here, unlike in the check handler.
            prog1.Value = 0;
            lblprog.Content = "Ready";

            if (importDataTable == null || importDataTable.Rows.Count == 0)
                return;

            btnBrowse.IsEnabled = false;
            btnClear.IsEnabled = false;
            btnSave.IsEnabled = false;
            btnCheck.IsEnabled = false;
            btnClose.IsEnabled = false;
            try
            {
                // With SaveRecords true, every row that passes is inserted. Rows imported in an
                // earlier run are then caught by the duplicate lookup and reported as existing.
                await System.Threading.Tasks.Task.Run(() => CheckEmp(true));
            }
            catch (Exception ex)
            {
                MessageBox.Show("The records could not be imported. \n" + ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            btnBrowse.IsEnabled = true;
            btnClear.IsEnabled = true;
            btnSave.IsEnabled = true;
            btnCheck.IsEnabled = true;
            btnClose.IsEnabled = true;
        }

        /// <summary>
        /// Each failed check writes its text into the row's result cell and moves on to the next
        /// row, so a row shows only its first problem. The order is names, gender, the three
        /// required dates and their order, the optional numbers and codes, the marriage date and
        /// then the database lookup. A missing column or a database error throws out to the calling
        /// handler.
        /// </summary>
        private void CheckEmp(bool SaveRecords)
        {
            for (int i = 0; i < importDataTable.Rows.Count; i++)
            {
                if (string.IsNullOrWhiteSpace(importDataTable.Rows[i]["fname"].ToString()))
                {
                    importDataTable.Rows[i]["result"] = "Error: First name missing";
                    continue;
                }

                // The length is counted on the raw text, including any spaces the whitespace check
                // ignored.
                if (importDataTable.Rows[i]["fname"].ToString().Length > 100)
                {
                    importDataTable.Rows[i]["result"] = "Error: First name is too long";
                    continue;
                }
                
                // The middle name is optional, and only its length is checked when one is present.
                if (!string.IsNullOrWhiteSpace(importDataTable.Rows[i]["mname"].ToString()))
                {
                    if (importDataTable.Rows[i]["mname"].ToString().Length > 100)
                    {
                        importDataTable.Rows[i]["result"] = "Error: Middle name is too long";
                        continue;
                    }
                }

                if (string.IsNullOrWhiteSpace(importDataTable.Rows[i]["lname"].ToString()))
                {
                    importDataTable.Rows[i]["result"] = "Error: Last name missing";
                    continue;
                }

                if (importDataTable.Rows[i]["lname"].ToString().Length > 100)
                {
                    importDataTable.Rows[i]["result"] = "Error: Last name is too long";
                    continue;
                }

                string gender = importDataTable.Rows[i]["gender"].ToString();
                if (string.IsNullOrWhiteSpace(gender))
                {
                    importDataTable.Rows[i]["result"] = "Error: Gender is missing";
                    continue;
                }

                // Gender is compared case-insensitively, so m, F or t pass and are stored in upper
                // case.
                if (gender.ToUpper() != "M" && gender.ToUpper() != "F" && gender.ToUpper() != "T")
                {
                    importDataTable.Rows[i]["result"] = "Error: Gender is not valid";
                    continue;
                }

                DateTime dob;
                // TryParse uses the current culture, so a value such as 03/04/1990 is read as
                // March or April depending on the machine's settings. An empty cell fails here,
                // which makes all three dates required.
                if (!DateTime.TryParse(importDataTable.Rows[i]["dob"].ToString(), out dob))
                {
                    importDataTable.Rows[i]["result"] = "Error: Invalid date of birth";
                    continue;
                }

                DateTime doj;
                if (!DateTime.TryParse(importDataTable.Rows[i]["doj"].ToString(), out doj))
                {
                    importDataTable.Rows[i]["result"] = "Error: Invalid date of joining";
                    continue;
                }

                DateTime doc;
                if (!DateTime.TryParse(importDataTable.Rows[i]["doc"].ToString(), out doc))
                {
                    importDataTable.Rows[i]["result"] = "Error: Invalid date of confirmation";
                    continue;
                }

                // Equal dates pass both order checks, so joining and confirmation on the same day
                // is accepted.
                if (dob > doj)
                {
                    importDataTable.Rows[i]["result"] = "Date of joining cannot be earlier than date of birth";
                    continue;
                }

                if (doc < doj)
                {
                    importDataTable.Rows[i]["result"] = "Date of confirmation cannot be earlier than date of joining";
                    continue;
                }

                // Mobile stays 0 when the cell is blank, and that 0 is what gets stored. Digits
                // with inner spaces or dashes fail long.TryParse.
                long mobile = 0;
                if (!string.IsNullOrWhiteSpace(importDataTable.Rows[i]["phonemobile"].ToString()))
                {
                    if (!long.TryParse(importDataTable.Rows[i]["phonemobile"].ToString(), out mobile))
                    {
                        importDataTable.Rows[i]["result"] = "Error: Invalid Mobile Number";
                        continue;
                    }
                }

                // The PIN codes are only checked to parse as int, and the values stored later are
                // the original cell texts.
                int PermanentPin;
                if (!string.IsNullOrWhiteSpace(importDataTable.Rows[i]["perpin"].ToString()))
                {
                    if (!int.TryParse(importDataTable.Rows[i]["perpin"].ToString(), out PermanentPin))
                    {
                        importDataTable.Rows[i]["result"] = "Error: Invalid Permanent Address PIN Code";
                        continue;
                    }
                }

                int PresentPin;
                if (!string.IsNullOrWhiteSpace(importDataTable.Rows[i]["prepin"].ToString()))
                {
                    if (!int.TryParse(importDataTable.Rows[i]["prepin"].ToString(), out PresentPin))
                    {
                        importDataTable.Rows[i]["result"] = "Error: Invalid Present Address PIN Code";
                        continue;
                    }
                }

                // The pan and bankifsc values are checked by length only, 10 and 11 characters,
                // and are stored as typed.
                if (!string.IsNullOrWhiteSpace(importDataTable.Rows[i]["pan"].ToString()))
                {
                    if (importDataTable.Rows[i]["pan"].ToString().Length != 10)
                    {
                        importDataTable.Rows[i]["result"] = "Error: Invalid PAN Number";
                        continue;
                    }
                }

                if (!string.IsNullOrWhiteSpace(importDataTable.Rows[i]["bankifsc"].ToString()))
                {
                    if (importDataTable.Rows[i]["bankifsc"].ToString().Length != 11)
                    {
                        importDataTable.Rows[i]["result"] = "Error: Invalid Bank IFSC Code";
                        continue;
                    }
                }

                // Stays null when the dom cell is blank, and is stored only when ismarried is
                // exactly M.
                DateTime? doMarriage = null;

                if (!string.IsNullOrWhiteSpace(importDataTable.Rows[i]["dom"].ToString()))
                {
                    DateTime dm;
                    if (!DateTime.TryParse(importDataTable.Rows[i]["dom"].ToString(), out dm))
                    {
                        importDataTable.Rows[i]["result"] = "Error: Invalid date of marriage";
                        continue;
                    }
                    else
                    {
                        doMarriage = dm;
                    }
                }

                // Each row gets its own short-lived context for this lookup, separate from the one
                // used for the insert.
                using (AppDbContext db = new AppDbContext())
                {

                    //check employee already exists
                    System.Linq.Expressions.Expression<Func<Employee, bool>> filter = null;
                    // Copying the cell texts into plain properties keeps DataRow calls out of the
                    // expression that the query provider has to translate.
                    var rowData = new
                    {
                        fname = importDataTable.Rows[i]["fname"].ToString(),
                        lname = importDataTable.Rows[i]["lname"].ToString(),
                        dob = dob

                    };
                    // The match is case-insensitive on first and last name and exact on date of
                    // birth, time part included. The middle name plays no part, so two people who
                    // differ only in middle name count as the same.
                    filter = (a => a.FirstName.ToLower() == rowData.fname.ToLower() && a.LastName.ToLower() == rowData.lname.ToLower() && a.DateOfBirth == rowData.dob);

                    Employee exists = db.Employees.Where(filter).FirstOrDefault();

                    if (exists != null)
                    {
                        // The logged row number is the zero-based table index, so the first data
                        // row, the fourth row of the sheet, is Row #: 0.
                        results.Add("Row #: " + i.ToString() + " Employee record already exist");
                        importDataTable.Rows[i]["result"] = "Error: Employee already exist";
                        continue;
                    }
                }

                // A check-only run ends its row here with OK. In a save run this text is
                // overwritten by the success or error text below.
                importDataTable.Rows[i]["result"] = "OK: Ready to import";

                if (!SaveRecords)
                    continue;

                results = new List<string>();
                try
                {
                    using (AppDbContext db = new AppDbContext())
                    {
                        // EmployeeCode starts as 0 because the real code comes from the
                        // database-generated Id, which exists only after the first SaveChanges.
                        // Optional text fields are cut to fixed lengths from 5 to 200 characters
                        // instead of being rejected, so a 130-character address line keeps its
                        // first 100. DisplayName joins the names with single spaces and leaves out
                        // a blank middle name, so Anna, blank and Lee give Anna Lee.
                        Employee model = new Employee
                        {
                            EmployeeCode = "0",
                            IsActive = true,
                            FirstName = importDataTable.Rows[i]["fname"].ToString(),
                            MiddleName = importDataTable.Rows[i]["mname"].ToString().Length > 100 ? importDataTable.Rows[i]["mname"].ToString().Substring(0, 100) : importDataTable.Rows[i]["mname"].ToString(),
                            LastName = importDataTable.Rows[i]["lname"].ToString(),
                            DisplayName = importDataTable.Rows[i]["fname"].ToString() + " " + (!string.IsNullOrWhiteSpace(importDataTable.Rows[i]["mname"].ToString()) ? importDataTable.Rows[i]["mname"].ToString() + " " : "") + importDataTable.Rows[i]["lname"].ToString(),
                            Gender = gender.ToUpper(),
                            DateOfJoining = doj,
                            DateOfConfirmation = doc,
                            DateOfBirth = dob,
                            PhoneOffice = importDataTable.Rows[i]["phoneoffice"].ToString().Length > 20 ? importDataTable.Rows[i]["phoneoffice"].ToString().Substring(0, 20) : importDataTable.Rows[i]["phoneoffice"].ToString(),
                            PhoneMobile = mobile,
                            EmergencyContact = importDataTable.Rows[i]["emergency"].ToString().Length > 20 ? importDataTable.Rows[i]["emergency"].ToString().Substring(0, 20) : importDataTable.Rows[i]["emergency"].ToString(),
                            PhoneHome = importDataTable.Rows[i]["phonehome"].ToString().Length > 20 ? importDataTable.Rows[i]["phonehome"].ToString().Substring(0, 20) : importDataTable.Rows[i]["phonehome"].ToString(),
                            PermanentAddressLine1 = importDataTable.Rows[i]["peraddline1"].ToString().Length > 100 ? importDataTable.Rows[i]["peraddline1"].ToString().Substring(0, 100) : importDataTable.Rows[i]["peraddline1"].ToString(),
                            PermanentAddressLine2 = importDataTable.Rows[i]["peraddline2"].ToString().Length > 100 ? importDataTable.Rows[i]["peraddline2"].ToString().Substring(0, 100) : importDataTable.Rows[i]["peraddline2"].ToString(),
                            PermanentCity = importDataTable.Rows[i]["percity"].ToString().Length > 100 ? importDataTable.Rows[i]["percity"].ToString().Substring(0, 100) : importDataTable.Rows[i]["percity"].ToString(),
                            PermanentState = importDataTable.Rows[i]["perstate"].ToString().Length > 100 ? importDataTable.Rows[i]["perstate"].ToString().Substring(0, 100) : importDataTable.Rows[i]["perstate"].ToString(),
                            PermanentCountry = importDataTable.Rows[i]["percountry"].ToString().Length > 100 ? importDataTable.Rows[i]["percountry"].ToString().Substring(0, 100) : importDataTable.Rows[i]["percountry"].ToString(),
                            PermanentPin = importDataTable.Rows[i]["perpin"].ToString(),
                            PresentAddressLine1 = importDataTable.Rows[i]["preaddline1"].ToString().Length > 100 ? importDataTable.Rows[i]["preaddline1"].ToString().Substring(0, 100) : importDataTable.Rows[i]["preaddline1"].ToString(),
                            PresentAddressLine2 = importDataTable.Rows[i]["preaddline2"].ToString().Length > 100 ? importDataTable.Rows[i]["preaddline2"].ToString().Substring(0, 100) : importDataTable.Rows[i]["preaddline2"].ToString(),
                            PresentCity = importDataTable.Rows[i]["precity"].ToString().Length > 100 ? importDataTable.Rows[i]["precity"].ToString().Substring(0, 100) : importDataTable.Rows[i]["precity"].ToString(),
                            PresentState = importDataTable.Rows[i]["prestate"].ToString().Length > 100 ? importDataTable.Rows[i]["prestate"].ToString().Substring(0, 100) : importDataTable.Rows[i]["prestate"].ToString(),
                            PresentCountry = importDataTable.Rows[i]["precountry"].ToString().Length > 100 ? importDataTable.Rows[i]["precountry"].ToString().Substring(0, 100) : importDataTable.Rows[i]["precountry"].ToString(),
                            PresentPin = importDataTable.Rows[i]["prepin"].ToString(),
                            PassportNumber = importDataTable.Rows[i]["passport"].ToString().Length > 20 ? importDataTable.Rows[i]["passport"].ToString().Substring(0, 20) : importDataTable.Rows[i]["passport"].ToString(),
                            DlNumber = importDataTable.Rows[i]["dlno"].ToString().Length > 20 ? importDataTable.Rows[i]["dlno"].ToString().Substring(0, 20) : importDataTable.Rows[i]["dlno"].ToString(),
                            BloodGroup = importDataTable.Rows[i]["bloodgroup"].ToString().Length > 5 ? importDataTable.Rows[i]["bloodgroup"].ToString().Substring(0, 5) : importDataTable.Rows[i]["bloodgroup"].ToString(),
                            OfficeEmail = importDataTable.Rows[i]["officeemail"].ToString().Length > 100 ? importDataTable.Rows[i]["officeemail"].ToString().Substring(0, 100) : importDataTable.Rows[i]["officeemail"].ToString(),
                            PersonalEmail = importDataTable.Rows[i]["personalemail"].ToString().Length > 100 ? importDataTable.Rows[i]["personalemail"].ToString().Substring(0, 100) : importDataTable.Rows[i]["personalemail"].ToString(),
                            Comments = importDataTable.Rows[i]["comments"].ToString().Length > 200 ? importDataTable.Rows[i]["comments"].ToString().Substring(0, 200) : importDataTable.Rows[i]["comments"].ToString(),
                            BankName = importDataTable.Rows[i]["bankname"].ToString().Length > 50 ? importDataTable.Rows[i]["bankname"].ToString().Substring(0, 50) : importDataTable.Rows[i]["bankname"].ToString(),
                            BankIfsc = importDataTable.Rows[i]["bankifsc"].ToString(),
                            BankAccountNumber = importDataTable.Rows[i]["bankaccount"].ToString().Length > 20 ? importDataTable.Rows[i]["bankaccount"].ToString().Substring(0, 20) : importDataTable.Rows[i]["bankaccount"].ToString(),
                            Pan = importDataTable.Rows[i]["pan"].ToString(),
                            EsiNo = importDataTable.Rows[i]["esino"].ToString().Length > 20 ? importDataTable.Rows[i]["esino"].ToString().Substring(0, 20) : importDataTable.Rows[i]["esino"].ToString(),
                            Uan = importDataTable.Rows[i]["uan"].ToString().Length > 20 ? importDataTable.Rows[i]["uan"].ToString().Substring(0, 20) : importDataTable.Rows[i]["uan"].ToString(),
                            IsMarried = importDataTable.Rows[i]["ismarried"].ToString() == "M" ? true : false,
                            DateOfMarriage = importDataTable.Rows[i]["ismarried"].ToString() == "M" ? doMarriage : null,
                            NoticePeriodDays = 0

                        };

                        // The first save inserts the row so that the database assigns its Id.
                        db.Employees.Add(model);
                        db.SaveChanges();

                        model.EmployeeCode = DbFunctions.GetEmployeeCode(model.Id);

                        // Marking the entity Modified makes the second SaveChanges send an update
                        // carrying the new EmployeeCode.
                        db.Entry(model).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();

                        importDataTable.Rows[i]["result"] = "Successfully imported";
                    }
                }
                catch (Exception ex)
                {
                    // A failed insert is recorded on its own row, and the loop goes on with the
                    // next row.
                    importDataTable.Rows[i]["result"] = "Error: " + ex.Message;
                }

                // Controls belong to the UI thread, so progress is set through Dispatcher.Invoke,
                // which waits for the update. The index is taken before the current row is
                // counted, so 4 rows show 0, 25, 50 and 75 percent. Rows that end with continue
                // skip this update, and that includes every row in a check-only run.
                this.Dispatcher.Invoke(() =>
                {
                    var progress = ((decimal)i / importDataTable.Rows.Count);
                    int result = (int)(progress * 100);
                    prog1.Value = result;
                    lblprog.Content = result.ToString() + "%";
                });
            }

            // Called once after the loop, and only in a save run, however many rows were inserted.
            if (SaveRecords)
                DbFunctions.SetActiveWorkProfiles(EnVar.ActivePeriodId);
            // The bar returns to 0 and Ready once the loop ends, in both modes.
            this.Dispatcher.Invoke(() =>
            {
                prog1.Value = 0;
                lblprog.Content = "Ready";
            });
        }
         
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clear removes the rows but keeps the columns, result included, and the table stays
            // non-null, so check and save then stop at their empty-table guard.
            dataGrid.ItemsSource = null;
            if (importDataTable != null)
                importDataTable.Clear();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the import view by clearing every child of the main window's panelMainArea.
            MainWindow mw = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            mw.panelMainArea.Children.Clear();
        }
    }
}
