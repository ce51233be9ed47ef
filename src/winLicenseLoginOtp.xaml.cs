/*
 * Runs a two-step mobile OTP login: the mobile number is checked and an OTP is requested, then the
 * typed OTP is verified and, on success, a splash window replaces this one. Each step disables the
 * inputs and starts a threading timer that moves a progress bar through the UI dispatcher. It then
 * awaits a wrapper that pauses one second, calls LicenseHelper and stores the outcome in the
 * shared Result and Message fields, which the click handler reads right after the await.
 * Verification only becomes possible after a successful send, and it reuses the Mobile value
 * parsed during sending.
 */
using lorvonex.Classes;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;


namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winLicenseLoginOtp.xaml
    /// </summary>
    public partial class winLicenseLoginOtp : Window
    {
        /// <summary>
        /// Filled by the TryParse in the send handler and read again by VerifyOtpAsync, so it must
        /// hold the number that received the OTP.
        /// </summary>
        private long Mobile;
        private string OTP;
        /// <summary>
        /// Both async wrappers overwrite Result and Message, so each handler reads them immediately
        /// after its own await.
        /// </summary>
        private bool Result = false;
        private string Message = "";
        /// <summary>
        /// Recreated for every request and disposed before recreation, after completion and on
        /// exit, so at most one instance keeps ticking.
        /// </summary>
        Timer timer;

        public winLicenseLoginOtp()
        {
            InitializeComponent();
            txtMobile.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            prog1.Visibility = Visibility.Hidden;
            lblMsg.Text = "";
        }

        private async void btnSendOtp_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtMobile.Text))
            {
                lblMsg.Text = "Please enter registered mobile number.";
                txtMobile.Focus();
                return;
            }
            // A leading zero is lost in parsing, so "0987654321" becomes 987654321, which has 9
            // digits and fails the length check below.
            if (!long.TryParse(txtMobile.Text, out Mobile))
            {
                lblMsg.Text = "Please enter a 10 digit mobile without 0 or 91";
                txtMobile.Focus();
                return;
            }
            else
            {
                if (Mobile.ToString().Length != 10)
                {
                    lblMsg.Text = "Please enter a 10 digit mobile without 0 or 91";
                    txtMobile.Focus();
                    return;
                }
            }

            // Every input, including Exit, stays disabled until the await finishes, so a second
            // request or a shutdown cannot start mid-call.
            prog1.Value = 0; prog1.Visibility = Visibility.Visible;
            txtMobile.IsEnabled = false;
            btnSendOtp.IsEnabled = false;
            btnVerifyOtp.IsEnabled = false;
            txtOtp.IsEnabled = false;
            btnExit.IsEnabled = false;
            lblMsg.Text = "Please wait...";

            if (timer != null) timer.Dispose();
            // The timer fires at once and then every 200 ms, adding 2 per tick, so the bar reaches
            // 100 after 50 ticks (about 10 s) and stays there.
            timer = new Timer(new TimerCallback(ProgressBar), null, 0, 200);

            await LoginOtpAsync();

            // The await resumes on the UI thread, so the controls can be updated directly here.
            prog1.Value = 100;
            prog1.Visibility = Visibility.Hidden;
            btnExit.IsEnabled = true;
            if (timer != null) timer.Dispose();

            if (Result)
            {
                lblMsg.Text = "OTP successfully sent!";
                // The OTP box and Verify button are enabled only after the send succeeds, and the
                // mobile field stays locked to the number used.
                txtOtp.IsEnabled = true;
                btnVerifyOtp.IsEnabled = true;
                txtOtp.Focus();
            }
            else
            {
                lblMsg.Text = Message;
                txtMobile.IsEnabled = true;
                btnSendOtp.IsEnabled = true;
            }
        }
        private async Task LoginOtpAsync()
        {
            // Waits one second before the request, so even a fast reply leaves the progress bar
            // visible briefly.
            await Task.Delay(1000);
            var result = await LicenseHelper.SendOtpAsync(Mobile);
            Result = result.success;
            Message = result.message;
        }

        private async void btnVerityOtp_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtOtp.Password))
                {
                    lblMsg.Text = "Please enter OTP received on your mobile.";
                    txtOtp.Focus();
                    return;
                }

            // Any password of four or more characters goes to the server, and only shorter input
            // is rejected here.
            if (txtOtp.Password.Length < 4)
            {
                lblMsg.Text = "Please enter a valid OTP and try again.";
                txtOtp.Focus();
                return;
            }

            OTP = txtOtp.Password;
            prog1.Value = 0; prog1.Visibility = Visibility.Visible;
            btnVerifyOtp.IsEnabled = false;
            txtOtp.IsEnabled = false;
            btnExit.IsEnabled = false;
            lblMsg.Text = "Please wait...";

            if (timer != null) timer.Dispose();
            timer = new Timer(new TimerCallback(ProgressBar), null, 0, 200);

            await VerifyOtpAsync();

            if (Result)
            {
                if (timer != null) timer.Dispose();
                prog1.Value = 100;
                lblMsg.Text = "OTP successfully verified...";
                // On success the splash window opens before this window closes.
                winSplash win = new winSplash();
                win.Show();
                Close();
            }
            else
            {
                if (timer != null) timer.Dispose();
                lblMsg.Text = Message;
                prog1.Visibility = Visibility.Hidden;
                txtOtp.IsEnabled = true;
                btnVerifyOtp.IsEnabled = true;
                btnExit.IsEnabled = true;

            }

        }
        private async Task VerifyOtpAsync()
        {
            await Task.Delay(1000);
            var result = await LicenseHelper.LoginWithOtpAsync(Mobile, OTP);
            Result = result.success;
            Message = result.message;
        }

        private void ProgressBar(object state)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
            {
                // Ticks keep arriving until the timer is disposed, so this guard stops the bar at
                // 100.
                if (prog1.Value >= 100) return;
                prog1.Value += 2;
            }));
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (timer != null) timer.Dispose();
            // Shuts down the whole application rather than closing only this window.
            Application.Current.Shutdown();
        }
    }
}
