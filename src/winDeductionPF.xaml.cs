/*
 * Edits provident fund settings across four tabs: dated rate records, which salary components
 * count toward PF, which locations apply PF, and each employee's UAN. Rates load when the window
 * opens. The other three tabs fill their grids from the database the first time each tab gets
 * focus, and keep those lists in fields. Each save button reads the same list instances the grids
 * show and writes them back through a fresh AppDbContext, so a save covers only rows that tab has
 * loaded. Rate saves are keyed on the effective date: saving a date that already exists overwrites
 * that record, and any other date adds a new one.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ToastNotifications.Messages;

/// <summary>
/// PF rates, salary components, components, et cetera
/// </summary>
namespace lorvonex
{
    public partial class winDeductionPF : Window
    {
        /// <summary>
        /// Rate rows shown in gridPfRates, newest effective date first; the list is replaced on
        /// every LoadRates call.
        /// </summary>
        private List<PfRateDTO> pfRates = new List<PfRateDTO>();
        /// <summary>
        /// Component rows for tab 2. They are filled once by tab2_GotFocus and read back by
        /// BtnSaveComponents_Click, so an applicable flag is saved only if it is set on these
        /// objects.
        /// </summary>
        private List<ComponentDTO> components = new List<ComponentDTO>();
        /// <summary>
        /// Location rows for tab 3, filled once by tab3_GotFocus and written back by
        /// BtnSaveLocation_Click.
        /// </summary>
        private List<LocationDTO> locations = new List<LocationDTO>();
        /// <summary>
        /// Employee UAN rows for tab 4. The list is replaced by each LoadNumbers call, so after the
        /// empty-only filter it holds only the filtered employees, and BtnSaveNumbers_Click saves
        /// just those.
        /// </summary>
        private List<NumberDTO> numbers = new List<NumberDTO>();

        public winDeductionPF()
        {
            InitializeComponent();
        }

        #region #=====> TAB ONE <=====#

        /// <summary>
        /// Allow users to drag the parent-form by its title
        /// </summary>
        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so presses of other buttons are
            // ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Load PF Rates in tab 1
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the rate tab loads when the window opens; the other tabs wait for their first
            // focus.
            LoadRates();
        }

        /// <summary>
        /// Load all PF rates
        /// Allow users to edit or delete rates
        /// New rates are added via the fields at the top
        /// </summary>
        private void LoadRates()
        {
            // Every field is reset to its default first (senior age 58, all amounts 0), so the
            // form shows these values when no rate exists or the query below throws.
            chkActive.IsChecked = false;
            dtEffective.SelectedDate = null;
            txtSeniorAge.Text = "58";
            numEmployeePf.Text = "0";
            numEmployeePfSenior.Text = "0";
            numEmployerPf.Text = "0";
            numEmployerPfSenior.Text = "0";
            numPension.Text = "0";
            numPensionSenior.Text = "0";
            numEmployeePfMaxSalary.Text = "0";
            numEmployerPfMaxSalary.Text = "0";
            numEmployerPensionMaxSalary.Text = "0";
            numEdliMaxSalary.Text = "0";
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // The projection runs in the database. Sorting by startdate descending puts
                    // the latest effective rate first, and the form fields below show that rate.
                    // The edit and delete strings are the link captions for the grid's action
                    // columns.
                    pfRates = db.PfRates.Select(r => new PfRateDTO
                    {
                        id = r.Id,
                        isactive = r.IsActive,
                        startdate = r.StartDate,
                        seniorage = r.SeniorAge,
                        employee = r.EmployeePfPercent,
                        employer = r.EmployerPfPercent,
                        pension = r.EmployerPensionPercent,
                        employeesenior = r.EmployeePfPercentSenior,
                        employersenior = r.EmployerPfPercentSenior,
                        pensionsenior = r.EmployerPensionPercentSenior,
                        maxemployee = r.EmployeePfMaxSalary,
                        maxemployer = r.EmployerPfMaxSalary,
                        maxpension = r.EmployerPensionMaxSalary,
                        maxedli = r.EdliMaxSalary,
                        edit = "Edit",
                        delete = "Delete"
                    }).OrderByDescending(a => a.startdate).ToList();
                    // Formatting happens after ToList because LINQ to Entities cannot translate
                    // DateTime.ToString with a format string into SQL. Invariant info gives a
                    // two-digit day, two-digit month and four-digit year separated by slashes,
                    // whatever the user's culture.
                    pfRates.ForEach(a => a.datedisplay = a.startdate.ToString("dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    // Clearing ItemsSource before assigning makes the grid drop its old rows and
                    // rebind fully.
                    gridPfRates.ItemsSource = null;
                    gridPfRates.ItemsSource = pfRates;
                    // When at least one rate exists, the form starts on the newest one, so saving
                    // without changes updates that record in place.
                    if (pfRates.Count > 0)
                    {
                        chkActive.IsChecked = pfRates.First().isactive;
                        dtEffective.SelectedDate = pfRates.First().startdate;
                        txtSeniorAge.Text = pfRates.First().seniorage.ToString();
                        numEmployeePf.Text = pfRates.First().employee.ToString();
                        numEmployeePfSenior.Text = pfRates.First().employeesenior.ToString();
                        numEmployerPf.Text = pfRates.First().employer.ToString();
                        numEmployerPfSenior.Text = pfRates.First().employersenior.ToString();
                        numPension.Text = pfRates.First().pension.ToString();
                        numPensionSenior.Text = pfRates.First().pensionsenior.ToString();
                        numEmployeePfMaxSalary.Text = pfRates.First().maxemployee.ToString();
                        numEmployerPfMaxSalary.Text = pfRates.First().maxemployer.ToString();
                        numEmployerPensionMaxSalary.Text = pfRates.First().maxpension.ToString();
                        numEdliMaxSalary.Text = pfRates.First().maxedli.ToString();
                    }


                }

            }
            catch (Exception ex)
            {
                // Load errors are only logged, with no message box, so the defaults set above stay
                // in the form.
                Logger.LogIt("error", "winDeductionPF | LoadRates | " + ex.Message);
            }
        }

        /// <summary>
        /// Flat row for gridPfRates, one per PfRate. Percentages are decimals and salary ceilings
        /// are whole numbers; datedisplay and the two fixed link captions are added for the grid.
        /// </summary>
        public class PfRateDTO
        {
            public int id { get; set; }
            public bool isactive { get; set; }
            public DateTime startdate { get; set; }
            public short seniorage { get; set; }
            public String datedisplay { get; set; }
            public decimal employee { get; set; }
            public decimal employer { get; set; }
            public decimal pension { get; set; }
            public decimal employeesenior { get; set; }
            public decimal employersenior { get; set; }
            public decimal pensionsenior { get; set; }
            /// <summary>
            /// Salary ceilings are int, unlike the decimal percentages, which matches the
            /// int.TryParse checks in btnSaveRate_Click.
            /// </summary>
            public int maxemployee { get; set; }
            public int maxemployer { get; set; }
            public int maxpension { get; set; }
            public int maxedli { get; set; }
            public String edit { get; set; }
            public String delete { get; set; }
        }

        /// <summary>
        /// Load a PF Rate from the grid to edit
        /// </summary>
        private void EditRateColumn_Click(object sender, RoutedEventArgs e)
        {
            // The click comes from the Hyperlink inside a grid cell, and its DataContext is that
            // row's PfRateDTO. A context of any other type gives null, and the handler then does
            // nothing.
            PfRateDTO row = ((System.Windows.Documents.Hyperlink)e.OriginalSource).DataContext as PfRateDTO;
            if (row == null) return;
            // Copying the row into the form saves nothing. Because btnSaveRate_Click matches on
            // the date, changing the date here and saving adds a new rate instead of moving this
            // one.
            chkActive.IsChecked = row.isactive;
            dtEffective.SelectedDate = row.startdate;
            txtSeniorAge.Text = row.seniorage.ToString();
            numEmployeePf.Text = row.employee.ToString();
            numEmployeePfSenior.Text = row.employeesenior.ToString();
            numEmployerPf.Text = row.employer.ToString();
            numEmployerPfSenior.Text = row.employersenior.ToString();
            numPension.Text = row.pension.ToString();
            numPensionSenior.Text = row.pensionsenior.ToString();
            numEmployeePfMaxSalary.Text = row.maxemployee.ToString();
            numEmployerPfMaxSalary.Text = row.maxemployer.ToString();
            numEmployerPensionMaxSalary.Text = row.maxpension.ToString();
            numEdliMaxSalary.Text = row.maxedli.ToString();
        }

        /// <summary>
        /// Delete an rate from the grid
        /// </summary>
        private void DeleteRateColumn_Click(object sender, RoutedEventArgs e)
        {
            PfRateDTO row = ((System.Windows.Documents.Hyperlink)e.OriginalSource).DataContext as PfRateDTO;
            if (row == null) return;
            // The YesNo buttons leave only Yes to continue past the No check below.
            MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this item?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No) return;
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // The row is looked up by id in this context, because Remove needs an entity
                    // the context tracks. A row that no longer exists produces the toast instead
                    // of an exception.
                    PfRate found = db.PfRates.Find(row.id);
                    if (found == null)
                    {
                        EnVar.toastNotifier.ShowError("Item not found. Please try again.");
                    }
                    else
                    {
                        db.PfRates.Remove(found);
                        db.SaveChanges();
                    }
                    // Reloading runs in both branches, so a missing row also drops out of the
                    // grid, and the form shows the newest remaining rate.
                    LoadRates();
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionPF | DeleteColumn_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region #=====> TAB TWO <=====#

        /// <summary>
        /// Load salary components and their PF applicability on user clicking tab 2
        /// </summary>
        private void tab2_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus is a routed event that also fires when focus moves between controls inside
            // the tab, so the list is loaded only once. After that, in-memory changes survive tab
            // switches. If the query returns no rows, it runs again on every focus.
            if (components != null && components.Count > 0) return;
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // This is a left outer join. SelectMany over the matching PfComponents with
                    // DefaultIfEmpty yields a null ec for a component with no link, which becomes
                    // applicable false. The comptype chain maps one-letter codes to labels; for
                    // example, R gives Rate Based, and any other code, including null, falls
                    // through to Manual.
                    components = db.Components.SelectMany(sc => db.PfComponents.Where(a => a.ComponentId == sc.Id).DefaultIfEmpty(), (sc, ec) => new ComponentDTO
                    {
                        id = sc.Id,
                        name = sc.Name,
                        alias = sc.Alias,
                        comptype = sc.CompType == "F" ? "Fixed" : sc.CompType == "R" ? "Rate Based" : sc.CompType == "T" ? "Time Linked" : sc.CompType == "C" ? "Calculated Rate" : sc.CompType == "S" ? "System Defined" : "Manual",
                        applicable = ec == null ? false : true
                    }).ToList();
                    // The grid is bound to the same list that BtnSaveComponents_Click iterates.
                    ComponentGrid.ItemsSource = components;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionPF | tab2_GotFocus | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Data-transfer object for PF salary components
        /// </summary>
        public class ComponentDTO
        {
            public int id { get; set; }
            public String name { get; set; }
            public String alias { get; set; }
            public String comptype { get; set; }
            public bool applicable { get; set; }
        }


        #endregion

        #region #=====> TAB THREE <=====#

        /// <summary>
        /// Load locations on user clicking tab 3
        /// </summary>
        private void tab3_GotFocus(object sender, RoutedEventArgs e)
        {
            // The same load-once guard as tab 2 applies: later focus events keep the in-memory
            // list and its changes.
            if (locations != null && locations.Count > 0) return;
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Applicability is read straight from each Location's PFApplicable flag, which
                    // BtnSaveLocation_Click writes back.
                    locations = db.Locations.Select(l => new LocationDTO
                    {
                        id = l.Id,
                        name = l.Name,
                        applicable = l.PFApplicable

                    }).ToList();
                    LocationGrid.ItemsSource = locations;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionPF | tabl3_GotFocus | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// DTO for PF location applicability
        /// </summary>
        public class LocationDTO
        {
            public int id { get; set; }
            public String name { get; set; }
            public bool applicable { get; set; }
        }

        #endregion

        #region #=====> TAB FOUR <=====#

        /// <summary>
        /// Load employee names and linked UAN on user clicking tab 4
        /// </summary>
        private void tab4_GotFocus(object sender, RoutedEventArgs e)
        {
            // The full list loads only on first focus; the empty-only checkbox calls LoadNumbers
            // directly to filter again.
            if (numbers != null && numbers.Count > 0) return;
            LoadNumbers(false);
        }

        /// <summary>
        /// When emptyOnly is false, every employee returned by GetEmployeesWithActiveProfile is
        /// kept; when true, only those whose Uan is null, empty or whitespace are kept. The result
        /// replaces numbers, which is the list the save button writes.
        /// </summary>
        private void LoadNumbers(bool emptyOnly)
        {
            try
            {
                // Each source row supplies the Employee plus its Department and Designation, which
                // are flattened into one grid row.
                numbers = Classes.DbFunctions.GetEmployeesWithActiveProfile()
                    .Where(a => emptyOnly == false || string.IsNullOrWhiteSpace(a.Employee.Uan))
                    .Select(a => new NumberDTO()
                    {
                        id = a.Employee.Id,
                        name = a.Employee.DisplayName,
                        department = a.Department,
                        designation = a.Designation,
                        uan = a.Employee.Uan
                    })
                    .ToList();
                // Clearing ItemsSource first makes the grid rebind to the new list.
                EmployeeGrid.ItemsSource = null;
                EmployeeGrid.ItemsSource = numbers;
            }
            catch (Exception e1)
            {
                Logger.LogIt("error", "winDeductionPF | LoadNumbers | " + e1.Message);
                MessageBox.Show("A problem occurred.\n" + e1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// DTO for employee PF numbers (UAN)
        /// </summary>
        public class NumberDTO
        {
            public int id { get; set; }
            public String name { get; set; }
            public String department { get; set; }
            public String designation { get; set; }
            public String uan { get; set; }
        }

        #endregion

        #region #=====> SAVE BUTTONS, ET CETERA <=====#

        /// <summary>
        /// Save changes made to PF rates
        /// </summary>
        private void btnSaveRate_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in form order and stop at the first failure. Each one focuses tab 1 and
            // then the failing field, so the user lands on it. Nothing is written until every
            // field passes.
            if (!dtEffective.SelectedDate.HasValue)
            {
                EnVar.toastNotifier.ShowWarning("Please select an effective date");
                tab1.Focus();
                dtEffective.Focus();
                return;
            }
            // Senior age must parse as a short and be zero or more; a blank field or text such as
            // 58.5 fails TryParse.
            if (short.TryParse(txtSeniorAge.Text, out short seniorage) == false || seniorage < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid Senior Age");
                tab1.Focus();
                txtSeniorAge.Focus();
                return;
            }
            // Percentages accept any non-negative decimal; this method checks no upper bound.
            if (decimal.TryParse(numEmployeePf.Text, out decimal employee) == false || employee < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid Employee contribution");
                tab1.Focus();
                numEmployeePf.Focus();
                return;
            }
            if (decimal.TryParse(numEmployeePfSenior.Text, out decimal employeesenior) == false || employeesenior < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid Employee Senior contribution");
                tab1.Focus();
                numEmployeePfSenior.Focus();
                return;
            }
            if (decimal.TryParse(numEmployerPf.Text, out decimal employer) == false || employer < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid Employer contribution");
                tab1.Focus();
                numEmployerPf.Focus();
                return;
            }
            if (decimal.TryParse(numEmployerPfSenior.Text, out decimal employersenior) == false || employersenior < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid Employer Senior contribution");
                tab1.Focus();
                numEmployerPfSenior.Focus();
                return;
            }
            if (decimal.TryParse(numPension.Text, out decimal pension) == false || pension < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid Employer contribution");
                tab1.Focus();
                numPension.Focus();
                return;
            }
            if (decimal.TryParse(numPensionSenior.Text, out decimal pensionsenior) == false || pensionsenior < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid Employer contribution");
                tab1.Focus();
                numPensionSenior.Focus();
                return;
            }
            // Salary ceilings must be whole numbers, so an entry such as 1000.50 fails
            // int.TryParse and is rejected.
            if (int.TryParse(numEmployeePfMaxSalary.Text, out int maxemployee) == false || maxemployee < 0)
            {
                EnVar.toastNotifier.ShowError("Please enter a valid Max Salary for Employee");
                tab1.Focus();
                numEmployeePfMaxSalary.Focus();
                return;
            }
            if (int.TryParse(numEmployerPfMaxSalary.Text, out int maxemployer) == false || maxemployer < 0)
            {
                EnVar.toastNotifier.ShowError("Please enter a valid Max Salary for Employer");
                tab1.Focus();
                numEmployerPfMaxSalary.Focus();
                return;
            }
            if (int.TryParse(numEmployerPensionMaxSalary.Text, out int maxpension) == false || maxpension < 0)
            {
                EnVar.toastNotifier.ShowError("Please enter a valid Max Salary for Pension");
                tab1.Focus();
                numEmployerPensionMaxSalary.Focus();
                return;
            }
            if (int.TryParse(numEdliMaxSalary.Text, out int maxedli) == false || maxedli < 0)
            {
                EnVar.toastNotifier.ShowError("Please enter a valid Max Salary for EDLI");
                tab1.Focus();
                numEdliMaxSalary.Focus();
                return;
            }
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // SelectedDate was checked for a value at the top, so this conversion does not
                    // receive null.
                    DateTime dateeffective = Convert.ToDateTime(dtEffective.SelectedDate);
                    // The effective date is the lookup key. FirstOrDefault takes the first match
                    // if several records share the date.
                    PfRate found = db.PfRates.Where(a => a.StartDate == dateeffective).FirstOrDefault();
                    if (found == null)
                    {
                        PfRate rate = new PfRate
                        {
                            IsActive = chkActive.IsChecked.Value,
                            StartDate = Convert.ToDateTime(dtEffective.SelectedDate),
                            SeniorAge = seniorage,
                            EmployeePfPercent = employee,
                            EmployeePfPercentSenior = employeesenior,
                            EmployerPfPercent = employer,
                            EmployerPfPercentSenior = employersenior,
                            EmployerPensionPercent = pension,
                            EmployerPensionPercentSenior = pensionsenior,
                            EmployeePfMaxSalary = maxemployee,
                            EmployerPfMaxSalary = maxemployer,
                            EmployerPensionMaxSalary = maxpension,
                            EdliMaxSalary = maxedli
                        };
                        db.PfRates.Add(rate);
                    }
                    else
                    {
                        // Updating an existing date overwrites every field, IsActive included.
                        // StartDate is written back with the value it was matched on.
                        found.IsActive = chkActive.IsChecked.Value;
                        found.StartDate = Convert.ToDateTime(dtEffective.SelectedDate);
                        found.SeniorAge = seniorage;
                        found.EmployeePfPercent = employee;
                        found.EmployeePfPercentSenior = employeesenior;
                        found.EmployerPfPercent = employer;
                        found.EmployerPfPercentSenior = employersenior;
                        found.EmployerPensionPercent = pension;
                        found.EmployerPensionPercentSenior = pensionsenior;
                        found.EmployeePfMaxSalary = maxemployee;
                        found.EmployerPfMaxSalary = maxemployer;
                        found.EmployerPensionMaxSalary = maxpension;
                        found.EdliMaxSalary = maxedli;
                        // The entity was loaded by this context, so it is already tracked; the
                        // explicit Modified state marks all its columns for update.
                        db.Entry(found).State = EntityState.Modified;
                    }
                    // After a successful save, the grid and form reload, leaving the newest rate
                    // in the fields.
                    db.SaveChanges();
                    EnVar.toastNotifier.ShowInformation("PF rates successfully updated");
                    LoadRates();
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionPF | btnSaveRate_Click | " + ex.Message);
                MessageBox.Show("A problem occurred while saving.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Save/ Build PF salary components
        /// </summary>
        private void BtnSaveComponents_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // All existing links are removed, and only checked components are added back.
                    // Both steps are committed by the single SaveChanges below, so an exception
                    // there leaves the table as it was.
                    db.PfComponents.RemoveRange(db.PfComponents);
                    foreach (ComponentDTO component in components)
                    {
                        if (component.applicable)
                            db.PfComponents.Add(new PfComponent { ComponentId = component.id });
                    }
                    db.SaveChanges();
                    EnVar.toastNotifier.ShowInformation("PF Salary Components successfully updated");
                }

            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionPF | BtnSaveComponents_Click | " + ex.Message);
                MessageBox.Show("A problem occurred saving.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Save/ Build PF locations
        /// </summary>
        private void BtnSaveLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Every loaded location is written back, changed or not; an id that Find
                    // cannot locate is skipped.
                    foreach (LocationDTO location in locations)
                    {
                        Location found = db.Locations.Find(location.id);
                        if (found != null)
                        {
                            found.PFApplicable = location.applicable;
                            db.Entry(found).State = System.Data.Entity.EntityState.Modified;
                        }
                    }
                    // One SaveChanges commits all locations together.
                    db.SaveChanges();
                }
                EnVar.toastNotifier.ShowInformation("PF locations successfully updated");
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionPF | BtnSaveLocation_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Show employees with no UAN
        /// </summary>
        private void chkIpEmptyOnly_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; comparing it with true treats null (indeterminate) as
            // unchecked.
            if (chkIpEmptyOnly.IsChecked == true)
                LoadNumbers(true);
            else
                LoadNumbers(false);
        }

        /// <summary>
        /// Save/ Build PF numbers (UAN)
        /// </summary>
        private void BtnSaveNumbers_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each employee gets its own context and SaveChanges. An exception partway through
                // therefore leaves the earlier employees saved, skips the rest, and the success
                // toast is not shown.
                foreach (NumberDTO number in numbers)
                {
                    using (AppDbContext db = new AppDbContext())
                    {
                        Employee found = db.Employees.Where(a => a.Id == number.id).FirstOrDefault();
                        if (found != null)
                        {
                            // The UAN is copied exactly as it stands in the row, including empty
                            // or whitespace values.
                            found.Uan = number.uan;
                            db.Entry(found).State = System.Data.Entity.EntityState.Modified;
                        }
                        db.SaveChanges();
                    }
                }
                EnVar.toastNotifier.ShowInformation("PF numbers successfully updated");
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionPF | BtnSaveNumbers_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Close this dialog
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the MainWindow before this window closes.
            Application.Current.Windows.OfType<MainWindow>().FirstOrDefault().Focus();
            Close();
        }
        #endregion
    }
}
