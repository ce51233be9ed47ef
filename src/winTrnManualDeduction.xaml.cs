/*
 * Captures manual deduction amounts per employee for the active period and a chosen location. On
 * load it reads the active Period and fills the location combo and the combo of deductions of type
 * "M". Load builds rows from DbFunctions.GetEmployeesOfLocation, taking each amount from the
 * existing DeductionCapture or 0. Save rejects negative amounts, then deletes the capture for zero
 * rows and inserts or updates the others, using a separate context and SaveChanges per row. Copy
 * overwrites amounts with another period's captures for the same deduction and employees, leaving
 * them unsaved. An UnsavedChanges flag drives the Save and Reset buttons and the ConfirmReset
 * prompt.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winTrnManualDeduction.xaml
    /// </summary>
    public partial class winTrnManualDeduction : UserControl
    {
        /// <summary>
        /// Active period entity; null blocks Load, and Load passes it to GetEmployeesOfLocation to
        /// pick the employees.
        /// </summary>
        Models.Period period;
        List<GridItem> gridItems;

        bool UnsavedChanges = false;

        public winTrnManualDeduction()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            using (AppDbContext ctx = new AppDbContext())
            {
                //Get Active Period Details
                this.period = ctx.Periods.Find(EnVar.ActivePeriodId);
                // Find returns null for an unknown id, such as 0, and the early return leaves both
                // combos empty.
                if (this.period == null)
                {
                    MessageBox.Show("No active period found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    lblActivePeriod.Content = "None";
                    return;
                }
                lblActivePeriod.Content = EnVar.ActivePeriodName;

                //List down locations
                foreach (Location l in ctx.Locations.OrderBy(a => a.Name))
                {
                    this.cmblocation.Items.Add(new Classes.KeyValue<int,string>(l.Id, l.Name));
                }
                if (this.cmblocation.Items.Count > 0) this.cmblocation.SelectedIndex = 0;

                //Get manual deductions
                foreach (Deduction d in ctx.Deductions.Where(a => a.DedType == "M").OrderBy(a => a.SortId))
                {
                    this.cmbDeduction.Items.Add(new Classes.KeyValue<int, string>(d.Id, d.Name + " (" + d.Alias + ")"));
                }
                if (this.cmbDeduction.Items.Count > 0) this.cmbDeduction.SelectedIndex = 0;

            }
        }

        /// <summary>
        /// One grid row per employee. dedid keeps the deduction selected at load time, and both
        /// Save and Copy use it in place of the combo.
        /// </summary>
        public class GridItem
        {
            public int empid { get; set; }
            public int dedid { get; set; }
            public string empcode { get; set; }
            public string empname { get; set; }
            public string department { get; set; }
            public string designation { get; set; }
            public decimal amount { get; set; }
        }

        /// <summary>
        /// Any edit in a grid cell marks the screen dirty without comparing against the loaded
        /// value.
        /// </summary>
        private void DataGrid_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.btnSave.IsEnabled = true;
            this.btnReset.IsEnabled = true;
            this.UnsavedChanges = true;
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // The old rows and grid are cleared before the checks, so an early return leaves an
            // empty list, and Save then reports that there is no data. This Load does not call
            // ConfirmReset, so pending edits are dropped without a prompt.
            this.gridItems = new List<GridItem>();
            this.dataGrid.ItemsSource = null;
            this.btnSave.IsEnabled = false;
            this.btnReset.IsEnabled = false;
            this.UnsavedChanges = false;
            if (this.period == null || this.cmblocation.SelectedValue == null || this.cmbDeduction.SelectedValue == null) return;

            int LocationId = (int)this.cmblocation.SelectedValue;
            int DeductionId = (int)this.cmbDeduction.SelectedValue;

            using (AppDbContext ctx = new AppDbContext())
            {
                // Each returned tuple carries the employee with its department and designation
                // names; the capture lookup below runs one query per employee.
                foreach (var (emp, department, designation) in Classes.DbFunctions.GetEmployeesOfLocation(LocationId, this.period))
                {
                    DeductionCapture dc = ctx.DeductionCaptures.Where(a => a.PeriodId == this.period.Id && a.DeductionId == DeductionId && a.EmployeeId == emp.Id).FirstOrDefault();
                    this.gridItems.Add(new GridItem()
                    {
                        empid = emp.Id,
                        dedid = DeductionId,
                        empcode = emp.EmployeeCode,
                        empname = emp.DisplayName,
                        department = department,
                        designation = designation,
                        amount = dc == null ? 0 : dc.Amount
                    });
                }
            }
            this.dataGrid.ItemsSource = this.gridItems;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (this.gridItems == null || this.gridItems.Count == 0)
            {
                MessageBox.Show("No data found to save.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A single negative row blocks the whole save before anything is written.
            if (this.gridItems.Where(a => a.amount < 0).Count() > 0)
            {
                MessageBox.Show("Negative values are not allowed. \nPlease correct your input and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            int LocationId = (int)this.cmblocation.SelectedValue;
            // The deduction is taken from the rows, so a save made after the combo changes still
            // writes the loaded deduction.
            int DeductionId = this.gridItems.First().dedid;
            foreach (GridItem emp in this.gridItems)
            {
                // A new context and SaveChanges per row means the rows are committed one by one;
                // if row 5 of 10 fails, rows 1 to 4 stay stored.
                using (AppDbContext ctx1 = new AppDbContext())
                {
                    DeductionCapture dc = ctx1.DeductionCaptures.Where(a => a.PeriodId == this.period.Id && a.DeductionId == DeductionId && a.EmployeeId == emp.empid).FirstOrDefault();
                    //If deleted then delete the row in db
                    if (emp.amount <= 0)
                    {
                        if (dc != null)
                        {
                            ctx1.DeductionCaptures.Remove(dc);
                            ctx1.SaveChanges();
                        }
                        //skip to next loop, dont add new entries to database
                        continue;
                    }

                    if (dc == null)
                    {
                        dc = new Models.DeductionCapture()
                        {
                            PeriodId = this.period.Id,
                            EmployeeId = emp.empid,
                            DeductionId = DeductionId,
                            Amount = emp.amount,
                        };
                        ctx1.DeductionCaptures.Add(dc);
                    }
                    else
                    {
                        dc.Amount = emp.amount;
                        ctx1.Entry(dc).State = EntityState.Modified;
                    }

                    ctx1.SaveChanges();
                }
            }

            this.btnSave.IsEnabled = false;
            this.btnReset.IsEnabled = false;
            this.UnsavedChanges = false;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copy needs loaded rows, because it takes the deduction and the employee list from
            // them.
            if (this.gridItems == null || this.gridItems.Count == 0)
            {
                MessageBox.Show("No data found to copy. Please load data before copying.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Pending edits are offered for saving before the copy overwrites them.
            ConfirmReset();

            winDialogPeriod dialog = new winDialogPeriod();
            dialog.Owner = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            dialog.Prompt = "Period to copy from";
            // If the dialog is cancelled, nothing changes; otherwise its PeriodId is the source
            // period.
            if (dialog.ShowDialog() != true) return;
            int CopyPeriodId = dialog.PeriodId;

            int DeductionId = this.gridItems.First().dedid;
            // Only employees currently on the grid are matched, so captures for other employees in
            // the source period are ignored.
            List<int> EmpIds = this.gridItems.Select(a => a.empid).Distinct().ToList();

            try
            {
                using (AppDbContext ctx = new AppDbContext())
                {
                    var copy = ctx.DeductionCaptures.Where(a => a.PeriodId == CopyPeriodId 
                        && a.DeductionId == DeductionId
                        && EmpIds.Contains(a.EmployeeId)
                        ).Select(sc => new { empid = sc.EmployeeId, amount = sc.Amount }).ToList();

                    int resultCounter = 0;
                    foreach (GridItem item in this.gridItems)
                    {
                        // Rows without a source capture keep their current amount. resultCounter
                        // counts the rows changed, so 10 rows with 7 source captures report 7
                        // records.
                        var row = copy.Where(a => a.empid == item.empid).FirstOrDefault();
                        if (row != null)
                        {
                            item.amount = row.amount;
                            resultCounter++;
                        }
                    }

                    if (resultCounter > 0)
                    {
                        // GridItem raises no change notifications, so the grid is unbound and
                        // rebound to show the new amounts.
                        this.dataGrid.ItemsSource = null;
                        this.dataGrid.ItemsSource = this.gridItems;
                        MessageBox.Show("Data successfully copied for: " + resultCounter.ToString() + " records", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Copied amounts exist only in memory until Save; marking the screen dirty
                        // lets ConfirmReset catch them.
                        this.btnSave.IsEnabled = true;
                        this.btnReset.IsEnabled = true;
                        this.UnsavedChanges = true;
                        return;
                    }

                    MessageBox.Show("No data could be found to copy", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Any failure during the copy query is shown as a message and does not propagate.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult r = MessageBox.Show("Are you sure you want to cancel your changes without saving?", "Confirm Reset", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (r == MessageBoxResult.No) return;

            // Cleared before the reload; Load also resets it along with the buttons.
            this.UnsavedChanges = false;
            btnLoad_Click(null, null);
        }

        /// <summary>
        /// Offers to save pending edits; No leaves them for the caller to discard.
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
            // Close does not prompt itself; clearing the panel unloads this control, and the
            // Unloaded handler then asks about unsaved changes.
            var mainwindow = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            mainwindow.panelMainArea.Children.Clear();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Runs when the control leaves the tree, for example on close, so edits can still be
            // saved.
            ConfirmReset();
        }

    }
}
