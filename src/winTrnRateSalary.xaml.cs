/*
 * Lets a user enter per-employee unit counts for one salary component in the active period,
 * filtered by location. On load it fills the location and component lists from the database.
 * Loading builds GridItem rows from the location's employees and any stored SalaryCapture units.
 * Saving writes each row back: it inserts or updates with Rate 0 when units are positive and
 * deletes when units are zero. Copying pulls units for the same component from another chosen
 * period. The UnsavedChanges flag is set by grid edits or a successful copy and cleared by load,
 * save and reset, and ConfirmReset uses it before copying and on unload.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winTrnRateSalary.xaml
    /// </summary>
    public partial class winTrnRateSalary : UserControl
    {
        /// <summary>
        /// Set once in UserControl_Loaded; stays null when no active period exists, which makes
        /// btnLoad_Click return with an empty grid.
        /// </summary>
        Period period;
        bool UnsavedChanges = false;

        /// <summary>
        /// One grid row per employee; units is the editable value, and compid records the component
        /// chosen when the grid was loaded.
        /// </summary>
        public class GridItem
        {
            public int empid { get; set; }
            public int compid { get; set; }
            public string empcode { get; set; }
            public string empname { get; set; }
            public string department { get; set; }
            public string designation { get; set; }
            public decimal units { get; set; }
        }
        /// <summary>
        /// Null until the first load and replaced by each load; the same instance is bound to the
        /// grid, so grid edits land here and Save and Copy read them.
        /// </summary>
        List<GridItem> gridItems;

        public winTrnRateSalary()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(EnVar.ActivePeriodId);
                    if (period == null)
                    {
                        MessageBox.Show("No active period found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        lblActivePeriod.Content = "None";
                        return;
                    }

                    lblActivePeriod.Content = EnVar.ActivePeriodName;

                    var locations = db.Locations.OrderBy(a => a.Name);
                    foreach (var x in locations)
                        cmblocation.Items.Add(new { Value = x.Id, Text = x.Name });
                    if (cmblocation.Items.Count > 0) cmblocation.SelectedIndex = 0;

                    // Only components of type R or C are offered, ordered by SortId.
                    var components = (from a in db.Components where a.CompType == "R" || a.CompType == "C" orderby a.SortId select a);
                    foreach (var x in components)
                        cmbSalComp.Items.Add(new { Value = x.Id, Text = x.Name + " (" + x.Alias + ")" });
                    if (cmbSalComp.Items.Count > 0) cmbSalComp.SelectedIndex = 0;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Any text change in the grid marks the data dirty and enables Save and Reset.
        /// </summary>
        private void DataGrid_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnSave.IsEnabled = true;
            btnReset.IsEnabled = true;
            UnsavedChanges = true;
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // The grid is cleared before the precondition check, so a missing period or selection
            // leaves an empty grid with Save and Reset disabled.
            gridItems = new List<GridItem>();
            dataGrid.ItemsSource = null;
            btnSave.IsEnabled = false;
            btnReset.IsEnabled = false;
            UnsavedChanges = false;
            if (period == null || cmblocation.SelectedValue == null || cmbSalComp.SelectedValue == null) return;

            int LocationId = (int)cmblocation.SelectedValue;
            int ComponentId = (int)cmbSalComp.SelectedValue;

            using (var db = new AppDbContext())
            {
                // One SalaryCapture lookup runs per employee; an employee with no stored record
                // gets units 0.
                foreach (var (emp, department, designation) in DbFunctions.GetEmployeesOfLocation(LocationId, period))
                {
                    var rec = db.SalaryCaptures.Where(a => a.PeriodId == period.Id && a.ComponentId == ComponentId && a.EmployeeId == emp.Id).FirstOrDefault();
                    gridItems.Add(new GridItem
                    {
                        empid = emp.Id,
                        compid = ComponentId,
                        empcode = emp.EmployeeCode,
                        empname = emp.DisplayName,
                        department = department,
                        designation = designation,
                        units = rec == null ? 0 : rec.Units
                    });
                }
            }
            dataGrid.ItemsSource = gridItems;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (gridItems == null || gridItems.Count == 0)
            {
                MessageBox.Show("No data found to save.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Rejects the whole save before anything is written if any row is negative.
            if (gridItems.Where(a => a.units < 0).Count() > 0)
            {
                MessageBox.Show("Negative units are not allowed. \nPlease correct your input and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            foreach (var emp in gridItems)
            {
                // Each row uses its own context and SaveChanges, so rows written before an
                // exception stay committed.
                using (var db = new AppDbContext())
                {
                    int LocationId = (int)cmblocation.SelectedValue;
                    int ComponentId = emp.compid;
                    var existrec = (from a in db.SalaryCaptures where a.PeriodId == period.Id && a.ComponentId == ComponentId && a.EmployeeId == emp.empid select a).FirstOrDefault();

                    // Zero units means no record: 0 with an existing row deletes it, 0 with none
                    // is skipped, and 2.5 with none adds a row with Rate 0 and Units 2.5.
                    if (emp.units <= 0)
                    {
                        //delete
                        if (existrec == null) { continue; }
                        db.SalaryCaptures.Remove(existrec);
                        db.SaveChanges();
                    }
                    else
                    {
                        //save
                        if (existrec == null)
                        {
                            SalaryCapture sc = new SalaryCapture { PeriodId = period.Id, EmployeeId = emp.empid, ComponentId = ComponentId, Rate = 0, Units = emp.units };
                            db.SalaryCaptures.Add(sc);
                        }
                        else
                        {
                            existrec.Rate = 0;
                            existrec.Units = emp.units;
                            // Marks the entity as Modified so that the update is written on
                            // SaveChanges.
                            db.Entry(existrec).State = System.Data.Entity.EntityState.Modified;
                        }
                    }
                    db.SaveChanges();
                }
            }

            btnSave.IsEnabled = false;
            btnReset.IsEnabled = false;
            UnsavedChanges = false;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (gridItems == null || gridItems.Count == 0)
            {
                MessageBox.Show("No data found to copy. Please load data before copying.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Offers to save pending edits before the copy overwrites the units in the grid.
            ConfirmReset();

            var win = new winDialogPeriod { Owner = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault() };
            win.Prompt = "Period to copy from";
            if (win.ShowDialog() == false) return;
            int CopyPeriodId = win.PeriodId;
            // All rows share one compid from a single load, so the first row gives the component
            // for the whole grid.
            int ComponentId = gridItems.First().compid;

            var EmpIds = gridItems.Select(a => a.empid).Distinct().ToList();

            try
            {
                using (var db = new AppDbContext())
                {
                    var records = db.SalaryCaptures.Where(a => a.PeriodId == CopyPeriodId && a.ComponentId == ComponentId && EmpIds.Contains(a.EmployeeId)).Select(sc => new { empid = sc.EmployeeId, units = sc.Units }).ToList();
                    int RecordsFound = 0;
                    foreach (var item in gridItems)
                    {
                        // Rows with no source record keep their current units; with 10 employees
                        // and 6 source records, the message reports 6 and the other 4 rows are
                        // left unchanged.
                        var r = records.Where(a => a.empid == item.empid).FirstOrDefault();
                        if (r != null)
                        {
                            item.units = r.units;
                            RecordsFound++;
                        }
                    }

                    if (RecordsFound > 0)
                    {
                        // Rebinding forces the grid to show the changed units, because GridItem
                        // raises no change notifications.
                        dataGrid.ItemsSource = null;
                        dataGrid.ItemsSource = gridItems;
                        MessageBox.Show("Data successfully copied for: " + RecordsFound.ToString() + " records", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                        btnSave.IsEnabled = true;
                        btnReset.IsEnabled = true;
                        UnsavedChanges = true;
                    }
                    else MessageBox.Show("No data could be found to copy", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception) { }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to cancel your changes without saving?", "Confirm Reset", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No) return;
            // Clearing the flag here and reloading discards the edits without the save prompt.
            UnsavedChanges = false;
            btnLoad_Click(null, null);
        }

        private void ConfirmReset()
        {
            // Prompts only when edits are pending; answering Yes runs the normal save path,
            // including its validation.
            if (!UnsavedChanges) return;

            MessageBoxResult result = MessageBox.Show("You have unsaved changes.\nDo you want to save?", "Unsaved Changes", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No) return;
            btnSave_Click(null, null);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            MainWindow main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // Removing this control from the main panel takes it out of the visual tree, which
            // raises Unloaded and with it the save prompt.
            main.panelMainArea.Children.Clear();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Gives the user a last chance to save pending edits when the control leaves the
            // screen.
            ConfirmReset();
        }
    }
}
