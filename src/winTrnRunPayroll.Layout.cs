/*
 * Builds the payroll-run window's layout in code and holds the helpers that report the run's
 * progress. InitializeComponent stacks a title, a period label, a Start button, an activity text
 * block, a hidden progress row and Log and Exit buttons, and wires the Loaded event and the clicks
 * to the class's handlers. Each Show method adds one stage line to the activity text and sets the
 * bar to a fixed percentage, so calling them in order moves the bar from 2 up to 100. Log saves
 * the gathered activity text to a temporary file and opens it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using lorvonex.Models;
using System.ComponentModel.DataAnnotations;

namespace lorvonex
{
    public partial class winTrnRunPayroll : Window
    {
        /// <summary>
        /// Guards InitializeComponent, so a second call returns at once instead of building a
        /// second control tree and attaching every handler twice.
        /// </summary>
        private bool _contentLoaded;
        private Label lblPeriod;
        private Button btnStart;
        private TextBlock txtActivity;
        private StackPanel stackProgress;
        private ProgressBar prog1;
        private Label lblProgress;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            Loaded += Window_Loaded;
            Title = "Run Payroll";
            Width = 480;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel root = new StackPanel();

            Label lblTitle = new Label { Content = "Run Payroll", FontSize = 16, FontWeight = FontWeights.Bold };
            lblTitle.MouseDown += lblTitle_MouseDown;
            root.Children.Add(lblTitle);

            lblPeriod = new Label();
            root.Children.Add(lblPeriod);

            btnStart = new Button { Content = "Start" };
            btnStart.Click += BtnStart_Click;
            root.Children.Add(btnStart);

            txtActivity = new TextBlock { TextWrapping = TextWrapping.Wrap };
            root.Children.Add(txtActivity);

            stackProgress = new StackPanel { Orientation = Orientation.Horizontal, Visibility = Visibility.Collapsed };
            prog1 = new ProgressBar { Width = 300, Height = 16 };
            stackProgress.Children.Add(prog1);
            lblProgress = new Label();
            stackProgress.Children.Add(lblProgress);
            root.Children.Add(stackProgress);

            Button btnLog = new Button { Content = "Log" };
            btnLog.Click += btnLog_Click;
            root.Children.Add(btnLog);

            Button btnExit = new Button { Content = "Exit" };
            btnExit.Click += btnExit_Click;
            root.Children.Add(btnExit);

            Content = root;
        }

        private void btnLog_Click(object sender, RoutedEventArgs e)
        {
            // The five-character random suffix makes it unlikely that a new log overwrites an
            // earlier one in the temp folder.
            string filename = System.IO.Path.Combine(Classes.EnVar.AppTempPath, "payroll_run_" + Classes.Functions.RandomString(5) + ".txt");
            System.IO.File.WriteAllText(filename, txtActivity.Text);
            // UseShellExecute lets the operating system open the .txt file in its associated
            // viewer rather than trying to run the file itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filename) { UseShellExecute = true });
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // First() throws InvalidOperationException if no MainWindow is open, so this handler
            // expects the main window to still exist.
            MainWindow main = Application.Current.Windows.OfType<MainWindow>().First();
            main.Focus();
            this.Close();
        }

        /// <summary>
        /// DateOfExit is nullable, so an employee record can have no exit date. TotalDays and
        /// PaidDays are decimal, so part days such as 28.5 can be stored.
        /// </summary>
        private class EmployeeDTO
        {
            public int Id;
            public string Name;
            public string Gender;
            public DateTime DateOfBirth;
            public DateTime DateOfJoining;
            public DateTime? DateOfExit;
            public int DepartmentId;
            public int LocationId;
            public bool LocationMetro;
            public string LocationState;
            public int ShiftId;
            public decimal TotalDays;
            public decimal PaidDays;
        }
        private void ShowPreparingTimeData()
        {
            // Each stage line starts with "\n", so if the activity text is empty the log opens
            // with a blank line.
            txtActivity.Text = txtActivity.Text + "\nPreparing time data..."; prog1.Value = 2;
            lblProgress.Content = "2%";

        }

        private void ShowTimeSlotsFailed()
        {
            txtActivity.Text = txtActivity.Text + "\nPayroll run failed. Error details: Could not generate attendance time slots.";
            // Sets the bar back to 0 but leaves lblProgress alone, so the label keeps the last
            // percentage it was given.
            prog1.Value = 0;
        }

        private void ShowPreparingAttendance()
        {
            txtActivity.Text = txtActivity.Text + "\nPreparing attendance..."; prog1.Value = 10;
            lblProgress.Content = "10%";


        }

        private void ShowSummarizingAttendance()
        {
            txtActivity.Text = txtActivity.Text + "\nSummarizing attendance..."; prog1.Value = 20;
            lblProgress.Content = "20%";

        }

        private void ShowCalculatingSalary()
        {
            txtActivity.Text = txtActivity.Text + "\nCalculating salary..."; prog1.Value = 30;
            lblProgress.Content = "30%";

        }

        private void ShowCalculatingDeductions()
        {
            txtActivity.Text = txtActivity.Text + "\nCalculating salary deductions..."; prog1.Value = 40;
            lblProgress.Content = "40%";

        }

        private void ShowCalculatingEsi()
        {
            // The four statutory stages (ESI, PF, Professional Tax, Income Tax) move the bar up in
            // steps of 10, from 50 to 80.
            txtActivity.Text = txtActivity.Text + "\nCalculating statutory deductions (ESI)..."; prog1.Value = 50;
            lblProgress.Content = "50%";

        }

        private void ShowCalculatingPf()
        {
            txtActivity.Text = txtActivity.Text + "\nCalculating statutory deductions (PF)..."; prog1.Value = 60;
            lblProgress.Content = "60%";

        }

        private void ShowCalculatingProfessionalTax()
        {
            txtActivity.Text = txtActivity.Text + "\nCalculating statutory deductions (Professional Tax)..."; prog1.Value = 70;
            lblProgress.Content = "70%";

        }

        private void ShowCalculatingIncomeTax()
        {
            txtActivity.Text = txtActivity.Text + "\nCalculating statutory deductions (Income Tax)..."; prog1.Value = 80;
            lblProgress.Content = "80%";

        }

        private void ShowFinalizing()
        {
            txtActivity.Text = txtActivity.Text + "\nFinalizing..."; prog1.Value = 90;
            lblProgress.Content = "90%";

        }

        private void ShowFinished()
        {
            // 100 equals the ProgressBar's default Maximum, so the bar is drawn completely full.
            txtActivity.Text = txtActivity.Text + "\nPayroll finished successfully!"; prog1.Value = 100;
            lblProgress.Content = "100%";
        }
    }
}
