/*
 * Shows and edits one user's access rights as twenty checkboxes, each tied to a fixed string key
 * stored as a UserAccesses row with that user's UserId. The caller sets id and userdisplay before
 * the window loads. Window_Loaded then shows the name and calls LoadAccess, which clears every box
 * and ticks the ones whose key has a row. Saving replaces all of the user's rows with one row per
 * ticked box. Exit hands focus back to the main window and closes.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace lorvonex
{
    public partial class winUserAccess : Window
    {
        public winUserAccess()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects which UserAccesses rows are read and written. It is not checked, so if it is
        /// left at 0 the window loads and saves the rows with UserId 0.
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Used only as the text of lblUser. It has no part in any query.
        /// </summary>
        public string userdisplay { get; set; }

        /// <summary>
        /// Loaded runs after the caller has set id and userdisplay on the new instance, so both
        /// values are in place before LoadAccess reads them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblUser.Content = userdisplay;
            LoadAccess();
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are filtered out
            // before it is called.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void LoadAccess()
        {
            // Every box is cleared first, so a box with no matching row stays unticked. The
            // clearing happens before the try, so a failed query leaves all boxes empty.
            chkEmpAdd.IsChecked = false;
            chkEmpEdit.IsChecked = false;
            chkEmpImport.IsChecked = false;
            chkEmpExit.IsChecked = false;
            chkAttImportTime.IsChecked = false;
            chkAttValidate.IsChecked = false;
            chkAttImportMonth.IsChecked = false;
            chkAttEmployee.IsChecked = false;
            chkAttDaily.IsChecked = false;
            chkAttCorrection.IsChecked = false;
            chkTrnSalaryManual.IsChecked = false;
            chkTrnSalaryRate.IsChecked = false;
            chkTrnDeductionManual.IsChecked = false;
            chkTrnSalaryImport.IsChecked = false;
            chkTrnSalaryUpdate.IsChecked = false;
            chkTrnLoans.IsChecked = false;
            chkTrnInvestments.IsChecked = false;
            chkTrnRunPayroll.IsChecked = false;
            chkReports.IsChecked = false;
            chkSetup.IsChecked = false;

            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // ToList runs the query once and holds the rows in memory before the loop sets
                    // any checkboxes.
                    var accesslist = db.UserAccesses.Where(a => a.UserId == id).ToList();
                    foreach (var r in accesslist)
                    {
                        // Keys are compared exactly and case-sensitively. A row whose key matches
                        // none of the twenty strings is ignored. Duplicate rows for one key just
                        // tick the same box again.
                        if (r.AccessArea == "empadd") chkEmpAdd.IsChecked = true;
                        if (r.AccessArea == "empedit") chkEmpEdit.IsChecked = true;
                        if (r.AccessArea == "empimport") chkEmpImport.IsChecked = true;
                        if (r.AccessArea == "empexit") chkEmpExit.IsChecked = true;
                        if (r.AccessArea == "attimporttime") chkAttImportTime.IsChecked = true;
                        if (r.AccessArea == "attvalidate") chkAttValidate.IsChecked = true;
                        if (r.AccessArea == "attimportmonth") chkAttImportMonth.IsChecked = true;
                        if (r.AccessArea == "attemployee") chkAttEmployee.IsChecked = true;
                        if (r.AccessArea == "attdaily") chkAttDaily.IsChecked = true;
                        if (r.AccessArea == "attcorrection") chkAttCorrection.IsChecked = true;
                        if (r.AccessArea == "trnsalarymanual") chkTrnSalaryManual.IsChecked = true;
                        if (r.AccessArea == "trnsalaryrate") chkTrnSalaryRate.IsChecked = true;
                        if (r.AccessArea == "trndeductionmanual") chkTrnDeductionManual.IsChecked = true;
                        if (r.AccessArea == "trnsalaryimport") chkTrnSalaryImport.IsChecked = true;
                        if (r.AccessArea == "trnsalaryupdate") chkTrnSalaryUpdate.IsChecked = true;
                        if (r.AccessArea == "trnloans") chkTrnLoans.IsChecked = true;
                        if (r.AccessArea == "trninvestments") chkTrnInvestments.IsChecked = true;
                        if (r.AccessArea == "trnrunpayroll") chkTrnRunPayroll.IsChecked = true;
                        if (r.AccessArea == "reports") chkReports.IsChecked = true;
                        if (r.AccessArea == "setup") chkSetup.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the window and method name and also shown to the user.
                // Any boxes ticked before the failure stay ticked.
                Logger.LogIt("error", "winUserAccess | LoadAccess | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    // Save works by delete-then-insert. The deletion is committed by its own
                    // SaveChanges, so if the later SaveChanges throws, the user is left with no
                    // access rows until a save succeeds.
                    db.UserAccesses.RemoveRange(db.UserAccesses.Where(a => a.UserId == id).ToList());
                    db.SaveChanges();

                    // IsChecked is a nullable bool, and comparing with true makes an indeterminate
                    // (null) box count as unticked. For example, ticking only empadd and reports
                    // leaves exactly two rows for this id. The key strings here must match the
                    // ones LoadAccess tests, or a saved right would not show on the next load.
                    if (chkEmpAdd.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "empadd" });
                    if (chkEmpEdit.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "empedit" });
                    if (chkEmpImport.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "empimport" });
                    if (chkEmpExit.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "empexit" });
                    if (chkAttImportTime.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "attimporttime" });
                    if (chkAttValidate.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "attvalidate" });
                    if (chkAttImportMonth.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "attimportmonth" });
                    if (chkAttEmployee.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "attemployee" });
                    if (chkAttDaily.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "attdaily" });
                    if (chkAttCorrection.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "attcorrection" });
                    if (chkTrnSalaryManual.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "trnsalarymanual" });
                    if (chkTrnSalaryRate.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "trnsalaryrate" });
                    if (chkTrnDeductionManual.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "trndeductionmanual" });
                    if (chkTrnSalaryImport.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "trnsalaryimport" });
                    if (chkTrnSalaryUpdate.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "trnsalaryupdate" });
                    if (chkTrnLoans.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "trnloans" });
                    if (chkTrnInvestments.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "trninvestments" });
                    if (chkTrnRunPayroll.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "trnrunpayroll" });
                    if (chkReports.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "reports" });
                    if (chkSetup.IsChecked == true) db.UserAccesses.Add(new UserAccess() { UserId = id, AccessArea = "setup" });

                    // This second commit writes only the new rows. With no boxes ticked, nothing
                    // is added and the user ends up with no rows.
                    db.SaveChanges();
                }
                // Reached only after both commits succeed.
                MessageBox.Show("Access successfully updated!", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winUserAccess | btnSave_Click | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Expects at least one MainWindow to be open, since First throws when none is. Focus
            // is moved before Close so the main window becomes active.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            Close();
        }
    }
}
