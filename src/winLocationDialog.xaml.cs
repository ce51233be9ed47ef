/*
 * Modal dialog that collects a location name and state for add or edit. The caller sets the public
 * fields before ShowDialog, because Window_Loaded reads them to fill the title, text box and state
 * list. OK validates the input, rejects a duplicate and sets DialogResult true. The caller then
 * reads the values back through the getter methods.
 */
using System;
using System.Linq;
using System.Windows;
using lorvonex.Models;

namespace lorvonex
{
    public partial class winLocationDialog : Window
    {
        /// <summary>
        /// 0 means a new location; the duplicate check excludes this id.
        /// </summary>
        public int LocationId = 0;
        public string TitleText;
        public string LocationName;
        public string StateName;

        public winLocationDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The placeholder sits at index 0 with an empty value, which btnOk rejects by
            // requiring index 1 or above.
            cmbState.Items.Add(new { Display = "Select", Value = "" });
            using (var db = new AppDbContext())
            {
                foreach (var a in db.IndianStates.OrderBy(a => a.Name).ToList())
                {
                    cmbState.Items.Add(new { Display = a.Name, Value = a.Name });
                }
            }

            lblTitle.Content = TitleText;
            if (!String.IsNullOrWhiteSpace(LocationName)) txtInput.Text = LocationName;
            // Setting Text picks the list entry matching the saved state; with no saved state the
            // placeholder at index 0 is chosen.
            if (!String.IsNullOrWhiteSpace(StateName)) cmbState.Text = StateName;
            else cmbState.SelectedIndex = 0;

            txtInput.Focus();
            txtInput.SelectAll();
        }

        public int GetLocationId()
        {
            return LocationId;
        }

        public string GetName()
        {
            return txtInput.Text;
        }

        public string GetState()
        {
            // Read after the dialog closes; btnOk has already ensured a real state was selected.
            return cmbState.SelectedValue.ToString();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(txtInput.Text))
            {
                MessageBox.Show("Please enter location name.", "Error!", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtInput.Focus();
                return;
            }
            // Index -1 (nothing chosen) and 0 (placeholder) both fail.
            if (cmbState.SelectedIndex < 1)
            {
                MessageBox.Show("Please select a state.", "Error!", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbState.Focus();
                return;
            }

            LocationName = txtInput.Text;
            StateName = cmbState.SelectedValue.ToString();

            using (var db = new AppDbContext())
            {
                // Name ignores case here while state is compared exactly; the caller repeats the
                // check ignoring case for both.
                if (db.Locations.Where(a => a.Id != LocationId && a.Name.ToLower() == LocationName.ToLower() && a.StateName == StateName).Count() > 0)
                {
                    MessageBox.Show("A Location with this name already exist. Please try another name.", "Error!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    cmbState.Focus();
                    return;
                }
            }

            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
