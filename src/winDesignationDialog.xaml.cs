/*
 * Adds or renames a designation under a grade: the caller sets DesignationId, GradeId,
 * DesignationName and TitleText, Window_Loaded fills the grade list from the database, and
 * OK_Button_Click validates the input and stores it back in those fields. A designation name has
 * to be unique only within its grade, ignoring case, and the record's own Id is left out of that
 * check. The getters return the fields, which the caller reads after a true DialogResult.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winDesignationDialog.xaml
    /// </summary>
    public partial class winDesignationDialog : Window
    {
        public string TitleText;
        /// <summary>
        /// Zero means a new designation; otherwise this Id is excluded from the duplicate check.
        /// </summary>
        public int DesignationId=0;
        public int GradeId=0;
        public string DesignationName;

        public winDesignationDialog()
        {
            InitializeComponent();

            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblTitle.Content = TitleText;
            txtName.Text = DesignationName;

            using (var db = new AppDbContext())
            {
                // Grades are listed by name, each item pairing the grade name for display with its
                // Id as the value.
                foreach (var grd in db.Grades.OrderBy(a=>a.Name))
                {
                    cmbGrade.Items.Add(new Classes.TextValuePair<string, int>(grd.Name, grd.Id));
                }
            }

            // Preselects the caller's grade only for a positive Id; otherwise nothing is selected
            // and the user has to pick one.
            if (GradeId > 0) cmbGrade.SelectedValue = GradeId;

            txtName.Focus();
            txtName.SelectAll();
        }
        public int GetDesignationId()
        {
            return DesignationId;
        }
        public string GetDesignationName()
        {
            return DesignationName;
        }
        public int GetGradeId()
        {
            return GradeId;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(txtName.Text))
            {
                MessageBox.Show("Please enter Designation name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtName.Focus();
                return;
            }
            // TryParse writes straight into GradeId, so the field holds the chosen grade (or 0 if
            // parsing fails) before the dialog closes.
            if(cmbGrade.SelectedValue == null || !Int32.TryParse(cmbGrade.SelectedValue.ToString(), out GradeId))
            {
                MessageBox.Show("Please select a Grade.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbGrade.Focus();
                return;
            }

            // Assigned before the duplicate query, which compares against this field; if the name
            // is rejected, the field already holds the typed text.
            this.DesignationName = txtName.Text;

            using (var db = new AppDbContext())
            {
                // Scoped to the chosen grade, so the same name under a different grade is allowed.
                var count = db.Designations.Where(a => a.GradeId == this.GradeId &&
                a.Id != this.DesignationId && a.Name.ToLower() == this.DesignationName.ToLower()).Count();

                if(count>0)
                {
                    MessageBox.Show("A Designation with this name already exist under same Grade. Please try another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtName.Focus();
                    return;
                }
            }

            this.DialogResult = true;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
