/*
 * Lets the user set one salary component's amount for every active employee from a chosen
 * effective date. After a component and date are picked, Load builds one EmpDTO row per employee
 * with the amount in force on that date and shows the list in the grid. Editing a cell turns on
 * Save and Cancel and locks the pickers, Load and Exit, so the list can't be swapped under pending
 * edits. Save walks the same list, writing one salary row per employee for that component and
 * date, and reports progress as it goes. Changing the component or date empties the list.
 */
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winTrnSalaryUpdate.xaml
    /// </summary>
    public partial class winTrnSalaryUpdate : UserControl
    {
        public winTrnSalaryUpdate()
        {
            InitializeComponent();
        }

        public class CompDTO
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        // enclose the properties require in dataGrid in a public class and create a list of it to use as itemsSource for datagrid...
        public class EmpDTO
        {
            public int id { get; set; }
            public string empcode { get; set; }
            public string empname { get; set; }
            public string department { get; set; }
            public string designation { get; set; }
            public decimal amount { get; set; }
        }

        /// <summary>
        /// LoadData sets dataGrid.ItemsSource to this same list, so SaveRecords writes whatever
        /// amounts these objects hold after editing.
        /// </summary>
        List<EmpDTO> employees = new List<EmpDTO>();

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtDate.SelectedDate = DateTime.Now.Date;
            try
            {
                using (AppDbContext ds = new AppDbContext())
                {
                    // Only active components with CompType "F", "R" or "T" are offered, in SortId
                    // order; LoadData and SaveRecords cast the combo's selected value to int,
                    // expecting the CompDTO id.
                    var q = (from c in ds.Components
                             where c.IsActive == true && (c.CompType == "F" || c.CompType == "R" || c.CompType == "T")
                             orderby c.SortId
                             select new CompDTO { id = c.Id, name = c.Name }).ToList();

                    cmbComponent.ItemsSource = q;
                }
            }
            catch (Exception ex)
            {
                Classes.Logger.LogIt("error", "winEmployeeSalaryUpdate | UserControl_Loaded | " + ex.Message);
                MessageBox.Show("An error occurred. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void cmbComponent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new empty list rather than Clear, so neither the grid nor SaveRecords sees the old
            // rows until Load runs again.
            employees = new List<EmpDTO>();
            dataGrid.ItemsSource = null;
        }

        private void txtDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            employees = new List<EmpDTO>();
            dataGrid.ItemsSource = null;
        }

        #region Salary loading and saving

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            LoadData();
            // Freshly loaded rows have no edits, so Save and Cancel stay off until
            // DataGrid_TextChanged turns them on.
            btnCancel.IsEnabled = false;
            btnSave.IsEnabled = false;
        }

        private void LoadData()
        {
            employees = new List<EmpDTO>();
            dataGrid.ItemsSource = null;
            // With no component or no date the grid stays empty, and Save then returns at once
            // because the list is empty.
            if (cmbComponent.SelectedValue == null || !txtDate.SelectedDate.HasValue) return;

            int CompId = (int)cmbComponent.SelectedValue;
            DateTime EffectiveFrom = txtDate.SelectedDate.Value;
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Employees who left before the effective date are skipped; one whose exit
                    // date equals it is still listed.
                    var emps = db.Employees.Where(a => a.IsActive == true && (a.DateOfExit == null || a.DateOfExit >= EffectiveFrom)).OrderBy(a => a.EmployeeCode).ToList();
                    foreach (Employee emp in emps)
                    {
                        // The work profile used is the latest one starting on or before the
                        // effective date; department and designation come from it, or are blank
                        // when there is none.
                        var wp = db.WorkProfiles.Where(a => a.EmployeeId == emp.Id && a.StartDate <= EffectiveFrom).OrderByDescending(a => a.StartDate).FirstOrDefault();
                        // salDate is the start of the latest salary set on or before the date, and
                        // the amount sums this component's rows with exactly that start. Example:
                        // sets starting at S1 and S2 with the effective date between them pick S1;
                        // no set, or no row for the component, gives 0 through DefaultIfEmpty.
                        var salDate = db.Salaries.Where(a => a.EmployeeId == emp.Id && a.StartDate <= EffectiveFrom).OrderByDescending(a => a.StartDate).Select(a => (DateTime?)a.StartDate).FirstOrDefault();
                        employees.Add(new EmpDTO
                        {
                            id = emp.Id,
                            empcode = emp.EmployeeCode,
                            empname = emp.DisplayName,
                            department = wp == null ? "" : db.Departments.Where(a => a.Id == wp.DepartmentId).Select(a => a.Name).FirstOrDefault(),
                            designation = wp == null ? "" : db.Designations.Where(a => a.Id == wp.DesignationId).Select(a => a.Name).FirstOrDefault(),
                            amount = db.Salaries.Where(a => a.EmployeeId == emp.Id && a.StartDate == salDate && a.ComponentId == CompId).Select(a => a.Amount).DefaultIfEmpty(0).Sum()
                        });
                    }
                }
                dataGrid.ItemsSource = employees;
            }
            catch (Exception ex)
            {
                Classes.Logger.LogIt("error", "winEmployeeSalaryUpdate | LoadData | " + ex.Message);
                MessageBox.Show("An error occurred. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            prog1.Value = 0;
            lblprog.Content = "Ready";
            // Returns before touching any buttons when no rows are loaded.
            if (employees == null || employees.Count == 0) return;
            btnCancel.IsEnabled = false;
            btnSave.IsEnabled = false;
            // Awaited so the controls below are unlocked only after every row is processed, or
            // after validation or an error stops the save; Save and Cancel stay off until the next
            // edit.
            await SaveRecords();
            prog1.Value = 0;
            lblprog.Content = "Ready";
            btnExit.IsEnabled = true;
            btnLoad.IsEnabled = true;
            cmbComponent.IsEnabled = true;
            txtDate.IsEnabled = true;
        }

        // Enable Cancel and Save buttons on editting datagrid.
        private void DataGrid_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnCancel.IsEnabled = true;
            btnSave.IsEnabled = true;
            // Exit, Load and the pickers stay locked while edits are pending, since each of them
            // would replace or leave the edited list; only Save or Cancel unlocks them.
            btnExit.IsEnabled = false;
            btnLoad.IsEnabled = false;
            cmbComponent.IsEnabled = false;
            txtDate.IsEnabled = false;
        }

        private async Task SaveRecords()
        {
            // validations : component and effective date.
            if (cmbComponent.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a salary component to update.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbComponent.Focus();
                return;
            }
            if (!txtDate.SelectedDate.HasValue)
            {
                MessageBox.Show("Please select effective date of update.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtDate.Focus();
                return;
            }

            int CompId = (int)cmbComponent.SelectedValue;
            DateTime EffectiveFrom = txtDate.SelectedDate.Value;

            try
            {
                // nrow counts rows handled so far for the progress figure; with 8 employees the
                // third row shows 3 * 100 / 8 = 37 by integer division, and the last shows 100.
                int nrow = 1;
                foreach (EmpDTO emp in employees)
                {
                    // CarrySalaryForward runs for each employee before the lookup, outside this
                    // context; the row found for this employee, component and exact start date is
                    // updated, otherwise a new active row is inserted.
                    Classes.DbFunctions.CarrySalaryForward(emp.id, EffectiveFrom);
                    using (AppDbContext db = new AppDbContext())
                    {
                        var salary = (from a in db.Salaries
                                      where a.EmployeeId == emp.id && a.ComponentId == CompId && a.StartDate == EffectiveFrom
                                      select a).FirstOrDefault();

                        if (salary == null)  // insert
                        {
                            Salary sal = new Salary { EmployeeId = emp.id, StartDate = EffectiveFrom, ComponentId = CompId, Amount = emp.amount, IsActive = true };
                            db.Salaries.Add(sal);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            salary.Amount = emp.amount;
                            db.Entry(salary).State = EntityState.Modified;
                            await db.SaveChangesAsync();
                        }
                        this.Dispatcher.Invoke(() =>
                        {
                            int progress = nrow * 100 / employees.Count;
                            prog1.Value = progress;
                            lblprog.Content = progress.ToString() + "%";
                        });
                    }
                    nrow++;
                }
                // Runs once after all rows, for the active period; an exception partway skips it,
                // while rows already saved stay saved, since each row is saved in its own context.
                Classes.DbFunctions.SetActiveSalaries(Classes.EnVar.ActivePeriodId);
            }
            catch (Exception ex)
            {
                Classes.Logger.LogIt("error", "winEmployeeSalaryUpdate | SaveRecords | " + ex.Message);
                MessageBox.Show("An error occurred. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            btnCancel.IsEnabled = false;
            btnSave.IsEnabled = false;
            btnExit.IsEnabled = true;
            btnLoad.IsEnabled = true;
            cmbComponent.IsEnabled = true;
            txtDate.IsEnabled = true;
            // Rebuilding the list from the database drops unsaved grid edits.
            LoadData();
        }

        #endregion

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Exit empties panelMainArea of the first open MainWindow.
            MainWindow win = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            win.panelMainArea.Children.Clear();
        }
    }
}
