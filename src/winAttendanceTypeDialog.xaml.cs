/*
 * Edits one attendance type in a modal window. The caller fills the public properties and
 * TitleText before showing it, and Window_Loaded copies them into the controls. btnSave_Click
 * validates the input and checks the database for another attendance type with the same name or
 * alias. Only after those checks does it write the control values back to the properties and set
 * DialogResult to true, and Cancel sets it to false. The colour combo lists the names of
 * Functions.ThemeColor and paints a preview swatch from the chosen name.
 */
using Microsoft.Win32;
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;

namespace lorvonex
{
    public partial class winAttendanceTypeDialog : Window
    {
        public winAttendanceTypeDialog()
        {
            InitializeComponent();
        }

        //Form Variable
        public string TitleText;
        //Input- Init
        public int AttendanceId { get; set; }
        public string AttendanceName { get; set; }
        public string Alias { get; set; }
        public string LeaveColor { get; set; }
        public bool Payable { get; set; }
        public bool Balance { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// Set by the caller before showing. When false, the default checkbox is hidden and forced
        /// unchecked, so a save returns IsDefault as false.
        /// </summary>
        public bool PresentAbsent { get; set; }
            
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = TitleText;
            lblTitle.Content = TitleText;

            txtalias.Text = Alias;
            txtattname.Text = AttendanceName;
            txtattname.Focus();

            chkpayable.IsChecked = Payable;
            chkbalance.IsChecked = Balance;

            if (PresentAbsent)
            {
                chkIsDefault.IsChecked = IsDefault;
                chkIsDefault.Visibility = Visibility.Visible;
            }
            else
            {
                chkIsDefault.IsChecked = false;
                chkIsDefault.Visibility = Visibility.Hidden;
            }

            // Color Combo
            var enumColorNames = Enum.GetNames(typeof(Functions.ThemeColor));
            // Index of the combo item whose name equals LeaveColor. It stays -1 when nothing
            // matches or LeaveColor is null, which leaves the combo empty so Save asks for a
            // colour. With names A, B, C and LeaveColor B, it ends at 1.
            int sindex = -1;
            int j = 0;
            foreach (string colorname in enumColorNames)
            {
                cmbColor.Items.Add(colorname);
                if (colorname == LeaveColor)
                    sindex = j;
                j++;
            }
            cmbColor.SelectedIndex = sindex;

        }

        private void cmbColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbColor.SelectedIndex < 0)
                return;

            // The enum member name is used as a System.Drawing colour name, and its ARGB parts are
            // copied into a WPF brush for the preview label.
            System.Drawing.Color color = System.Drawing.Color.FromName(cmbColor.SelectedValue.ToString());
            lblColor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtattname.Text))
            {
                MessageBox.Show("Please enter Attendance Name", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtattname.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(txtalias.Text))
            {
                MessageBox.Show("Please enter Alias (Short Name)", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtalias.Focus();
                return;
            }

            if (cmbColor.SelectedIndex < 0)
            {
                MessageBox.Show("Please enter Leave Color", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbColor.Focus();
                return;
            }

            // Check Duplicate
            AttendanceName = txtattname.Text;
            Alias = txtalias.Text;

            // AttendanceName and Alias were stored just above, before this check, so they already
            // hold the typed text even when a duplicate keeps the dialog open.
            using (AppDbContext db = new AppDbContext())
            {
                // Excluding the record's own Id lets an edit keep its unchanged name. Both sides
                // are lowercased, so 'Sick' clashes with an existing 'sick', and the alias check
                // below works the same way.
                if (db.AttendanceTypes.Where(a => a.Id != AttendanceId && a.Name.ToLower() == AttendanceName.ToLower()).Count() > 0)
                {
                    MessageBox.Show("An attendance with this 'Name' already exist. Please try with another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (db.AttendanceTypes.Where(a => a.Id != AttendanceId && a.Alias.ToLower() == Alias.ToLower()).Count() > 0)
                {
                    MessageBox.Show("An attendance with this 'Alias' exist. Please try with another alias.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // Values
            IsDefault = chkIsDefault.IsChecked.Value;
            // The checkbox and colour outputs are copied only once every validation and duplicate
            // check has passed.
            LeaveColor = cmbColor.SelectedValue.ToString();
            Payable = chkpayable.IsChecked.Value;
            Balance = chkbalance.IsChecked.Value;

            // Setting DialogResult closes the modal window and makes ShowDialog return this value,
            // after which the caller reads the properties.
            DialogResult = true;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


    }
}
