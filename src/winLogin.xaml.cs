/*
 * Signs a user into one of several companies, each backed by its own data file. The click handler
 * checks the selection, locks the form and points EnVar.DbFilePath at the chosen file. It then
 * runs the schema upgrade and credential check on a BackgroundWorker. The worker and its
 * completion handler share state through the Result, LoginUser, CompanyName and Message fields. On
 * success, the completion handler publishes the user globally and opens MainWindow with menus
 * limited by the user's access areas. On failure, it unlocks the form and shows Message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    public partial class winLogin : Window
    {
        /// <summary>
        /// Public so the caller can fill it before the window loads; the refresh button replaces
        /// it. The combo shows each entry's name and uses its file as the selected value.
        /// </summary>
        public List<DbOperations.CompanyDTO> ListOfCompanies = new List<DbOperations.CompanyDTO>();

        /// <summary>
        /// Copied from the controls on the UI thread, because the worker thread reads these fields
        /// and cannot touch controls.
        /// </summary>
        private string Username, Password;
        /// <summary>
        /// Set true only when the password hash matches; every other path in StartLogin leaves or
        /// sets it false.
        /// </summary>
        private bool Result = false;
        private User LoginUser;
        private string CompanyName, Message = "";

        public winLogin()
        {
            InitializeComponent();
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only for the left button, since it requires that button to be
            // pressed.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblVersion.Content = "Version: " + EnVar.AppVersion;
            
            // Only informs the user; the combo is still bound to the list even when it is null or
            // empty.
            if (ListOfCompanies == null || ListOfCompanies.Count == 0)
            {
                MessageBox.Show("No companies are defined. Click 'Add Company' to add new company.", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            
            cmbCompany.DisplayMemberPath = "name";
            cmbCompany.SelectedValuePath = "file";
            cmbCompany.ItemsSource = ListOfCompanies;

            if (cmbCompany.Items.Count > 0)
                cmbCompany.SelectedIndex = 0;

            txtUsername.Focus();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The success message and preselection happen only when the refreshed list has
            // entries.
            ListOfCompanies = DbOperations.GetListOfCompanies(true);
            cmbCompany.ItemsSource = ListOfCompanies;

            if (cmbCompany.Items.Count > 0)
            {
                MessageBox.Show("List of companies successfully refreshed.", "Refresh Completed",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cmbCompany.SelectedIndex = 0;
                cmbCompany.Focus();
            }
        }

        private void TxtUsername_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the password only when a username has been typed.
            if (e.Key == Key.Return && !string.IsNullOrEmpty(txtUsername.Text))
                txtPassword.Focus();
        }

        private void TxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter with a non-empty password starts the login; the handler uses neither of the
            // null arguments.
            if (e.Key == Key.Return && !string.IsNullOrEmpty(txtPassword.Password))
                Btnlogin_Click(null, null);
        }

        private void Btnlogin_Click(object sender, RoutedEventArgs e)
        {
            if (cmbCompany.SelectedIndex < 0)
            {
                lblMessage.Text = "Please select a company";
                return;
            }

            // SelectedValue is the company's file path, because SelectedValuePath is "file".
            if (!File.Exists(cmbCompany.SelectedValue.ToString()))
            {
                lblMessage.Text = "Company data file not found. Please refresh list of companies.";
                return;
            }

            // Every input and button is locked so the company or credentials cannot change while
            // the worker runs; CompleteLogin unlocks them only on failure.
            cmbCompany.IsEnabled = false;
            btnRefresh.IsEnabled = false;
            txtUsername.IsEnabled = false;
            txtPassword.IsEnabled = false;
            btnLogin.IsEnabled = false;
            btnAdd.IsEnabled = false;
            btnBackup.IsEnabled = false;
            btnRestore.IsEnabled = false;
            btnExit.IsEnabled = false;

            Username = txtUsername.Text;
            Password = txtPassword.Password;

            //Set path of the selected company database.
            EnVar.DbFilePath = cmbCompany.SelectedValue.ToString();

            lblMessage.Text = "Logging in...";

            // DoWork runs StartLogin on a pool thread; RunWorkerCompleted raises CompleteLogin
            // back on the thread that started the worker.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += StartLogin;
            worker.RunWorkerCompleted += CompleteLogin;
            worker.RunWorkerAsync();
        }

        private void StartLogin(object sender, DoWorkEventArgs e)
        {
            //Upgrade database structure (if required)
            if (!DbOperations.UpgradeDatabase(out Message))
            {
                // On upgrade failure the credential check is skipped, Result stays false and the
                // upgrade's own message is what the user sees.
                Logger.LogIt("error", Message);
            }
            else
            {
                Logger.LogIt("info", Message);

                //Check login credential for validity
                try
                {
                    using (var db = new AppDbContext())
                    {
                        // A missing configuration row stops the login before any user lookup.
                        var cfg = db.AppConfigs.FirstOrDefault();
                        if (cfg == null)
                        {
                            Message = "Configuration information missing.";
                            return;
                        }

                        LoginUser = db.Users.Where(a => a.Username == Username).FirstOrDefault();
                        if (LoginUser == null)
                        {
                            Message = "Invalid username or password";
                            return;
                        }

                        string salt = LoginUser.Salt;
                        var hasher = SHA256.Create();
                        // The stored hash is SHA-256 over the UTF-16 bytes of the password
                        // followed by the salt, turned into text by Functions.HashToString. For
                        // example, password "abc" with salt "xyz" hashes the 12 bytes of "abcxyz".
                        string hash = Functions.HashToString(hasher.ComputeHash(Encoding.Unicode.GetBytes(Password + salt)));
                        if (hash == LoginUser.Password)
                        {
                            if (cfg != null)
                                CompanyName = cfg.CompanyName;
                            else
                                CompanyName = "Demo Company";

                            // The login time is saved before Result is set, so a failed save
                            // throws into the catch and the login fails.
                            LoginUser.LastLogin = DateTime.Now;
                            db.SaveChanges();
                            Result = true;
                        }
                        else
                        {
                            // Cleared so a rejected attempt leaves no user for CompleteLogin to
                            // publish.
                            LoginUser = null;
                            Message = "Invalid username or password";
                            Result = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any database or hashing exception becomes the text shown on the form.
                    Message = ex.Message;
                    Result = false;
                }
            }
        }

        private void CompleteLogin(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Result)
            {
                // These globals are set before MainWindow is constructed, so it can read them.
                EnVar.loginuser = LoginUser;
                EnVar.CompanyName = CompanyName;

                MainWindow win = new MainWindow();
                Application.Current.MainWindow = win;  //toasts are placed on the main window

                //Set the menu items accordingly
                if (!LoginUser.IsAdmin)
                {
                    // Admins keep every menu. For other users, each listed menu stays enabled only
                    // if at least one UserAccess row has its exact area key. A user with only
                    // "empadd" and "reports" rows keeps just those two menus enabled.
                    using (var db = new AppDbContext())
                    {
                        // The user's access rows are loaded once; each check below then filters
                        // that in-memory list.
                        List<UserAccess> accesslist = db.UserAccesses.Where(a => a.UserId == LoginUser.Id).ToList();
                        if (accesslist.Where(a => a.AccessArea == "empadd").Count() == 0) win.mnuEmpAdd.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "empedit").Count() == 0) win.mnuEmpEdit.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "empimport").Count() == 0) win.mnuEmpImport.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "empexit").Count() == 0) win.mnuEmpExit.IsEnabled = false;

                        if (accesslist.Where(a => a.AccessArea == "attimporttime").Count() == 0) win.mnuAttImportTime.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "attvalidate").Count() == 0) win.mnuAttValidate.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "attimportmonth").Count() == 0) win.mnuAttImportMonth.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "attemployee").Count() == 0) win.mnuAttEmployee.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "attdaily").Count() == 0) win.mnuAttDaily.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "attcorrection").Count() == 0) win.mnuAttCorrection.IsEnabled = false;

                        if (accesslist.Where(a => a.AccessArea == "trnsalarymanual").Count() == 0) win.mnuTrnSalaryManual.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "trnsalaryrate").Count() == 0) win.mnuTrnSalaryRate.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "trndeductionmanual").Count() == 0) win.mnuTrnDeductionManual.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "trnsalaryimport").Count() == 0) win.mnuTrnSalaryImport.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "trnsalaryupdate").Count() == 0) win.mnuTrnSalaryUpdate.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "trnloans").Count() == 0) win.mnuTrnLoans.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "trninvestments").Count() == 0) win.mnuTrnInvestments.IsEnabled = false;
                        if (accesslist.Where(a => a.AccessArea == "trnrunpayroll").Count() == 0) win.mnuTrnRunPayroll.IsEnabled = false;

                        if (accesslist.Where(a => a.AccessArea == "reports").Count() == 0) win.mnuReports.IsEnabled = false;

                        if (accesslist.Where(a => a.AccessArea == "setup").Count() == 0) win.mnuSetup.IsEnabled = false;
                    }
                }

                // The main window is shown before this one closes, so under the default
                // OnLastWindowClose mode the application never runs without an open window.
                win.Show();
                this.Close();
            }
            else
            {
                cmbCompany.IsEnabled = true;
                btnRefresh.IsEnabled = true;
                txtUsername.IsEnabled = true;
                txtPassword.IsEnabled = true;
                btnLogin.IsEnabled = true;
                btnAdd.IsEnabled = true;
                btnBackup.IsEnabled = true;
                btnRestore.IsEnabled = true;
                btnExit.IsEnabled = true;

                // The message is also set as the tooltip, so its full text can be read when the
                // label is too narrow for it.
                lblMessage.Text = Message;
                lblMessage.ToolTip = Message;
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The add-company window replaces this one; login is not reopened here.
            winAddCompany win = new winAddCompany();
            win.Show();
            this.Close();
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application rather than just closing this window.
            System.Windows.Application.Current.Shutdown();
        }
    }
}
