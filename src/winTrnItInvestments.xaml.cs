/*
 * Lets a user enter one employee's income tax declarations for the financial year of the active
 * period. On load, the year-end date (31 March) is worked out from the active period's start, and
 * the grid list gets one row per deduction limit. Choosing an employee resets every field, then
 * fills grid amounts and the other-income boxes from stored declarations matched by employee and
 * year-end. Save checks the text boxes, then in one transaction deletes that employee's
 * declarations for the year and adds one row per grid item plus seven fixed-code rows. GridItem
 * raises no change notifications, so the grid is rebound whenever amounts change in code.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Data.Entity;
using ToastNotifications.Messages;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winTrnItInvestments.xaml
    /// </summary>
    public partial class winTrnItInvestments : Window
    {
        /// <summary>
        /// One grid row per deduction limit; code is matched against a declaration's Code when
        /// loading, and invested is the amount written back on save.
        /// </summary>
        public class GridItem
        {
            public string headcode { get; set; }
            public string code { get; set; }
            public string name { get; set; }
            public int limit { get; set; }
            public int invested { get; set; }
        }
        /// <summary>
        /// Filled once in Window_Loaded and reused for every employee; LoadData, clear and save all
        /// work on these same items.
        /// </summary>
        List<GridItem> gridItems = new List<GridItem>();
        /// <summary>
        /// Stays 0 until an employee is picked; LoadData skips the database read while it is 0 or
        /// less.
        /// </summary>
        int EmployeeId = 0;
        /// <summary>
        /// Key for reading and writing declarations; it keeps its default value if no active period
        /// was found on load.
        /// </summary>
        DateTime fyEndDate;

        public winTrnItInvestments()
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
                using (AppDbContext db = new AppDbContext())
                {
                    Period activePeriod = db.Periods.Find(EnVar.ActivePeriodId);
                    if (activePeriod == null)
                    {
                        MessageBox.Show("No active period is set. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // A start in month 4 or later of year Y gives 31 March of Y+1, while a start
                    // in month 2 of Y gives 31 March of Y.
                    int fyEndYear = activePeriod.DateStart.Year;
                    if (activePeriod.DateStart.Month > 3) fyEndYear++;
                    fyEndDate = new DateTime(fyEndYear, 3, 31);
                    // Every limit record becomes a row with invested at 0, and its display name
                    // comes from the code through IncomeTaxCodes.
                    foreach (IncomeTaxDeductionLimit limit in db.IncomeTaxDeductionLimits)
                    {
                        gridItems.Add(new GridItem()
                        {
                            headcode = limit.HeadCode,
                            code = limit.Code,
                            name = IncomeTaxCodes.NameFromString(limit.Code),
                            limit = limit.Limit,
                            invested = 0
                        });
                    }
                }
                // Any failure while loading is swallowed, so the grid may simply stay empty.
                gridData.ItemsSource = gridItems;
            }
            catch (Exception)
            {
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeSearchDialog win = new winEmployeeSearchDialog() { Owner = this }; 
            // Only an explicit false result cancels; otherwise the dialog's name and id are taken.
            if (win.ShowDialog() == false) return;
            lblemployee.Content = win.EmployeeName;
            EmployeeId = win.EmployeeId;
            LoadData();
        }
        private void LoadData()
        {
            // Reset first so an employee with no stored rows shows zeros rather than the previous
            // employee's values.
            foreach (GridItem item in gridItems) item.invested = 0;
            numPrevInc.Text = "0";
            numPrevTDS.Text = "0";
            numOthInc.Text = "0";
            numHPInc.Text = "0";
            numRelief89.Text = "0";
            numRentPaid.Text = "0";
            chkNewScheme.IsChecked = false;

            // Trick to force the grid to refresh with new values
            gridData.ItemsSource = null;
            gridData.ItemsSource = gridItems;

            // With no employee the fields stay reset and the tab control's enabled state is left
            // as it was.
            if (EmployeeId <= 0) return;
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    var investList = db.IncomeTaxDeclarations.Where(a => a.EmployeeId == EmployeeId && a.FyYearEnd == fyEndDate).ToList();
                    foreach (IncomeTaxDeclaration item in investList)
                    {
                        // A declaration updates every grid row with the same code; codes with no
                        // grid row leave the grid alone and are then checked against the fixed
                        // codes below.
                        foreach (var gridItem in gridItems)
                        {
                            if (gridItem.code == item.Code)
                                gridItem.invested = item.Amount;
                        }

                        if (item.Code == IncomeTaxCodes.Code.INC_PREV_EMP.ToString()) numPrevInc.Text = item.Amount.ToString();
                        else if (item.Code == IncomeTaxCodes.Code.TDS_PREV_EMP.ToString()) numPrevTDS.Text = item.Amount.ToString();
                        else if (item.Code == IncomeTaxCodes.Code.INCOTH.ToString()) numOthInc.Text = item.Amount.ToString();
                        else if (item.Code == IncomeTaxCodes.Code.INCHP.ToString()) numHPInc.Text = item.Amount.ToString();
                        else if (item.Code == IncomeTaxCodes.Code.RELIEF.ToString()) numRelief89.Text = item.Amount.ToString();
                        else if (item.Code == IncomeTaxCodes.Code.RENTPAID.ToString()) numRentPaid.Text = item.Amount.ToString();
                        else if (item.Code == IncomeTaxCodes.Code.ALT_SCHEME.ToString())
                        {
                            // The scheme choice is stored as an amount, and any positive value
                            // ticks the box.
                            if (item.Amount > 0) chkNewScheme.IsChecked = true;
                        }
                    }
                    // Trick to force the grid to refresh with new values
                    gridData.ItemsSource = null;
                    gridData.ItemsSource = gridItems;
                }
            }
            catch (Exception)
            {
                // Rethrowing skips the line below, so TabControl1 is enabled only after a load
                // that completes.
                throw;
            }
            TabControl1.IsEnabled = true;
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            // Only grid amounts are cleared; the text boxes and check box keep their values, and
            // nothing is stored until Save.
            foreach (GridItem item in gridItems) item.invested = 0;
            // Trick to force the grid to refresh with new values
            gridData.ItemsSource = null;
            gridData.ItemsSource = gridItems;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int prevInc;
            // Fields are checked in this order, and the first bad one shows a warning, switches to
            // tabOther, selects its text and ends the save; this one, TDS, other income and relief
            // reject negatives.
            if (!int.TryParse(numPrevInc.Text, out prevInc) || prevInc < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid value in 'Income after exemptions'");
                tabOther.Focus(); numPrevInc.Focus(); numPrevInc.SelectAll();
                return;
            }
            int prevTDS;
            if (!int.TryParse(numPrevTDS.Text, out prevTDS) || prevTDS < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid value in 'Tax deducted at source'");
                tabOther.Focus(); numPrevTDS.Focus(); numPrevTDS.SelectAll();
                return;
            }
            int othInc;
            if (!int.TryParse(numOthInc.Text, out othInc) || othInc < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid value in 'Income - Other Sources'");
                tabOther.Focus(); numOthInc.Focus(); numOthInc.SelectAll();
                return;
            }
            int HPInc;
            // No sign check here, so a negative house property income is accepted; rent below is
            // handled the same way.
            if (!int.TryParse(numHPInc.Text, out HPInc))
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid value in 'Income - House Property'");
                tabOther.Focus(); numHPInc.Focus(); numHPInc.SelectAll();
                return;
            }
            int Relief89;
            if (!int.TryParse(numRelief89.Text, out Relief89) || Relief89 < 0)
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid value in 'Relief u/s 89'");
                tabOther.Focus(); numRelief89.Focus(); numRelief89.SelectAll();
                return;
            }
            int Rentpaid;
            if (!int.TryParse(numRentPaid.Text, out Rentpaid))
            {
                EnVar.toastNotifier.ShowWarning("Please enter a valid Rent for April");
                tabOther.Focus(); numRentPaid.Focus(); numRentPaid.SelectAll();
                return;
            }
            try
            {
                using (AppDbContext db = new AppDbContext())
                using (var transaction = db.Database.BeginTransaction())
                {
                    // Old rows are deleted and new ones added inside the transaction, so a failure
                    // part way leaves the earlier set in place instead of a half-written year.
                    var oldList = db.IncomeTaxDeclarations.Where(a => a.EmployeeId == EmployeeId && a.FyYearEnd == fyEndDate).ToList();
                    db.IncomeTaxDeclarations.RemoveRange(oldList);
                    foreach (GridItem item in gridItems)
                    {
                        db.IncomeTaxDeclarations.Add(new IncomeTaxDeclaration()
                        {
                            EmployeeId = EmployeeId,
                            FyYearEnd = fyEndDate,
                            HeadCode = item.headcode,
                            Code = item.code,
                            Amount = item.invested
                        });
                        // The first call also sends the deletes; each call sends pending changes,
                        // but none are committed until Commit, and an exception skips Commit as
                        // the transaction is disposed.
                        db.SaveChanges();
                    }
                    // These seven fixed-code rows carry no HeadCode and are read back into the
                    // text boxes and check box by LoadData.
                    db.IncomeTaxDeclarations.Add(new IncomeTaxDeclaration() { EmployeeId = EmployeeId, FyYearEnd = fyEndDate, Code = IncomeTaxCodes.Code.RENTPAID.ToString(), Amount = Rentpaid });
                    db.SaveChanges();
                    db.IncomeTaxDeclarations.Add(new IncomeTaxDeclaration() { EmployeeId = EmployeeId, FyYearEnd = fyEndDate, Code = IncomeTaxCodes.Code.INC_PREV_EMP.ToString(), Amount = prevInc });
                    db.SaveChanges();
                    db.IncomeTaxDeclarations.Add(new IncomeTaxDeclaration() { EmployeeId = EmployeeId, FyYearEnd = fyEndDate, Code = IncomeTaxCodes.Code.TDS_PREV_EMP.ToString(), Amount = prevTDS });
                    db.SaveChanges();
                    db.IncomeTaxDeclarations.Add(new IncomeTaxDeclaration() { EmployeeId = EmployeeId, FyYearEnd = fyEndDate, Code = IncomeTaxCodes.Code.INCOTH.ToString(), Amount = othInc });
                    db.SaveChanges();
                    db.IncomeTaxDeclarations.Add(new IncomeTaxDeclaration() { EmployeeId = EmployeeId, FyYearEnd = fyEndDate, Code = IncomeTaxCodes.Code.INCHP.ToString(), Amount = HPInc });
                    db.SaveChanges();
                    db.IncomeTaxDeclarations.Add(new IncomeTaxDeclaration() { EmployeeId = EmployeeId, FyYearEnd = fyEndDate, Code = IncomeTaxCodes.Code.RELIEF.ToString(), Amount = Relief89 });
                    db.SaveChanges();
                    // The check box is stored as 1 or 0, matching the positive-amount test used on
                    // load.
                    db.IncomeTaxDeclarations.Add(new IncomeTaxDeclaration() { EmployeeId = EmployeeId, FyYearEnd = fyEndDate, Code = IncomeTaxCodes.Code.ALT_SCHEME.ToString(), Amount = (chkNewScheme.IsChecked==true ? 1 : 0) });
                    db.SaveChanges();
                    transaction.Commit();
                }
                EnVar.toastNotifier.ShowSuccess("Investments successfully saved");
            }
            catch (Exception ex)
            {
                // The window stays open with the entered values, so the user can correct them and
                // save again.
                EnVar.toastNotifier.ShowError("Investments could not be saved. " + ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Focus is handed back to the first open MainWindow before this window closes.
            Application.Current.Windows.OfType<MainWindow>().FirstOrDefault().Focus();
            Close();
        }

    }
}
