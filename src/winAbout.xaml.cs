/*
 * Shows the app version and license details in an about window, and on F2 offers a test-data step.
 * That step is guarded by a confirmation and an employee-count check. License text comes from the
 * subscription that LicenseHelper returns when it has one, otherwise from the EnVar fallback
 * values.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lorvonex.Models;
using lorvonex.Classes;
using ToastNotifications.Position;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;


namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAbout.xaml
    /// </summary>
    public partial class winAbout : Window
    {
        public winAbout()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.lblVersion.Content = "Ver. " + EnVar.AppVersion;
            // A null result sends the labels to the EnVar values in the else branch; both branches
            // format the date as abbreviated month, day and four-digit year.
            var sd = LicenseHelper.ReadSubscriptionAsync();
            if (sd != null)
            {
                lblClientName.Content = sd.clientname;
                lblValidity.Content = (sd.istrial ? "Trial License" : "Purchased License") + " (Valid till: " + sd.validtill.ToString("MMM dd, yyyy") + ")";
            }
            else
            {
                lblClientName.Content = EnVar.CompanyName;
                lblValidity.Content = (EnVar.IsTrial ? "Trial License" : "Purchased License") + " (Valid till: " + EnVar.ValidTill.ToString("MMM dd, yyyy") + ")";
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {                
                MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure you want to insert test data?", "Confirm Action", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) return;

                try
                {
                    using (var _context = new AppDbContext())
                    {
                        // Any existing employee row stops the procedure with a warning; only an
                        // empty Employees table gets past this check.
                        if (_context.Employees.Count() > 0)
                        {
                            EnVar.toastNotifier.ShowWarning("Employee records already exist. Cannot proceed with procedure.");
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Database failures surface as an error toast carrying the exception message
                    // instead of escaping the key handler.
                    EnVar.toastNotifier.ShowError("An error occurred. " + ex.Message);
                }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the main window before closing, so keyboard input returns there.
            MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            mainWindow.Focus();
            this.Close();
        }
    }
}
