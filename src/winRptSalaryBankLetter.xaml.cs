/*
 * Lists net salary payments with employee bank details for one pay period and exports them to a
 * spreadsheet. On load, the period with the latest end date is selected. The previous and next
 * buttons move through periods via DbFunctions and clear the grid, so the rows shown always belong
 * to the displayed period. Generate joins month summaries to employees to build DataDTO rows,
 * keeps them in dataItems and binds them to the grid. Export writes dataItems, so it only produces
 * a file after Generate has filled the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    public partial class winRptSalaryBankLetter : Window
    {
        /// <summary>
        /// The currently selected period. It is null until loading finds one, and every button
        /// handler checks it before use.
        /// </summary>
        private Period period;
        /// <summary>
        /// Rows from the last Generate. Export writes this list rather than reading the grid's
        /// items.
        /// </summary>
        private List<DataDTO> dataItems = new List<DataDTO>();

        public winRptSalaryBankLetter()
        {
            InitializeComponent();
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    // If no period exists, FirstOrDefault returns null and the next line throws.
                    // The catch then shows the error, and period stays null, so the other buttons
                    // do nothing.
                    period = db.Periods.OrderByDescending(a => a.DateEnd).FirstOrDefault();
                    lblperiod.Content = period.Name;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptStatPF | Window_Loaded | " + ex.Message);
                MessageBox.Show("A problem occurred while loading period. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnPreviousPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;

            // A returned id of 0 means there is no earlier period, and the current selection is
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
                        // Clearing the grid means the export guard rejects stale rows until
                        // Generate is run for the new period.
                        gridData.ItemsSource = null;
                    }
                }
            }
        }

        private void btnNextPeriod_Click(object sender, RoutedEventArgs e)
        {

            if (period == null) return;

            // As with the previous button, an id of 0 leaves the current period selected.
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
            if (period == null)
            {
                MessageBox.Show("No period found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            dataItems = new List<DataDTO> { };

            using (var db = new AppDbContext())
            {
                // Only summaries whose net amount is above zero are kept. Each one is paired with
                // the employee whose Id matches its EmployeeId, copying that employee's bank
                // details.
                dataItems = db.MonthSummaries.Where(a => a.PeriodId == period.Id && a.NetAmount > 0).SelectMany(ec => db.Employees.Where(a => a.Id == ec.EmployeeId), (ec, emp) => new DataDTO
                {
                    id = emp.Id,
                    empname = emp.DisplayName,
                    bankname = emp.BankName,
                    bankifsc = emp.BankIfsc,
                    bankaccount = emp.BankAccountNumber,
                    netpayable = ec.NetAmount,
                }).Distinct().ToList();

                gridData.ItemsSource = dataItems;
            }
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            // An empty grid means Generate has not run for this period or found no payable rows.
            if (gridData.ItemsSource == null || gridData.Items.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Export();
        }

        private void Export()
        {
            var records = Functions.ConvertToDataTable(dataItems);
            // The five-character random suffix gives repeated exports of the same period different
            // file names. An empty path is treated as failure.
            var filepath = ExportExcel.FromTable(records, "Salary_Transfer_Bank_Letterr_" + period.Name + "_" + Functions.RandomString(5));

            if (!String.IsNullOrEmpty(filepath))
            {
                // UseShellExecute opens the file in the application associated with its type.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filepath) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("Unable to generate report. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Focus is handed back to the main window before this one closes.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }

        /// <summary>
        /// Row shape shown in the grid and passed to the table conversion for export.
        /// </summary>
        class DataDTO
        {
            public int id { get; set; }
            public string empname { get; set; }
            public string bankname { get; set; }
            public string bankifsc { get; set; }
            public string bankaccount { get; set; }
            public decimal netpayable { get; set; }
        }

    }
}
