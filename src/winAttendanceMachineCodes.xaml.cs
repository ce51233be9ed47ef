/*
 * Lets the user assign attendance machine codes to a location's active employees in an editable
 * grid. Picking a location or toggling the empty-only box reloads the grid from the database into
 * gridItems. Typing in the grid puts the window into edit mode, which locks the filters and exit
 * until Save or Cancel. Save writes every loaded row's code back to its employee, and Cancel
 * discards edits by reloading.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAttendanceMachineCodes.xaml
    /// </summary>
    public partial class winAttendanceMachineCodes : Window
    {
        /// <summary>
        /// Rows bound to the grid; Save writes back whatever edits the grid has made to these
        /// objects.
        /// </summary>
        List<GridItem> gridItems = new List<GridItem>();

        public winAttendanceMachineCodes()
        {
            InitializeComponent();
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    foreach (var l in db.Locations.OrderBy(a => a.Name))
                    {
                        // Each item is an anonymous object with ID and Name, and LoadData casts
                        // the selected value to int.
                        cmbLocation.Items.Add(new { ID = l.Id, Name = l.Name });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceMachineCodes | Window_Loaded | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LoadData()
        {
            // Clearing first means an unselected location or a failed query leaves an empty grid
            // rather than stale rows.
            gridItems = new List<GridItem>();
            gridData.ItemsSource = null;
            if (cmbLocation.SelectedIndex < 0) return;

            try
            {
                int LocationId = (int)cmbLocation.SelectedValue;
                bool EmptyOnly = chkEmptyOnly.IsChecked == true;
                using (var db = new AppDbContext())
                {
                    // The inner join drops employees with no work profile, and an employee appears
                    // once per active profile at this location. Department and designation are
                    // left joins, so their names are null when missing.
                    gridItems = (from emp in db.Employees
                                 join wp in db.WorkProfiles on emp.Id equals wp.EmployeeId
                                 join dep in db.Departments on wp.DepartmentId equals dep.Id into deps
                                 from dep in deps.DefaultIfEmpty()
                                 join des in db.Designations on wp.DesignationId equals des.Id into dess
                                 from des in dess.DefaultIfEmpty()
                                 where emp.IsActive == true && wp.IsActive == true && wp.LocationId == LocationId
                                    && (EmptyOnly == false || emp.AttendanceMachineCode == null)
                                 orderby emp.EmployeeCode
                                 select new GridItem
                                 {
                                     id = emp.Id,
                                     empcode = emp.EmployeeCode,
                                     name = emp.DisplayName,
                                     department = dep.Name,
                                     designation = des.Name,
                                     machinecode = emp.AttendanceMachineCode
                                 }).ToList();
                }
                gridData.ItemsSource = gridItems;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceMachineCodes | LoadData | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void chkEmptyOnly_Click(object sender, RoutedEventArgs e)
        {
            LoadData();
        }
 
        private void cmbLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Locking the location and filter keeps gridItems from being replaced by a reload before
        /// the edits are saved or cancelled.
        /// </summary>
        private void DataGrid_TextChanged(object sender, TextChangedEventArgs e)
        {
            cmbLocation.IsEnabled = false;
            chkEmptyOnly.IsEnabled = false;
            btnSave.IsEnabled = true;
            btnCancel.IsEnabled = true;
            btnExit.IsEnabled = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (cmbLocation.SelectedIndex < 0) return;

            try
            {
                using (var db = new AppDbContext())
                {
                    // Every loaded row is written, edited or not, so an unchanged code is saved
                    // again with the same value.
                    foreach(var g in gridItems)
                    {
                        var employee = db.Employees.Find(g.id);
                        employee.AttendanceMachineCode = g.machinecode;
                        db.Entry(employee).State = System.Data.Entity.EntityState.Modified;
                        // Saving inside the loop commits rows one at a time, so rows saved before
                        // an exception stay saved.
                        db.SaveChanges();
                    }
                }

                // These lines run only after every row has been saved; after an error the window
                // stays in edit mode.
                cmbLocation.IsEnabled = true;
                chkEmptyOnly.IsEnabled = true;
                btnSave.IsEnabled = false;
                btnCancel.IsEnabled = false;
                btnExit.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceMachineCodes | btnSave_Click | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            cmbLocation.IsEnabled = true;
            chkEmptyOnly.IsEnabled = true;
            btnSave.IsEnabled = false;
            btnCancel.IsEnabled = false;
            btnExit.IsEnabled = true;
            // Rebuilding gridItems from the database throws away the grid's unsaved edits.
            LoadData();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Focuses the main window before closing this one.
            Application.Current.Windows.OfType<MainWindow>().FirstOrDefault().Focus();
            this.Close();
        }

        private class GridItem
        {
            public int id { get; set; }
            public string empcode { get; set; }
            public string name { get; set; }
            public string department { get; set; }
            public string designation { get; set; }
            /// <summary>
            /// Nullable: null means no code is assigned, which is what the empty-only filter
            /// selects.
            /// </summary>
            public int? machinecode { get; set; }
        }
    }
}
