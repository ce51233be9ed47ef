/*
 * Edits one shift's name, start and end time, and default flag in a modal window. The caller sets
 * the public fields and TitleText, and Window_Loaded fills the hour and minute combos and selects
 * the given times. btnSave_Click validates the name and parses the four selections back into the
 * time fields. It requires the start to come before the end on the same day and rejects a name
 * already used by another shift before setting DialogResult to true. The caller then reads the
 * result through the Get methods.
 */
using Microsoft.Win32;
using lorvonex.Models;
using lorvonex.Classes;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lorvonex
{
    public partial class winShiftDialog : Window
    {
        public winShiftDialog()
        {
            InitializeComponent();
        }

        //Form Variable
        public string TitleText;
        //Input- Init
        public int ShiftId;
        public string ShiftName;
        public short StartHH;
        public short StartMM;
        public short EndHH;
        public short EndMM;
        public bool IsDefault;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Populate Items
            int maxhh = 24;
            // Hours run 0 to 23, each stored as an int value with its text zero-padded to two
            // digits, so 7 shows as '07'.
            for (int hh = 0; hh < maxhh; hh++)
            {
                cmbstarthh.Items.Add(new { Value = hh, Text = hh < 10 ? "0" + hh.ToString() : hh.ToString() });
                cmbendhh.Items.Add(new { Value = hh, Text = hh < 10 ? "0" + hh.ToString() : hh.ToString() });
            }

            int maxMM = 59;
            // Minutes step by 5 from 0 to 55, twelve items in all. A StartMM or EndMM that is not
            // one of these matches no item and leaves that combo unselected.
            for (int MM = 0; MM < maxMM; MM = MM + 5)
            {
                cmbstartmm.Items.Add(new { Value = MM, Text = MM < 10 ? "0" + MM.ToString() : MM.ToString() });
                cmbendmm.Items.Add(new { Value = MM, Text = MM < 10 ? "0" + MM.ToString() : MM.ToString() });
            }

            // Set Values
            Title = TitleText;
            txtShiftName.Text = ShiftName;

            // Cast to int to match the int values stored in the items.
            cmbstarthh.SelectedValue = (int)StartHH;
            cmbstartmm.SelectedValue = (int)StartMM;

            cmbendhh.SelectedValue = (int)EndHH;
            cmbendmm.SelectedValue = (int)EndMM;

            chkdefault.IsChecked = IsDefault;

            txtShiftName.Focus();
            txtShiftName.SelectAll();

        }

        //Method - OutputMethod
        public string GetShiftName()
        {
            // Reads the textbox directly. The time getters below return the fields that
            // btnSave_Click overwrites on save, so before a save they return the values passed in.
            return txtShiftName.Text;
        }

        public short GetStartHH()
        {
            return StartHH;
        }

        public short GetStartMM()
        {
            return StartMM;
        }
        public short GetEndHH()
        {
            return EndHH;
        }

        public short GetEndMM()
        {
            return EndMM;
        }

        public bool GetDefault()
        {
            // Returns the checkbox state at call time rather than the IsDefault field, which this
            // dialog only reads when loading.
            return (bool)chkdefault.IsChecked;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Check Mandatory Fields
            if (string.IsNullOrWhiteSpace(txtShiftName.Text))
            {
                MessageBox.Show("Please enter shift name.");
                txtShiftName.Focus();
                return;
            }

            // TryParse writes straight into StartHH, and the same pattern fills StartMM, EndHH and
            // EndMM. A failed parse leaves that field at 0.
            if (!short.TryParse(cmbstarthh.SelectedValue.ToString(), out StartHH))
            { 
                MessageBox.Show("Please select shift start time (Hour)", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbstarthh.Focus();
                return;
            }

            if (!short.TryParse(cmbstartmm.SelectedValue.ToString(), out StartMM))
            { 
                MessageBox.Show("Please select shift start time (Minute)", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbstartmm.Focus();
                return;
            }

            if (!short.TryParse(cmbendhh.SelectedValue.ToString(), out EndHH))
            { 
                MessageBox.Show("Please select shift end time (Hour)", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbendhh.Focus();
                return;
            }

            if (!short.TryParse(cmbendmm.SelectedValue.ToString(), out EndMM))
            { 
                MessageBox.Show("Please select shift end time (Minute)", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbendmm.Focus();
                return;
            }
            // Start and end must fall on the same day: 22:00 to 06:00 is rejected here, while
            // 09:00 to 17:30 passes.
            if (StartHH > EndHH)
            {
                MessageBox.Show("Shift start time should be earlier than Shift end time", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbstarthh.Focus();
                return; 
            }

            // Within one hour the minutes decide: 09:30 to 09:30 and 09:45 to 09:30 are rejected,
            // while 09:30 to 09:45 passes.
            if (StartHH == EndHH && StartMM >= EndMM)
            {
                MessageBox.Show("Shift start time should be earlier than Shift end time", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbendmm.Focus();
                return;
            }

            //Check Duplicate
            ShiftName = txtShiftName.Text;
            using (AppDbContext db = new AppDbContext())
            {
                // Compares against other shifts only, ignoring case. Excluding ShiftId lets an
                // edited shift keep its own name.
                if (db.Shifts.Where(a => a.Id != ShiftId && a.Name.ToLower() == ShiftName.ToLower()).Count() > 0)
                {
                    MessageBox.Show("A Shift with this name already exist. Please try another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // Closes the dialog, and the caller then reads the values through the Get methods.
            DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

       
    }
}
