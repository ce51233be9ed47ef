/*
 * Drives the program's main shell window. On load it sizes itself to the desktop work area, fills
 * the title, period, version and user labels from EnVar, then runs an update check. Each menu or
 * toolbar handler either opens a separate window owned by this one, modal through ShowDialog or
 * modeless through Show, or swaps a single view into panelMainArea, sized from the main window's
 * height minus the menu, toolbar and status bar. The update check runs on load and on demand, and
 * it forces the update when the executable in EnVar.AppPath was last written more than 45 days
 * ago.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using ToastNotifications;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;
using AutoUpdaterDotNET;
using lorvonex.Classes;

namespace lorvonex
{
    public partial class MainWindow : System.Windows.Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Runs once the window is loaded, so the work-area size and the EnVar values are read at
        /// that point, not at construction time.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // - MAXIMISE WINDOW
            this.Width = SystemParameters.WorkArea.Width;
            // The work area excludes the taskbar, so setting the size to it and the position to
            // 0,0 fills the visible desktop without covering the taskbar.
            this.Height = SystemParameters.WorkArea.Height;
            Left = 0;
            Top = 0;
            // The state stays Normal so that the explicit Width, Height, Left and Top just
            // assigned take effect; a Maximized window would ignore them.
            WindowState = System.Windows.WindowState.Normal;

            // Called before the labels are filled, so any value this call sets in EnVar appears in
            // the active-period label below.
            DbFunctions.SetActivePeriod(true);
            this.lblActivePeriod.Content = "Active Period: " + EnVar.ActivePeriodName;
            this.lblAppTitle.Content = EnVar.CompanyName + " - Runtime Payroll";
            this.lblVersion.Content = "Application Version: " + EnVar.AppVersion;
            // Expects EnVar.loginuser to be set before the window loads; a null there throws a
            // NullReferenceException inside this handler.
            this.lblUserDetails.Content = "User: " + EnVar.loginuser.FullName +
                " (" + EnVar.loginuser.Username + ")";

            // - PROMPT FOR UPDATES            
            this.CheckUpdates();
        }


        /// <summary>
        /// DragMove throws unless the primary mouse button is down, so the button check must stay
        /// ahead of the call.
        /// </summary>
        private void menuMain_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This is for moving the parent window across the screen.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }


        private void BtnEmployeeAdd_Click(object sender, RoutedEventArgs e)
        {
            // - ADD EMPLOYEE
            winEmployee w1 = new winEmployee { Owner = this };
            // ShowDialog blocks this handler and disables the main window until the add-employee
            // window closes.
            w1.ShowDialog();
        }


        private void BtnEmployeeOpen_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeSearchDialog w1 = new winEmployeeSearchDialog { Owner = this };
            // ShowDialog returns a nullable bool, so only an explicit false takes this branch; a
            // true result, meaning a selection was made, goes to the else branch.
            if (w1.ShowDialog() == false)
            {
                w1.Close();
            }
            else
            {
                winEmployee w2 = new winEmployee { Owner = this };
                // The selected EmployeeId is copied from the search dialog before that dialog is
                // closed, so the employee window opens on that record.
                w2.EmployeeId = w1.EmployeeId;
                // Show, unlike ShowDialog, leaves the main window usable while the employee record
                // is open.
                w2.Show();
                w1.Close();
            }
        }


        private void BtnEmployeeImport_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeImport w1 = new winEmployeeImport();
            w1.Width = this.Width - 2;
            // The view gets the space left under the menu, toolbar and status bar, less 2 pixels.
            // For example, with a window height of 1040 and bar heights of 20, 40 and 25, the view
            // is 1040 - 85 - 2 = 953 pixels tall.
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight - 2;
            // Clearing first keeps exactly one view in panelMainArea; without it, each click would
            // stack another view beneath the previous one.
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnEmployeeExit_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeExit w1 = new winEmployeeExit { Owner = this };
            w1.ShowDialog();
        }


        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown ends the whole application, including any modeless windows still open,
            // rather than closing only this window.
            Application.Current.Shutdown();
        }


        private void BtnAttImportTime_Click(object sender, RoutedEventArgs e)
        {
            winAttendanceTimeImport w1 = new winAttendanceTimeImport { Owner = this };
            // Owner makes the window stay above the main window and minimise and close with it,
            // while Show keeps the main window usable.
            w1.Show();
        }


        private void BtnAttValidateTime_Click(object sender, RoutedEventArgs e)
        {
            winAttendanceTimeValidation w1 = new winAttendanceTimeValidation { Owner = this };
            w1.Show();
        }


        private void mnuAttImport_Click(object sender, RoutedEventArgs e)
        {
            winAttendanceImport w1 = new winAttendanceImport { Owner = this };
            w1.Show();
        }


        private void BtnAttEmployee_Click(object sender, RoutedEventArgs e)
        {
            // - WINDOW SIZE
            winAttendanceEmployee w1 = new winAttendanceEmployee();
            w1.Width = this.Width;
            // This view adds 3 pixels instead of subtracting 2. With the same example heights
            // (1040 and bars of 20, 40 and 25), it comes out at 1040 - 85 + 3 = 958 pixels, and it
            // also takes the full width.
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight + 3;
            // Replaces whatever view was hosted before, as every panel-hosted handler here does.
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnAttDaily_Click(object sender, RoutedEventArgs e)
        {
            // - WINDOW SIZE 
            winAttendanceDaily w1 = new winAttendanceDaily();
            w1.Width = this.Width;
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight + 3;
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnLeaveCorrection_Click(object sender, RoutedEventArgs e)
        {
            // - WINDOW SIZE 
            winAttendanceLeaveCorrection w1 = new winAttendanceLeaveCorrection();
            w1.Width = this.Width;
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight + 3;
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnTrnManualSalary_Click(object sender, RoutedEventArgs e)
        {
            // - WINDOW SIZE
            winTrnManualSalary w1 = new winTrnManualSalary();
            w1.Width = this.Width;
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight + 3;
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnTrnRateSalary_Click(object sender, RoutedEventArgs e)
        {
            // - WINDOW SIZE
            winTrnRateSalary w1 = new winTrnRateSalary();
            w1.Width = this.Width;
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight + 3;
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnTrnManualDeduction_Click(object sender, RoutedEventArgs e)
        {
            // - WINDOW SIZE
            winTrnManualDeduction w1 = new winTrnManualDeduction();
            w1.Width = this.Width;
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight + 3;
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnTrnSalaryImport_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same minus-2 width and height sizing as the employee import view.
            winTrnSalaryImport w1 = new winTrnSalaryImport();
            w1.Width = this.Width - 2;
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight - 2;
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnTrnSalaryUpdate_Click(object sender, RoutedEventArgs e)
        {
            winTrnSalaryUpdate w1 = new winTrnSalaryUpdate();
            w1.Width = this.Width - 2;
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight - 2;
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnTrnLoanNew_Click(object sender, RoutedEventArgs e)
        {
            winTrnLoans w1 = new winTrnLoans { Owner = this };
            w1.Show();
        }


        private void BtnTrnItInvestments_Click(object sender, RoutedEventArgs e)
        {
            winTrnItInvestments w1 = new winTrnItInvestments { Owner = this };
            w1.Show();
        }


        private void BtnRunPayroll_Click(object sender, RoutedEventArgs e)
        {
            // - OPEN WINDOW
            winTrnRunPayroll w1 = new winTrnRunPayroll { Owner = this };
            // Opened modally, so the main window cannot open other screens while the payroll run
            // window is up.
            w1.ShowDialog();
        }


        private void BtnRptSalaryRegister_Click(object sender, RoutedEventArgs e)
        {
            // - WINDOW SIZE
            winRptSalaryRegister w1 = new winRptSalaryRegister();
            w1.Width = this.Width;
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight + 3;
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnRptSalaryRate_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptSalaryManual_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptSalaryTime_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptBank_Click(object sender, RoutedEventArgs e)
        {
            // - OPEN WINDOW
            winRptSalaryBankLetter w1 = new winRptSalaryBankLetter { Owner = this };
            // Modal, like the payroll run, so the main window is blocked until the bank letter
            // window closes.
            w1.ShowDialog();
        }


        private void BtnRptEmpSummary_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptEmpJoining_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptEmpExits_Click(object sender, RoutedEventArgs e)
        {
            // Like the other report and setup windows below, this one is modeless and owned by the
            // main window.
            winRptEmpExits w1 = new winRptEmpExits { Owner = this };
            w1.Show();
        }


        private void BtnRptEmpLoan_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptNotifications_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptAttRegis_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptLeaveSummary_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptHistory_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptAttTime_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptDeductions_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BtnRptStatESIReturn_Click(object sender, RoutedEventArgs e)
        {
            winRptStatESI w1 = new winRptStatESI { Owner = this };
            w1.Show();
        }


        private void BtnRptStatPFReturn_Click(object sender, RoutedEventArgs e)
        {
            winRptStatPF w1 = new winRptStatPF { Owner = this };
            w1.Show();
        }


        private void BtnRptStatPFArrearReturn_Click(object sender, RoutedEventArgs e)
        {
            winRptStatPFArrear w1 = new winRptStatPFArrear { Owner = this };
            w1.Show();
        }


        private void BtnRptStatPTaxSummary_Click(object sender, RoutedEventArgs e)
        {
            winRptStatPTax w1 = new winRptStatPTax { Owner = this };
            w1.Show();
        }


        private void BtnRptStatITaxSummary_Click(object sender, RoutedEventArgs e)
        {
            winRptStatITax w1 = new winRptStatITax { Owner = this };
            w1.Show();
        }


        private void BtnLocation_Click(object sender, RoutedEventArgs e)
        {
            winLocation w1 = new winLocation { Owner = this };
            w1.Show();
        }


        private void BtnCostCenter_Click(object sender, RoutedEventArgs e)
        {
            winCostCenter w1 = new winCostCenter { Owner = this };
            w1.Show();
        }


        private void BtnDepartment_Click(object sender, RoutedEventArgs e)
        {
            winDepartment w1 = new winDepartment { Owner = this };
            w1.Show();
        }


        private void BtnDesignation_Click(object sender, RoutedEventArgs e)
        {
            winDesignation w1 = new winDesignation { Owner = this };
            w1.Show();
        }


        private void BtnGrade_Click(object sender, RoutedEventArgs e)
        {
            winGrade w1 = new winGrade { Owner = this };
            w1.Show();
        }


        private void BtnShift_Click(object sender, RoutedEventArgs e)
        {
            winShift w1 = new winShift { Owner = this };
            w1.Show();
        }


        private void BtnComponent_Click(object sender, RoutedEventArgs e)
        {
            winComponent w1 = new winComponent { Owner = this };
            w1.Show();
        }


        private void BtnDeduction_Click(object sender, RoutedEventArgs e)
        {
            winDeduction w1 = new winDeduction { Owner = this };
            w1.Show();
        }


        private void BtnStatESI_Click(object sender, RoutedEventArgs e)
        {
            winDeductionESI w1 = new winDeductionESI { Owner = this };
            w1.Show();
        }


        private void BtnStatPF_Click(object sender, RoutedEventArgs e)
        {
            winDeductionPF w1 = new winDeductionPF { Owner = this };
            w1.Show();
        }


        private void BtnStatProfTax_Click(object sender, RoutedEventArgs e)
        {
            winDeductionPTax w1 = new winDeductionPTax { Owner = this };
            w1.Show();
        }


        private void BtnStatIncTax_Click(object sender, RoutedEventArgs e)
        {
            winDeductionIncomeTax w1 = new winDeductionIncomeTax { Owner = this };
            w1.Show();
        }

        private void BtnSetupAttendance_Click(object sender, RoutedEventArgs e)
        {
            winAttendanceType w1 = new winAttendanceType { Owner = this };
            w1.Show();
        }


        private void BtnSetupAttendanceImport_Click(object sender, RoutedEventArgs e)
        {
            winAttendanceImportSettings w1 = new winAttendanceImportSettings { Owner = this };
            w1.Show();
        }


        private void BtnSetupAttendanceMachineCodes_Click(object sender, RoutedEventArgs e)
        {
            winAttendanceMachineCodes w1 = new winAttendanceMachineCodes { Owner = this };
            w1.Show();
        }


        private void BtnSetupAttendanceOther_Click(object sender, RoutedEventArgs e)
        {
            winAttendanceSettings w1 = new winAttendanceSettings { Owner = this };
            w1.Show();
        }


        private void BtnManageUsers_Click(object sender, RoutedEventArgs e)
        {
            winUser w1 = new winUser();
            w1.Width = this.Width;
            // The user management view is hosted in the main panel, using the plus-3 height
            // formula, instead of opening as a separate window.
            w1.Height = this.Height - menuMain.ActualHeight - toolbarMain.ActualHeight - statusbarMain.ActualHeight + 3;
            this.panelMainArea.Children.Clear();
            this.panelMainArea.Children.Add(w1);
        }


        private void BtnEmpBanks_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeBankDetails w1 = new winEmployeeBankDetails { Owner = this };
            w1.Show();
        }


        private void BtnSetupHoliday_Click(object sender, RoutedEventArgs e)
        {
            winHoliday w1 = new winHoliday { Owner = this };
            w1.Show();
        }


        private void BtnSetupWeekOffs_Click(object sender, RoutedEventArgs e)
        {
            winWeekOffs w1 = new winWeekOffs { Owner = this };
            w1.Show();
        }


        private void BtnSetupPeriod_Click(object sender, RoutedEventArgs e)
        {
            winPeriod w1 = new winPeriod { Owner = this };
            w1.Show();
        }


        private void BtnSetupEmployeeCode_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeCode w1 = new winEmployeeCode { Owner = this };
            w1.Show();
        }


        private void BtnHelpOnline_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute must be true for a web address to open in the default browser; on
            // .NET Core and later its default is false, and Process.Start would try to run the
            // address as an executable.
            Process.Start(new ProcessStartInfo("https://www.payroll-vendor.example/docs/index/payroll-desktop") { UseShellExecute = true });
        }


        private void BtnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            winUserChangePwd w1 = new winUserChangePwd { Owner = this };
            w1.Show();
        }


        private void BtnAgreement_Click(object sender, RoutedEventArgs e)
        {
            winAgreement w1 = new winAgreement { Owner = this };
            w1.Show();
        }


        private void BtnCheckUpdates_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the startup update check, so the same 45-day rule applies when the user asks
            // for updates manually.
            this.CheckUpdates();
        }


        private void CheckUpdates()
        {
            // The status text is set before the check and cleared at the end whether the check
            // succeeds or throws.
            this.lblBackground.Content = "Checking for updates...";

            try
            {
                // - IF APP-FILE NOT PRESENT OR APP-FILE AGE LESSER THAN 45 DAYS, NOT MANDATORY
                double AppAgeDays = 15;
                // AppAgeDays starts at 15, which is below the 45-day threshold, so a missing
                // executable leaves the update optional.
                string AppFile = System.IO.Path.Combine(EnVar.AppPath, "lorvonex.exe");
                if (System.IO.File.Exists(AppFile))
                {
                    System.IO.FileInfo f1 = new System.IO.FileInfo(AppFile);
                    // Days are counted from the file's last write time up to midnight today, so
                    // the value can be fractional. For example, a file written 50.5 days before
                    // today midnight gives 50.5.
                    AppAgeDays = (DateTime.Today - f1.LastWriteTime).TotalDays;
                }

                // Only an age strictly over 45 forces the update: 45.0 stays optional, while 50.5
                // sets both Mandatory and the Forced mode.
                if (AppAgeDays > 45)
                {
                    // - MAKE UPDATE MANDATORY
                    AutoUpdater.Mandatory = true;
                    // These AutoUpdater settings are static. This method only ever sets them to
                    // true and never back, so once one check has forced the update, later checks
                    // in the same session stay forced.
                    AutoUpdater.UpdateMode = Mode.Forced;
                }
                // The skip button is hidden for every check, forced or not, so an offered update
                // cannot be skipped.
                AutoUpdater.ShowSkipButton = false;
                AutoUpdater.DownloadPath = EnVar.AppTempPath;
                // The settings above must be assigned before Start, because Start uses whatever
                // the static properties hold at that moment.
                AutoUpdater.Start("https://admin.payroll-vendor.example/api/versioncheck?productsku=" + "lorvonex");
            }
            catch (Exception ex)
            {
                // A failure during the check is logged with only the exception message and then
                // swallowed, so a failed check never stops the window from loading.
                Logger.LogIt("error", "MainWindow | CheckUpdates | " + ex.Message);
            }

            // Runs after both the success and the failure path, so the status label is always
            // cleared when the method returns.
            this.lblBackground.Content = "";
        }


        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            winAbout w1 = new winAbout { Owner = this };
            w1.Show();
        }


        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Minimising the main window also minimises every window that has it as Owner.
            WindowState = System.Windows.WindowState.Minimized;
        }
    }

}
