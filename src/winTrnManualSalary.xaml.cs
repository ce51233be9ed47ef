/*
 * Lets the user enter one manually captured salary component amount per employee of a location for
 * the active period, keeping regular and arrear entries apart. Load builds a list of GridItem rows
 * from the employees and their existing SalaryCapture records, and binds it to the grid. Editing
 * the grid locks the selectors and enables Save and Reset, and EnableDisableControls switches
 * between these two states. Save writes each row back as an insert, update or delete. Copy fills
 * rows from another period's captures, and Unloaded offers to save when edits are still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    public partial class winTrnManualSalary : UserControl
    {
        public winTrnManualSalary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One editable grid row. compid holds the component chosen at load time, so every row in a
        /// loaded list carries the same value.
        /// </summary>
        public class GridItem
        {
            public int empid { get; set; }
            public int compid { get; set; }
            public string empcode { get; set; }
            public string empname { get; set; }
            public string department { get; set; }
            public string designation { get; set; }
            public decimal amount { get; set; }
        }

        /// <summary>
        /// Active period found on load. It stays null when none is set, and btnLoad_Click then
        /// returns without building rows.
        /// </summary>
        Models.Period period;
        /// <summary>
        /// Rows bound to the grid. Load, Copy and Save all work on this same list instance.
        /// </summary>
        List<GridItem> gridItems;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            using (AppDbContext db = new AppDbContext())
            {
                // Find looks up by primary key. A missing or stale EnVar.ActivePeriodId gives
                // null, which stops setup before the combo boxes are filled.
                period = db.Periods.Find(EnVar.ActivePeriodId);
                if (period == null)
                {
                    MessageBox.Show("No active period found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    lblActivePeriod.Content = "None";
                    return;
                }

                lblActivePeriod.Content = EnVar.ActivePeriodName;

                var locs = db.Locations.OrderBy(a => a.Name);
                foreach (var l in locs) cmblocation.Items.Add(new { Id = l.Id, Name = l.Name });
                if (cmblocation.Items.Count > 0) cmblocation.SelectedIndex = 0;

                // Only components whose CompType equals "M" are offered, in SortId order. The
                // alias is shown in brackets after the name.
                var comps = db.Components.Where(a => a.CompType == "M").OrderBy(a => a.SortId);
                foreach (var s in comps) cmbSalComp.Items.Add(new { Id = s.Id, Name = s.Name + " (" + s.Alias + ")" });
                if (cmbSalComp.Items.Count > 0) cmbSalComp.SelectedIndex = 0;
            }
        }

        private void cmblocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the rows whenever location, component or arrear flag changes keeps the grid
            // from showing data for a different selection than the one Save reads at save time.
            gridItems = new List<GridItem>();
            dataGrid.ItemsSource = null;
        }

        private void cmbSalComp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            gridItems = new List<GridItem>();
            dataGrid.ItemsSource = null;
        }

        private void chkArrears_Click(object sender, RoutedEventArgs e)
        {
            gridItems = new List<GridItem>();
            dataGrid.ItemsSource = null;
        }

        private void DataGrid_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit in the grid enters the editing state. The selectors, Load, Copy and Close
            // are locked until Save or Reset.
            EnableDisableControls(false);
            UnsavedChanges = true;
        }

        private bool UnsavedChanges = false;

        /// <summary>
        /// Enabled=true is the browsing state, with selectors and Load/Copy/Close on and Save/Reset
        /// off. false is the editing state, the exact inverse.
        /// </summary>
        private void EnableDisableControls(bool Enabled)
        {
            cmblocation.IsEnabled = Enabled;
            cmbSalComp.IsEnabled = Enabled;
            chkArrears.IsEnabled = Enabled;
            btnLoad.IsEnabled = Enabled;
            btnCopy.IsEnabled = Enabled;
            btnClose.IsEnabled = Enabled;
            btnSave.IsEnabled = !Enabled;
            btnReset.IsEnabled = !Enabled;
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            gridItems = new List<GridItem>();
            dataGrid.ItemsSource = null;
            // Returns with an empty, unbound list when there is no active period or a selector has
            // no value.
            if (period == null || cmblocation.SelectedValue == null || cmbSalComp.SelectedValue == null) return;

            int LocationId = (int)cmblocation.SelectedValue;
            int ComponentId = (int)cmbSalComp.SelectedValue;
            bool IsArrear = chkArrears.IsChecked == true;

            using (AppDbContext db = new AppDbContext())
            {
                // Each employee tuple from the location comes with its department and designation.
                // Only the capture lookup below uses the db context.
                foreach (var (emp, department, designation) in DbFunctions.GetEmployeesOfLocation(LocationId, period))
                {
                    // Matches on period, component, employee and arrear flag. An employee with no
                    // capture gets amount 0, so every employee of the location appears as a row.
                    var pcc = db.SalaryCaptures.Where(a => a.PeriodId == period.Id && a.ComponentId == ComponentId && a.EmployeeId == emp.Id && a.IsArrear == IsArrear).FirstOrDefault();
                    gridItems.Add(new GridItem()
                    {
                        empid = emp.Id,
                        compid = ComponentId,
                        empcode = emp.EmployeeCode,
                        empname = emp.DisplayName,
                        department = department,
                        designation = designation,
                        amount = pcc == null ? 0 : pcc.Rate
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

            // The whole batch is rejected if any single row is negative, so nothing is written.
            if (gridItems.Where(a => a.amount < 0).Count() > 0)
            {
                MessageBox.Show("Negative values are not allowed. \nPlease correct your input and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            int LocationId = (int)cmblocation.SelectedValue;
            int ComponentId = (int)cmbSalComp.SelectedValue;
            bool IsArrear = (bool)chkArrears.IsChecked;

            // Each row gets its own context and SaveChanges call, so rows saved before a failing
            // row stay saved.
            foreach (GridItem emp in gridItems)
            {
                using (AppDbContext db = new AppDbContext())
                {
                    var pcc = db.SalaryCaptures.Where(a => a.PeriodId == period.Id && a.ComponentId == ComponentId && a.EmployeeId == emp.empid && a.IsArrear==IsArrear).FirstOrDefault();
                    // A zero amount means "no entry": an existing capture is deleted and a missing
                    // one is skipped. For example, a row cleared from 1500 to 0 removes its
                    // record.
                    if (emp.amount <= 0)
                    {
                        if (pcc == null) continue;
                        db.SalaryCaptures.Remove(pcc);
                        db.SaveChanges();
                        continue;
                    }

                    // A positive amount inserts a new capture or overwrites the existing one.
                    // Either way it is stored as Rate with Units 1, e.g. 1500 becomes Rate 1500,
                    // Units 1.
                    if (pcc == null)
                    {
                        Models.SalaryCapture pc = new Models.SalaryCapture()
                        {
                            PeriodId = period.Id,
                            EmployeeId = emp.empid,
                            ComponentId = ComponentId,
                            Rate = emp.amount,
                            Units = 1,
                            IsArrear=IsArrear
                        };
                        db.SalaryCaptures.Add(pc);
                    }
                    else
                    {
                        pcc.Rate = emp.amount;
                        pcc.Units = 1;
                        db.Entry(pcc).State = System.Data.Entity.EntityState.Modified;
                    }
                    db.SaveChanges();
                }
            }

            EnableDisableControls(true);
            UnsavedChanges = false;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (gridItems == null || gridItems.Count == 0)
            {
                MessageBox.Show("No data found to copy. Please load data before copying.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            winDialogPeriod wdp = new winDialogPeriod() { Owner = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault() };
            wdp.Prompt = "Period to copy from";
            if (wdp.ShowDialog() == false) return;
            int CopyPeriodId = wdp.PeriodId;

            // Every row shares the loaded component, so the first row's compid stands for the
            // whole list.
            int ComponentId = gridItems.First().compid;
            bool IsArrear = chkArrears.IsChecked == true;
            List<int> EmpIds = gridItems.Select(a => a.empid).Distinct().ToList();

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // One query fetches all source captures for the listed employees. The matching
                    // is then done in memory per row.
                    var pccs = db.SalaryCaptures.Where(a => a.PeriodId == CopyPeriodId && a.ComponentId == ComponentId && a.IsArrear == IsArrear && EmpIds.Contains(a.EmployeeId)).Select(sc => new { empid = sc.EmployeeId, rate = sc.Rate }).ToList();

                    int cnt = 0;
                    foreach (GridItem item in gridItems)
                    {
                        // Rows with no capture in the source period keep their current amount. cnt
                        // counts only the rows that were overwritten.
                        var pcc = pccs.Where(a => a.empid == item.empid).FirstOrDefault();
                        if (pcc != null)
                        {
                            item.amount = pcc.rate;
                            cnt++;
                        }
                    }
                    if (cnt > 0)
                    {
                        // GridItem raises no change notifications, so the source is unbound and
                        // rebound to make the grid show the copied amounts.
                        dataGrid.ItemsSource = null;
                        dataGrid.ItemsSource = gridItems;
                        MessageBox.Show("Data successfully copied for: " + cnt + " records", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Copied amounts are not yet stored. The view is put into the editing
                        // state so they can be saved or reset.
                        EnableDisableControls(false);
                    }
                    else MessageBox.Show("No data could be found to copy", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }catch(Exception){ }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to cancel your changes without saving?", "Confirm Reset", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No) return;

            // The flag is cleared before reloading so the discarded edits are not offered for
            // saving later.
            UnsavedChanges = false;
            // Reuses the load handler to rebuild rows from the database with the current
            // selections.
            btnLoad_Click(null, null);
            EnableDisableControls(true);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // Clearing the main area's children removes this control from the window.
            mw.panelMainArea.Children.Clear();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //ask to save if there are unsaved changes
            if (UnsavedChanges == false) return;
            MessageBoxResult result = MessageBox.Show("You have unsaved changes.\nDo you want to save?", "Unsaved Changes", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No) return;
            // Choosing Yes runs the same save path as the Save button, including its validation
            // checks.
            btnSave_Click(null, null);
        }
    }
}
