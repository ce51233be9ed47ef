/*
 * Adds or edits one family member of an employee: the caller sets the properties, and a positive
 * RecordId puts the window into edit mode, where it fills the controls and locks the relationship.
 * OK requires a relationship and a name, then copies all four values back to the properties for
 * the caller to read after a true DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winEmployeeRelativeDialog.xaml
    /// </summary>
    public partial class winEmployeeRelativeDialog : Window
    {
        /// <summary>
        /// Zero or less means a new relative; in that case the properties are not loaded into the
        /// controls.
        /// </summary>
        public int RecordId { get; set;}
        public string Relationship {get;set;}
        public string RelativeName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public Boolean IsDependent { get; set; }

        public winEmployeeRelativeDialog()
        {
            InitializeComponent();
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(RecordId>0)
            {
                txtName.Text = this.RelativeName;
                cmbRelation.Text = this.Relationship;
                dtDOB.SelectedDate = DateOfBirth; 
                chkDep.IsChecked = this.IsDependent;  
                // An existing relative's relationship cannot be changed, only the name, birth date
                // and dependent flag.
                cmbRelation.IsEnabled = false;  
            }
            cmbRelation.Focus();  
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Requires an item to be selected from the list, not only text in the box.
            if (cmbRelation.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a relationship", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbRelation.Focus();
                return;
            }

            if (String.IsNullOrWhiteSpace(txtName.Text))
            {
                MessageBox.Show("Please enter relative name", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtName.Focus();
                return;
            }

            this.Relationship = cmbRelation.Text;
            this.RelativeName = txtName.Text;
            // The birth date is optional: a blank picker stores null.
            this.DateOfBirth = dtDOB.SelectedDate;
            this.IsDependent = chkDep.IsChecked.Value;

            this.DialogResult = true;

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
