/*
 * Creates or edits a date-range period: the caller sets the public fields, Window_Loaded copies
 * them into the controls, and OK_Button_Click validates the name and dates, then checks the
 * database for a clash before closing with a true DialogResult. A period must have a unique name,
 * ignoring case, and its range may not overlap any other period; when editing, the period's own Id
 * is left out of both checks. The open and active check boxes are linked, so a closed period
 * cannot be active. The caller reads the results through the getter methods, several of which read
 * the controls directly rather than the fields.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winPeriodDialog.xaml
    /// </summary>
    public partial class winPeriodDialog : Window
    {
        public string TitleText;
        /// <summary>
        /// Zero selects the new-period branch of the duplicate checks; any other value is treated
        /// as an existing period's Id.
        /// </summary>
        public int PeriodId=0;
        public string PeriodName="";
        public DateTime startdate=DateTime.Now;
        public DateTime enddate=DateTime.Now;
        /// <summary>
        /// Shown inverted as the "open" check box, so true leaves it unchecked.
        /// </summary>
        public bool isclosed;
        public bool active;

        public winPeriodDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = TitleText;
            lblTitle.Content = TitleText;
            txtname.Text = PeriodName;
            txtstartdate.SelectedDate = startdate;
            txtenddate.SelectedDate = enddate;
            // The active box is enabled and loaded only for an open period; for a closed one its
            // state comes from the XAML markup.
            chkopen.IsChecked = !isclosed;
            if (!isclosed)
            {
                chkactive.IsEnabled = true;
                chkactive.IsChecked = active;
            }
            txtname.Focus();
            txtname.SelectAll();
        }
        public string GetPeriodName()
        {
            return PeriodName;
        }
        public int GetPeriodId()
        {
            return PeriodId;
        }
        public DateTime GetStartDate()
        {
            // Reads the picker, not startdate, so it returns what is shown even if OK never ran.
            return this.txtstartdate.SelectedDate.Value;
        }
        public DateTime GetEndDate()
        {
            return this.txtenddate.SelectedDate.Value;
        }
        public Boolean GetIsActive()
        {
            return chkactive.IsChecked.Value;
        }
        public Boolean GetIsClosed()
        {
            // Anything other than a ticked "open" box, including null, counts as closed.
            return chkopen.IsChecked == true ? false : true;
        }

        private void chkopen_Click(object sender, RoutedEventArgs e)
        {
            if (chkopen.IsChecked == true)
            {
                chkactive.IsEnabled = true;
            }
            else
            {
                // Clearing "open" also clears and locks "active", which keeps a closed period from
                // being returned as active.
                chkactive.IsChecked = false;
                chkactive.IsEnabled = false;
            } 
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(txtname.Text))
            {
                MessageBox.Show("Please enter period name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtname.Focus();
                return;
            }

            if (!this.txtstartdate.SelectedDate.HasValue)
            {
                MessageBox.Show("Please select start date.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtstartdate.Focus();
                return;
            }

            if (!this.txtenddate.SelectedDate.HasValue)
            {
                MessageBox.Show("Please select end date.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtenddate.Focus();
                return;
            }


            this.PeriodName = txtname.Text;
            // Parsed from the pickers' text rather than SelectedDate; the two checks above ensure
            // both pickers have a date.
            this.startdate = Convert.ToDateTime(txtstartdate.Text);
            this.enddate = Convert.ToDateTime(txtenddate.Text);

            // Equal dates are rejected too, so a period must span more than a single day.
            if (startdate >= enddate)
            {
                MessageBox.Show("Start date should be earlier than end date.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //Prevent period with same name.
            using (var db = new AppDbContext())
            {
                // New periods check against every row; existing ones exclude their own Id so an
                // unchanged record does not match itself.
                if (this.PeriodId == 0)
                {
                    //Check existance of same name
                    var count = db.Periods.Where(a => a.Name.ToLower() == PeriodName.ToLower()).Count();
                    if (count > 0)
                    {
                        MessageBox.Show("A period with this name already exist. Please select another name.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    //Check existance of same date range.
                    var count2 = db.Periods.Where(a => a.DateStart <= enddate && a.DateEnd >= startdate).Count();
                    if (count2 > 0)
                    {
                        MessageBox.Show("A period already exist within selected date range.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                }
                else
                {
                    var count = db.Periods.Where(a => a.Id != PeriodId && a.Name.ToLower() == PeriodName.ToLower()).Count();
                    if (count > 0)
                    {
                        MessageBox.Show("A period with this name already exist. Please select another name.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // The same overlap test as for new periods, but excluding this period's own
                    // row so resaving its unchanged dates passes.
                    var count2 = db.Periods.Where(a => a.Id != PeriodId && (a.DateStart <= enddate && a.DateEnd >= startdate)).Count();
                    if (count2 > 0)
                    {
                        MessageBox.Show("A period already exist within selected date range.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                }

            }

            // Reached only after every check passes, although PeriodName and the dates were
            // already overwritten above, even on a rejected OK.
            this.DialogResult = true;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
