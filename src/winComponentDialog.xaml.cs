/*
 * Edits one salary component: the caller sets the public properties and shows the window,
 * Window_Loaded copies them into the controls, and OK_Button_Click validates the input and writes
 * it back to the same properties before closing with a true DialogResult. The OK handler checks
 * the fields in order and stops at the first failure. It then queries AppDbContext so that no
 * other component has the same name or alias, ignoring case. The caller reads the properties only
 * after ShowDialog returns true; on cancel or any rejection they keep the values passed in.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winComponentDialog.xaml
    /// </summary>
    public partial class winComponentDialog : Window
    {
        /// <summary>
        /// A plain field rather than a property, shown in lblTitle when the window loads.
        /// </summary>
        public string TitleText;
        /// <summary>
        /// A value above zero means an existing component. It is also the Id excluded from the
        /// duplicate checks, so a record never collides with itself.
        /// </summary>
        public int compid { get; set; }
        public string compname { get; set; }
        public string alias { get; set; }
        /// <summary>
        /// Holds one of the single-letter type codes listed in Window_Loaded ("F", "R", "C", "T" or
        /// "M"), not the display text.
        /// </summary>
        public string comptype { get; set; }
        public int sortid { get; set; }
        public Boolean active { get; set; }

        public winComponentDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires when the window is shown, so every property must be set before
            // ShowDialog.
            lblTitle.Content = TitleText;
            txtName.Text = compname;
            txtAlias.Text = alias;
            txtSortId.Text = sortid.ToString();

            cmbCompType.Items.Add(new Classes.KeyValue<string, string>("F", "Fixed Monthly"));
            cmbCompType.Items.Add(new Classes.KeyValue<string, string>("R", "Rate Based"));
            cmbCompType.Items.Add(new Classes.KeyValue<string, string>("C", "Calculated Rate"));
            cmbCompType.Items.Add(new Classes.KeyValue<string, string>("T", "Time Linked"));
            cmbCompType.Items.Add(new Classes.KeyValue<string, string>("M", "Manual"));
            // Runs after the items are added, so the stored code can be matched against an
            // existing item.
            cmbCompType.SelectedValue = this.comptype;

            Chkactive.IsChecked = active;

            // The type of an existing component is locked, so only new components can pick a type.
            if (compid > 0) cmbCompType.IsEnabled = false;  
                     


            txtName.Focus();
            txtName.SelectAll();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(txtName.Text))
            {
                MessageBox.Show("Please enter Salary Component name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtName.Focus();
                return;
            }

            if(String.IsNullOrWhiteSpace(txtAlias.Text))
            {
                MessageBox.Show("Please enter Alias (Short Name).", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtAlias.Focus();
                return;
            }

            if (cmbCompType.SelectedIndex < 0)
            {
                MessageBox.Show("Please select Salary Component Type.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbCompType.Focus();
                return;
            }

            short Comorder;
            // The order is parsed as a 16-bit value, so text above 32767 or non-numeric text fails
            // here with the "enter" message rather than the range message below.
            if (!Int16.TryParse(txtSortId.Text, out Comorder))
            {
                MessageBox.Show("Please enter Display Order", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtSortId.Focus();
                return;
            }

            // Input such as "0" or "-5" parses, but is rejected here.
            if (Comorder <= 0)
            {
                MessageBox.Show("Enter a valid Display Order (Greater than 0)", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtSortId.Focus();
                return;
            }

                        
            using (var db = new AppDbContext())
            {
                //Check existance of same name
                var count = db.Components.Where(a => a.Id != compid &&  a.Name.ToLower() == txtName.Text.ToLower()).Count();
                if (count > 0)
                {
                    MessageBox.Show("A Salary Component with this Name already exist.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //Check existance of same short name
                var count2 = db.Components.Where(a => a.Id != compid && a.Alias.ToLower() == txtAlias.Text.ToLower()).Count();
                if (count2 > 0)
                {
                    MessageBox.Show("A Salary Component with this Alias already exist.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


            }

            // Write-back happens only after every check has passed, so a rejected OK leaves the
            // caller's values untouched.
            this.compname = txtName.Text;
            this.alias = txtAlias.Text;
            // Safe to dereference because the SelectedIndex check above guarantees an item is
            // chosen.
            this.comptype = cmbCompType.SelectedValue.ToString();
            this.sortid = Comorder;
            this.active = Chkactive.IsChecked.Value;
            // Setting DialogResult closes the modal window and makes ShowDialog return this value.
            this.DialogResult = true;

        }
      
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
