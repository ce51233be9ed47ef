/*
 * Builds a per-employee income tax summary for one payroll period, shows it in a grid and exports
 * it to Excel. The window opens on the period with the latest end date, and the previous/next
 * buttons step between periods. Generate reads that period's tax computation lines, folds each
 * employee's lines into one row by their description text, and binds the list. Export writes that
 * same list, so it depends on Generate having run for the shown period. The `period` and
 * `dataItems` fields carry this state between handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using lorvonex.Models;
using Microsoft.Win32;
using lorvonex.Classes;
using System.Data;

namespace lorvonex
{
    public partial class winRptStatITax : Window
    {
        /// <summary>
        /// Stays null if loading fails or no period exists, and each button checks for that before
        /// doing anything.
        /// </summary>
        Period period;
        /// <summary>
        /// The rows bound to the grid; Export reads this list rather than the grid's items.
        /// </summary>
        List<DataDTO> dataItems = new List<DataDTO>();
        public winRptStatITax()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One summary row per employee; the amount fields stay zero until Generate's loop sums the
        /// matching computation lines.
        /// </summary>
        private class DataDTO
        {
            public int id { get; set; }
            public string empcode { get; set; }
            public string empname { get; set; }
            public string pan { get; set; }
            public int incsalary { get; set; }
            public int incother { get; set; }
            public int incgross { get; set; }
            public int deductions { get; set; }
            public int inctaxable { get; set; }
            public int taxyear { get; set; }
            public int taxmonth { get; set; }
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    // With no periods, FirstOrDefault gives null and the next line throws, so the
                    // catch shows the error and `period` stays null.
                    period = db.Periods.OrderByDescending(a => a.DateEnd).FirstOrDefault();
                    lblperiod.Content = period.Name;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptStatPTax | Window_Loaded | " + ex.Message);
                MessageBox.Show("A problem occurred while loading period. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnPreviousPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            // A returned id of 0 means there is no neighbouring period, and the current one is
            // kept.
            var id = DbFunctions.GetPreviousPeriod(period.Id);
            if (id != 0)
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(id);
                    if (period != null)
                    {
                        lblperiod.Content = period.Name;
                        // Clearing the grid keeps rows from the old period off screen, and it also
                        // makes the export check refuse until Generate runs again.
                        gridData.ItemsSource = null;
                    }
                }
            }
        }

        private void btnNextPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            var id = DbFunctions.GetNextPeriod(period.Id);
            if (id != 0)
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(id);
                    if (period != null)
                    {
                        lblperiod.Content = period.Name;
                        gridData.ItemsSource = null;
                    }
                }
            }
        }

        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            if(period == null)
            {
                MessageBox.Show("No period found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            dataItems = new List<DataDTO>();
            using (var db = new AppDbContext())
            {
                // The join yields one row for each computation line, so an employee with seven
                // lines appears seven times before Distinct.
                dataItems = db.IncomeTaxComputations.Where(a => a.PeriodId == period.Id).SelectMany(ec => db.Employees.Where(a => a.Id == ec.EmployeeId), (ec, emp) => new DataDTO
                {
                    id = emp.Id,
                    empcode = emp.EmployeeCode,
                    empname = emp.DisplayName,
                    pan = emp.Pan,
                    incsalary = 0,
                    incother = 0,
                    incgross = 0,
                    deductions = 0,
                    inctaxable = 0,
                    taxyear = 0,
                    taxmonth = 0
                }).Distinct().OrderBy(a=>a.empcode).ToList();

                foreach (var item in dataItems)
                {
                    // Fetches this employee's lines for the period once, and the sums below filter
                    // that in-memory list.
                    var computes = db.IncomeTaxComputations.Where(a => a.PeriodId == period.Id && a.EmployeeId == item.id).ToList();
                    if (computes == null || computes.Count == 0) dataItems.Remove(item);
                    // Each total adds every line whose description matches exactly; for example,
                    // lines of 30000 and 5000 give 35000, and no match gives 0 through
                    // DefaultIfEmpty.
                    item.incsalary = computes.Where(a => a.Description == "Income Taxable under 'Salaries'").Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                    item.incother = computes.Where(a => a.Description == "Income Taxable under 'Other Incomes'").Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                    item.incgross = computes.Where(a => a.Description == "Gross Taxable Income").Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                    item.deductions = computes.Where(a => a.Description == "Total Deductions under Chapter VI-A").Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                    item.inctaxable = computes.Where(a => a.Description == "Net Taxable Income").Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                    item.taxyear = computes.Where(a => a.Description == "Tax Payable").Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                    item.taxmonth = computes.Where(a => a.Description == "Total tax deduction for the month").Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                }
                gridData.ItemsSource = dataItems;
            }
            
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            // The check is against the grid, which the period buttons clear, so an old `dataItems`
            // list cannot be exported under a new period's name.
            if (gridData.ItemsSource == null || gridData.Items.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Export();
        }

        private void Export()
        {
            var table = Functions.ConvertToDataTable(dataItems);
            // The random 5-character suffix gives repeated exports of the same period different
            // file names.
            string file = ExportExcel.FromTable(table, "IT_Summary_" + period.Name + "_" + Functions.RandomString(5));
            // A null or empty path from the exporter is treated as failure.
            if (!String.IsNullOrEmpty(file))
            {
                // UseShellExecute lets the OS open the file in the program associated with its
                // type.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("Unable to generate report. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the main window before this one closes.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
