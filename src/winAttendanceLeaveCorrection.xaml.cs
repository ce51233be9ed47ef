/*
 * Lets the user view and edit day corrections for one leave type in the active period, for the
 * employees of a chosen location. On load it fills the location and leave combos. Load then builds
 * GridItem rows from active employees whose active work profile is at that location, taking
 * opening from attendance summaries and days from existing corrections. Any grid edit sets
 * UnsavedChanges and enables Save and Reset. Save inserts or updates one AttendanceCorrection per
 * row in a single SaveChanges. Reload, close and unload first go through ConfirmReset, which
 * offers to save pending edits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAttendanceLeaveCorrection.xaml
    /// </summary>
    public partial class winAttendanceLeaveCorrection : UserControl
    {
        /// <summary>
        /// Set from EnVar.ActivePeriodId on load; zero means there is no active period, and Load
        /// then returns without doing anything.
        /// </summary>
        int PeriodId = 0;
        /// <summary>
        /// Rows bound to dataGrid. Save reads each row's days from these objects rather than from
        /// the grid controls.
        /// </summary>
        List<GridItem> gridItems;

        /// <summary>
        /// Set by any grid text change and cleared after a load, save, reset or close. ConfirmReset
        /// prompts only while it is true.
        /// </summary>
        bool UnsavedChanges = false;

        public winAttendanceLeaveCorrection()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            PeriodId = EnVar.ActivePeriodId;
            // With no active period both combos stay empty, so Load's null checks stop it as well.
            if (PeriodId == 0)
            {
                MessageBox.Show("No active period found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                lblActivePeriod.Content = "None";
                return;
            }
            lblActivePeriod.Content = EnVar.ActivePeriodName;

            using (AppDbContext ctx = new AppDbContext())
            {
                //List down locations
                foreach (Location l in ctx.Locations.OrderBy(a => a.Name))
                {
                    this.cmbLocation.Items.Add(new Classes.KeyValue<int, string>(l.Id, l.Name));
                }
                if (this.cmbLocation.Items.Count > 0) this.cmbLocation.SelectedIndex = 0;

                //List down attendance types
                foreach (AttendanceType x in ctx.AttendanceTypes.Where(a => String.IsNullOrEmpty(a.SysCode)).OrderBy(a => a.Name))
                {
                    // The key is the type id; Load casts SelectedValue to int, so the combo must
                    // expose this key as its value.
                    this.cmbLeave.Items.Add(new Classes.KeyValue<int, string>(x.Id, x.Name + " (" + x.Alias + ")"));
                }
                if (this.cmbLeave.Items.Count > 0) this.cmbLeave.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// One grid row per employee. attendanceid copies the leave type selected at load time, and
        /// opening is only displayed because Save writes days alone.
        /// </summary>
        public class GridItem
        {
            public int empid { get; set; }
            public int attendanceid { get; set; }
            public string empcode { get; set; }
            public string empname { get; set; }
            public string department { get; set; }
            public string designation { get; set; }
            public decimal opening { get; set; }
            public decimal days { get; set; }
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (this.PeriodId == 0 || this.cmbLocation.SelectedValue == null || this.cmbLeave.SelectedValue == null) return;

            // Pending edits may be saved before the rows are replaced; that save uses the leave
            // type stored in the old rows, even if the combo has since changed.
            ConfirmReset();

            int LocationId = (int)this.cmbLocation.SelectedValue;
            int AttendanceId = (int)this.cmbLeave.SelectedValue;
            using (AppDbContext ctx = new AppDbContext())
            {
                // The left joins keep employees who have no department or designation; those
                // columns then come back empty instead of dropping the row.
                this.gridItems = (from emp in ctx.Employees
                                  join wp in ctx.WorkProfiles on emp.Id equals wp.EmployeeId
                                  join dep in ctx.Departments on wp.DepartmentId equals dep.Id into deps
                                  from dep in deps.DefaultIfEmpty()
                                  join des in ctx.Designations on wp.DesignationId equals des.Id into dess
                                  from des in dess.DefaultIfEmpty()
                                  where emp.IsActive == true && wp.IsActive == true && wp.LocationId == LocationId
                                  orderby emp.EmployeeCode
                                  select new GridItem
                                  {
                                      empid = emp.Id,
                                      attendanceid = AttendanceId,
                                      empcode = emp.EmployeeCode,
                                      empname = emp.DisplayName,
                                      department = dep.Name,
                                      designation = des.Name
                                  }).ToList();

                // Summaries and corrections are each fetched once and matched in memory.
                // FirstOrDefault gives 0 when an employee has no record, so opening and days show
                // 0, and duplicates yield the first match.
                var summaries = ctx.AttendanceSummaries.Where(a => a.PeriodId == this.PeriodId && a.AttendanceId == AttendanceId).ToList();
                var corrections = ctx.AttendanceCorrections.Where(a => a.PeriodId == this.PeriodId && a.AttendanceId == AttendanceId).ToList();
                foreach (GridItem item in this.gridItems)
                {
                    item.opening = summaries.Where(a => a.EmployeeId == item.empid).Select(a => a.Opening).FirstOrDefault();
                    item.days = corrections.Where(a => a.EmployeeId == item.empid).Select(a => a.Days).FirstOrDefault();
                }
            }
            this.dataGrid.ItemsSource = this.gridItems;

            // Reset after binding so that freshly loaded values do not count as edits.
            this.btnSave.IsEnabled = false;
            this.btnReset.IsEnabled = false;
            this.UnsavedChanges = false;
        }

        /// <summary>
        /// Any keystroke marks the screen dirty; values are not compared with the loaded ones, so
        /// typing a value and restoring it still counts as a change.
        /// </summary>
        private void DataGrid_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.btnSave.IsEnabled = true;
            this.btnReset.IsEnabled = true;
            this.UnsavedChanges = true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (this.gridItems == null || this.gridItems.Count == 0)
            {
                MessageBox.Show("No data found to save.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            using (AppDbContext ctx = new AppDbContext())
            {
                int LocationId = (int)this.cmbLocation.SelectedValue;
                // The leave type comes from the rows, not the combo, so the save matches what was
                // loaded.
                int AttendanceId = this.gridItems.First().attendanceid;
                foreach (GridItem emp in this.gridItems)
                {
                        // Each row is looked up by period, type and employee and then updated or
                        // inserted. Rows with 0 days are still written as a correction with Days
                        // 0.
                        AttendanceCorrection corr = ctx.AttendanceCorrections
                            .Where(a => a.PeriodId == this.PeriodId && a.AttendanceId == AttendanceId && a.EmployeeId == emp.empid)
                            .FirstOrDefault();

                        if (corr == null)
                        {
                            corr = new AttendanceCorrection()
                            {
                                PeriodId = this.PeriodId,
                                EmployeeId = emp.empid,
                                AttendanceId = AttendanceId,
                                Days = Math.Round(emp.days, 1)
                            };

                            ctx.AttendanceCorrections.Add(corr);
                        }
                        else
                        {
                            corr.Days = Math.Round(emp.days, 1);
                            ctx.Entry(corr).State = EntityState.Modified;
                        }
                }
                // All rows are committed in one SaveChanges. If it throws, the exception leaves
                // the method before the flags are cleared, so the screen stays dirty.
                ctx.SaveChanges();
            }

            this.btnSave.IsEnabled = false;
            this.btnReset.IsEnabled = false;
            this.UnsavedChanges = false;
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult r = MessageBox.Show("Are you sure you want to cancel your changes without saving?", "Confirm Reset", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // On Yes the flag is cleared first, so the reload's ConfirmReset does not offer to
            // save the very edits being discarded.
            if (r == MessageBoxResult.No) return;

            this.UnsavedChanges = false;
            // Reloads from the current combo selections, which may differ from those used for the
            // last load.
            btnLoad_Click(null, null);
        }

        /// <summary>
        /// Despite its name, it offers to save. Answering No simply returns, and the caller then
        /// replaces or abandons the edits.
        /// </summary>
        private void ConfirmReset()
        {
            if (!this.UnsavedChanges) return;

            MessageBoxResult r = MessageBox.Show("You have unsaved changes.\nDo you want to save?", "Unsaved Changes", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (r == MessageBoxResult.No) return;

            btnSave_Click(null, null);
        }
        
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            ConfirmReset();
            // Cleared after the prompt, so the Unloaded raised by clearing the panel does not ask
            // a second time.
            this.UnsavedChanges = false;

            // The screen is hosted in the main window's panelMainArea; clearing that panel removes
            // it.
            var mainwindow = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            mainwindow.panelMainArea.Children.Clear();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ConfirmReset();
        }

    }
}
