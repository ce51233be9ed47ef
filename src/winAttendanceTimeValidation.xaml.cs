/*
 * Shows one day of attendance punch slots for all employees, lets the user correct them and saves
 * an in-office flag per slot. The window picks the newest active period on load, and the user
 * steps through that period's days with the date picker or previous/next buttons. Load asks
 * DbFunctions to generate slots for the day, then FillGridAsync reads them into dataItems and
 * binds the grid. Deleting or inserting a punch through the grid links changes AttendancePunches,
 * regenerates that employee's slots and reloads the grid. Save writes only each row's InOffice
 * value back, on a worker thread, with progress shown through the Dispatcher.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using System.Threading.Tasks;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAttendanceTimeValidation.xaml
    /// </summary>
    public partial class winAttendanceTimeValidation : Window
    {
        /// <summary>
        /// One grid row per punch slot. Fields starting with an underscore hold the raw slot
        /// values, and timefrom, timeto and duration are display strings built from them after the
        /// query. insert and del carry the fixed link texts set in FillGridAsync.
        /// </summary>
        private class DataDTO
        {
            /// <summary>
            /// Primary key of the AttendancePunchSlot row, which SaveEntries uses to find the slot
            /// again.
            /// </summary>
            public int id { get; set; }
            public int empid { get; set; }
            public string empcode { get; set; }
            public string empname { get; set; }
            public DateTime _from { get; set; }
            public bool _frommanual { get; set; }
            public string timefrom { get; set; }
            public DateTime _to { get; set; }
            public bool _tomanual { get; set; }
            public string timeto { get; set; }
            public double _mins { get; set; }
            public string duration { get; set; }
            public bool inoffice { get; set; }
            public string insert { get; set; }
            public string del { get; set; }
        }
        /// <summary>
        /// Stays null when no active period exists, and every navigation and load handler returns
        /// early in that case.
        /// </summary>
        private Period period = null;
        private List<DataDTO> dataItems = new List<DataDTO>();
        /// <summary>
        /// Set only by btnLoad_Click to midnight of the chosen day, with dateEnd at 23:59:59 of the
        /// same day. FillGridAsync, the punch links and reset all use this range.
        /// </summary>
        private DateTime dateStart;
        private DateTime dateEnd;
        /// <summary>
        /// Set by the exit button so that a save still running on the worker thread stops before
        /// its next row.
        /// </summary>
        private bool CancelRequested = false;

        public winAttendanceTimeValidation()
        {
            InitializeComponent();
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        /// <summary>
        /// Refuses to work when EnVar.ActivePeriodId is 0. Otherwise it loads the active period
        /// with the latest DateStart and preselects today if it falls inside that period, else the
        /// period's first day.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (EnVar.ActivePeriodId == 0)
            {
                MessageBox.Show("No active period was found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtDate.IsEnabled = false;
            }
            else
            {
                try
                {
                    using (AppDbContext db = new AppDbContext())
                    {
                        period = db.Periods.Where(a => a.IsActive == true).OrderByDescending(a => a.DateStart).FirstOrDefault();
                        if (period == null)
                        {
                            MessageBox.Show("No active period was found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        txtDate.SelectedDate = period.DateStart;

                        DateTime today = DateTime.Today;
                        if (today >= period.DateStart && today <= period.DateEnd)
                        {
                            txtDate.SelectedDate = today;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogIt("error", "winAttendanceTimeValidation | Window_Loaded | " + ex.Message);
                    MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Any date change drops the loaded rows, so the user must press Load again, and the grid
        /// links can never act on rows from another day while dateStart still points elsewhere.
        /// </summary>
        private void txtDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            dataItems = new List<DataDTO>();
            gridData.ItemsSource = null;
        }

        /// <summary>
        /// Moves back one day but never before period.DateStart. Setting SelectedDate fires
        /// txtDate_SelectedDateChanged, which clears the grid.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            if (txtDate.SelectedDate == null) txtDate.SelectedDate = period.DateStart;

            DateTime sel = (DateTime)txtDate.SelectedDate;

            if (sel <= period.DateStart) return;
            sel = sel.AddDays(-1);
            txtDate.SelectedDate = sel;
        }

        /// <summary>
        /// Moves forward one day but never past period.DateEnd.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            if (txtDate.SelectedDate == null) txtDate.SelectedDate = period.DateStart;

            DateTime sel = (DateTime)txtDate.SelectedDate;

            if (sel >= period.DateEnd) return;
            sel = sel.AddDays(1);
            txtDate.SelectedDate = sel;
        }

        /// <summary>
        /// Slots are generated for the selected day before the grid is read, with 0 as the second
        /// argument, so the query sees the slots produced by that call.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            if (txtDate.SelectedDate == null) { MessageBox.Show("No data found to export", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            dateStart = (DateTime)txtDate.SelectedDate;
            dateEnd = dateStart.AddDays(1).AddSeconds(-1);

            gridData.ItemsSource = null;
            stackProgress.Visibility = Visibility.Visible;
            EnableDisableControls(false);
            Classes.DbFunctions.GenerateAttendancePunchSlots(dateStart, 0);
            FillGridAsync();
        }

        /// <summary>
        /// Splits minutes into whole hours and the remainder, e.g. 135 becomes "2 hrs 15 mins" and
        /// 45 becomes "0 hrs 45 mins". Fractional minutes keep their decimals in the minutes part.
        /// </summary>
        private string MinsToHours(double mins)
        {
            if (mins >= 60)
            {
                int hrs = (int)(mins / 60);
                mins = mins - (hrs * 60);
                return hrs.ToString() + " hrs " + mins.ToString() + " mins";
            }
            else
            {
                return "0 hrs " + mins.ToString() + " mins";
            }
        }

        /// <summary>
        /// Contains no await, so it runs to completion on the calling thread before returning.
        /// </summary>
        private async Task FillGridAsync()
        {
            dataItems = new List<DataDTO>();

            using (AppDbContext db = new AppDbContext())
            {
                // SelectMany with a filtered Employees set acts as an inner join, so a slot whose
                // EmployeeId has no employee row is left out. Only slots that start and end inside
                // the selected day are read, ordered by employee and then start time.
                dataItems = db.AttendancePunchSlots.Where(a => a.Start >= dateStart && a.End <= dateEnd)
                    .SelectMany(ps => db.Employees.Where(a => a.Id == ps.EmployeeId), (ps, emp) => new DataDTO
                    {
                        id = ps.Id,
                        empid = ps.EmployeeId,
                        empcode = emp.EmployeeCode,
                        empname = emp.DisplayName,
                        _from = ps.Start,
                        _frommanual = ps.StartManual,
                        _to = ps.End,
                        _tomanual = ps.EndManual,
                        _mins = ps.Minutes,
                        inoffice = ps.InOffice,
                        insert = "Insert",
                        del = "X"
                    }).OrderBy(a => a.empid).ThenBy(a => a._from).ToList();

                // These strings are built in memory after ToList because LINQ to Entities cannot
                // translate ToString formats or MinsToHours to SQL. A manually entered time gets a
                // trailing star, e.g. "09:05 *".
                dataItems.ForEach(a => a.timefrom = a._from.ToString("HH:mm") + (a._frommanual ? " *" : ""));
                dataItems.ForEach(a => a.timeto = a._to.ToString("HH:mm") + (a._tomanual ? " *" : ""));
                dataItems.ForEach(a => a.duration = MinsToHours(a._mins));

            }

            // Restores the progress panel and controls that btnLoad_Click disabled, and binds the
            // new list.
            Dispatcher.Invoke(() =>
            {
                prog1.Value = 0;
                lblProgress.Content = "Ready";
                stackProgress.Visibility = Visibility.Hidden;
                gridData.ItemsSource = dataItems;

                EnableDisableControls(true);
            });
        }

        /// <summary>
        /// Removes the punch recorded at the row's start time. All of that employee's slots that
        /// begin or end at that time are then removed, because one punch can close one slot and
        /// open the next. The slots are regenerated from the remaining punches.
        /// </summary>
        private void DelFromColumn_Click(object sender, RoutedEventArgs e)
        {
            DataDTO rowData = (((Hyperlink)e.OriginalSource).DataContext) as DataDTO;
            if (rowData == null) return;

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    AttendancePunch pun = db.AttendancePunches.Where(a => a.EmployeeId == rowData.empid && a.TimeStamp == rowData._from).FirstOrDefault();
                    if (pun != null)
                    {
                        // This SaveChanges commits the punch removal on its own, so it stays
                        // deleted even if the slot removal below fails.
                        db.AttendancePunches.Remove(pun);
                        db.SaveChanges();
                    }

                    db.AttendancePunchSlots.RemoveRange(db.AttendancePunchSlots.Where(a => a.EmployeeId == rowData.empid && (a.Start == rowData._from || a.End == rowData._from)).ToList());
                    db.SaveChanges();
                }
                // Regenerates for the loaded day only, passing this employee's id, and then
                // reloads every row.
                Classes.DbFunctions.GenerateAttendancePunchSlots(dateStart, rowData.empid);
                FillGridAsync();
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceTimeValidation | DelFromColumn_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same steps as DelFromColumn_Click, but keyed on the row's end time.
        /// </summary>
        private void DelToColumn_Click(object sender, RoutedEventArgs e)
        {
            DataDTO rowData = (((Hyperlink)e.OriginalSource).DataContext) as DataDTO;
            if (rowData == null) return;

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    AttendancePunch pun = db.AttendancePunches.Where(a => a.EmployeeId == rowData.empid && a.TimeStamp == rowData._to).FirstOrDefault();
                    if (pun != null)
                    {
                        db.AttendancePunches.Remove(pun);
                        db.SaveChanges();
                    }

                    db.AttendancePunchSlots.RemoveRange(db.AttendancePunchSlots.Where(a => a.EmployeeId == rowData.empid && (a.End == rowData._to || a.Start == rowData._to)).ToList());
                    db.SaveChanges();
                }
                Classes.DbFunctions.GenerateAttendancePunchSlots(dateStart, rowData.empid);
                FillGridAsync();
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceTimeValidation | DelToColumn_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Asks for a time of day and adds it as a manual punch on the loaded day, then regenerates
        /// that employee's slots.
        /// </summary>
        private void InsertColumn_Click(object sender, RoutedEventArgs e)
        {
            DataDTO rowData = (((Hyperlink)e.OriginalSource).DataContext) as DataDTO;
            if (rowData == null) return;

            winDialogTime win = new winDialogTime() { Owner = this };
            if (win.ShowDialog() == false) return;

            // Only the time part comes from the dialog. The date is always dateStart, so a punch
            // cannot land on another day from here.
            DateTime punch = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, win.selectedTime.Hour, win.selectedTime.Minute, win.selectedTime.Second);

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Refuses a second punch with the exact same employee and timestamp, down to
                    // the second.
                    if (db.AttendancePunches.Where(a => a.EmployeeId == rowData.empid && a.TimeStamp == punch).Count() > 0)
                    {
                        MessageBox.Show("A punch with same date/time already exist for this employee", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    db.AttendancePunches.Add(new AttendancePunch { EmployeeId = rowData.empid, TimeStamp = punch, Manual = true });
                    db.SaveChanges();
                }
                Classes.DbFunctions.GenerateAttendancePunchSlots(dateStart, rowData.empid);
                FillGridAsync();
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceTimeValidation | InsertColumn_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns right after the task is started. SaveEntries itself re-enables the controls
        /// through the Dispatcher when it finishes.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (dataItems == null || dataItems.Count == 0) return;

            stackProgress.Visibility = Visibility.Visible;
            prog1.Value = 0;
            lblProgress.Content = "Please wait while saving...";
            EnableDisableControls(false);

            await Task.Run(() => SaveEntries());
        }

        /// <summary>
        /// Each row is saved in its own context and SaveChanges call, so after a failure or cancel
        /// the rows before it stay saved. Only InOffice is written, and rows whose slot no longer
        /// exists are skipped.
        /// </summary>
        private void SaveEntries()
        {
            bool failed = false;
            try
            {
                int i = 0;
                foreach (DataDTO item in dataItems)
                {
                    // The flag is cleared once it is seen, so a later save is not stopped by an
                    // old request.
                    if (CancelRequested)
                    {
                        CancelRequested = false;
                        break;
                    }

                    using (AppDbContext db = new AppDbContext())
                    {
                        AttendancePunchSlot ps = db.AttendancePunchSlots.Where(a => a.Id == item.id).FirstOrDefault();
                        if (ps != null)
                        {
                            ps.InOffice = item.inoffice;
                            db.Entry(ps).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                    }


                    i++;
                    this.Dispatcher.Invoke(() =>
                    {
                        // Integer division happens before the value becomes a double, e.g. row 1
                        // of 3 gives 100 / 3 = 33. Dispatcher.Invoke blocks until this runs, so it
                        // reads the current i.
                        double progress = i * 100 / dataItems.Count;
                        progress = Math.Round(progress, 0);
                        prog1.Value = progress;
                        lblProgress.Content = progress.ToString() + "%";
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceTimeValidation | btnSave_Click | " + ex.Message);
                failed = true;
            }

            // Runs after both success and failure. The toast is shown only on success and the
            // error box only on failure.
            this.Dispatcher.Invoke(() =>
            {
                lblProgress.Content = "Ready";
                prog1.Value = 0;
                stackProgress.Visibility = Visibility.Hidden;
                if (!failed) ToastNotifications.Messages.SuccessExtensions.ShowSuccess(EnVar.toastNotifier, "Records successfully saved");
                EnableDisableControls(true);
                if (failed) MessageBox.Show("A problem occurred while saving. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }

        /// <summary>
        /// Covers the buttons used around load and save. The date picker and the reset button are
        /// not changed here.
        /// </summary>
        private void EnableDisableControls(bool enabled)
        {
            btnLoad.IsEnabled = enabled;
            btnPrevDate.IsEnabled = enabled;
            btnNextDate.IsEnabled = enabled;
            btnExport.IsEnabled = enabled;
            btnSave.IsEnabled = enabled;
        }

        /// <summary>
        /// Deletes only the day's slots, not the punches. The grid therefore reloads empty, and a
        /// later Load regenerates the slots from the punches.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (gridData.ItemsSource == null || gridData.Items.Count == 0) { MessageBox.Show("No data found to reset", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            MessageBoxResult result = MessageBox.Show("Are you sure you want to reset data for selected day?", "Confirm Action", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No) return;

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Uses the dateStart and dateEnd range from the last Load, which the
                    // date-change clearing keeps in step with the grid.
                    db.AttendancePunchSlots.RemoveRange(db.AttendancePunchSlots.Where(a => a.Start >= dateStart && a.End <= dateEnd).ToList());
                    db.SaveChanges();
                }

                FillGridAsync();
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceTimeValidation | btnReset_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            if (gridData.ItemsSource == null || gridData.Items.Count == 0) { MessageBox.Show("No data found to export", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            // Exports every DataDTO property, including raw fields and link texts, not only the
            // visible grid columns.
            System.Data.DataTable tbl = Functions.ConvertToDataTable<DataDTO>(dataItems);

            // Five random characters are added so that repeated exports of the same day get
            // different file names.
            string file = ExportExcel.FromTable(tbl, "Attendance_Records_" + ((DateTime)txtDate.SelectedDate).ToString("yyyyMMdd") + "_" + Functions.RandomString(5));
            if (!string.IsNullOrWhiteSpace(file))
            {
                // UseShellExecute opens the file with whatever program the shell associates with
                // it.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Stops a running SaveEntries loop at its next row. Rows already saved stay saved.
            CancelRequested = true;
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            Close();
        }
    }
}
