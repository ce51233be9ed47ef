/*
 * Shows and edits income tax settings across four tabs: tax rate slabs for a chosen financial-year
 * end date, per-component tax flags, per-location applicability and metro flags, and employee PAN
 * values. Each tab fills a list field of nested DTO objects from the database and binds it to a
 * grid, so grid edits change those objects and the save handlers write the lists back. Tabs two to
 * four load on first focus and keep their list afterwards, while the rates list is rebuilt from
 * the selected date on demand.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ToastNotifications.Messages;

namespace lorvonex
{
    public partial class winDeductionIncomeTax : Window
    {
        /// <summary>
        /// One displayed tax slab; incabove, fixamount and taxper are copied from the rate row's
        /// Above, FixedAmount and Percent, while scheme and category hold display text.
        /// </summary>
        public class ItRateDTO
        {
            public string scheme { get; set; }
            public string category { get; set; }
            public int incabove { get; set; }
            public int fixamount { get; set; }
            public decimal taxper { get; set; }
        }

        /// <summary>
        /// Grid row for one salary component; the boolean flags mirror its IncomeTaxComponents row
        /// and are all false when it has none.
        /// </summary>
        public class ComponentDTO
        {
            public int id { get; set; }
            public string name { get; set; }
            public string comptype { get; set; }
            public bool basic { get; set; }
            public bool hra { get; set; }
            public bool perk { get; set; }
            public bool profit { get; set; }
            public bool entall { get; set; }
            public bool exempt { get; set; }
            public bool exemptalt { get; set; }
        }

        public class LocationDTO
        {
            public int id { get; set; }
            public string name { get; set; }
            public bool applicable { get; set; }
            public bool metro { get; set; }
        }

        public class NumberDTO
        {
            public int id { get; set; }
            public string name { get; set; }
            public string department { get; set; }
            public string designation { get; set; }
            public string pan { get; set; }
        }

        /// <summary>
        /// Grid sources; an empty list means the tab has not loaded yet or found nothing, which the
        /// GotFocus guards use to decide whether to query.
        /// </summary>
        private List<ItRateDTO> itRates = new List<ItRateDTO>();
        private List<ComponentDTO> components = new List<ComponentDTO>();
        private List<LocationDTO> locations = new List<LocationDTO>();
        private List<NumberDTO> numbers = new List<NumberDTO>();

        public winDeductionIncomeTax()
        {
            InitializeComponent();
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Each distinct end date becomes a formatted string item; LoadRates later
                    // converts the selected string back with Convert.ToDateTime, so this format
                    // must stay parseable.
                    var fyEndDates = (from r in db.IncomeTaxRates select r.FyEndDate).Distinct().ToList();
                    foreach (var fy in fyEndDates)
                        cmbFyDate.Items.Add(fy.ToString("MMM dd, yyyy"));
                }
            }
            catch (Exception) { }

            // This code selects no item, so LoadRates returns at once unless a selection already
            // exists.
            LoadRates();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The grid is cleared before the selection check, so with no date selected it is left
            // empty rather than showing the previous date's rates.
            itRates.Clear();
            gridRates.ItemsSource = null;
            if (cmbFyDate.SelectedIndex < 0)
                return;
            LoadRates();
        }

        private void LoadRates()
        {
            if (cmbFyDate.SelectedIndex < 0)
                return;

            // SelectedValue is the formatted string added in Window_Loaded; converting it back
            // gives the end date to match exactly.
            DateTime fyEndDate = Convert.ToDateTime(cmbFyDate.SelectedValue);
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    this.itRates = (from r in db.IncomeTaxRates
                                    where r.FyEndDate == fyEndDate
                                    select new ItRateDTO()
                                    {
                                        // Alternate true maps to "Without Deductions"; category
                                        // "J" maps to under 60, "S1" to 60 to 80, and any other
                                        // code to over 80. Sorting runs on these display strings,
                                        // so rows group by scheme, then category, with slabs
                                        // ascending by incabove within each group.
                                        scheme = r.Alternate == true ? "Without Deductions" : "With Deductions",
                                        category = r.Category == "J" ? "< 60 Yr." : r.Category == "S1" ? "< 80 Yr. but > 60 Yr." : "> 80 Yr.",
                                        incabove = r.Above,
                                        fixamount = r.FixedAmount,
                                        taxper = r.Percent,
                                    }).OrderByDescending(a => a.scheme).ThenBy(a => a.category).ThenBy(a => a.incabove).ToList();
                    // Resetting to null first makes the grid drop its old rows before binding the
                    // new list.
                    gridRates.ItemsSource = null;
                    gridRates.ItemsSource = itRates;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionIncomeTax | LoadRates | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void tab2_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from controls inside the tab, so this guard stops each click in
            // the grid from requerying and discarding unsaved edits; an empty result is queried
            // again on the next focus.
            if (this.components != null && this.components.Count > 0)
                return;
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Left join: DefaultIfEmpty yields a null ec for components without an
                    // IncomeTaxComponents row, so each such component still appears, with every
                    // flag false. CompType codes F, R, T, C and S map to display names, and any
                    // other code shows as Manual.
                    this.components = (from sc in db.Components
                                       from ec in db.IncomeTaxComponents.Where(a => a.ComponentId == sc.Id).DefaultIfEmpty()
                                       select new ComponentDTO()
                                       {
                                           id = sc.Id,
                                           name = sc.Name,
                                           comptype = sc.CompType == "F" ? "Fixed" : sc.CompType == "R" ? "Rate Based" : sc.CompType == "T" ? "Time Linked" : sc.CompType == "C" ? "Calculated Rate" : sc.CompType == "S" ? "System" : "Manual",
                                           basic = ec != null ? ec.Basic : false,
                                           hra = ec != null ? ec.Hra : false,
                                           profit = ec != null ? ec.Profit : false,
                                           perk = ec != null ? ec.Perk : false,
                                           entall = ec != null ? ec.EntAll : false,
                                           exempt = ec != null ? ec.Exempt : false,
                                           exemptalt = ec != null ? ec.ExemptAltScheme : false,
                                       }).ToList();
                    this.ComponentGrid.ItemsSource = this.components;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionIncomeTax | tab2_GotFocus | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void tab3_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.locations != null && this.locations.Count > 0)
                return;
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // applicable and metro carry the location's ITaxApplicable and ITaxMetro
                    // flags, which BtnSaveLocation_Click writes back by id.
                    this.locations = (from l in db.Locations
                                      select new LocationDTO()
                                      {
                                          id = l.Id,
                                          name = l.Name,
                                          applicable = l.ITaxApplicable,
                                          metro = l.ITaxMetro,
                                      }).ToList();
                    this.LocationGrid.ItemsSource = this.locations;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionIncomeTax | tabl3_GotFocus | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void tab4_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.numbers != null && this.numbers.Count > 0)
                return;

            // First load lists all employees; the empty-PAN filter is applied only through the
            // checkbox.
            LoadNumbers(false);
        }

        private void LoadNumbers(bool emptyOnly)
        {
            try
            {
                // With emptyOnly true, only employees whose Pan is null, empty or whitespace are
                // kept; otherwise every employee from GetEmployeesWithActiveProfile is listed.
                numbers = Classes.DbFunctions.GetEmployeesWithActiveProfile()
                    .Where(a => emptyOnly == false || string.IsNullOrWhiteSpace(a.Employee.Pan))
                    .Select(a => new NumberDTO()
                    {
                        id = a.Employee.Id,
                        name = a.Employee.DisplayName,
                        department = a.Department,
                        designation = a.Designation,
                        pan = a.Employee.Pan
                    })
                    .ToList();
                EmployeeGrid.ItemsSource = null;
                EmployeeGrid.ItemsSource = numbers;
            }
            catch (Exception e1)
            {
                Logger.LogIt("error", "winDeductionIncomeTax | LoadNumbers | " + e1.Message);
                MessageBox.Show("A problem occurred.\n" + e1.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnSaveComponents_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Validates and queues every component in one pass; a failed check returns
                    // before SaveChanges, so the disposed context discards the rows already added
                    // and nothing is written.
                    foreach (var sc in this.components)
                    {
                        int checkedCount = 0;
                        if (sc.basic) checkedCount++;
                        if (sc.hra) checkedCount++;
                        if (sc.profit) checkedCount++;
                        if (sc.perk) checkedCount++;
                        if (sc.entall) checkedCount++;
                        // Exempt and its alternate-scheme variant count as one choice, so a
                        // component with both Exempt and ExemptAlt passes, while Basic plus Hra
                        // gives a count of 2 and is rejected.
                        if (sc.exempt || sc.exemptalt) checkedCount++;
                        if (checkedCount > 1)
                        {
                            MessageBox.Show("Please select only one from 'Basic', 'HRA', 'Profits', 'Perks', 'Entertainment Allowance' for " + sc.name, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        var etc = new IncomeTaxComponent()
                        {
                            ComponentId = sc.id,
                            Basic = sc.basic,
                            Hra = sc.hra,
                            Profit = sc.profit,
                            Perk = sc.perk,
                            EntAll = sc.entall,
                            Exempt = sc.exempt,
                            ExemptAltScheme = sc.exemptalt,
                        };
                        db.IncomeTaxComponents.Add(etc);
                    }

                    // ToList queries the database, so it returns only the stored rows and not the
                    // new entities added above; the single SaveChanges then deletes every old row
                    // and inserts the replacement set together.
                    db.IncomeTaxComponents.RemoveRange(db.IncomeTaxComponents.ToList());
                    db.SaveChanges();
                    EnVar.toastNotifier.ShowInformation("Income Tax Salary Components successfully updated");
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionIncomeTax | BtnSaveComponents_Click | " + ex.Message);
                MessageBox.Show("A problem occurred saving.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnSaveLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Writes back every loaded location and skips ids that Find no longer returns;
                    // if tab 3 was never opened the list is empty and nothing changes.
                    foreach (var pc in this.locations)
                    {
                        var outC = db.Locations.Find(pc.id);
                        if (outC != null)
                        {
                            outC.ITaxApplicable = pc.applicable;
                            outC.ITaxMetro = pc.metro;
                            db.Entry(outC).State = System.Data.Entity.EntityState.Modified;
                        }
                    }
                    db.SaveChanges();
                }
                EnVar.toastNotifier.ShowInformation("Income Tax locations successfully updated");
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionIncomeTax | BtnSaveLocation_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void chkIpEmptyOnly_Click(object sender, RoutedEventArgs e)
        {
            // Reloading replaces the numbers list, so PAN edits not yet saved are lost when the
            // checkbox is toggled.
            if (chkIpEmptyOnly.IsChecked == true)
                LoadNumbers(true);
            else
                LoadNumbers(false);
        }

        private void BtnSaveNumbers_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each employee is saved in its own context and SaveChanges call, so an exception
                // partway leaves earlier PAN values stored and later ones unchanged; with the
                // empty-only filter on, only the listed employees are written.
                foreach (var ov in numbers)
                {
                    using (AppDbContext db = new AppDbContext())
                    {
                        var rc = db.Employees.Where(a => a.Id == ov.id).FirstOrDefault();
                        if (rc != null)
                        {
                            rc.Pan = ov.pan;
                            db.Entry(rc).State = System.Data.Entity.EntityState.Modified;
                        }
                        db.SaveChanges();
                    }
                }
                EnVar.toastNotifier.ShowInformation("PAN numbers successfully updated");
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winDeductionIncomeTax | BtnSaveNumbers_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Returns focus to the main window before this one closes.
            App.Current.Windows.OfType<MainWindow>().FirstOrDefault().Focus();
            this.Close();
        }
    }
}
