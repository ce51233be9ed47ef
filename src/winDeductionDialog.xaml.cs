/*
 * Edits one deduction in a modal window. The caller sets the public properties and TitleText, and
 * Window_Loaded copies them into the controls and fills the type combo with three coded choices.
 * OK_Button_Click validates the fields and copies them back into the properties. It then rejects
 * the save if another deduction in the database has the same name or alias. A true DialogResult
 * tells the caller the properties hold the accepted values.
 */
using lorvonex.Models;
using System;
using System.Linq;
using System.Windows;

namespace lorvonex
{
    public partial class winDeductionDialog : Window
    {
        // Input Variable
        public string TitleText;

        public winDeductionDialog()
        {
            InitializeComponent();
        }

        public int DeductionId { get; set; }
        public string DeductionName { get; set; }
        public string alias { get; set; }
        public string dedtype { get; set; }
        public int sortid { get; set; }
        public bool active { get; set; }

        /// <summary>
        /// Stays true until Window_Loaded has filled the form, so CmbDedType_SelectionChanged
        /// ignores selection changes made while loading.
        /// </summary>
        public bool Loading = true;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Form Items
            Title = TitleText;
            lblTitle.Content = TitleText;

            txtName.Text = DeductionName;
            txtAlias.Text = alias;
            cmbDedType.Text = dedtype;
            txtSortid.Text = sortid.ToString();
            Chkactive.IsChecked = active;

            // Each item pairs a one-letter code with its label.
            cmbDedType.Items.Add(new { Value = "F", Text = "Fixed" });
            cmbDedType.Items.Add(new { Value = "P", Text = "Percent" });
            cmbDedType.Items.Add(new { Value = "M", Text = "Manual" });

            // A positive Id marks an existing deduction: its stored type is selected and the combo
            // is locked. A new deduction with Id 0 may pick any type.
            if (DeductionId > 0)
            {
                cmbDedType.SelectedValue = dedtype;
                cmbDedType.IsEnabled = false;
            }

            txtName.Focus();
            txtName.SelectAll();

            Loading = false;
        }

        private void CmbDedType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Loading)
                return;

            if (cmbDedType.SelectedIndex < 0)
                return;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // Validation
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                MessageBox.Show("Please enter Deduction Name", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtName.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(txtAlias.Text))
            {
                MessageBox.Show("Please enter Deduction Alias (Short Name)", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtAlias.Focus();
                return;
            }

            if (cmbDedType.SelectedValue == null)
            {
                MessageBox.Show("Please select Deduction Type", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbDedType.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(txtSortid.Text))
            {
                MessageBox.Show("Please enter Display Order.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtSortid.Focus();
                return;
            }

            // Display order must parse as an int: '3' gives 3, while '3.5' or 'abc' is rejected.
            if (!int.TryParse(txtSortid.Text, out int _sortid))
            {
                MessageBox.Show("Please enter a valid value in Display Order", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtSortid.Focus();
                return;
            }

            // Check Duplicate
            DeductionName = txtName.Text;
            alias = txtAlias.Text;
            dedtype = cmbDedType.SelectedValue.ToString();
            sortid = _sortid;
            active = Chkactive.IsChecked.Value;

            // All outputs are already copied at this point, so a rejected duplicate leaves them
            // holding the typed values while the dialog stays open.
            using (AppDbContext db = new AppDbContext())
            {
                // Matches other rows only, ignoring case. Excluding DeductionId lets an edit keep
                // its own name, and the alias check below works the same way.
                if(db.Deductions.Where(a => a.Id != DeductionId && a.Name.ToLower() == DeductionName.ToLower()).Count() > 0)
                {
                    MessageBox.Show("A Deduction with same 'Name' already exist, Please try with another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (db.Deductions.Where(a => a.Id != DeductionId && a.Alias.ToLower() == alias.ToLower()).Count() > 0)
                {
                    MessageBox.Show("A Deduction with same 'Alias' already exist, Please try with another alias.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

            }

            // Closes the dialog with a true result, and the caller then reads the properties.
            DialogResult = true;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
              
    }
}
