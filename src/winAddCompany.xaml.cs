/*
 * Collects a new company's name, state, address and accounting period, checks them on the UI
 * thread, and then creates the company through DbOperations.CreateNewCompany on a
 * BackgroundWorker. The form values are copied into fields before the worker starts, the worker
 * writes Result and Message back, and CreateCompanyDone reads them once the work finishes. While
 * the worker runs, a System.Threading.Timer moves the progress bar forward through the Dispatcher,
 * and each way out of the busy state disposes that timer. Success and Back reopen the splash
 * window, while Exit shuts the whole application down.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using lorvonex.Models;
using lorvonex.Classes;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAddCompany.xaml
    /// </summary>
    public partial class winAddCompany : Window
    {
        /// <summary>
        /// These fields hold the checked form values, because CreateCompany runs on the worker
        /// thread and reads them instead of the controls, so btnSave_Click fills them before
        /// RunWorkerAsync.
        /// </summary>
        string CompanyName;
        string Address1;
        string Address2;
        string City;
        string State;
        DateTime StartDate;
        DateTime EndDate;
        /// <summary>
        /// CreateCompany writes Result and Message on the worker thread and CreateCompanyDone reads
        /// them afterwards, with Message holding the error text shown on failure.
        /// </summary>
        bool Result = false;
        string Message = "";
        /// <summary>
        /// The timer is kept in a field so that every exit path can dispose it.
        /// </summary>
        Timer timer;
        public winAddCompany()
        {
            InitializeComponent();
            string[] stateList = {"Andaman and Nicobar Islands","Andhra Pradesh","Arunachal Pradesh","Assam","Bihar","Chandigarh","Chhattisgarh",
                "Dadra and Nagar Haveli","Daman and Diu","Delhi","Goa","Gujarat","Haryana","Himachal Pradesh","Jammu and Kashmir","Jharkhand","Karnataka",
                "Kerala","Lakshadweep","Madhya Pradesh","Maharashtra","Manipur","Meghalaya","Mizoram","Nagaland","Odisha","Puducherry","Punjab","Rajasthan","Sikkim",
                "Tamil Nadu","Telangana","Tripura","Uttar Pradesh","Uttarakhand","West Bengal"};

            // The state list is fixed, and btnSave_Click requires one of these entries to be
            // selected.
            cmbState.ItemsSource = stateList;
            txtName.Focus();
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            prog1.Visibility = Visibility.Hidden;

            // The default period is the current calendar month, so the start is day 1 and the end
            // is one month later minus one day, which is day 30 in a 30-day month.
            DateTime startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            txtStartDate.Text = startDate.ToString("dd-MMM-yyyy");
            startDate = startDate.AddMonths(1).AddDays(-1);
            txtEndDate.Text = startDate.ToString("dd-MMM-yyyy");


            //prefill company name from subscription
            var licSub = lorvonex.Classes.LicenseHelper.ReadSubscriptionAsync();
            if (licSub != null)
            {
                txtName.Text = licSub.clientname;
            }

        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //validations
            if (String.IsNullOrEmpty(txtName.Text.Trim()))
            {
                lblMsg.Text = "Please enter company name.";
                txtName.Focus();
                return;
            }
            // The empty check uses the trimmed text, but the untrimmed text is what gets stored.
            CompanyName = txtName.Text;


            // A state needs both a selected index and non-empty text.
            if (cmbState.SelectedIndex < 0 || String.IsNullOrEmpty(cmbState.Text))
            {
                lblMsg.Text = "Please select state.";
                cmbState.Focus();
                return;
            }
            State = cmbState.Text;

            // The address lines and city are optional and pass through as typed, which may be
            // empty.
            Address1 = txtAddress1.Text;
            Address2 = txtAddress2.Text;
            City = txtCity.Text;

            if (!DateTime.TryParse(txtStartDate.Text, out StartDate))
            {
                lblMsg.Text = "Please select start date.";
                txtStartDate.Focus();
                return;
            }

            if (!DateTime.TryParse(txtEndDate.Text, out EndDate))
            {
                lblMsg.Text = "Please select end date.";
                txtEndDate.Focus();
                return;
            }

            // Equal dates are rejected as well, so the start must be strictly earlier than the
            // end.
            if (StartDate>=EndDate)
            {
                lblMsg.Text = "Period start date should be earlier than period end date.";
                txtStartDate.Focus();
                return;
            }

            // The worker is created on the UI thread, so RunWorkerCompleted brings
            // CreateCompanyDone back to that thread, where it can update the controls.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += CreateCompany;
            worker.RunWorkerCompleted += CreateCompanyDone;

            prog1.Value = 0;
            prog1.Visibility = Visibility.Visible;
            // Disabling all three buttons stops a second save, navigation or shutdown while the
            // worker runs, and CreateCompanyDone turns them back on after a failure.
            btnOk.IsEnabled = false;
            btnBack.IsEnabled = false;
            btnExit.IsEnabled = false;
            lblMsg.Text = "Please wait...";

            // A timer left over from an earlier attempt is disposed before a new one replaces it.
            if (timer != null)
                timer.Dispose();

            // The timer ticks at once and then every 200 ms, adding 2 points per tick, so the bar
            // reaches 100 after 50 ticks (about 10 seconds) and then stays there.
            timer = new Timer(AdvanceProgress, null, 0, 200);

            worker.RunWorkerAsync();

        }

        private void CreateCompany(object sender, DoWorkEventArgs e)
        {

            // This runs on a thread-pool thread and uses only the fields captured earlier,
            // returning its outcome through Result and Message rather than e.Result.
            Result = DbOperations.CreateNewCompany(CompanyName, Address1, Address2, 
                City, State,StartDate, EndDate, out Message);

        }

        private void CreateCompanyDone(object sender, RunWorkerCompletedEventArgs e)
        {

            // Both branches dispose the timer first, so no further ticks change the bar after its
            // final state is set.
            if (Result)
            {
                if (timer != null)
                    timer.Dispose();

                // The bar jumps to full however far the timer had got.
                prog1.Value = 100;

                MessageBox.Show("Company successfully created!\n\n " +
                    "You can login using below credentials:\n " +
                    "Username: admin\n Password: admin", "Success", MessageBoxButton.OK, MessageBoxImage.Information);

                // The splash window opens before this one closes.
                winSplash win = new winSplash();
                win.Show();

                this.Close();
            }
            else
            {
                if (timer != null)
                    timer.Dispose();

                // A failure puts the form back into its editable state, so the user can correct
                // the values and save again.
                prog1.Visibility = Visibility.Hidden;
                btnOk.IsEnabled = true;
                btnBack.IsEnabled = true;
                btnExit.IsEnabled = true;
                lblMsg.Text = "";

                MessageBox.Show("Unable to create company. Please try again or contact support. \n\n" +
                    "Error message: \n" + Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }


        /// <summary>
        /// This timer callback runs on a thread-pool thread and cannot touch prog1 directly, so it
        /// queues the update to the UI thread at Send priority.
        /// </summary>
        void AdvanceProgress(Object state)
        {
            //executed on thread
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                new Action(() =>
                {
                    //executed on ui thread
                    if (prog1.Value >= 100)
                        return;

                    // Together with the check above this caps the bar, so from 98 the step lands
                    // exactly on 100.
                    prog1.Value = prog1.Value + 2;

                })
            );

        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // The timer is disposed before leaving, so its callback stops queuing updates for a
            // closed window.
            if (timer != null)
                timer.Dispose();
            winSplash win = new winSplash();
            win.Show();
            win.Focus();
            this.Close();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (timer != null)
                timer.Dispose();
            // Shutdown ends the whole application, not just this window.
            System.Windows.Application.Current.Shutdown();
        }
    }
}
