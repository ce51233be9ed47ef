/*
 * Asks for a records-per-page count and a sort order for salary slips, and hands them back through
 * RecordCount and SortByCode once OK passes validation.
 */
using System.Windows;
using System.Windows.Controls;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winRptSalarySlipDialog.xaml
    /// </summary>
    public partial class winRptSalarySlipDialog : Window
    {
        public winRptSalarySlipDialog()
        {
            InitializeComponent();
        }

        int recs;

        public int RecordCount { get { return recs; } set { recs = value; } }

        bool sortbycode;
        public bool SortByCode { get { return sortbycode; } set { sortbycode = value; } }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            int count;
            // Non-numeric text and numbers outside 1 to 3 get separate messages; both keep the
            // dialog open and select the text so it can be retyped.
            if (!int.TryParse(txtRecords.Text, out count))
            {
                MessageBox.Show("Please enter a valid 'Records Per Page'", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtRecords.Focus();
                txtRecords.SelectAll();
            }
            else if (count < 1 || count > 3)
            {
                MessageBox.Show("Please enter a value between 1 to 3 for 'Records Per Page'", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtRecords.Focus();
                txtRecords.SelectAll();
            }
            else
            {
                RecordCount = count;
                // True only when the code radio button is checked; unchecked or indeterminate
                // gives false.
                SortByCode = rdCode.IsChecked == true;
                this.DialogResult = true;
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
