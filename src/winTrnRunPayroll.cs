/*
 * Drives a payroll run for the active period from a window. On load it shows the period name, or
 * disables Start when no period id is set. On Start it rechecks the period in the database, shows
 * the progress panel and runs the payroll on a worker thread. Progress comes back as
 * PayrollRun.Step values, which a Dispatcher callback maps to the matching Show method on the UI
 * thread. The period field is the only state shared between the click handler and the worker.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Net.Http;

using lorvonex.Classes;
using lorvonex.Models;
using System.Windows.Threading;

namespace lorvonex
{
    public partial class winTrnRunPayroll : Window
    {
        /// <summary>
        /// Assigned in BtnStart_Click before the worker starts. RunPayroll reads its Id, so it must
        /// only run after a successful lookup.
        /// </summary>
        private Period period;

        public winTrnRunPayroll()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Ids of zero or below count as no active period. Start is disabled, so the database
            // checks in BtnStart_Click are not reached from this window.
            if (EnVar.ActivePeriodId <= 0)
            {
                lblPeriod.Content = "-";
                MessageBox.Show("No active period found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                btnStart.IsEnabled = false;
                return;
            }
            else
            {
                lblPeriod.Content = EnVar.ActivePeriodName;
            } 
        }

        /// <summary>
        /// Lets the window be moved by dragging the title label with the left mouse button.
        /// </summary>
        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }

        private async void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    // Read again from the database because the period may have been removed,
                    // deactivated or closed since the window loaded.
                    period = db.Periods.Find(EnVar.ActivePeriodId);
                    if (period == null)
                    {
                        MessageBox.Show("Selected period is not available. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        btnStart.IsEnabled = false;
                        return;
                    }

                    // A period that is not flagged active blocks the run, and so does one that is
                    // already closed.
                    if (period.IsActive == false || period.IsClosed == true)
                    {
                        MessageBox.Show("Selected period not active. Please set an activer period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        btnStart.IsEnabled = false;
                        return;
                    }

                    // The button stays disabled while the run is in flight, so a second click
                    // cannot start an overlapping run.
                    btnStart.IsEnabled = false;
                    prog1.Value = 0;
                    lblProgress.Content = "";
                    stackProgress.Visibility = Visibility.Visible;
                    txtActivity.Text = "Preparing to run...";

                    // Runs on a thread-pool thread so the window keeps responding. After the
                    // await, execution is back on the UI thread, so the controls below can be
                    // reset directly. An exception thrown by the run comes back through this await
                    // and reaches the catch block.
                    await Task.Run(() => RunPayroll());
                    btnStart.IsEnabled = true;
                    prog1.Value = 0;
                    lblProgress.Content = "";
                    stackProgress.Visibility = Visibility.Collapsed;

                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winTrnRunPayroll | BtnStart_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>Runs the payroll of the active period off the UI thread; each step is shown through the Dispatcher.</summary>
        private void RunPayroll()
        {
            // Dispatcher.Invoke is synchronous, so the worker waits until each step has been shown
            // before it continues.
            var run = new PayrollRun(period.Id, step => Dispatcher.Invoke(() => ShowStep(step)));
            // Run receives a delegate that copies each loaded employee into a new EmployeeDTO and
            // passes the list to IncomeTaxFy202021.
            run.Run(() => IncomeTaxFy202021(run.Employees.Select(a => new EmployeeDTO
            {
                Id = a.Id, Name = a.Name, Gender = a.Gender, DateOfBirth = a.DateOfBirth, DateOfJoining = a.DateOfJoining, DateOfExit = a.DateOfExit,
                DepartmentId = a.DepartmentId, LocationId = a.LocationId, LocationMetro = a.LocationMetro, LocationState = a.LocationState,
                ShiftId = a.ShiftId, TotalDays = a.TotalDays, PaidDays = a.PaidDays
            }).ToList()));
        }

        private void ShowStep(PayrollRun.Step step)
        {
            // Step values without a case are ignored and leave the display unchanged.
            switch (step)
            {
                case PayrollRun.Step.PreparingTimeData: ShowPreparingTimeData(); break;
                case PayrollRun.Step.TimeSlotsFailed: ShowTimeSlotsFailed(); break;
                case PayrollRun.Step.PreparingAttendance: ShowPreparingAttendance(); break;
                case PayrollRun.Step.SummarizingAttendance: ShowSummarizingAttendance(); break;
                case PayrollRun.Step.CalculatingSalary: ShowCalculatingSalary(); break;
                case PayrollRun.Step.CalculatingDeductions: ShowCalculatingDeductions(); break;
                case PayrollRun.Step.CalculatingEsi: ShowCalculatingEsi(); break;
                case PayrollRun.Step.CalculatingPf: ShowCalculatingPf(); break;
                case PayrollRun.Step.CalculatingProfessionalTax: ShowCalculatingProfessionalTax(); break;
                case PayrollRun.Step.CalculatingIncomeTax: ShowCalculatingIncomeTax(); break;
                case PayrollRun.Step.Finalizing: ShowFinalizing(); break;
                case PayrollRun.Step.Finished: ShowFinished(); break;
            }
        }
    }
}
