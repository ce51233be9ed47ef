/*
 * Shows whether the logged-in user, kept in EnVar.loginuser, has accepted the agreement, and
 * records that acceptance. On load, the cached user's timestamp sets the label and the Accept
 * button. On Accept, the user's row is loaded by Id, stamped with the local time and saved. The
 * cached user is then updated and the label redrawn, so the database, the cache and the window
 * stay in step.
 */
using System;
using System.Linq;
using System.Windows;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAgreement.xaml: shows the agreement and records the logged-in user's acceptance.
    /// </summary>
    public partial class winAgreement : Window
    {
        public winAgreement()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowAccepted(EnVar.loginuser.AgreementAcceptedOn);
        }

        private void ShowAccepted(DateTime? acceptedOn)
        {
            lblAccepted.Content = acceptedOn.HasValue ? "Accepted by " + EnVar.loginuser.Username + " on " + acceptedOn.Value.ToString("MMM dd, yyyy HH:mm") : "Not yet accepted by " + EnVar.loginuser.Username + ".";
            // Accept stays enabled only while no timestamp is set, so one acceptance locks it.
            btnAccept.IsEnabled = !acceptedOn.HasValue;
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    User userrow = db.Users.Find(EnVar.loginuser.Id);
                    if (userrow == null) { MessageBox.Show("User details not found. Please logout and login again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

                    userrow.AgreementAcceptedOn = DateTime.Now;
                    db.Entry(userrow).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    // This copy runs only after SaveChanges succeeds, so on an error the cached
                    // user keeps its old value.
                    EnVar.loginuser.AgreementAcceptedOn = userrow.AgreementAcceptedOn;
                    ShowAccepted(userrow.AgreementAcceptedOn);
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAgreement | BtnAccept_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the first open MainWindow before this window closes.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
