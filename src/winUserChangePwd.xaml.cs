/*
 * Changes the logged-in user's password: OK_Button_Click checks that all three boxes are filled
 * and the new pair match, verifies the existing password against the hash held in EnVar.loginuser,
 * then stores a new SHA-256 hash for the new password. The database row is saved first, and the
 * in-memory EnVar.loginuser copy is updated only after SaveChanges returns, so a failed save
 * leaves that copy unchanged.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winUserChangePwd.xaml
    /// </summary>
    public partial class winUserChangePwd : Window
    {
        public winUserChangePwd()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtOldPassword.Focus();
        }


        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order and stop at the first failure, moving focus to the box that
            // needs attention.
            if (string.IsNullOrWhiteSpace(txtOldPassword.Password))
            {
                MessageBox.Show("Please enter Existing Password", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtOldPassword.Focus();
                return;
            }
            else if (string.IsNullOrWhiteSpace(txtPassword.Password))
            {
                MessageBox.Show("Please enter New Password", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtPassword.Focus();
                return;
            }
            else if (string.IsNullOrWhiteSpace(txtRepeatPassword.Password))
            {
                MessageBox.Show("Please enter Confirm Password", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtRepeatPassword.Focus();
                return;
            }
            else if(txtPassword.Password != txtRepeatPassword.Password)
            {
                MessageBox.Show("New password and Confirm Password do not match", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtRepeatPassword.Focus();
                return;
            }

            SHA256 sha256 = SHA256.Create();
            // The existing password plus the stored salt is encoded as UTF-16 (Encoding.Unicode),
            // hashed with SHA-256 and turned into a string by Functions.HashToString; it must
            // equal the stored hash exactly.
            string _hashedpassword = Functions.HashToString(sha256.ComputeHash(Encoding.Unicode.GetBytes(txtOldPassword.Password + EnVar.loginuser.Salt)));
            if (_hashedpassword != EnVar.loginuser.Password)
            {
                MessageBox.Show("Existing password is not correct. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtOldPassword.Focus();
                return;
            }

            string _salt = EnVar.loginuser.Salt;
            // The current salt is kept when there is one; a user without a salt gets a new
            // 20-character one, which is saved together with the new hash so later checks use the
            // same pair.
            if (string.IsNullOrWhiteSpace(_salt)) _salt = Functions.RandomString(20);
            // The same hashing steps as the check above are used, so the stored value matches what
            // the old-password check computes next time.
            string _newhashedpassword = Functions.HashToString(sha256.ComputeHash(Encoding.Unicode.GetBytes(txtPassword.Password + _salt)));

            try
            {
                using (var db = new AppDbContext())
                {
                    User userrow = db.Users.Find(EnVar.loginuser.Id);
                    if (userrow == null) { MessageBox.Show("User details not found. Please logout and login again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

                    userrow.Salt = _salt;
                    userrow.Password = _newhashedpassword;
                    db.Entry(userrow).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    // The session copy is updated after the save so a second change in the same
                    // session checks against the new hash.
                    EnVar.loginuser.Salt = _salt;
                    EnVar.loginuser.Password = _newhashedpassword;
                    MessageBox.Show("Password successfully updated!", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the method name and shown, and the window stays open
                // for another try.
                Logger.LogIt("error", "winChangePassword | OK_Button_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the first open MainWindow before this window closes; First
            // expects one to be open.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
