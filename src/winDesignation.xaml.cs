/*
 * Manages designation records in a window. LoadData left-joins each designation to its grade and
 * binds the rows to the grid, and every change path reloads through it. Add and edit share
 * AddEdit, which fills a modal dialog, checks the returned name and grade, then inserts when the
 * id is 0 or updates the found row. Delete refuses designations referenced by work profiles and
 * asks for confirmation. Import reads the first sheet of an .xls or .xlsx file and adds each row
 * whose name is new and whose grade name matches an existing grade. The template link opens a copy
 * of a bundled workbook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using System.Data;

using lorvonex.Models;
using lorvonex.Classes;

using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winDesignation.xaml
    /// </summary>
    public partial class winDesignation : Window
    {
        public winDesignation()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void LoadData()
        {
            using (AppDbContext db = new AppDbContext())
            {
                // SelectMany over a DefaultIfEmpty grade query is a left outer join, so a
                // designation whose GradeId matches no grade still gives a row, with a null
                // gradename, instead of being dropped. ToList runs the query before the context is
                // disposed, so the grid holds plain objects. The edit and delete fields carry the
                // link text for the action columns.
                var r = db.Designations.SelectMany(d => db.Grades.Where(a => a.Id == d.GradeId).DefaultIfEmpty(), (d, g) => new GridItem()
                {
                    id = d.Id,
                    name = d.Name,
                    gradeid = d.GradeId,
                    gradename = g.Name,
                    edit="Edit",
                    delete="Delete"
                }).ToList();
                // bind data grid
                dataGrid.ItemsSource = r;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddEdit(null);
        }

        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            // The clicked Hyperlink's DataContext is the grid row's GridItem, which supplies the
            // id, name and grade for the dialog.
            GridItem rowData = ((Hyperlink)e.OriginalSource).DataContext as GridItem;
            AddEdit(rowData);
        }

        /// <summary>
        /// A null gridItem means add. Id 0 is the new-record marker that travels through the dialog
        /// and back to the insert branch below.
        /// </summary>
        private void AddEdit(GridItem gridItem)
        {
            winDesignationDialog mb = new winDesignationDialog
            {
                Owner = this
            };
            if (gridItem == null)
            {
                // we are adding a new record
                mb.TitleText = "Add Designation";
                mb.DesignationId = 0;
                mb.DesignationName = "";
                // GradeId 0 stands for no grade chosen, so an add left unchanged is rejected by
                // the grade check below.
                mb.GradeId = 0;
            }
            else
            {
                // we are editing a record
                mb.TitleText = "Edit Designation";
                mb.DesignationId = gridItem.id;
                mb.DesignationName = gridItem.name;
                mb.GradeId = gridItem.gradeid;
            }

            // display dialog box
            var result = mb.ShowDialog();

            // if user has not confirmed the action
            if (result != true)
                return;

            // if we get to this point meaning user has confirmed the action
            // retrieve user input from dialog box
            int DesignationId = mb.GetDesignationId();
            // The values are read back from the dialog rather than from gridItem, so whatever the
            // user changed is what gets saved.
            string DesignationName = mb.GetDesignationName();
            int GradeId = mb.GetGradeId();

            // validate input
            if (string.IsNullOrWhiteSpace(DesignationName))
            {
                MessageBox.Show("Please enter Designation name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Only a positive grade id counts as a selection; 0 or a negative value warns and
            // saves nothing.
            if (GradeId <= 0)
            {
                MessageBox.Show("Please select a Grade.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // save record to database
            using (AppDbContext db = new AppDbContext())
            {
                // 0 is the marker set for adds; any other id updates an existing row.
                if (DesignationId == 0)
                {
                    Designation n = new Designation
                        {
                            Name = DesignationName,
                            GradeId=GradeId
                        };
                    db.Designations.Add(n);
                    db.SaveChanges();
                }
                else
                {
                    Designation n = db.Designations.Find(DesignationId);
                    // The row may have been deleted since the grid was loaded; in that case the
                    // method warns and returns without reloading.
                    if (n == null)
                    {
                        MessageBox.Show("Designation not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    n.Name = DesignationName;
                    n.GradeId = GradeId;
                    // Setting the state to Modified makes SaveChanges write every column of the
                    // entity, not only the ones changed here.
                    db.Entry(n).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
                // reload and bind data grid
                LoadData();
            }
        }

        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            GridItem rowData = ((Hyperlink)e.OriginalSource).DataContext as GridItem;
            using (AppDbContext db = new AppDbContext())
            {
                // Find Designation record
                Designation n = db.Designations.Find(rowData.id);
                // A missing record warns and leaves the grid as it is.
                if (n == null)
                {
                    MessageBox.Show("Designation not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // check if Designation is used anywhere else in the system that is
                // if Designation is assigned to any employee work profile before deleting
                if (db.WorkProfiles.Where(a => a.DesignationId == rowData.id).Count() > 0)
                {
                    // The work-profile check runs before the confirmation, so the user is never
                    // asked to confirm a delete that cannot go ahead.
                    MessageBox.Show("Designation is in use and cannot be deleted. " +
                        "Remove this Designation from employee work profiles and try again.",
                        "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // confirm and delete
                MessageBoxResult mbResult = MessageBox.Show("Are you sure you want to delete this Item?",
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (mbResult == MessageBoxResult.No)
                    return;

                // Remove only marks the entity; the DELETE reaches the database at SaveChanges.
                db.Designations.Remove(n);
                db.SaveChanges();

                // reload and bind data grid
                LoadData();
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The template sits in the Resources folder under the application path.
            string filePath = Path.Combine(EnVar.AppPath, "Resources", "designationimport.xlsx");

            if (File.Exists(filePath))
            {
                //create a temporary file
                string tempExpPath = Path.Combine(EnVar.AppTempPath, "designationimport_" + Functions.RandomString(5) + ".xlsx");
                //copy the temporary file
                File.Copy(filePath, tempExpPath);

                // The shell opens the copy, not the bundled file, so edits and saves never touch
                // the template. The random five-character suffix gives each click a new name,
                // because File.Copy without overwrite throws when the target exists.
                Process.Start(new ProcessStartInfo(tempExpPath) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("Template not found. Please contact support.");
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            //bring up file picker dialog
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.DefaultExt = ".xls";
            // Both .xls and .xlsx files can be picked; the extension later decides which reader is
            // used.
            openDialog.Filter = "Microsoft Excel Files | *.xls;*.xlsx";
            openDialog.Title = "Import Designations";

            //// Show the Dialog. If user choose Cancel, leave
            if (openDialog.ShowDialog() == false) return;

            //// datatable to hold data extracted from spreadsheet
            System.Data.DataTable dataTable = new System.Data.DataTable();

            //// open spreadsheet file and try to extract data
            try
            {
                // The file is opened read-only with FileShare.Read, so a file another program
                // holds open for writing makes this throw, and the catch below reports it.
                using (var stream = new FileStream(openDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // clear datatable
                    if (dataTable != null)
                        dataTable.Clear();
                    dataTable = new System.Data.DataTable();

                    IWorkbook xlWorkbook;
                    string fileex = Path.GetExtension(openDialog.FileName);
                    // A case-insensitive .xls extension uses HSSF for the binary format. Any other
                    // extension goes to XSSF for the Office Open XML format.
                    if (string.Equals(fileex, ".xls", StringComparison.OrdinalIgnoreCase))
                    {
                        xlWorkbook = new HSSFWorkbook(stream);
                    }
                    else
                    {
                        xlWorkbook = new XSSFWorkbook(stream);
                    }

                    // Only the first worksheet is read.
                    ISheet xlWorksheet = xlWorkbook.GetSheetAt(0);

                    // get column headers
                    IRow headerRow = xlWorksheet.GetRow(0);

                    // Each cell of sheet row 0 becomes a DataTable column named by its text.
                    // Duplicate header text makes Columns.Add throw, which is caught as an
                    // unreadable file.
                    foreach (ICell headerCell in headerRow)
                    {
                        dataTable.Columns.Add(headerCell.ToString());
                    }

                    // get rows
                    int rowNumber = 0;
                    foreach (IRow row in xlWorksheet)
                    {
                        rowNumber++;
                        if (rowNumber <= 3) continue; // start at the fourth row
                        // copy cells to list
                        var cellList = new List<ICell>();
                        for (int i = 0; i < dataTable.Columns.Count; i++)
                        {
                            // CREATE_NULL_AS_BLANK fills gaps with blank cells, so each row gives
                            // exactly one value per header column. Missing cells become empty
                            // strings, and cells beyond the header width are ignored.
                            cellList.Add(row.GetCell(i, MissingCellPolicy.CREATE_NULL_AS_BLANK));
                        }

                        // list of string cell values
                        DataRowCollection dtRows = dataTable.Rows;
                        // The string array fills the columns in order, one value per column.
                        dtRows.Add(cellList.Select(c => c.ToString()).ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("The file could not be opened. \n" + ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //at least one rows (file headers) and two columns in the database and excel files respectively
            if (dataTable.Rows.Count < 2 || dataTable.Columns.Count < 2)
            {
                // The import needs at least two rows, because row 0 is skipped by the loop below.
                // It needs at least two columns, because the name and grade are read from columns
                // 0 and 1 by position.
                MessageBox.Show("No records were found to import or the file format is not valid.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // get records from datatable and save 
            try
            {
                int skipped = 0;
                int imported = 0;
                // The log gets one line per processed row and is shown only on request.
                List<string> importLog = new List<string>();
                // i = 1 the first rows in the datatable is the record for columns. it will be skipped while looping
                for (int i = 1; i < dataTable.Rows.Count; i++)
                {
                    // Each row uses a new context and its own SaveChanges, so every import is
                    // committed before the next row is checked. A name repeated later in the file
                    // is therefore caught by the existence check. A failure partway leaves earlier
                    // rows saved.
                    using (AppDbContext db = new AppDbContext())
                    {
                        //pick values from datatable row and columns
                        string _designation = dataTable.Rows[i][0].ToString();
                        // Columns are read by position, not by header name: column 0 is the
                        // designation and column 1 is the grade.
                        string _grade = dataTable.Rows[i][1].ToString();

                        // check if designation already exist
                        if (db.Designations.Where(a => a.Name.ToLower() == _designation.ToLower()).Count() > 0)
                        {
                            // Names are compared in lower case on both sides, so "manager" is
                            // skipped when "Manager" exists. The Row # in the log is the DataTable
                            // index i, so Row # 1 is the first record after the skipped sheet
                            // rows.
                            skipped += 1;
                            importLog.Add("Row # " + i.ToString() + ": Skipped. Record already exist.");
                            continue;
                        }

                        // check if grade exist and get Id
                        Grade gd = db.Grades.Where(a => a.Name.ToLower() == _grade.ToLower()).FirstOrDefault();
                        // The grade is matched by name without regard to case, and the first match
                        // supplies GradeId. An unmatched name skips the row.
                        if (gd == null)
                        {
                            skipped += 1;
                            importLog.Add("Row # " + i.ToString() + ": Skipped. Grade is not valid.");
                            continue;
                        }

                        // save record
                        db.Designations.Add(new Designation 
                            {
                                Name = _designation,
                                GradeId = gd.Id
                            });
                        // SaveChanges is called per row, which is what lets the duplicate check
                        // above see rows imported earlier from the same file.
                        db.SaveChanges();
                        importLog.Add("Row # " + i.ToString() + ": Imported successfully.");
                        imported += 1;
                    }
                }

                // display success msg
                MessageBoxResult mbResult = MessageBox.Show("Import results: " +
                    "\nRecords successfully imported: " + imported.ToString() +
                    "\nRecords skipped: " + skipped.ToString() + "\n\nDo you want to see import log?",
                    "Import Results", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // On Yes, the log is written to a new temporary text file and opened with the
                // shell's default handler; on No, nothing is written.
                if (mbResult == MessageBoxResult.Yes)
                {
                    //create a temporary import log file
                    string tempLogPath = Path.Combine(EnVar.AppTempPath, "desingation_import_" + Functions.RandomString(5) + ".txt");
                    //write imprt log to file
                    using (StreamWriter sw = new StreamWriter(tempLogPath))
                    {
                        foreach (string log in importLog)
                            sw.WriteLine(log);
                    }

                    Process.Start(new ProcessStartInfo(tempLogPath) { UseShellExecute = true });
                }

                // reload data
                LoadData();
            }
            catch (Exception ex)
            {
                // Database errors inside the loop land here; rows saved before the error stay, and
                // the grid is not reloaded.
                MessageBox.Show("A problem occurred while importing. Please try again.\n" + ex.Message,
                    "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // focus on main window then close
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            // First throws if no MainWindow is open, so closing through this button expects the
            // main window to exist.
            this.Close();
        }

        /// <summary>
        /// Class used in datagrid binding
        /// </summary>
        public class GridItem
        {
            /// <summary>
            /// gradeid feeds the edit dialog, while gradename is only displayed.
            /// </summary>
            public int id { get; set; }
            public string name { get; set; }
            public int gradeid { get; set; }
            public string gradename { get; set; }
            public string edit { get; set; }
            public string delete { get; set; }
        }
    }
}
