using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winRptStatPF.xaml
    /// </summary>
    public partial class winRptStatPF : Window
    {
        List<DataDTO> dataItems = new List<DataDTO>();
        private Period period;

        public winRptStatPF()
        {
            InitializeComponent();
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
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
            var prevId = DbFunctions.GetPreviousPeriod(period.Id);
            if (prevId != 0)
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(prevId);
                    if (period != null)
                    {
                        lblperiod.Content = period.Name;
                        gridData.ItemsSource = null;
                    }
                }
            }
        }

        private void btnNextPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;
            var nextId = DbFunctions.GetNextPeriod(period.Id);
            if (nextId != 0)
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(nextId);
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
                using (AppDbContext db = new AppDbContext())
                {
                    // A left join: every PF computation row for the period is listed, including
                    // one whose employee is not found.
                    dataItems = (
                        from ec in db.PfComputations.Where(a => a.PeriodId == period.Id)
                        from emp in db.Employees.Where(a => a.Id == ec.EmployeeId).DefaultIfEmpty()
                        select new DataDTO
                        {
                            uan = emp.Uan,
                            empname = emp.DisplayName,
                            grosswages = ec.GrossWages,
                            pfwages = ec.PfWages,
                            pensionwages = ec.PensionWages,
                            edliwages = ec.EdliWages,
                            pfemployee = ec.EmployeeAmount,
                            pfemployer = ec.EmployerAmount,
                            pension = ec.PensionAmount,
                            ncpdays = ec.NcpDays,
                            refund = ec.Refund
                        }
                        ).ToList();

                    // The export handlers check the grid, but they write dataItems, so the two
                    // must stay bound together.
                    gridData.ItemsSource = dataItems;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptStatPF | btnGenerate_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            if (gridData.ItemsSource == null || gridData.Items.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Export();
        }

        private void btnExportReturn_Click(object sender, RoutedEventArgs e)
        {
            if (gridData.ItemsSource == null || gridData.Items.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ExportEcr();
        }

        private void Export()
        {
            var dataTable = Functions.ConvertToDataTable(dataItems);
            var filepath = ExportExcel.FromTable(dataTable, "PF_Summary_" + period.Name + "_" + Functions.RandomString(5));
            if (!string.IsNullOrEmpty(filepath))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filepath) { UseShellExecute = true });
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
                // Written to the app temp folder as a text file named after the period.
                var filepath = System.IO.Path.Combine(EnVar.AppTempPath, "PF_Return_" + period.Name + "_" + Functions.RandomString(5) + ".txt");
                var file = new System.IO.StreamWriter(filepath);
                foreach (var item in dataItems)
                {
                    // Fields are joined by "#~#", and each line also ends with "#~#". The pension
                    // amount is written before the employer share, unlike the order of the DataDTO
                    // properties.
                    var datum = item.uan + "#~#" + item.empname + "#~#"
                    + item.grosswages.ToString() + "#~#"
                    + item.pfwages.ToString() + "#~#"
                    + item.pensionwages.ToString() + "#~#"
                    + item.edliwages.ToString() + "#~#"
                    + item.pfemployee.ToString() + "#~#"
                    + item.pension.ToString() + "#~#"
                    + item.pfemployer.ToString() + "#~#"
                    + item.ncpdays.ToString() + "#~#"
                    + item.refund.ToString() + "#~#";
                    file.WriteLine(datum);
                }
                // The writer is closed before the file is opened so that the shell program sees
                // the complete, flushed content.
                file.Close();
                file.Dispose();
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filepath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptStatPF | ExportEcr | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Property names and order here set the columns of the Excel summary. The text return
        /// fixes its own order separately.
        /// </summary>
        private class DataDTO
        {
            public string uan { get; set; }
            public string empname { get; set; }
            public int grosswages { get; set; }
            public int pfwages { get; set; }
            public int pensionwages { get; set; }
            public int edliwages { get; set; }
            public int pfemployee { get; set; }
            public int pfemployer { get; set; }
            public int pension { get; set; }
            public int ncpdays { get; set; }
            public int refund { get; set; }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Windows.OfType<MainWindow>().First().Focus();
            Close();
        }
    }
}
