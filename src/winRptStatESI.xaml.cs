/*
 * Builds the ESI statement for one payroll period and exports it to Excel. Loading picks the
 * period with the latest DateEnd, and the previous and next buttons swap that period through
 * DbFunctions and clear the grid, so the report must be generated again before export. Generating
 * joins each ESI computation of the period to its employee, fills dataItems for the grid, and
 * copies a smaller returnItems list. The two export buttons then write one of these lists to a
 * workbook and open it.
 */
using NPOI.SS.Formula.Functions;
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq.Expressions;
using System.Globalization;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winRptStatESI.xaml
    /// </summary>
    public partial class winRptStatESI : Window
    {
        /// <summary>
        /// Currently selected period. It is null until Window_Loaded finds one, and every handler
        /// below checks it before use.
        /// </summary>
        Period period = null;
        /// <summary>
        /// Full rows shown in the grid and written by the plain Excel export.
        /// </summary>
        List<DataDTO> dataItems = new List<DataDTO>();
        /// <summary>
        /// Same rows without the contribution amounts, used by the return export; it is rebuilt
        /// together with dataItems on each generate.
        /// </summary>
        List<ReturnDTO> returnItems = new List<ReturnDTO>();

        public winRptStatESI()
        {
            InitializeComponent();
        }
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // With no periods at all FirstOrDefault gives null, so the next line throws
                    // and the catch reports the load problem. The other buttons then do nothing or
                    // warn, because period stays null.
                    period = db.Periods.OrderByDescending(a => a.DateEnd).FirstOrDefault();
                    lblperiod.Content = period.Name;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptSalaryRegister | Window_Loaded | " + ex.Message);
                MessageBox.Show("A problem occurred while loading period. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void btnPreviousPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            
            // An id of 0 is treated as no earlier period, and the current one stays in place.
            int id = DbFunctions.GetPreviousPeriod(period.Id);
            if (id != 0)
            {
                using (AppDbContext db = new AppDbContext())
                {
                    period = db.Periods.Find(id);
                    if (period != null)
                    {
                        lblperiod.Content = period.Name;
                        // Clearing the grid blocks export until the report is generated again, so
                        // an export can't pair old rows with the new period's name.
                        gridData.ItemsSource = null;
                    }
                }
            }
        }
        private void btnNextPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;

            int id = DbFunctions.GetNextPeriod(period.Id);
            if (id != 0)
            {
                using (AppDbContext db = new AppDbContext())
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

            dataItems = new List<DataDTO>();
            returnItems = new List<ReturnDTO>();

            using (AppDbContext db = new AppDbContext())
            {
                // Each computation row is joined to the employee with the same Id. A computation
                // with no matching employee yields no row.
                dataItems = db.EsiComputations.Where(a => a.PeriodId == period.Id)
                    .SelectMany(ec => db.Employees.Where(a => a.Id == ec.EmployeeId), (ec, emp) => new DataDTO
                    {
                        esino = emp.EsiNo,
                        empname = emp.DisplayName,
                        dayspaid = ec.DaysPaid,
                        wages = ec.Wages,
                        employee = ec.EmployeeContribution,
                        employer = ec.EmployerContribution,
                        reasoncode = ec.ReasonCode,
                        _doe = ec.DateOfExit,
                        doe = "",
                    }).ToList();


                    // Runs in memory after ToList. A missing exit date becomes an empty string;
                    // otherwise the date is written as day-month-year with dashes under the
                    // invariant culture, so the text doesn't change with the machine's locale.
                    dataItems.ForEach(a => a.doe = a._doe == null ? "" :
                    a._doe.Value.ToString("dd-MM-yyyy", DateTimeFormatInfo.InvariantInfo));

                // Copies every field except the two contributions and the raw exit date, so both
                // lists keep the same row order.
                foreach (var d in dataItems)
                {
                    returnItems.Add(new ReturnDTO {
                        esino = d.esino,
                        empname = d.empname,
                        dayspaid = d.dayspaid,
                        wages = d.wages,
                        reasoncode = d.reasoncode,
                        doe = d.doe
                    });
                }

                gridData.ItemsSource = dataItems;
            }
        }
        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            // Both export buttons share this guard. It also means period is set whenever Export
            // runs, because rows only exist after a generate for a non-null period.
            if (gridData.ItemsSource == null || gridData.Items.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Export(false);
        }
        private void btnExportReturn_Click(object sender, RoutedEventArgs e)
        {
            if (gridData.ItemsSource == null || gridData.Items.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Export(true);
        }
        /// <summary>
        /// isReturn picks returnItems, otherwise dataItems. Both lists are refilled only by
        /// btnGenerate_Click, and the grid check before the call keeps them matched with what is
        /// shown.
        /// </summary>
        private void Export(bool isReturn)
        {
            DataTable dt;

            if (isReturn)
            {
                dt = Functions.ConvertToDataTable(returnItems);
            }
            else
            {
                dt = Functions.ConvertToDataTable(dataItems);
            }            

            // Both kinds of export share the ESI_Return_ prefix plus the period name and a
            // 5-character suffix from Functions.RandomString. An empty path from FromTable is
            // treated as failure.
            string xlFilePath = ExportExcel.FromTable(dt, "ESI_Return_" + period.Name + "_" + Functions.RandomString(5));
            if (!string.IsNullOrEmpty(xlFilePath))
            {
                // UseShellExecute opens the file with the program the system associates with it.
                Process.Start(new ProcessStartInfo(xlFilePath) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("Unable to generate report. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            Close();
        }


        /// <summary>
        /// Grid row. _doe holds the raw exit date used for formatting, and doe holds the text that
        /// is shown and exported.
        /// </summary>
        public class DataDTO
        {
            public string esino { get; set; }
            public string empname { get; set; }
            public short dayspaid { get; set; }
            public int wages { get; set; }
            public int employee { get; set; }
            public int employer { get; set; }
            public string reasoncode { get; set; }
            public DateTime? _doe { get; set; }
            public string doe { get; set; }
        }

        /// <summary>
        /// Row shape for the return export: DataDTO without the contributions or the raw date.
        /// </summary>
        public class ReturnDTO
        {
            public string esino { get; set; }
            public string empname { get; set; }
            public short dayspaid { get; set; }
            public int wages { get; set; }
            public string reasoncode { get; set; }
            public string doe { get; set; }
        }

    }
}
