/*
 * Acts as the startup gate when the splash window loads. It initializes the application, checks
 * the login ticket, then the subscription, then loads companies, updating lblStatus before each
 * check. Each failure or branch either opens the next window (license signup, add company, or
 * login with the company list) or shows a message. The splash closes itself on every path.
 */
using lorvonex.Classes;
using System;
using System.Collections.Generic;
using System.Windows;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winSplash.xaml
    /// </summary>
    public partial class winSplash : Window
    {
        List<DbOperations.CompanyDTO> list = new List<DbOperations.CompanyDTO>();

        public winSplash()
        {
            InitializeComponent();
        }

        /// <summary>
        /// async void is required for an event handler, and the awaits let the status label repaint
        /// while the checks run.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DbOperations.InitializeApplication())
            {
                MessageBox.Show("Application initialization failed. \n\nApplication will now close.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
                return;
            }

            lblVersion.Content = "Version: " + EnVar.AppVersion;

            lblStatus.Content = "Checking login...";

            var result = await LicenseHelper.CheckTicketAsync();

            // A failed ticket check sends the user to license signup instead of showing a message.
            if (!result.success)
            {
                winLicenseSignup winL = new winLicenseSignup();
                winL.Show();
                winL.Focus();
                Close();
                return;
            }

            lblStatus.Content = "Checking license...";

            result = await LicenseHelper.CheckSubscriptionAsync();

            if (!result.success)
            {
                MessageBox.Show(result.message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                Close();
                return;
            }
            else
            {
                // A successful subscription check can still carry a message, which is shown only
                // when it isn't blank.
                if (!string.IsNullOrWhiteSpace(result.message))
                {
                    MessageBox.Show(result.message, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }


            lblStatus.Content = "Loading companies...";

            list = DbOperations.GetListOfCompanies(false);

            // A null or empty list means no company exists yet, so the user is sent to create one.
            if (list == null || list.Count == 0)
            {
                winAddCompany win1 = new winAddCompany();
                win1.Show();
                win1.Focus();
                Close();
                return;
            }

            winLogin win = new winLogin();
            // Hands the loaded companies to the login window before showing it.
            win.ListOfCompanies = list;
            win.Show();
            win.Focus();
            Close();
        }

    }
}
