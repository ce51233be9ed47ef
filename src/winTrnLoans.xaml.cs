/*
 * Lists loans in a grid and lets the user add or delete them. LoadData builds one GridItem per
 * loan whose employee exists, fills its installment and settlement from that loan's latest
 * deduction, turns both dates into text and binds the list to gridData. Adding opens winTrnLoanNew
 * as a modal child, and deleting removes a loan together with its deductions; both end by calling
 * LoadData, so the grid is rebuilt from the database. Each operation opens its own short-lived
 * AppDbContext, so no entity state is kept between refreshes.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winTrnLoans.xaml
    /// </summary>
    public partial class winTrnLoans : Window
    {
        public winTrnLoans()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The grid is filled once the window has loaded; the constructor only builds the controls.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }


        /// <summary>
        /// DragMove needs the left button held down, so the button check keeps other clicks from
        /// reaching it.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }






        /// <summary>
        /// Rebuilds every row from the database and replaces ItemsSource, so it can be called again
        /// after any change.
        /// </summary>
        public void LoadData()
        {
            using (var db = new AppDbContext())
            {
                // The Any filter keeps only loans with a matching employee row, so loans with an
                // unknown EmployeeId are left out and the DefaultIfEmpty join never has to supply
                // a missing employee. Installment and settlement start empty and are filled in
                // below.
                var gridItems =
                    (from l in db.Loans
                        where db.Employees
                            .Where(a => a.Id == l.EmployeeId)
                            .Any()
                        from emp in db.Employees
                            .Where(a => a.Id == l.EmployeeId)
                            .DefaultIfEmpty()
                        select new GridItem
                        {
                            id = l.Id,
                            empcode = emp.EmployeeCode,
                            empname = emp.DisplayName,
                            loanamount = l.LoanAmount,
                            _disbursal = l.PaymentDate,
                            disbursal = "",
                            installment = 0,
                            settlement = "",
                            delete = "Delete"
                        })
                    .ToList();

                // Runs one query per loan for the deduction with the latest DeductionDate; the
                // row's installment is that deduction's Principal plus Interest, so 900 principal
                // and 100 interest show as 1000.
                foreach (var item in gridItems)
                {
                    var deduction = db.LoanDeductions
                        .Where(a => a.LoanId == item.id)
                        .OrderByDescending(a => a.DeductionDate)
                        .FirstOrDefault();
                    // A loan with no deductions keeps installment 0 and the default DateTime in
                    // _settlement, which the formatting below turns into 01/01/0001.
                    if (deduction != null)
                    {
                        item.installment = deduction.Principal +deduction.Interest;
                        item._settlement = deduction.DeductionDate;
                    }
                }

                //_disbursal+_settlement ==> format the dates
                gridItems.ForEach(a => a.disbursal = a._disbursal.ToString("dd/MM/yyyy", DateTimeFormatInfo.InvariantInfo));
                // InvariantInfo keeps the slashes literal whatever the user's culture, so day 7 of
                // month 3 shows as 07/03 followed by the year.
                gridItems.ForEach(a => a.settlement = a._settlement.ToString("dd/MM/yyyy", DateTimeFormatInfo.InvariantInfo));

                gridData.ItemsSource = gridItems;
            }
        }


        /// <summary>
        /// Opens the dialog modally with this window as owner and reloads whatever the dialog
        /// returns, so a saved loan appears without a manual refresh.
        /// </summary>
        void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new winTrnLoanNew()
            {
                Owner = this
            };
            dlg.ShowDialog();
            LoadData();
        }


        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            var o = ((System.Windows.Documents.Hyperlink)e.OriginalSource).DataContext as GridItem;
        }



        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            // The clicked hyperlink's DataContext is the row's GridItem, whose id is the loan key.
            var delCell = ((System.Windows.Documents.Hyperlink)e.OriginalSource).DataContext as GridItem;
            try
            {
                var result = MessageBox.Show(
                    "Are you sure you want to delete this loan?",
                    "Confirm Action",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                // Only Yes and No are offered, so any answer other than No goes on to the delete.
                if (result == MessageBoxResult.No) return;

                using (var db = new AppDbContext())
                {
                    var loan = db.Loans.Find(delCell.id);
                    // The loan may have been removed since the grid was loaded, so a missing row
                    // is reported instead of deleted.
                    if (loan == null)
                    {
                        MessageBox.Show("Loan not found. Please try again.", "Error", MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }

                    // Deductions are queued before the loan and both are written by a single
                    // SaveChanges call.
                    db.LoanDeductions.RemoveRange(db.LoanDeductions.Where(a => a.LoanId == loan.Id));
                    db.Loans.Remove(loan);
                    db.SaveChanges();
                    LoadData();
                }
            }
            catch (Exception ex)
            {
                // A failure in the lookup, delete or reload only shows its message, and the grid
                // keeps its previous rows.
                MessageBox.Show("The loan could not be deleted.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// One grid row. The underscore DateTime properties hold raw dates and the matching string
        /// properties hold the dd/MM/yyyy text that LoadData produces; delete holds the link text.
        /// </summary>
        public class GridItem
        {
            public int id { get; set; }
            public string empcode { get; set; }
            public string empname { get; set; }
            public decimal loanamount { get; set; }
            public decimal installment { get; set; }
            public DateTime _disbursal { get; set; }
            public string disbursal { get; set; }
            public DateTime _settlement { get; set; }
            public string settlement { get; set; }
            public string delete { get; set; }
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the first open MainWindow before this window closes; First throws
            // if none is open.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();

            Close();
        }
    }
}
