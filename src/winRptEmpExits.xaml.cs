/*
 * Shows employees whose exit date falls inside a chosen payroll period, and exports that list to a
 * spreadsheet. On load, the window looks up the active period by id and stores it in a field that
 * every button reads. The previous and next buttons replace that period and empty the grid and its
 * backing list, so a reload is needed before anything can be exported. Loading queries the
 * employees, converts their dates and exit reasons to display strings, and binds the grid. Export
 * reads the same list, drops the raw columns and opens the file it writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using lorvonex.Models;
using lorvonex.Classes;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winRptEmpExits.xaml
    /// </summary>
    public partial class winRptEmpExits : Window
    {
        public winRptEmpExits()
        {
            InitializeComponent();
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Period whose date range drives the query; it stays null when no active period was found,
        /// and each handler then does nothing or warns.
        /// </summary>
        Period period;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The label takes the stored active period name before the database lookup, so it
            // still shows that name even when the lookup fails.
            lblperiod.Content = EnVar.ActivePeriodName;

            try
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(EnVar.ActivePeriodId);
                    // Returning here leaves period null, which disables period navigation and
                    // loading.
                    if (period == null)
                    {
                        MessageBox.Show("No active period was found!", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptEmpExits | Window_Loaded | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnPreviousPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            // A result of 0 is treated as "no earlier period" and leaves the current period in
            // place.
            int PrevPeriodID = DbFunctions.GetPreviousPeriod(period.Id);
            if (PrevPeriodID != 0)
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(PrevPeriodID);
                    if (period != null)
                    {
                        lblperiod.Content = period.Name;
                        // Clearing the list as well as the grid empties dataItems, so Export warns
                        // instead of writing rows that belong to the period just left.
                        gridData.ItemsSource = null;
                        dataItems.Clear();
                    }
                }
            }
        }

        private void btnNextPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            int NextPeriodID = DbFunctions.GetNextPeriod(period.Id);
            if (NextPeriodID != 0)
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(NextPeriodID);
                    if (period != null)
                    {
                        lblperiod.Content = period.Name;
                        gridData.ItemsSource = null;
                        dataItems.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Backing list shared by the grid and Export; it is replaced on each load and cleared on
        /// each period change.
        /// </summary>
        List<DataDTO> dataItems = new List<DataDTO>();

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (period == null)
            {
                MessageBox.Show("No active period was found! Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            using (var db = new AppDbContext())
            {
                // Both bounds are inclusive, so an exit on DateStart or DateEnd is counted; the
                // string fields start empty and are filled after ToList.
                dataItems = db.Employees.Where(x => x.DateOfExit >= period.DateStart && x.DateOfExit <= period.DateEnd)
                    .Select(emp => new DataDTO
                    {
                        id = emp.Id,
                        empcode = emp.EmployeeCode,
                        name = emp.DisplayName,
                        _doj = emp.DateOfJoining,
                        _doe = emp.DateOfExit,
                        _roe = emp.ReasonOfExit,
                        doj = "",
                        doe = "",
                        roe = ""
                    }).ToList();
                // Formatting runs on the loaded objects, not in the query, and uses the invariant
                // culture so dates read as dd/MM/yyyy whatever the machine locale, e.g. 5 March
                // 2024 becomes 05/03/2024.
                dataItems.ForEach(a => a.doj = a._doj.ToString("dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                dataItems.ForEach(a => a.doe = a._doe != null ? a._doe.Value.ToString("dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo) : "-");
                // A null reason shows "-"; otherwise the short index is turned into a display name
                // by EmployeeExit.
                dataItems.ForEach(a => a.roe = a._roe != null ? EmployeeExit.GetNameByIndex(a._roe.Value) : "-");
                gridData.ItemsSource = dataItems;
            }
        }

        /// <summary>
        /// Row model holding raw values in the underscore fields and grid-ready strings in their
        /// plain-named twins.
        /// </summary>
        public class DataDTO
        {
            public int id { get; set; }
            public string empcode { get; set; }
            public string name { get; set; }
            public DateTime _doj { get; set; }
            public string doj { get; set; }
            public DateTime? _doe { get; set; }
            public string doe { get; set; }
            public short? _roe { get; set; }
            public string roe { get; set; }
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            if (dataItems.Count == 0)
            {
                MessageBox.Show("No data to export", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dt = Functions.ConvertToDataTable(dataItems);
            // Only the id and raw underscore columns are dropped, leaving the five display-string
            // columns in the sheet.
            dt.Columns.Remove("id");
            dt.Columns.Remove("_doj");
            dt.Columns.Remove("_doe");
            dt.Columns.Remove("_roe");
            // Renaming by position assumes the remaining columns come in the order empcode, name,
            // doj, doe, roe; adding or reordering DTO properties shifts these headers.
            dt.Columns[0].ColumnName = "Employee Code";
            dt.Columns[1].ColumnName = "Employee Name";
            dt.Columns[2].ColumnName = "Date of Joining";
            dt.Columns[3].ColumnName = "Date of Exit";
            dt.Columns[4].ColumnName = "Reason of Exit";

            // The random five-character suffix keeps repeated exports of one period from sharing a
            // file name; an empty path means the export failed.
            string FilePath = ExportExcel.FromTable(dt, "Employee_Exit_Report_" + period.Name + "_" + Functions.RandomString(5));
            if (!string.IsNullOrEmpty(FilePath))
            {
                // UseShellExecute opens the file with whatever program the system associates with
                // it.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(FilePath) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("Could not export. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the main window before this one closes.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
