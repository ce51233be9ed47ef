/*
 * Records an employee's exit date and reason of exit. The user picks an employee through
 * winEmployeeSearchDialog, and GetEmployee then stores that employee's id and joining date and
 * fills the read-only labels from the employee and one work profile. btnProcess_Click checks the
 * input against that stored state, writes DateOfExit and ReasonOfExit, and then calls ClearPage to
 * reset the fields and labels. The reason combo is filled once, on load, from the
 * EmployeeExit.Code enum.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winEmployeeExit.xaml
    /// </summary>
    public partial class winEmployeeExit : Window
    {
        #region Private Members
        /// <summary>
        /// Zero means no employee is selected, and btnProcess_Click refuses to run until
        /// GetEmployee sets a real id.
        /// </summary>
        private int EmployeeId = 0;
        /// <summary>
        /// Joining date of the selected employee, used as the lower bound for the exit date. It
        /// falls back to today when no employee is loaded.
        /// </summary>
        private DateTime DateOfJoining = DateTime.Today;
        #endregion

        #region Constructor
        public winEmployeeExit()
        {
            InitializeComponent();
        }
        #endregion

        #region Label Events
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        #endregion

        #region Form Controls Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each combo item pairs an enum code with the display name from
            // EmployeeExit.GetNameByCode, in the order Enum.GetValues returns them, and index 0 is
            // preselected.
            foreach( EmployeeExit.Code c in Enum.GetValues(typeof(EmployeeExit.Code)))
            {
                cmbRoE.Items.Add(new Tuple<EmployeeExit.Code, string>(c, EmployeeExit.GetNameByCode(c)));
            }
            cmbRoE.SelectedIndex = 0;
        }
        #endregion

        #region Private and Helper Functions
        /// <summary>
        /// Puts the window back into its no-employee state, so Process is rejected until another
        /// employee is loaded.
        /// </summary>
        private void ClearPage()
        {
            EmployeeId = 0;
            DateOfJoining = DateTime.Today;
            lblemployee.Content = "Select an employee";
            lblDOJ.Content = "-";
            lblDepartment.Content = "-";
            lblDesignation.Content = "-";
            lblLocation.Content =  "-";
            lblNotice.Content = "-";
            lblCostCenter.Content = "-";
            dtExitDate.Text = "-";
            cmbRoE.SelectedIndex = 0;

        }

        private void GetEmployee(int Id)
        {
            try
            {
                using (AppDbContext dbContext = new AppDbContext())
                {
                    Employee employee = dbContext.Employees.Find(Id);
                    // An id that matches no employee clears the page rather than leaving an
                    // earlier employee's details on screen.
                    if (employee == null)
                    {
                        ClearPage();
                        return;
                    }

                    EmployeeId = employee.Id;
                    DateOfJoining = employee.DateOfJoining;
                    lblemployee.Content = employee.EmployeeCode + " - " + employee.DisplayName;
                    lblDOJ.Content = employee.DateOfJoining.ToString("dd/MM/yyyy");
                    lblNotice.Content = employee.NoticePeriodDays.ToString();

                    // Prefers the employee's active work profile and, without one, falls back to
                    // the profile with the latest StartDate. For example, with two inactive
                    // profiles, the one that started later supplies the labels.
                    WorkProfile profile = dbContext.WorkProfiles.Where(a => a.EmployeeId == Id && a.IsActive == true).FirstOrDefault()
                        ?? dbContext.WorkProfiles.Where(a => a.EmployeeId == Id).OrderByDescending(a => a.StartDate).FirstOrDefault();
                    // Each label shows "-" when there is no profile or when the referenced
                    // location, cost center, department or designation row is not found.
                    lblLocation.Content = profile == null ? "-" : dbContext.Locations.Where(a => a.Id == profile.LocationId).Select(a => a.Name).FirstOrDefault() ?? "-";
                    lblCostCenter.Content = profile == null ? "-" : dbContext.CostCenters.Where(a => a.Id == profile.CostCenterId).Select(a => a.Name).FirstOrDefault() ?? "-";
                    lblDepartment.Content = profile == null ? "-" : dbContext.Departments.Where(a => a.Id == profile.DepartmentId).Select(a => a.Name).FirstOrDefault() ?? "-";
                    lblDesignation.Content = profile == null ? "-" : dbContext.Designations.Where(a => a.Id == profile.DesignationId).Select(a => a.Name).FirstOrDefault() ?? "-";
                }
            }
            catch (Exception ex)
            {
                Classes.Logger.LogIt("error", "winEmployeeExit | GetEmployee | " + ex.Message);
                _ = MessageBox.Show("An error occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Button Click Functions
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeSearchDialog dlg = new winEmployeeSearchDialog();
            dlg.Owner = this;
            // GetEmployee runs only when the dialog returns true, so a cancelled dialog leaves the
            // current selection as it was.
            if (dlg.ShowDialog() == true)
            {
                GetEmployee(dlg.EmployeeId);
            }
        }

        private void btnProcess_Click(object sender, RoutedEventArgs e)
        {

            // The checks run in this order and stop at the first failure, each one moving focus to
            // the control that needs attention.
            if(EmployeeId == 0)
            {
                _ = MessageBox.Show("Please select an Employee", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                btnBrowse.Focus();
                return;
            }

            if (!dtExitDate.SelectedDate.HasValue)
            {
                _ = MessageBox.Show("Please select Date of Exit", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                dtExitDate.Focus();
                return;
            }

            // The comparison is strict, so an exit date equal to the joining date is accepted.
            if (DateOfJoining > dtExitDate.SelectedDate.Value)
            {
                _ = MessageBox.Show("Date of Exit cannot be earlier than Date of Joining", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                dtExitDate.Focus();
                return;
            }

            if (cmbRoE.Text == "")
            {
                _ = MessageBox.Show("Please select Reason of Exit", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbRoE.Focus();
                return;
            }

            try
            {
                using (AppDbContext dbContext = new AppDbContext())
                {
                    // Reloads the employee by the stored id in a fresh context, because the
                    // context used in GetEmployee was disposed when that method returned.
                    Employee employee =  dbContext.Employees.Where(a => a.Id == EmployeeId).FirstOrDefault();

                    employee.DateOfExit = dtExitDate.SelectedDate.Value;
                    // ReasonOfExit is stored as a 16-bit number converted from the combo's
                    // SelectedValue.
                    employee.ReasonOfExit = Convert.ToInt16(cmbRoE.SelectedValue);
                    dbContext.Entry(employee).State = System.Data.Entity.EntityState.Modified;
                    dbContext.SaveChanges();

                    _ = MessageBox.Show("Employee exit successfully processed", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The page is cleared only after a successful save, so after an error the
                    // selection stays in place for another attempt.
                    ClearPage();
                }
            }
            catch (Exception ex)
            {
                Classes.Logger.LogIt("error", "winEmployeeExit | btnProcess_Click | " + ex.Message);
                _ = MessageBox.Show("An error occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Gives focus back to the first open MainWindow before this window closes.
            Application.Current.Windows.OfType<MainWindow>().FirstOrDefault().Focus();

            this.Close();
        }
        #endregion
        
    }
}
