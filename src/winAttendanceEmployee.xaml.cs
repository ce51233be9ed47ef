/*
 * Lets a user view and edit one employee's daily attendance for the latest active period, stepping
 * through employees with Previous and Next. On load the window resolves the period and the
 * attendance-type ids for holiday, week-off and the configured default. It then moves to the first
 * employee and builds one grid row per working day. Rows come from saved capture records when
 * present, otherwise from holiday, week-off or default rules. Any combo change switches to edit
 * mode; Save replaces the employee's captures for the period on a background worker, and Cancel
 * reloads from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using lorvonex.Classes;
using MaterialDesignThemes.Wpf;
using System.ComponentModel;
using lorvonex.Models;
using System.Data.SqlTypes;
using System.Globalization;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAttendanceEmployee.xaml
    /// </summary>
    public partial class winAttendanceEmployee : UserControl
    {
        /// <summary>
        /// Id/name pair used as the item list for both attendance combo columns.
        /// </summary>
        private class IdNameDTO
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// One grid row per day: holiday and weekoff hold "Yes" or stay null, and att1id/att2id
        /// hold attendance type ids for the first and second half, with null meaning no mark.
        /// </summary>
        private class AttendanceDTO
        {
            public DateTime date { get; set; }
            public string datedisplay { get; set; }
            public string holiday { get; set; }
            public string weekoff { get; set; }
            public int? att1id { get; set; }
            public int? att2id { get; set; }
        }

        /// <summary>
        /// Window_Loaded passes this employee's Id to GetNextEmployee, so one set before load is
        /// replaced by the employee after it, and kept only when there is no next one.
        /// </summary>
        public Employee employee = null;

        Period period = null;
        /// <summary>
        /// Zero means the matching attendance type was not found; LoadAttendance checks for values
        /// above zero before using any of them.
        /// </summary>
        int HolidayId = 0, WeekOffId = 0, DefaultAttId = 0;
        /// <summary>
        /// Rebuilt by LoadAttendance; SaveChangesAsync writes the values these row objects hold
        /// when Save is clicked.
        /// </summary>
        List<AttendanceDTO> attData = new List<AttendanceDTO>();        
        /// <summary>
        /// Copy of the half-day checkbox taken on the UI thread, because the worker thread cannot
        /// read WPF controls.
        /// </summary>
        bool HalfDay = false;

        public winAttendanceEmployee()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    // When several periods are active, the one with the latest DateEnd wins.
                    period = _context.Periods.Where(a => a.IsActive == true).OrderByDescending(a => a.DateEnd).FirstOrDefault();

                    if (period == null)
                    {
                        // With period left null, the Previous/Next handlers and LoadAttendance all
                        // return without doing anything.
                        System.Windows.MessageBox.Show("No active period is set. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // The same list instance feeds both columns.
                    var attlist = _context.AttendanceTypes.Select(at => new IdNameDTO { id = at.Id, name = at.Name }).ToList();
                    colAtt1.ItemsSource = attlist;
                    colAtt2.ItemsSource = attlist;

                    var htype = _context.AttendanceTypes.Where(a => a.SysCode == "H").FirstOrDefault();
                    if (htype != null) HolidayId = htype.Id;

                    var wtype = _context.AttendanceTypes.Where(a => a.SysCode == "W").FirstOrDefault();
                    if (wtype != null) WeekOffId = wtype.Id;

                    // Only "P" and "A" map to a default type; any other value, or no settings row,
                    // leaves DefaultAttId at zero, so days with no capture and no rule get no
                    // mark.
                    var setting = _context.AttendanceSettings.FirstOrDefault();
                    if (setting != null)
                    {
                        if (setting.DefaultAttendance == "P")
                        {
                            var atype = _context.AttendanceTypes.Where(a => a.SysCode == "P").FirstOrDefault();
                            if (atype != null) DefaultAttId = atype.Id;
                        }
                        else if (setting.DefaultAttendance == "A")
                        {
                            var atype = _context.AttendanceTypes.Where(a => a.SysCode == "A").FirstOrDefault();
                            if (atype != null) DefaultAttId = atype.Id;
                        }

                    }

                    // Passing id 0 when no employee is set asks for the first employee. When one
                    // is found btnNext_Click already loads it; when none is found, LoadAttendance
                    // returns at its employee check.
                    btnNext_Click(null, null);
                    LoadAttendance();
                }
            }
            catch(Exception ex)
            {
                Logger.LogIt("error", "winAttendanceEmployee | Window_Loaded | " + ex.Message);
                System.Windows.MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LoadAttendance()
        {
            if (period == null) return;
            if (employee == null) return;

            attData = new List<AttendanceDTO>();

            try
            {
                using (AppDbContext _context = new AppDbContext())
                {                    
                    // Get the employee's work location
                    int LocationId = 0;
                    // Without an active work profile LocationId stays 0, and holidays and
                    // week-offs are then looked up for location 0.
                    var workProfile = _context.WorkProfiles.Where(a => a.IsActive == true && a.EmployeeId == employee.Id).FirstOrDefault();
                    if (workProfile != null) LocationId = workProfile.LocationId;

                    // Walks day by day up to and including DateEnd. For example, a period from the
                    // 1st to the 30th for someone who joined on the 10th and exited on the 20th
                    // yields 11 rows, the 10th through the 20th.
                    DateTime tmpDate = period.DateStart;
                    while(tmpDate <= period.DateEnd)
                    {
                        // Skip dates before joining date
                        if (tmpDate < employee.DateOfJoining) 
                        {
                            tmpDate = tmpDate.AddDays(1);
                            continue; 
                        }

                        // Stop at dates after exit date, if employee has exited
                        if (employee.DateOfExit != null && tmpDate > employee.DateOfExit) 
                        {
                            break; 
                        }

                        AttendanceDTO attendance = new AttendanceDTO();
                        attendance.date = tmpDate;
                        // Invariant culture keeps English day names and slash separators
                        // regardless of the machine's regional settings.
                        attendance.datedisplay = tmpDate.ToString("ddd, dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                                
                        // Check if it is a holiday for the employee
                        bool IsHoliday = _context.Holidays.Where(a => a.Date == tmpDate && a.LocationId == LocationId).Count() > 0 ? true : false;

                        var IsWeekOff = false;                        
                        // Only the first week-off row for the location counts, and each of its day
                        // flags marks that weekday as off.
                        var weekoff = _context.WeekOffs.Where(a => a.LocationId == LocationId).FirstOrDefault();
                        if (weekoff != null)
                        {
                            switch (tmpDate.DayOfWeek)
                            {
                                case DayOfWeek.Sunday:
                                    if (weekoff.Sun) IsWeekOff = true;
                                    break;
                                case DayOfWeek.Monday:
                                    if (weekoff.Mon) IsWeekOff = true;
                                    break;
                                case DayOfWeek.Tuesday:
                                    if (weekoff.Tue) IsWeekOff = true;
                                    break;
                                case DayOfWeek.Wednesday:
                                    if (weekoff.Wed) IsWeekOff = true;
                                    break;
                                case DayOfWeek.Thursday:
                                    if (weekoff.Thu) IsWeekOff = true;
                                    break;
                                case DayOfWeek.Friday:
                                    if (weekoff.Fri) IsWeekOff = true;
                                    break;
                                case DayOfWeek.Saturday:
                                    if (weekoff.Sat) IsWeekOff = true;
                                    break;
                            }
                        }
                        
                        if (IsHoliday) attendance.holiday = "Yes";
                        if (IsWeekOff) attendance.weekoff = "Yes";

                        // Get the Attandance Capture records
                        var attendanceCapture = _context.AttendanceCaptures.Where(a => a.Date == tmpDate && a.EmployeeId == employee.Id).FirstOrDefault();
                        // A saved capture takes precedence over holiday, week-off and default
                        // rules, so earlier user marks are shown as stored.
                        if (attendanceCapture != null)
                        {
                            attendance.att1id = attendanceCapture.AttendanceId1;
                            attendance.att2id = attendanceCapture.AttendanceId2;
                        }
                        else 
                        {
                            // The rules apply only when both the H and W types exist, and a
                            // week-off beats a holiday: a holiday on a Sunday with Sun set gets
                            // WeekOffId. If either type is missing, holidays and week-offs get the
                            // default like any other day.
                            if(HolidayId > 0 && WeekOffId > 0 && (IsHoliday || IsWeekOff))
                            {
                               if(IsWeekOff) { attendance.att1id = WeekOffId; }
                               else if(IsHoliday) { attendance.att1id = HolidayId; }
                            }
                            else
                            {
                                if (DefaultAttId > 0) { attendance.att1id = DefaultAttId; attendance.att2id = null; }
                            }
                        }

                        attData.Add(attendance);

                        tmpDate = tmpDate.AddDays(1);
                    }

                    // Clearing first makes the grid drop its old binding and show the new list.
                    gridData.ItemsSource = null;
                    gridData.ItemsSource = attData;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceEmployee | LoadAttendance | " + ex.Message);
                System.Windows.MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;

            // DbFunctions picks the neighbouring employee within the period dates; when there is
            // none, the current employee and grid stay as they are.
            Employee emp = DbFunctions.GetPreviousEmployee(employee != null ? employee.Id : 0, period.DateStart, period.DateEnd);
            if (emp != null)
            {
                employee = emp;
                lblEmployee.Content = employee.DisplayName + " (" + employee.EmployeeCode + ")";
                LoadAttendance();
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;

            Employee emp = DbFunctions.GetNextEmployee(employee != null ? employee.Id : 0, period.DateStart, period.DateEnd);
            if (emp != null)
            {
                employee = emp;
                lblEmployee.Content = employee.DisplayName + " (" + employee.EmployeeCode + ")";
                LoadAttendance();
            }
        }

        private void chkShowHalfDay_Click(object sender, RoutedEventArgs e)
        {
            if (chkShowHalfDay.IsChecked == true)
            {                
                // In half-day mode the first column holds the first half and the second column the
                // second half.
                colAtt1.Header = "First Half";                
                colAtt2.Visibility = Visibility.Visible;
            }
            else
            {                
                colAtt1.Header = "Attendance";
                colAtt2.Visibility = Visibility.Collapsed;
            }
        }

        private void Leave_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Any combo change locks navigation and exit until the user saves or cancels, so edits
            // are not left behind by moving to another employee.
            EnableDisableControls(false);
            lblMessage.Content = "Unsaved changes. Click 'Save' to save changes.";
        }

        /// <summary>
        /// Passing true restores browse mode and passing false enters edit mode; Save and Cancel
        /// are always set opposite to the other controls.
        /// </summary>
        private void EnableDisableControls(bool EnableDisable)
        {
            btnPrevious.IsEnabled = EnableDisable;
            btnNext.IsEnabled = EnableDisable;
            chkShowHalfDay.IsEnabled = EnableDisable;
            btnSave.IsEnabled = EnableDisable ? false : true;
            btnCancel.IsEnabled = EnableDisable ? false : true;
            btnExit.IsEnabled = EnableDisable;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Reloading rebuilds the rows from the database, discarding unsaved edits.
            EnableDisableControls(true);
            LoadAttendance();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            prog1.Visibility = Visibility.Visible;
            prog1.Value = 0;
            lblProgress.Content = "Removing old records...";

            this.HalfDay = chkShowHalfDay.IsChecked == true ? true : false;
            // Disabled here so a second click cannot start another worker while the first is
            // running.
            btnSave.IsEnabled = false;
            btnCancel.IsEnabled = false;

            // The worker is created on the UI thread, so RunWorkerCompleted is raised there and
            // FinishSave can touch controls directly.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += SaveChangesAsync;
            backgroundWorker.RunWorkerCompleted += FinishSave;
            backgroundWorker.RunWorkerAsync();
        }

        void SaveChangesAsync(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Remove existing attendance records; they stay if the new ones cannot all be saved
                using (AppDbContext _context = new AppDbContext())
                using (var transaction = _context.Database.BeginTransaction())
                {
                    // Deletes every capture for this employee in the period, including days before
                    // joining or after exit, which have no grid row.
                    _context.AttendanceCaptures.RemoveRange(_context.AttendanceCaptures.Where(a => a.Date >= period.DateStart && a.Date <= period.DateEnd && a.EmployeeId == employee.Id).ToList());
                    _context.SaveChanges();

                    // Save the values
                    int RecordNumber = 0;
                    // Rows with no first-half mark are not written, so after the delete those days
                    // have no capture and are rebuilt from the rules on the next load.
                    foreach (var att in attData.Where(a => a.att1id != null))
                    {
                        // When half-day is off, second-half choices are stored as null.
                        _context.AttendanceCaptures.Add(new AttendanceCapture()
                        {
                            Date = att.date,
                            EmployeeId = employee.Id,
                            AttendanceId1 = att.att1id.Value,
                            AttendanceId2 = this.HalfDay == false ? null : att.att2id,
                            PayFactor = 0,
                            IsDefault = false,
                            Comments = "User Marked"

                        });

                        // Saving each row separately lets progress advance per record, while all
                        // rows still share the one transaction.
                        _context.SaveChanges();

                        RecordNumber++;
                        this.Dispatcher.Invoke(() =>
                        {
                            // Divides by all rows, skipped ones included, using integer math. The
                            // 10th of 30 rows shows 33%, and the bar ends below 100% when any row
                            // was skipped.
                            int prog = (RecordNumber * 100)/attData.Count;
                            prog1.Value = prog;
                            lblProgress.Content = "Record " + RecordNumber.ToString() + " of " + attData.Count.ToString() + " processed (" + prog.ToString() + "%)";
                        });

                    }
                    // An exception in the delete or any insert jumps to the catch before this
                    // line, so Commit is reached only when every insert succeeded.
                    transaction.Commit();
                }
            }
            catch(Exception ex)
            {
                Logger.LogIt("error", "winAttendanceEmployee | SaveChangesAsync | " + ex.Message);
                System.Windows.MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs whether the save succeeded or failed, since SaveChangesAsync catches its own
        /// errors; it returns to browse mode but does not reload the grid.
        /// </summary>
        void FinishSave(object sender, RunWorkerCompletedEventArgs e)
        {
            lblMessage.Content = "";
            prog1.Visibility = Visibility.Collapsed;
            lblProgress.Content = "";

            EnableDisableControls(true);            
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // Clearing the main panel removes this control from the main window.
            mainWindow.panelMainArea.Children.Clear();
        }
    }
}
