/*
 * A window for getting a licence: log in, sign up, or switch to the OTP login window. Each button
 * checks its fields in order and stops at the first empty or bad one, showing a message and
 * focusing that field. It then passes the values to LicenseHelper while SetBusy locks the window.
 * A successful result opens winSplash and closes this window; otherwise the result's message is
 * shown.
 */
using lorvonex.Classes;
using System.Windows;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winLicenseSignup.xaml
    /// </summary>
    public partial class winLicenseSignup : Window
    {
        public winLicenseSignup()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblMsg.Text = "";
            txtLoginUsername.Focus();
        }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtLoginUsername.Text))
            {
                lblMsg.Text = "Please enter username.";
                txtLoginUsername.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(txtLoginPassword.Password))
            {
                lblMsg.Text = "Please enter password.";
                txtLoginPassword.Focus();
                return;
            }

            SetBusy(true);
            // The username is trimmed, but the password is sent exactly as typed.
            var result = await LicenseHelper.LoginAsync(txtLoginUsername.Text.Trim(), txtLoginPassword.Password);
            // The window is unlocked after the awaited call returns, before its result is read.
            SetBusy(false);

            if (result.success)
                OpenSplash();
            else
                lblMsg.Text = result.message;
        }

        private async void btnSignup_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtClient.Text))
            {
                lblMsg.Text = "Please enter company name.";
                txtClient.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(txtContact.Text))
            {
                lblMsg.Text = "Please enter contact name.";
                txtContact.Focus();
                return;
            }
            // The text must parse as a long whose digits come to exactly ten characters. For
            // example, 9876543210 passes, 919876543210 has twelve and fails, and 98765 fails. The
            // parsed number, not the text, goes to SignupAsync.
            if (!long.TryParse(txtMobile.Text, out long mobile) || mobile.ToString().Length != 10)
            {
                lblMsg.Text = "Please enter a 10 digit mobile without 0 or 91";
                txtMobile.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(txtEmail.Text))
            {
                lblMsg.Text = "Please enter email.";
                txtEmail.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(txtPassword.Password))
            {
                lblMsg.Text = "Please enter password.";
                txtPassword.Focus();
                return;
            }

            SetBusy(true);
            // The text fields are trimmed; the password is sent as typed.
            var result = await LicenseHelper.SignupAsync(txtClient.Text.Trim(), txtContact.Text.Trim(), mobile, txtEmail.Text.Trim(), txtPassword.Password);
            SetBusy(false);

            if (result.success)
                OpenSplash();
            else
                lblMsg.Text = result.message;
        }

        private void btnLoginOtp_Click(object sender, RoutedEventArgs e)
        {
            winLicenseLoginOtp win = new winLicenseLoginOtp();
            win.Show();
            win.Focus();
            // The OTP window is shown before this one closes, so one window stays open throughout.
            Close();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void OpenSplash()
        {
            winSplash win = new winSplash();
            win.Show();
            Close();
        }

        private void SetBusy(bool busy)
        {
            // Locking the whole tab control and Exit stops a second request from starting while
            // one runs. On unlock the message is left for the caller to replace.
            tabMain.IsEnabled = !busy;
            btnExit.IsEnabled = !busy;
            if (busy) lblMsg.Text = "Please wait...";
        }
    }
}
