/*
 * Creates a loan for one employee together with its monthly deduction schedule. The user picks an
 * employee through a search dialog and enters amount, installment count, interest method, rate and
 * two dates. GenerateSchedule checks these inputs and rebuilds the schedule list shown in the
 * grid. Adding runs GenerateSchedule again, saves the Loan to obtain its Id, saves one
 * LoanDeduction per schedule row after the first, and can export the grid to Excel before closing.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winTrnLoanNew.xaml
    /// </summary>
    public partial class winTrnLoanNew : Window
    {
        /// <summary>
        /// Grid rows: one disbursal row followed by one row per installment. The list is replaced
        /// on every successful generate.
        /// </summary>
        List<LoanScheduleDTO> schedule = new List<LoanScheduleDTO>();
        /// <summary>
        /// 0 means no employee has been chosen yet, and btnAdd_Click refuses to save in that state.
        /// </summary>
        int EmployeeId = 0;

        public winTrnLoanNew()
        {
            InitializeComponent();
        }
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeSearchDialog win = new winEmployeeSearchDialog();
            win.Owner = this;
            if (win.ShowDialog() == false) return;

            lblemployee.Content = win.EmployeeName;
            EmployeeId = win.EmployeeId;
            // Clears the loan inputs and the grid so a schedule built for the previous employee
            // can't carry over. The two dates are kept.
            numLoanAmt.Text = "";
            numInstNo.Text = "";
            cmbmethod.Text = "";
            numRate.Text = "";
            LoanDeductionGrid.ItemsSource = null;
        }
        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            GenerateSchedule();
        }
        /// <summary>
        /// On the first invalid input it shows a warning, returns false and leaves the previous
        /// schedule list unchanged. It returns true once schedule is rebuilt and bound to the grid.
        /// </summary>
        private bool GenerateSchedule()
        {
            if (dtPayment.SelectedDate == null)
            {
                MessageBox.Show("Please select disbursal date", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                dtPayment.Focus();
                return false;
            }

            if (dtDeduction.SelectedDate == null)
            {
                MessageBox.Show("Please select deduction start date", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                dtDeduction.Focus();
                return false;
            }

            // Both dates on the same day is allowed.
            if (dtPayment.SelectedDate > dtDeduction.SelectedDate)
            {
                MessageBox.Show("Disbursal date cannot be after Deduction Start date", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                dtDeduction.Focus();
                return false;
            }            

            decimal loanAmt; 

            if (!decimal.TryParse(numLoanAmt.Text, out loanAmt))
            {
                MessageBox.Show("Please enter a valid Loan amount", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                numLoanAmt.Focus();
                return false;
            }

            decimal numInst;

            if (!decimal.TryParse(numInstNo.Text, out numInst) || numInst <= 0)
            {
                MessageBox.Show("Please enter numeric value in number of installements", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                numInstNo.Focus();
                return false;
            }

            if (cmbmethod.SelectedIndex < 0)
            {
                MessageBox.Show("Please select interest method", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                numInstNo.Focus();
                return false;
            }

            decimal interestRate;

            if (!decimal.TryParse(numRate.Text, out interestRate) || interestRate < 0)
            {
                MessageBox.Show("Please enter valid interest rate (0-99)", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                numInstNo.Focus();
                return false;
            }

            // The method is chosen by the first letter of the combo text. Z means zero interest,
            // so any positive rate is rejected.
            if (cmbmethod.Text.Substring(0, 1) == "Z" && interestRate > 0)
            {
                MessageBox.Show("Interest rate should be kept at '0' when using 'Zero' interest method", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                numInstNo.Focus();
                return false;
            }


            schedule = new List<LoanScheduleDTO>();
            // The first row records the disbursal on the payment date, with the full amount as
            // balance and no installment.
            schedule.Add(new LoanScheduleDTO { _date = dtPayment.SelectedDate.Value, date = dtPayment.SelectedDate.Value.ToString("dd/MM/yyyy"), principal = loanAmt, interest = 0, balance = loanAmt });

            DateTime _paydt = dtDeduction.SelectedDate.Value;
            string interestMethod = cmbmethod.Text.Substring(0, 1).ToUpper();
            // Principal is split evenly and not rounded; for example, 12000 over 12 installments
            // gives 1000 per month.
            decimal pAmt = loanAmt / numInst;
            decimal bal = loanAmt;


            for (int i = 0; i < numInst; i++)
            {
                // The first installment falls on the deduction start date, and each later one is
                // one month after the previous date. A day clamped by AddMonths therefore carries
                // on: starting on day 31, a 30-day month gets day 30, and later months keep day
                // 30.
                if (i > 0) _paydt = _paydt.AddMonths(1);

                decimal pInt;

                pInt = 0;
                if (interestMethod == "F")
                {
                    // Flat method: interest is on the original amount every month. For example,
                    // 12000 at 12% gives 12000 × 12 / 100 / 12 = 120 on each installment.
                    pInt = ((loanAmt * interestRate / 100) / 12);
                }
                else if (interestMethod == "M")
                {
                    // Reducing method: interest is on the balance before this installment. With
                    // 12000 at 12% and 1000 principal, the first month is 120, the second 110 and
                    // the third 100. Any other letter leaves interest at 0.
                    pInt = ((bal * interestRate / 100) / 12);
                }


                // Interest and installment are rounded to 2 places, while principal and balance
                // are not. In the dd/MM/yyyy format, the current culture's date separator replaces
                // each '/'.
                schedule.Add(new LoanScheduleDTO { _date = _paydt, date = _paydt.ToString("dd/MM/yyyy"), principal = pAmt, interest = Math.Round(pInt,2), installment = Math.Round(pAmt + pInt,2), balance = bal - pAmt });

                bal = bal - pAmt;
            }

            LoanDeductionGrid.ItemsSource = schedule;
            return true;
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (EmployeeId == 0)
            {
                MessageBox.Show("Please select an employee", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                btnBrowse.Focus();
                return;
            }

            // Rebuilds the schedule from the current fields, so what is saved matches the inputs
            // rather than an older generate.
            if (!GenerateSchedule()) return;

            if (schedule == null || schedule.Count == 0)
            {
                MessageBox.Show("Could not generate loan schedule", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                btnBrowse.Focus();
                return;
            }

            using (AppDbContext db = new AppDbContext())
            {
                // Amount and rate are read again from the text boxes, which GenerateSchedule has
                // just parsed successfully.
                Loan loan = new Loan()
                {
                    EmployeeId = EmployeeId,
                    LoanAmount = Convert.ToDecimal(numLoanAmt.Text),
                    InterestMethod = cmbmethod.SelectedValue.ToString().Substring(0, 1),
                    InterestRate = Convert.ToDecimal(numRate.Text),
                    PaymentDate = dtPayment.SelectedDate.Value,
                    DeductionStartDate = dtDeduction.SelectedDate.Value
                };

                db.Loans.Add(loan);
                // Saving first lets the database assign loan.Id, which each deduction row below
                // needs.
                db.SaveChanges();

                // the schedule's first row is the disbursal, not a deduction
                foreach (var l in schedule.Skip(1))
                {
                    // Amount adds the rounded interest to the unrounded principal.
                    LoanDeduction ld = new LoanDeduction
                    {
                        LoanId = loan.Id,
                        EmployeeId = EmployeeId,
                        DeductionDate = l._date,
                        Principal = l.principal,
                        Interest = l.interest,
                        Amount = l.principal + l.interest
                    };
                    db.LoanDeductions.Add(ld);
                    db.SaveChanges();
                }

                MessageBoxResult msgBoxRes = MessageBox.Show("Loan was successfully processed.\nDo you want to export loan schedule to excel?", "Information", MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (msgBoxRes == MessageBoxResult.Yes)
                {
                    // Exports the grid as shown, including the disbursal row, with #,##0.00 passed
                    // as the number format.
                    string xlFilePath = ExportExcel.FromDataGrid(LoanDeductionGrid, "Loan_Schedule_" + Functions.RandomString(5), "#,##0.00");
                    if (!string.IsNullOrWhiteSpace(xlFilePath))
                    {
                        Process.Start(new ProcessStartInfo(xlFilePath) { UseShellExecute = true });
                    }
                }

                Application.Current.Windows.OfType<MainWindow>().First().Focus();
                Close();
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            Close();
        }

        /// <summary>
        /// _date keeps the DateTime used when saving deductions, and date holds the text shown in
        /// the grid.
        /// </summary>
        public class LoanScheduleDTO
        {
            public int count { get; set; }
            public DateTime _date { get; set; }
            public string date { get; set; }
            public decimal principal { get; set; }
            public decimal interest { get; set; }
            public decimal installment { get; set; }
            public decimal balance { get; set; }
        }

    }
}
