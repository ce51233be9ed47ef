/*
 * Lets the user pick a location and edit which weekdays are its week-offs, then optionally rewrite
 * attendance for the active period to match. Loading fills the location combo, and each selection
 * change reloads that location's seven day flags. Saving first stores the flags in their own
 * context and commits them. Only after that, if the overwrite box is ticked, does it walk every
 * date in the active period and rewrite attendance on each week-off day. The seven checkboxes are
 * shared state: load writes them, and save reads them both for the stored row and for the day
 * test.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    public partial class winWeekOffs : Window
    {
        public winWeekOffs()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    // Each item is an anonymous object with id and name, built while the context
                    // is open and materialised with ToList before it is disposed.
                    cmblocation.ItemsSource = db.Locations.Select(l => new { id = l.Id, name = l.Name }).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winWeekOffs | Window_Loaded | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Runs after the try/catch, so focus moves to the combo even when loading locations
            // fails.
            cmblocation.Focus();
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts dragging, since DragMove is meant for the left mouse
            // button.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void LoadWeekOff()
        {
            // Every box is cleared first, so a location with no stored row, or a failed query,
            // shows all seven days unchecked instead of the previous location's days.
            chkMon.IsChecked = false;
            chkTue.IsChecked = false;
            chkWed.IsChecked = false;
            chkThu.IsChecked = false;
            chkFri.IsChecked = false;
            chkSat.IsChecked = false;
            chkSun.IsChecked = false;

            try
            {
                using (var x = new AppDbContext())
                {
                    int LocationId = Convert.ToInt32(cmblocation.SelectedValue);
                    // Only the first matching row is read; one row per location is expected.
                    var obj = x.WeekOffs.Where(a => a.LocationId == LocationId).FirstOrDefault();
                    if (obj != null)
                    {
                        chkMon.IsChecked = obj.Mon;
                        chkTue.IsChecked = obj.Tue;
                        chkWed.IsChecked = obj.Wed;
                        chkThu.IsChecked = obj.Thu;
                        chkFri.IsChecked = obj.Fri;
                        chkSat.IsChecked = obj.Sat;
                        chkSun.IsChecked = obj.Sun;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winWeekOffs | LoadWeekOff | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Cmblocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadWeekOff();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // A negative index means nothing is selected, so saving stops before any database
            // work.
            if (cmblocation.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a location", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            int LocationId = Convert.ToInt16(cmblocation.SelectedValue);
            try
            {
                using (var x = new AppDbContext())
                {
                    var obj = x.WeekOffs.Where(a => a.LocationId == LocationId).FirstOrDefault();
                    // An existing row is updated in place; otherwise a new row is added, so saving
                    // also creates the location's first configuration.
                    if (obj != null)
                    {
                        obj.Mon = (bool)chkMon.IsChecked;
                        obj.Tue = (bool)chkTue.IsChecked;
                        obj.Wed = (bool)chkWed.IsChecked;
                        obj.Thu = (bool)chkThu.IsChecked;
                        obj.Fri = (bool)chkFri.IsChecked;
                        obj.Sat = (bool)chkSat.IsChecked;
                        obj.Sun = (bool)chkSun.IsChecked;

                        x.Entry(obj).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        x.WeekOffs.Add(new WeekOff
                        {
                            LocationId = LocationId,
                            Mon = (bool)chkMon.IsChecked,
                            Tue = (bool)chkTue.IsChecked,
                            Wed = (bool)chkWed.IsChecked,
                            Thu = (bool)chkThu.IsChecked,
                            Fri = (bool)chkFri.IsChecked,
                            Sat = (bool)chkSat.IsChecked,
                            Sun = (bool)chkSun.IsChecked
                        });
                    }
                    // This commit runs before the overwrite block, so the flags stay saved even if
                    // the attendance rewrite later throws.
                    x.SaveChanges();
                }

                if (chkOverwrite.IsChecked == true)
                {
                    using (AppDbContext db = new AppDbContext())
                    {
                        //check active period/from
                        
                        var period = db.Periods.Where(a=>a.Id == EnVar.ActivePeriodId).FirstOrDefault();
                        // If there is no active period, or no attendance type with SysCode "W",
                        // the overwrite does nothing, yet the success message still shows.
                        if(period != null)
                        {
                            //get attendance type
                            int atid = 0;
                            var att = db.AttendanceTypes.Where(a => a.SysCode == "W").FirstOrDefault();
                            if (att != null)
                            {
                                atid = att.Id;
                                //update attendance status
                                DateTime StartDate = period.DateStart;
                                // Both dates are inclusive and both branches advance StartDate by
                                // one day, so the loop always ends. For example, a period starting
                                // on a Monday with only Sat and Sun ticked passes over Monday to
                                // Friday and rewrites Saturday and Sunday.
                                while (StartDate <= period.DateEnd)
                                {
                                    // A date counts as working when its own weekday's box is
                                    // unticked, so only ticked days reach the rewrite branch.
                                    bool IsWorkingDay = false;
                                    if (StartDate.DayOfWeek == DayOfWeek.Sunday & chkSun.IsChecked == false)
                                        IsWorkingDay = true;
                                    if (StartDate.DayOfWeek == DayOfWeek.Monday & chkMon.IsChecked == false)
                                        IsWorkingDay = true;
                                    if (StartDate.DayOfWeek == DayOfWeek.Tuesday & chkTue.IsChecked == false)
                                        IsWorkingDay = true;
                                    if (StartDate.DayOfWeek == DayOfWeek.Wednesday & chkWed.IsChecked == false)
                                        IsWorkingDay = true;
                                    if (StartDate.DayOfWeek == DayOfWeek.Thursday & chkThu.IsChecked == false)
                                        IsWorkingDay = true;
                                    if (StartDate.DayOfWeek == DayOfWeek.Friday & chkFri.IsChecked == false)
                                        IsWorkingDay = true;
                                    if (StartDate.DayOfWeek == DayOfWeek.Saturday & chkSat.IsChecked == false)
                                        IsWorkingDay = true;
                                    if (IsWorkingDay == true)
                                        StartDate = StartDate.AddDays(1);
                                    else
                                    {
                                        // Keeps employees who had joined by this date and have no
                                        // exit date or leave on or after it. It then emits one id
                                        // per active work profile at this location that started by
                                        // this date. An employee with two such profiles therefore
                                        // appears twice.
                                        var emp = db.Employees.Where(a => 
                                            (a.DateOfJoining <= StartDate) & 
                                            ((a.DateOfExit == null) | (a.DateOfExit >= StartDate))
                                            )
                                        .SelectMany(em => db.WorkProfiles.Where(a => a.EmployeeId == em.Id 
                                            & a.LocationId == LocationId 
                                            & a.StartDate <= StartDate 
                                            & a.IsActive == true), (em, wp) => em.Id)
                                        .ToList();

                                        // All existing captures for these employees on this date
                                        // are removed, whatever their attendance type, before the
                                        // week-off entries are added.
                                        var atc = db.AttendanceCaptures.Where(a => emp.Contains(a.EmployeeId) & a.Date == StartDate).ToList();
                                        db.AttendanceCaptures.RemoveRange(atc);

                                        foreach (var item in emp)
                                        {
                                            // Each id gets a capture whose first attendance is the
                                            // "W" type, with pay factor 1 and a comment marking it
                                            // as coming from this screen.
                                            db.AttendanceCaptures.Add(new AttendanceCapture()
                                            {
                                                Date = StartDate,
                                                EmployeeId = item,
                                                AttendanceId1 = atid,
                                                AttendanceId2 = null,
                                                PayFactor = 1,
                                                Comments = "WeekOff Setup Overwrite"
                                            });
                                            // Changes are committed once per added employee. The
                                            // first commit on a date also applies that date's
                                            // removals.
                                            db.SaveChanges();
                                        }
                                        StartDate = StartDate.AddDays(1);
                                    }
                                }//close loop
                            }
                        }
                    }
                }
                // The overwrite box is reset after every successful save, so a later save does not
                // rewrite attendance again unless it is ticked again.
                chkOverwrite.IsChecked = false;
                MessageBox.Show("Week Off configuration successfully updated!", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winWeekOffs | btnSave_Click | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // First requires an open MainWindow; focus goes back to it before this window closes.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            Close();
        }
    }
}
