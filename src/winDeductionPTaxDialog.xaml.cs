/*
 * Edits one professional-tax slab. The caller fills the properties, Window_Loaded copies them into
 * the controls, and OK_Button_Click parses the edited text back. The properties are overwritten,
 * and the dialog closes with DialogResult true, only when every field is valid; Cancel closes with
 * false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winDeductionPTaxDialog.xaml
    /// </summary>
    public partial class winDeductionPTaxDialog : Window
    {
        public winDeductionPTaxDialog()
        {
            InitializeComponent();
        }
        /// <summary>
        /// StateName and EffectiveDate are shown only in labels, so OK never changes them.
        /// </summary>
        public string StateName
        {
            get;
            set;
        }
        public string EffectiveDate
        {
            get;
            set;
        }
        public int AmountFrom
        {
            get;
            set;
        }
        public int AmountTo
        {
            get;
            set;
        }
        public int TaxAmount
        {
            get;
            set;
        }
        public short Month
        {
            get;
            set;
        }
        /// <summary>
        /// The values set on the properties before the window loads are the ones displayed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblStateName.Content = StateName;
            lblEffectiveFrom.Content = EffectiveDate;
            txtFrom.Text = AmountFrom.ToString();
            txtTo.Text = AmountTo.ToString();
            txtTax.Text = TaxAmount.ToString();
            txtMonth.Text = Month.ToString();
            // Selecting and focusing the first amount lets the user type over it at once.
            txtFrom.SelectAll();
            txtFrom.Focus();
        }

        /// <summary>
        /// Fields are checked in the order From, To, Tax, Month. The first failure shows a warning,
        /// focuses that box and returns without touching any property.
        /// </summary>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            int nAmountFrom;
            if (int.TryParse(txtFrom.Text, out nAmountFrom) == false)
            {
                MessageBox.Show("Please enter a valid Amount From", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtFrom.Focus();
                return;
            }
            int nAmountTo;
            if (int.TryParse(txtTo.Text, out nAmountTo) == false)
            {
                MessageBox.Show("Please enter a valid Amount To", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtTo.Focus();
                return;
            }
            int nTaxAmount;
            if (int.TryParse(txtTax.Text, out nTaxAmount) == false)
            {
                MessageBox.Show("Please enter a valid Tax Amount", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtTax.Focus();
                return;
            }
            short nMonth;
            // Text outside the short range, such as 40000, fails TryParse and gets the same
            // message as non-numeric input.
            if (short.TryParse(txtMonth.Text, out nMonth) == false)
            {
                MessageBox.Show("Please enter a valid Month (0-12)", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtMonth.Focus();
                return;
            }
            else
            {
                // A parsed value such as 13 or -1 passes TryParse but is rejected here; 0 is
                // accepted.
                if (nMonth < 0 || nMonth > 12)
                {
                    MessageBox.Show("Please enter a valid Month (0-12)", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    txtMonth.Focus();
                    return;
                }
            }
            // The properties are written only after every check passes, so a rejected attempt
            // keeps the caller's original values.
            AmountFrom = nAmountFrom;
            AmountTo = nAmountTo;
            TaxAmount = nTaxAmount;
            Month = nMonth;
            DialogResult = true;
        }
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
