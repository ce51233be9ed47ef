/*
 * Shows a PF arrear statement for one pay period in a WPF window and exports it. On load it picks
 * the period with the latest end date, and the previous/next buttons move between periods through
 * DbFunctions. Generate queries the arrear records of the current period, joins them to employee
 * details, and puts the result into dataItems, which also feeds the grid. Both export buttons read
 * dataItems: one writes a spreadsheet through ExportExcel and the other writes a '#~#'-separated
 * text return. They only run once the grid holds rows, so Generate must come first after any
 * period change.
 */
using MaterialDesignThemes.Wpf;
using System.Data.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winRptStatPFArrear.xaml
    /// </summary>
    public partial class winRptStatPFArrear : Window
    {
        /// <summary>
        /// Current period shared by every handler; it stays null until Window_Loaded finds one, and
        /// navigation returns early while it is null.
        /// </summary>
        private Models.Period period;
        /// <summary>
        /// Rows from the last Generate; the grid's ItemsSource is this same list, and both exports
        /// read it rather than the grid.
        /// </summary>
        List<DataDTO> dataItems = new List<DataDTO>();
        /// <summary>
        /// One report row holding the employee's identity plus the wage bases and the three
        /// contribution amounts copied from one arrear record.
        /// </summary>
        private class DataDTO
        {
            public string uan { get; set; }
            public string empname { get; set; }
            public int pfwages { get; set; }
            public int pensionwages { get; set; }
            public int edliwages { get; set; }
            public int pfemployee { get; set; }
            public int pfemployer { get; set; }
            public int pension { get; set; }
        }

        public winRptStatPFArrear()
        {
            InitializeComponent();
        }
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is pressed, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (Models.AppDbContext db = new Models.AppDbContext())
                {
                    // The latest DateEnd wins, so the window opens on the most recent period.
                    period = db.Periods.OrderByDescending(a => a.DateEnd).FirstOrDefault();
                    lblperiod.Content = period.Name;
                }
            }
            catch (Exception ex)
            {
                Classes.Logger.LogIt("error", "winRptStatPFArrear | Window_Loaded | " + ex.Message);
                MessageBox.Show("A problem occurred while loading period. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnPreviousPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            int id = Classes.DbFunctions.GetPreviousPeriod(period.Id);
            // An id of 0 is taken to mean there is no earlier period, which leaves the current one
            // in place.
            if (id != 0)
            {
                using (Models.AppDbContext db = new Models.AppDbContext())
                {
                    period = db.Periods.Find(id);
                    if (period != null)
                    {
                        lblperiod.Content = period.Name;
                        // Clearing the grid makes both export buttons refuse until Generate is run
                        // for the new period, so rows from the old period can't be exported under
                        // the new period's name.
                        gridData.ItemsSource = null;
                    }
                }
            }
        }

        private void btnNextPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            int id = Classes.DbFunctions.GetNextPeriod(period.Id);
            // Same as the previous-period handler, with 0 meaning there is no later period.
            if (id != 0)
            {
                using (Models.AppDbContext db = new Models.AppDbContext())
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
            try
            {
                dataItems = new List<DataDTO>();
                using (Models.AppDbContext db = new Models.AppDbContext())
                {
                    dataItems = db.PfComputationArrears
                        .Where(a => a.PeriodId == period.Id)
                        .SelectMany(ec => db.Employees.Where(a => a.Id == ec.EmployeeId).DefaultIfEmpty(),
                                    (ec, emp) => new DataDTO
                                    {
                                        uan = emp.Uan,
                                        empname = emp.DisplayName,
                                        pfwages = ec.PfWages,
                                        pensionwages = ec.PensionWages,
                                        edliwages = ec.EdliWages,
                                        pfemployee = ec.EmployeeAmount,
                                        pfemployer = ec.EmployerAmount,
                                        pension = ec.PensionAmount,
                                    }).ToList();
                    gridData.ItemsSource = dataItems;
                }
            }
            catch (Exception ex)
            {
                Classes.Logger.LogIt("error", "winRptStatPFArrear | btnGenerate_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            // The grid is the gate here because period navigation clears only its ItemsSource and
            // leaves dataItems holding the old rows.
            if (gridData.ItemsSource == null || gridData.Items.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
                Export();
        }

        private void btnExportReturn_Click(object sender, RoutedEventArgs e)
        {
            if (gridData.ItemsSource == null || gridData.Items.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
                ExportEcr();
        }

        private void Export()
        {
            DataTable dt = Classes.Functions.ConvertToDataTable(dataItems);
            // The five random characters keep repeated exports of the same period from sharing a
            // file name; an empty path back from FromTable is treated as failure.
            string file = Classes.ExportExcel.FromTable(dt, "PF_Arrears_Summary_" + period.Name + "_" + Classes.Functions.RandomString(5));
            if (!string.IsNullOrEmpty(file))
            {
                Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("Unable to generate report. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ExportEcr()
        {
            try
            {
                string myfile = Path.Combine(Classes.EnVar.AppTempPath, "PF_Arrears_Return_" + period.Name + "_" + Classes.Functions.RandomString(5) + ".txt");
                StreamWriter writer = new StreamWriter(myfile);
                foreach (DataDTO dd in dataItems)
                {
                    // Fields go out in the order UAN, name, PF, pension and EDLI wages, then
                    // employee, employer and pension amounts, each followed by '#~#', so every
                    // line also ends with the separator.
                    string record = dd.uan + "#~#";
                    record += dd.empname + "#~#";
                    record += dd.pfwages.ToString() + "#~#";
                    record += dd.pensionwages.ToString() + "#~#";
                    record += dd.edliwages.ToString() + "#~#";
                    record += dd.pfemployee.ToString() + "#~#";
                    record += dd.pfemployer.ToString() + "#~#";
                    record += dd.pension.ToString() + "#~#";
                    writer.WriteLine(record);
                }
                // The writer is closed before the shell opens the file, so all buffered lines are
                // on disk by then.
                writer.Close();
                writer.Dispose();
                Process.Start(new ProcessStartInfo(myfile) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Classes.Logger.LogIt("error", "winRptStatPFArrear | ExportEcr | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the first open MainWindow before this window closes.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
