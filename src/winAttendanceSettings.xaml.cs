/*
 * Lets the user view and edit one attendance settings record in the database. On load, the window
 * reads the first stored row into its controls. On save, it validates the minutes box and then
 * either inserts a new row or updates the existing one, each time in a fresh database context. The
 * Loading field keeps the checkbox handler idle until loading has finished.
 */
using ToastNotifications.Messages;
using System;
using System.Linq;
using System.Windows;
using lorvonex.Models;
using System.Data.Entity;
using lorvonex.Classes;

namespace lorvonex
{
    public partial class winAttendanceSettings : Window
    {
        /// <summary>
        /// Stays true if Window_Loaded throws, so the checkbox then never toggles the minutes box.
        /// </summary>
        private bool Loading = true;

        public winAttendanceSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the user drag the window by this label, but only with the left mouse button.
        /// </summary>
        private void Label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    var data = db.AttendanceSettings.FirstOrDefault();

                    if (data != null)
                    {
                        // Any stored value other than "P", including null, selects the Absent
                        // radio button.
                        if (data.DefaultAttendance == "P")
                            rdDefaultPresent.IsChecked = true;
                        else
                            rdDefaultAbsent.IsChecked = true;

                        chkPresentIfPunch.IsChecked = data.PresentIfPunchFound;
                        // The minutes box is enabled here only when punch-based presence is off;
                        // otherwise its enabled state is left unchanged.
                        if(data.PresentIfPunchFound == false)
                            txtPresentMins.IsEnabled = true;
                        txtPresentMins.Text = data.MinPresentMinutes.ToString();
                    }
                }
                Loading = false;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceSettings | Window_Loaded | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void chkPresentIfPunch_Click(object sender, RoutedEventArgs e)
        {
            if (Loading == true)
                return;

            // Enables the minutes box only while the checkbox is unchecked, since the minutes
            // apply only when punch-based presence is off.
            txtPresentMins.IsEnabled = chkPresentIfPunch.IsChecked.Value == true ? false : true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int minPresentMinutes;

            // Checking the box overwrites the text with "10", so validation passes and 10 is
            // stored. For example, "abc" left in the box would be saved as 10.
            if (chkPresentIfPunch.IsChecked == true)
                txtPresentMins.Text = "10";
            
            // Empty or non-numeric text fails TryParse, and "0" or "-5" fails the next check.
            // Either way the box is focused and selected so the user can retype.
            if (int.TryParse(txtPresentMins.Text, out minPresentMinutes) == false)
            {
                MessageBox.Show("Please enter a valid number of In-Office minutes", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtPresentMins.Focus();
                txtPresentMins.SelectAll();
                return;
            }
            else if (minPresentMinutes <= 0)
            {
                MessageBox.Show("In-Office minutes should be more than 0", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtPresentMins.Focus();
                txtPresentMins.SelectAll();
                return;
            }

            try
            {
                using (var db = new AppDbContext())
                {
                    // Only the first row is used, so the settings behave as a single record.
                    var data = db.AttendanceSettings.FirstOrDefault();

                    if (data == null)
                    {
                        data = new AttendanceSetting()
                        {
                            DefaultAttendance = rdDefaultPresent.IsChecked == true ? "P" : "A",
                            PresentIfPunchFound = chkPresentIfPunch.IsChecked.Value,
                            MinPresentMinutes = minPresentMinutes
                        };
                        db.AttendanceSettings.Add(data);
                    }
                    else
                    {
                        data.DefaultAttendance = rdDefaultPresent.IsChecked == true ? "P" : "A";
                        data.PresentIfPunchFound = chkPresentIfPunch.IsChecked.Value;
                        data.MinPresentMinutes = minPresentMinutes;
                        // Marks the entity as Modified so that SaveChanges writes all of its
                        // columns as an update.
                        db.Entry(data).State = EntityState.Modified;
                    }
                    db.SaveChanges();
                    EnVar.toastNotifier.ShowInformation("Settings successfully saved");
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceSettings | btnSave_Click | " + ex.Message);
                MessageBox.Show("An error occurred. \n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Gives focus back to the first open MainWindow before this window closes.
            System.Windows.Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
