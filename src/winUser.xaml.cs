/*
 * Hosts user administration as a control placed inside the main window: a grid of users with
 * per-row links to change access, reset a password, edit or delete. Each handler opens a
 * short-lived AppDbContext, runs its guards, saves, and most then call LoadUsers to rebuild the
 * grid. Passwords are stored as a SHA-256 hash of the password followed by a 20-character per-user
 * salt, encoded with Encoding.Unicode and turned into text by Functions.HashToString. Edit and
 * delete refuse to leave no administrator, delete also refuses to remove the last account or the
 * logged-in user's own, and caught exceptions are logged through Logger and shown in a message
 * box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Classes;
using lorvonex.Models;
using System.Data.Entity;
using System.Security.Cryptography;
using System.Text;
using ToastNotifications.Messages;

namespace lorvonex
{
    public partial class winUser : UserControl
    {
        public winUser()
        {
            InitializeComponent();
        }
        
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadUsers();
        }
       

        
        /// <summary>
        /// Projects every user into the flat user row class; a null Mobile becomes 0 so it fits the
        /// non-nullable mobile field, and the four link captions are fixed strings. On failure the
        /// error is logged with class and method name and the grid keeps whatever it showed before.
        /// </summary>
        private void LoadUsers()
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    var result = (from u in db.Users
                                  select new user
                                  {
                                      id = u.Id,
                                      username = u.Username,
                                      fullname = u.FullName,
                                      active = u.IsActive,
                                      admin = u.IsAdmin,
                                      lastlogin = u.LastLogin,
                                      email = u.EmailId,
                                      salt = u.Salt,
                                      mobile = u.Mobile ?? 0,
                                      access = "Change Access", reset = "Reset Password", edit = "Edit", delete = "Delete"
                                  }).ToList();

                    dataGrid.ItemsSource = result;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winUser | LoadUsers | " + ex.Message);
                MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }
        

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // This control is not a window, so the first MainWindow is used as the dialog's owner;
            // First throws if none is open. Id 0 and blank fields put the dialog in add mode.
            var diag = new winUserDialog { Owner = Application.Current.Windows.OfType<MainWindow>().First() };
            diag.TitleText = "Add User";
            diag.id = 0;
            diag.fullname = "";
            diag.username = "";
            diag.email = "";
            diag.mobile = null;

            // Only an explicit false result cancels; the values are read back from the dialog
            // afterwards.
            if (diag.ShowDialog() == false) return;

            try
            {
                string fullname = diag.fullname;
                string username = diag.username;
                string password = diag.password;
                string email = diag.email;
                long? mobile = diag.mobile;
                bool isadmin = diag.admin;

                using (var db = new AppDbContext())
                {
                    // Convert.ToInt64 turns a null long? into 0, so a blank mobile is stored as 0
                    // on add, whereas edit stores the nullable value as is.
                    long num = Convert.ToInt64(mobile);
                    
                    // Usernames are compared lowercased, so "Admin" and "admin" clash; the check
                    // runs before hashing so nothing is computed for a rejected name.
                    int c = db.Users.Where(a => a.Username.ToLower() == username.ToLower()).Count();
                    if (c > 0)
                    {
                        MessageBox.Show("User with the same username already exits. Please try with another username.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    
                    // A fresh 20-character salt per user is appended to the password before
                    // hashing, so equal passwords give different stored hashes. Login code must
                    // repeat exactly this order, encoding and conversion to match.
                    var salt = Functions.RandomString(20);
                    SHA256 sha256Hash = SHA256.Create();
                    byte[] bytes = sha256Hash.ComputeHash(Encoding.Unicode.GetBytes(password + salt));
                    string hashpassword = Functions.HashToString(bytes);


                    User user = new User();
                    user.FullName = fullname;
                    user.Username = username;
                    user.Salt = salt;
                    user.Password = hashpassword;
                    user.EmailId = email;
                    user.Mobile = num;
                    user.IsAdmin = isadmin;
                    // New accounts start active; last login is left unset.
                    user.IsActive = true;

                    db.Users.Add(user);
                    db.SaveChanges();
                    // Uses the shared toast notifier held in EnVar rather than a message box for
                    // success.
                    EnVar.toastNotifier.ShowInformation("User successfully created");

                    LoadUsers();
                }

            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winUser | btnAdd_Click | " + ex.Message);
                MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        

        private void AccessColumn_Click(object sender, RoutedEventArgs e)
        {
            // The row's user object comes from the clicked Hyperlink's DataContext.
            var rowData = (((e.OriginalSource as System.Windows.Documents.Hyperlink)).DataContext as user);

            // Administrators are never shown the access dialog, since access rules apply only to
            // non-admin users.
            if (rowData.admin == true)
            {
                MessageBox.Show("Administrators have un-restriced access. Please select another user.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var diag = new winUserAccess { Owner = Application.Current.Windows.OfType<MainWindow>().First() };
            diag.id = rowData.id;
            // Shown as the full name followed by the username in parentheses, e.g. "fullname
            // (username)".
            diag.userdisplay = rowData.fullname + " (" + rowData.username + ")";
            diag.ShowDialog();
        }

        private void ResetColumn_Click(object sender, RoutedEventArgs e)
        {
            var rowData = (((e.OriginalSource as System.Windows.Documents.Hyperlink)).DataContext as user);
            if (rowData == null) return;

            var diag = new winDialogPassword();
            diag.Owner = Application.Current.Windows.OfType<MainWindow>().First();
            diag.Prompt = "New Password";

            if (diag.ShowDialog() == false) return;

            string userInput = diag.UserInput;
            // An empty entry is rejected before the database is opened.
            if (string.IsNullOrEmpty(userInput))
            {
                MessageBox.Show("No password was entered.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                using (var db = new AppDbContext())
                {
                    // Re-reads the user so an account deleted since the grid loaded is reported
                    // instead of updated.
                    User user = db.Users.Where(a => a.Id == rowData.id).FirstOrDefault();
                    if (user == null)
                    {
                        MessageBox.Show("User not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // The existing salt is kept and only generated when blank, so older records
                    // without one get a salt on their first reset; the new hash uses whichever
                    // salt ends up on the record.
                    if (String.IsNullOrWhiteSpace(user.Salt)) user.Salt = Functions.RandomString(20);
                    SHA256 sha256Hash = SHA256.Create();
                    byte[] bytes = sha256Hash.ComputeHash(Encoding.Unicode.GetBytes(userInput + user.Salt));
                    string hashpassword = Functions.HashToString(bytes);

                    user.Password = hashpassword;
                    db.Entry(user).State = EntityState.Modified;
                    db.SaveChanges();
                    // When resetting one's own password, the in-memory logged-in user gets the
                    // same salt and hash, so later checks against EnVar.loginuser see the new
                    // values. The grid is not reloaded because no shown column changes.
                    if (user.Id == EnVar.loginuser.Id) { EnVar.loginuser.Salt = user.Salt; EnVar.loginuser.Password = hashpassword; }

                    EnVar.toastNotifier.ShowInformation("User password successfully resetted");
                }

            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winUser | ResetColumn_Click | " + ex.Message);
                MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Edits profile fields and the admin flag only; the password is left untouched and is
        /// changed only through the reset link.
        /// </summary>
        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            var rowData = (((e.OriginalSource as System.Windows.Documents.Hyperlink)).DataContext as user);

            var diag = new winUserDialog { Owner = Application.Current.Windows.OfType<MainWindow>().First() };
            diag.TitleText = "Edit User";
            diag.id = rowData.id;
            diag.fullname = rowData.fullname;
            diag.username = rowData.username;
            diag.email = rowData.email;
            // rowData.mobile is 0 for a user without a number, so the dialog receives 0 rather
            // than null in that case.
            diag.mobile = rowData.mobile;
            diag.admin = rowData.admin;

            if (diag.ShowDialog() == false) return;

            try
            {
                string fullname = diag.fullname;
                string username = diag.username;
                string email = diag.email;
                long? mobile = diag.mobile;
                bool isadmin = diag.admin;

                using (var db = new AppDbContext())
                {
                    // Demotion is refused when no other user is admin. For example, with a single
                    // admin, unticking admin on that account gives cAdmin 0 and the edit stops
                    // before any change is made.
                    if (isadmin == false)
                    {
                        int cAdmin = db.Users.Where(a => a.Id != rowData.id && a.IsAdmin == true).Count();
                        if (cAdmin == 0)
                        {
                            MessageBox.Show("This is the only administrator account and cannot be set as non-admin.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    User userrecord = db.Users.Find(rowData.id);
                    if (userrecord == null)
                    {
                        MessageBox.Show("User record not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Excludes the record itself, so keeping the same username or changing only
                    // its case passes.
                    int c = db.Users.Where(a => a.Id != userrecord.Id && a.Username.ToLower() == username.ToLower()).Count();
                    if (c > 0)
                    {
                        MessageBox.Show("A user with the same username already exits. Please try with another username.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    userrecord.FullName = fullname;
                    userrecord.Username = username;
                    userrecord.EmailId = email;
                    // The nullable value is written directly, so a cleared mobile is stored as
                    // null here.
                    userrecord.Mobile = mobile;
                    userrecord.IsAdmin = isadmin;
                    db.Entry(userrecord).State = EntityState.Modified;
                    db.SaveChanges();

                    EnVar.toastNotifier.ShowInformation("User successfully updated");
                    LoadUsers();
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winUser | EditColumn_Click | " + ex.Message);
                MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            var rowData = (((e.OriginalSource as System.Windows.Documents.Hyperlink)).DataContext as user);
            // Blocks deleting the logged-in account before any confirmation or database access.
            if (rowData.id == EnVar.loginuser.Id)
            {
                MessageBox.Show("You cannot delete your own account", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The confirmation comes before the guards, so a refusal message can still follow a
            // Yes.
            MessageBoxResult mbconfirm = MessageBox.Show("Are you sure you want to delete this User?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (mbconfirm == MessageBoxResult.No) return;

            try
            {
                using (var db = new AppDbContext())
                {
                    // Refuses when only one user exists at all.
                    int userCount = db.Users.Count();
                    if (userCount == 1)
                    {
                        MessageBox.Show("Cannot delete the only user account", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        return;
                    }

                    // Counts admins other than the target; zero means removing this user would
                    // leave no administrator, so the delete stops.
                    int noAdmin = db.Users.Where(a => a.Id != rowData.id && a.IsAdmin == true).Count();
                    if (noAdmin == 0)
                    {
                        MessageBox.Show("Cannot delete the only admin account", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        return;
                    }

                    // Find is used so a user removed elsewhere in the meantime is reported instead
                    // of causing a failed remove.
                    User userrecord = db.Users.Find(rowData.id);
                    if (userrecord == null)
                    {
                        MessageBox.Show("User account not found. Please try again.", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        return;
                    }

                    db.Users.Remove(userrecord);
                    db.SaveChanges();

                    LoadUsers();
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winUser | DeleteColumn_Click | " + ex.Message);
                MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // This view lives inside the main window's panelMainArea, so exiting clears that panel
            // instead of closing a window.
            var main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            main.panelMainArea.Children.Clear();
        }

        /// <summary>
        /// Flat grid row holding a detached copy of each user; the last four strings are the link
        /// captions for the row's action columns.
        /// </summary>
        public class user
        {
            public int id { get; set; }
            public string username { get; set; }
            public string fullname { get; set; }
            public DateTime? lastlogin { get; set; }
            public string email { get; set; }
            public long mobile { get; set; }
            public string salt { get; set; }
            public bool active { get; set; }
            public bool admin { get; set; }
            public string access { get; set; }
            public string reset { get; set; }
            public string edit { get; set; }
            public string delete { get; set; }
        }
        
    }
}
