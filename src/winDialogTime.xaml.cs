/*
 * Asks the user for a time of day and returns it in selectedTime with DialogResult true. Pressing
 * OK with nothing picked keeps the dialog open instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winDialogTime.xaml
    /// </summary>
    public partial class winDialogTime : Window
    {
        public winDialogTime()
        {
            InitializeComponent();
        }

        public DateTime selectedTime { get; set; }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            
            if (!tmPick.SelectedTime.HasValue)
            {
                // When no time is chosen, the border brush is changed and the picker focused to
                // mark the missing value.
                this.tmPick.BorderBrush = new SolidColorBrush(Color.FromRgb(23, 160, 93));
                this.tmPick.Focus();
            }
            else
            {
                selectedTime = tmPick.SelectedTime.Value;
                this.DialogResult = true;
            }

        }

        private void tmPick_SelectedTimeChanged(object sender, RoutedPropertyChangedEventArgs<DateTime?> e)
        {
            // Any change to the picked time resets the border brush, clearing the mark set by OK.
            this.tmPick.BorderBrush = new SolidColorBrush(Color.FromRgb(200, 200, 200));
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
