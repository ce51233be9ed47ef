/*
 * Edits the time-linked pay settings of one salary component in a modal dialog. The caller sets
 * the public properties before showing it, and Window_Loaded copies them into the controls.
 * btnSave_Click validates the minute boxes, writes the control states back into the same
 * properties and sets DialogResult to true, so the caller should read them only after a true
 * result.
 */
using lorvonex.Classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToastNotifications.Messages;

namespace lorvonex
{
    public partial class winComponentTimeDialog : Window
    {
        public winComponentTimeDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pressing the left button on the label drags the whole window; other buttons are ignored.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Inputs set by the caller before ShowDialog and outputs read after a true result; Save
        /// resets a minute value to 0 whenever its matching flag is unchecked.
        /// </summary>
        public int ComponentId { get; set; }
        public string ComponentName { get; set; }
        public bool PayInHours { get; set; }
        public bool PayOutHours { get; set; }
        public bool PayEarlyHours { get; set; }
        public int MinEarlyMins { get; set; }
        public bool PayEarlyHoursFull { get; set; }
        public bool PayLateHours { get; set; }
        public int MinLateMins { get; set; }
        public bool PayLateHoursFull { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblName.Content = ComponentName;
            chkInHours.IsChecked = PayInHours;
            chkOutHours.IsChecked = PayOutHours;
            chkEarlyHours.IsChecked = PayEarlyHours;
            numEarlyMins.Text = MinEarlyMins.ToString();
            chkEarlyHoursFull.IsChecked = PayEarlyHoursFull;
            chkLateHours.IsChecked = PayLateHours;
            numLateMins.Text = MinLateMins.ToString();
            chkLateHoursFull.IsChecked = PayLateHoursFull;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Minutes are parsed only when early pay is checked: "15" gives 15, while "abc" or
            // "-5" shows a warning, selects the box and returns with the dialog still open.
            if (chkEarlyHours.IsChecked == true)
            {
                int outInteger;
                if (Int32.TryParse(numEarlyMins.Text, out outInteger) == false || outInteger < 0)
                {
                    EnVar.toastNotifier.ShowWarning("Please enter valid Early Minutes");
                    numEarlyMins.Focus();
                    numEarlyMins.SelectAll();
                    return;
                }
                this.MinEarlyMins = outInteger;
            }
            else
                this.MinEarlyMins = 0;
            // If this check fails, MinEarlyMins has already been updated while all six flags below
            // keep their old values.
            if (chkLateHours.IsChecked == true)
            {
                int outInteger;
                if (Int32.TryParse(numLateMins.Text, out outInteger) == false || outInteger < 0)
                {
                    EnVar.toastNotifier.ShowWarning("Please enter valid Late Minutes");
                    numLateMins.Focus();
                    numLateMins.SelectAll();
                    return;
                }
                this.MinLateMins = outInteger;
            }
            else
                this.MinLateMins = 0;

            this.PayInHours = chkInHours.IsChecked.Value;
            this.PayOutHours = chkOutHours.IsChecked.Value;
            this.PayEarlyHours = chkEarlyHours.IsChecked.Value;
            this.PayEarlyHoursFull = chkEarlyHoursFull.IsChecked.Value;
            this.PayLateHours = chkLateHours.IsChecked.Value;
            this.PayLateHoursFull = chkLateHoursFull.IsChecked.Value;

            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with ShowDialog returning false.
            this.DialogResult = false;
        }
    }
}
