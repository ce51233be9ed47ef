/*
 * Shows one day's attendance for the active period's employees at a chosen location, with an
 * optional department filter, and lets the user change each employee's attendance type in a grid
 * and save it. Window_Loaded picks the period, fills the location, department and attendance-type
 * lists, and resolves the holiday, week-off and default type ids before calling LoadAttendance.
 * The navigation buttons move the shared Date field within the period and reload. The combo boxes
 * reload only after the Loading flag is cleared. Editing a cell locks navigation until Save or
 * Cancel; Save runs on a BackgroundWorker that replaces each employee's capture for Date, and
 * FinishSave unlocks the controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Models;
using System.ComponentModel;
using lorvonex.Classes;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAttendanceDaily.xaml
    /// </summary>
    public partial class winAttendanceDaily : UserControl
    {
        /// <summary>
        /// Stays true until Window_Loaded has filled the combo boxes, so selection changes raised
        /// during setup do not reload with half-filled lists; if no active period is found it is
        /// never cleared.
        /// </summary>
        bool Loading = true;
        /// <summary>
        /// The day being shown and saved; the navigation buttons keep it between the period's start
        /// and end dates.
        /// </summary>
        DateTime Date = DateTime.Today;

        Period period = null;
        /// <summary>
        /// These ids stay 0 when the matching attendance type or setting is not found, and
        /// LoadAttendance treats 0 as "not available" through its &gt; 0 checks.
        /// </summary>
        int HolidayId = 0;
        int WeekOffId = 0;
        int DefaultAttId = 0;

        /// <summary>
        /// Rows bound to the grid. The list is rebuilt on every load, grid edits write into these
        /// objects, and the save worker reads them back.
        /// </summary>
        List<AttendanceDTO> attData = new List<AttendanceDTO>();

        /// <summary>
        /// Copied from the checkbox on the UI thread in btnSave_Click, because the background
        /// worker cannot read the control.
        /// </summary>
        bool HalfDay = false;

        public winAttendanceDaily()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    // When several periods are active, the one with the latest end date is used.
                    period = db.Periods.Where(a => a.IsActive == true).OrderByDescending(a => a.DateEnd).FirstOrDefault();
                    if (period == null)
                    {
                        MessageBox.Show("No active period is set. Please set an active period and try again.", "Warning",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // An already-ended period opens on its last day, otherwise on its first. For
                    // example, for a 1–31 Jan period, today 15 Feb gives 31 Jan and today 10 Jan
                    // gives 1 Jan.
                    if (period.DateEnd < DateTime.Today)
                        Date = period.DateEnd;
                    else
                        Date = period.DateStart;
                    UpdateDate();

                    foreach (var l in db.Locations)
                    {
                        cmbLocation.Items.Add(new IdNameDTO { id = l.Id, name = l.Name });
                    }
                    if (cmbLocation.Items.Count > 0) cmbLocation.SelectedIndex = 0;

                    // The id 0 entry means "no department filter" in LoadAttendance.
                    cmbDepartment.Items.Add(new IdNameDTO { id = 0, name = "All Departments" });
                    foreach (var d in db.Departments)
                    {
                        cmbDepartment.Items.Add(new IdNameDTO { id = d.Id, name = d.Name });
                    }
                    cmbDepartment.SelectedIndex = 0;

                    // Both columns share one list of attendance types, so the first and second
                    // half offer the same choices.
                    var data = db.AttendanceTypes.Select(at => new IdNameDTO { id = at.Id, name = at.Name }).ToList();
                    colAtt1.ItemsSource = data;
                    colAtt2.ItemsSource = data;

                    var holiday = db.AttendanceTypes.Where(a => a.SysCode == "H").FirstOrDefault();
                    if (holiday != null) HolidayId = holiday.Id;

                    var weekoff = db.AttendanceTypes.Where(a => a.SysCode == "W").FirstOrDefault();
                    if (weekoff != null) WeekOffId = weekoff.Id;

                    // Only the codes "P" and "A" set a default; any other value leaves
                    // DefaultAttId at 0, so rows without a saved capture start blank.
                    var setting = db.AttendanceSettings.FirstOrDefault();
                    if (setting != null)
                    {
                        if (setting.DefaultAttendance == "P")
                        {
                            var def = db.AttendanceTypes.Where(a => a.SysCode == "P").FirstOrDefault();
                            if (def != null) DefaultAttId = def.Id;
                        }
                        else if (setting.DefaultAttendance == "A")
                        {
                            var def = db.AttendanceTypes.Where(a => a.SysCode == "A").FirstOrDefault();
                            if (def != null) DefaultAttId = def.Id;
                        }
                    }

                    // Cleared before the first load so later combo changes trigger reloads.
                    Loading = false;

                    LoadAttendance();
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceDaily | Window_Loaded | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void UpdateDate()
        {
            lblDate.Content = Date.ToString("dd-MMM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            lblDayOfWeek.Content = Date.DayOfWeek;
        }

        void LoadAttendance()
        {
            // The grid is emptied first, so an early return or an exception leaves it empty rather
            // than showing another day's rows.
            attData = new List<AttendanceDTO>();
            gridData.ItemsSource = null;
            if (period == null) return;
            if (cmbLocation.SelectedItem == null) return;

            try
            {
                int LocationId = ((IdNameDTO)cmbLocation.SelectedItem).id;
                int DepartmentId = cmbDepartment.SelectedItem == null ? 0 : ((IdNameDTO)cmbDepartment.SelectedItem).id;

                using (var db = new AppDbContext())
                {
                    // Lists employees who are active, have an active work profile at the location
                    // (and department, unless 0), joined on or before Date, and have not exited
                    // before Date, ordered by employee code.
                    var employees = (from emp in db.Employees
                                     join wp in db.WorkProfiles on emp.Id equals wp.EmployeeId
                                     where emp.IsActive == true && wp.IsActive == true && wp.LocationId == LocationId
                                        && (DepartmentId == 0 || wp.DepartmentId == DepartmentId)
                                        && emp.DateOfJoining <= Date && (emp.DateOfExit == null || emp.DateOfExit >= Date)
                                     orderby emp.EmployeeCode
                                     select new { emp.Id, emp.EmployeeCode, emp.DisplayName }).ToList();

                    bool IsHoliday = db.Holidays.Where(a => a.Date == Date && a.LocationId == LocationId).Count() > 0;
                    bool IsWeekOff = DbFunctions.IsWeekOff(LocationId, Date);

                    var empIds = employees.Select(a => a.Id).ToList();
                    // Fetches all captures for the listed employees in one query instead of one
                    // query per row.
                    var captures = db.AttendanceCaptures.Where(a => a.Date == Date && empIds.Contains(a.EmployeeId)).ToList();

                    foreach (var emp in employees)
                    {
                        var att = new AttendanceDTO { empid = emp.Id, empcode = emp.EmployeeCode, name = emp.DisplayName };

                        var capture = captures.Where(a => a.EmployeeId == emp.Id).FirstOrDefault();
                        // Precedence is: saved capture, then holiday, then week-off, then default.
                        // For example, an unsaved holiday with HolidayId 5 gets att1id 5 even if
                        // the day is also a week-off.
                        if (capture != null)
                        {
                            att.att1id = capture.AttendanceId1;
                            att.att2id = capture.AttendanceId2;
                        }
                        else if (IsHoliday && HolidayId > 0)
                            att.att1id = HolidayId;
                        else if (IsWeekOff && WeekOffId > 0)
                            att.att1id = WeekOffId;
                        else if (DefaultAttId > 0)
                            att.att1id = DefaultAttId;

                        attData.Add(att);
                    }
                }

                gridData.ItemsSource = attData;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceDaily | LoadAttendance | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            if (period == null)
                return;
            Date = period.DateStart;
            UpdateDate();
            LoadAttendance();
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (period == null)
                return;
            // Navigation stops at the period start; since Date moves one day at a time from inside
            // the period, the equality check is enough.
            if (Date == period.DateStart)
                return;
            Date = Date.AddDays(-1);
            UpdateDate();
            LoadAttendance();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (period == null)
                return;
            // Same bound at the period end.
            if (Date == period.DateEnd)
                return;
            Date = Date.AddDays(1);
            UpdateDate();
            LoadAttendance();
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            if (period == null)
                return;
            Date = period.DateEnd;
            UpdateDate();
            LoadAttendance();
        }

        private void cmbLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Loading)
                return;
            LoadAttendance();
        }

        private void cmbDepartment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Loading)
                return;
            LoadAttendance();
        }

        /// <summary>
        /// Only the column header and visibility change; att2id values stay in the rows, and saving
        /// decides whether to keep them.
        /// </summary>
        private void chkShowHalfDay_Click(object sender, RoutedEventArgs e)
        {
            if (chkShowHalfDay.IsChecked == true)
            {
                colAtt1.Header = "First Half";
                colAtt2.Visibility = Visibility.Visible;
            }
            else
            {
                colAtt1.Header = "Attendance";
                colAtt2.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Any attendance change in the grid locks navigation and filters, so the pending edits
        /// cannot be lost by reloading a different day or filter.
        /// </summary>
        private void Leave_Changed(object sender, SelectionChangedEventArgs e)
        {
            EnableDisableControls(false);
            lblMessage.Content = "Unsaved changes. Click 'Save' to save changes.";
        }

        /// <summary>
        /// true enables navigation, filters and Exit and disables Save/Cancel; false does the
        /// reverse.
        /// </summary>
        void EnableDisableControls(bool EnableDisable)
        {
            btnFirst.IsEnabled = EnableDisable;
            btnPrevious.IsEnabled = EnableDisable;
            btnNext.IsEnabled = EnableDisable;
            btnLast.IsEnabled = EnableDisable;
            cmbLocation.IsEnabled = EnableDisable;
            cmbDepartment.IsEnabled = EnableDisable;
            chkShowHalfDay.IsEnabled = EnableDisable;
            btnSave.IsEnabled = !EnableDisable;
            btnCancel.IsEnabled = !EnableDisable;
            btnExit.IsEnabled = EnableDisable;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Discards unsaved edits by reloading the rows from the database.
            EnableDisableControls(true);
            LoadAttendance();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Progress is shown and Save/Cancel are disabled before the worker starts, so the save
            // cannot be started twice.
            prog1.Visibility = Visibility.Visible;
            prog1.Value = 0;
            lblProgress.Content = "Removing old records...";

            HalfDay = (chkShowHalfDay.IsChecked == true);
            btnSave.IsEnabled = false;
            btnCancel.IsEnabled = false;

            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += new DoWorkEventHandler(SaveChangesAsync);
            bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FinishSave);
            bg.RunWorkerAsync();
        }

        private void SaveChangesAsync(object sender, DoWorkEventArgs e)
        {
            try
            {
                Int32 RecordNumber = 0;

                // Rows with no first-half type are skipped, so any existing capture for those
                // employees is left as it is.
                foreach (var att in attData.Where(a => a.att1id.HasValue))
                {
                    // Each employee gets its own context and transaction: existing rows for that
                    // employee and date are deleted, then one new row is inserted. If an exception
                    // occurs, the loop ends, earlier employees stay committed, and the failing
                    // one's uncommitted transaction is disposed.
                    using (var db = new AppDbContext())
                    using (var transaction = db.Database.BeginTransaction())
                    {
                        db.AttendanceCaptures.RemoveRange(
                            db.AttendanceCaptures.Where(a => a.Date == Date && a.EmployeeId == att.empid).ToList());
                        db.SaveChanges();

                        db.AttendanceCaptures.Add(new AttendanceCapture
                        {
                            Date = Date,
                            EmployeeId = att.empid,
                            AttendanceId1 = att.att1id.Value,
                            AttendanceId2 = HalfDay ? att.att2id : null,
                            PayFactor = 0.0m,
                            IsDefault = false,
                            Comments = "User Marked"
                        });
                        db.SaveChanges();
                        transaction.Commit();
                    }
                    RecordNumber += 1;

                    // Progress controls belong to the UI thread, so updates are marshalled through
                    // Dispatcher.Invoke. The percentage uses integer division; for example, the
                    // 3rd of 8 rows gives 300 / 8 = 37.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Int32 perct = (RecordNumber * 100) / attData.Count;
                        prog1.Value = perct;
                        lblProgress.Content = "Record " + RecordNumber.ToString() + " of " + attData.Count.ToString() + " processed (" + perct.ToString() + "%)";
                    }));
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceDaily | SaveChangesAsync | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends, whether or not it failed. It clears the
        /// progress display and returns the controls to the browsing state.
        /// </summary>
        private void FinishSave(object sender, RunWorkerCompletedEventArgs e)
        {
            lblMessage.Content = "";
            prog1.Visibility = Visibility.Hidden;
            lblProgress.Content = "";
            EnableDisableControls(true);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Leaving clears the main window's content panel, which removes this control from
            // view.
            MainWindow mv = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            mv.panelMainArea.Children.Clear();
        }

        /// <summary>
        /// Id/name pair used as items in the combo boxes and the attendance columns.
        /// </summary>
        private class IdNameDTO
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// One grid row per employee; att1id holds the whole-day or first-half type, and att2id
        /// holds the second-half type.
        /// </summary>
        private class AttendanceDTO
        {
            public int empid { get; set; }
            public string empcode { get; set; }
            public string name { get; set; }
            public int? att1id { get; set; }
            public int? att2id { get; set; }
            public List<IdNameDTO> atttypes { get; set; }
        }
    }
}
