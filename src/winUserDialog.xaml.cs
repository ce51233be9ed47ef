/*
 * Collects the details of a new or existing user account and hands the values back to the caller.
 * The caller sets TitleText and the data properties before showing the dialog; an id above 0
 * selects edit mode, which fills the fields and disables the password boxes. OK checks the fields
 * in a fixed order, stops at the first problem with a warning and focus on the offending box, then
 * queries AppDbContext to make sure that no other user holds the username, e-mail or mobile. The
 * properties are overwritten and DialogResult set to true only after every check passes; the
 * dialog itself saves nothing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winUserDialog.xaml
    /// </summary>
    public partial class winUserDialog
    {
        /// <summary>
        /// Always becomes the window title, and also the heading label in edit mode.
        /// </summary>
        public string TitleText;

        public winUserDialog()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Above 0 selects edit mode in Window_Loaded, and a password is required only when it is
        /// exactly 0. The duplicate checks skip the row with this id, so an edited user never
        /// clashes with itself.
        /// </summary>
        public int id { get; set; }
        public string username { get; set; }
        public string fullname { get; set; }
        public string email { get; set; }
        /// <summary>
        /// A null value shows as an empty box, since ToString on an empty nullable gives an empty
        /// string.
        /// </summary>
        public long? mobile { get; set; }
        public bool admin { get; set; }
        public string password { get; set; }

        /// <summary>
        /// Reads the properties set by the caller, so they must be assigned before the window
        /// loads.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = TitleText;

            if (this.id > 0)
            {
                lblTitle.Content = TitleText;
                txtFullName.Text = fullname;
                txtUserName.Text = username;

                // In edit mode the password cannot be changed here, and the boxes are not
                // validated because id is not 0.
                txtPassword.IsEnabled = false;
                txtRepeatPassword.IsEnabled = false;

                txtEmail.Text = email;
                txtMobile.Text = mobile.ToString();
                chkAdmin.IsChecked = admin;
                txtFullName.SelectAll();
            }

            // Focus starts on the full name in both modes; in edit mode its text is selected so
            // typing replaces it.
            txtFullName.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtFullName.Text))
            {
                MessageBox.Show("Please enter Full Name", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtFullName.Focus();
                return;
            }

            if (String.IsNullOrWhiteSpace(txtUserName.Text))
            {
                MessageBox.Show("Please enter a Username", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtUserName.Focus();
                return;
            }

            // Only ASCII letters and digits pass, so spaces, dots and accented letters are
            // rejected.
            if (!Regex.IsMatch(txtUserName.Text, "^[a-zA-Z0-9]+$"))
            {
                MessageBox.Show("Username should only contain letters (a-z) and numbers (0-9)", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtUserName.Focus();
                return;
            }

            if (this.id == 0)
            {
                if (string.IsNullOrWhiteSpace(txtPassword.Password))
                {
                    MessageBox.Show("Please enter Login password", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtPassword.Focus();
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtRepeatPassword.Password))
                {
                    MessageBox.Show("Please enter Repeat password", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtRepeatPassword.Focus();
                    return;
                }

                if (txtPassword.Password != txtRepeatPassword.Password)
                {
                    MessageBox.Show("Password and Repeat Password do not match", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtRepeatPassword.Focus();
                    return;
                }
            }


            if (!string.IsNullOrWhiteSpace(txtEmail.Text))
            {
                if (!Regex.IsMatch(txtEmail.Text,
                    @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$"))
                {
                    MessageBox.Show("Please enter a valid Email Address", "Warning", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    txtEmail.Focus();
                    return;
                }
            }


            // Stays 0 for an empty entry or a literal 0, and both count as no mobile number.
            long _mobile = 0;
            // Any other entry must be exactly 10 characters and parse as a long. The length test
            // runs first, so TryParse runs only for 10-character input; 9876543210 passes and
            // fills _mobile, and 12345 is rejected.
            if (!string.IsNullOrWhiteSpace(txtMobile.Text) && txtMobile.Text != "0" &&
                (txtMobile.Text.Length != 10 || !long.TryParse(txtMobile.Text, out _mobile)))
            {
                MessageBox.Show("Please enter a valid 10 digit mobile number", "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                txtMobile.Focus();
                return;
            }



            try
            {
                using (var db = new AppDbContext())
                {
                    // Usernames compare case-insensitively, so Admin clashes with an existing
                    // admin.
                    if (db.Users.Where(a => a.Id != id && a.Username.ToLower() == txtUserName.Text.ToLower()).Count() >
                        0)
                    {
                        MessageBox.Show("A user with this username already exist.\n Please try another username.",
                            "Warning",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        txtUserName.Focus();
                        return;
                    }

                    // E-mail uniqueness is checked only when an address is entered, so many users
                    // may leave it empty.
                    if (!string.IsNullOrWhiteSpace(txtEmail.Text))
                    {
                        if (db.Users.Where(
                                a => a.Id != id &&
                                     a.EmailId.ToLower() ==
                                     txtEmail.Text.ToLower()).Count() > 0)
                        {
                            MessageBox.Show(
                                "A user with this e-mail address already exist.\n Please try another e-mail address or leave empty.",
                                "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            txtUserName.Focus();
                            return;
                        }
                    }

                    // Runs only when a number was parsed, so users without a mobile never clash.
                    if (_mobile > 0)
                    {
                        if (db.Users.Where(
                                a => a.Id != id && a.Mobile != null && a.Mobile.Value == _mobile).Count() > 0)
                        {
                            MessageBox.Show(
                                "A user with this mobile number already exist.\n Please try another mobile number or leave empty.",
                                "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            txtUserName.Focus();
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A database error is logged and shown, and the dialog stays open with the
                // properties unchanged.
                Logger.LogIt("error", "winUserDialog | EditColumn_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The fields are copied back only here, so a rejected or cancelled attempt leaves the
            // caller's values intact; mobile gets 0, not null, when no number was entered.
            this.fullname = txtFullName.Text;
            this.username = txtUserName.Text;
            this.email = txtEmail.Text;
            this.mobile = _mobile;
            this.password = txtPassword.Password;
            this.admin = chkAdmin.IsChecked.Value;

            // Setting DialogResult closes a dialog shown with ShowDialog and makes that call
            // return true, which tells the caller to read the properties.
            this.DialogResult = true;
        }

        void btnExit_Click(Object sender, RoutedEventArgs e)
        {
            // Closes with a false result and leaves the properties as the caller set them.
            this.DialogResult = false;
        }
    }
}
