/*
 * A WPF window for editing ESI deduction settings across four tabs: dated rate records, the salary
 * components that count toward ESI, the locations where ESI applies, and employee ESI numbers.
 * Each tab fills a list field of DTOs and binds it to a grid, and that tab's save button reads the
 * same list back and writes it through a new AppDbContext. Rates load when the window loads. The
 * other tabs load the first time they get focus and stay cached in their fields, except the
 * numbers list, which the filter checkbox reloads. Saving a rate is keyed by its effective date,
 * so reusing a date overwrites that record.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using lorvonex.Models;

namespace lorvonex
{
    public partial class winDeductionESI : Window
    {
        /// <summary>
        /// Rebuilt on every LoadRates call and ordered newest start date first, so its first
        /// element is the most recent rate.
        /// </summary>
        private List<EsiRateDTO> esiRates = new List<EsiRateDTO>();
        /// <summary>
        /// Filled once by tab2_GotFocus. If the query returns no rows, the list stays empty and the
        /// query runs again on the next focus.
        /// </summary>
        private List<ComponentDTO> components = new List<ComponentDTO>();
        private List<LocationDTO> locations = new List<LocationDTO>();
        /// <summary>
        /// May hold only employees without an ESI number when the filter is on, and
        /// BtnSaveNumbers_Click writes back only the employees in this list.
        /// </summary>
        private List<NumberDTO> numbers = new List<NumberDTO>();

        public winDeductionESI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the title label drag the borderless window. DragMove needs the left button to be
        /// down, so other buttons are ignored.
        /// </summary>
        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadRates();
        }

        #region TAB 1 — ESI RATES

        /// <summary>
        /// Resets the editor to blank and zero values first, so an empty table or a failed query
        /// leaves a clean form. It then fills the editor from the newest record. Failures here are
        /// only logged and no message is shown.
        /// </summary>
        private void LoadRates()
        {
            chkActive.IsChecked = false;
            dtEffective.SelectedDate = null;
            numEmployee.Text = "0";
            numEmployer.Text = "0";
            numCeiling.Text = "0";

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    esiRates = db.EsiRates
                        .Select(r => new EsiRateDTO()
                        {
                            id = r.Id,
                            isactive = r.IsActive,
                            startdate = r.StartDate,
                            employee = r.Employee,
                            employer = r.Employer,
                            ceiling = r.Ceiling,
                            edit = "Edit",
                            delete = "Delete"
                        })
                        .OrderByDescending(a => a.startdate)
                        .ToList();

                    // Done after ToList because a formatted, culture-specific ToString cannot be
                    // translated into the database query. For example, a start date on the 5th of
                    // March shows as 05/03 followed by the four-digit year.
                    esiRates.ForEach(a => a.datedisplay = a.startdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));

                    // Clearing the source first makes the grid drop its old rows before it binds
                    // the new list.
                    gridEsiRates.ItemsSource = null;
                    gridEsiRates.ItemsSource = esiRates;

                    if (esiRates.Count > 0)
                    {
                        chkActive.IsChecked = esiRates.First().isactive;
                        dtEffective.SelectedDate = esiRates.First().startdate;
                        numEmployee.Text = esiRates.First().employee.ToString();
                        numEmployer.Text = esiRates.First().employer.ToString();
                        numCeiling.Text = esiRates.First().ceiling.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                Classes.Logger.LogIt("error", "winDeductionESI | LoadRates | " + e.Message);
            }
        }

        /// <summary>
        /// Copies the clicked row into the editor without saving anything. A later save matches
        /// records by date, so changing the date in the editor before saving adds a new record
        /// instead of moving the edited one.
        /// </summary>
        private void EditRateColumn_Click(object sender, RoutedEventArgs e)
        {
            var editedEsiRate = ((System.Windows.Documents.Hyperlink)e.OriginalSource).DataContext as EsiRateDTO;
            if (editedEsiRate == null) return;
            chkActive.IsChecked = editedEsiRate.isactive;
            dtEffective.SelectedDate = editedEsiRate.startdate;
            numEmployee.Text = editedEsiRate.employee.ToString();
            numEmployer.Text = editedEsiRate.employer.ToString();
            numCeiling.Text = editedEsiRate.ceiling.ToString();
        }

        /// <summary>
        /// Asks for confirmation, then looks the rate up again by id in a new context. A row
        /// already gone from the table produces a toast instead of an exception.
        /// </summary>
        private void DeleteRateColumn_Click(object sender, RoutedEventArgs e)
        {
            var deletedEsiRate = ((System.Windows.Documents.Hyperlink)e.OriginalSource).DataContext as EsiRateDTO;
            if (deletedEsiRate == null) return;

            MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this item?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No) return;

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    var rate = db.EsiRates.Find(deletedEsiRate.id);
                    if (rate == null)
                    {
                        ToastNotifications.Messages.ErrorExtensions.ShowError(Classes.EnVar.toastNotifier, "Item not found. Please try again.");
                    }
                    else
                    {
                        db.EsiRates.Remove(rate);
                        db.SaveChanges();
                    }

                    // Runs whether or not the row was found, so the grid and editor always match
                    // the table afterwards.
                    LoadRates();
                }
            }
            catch (Exception e1)
            {
                Classes.Logger.LogIt("error", "winDeductionESI | DeleteColumn_Click | " + e1.Message);
                MessageBox.Show("A problem occurred.\n" + e1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region TAB 2 — ESI COMPONENTS

        /// <summary>
        /// GotFocus is a bubbling routed event, so it also fires when controls inside the tab take
        /// focus. The guard below limits the query to the first successful load.
        /// </summary>
        private void tab2_GotFocus(object sender, RoutedEventArgs e)
        {
            if (components != null && components.Count > 0) return;

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Left outer join: every component appears, and applicable is true when an
                    // EsiComponents row references it. The type code becomes a label, for example
                    // "R" becomes "Rate Based". Any code other than F, R, T, C or S, including
                    // null, shows as "Manual".
                    components = db.Components
                        .SelectMany(sc => db.EsiComponents.Where(a => a.ComponentId == sc.Id).DefaultIfEmpty(), (sc, ec) =>
                            new ComponentDTO
                            {
                                id = sc.Id,
                                name = sc.Name,
                                alias = sc.Alias,
                                comptype = sc.CompType == "F" ? "Fixed" : (sc.CompType == "R" ? "Rate Based" : (sc.CompType == "T" ? "Time Linked" : (sc.CompType == "C" ? "Calculated Rate" : (sc.CompType == "S" ? "System Defined" : "Manual")))),
                                applicable = ec == null ? false : true
                            })
                        .ToList();

                    ComponentGrid.ItemsSource = components;
                }
            }
            catch (Exception e1)
            {
                Classes.Logger.LogIt("error", "winDeductionESI | tab2_GotFocus | " + e1.Message);
                MessageBox.Show("A problem occurred.\n" + e1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Replaces the whole EsiComponents table. All rows are removed and one row is added for
        /// each component marked applicable, in a single SaveChanges, so the removal and the
        /// inserts are committed together. With an empty list, the table is left with no rows.
        /// </summary>
        private void BtnSaveComponents_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    db.EsiComponents.RemoveRange(db.EsiComponents);
                    foreach (ComponentDTO c in components)
                    {
                        if (c.applicable) db.EsiComponents.Add(new EsiComponent() { ComponentId = c.id });
                    }
                    db.SaveChanges();
                    ToastNotifications.Messages.InformationExtensions.ShowInformation(Classes.EnVar.toastNotifier, "ESI Salary Components successfully updated");
                }
            }
            catch (Exception e1)
            {
                Classes.Logger.LogIt("error", "winDeductionESI | BtnSaveComponents_Click | " + e1.Message);
                MessageBox.Show("A problem occurred saving.\n" + e1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region TAB 3 — ESI LOCATIONS

        /// <summary>
        /// ESI applicability is stored as a flag on each Location row itself rather than in a
        /// separate table.
        /// </summary>
        private void tab3_GotFocus(object sender, RoutedEventArgs e)
        {
            if (locations != null && locations.Count > 0) return;

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    locations = db.Locations
                        .Select(l => new LocationDTO()
                        {
                            id = l.Id,
                            name = l.Name,
                            applicable = l.ESIApplicable
                        })
                        .ToList();

                    LocationGrid.ItemsSource = locations;
                }
            }
            catch (Exception e1)
            {
                Classes.Logger.LogIt("error", "winDeductionESI | tabl3_GotFocus | " + e1.Message);
                MessageBox.Show("A problem occurred.\n" + e1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Finds each listed location by id and copies its flag back. Ids no longer in the table
        /// are skipped silently. All changes are committed in one SaveChanges after the loop.
        /// </summary>
        private void BtnSaveLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    foreach (LocationDTO l in locations)
                    {
                        Location location = db.Locations.Find(l.id);
                        if (location != null)
                        {
                            location.ESIApplicable = l.applicable;
                            // Marks the whole entity modified, so every column is written even
                            // when the flag did not change.
                            db.Entry(location).State = EntityState.Modified;
                        }
                    }
                    db.SaveChanges();
                }
                ToastNotifications.Messages.InformationExtensions.ShowInformation(Classes.EnVar.toastNotifier, "ESI locations successfully updated");
            }
            catch (Exception e1)
            {
                Classes.Logger.LogIt("error", "winDeductionESI | BtnSaveLocation_Click | " + e1.Message);
                MessageBox.Show("A problem occurred.\n" + e1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region TAB 4 — ESI NUMBERS

        /// <summary>
        /// The first load is always unfiltered. After that, only the checkbox reloads the list.
        /// </summary>
        private void tab4_GotFocus(object sender, RoutedEventArgs e)
        {
            if (numbers != null && numbers.Count > 0) return;
            LoadNumbers(false);
        }

        /// <summary>
        /// Reloads on every click. An indeterminate checkbox counts as unchecked.
        /// </summary>
        private void chkIpEmptyOnly_Click(object sender, RoutedEventArgs e)
        {
            if (chkIpEmptyOnly.IsChecked == true) LoadNumbers(true);
            else LoadNumbers(false);
        }

        /// <summary>
        /// With emptyOnly true, keeps only employees whose EsiNo is null, empty or whitespace; for
        /// example, "  " is kept. No context is opened here, because the data comes from
        /// Classes.DbFunctions.
        /// </summary>
        private void LoadNumbers(bool emptyOnly)
        {
            try
            {
                numbers = Classes.DbFunctions.GetEmployeesWithActiveProfile()
                    .Where(a => emptyOnly == false || string.IsNullOrWhiteSpace(a.Employee.EsiNo))
                    .Select(a => new NumberDTO()
                    {
                        id = a.Employee.Id,
                        name = a.Employee.DisplayName,
                        department = a.Department,
                        designation = a.Designation,
                        esinumber = a.Employee.EsiNo
                    })
                    .ToList();
                EmployeeGrid.ItemsSource = null;
                EmployeeGrid.ItemsSource = numbers;
            }
            catch (Exception e1)
            {
                Classes.Logger.LogIt("error", "winDeductionESI | LoadNumbers | " + e1.Message);
                MessageBox.Show("A problem occurred.\n" + e1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens a separate context and calls SaveChanges for each employee. An exception partway
        /// through leaves earlier employees saved and later ones unsaved. The list is not reloaded
        /// afterwards, so under the empty-only filter, employees just given numbers stay visible.
        /// The entered text is written as-is, including blanks.
        /// </summary>
        private void BtnSaveNumbers_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (NumberDTO n in numbers)
                {
                    using (AppDbContext db = new AppDbContext())
                    {
                        var emp = db.Employees.Where(a => a.Id == n.id).FirstOrDefault();
                        if (emp != null)
                        {
                            emp.EsiNo = n.esinumber;
                            db.Entry(emp).State = EntityState.Modified;
                        }
                        db.SaveChanges();
                    }
                }
                ToastNotifications.Messages.InformationExtensions.ShowInformation(Classes.EnVar.toastNotifier, "ESI Numbers successfully updated");
            }
            catch (Exception e1)
            {
                Classes.Logger.LogIt("error", "winDeductionESI | BtnSaveNumbers_Click | " + e1.Message);
                MessageBox.Show("A problem occurred.\n" + e1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        /// <summary>
        /// Validates in this order: the date is present, both contributions parse as non-negative
        /// decimals, and the ceiling parses as a non-negative integer; for example, "1.5" is
        /// rejected as a ceiling. The first failure shows a toast, brings the rates tab forward,
        /// focuses the field and stops.
        /// </summary>
        private void btnSaveRate_Click(object sender, RoutedEventArgs e)
        {
            if (dtEffective.SelectedDate == null)
            {
                ToastNotifications.Messages.WarningExtensions.ShowWarning(Classes.EnVar.toastNotifier, "Please select an effective date");
                // The tab is focused before the control so the field being focused is on the
                // visible tab.
                tab1.Focus();
                dtEffective.Focus();
                return;
            }

            decimal decVar;
            int intVar;

            if (decimal.TryParse(numEmployee.Text, out decVar) == false || decVar < 0)
            {
                ToastNotifications.Messages.WarningExtensions.ShowWarning(Classes.EnVar.toastNotifier, "Please enter a valid Employee contribution");
                tab1.Focus();
                numEmployee.Focus();
                return;
            }
            if (decimal.TryParse(numEmployer.Text, out decVar) == false || decVar < 0)
            {
                ToastNotifications.Messages.WarningExtensions.ShowWarning(Classes.EnVar.toastNotifier, "Please enter a valid Employer contribution");
                tab1.Focus();
                numEmployer.Focus();
                return;
            }
            if (int.TryParse(numCeiling.Text, out intVar) == false || intVar < 0)
            {
                // Unlike the other checks, this one raises an error toast rather than a warning.
                ToastNotifications.Messages.ErrorExtensions.ShowError(Classes.EnVar.toastNotifier, "Please enter a valid Wage Ceiling");
                tab1.Focus();
                numCeiling.Focus();
                return;
            }

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Looks for an existing record with exactly this start date. If one exists it
                    // is updated; otherwise a new record is added, so this method never creates
                    // two records with the same date.
                    DateTime dateeffective = Convert.ToDateTime(dtEffective.SelectedDate);
                    EsiRate newEsiRate = db.EsiRates.Where(a => a.StartDate == dateeffective).FirstOrDefault();
                    if (newEsiRate == null)
                    {
                        newEsiRate = new EsiRate()
                        {
                            IsActive = chkActive.IsChecked.Value,
                            StartDate = Convert.ToDateTime(dtEffective.SelectedDate),
                            Employee = Convert.ToDecimal(numEmployee.Text),
                            Employer = Convert.ToDecimal(numEmployer.Text),
                            Ceiling = Convert.ToInt32(numCeiling.Text)
                        };
                        db.EsiRates.Add(newEsiRate);
                    }
                    else
                    {
                        newEsiRate.IsActive = chkActive.IsChecked.Value;
                        // Reassigns the same date the record was matched on, so the key date does
                        // not change.
                        newEsiRate.StartDate = Convert.ToDateTime(dtEffective.SelectedDate);
                        newEsiRate.Employee = Convert.ToDecimal(numEmployee.Text);
                        newEsiRate.Employer = Convert.ToDecimal(numEmployer.Text);
                        newEsiRate.Ceiling = Convert.ToInt32(numCeiling.Text);
                        db.Entry(newEsiRate).State = EntityState.Modified;
                    }
                    db.SaveChanges();
                    ToastNotifications.Messages.InformationExtensions.ShowInformation(Classes.EnVar.toastNotifier, "ESI Rates successfully updated");
                    // The reload fills the editor from the newest-dated record, which is not
                    // necessarily the one just saved.
                    LoadRates();
                }
            }
            catch (Exception e1)
            {
                Classes.Logger.LogIt("error", "winDeductionESI | btnSaveRate_Click | " + e1.Message);
                MessageBox.Show("A problem occurred while saving.\n" + e1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Gives focus back to the first open MainWindow before this window closes.
            Application.Current.Windows.OfType<MainWindow>().FirstOrDefault().Focus();
            Close();
        }

        #region CLASSES

        /// <summary>
        /// Row model for the rates grid. edit and delete hold the link captions "Edit" and
        /// "Delete", and datedisplay is filled only after the query, in LoadRates.
        /// </summary>
        public class EsiRateDTO
        {
            public int id { get; set; }
            public bool isactive { get; set; }
            public DateTime startdate { get; set; }
            public string datedisplay { get; set; }
            public decimal employee { get; set; }
            public decimal employer { get; set; }
            public int ceiling { get; set; }

            public string edit { get; set; }
            public string delete { get; set; }
        }

        /// <summary>
        /// comptype holds the display label, not the stored code. applicable is the value
        /// BtnSaveComponents_Click reads to decide which rows to insert.
        /// </summary>
        public class ComponentDTO
        {
            public int id { get; set; }
            public string name { get; set; }
            public string alias { get; set; }
            public string comptype { get; set; }
            public bool applicable { get; set; }
        }

        /// <summary>
        /// Carries the Location ESIApplicable flag, which BtnSaveLocation_Click copies back by id.
        /// </summary>
        public class LocationDTO
        {
            public int id { get; set; }
            public string name { get; set; }
            public bool applicable { get; set; }
        }

        /// <summary>
        /// department and designation are only for display. BtnSaveNumbers_Click writes back only
        /// esinumber, matched by id.
        /// </summary>
        public class NumberDTO
        {
            public int id { get; set; }
            public string name { get; set; }
            public string department { get; set; }
            public string designation { get; set; }
            public string esinumber { get; set; }
        }

        #endregion
    }
}
