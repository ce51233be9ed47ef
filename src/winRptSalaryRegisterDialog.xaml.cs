/*
 * Collects the settings for a salary register report: a format, a records-per-page count and a
 * sort order. On load, the format combo gets a fixed "Default" entry with id 0 followed by every
 * stored format, and the stored format marked as default is preselected. A button opens the format
 * editor and reloads the list afterwards. On OK the choices are copied into FormatId, RecordCount
 * and SortByCode for the caller to read, and the chosen format is saved as the only default one
 * before the dialog closes with a true result.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winRptSalaryRegisterDialog.xaml
    /// </summary>
    public partial class winRptSalaryRegisterDialog : Window
    {
        public winRptSalaryRegisterDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFormats();
        }
       
        private void LoadFormats()
        {
            try
            {
                using (AppDbContext ds = new AppDbContext())
                {
                    cmbFormat.Items.Clear();
                    // This entry comes first so SelectedIndex 0 picks it when no stored format is
                    // default; choosing it on OK makes btnOK_Click clear IsDefault on every format
                    // whose id is not 0.
                    cmbFormat.Items.Add(new ComboBoxItem<int, string>(0, "Default"));
                    foreach (SalaryRegisterFormat fmt in ds.SalaryRegisterFormats)
                    {
                        cmbFormat.Items.Add(new ComboBoxItem<int, string>(fmt.Id, fmt.Name));
                        // If several formats are flagged as default, the last one enumerated wins.
                        if (fmt.IsDefault)
                            FormatId = fmt.Id;
                    }
                }
                // FormatId is not reset at the start, so when no stored format is default it keeps
                // any earlier value, and the combo selects that value rather than index 0.
                if (FormatId > 0)
                    cmbFormat.SelectedValue = FormatId;
                else
                    cmbFormat.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptSalaryRegisterDialog | Window_Loaded | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnShowFormats_Click(object sender, RoutedEventArgs e)
        {
            // Owner keeps the editor over this dialog; LoadFormats runs only after ShowDialog
            // returns, so the list picks up any changes made there.
            winRptSalaryRegisterFormat win = new winRptSalaryRegisterFormat{ Owner = this };
            win.ShowDialog();
            LoadFormats();
        }

        int frmt_id;
        public int FormatId { get { return frmt_id; } set { frmt_id = value; } }

        int recs;
        public int RecordCount { get { return recs; } set { recs = value; } }

        bool sortbycode;
        public bool SortByCode { get { return sortbycode; } set { sortbycode = value; } }

        // prompt user to record count to show in repeated header.
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (cmbFormat.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a format", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            int count;
            // Any whole number of 1 or more passes; "0", "-2" or "abc" shows the warning and keeps
            // the dialog open.
            if (!int.TryParse(txtRecords.Text, out count) || count < 1)
            {
                MessageBox.Show("Please enter a valid 'Records Per Page'", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // The cast expects the combo's selected value to be the int id, the same value
                // LoadFormats assigns to SelectedValue.
                FormatId = (int)cmbFormat.SelectedValue;
                RecordCount = count;
                SortByCode = rdCode.IsChecked == true;
                // remove any previous default formats and set this one as default.
                try
                {
                    using (AppDbContext ds = new AppDbContext())
                    {
                        // Each format is compared with the chosen id: the chosen one is set as
                        // default and every other one cleared, saving only rows whose flag
                        // changes. Example: formats 1 (default), 2 and 3 with FormatId 2 save two
                        // changes, 1 to false and 2 to true.
                        foreach (SalaryRegisterFormat fmt in ds.SalaryRegisterFormats.ToList())
                        {
                            if (fmt.Id == FormatId)
                            {
                                if (!fmt.IsDefault)
                                {
                                    fmt.IsDefault = true;
                                    ds.Entry(fmt).State = EntityState.Modified;
                                    ds.SaveChanges();
                                }
                            }
                            else
                            {
                                if (fmt.IsDefault)
                                {
                                    fmt.IsDefault = false;
                                    ds.Entry(fmt).State = EntityState.Modified;
                                    ds.SaveChanges();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is only logged; the properties are already set, so the dialog
                    // still returns true with the chosen values.
                    Logger.LogIt("error", "winRptSalaryRegisterDialog | btnOK_Click (Saving Default) | " + ex.Message);
                }
                this.DialogResult = true;
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
