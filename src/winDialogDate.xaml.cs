/*
 * Asks for a single date: the caller sets Prompt and Date, the window loads them into the label
 * and the date picker, and OK stores the picked date back in Date. If the dialog is cancelled or
 * no date is picked, Date keeps the value the caller passed in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winDialogDate.xaml
    /// </summary>

    public partial class winDialogDate : Window
    {
        public winDialogDate()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblPrompt.Content = Prompt;
            // Date is non-nullable, so the picker always opens with a value: DateTime's default if
            // the caller never set one.
            dtInput.SelectedDate = Date;            
            dtInput.Focus();
        }
        public string Prompt { get; set; }
        public DateTime Date { get; set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

            // The user can clear the picker, so a null here blocks OK instead of failing on the
            // cast below.
            if(dtInput.SelectedDate == null)
            {
                MessageBox.Show("Please select a date.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            this.Date = (DateTime)dtInput.SelectedDate;

            this.DialogResult = true;

        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
