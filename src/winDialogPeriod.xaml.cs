/*
 * Lets the user pick one period from the database. Window_Loaded fills the combo box with every
 * Period, newest DateStart first. OK stores the chosen period's Id in PeriodId and closes with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winDialogPeriod.xaml
    /// </summary>
    public partial class winDialogPeriod : Window
    {
        public winDialogPeriod()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblPrompt.Content = Prompt;
            // Any exception while loading is caught and ignored. The list keeps whatever was added
            // before the failure, which may be nothing.
            try
            {
                // The context is disposed right after loading because the combo box keeps only
                // Id/Name pairs, not the entities.
                using (AppDbContext db = new AppDbContext())
                {
                    List<Period> periods = db.Periods.OrderByDescending(a => a.DateStart).ToList();
                    foreach (Period period in periods)
                    {
                        cmbPeriod.Items.Add(new Classes.KeyValue<int, string>(period.Id, period.Name));
                    }
                }
            }
            catch (Exception)
            {
            }

        }
        public string Prompt { get; set; }
        public int PeriodId { get; set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (cmbPeriod.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a period.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The cast expects SelectedValue to be the int key of the selected pair.
            PeriodId = (int)cmbPeriod.SelectedValue;
            DialogResult = true;
        }
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
