/*
 * Edits named salary register formats, each a stored set of on/off flags for the columns a salary
 * register can show. A combo box lists the formats; choosing one copies its flags into the
 * checkboxes, and Save writes the checkboxes back to the same record. Add and Delete change the
 * table and then rebuild the combo box through LoadItems. The Loading flag is shared by all of
 * them: it is true while the list is being rebuilt, so the selection handler ignores those
 * changes. Because of that, code that reloads the list must set the checkboxes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lorvonex.Models;
using lorvonex.Classes;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winRptSalaryRegisterFormat.xaml
    /// </summary>
    public partial class winRptSalaryRegisterFormat : Window
    {
        public winRptSalaryRegisterFormat()
        {
            InitializeComponent();
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Starts true so selection events raised while the window builds do nothing until the
        /// first LoadItems finishes.
        /// </summary>
        private bool Loading = true;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Id 0 asks for no format to be selected at first.
            LoadItems(0);
        }

        private void LoadItems(int SelectId)
        {
            // Clearing the items and setting SelectedValue both raise SelectionChanged; this flag
            // makes the handler return early for both.
            Loading = true;
            cmbSets.Items.Clear();

            try
            {
                using (var db = new AppDbContext())
                {
                    foreach (var format in db.SalaryRegisterFormats)
                    {
                        // Each entry pairs the format id with its display name, so the selected
                        // value can be parsed back into the id.
                        cmbSets.Items.Add(new KeyValue<int, string>(format.Id, format.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptSalaryRegisterFormat | Window_Loaded | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // When no item has this id, nothing is selected. Loading is reset afterwards even if
            // the query failed, because the catch block does not leave the method.
            cmbSets.SelectedValue = SelectId;

            Loading = false;
        }

        private void cmbSets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Loading) return;

            // With nothing selected, every checkbox is unticked so no flags from an earlier format
            // remain on screen.
            if (cmbSets.SelectedIndex < 0)
            {
                chkEmpCode.IsChecked = false;
                chkEmpName.IsChecked = false;
                chkDOB.IsChecked = false;
                chkDOJ.IsChecked = false;
                chkDOE.IsChecked = false;
                chkTotalDays.IsChecked = false;
                chkPresents.IsChecked = false;
                chkAbsents.IsChecked = false;
                chkWeekOffs.IsChecked = false;
                chkPaidLeaves.IsChecked = false;
                chkUnpaidLeaves.IsChecked = false;
                chkPaidDays.IsChecked = false;
                chkUnpaidDays.IsChecked = false;
                chkDepartment.IsChecked = false;
                chkLocation.IsChecked = false;
                chkCostCenter.IsChecked = false;
                chkDesignation.IsChecked = false;
                chkESINumber.IsChecked = false;
                chkPFNumber.IsChecked = false;
                chkITPAN.IsChecked = false;
                return;
            }

            int SetId = 0;
            // The selected value is parsed into the format id; if parsing fails, the handler
            // returns and leaves the checkboxes unchanged.
            if (!int.TryParse(cmbSets.SelectedValue.ToString(), out SetId)) return;

            try
            {
                using (var db = new AppDbContext())
                {
                    var format = db.SalaryRegisterFormats.Find(SetId);
                    if (format == null)
                    {
                        MessageBox.Show("Selected format was not found. Please close this window and open again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Each checkbox is loaded from its own column, and the same pairs are written
                    // back in btnSaveSet_Click, so the two lists must change together.
                    chkEmpCode.IsChecked = format.EmpCode;
                    chkEmpName.IsChecked = format.EmpName;
                    chkDOB.IsChecked = format.DateOfBirth;
                    chkDOJ.IsChecked = format.DateOfJoining;
                    chkDOE.IsChecked = format.DateOfExit;
                    chkTotalDays.IsChecked = format.TotalDays;
                    chkPresents.IsChecked = format.Presents;
                    chkAbsents.IsChecked = format.Absents;
                    chkWeekOffs.IsChecked = format.WeekOffs;
                    chkPaidLeaves.IsChecked = format.PaidLeaves;
                    chkUnpaidLeaves.IsChecked = format.UnpaidLeaves;
                    chkPaidDays.IsChecked = format.PaidDays;
                    chkUnpaidDays.IsChecked = format.UnpaidDays;
                    chkLocation.IsChecked = format.Location;
                    chkCostCenter.IsChecked = format.CostCenter;
                    chkDepartment.IsChecked = format.Department;
                    chkDesignation.IsChecked = format.Designation;
                    chkESINumber.IsChecked = format.EsiNo;
                    // The PF number checkbox is bound to the UAN column, and the IT PAN checkbox
                    // to PAN.
                    chkPFNumber.IsChecked = format.UAN;
                    chkITPAN.IsChecked = format.PAN;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptSalaryRegisterFormat | cmbSets_SelectionChanged | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnDeleteSet_Click(object sender, RoutedEventArgs e)
        {
            if (cmbSets.SelectedIndex < 0) return;

            int SetId = 0;
            if (!int.TryParse(cmbSets.SelectedValue.ToString(), out SetId)) return;

            MessageBoxResult messageBoxResult = MessageBox.Show("Are you sure you want to delete this format?", "Confirm Action", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Only an explicit No cancels; closing the box any other way returns a result other
            // than No, so the delete goes ahead.
            if (messageBoxResult == MessageBoxResult.No) return;

            try
            {
                using (var db = new AppDbContext())
                {
                    var format = db.SalaryRegisterFormats.Find(SetId);
                    if (format == null)
                    {
                        MessageBox.Show("Selected format was not found. Please close this window and open again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // The record is removed by its id, and LoadItems(0) then rebuilds the list
                    // with nothing selected.
                    db.SalaryRegisterFormats.Remove(format);
                    db.SaveChanges();
                }

                LoadItems(0);
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptSalaryRegisterFormat | btnDeleteSet_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnAddSet_Click(object sender, RoutedEventArgs e)
        {
            winDialogText dlg = new winDialogText { Owner = this };
            dlg.TitleText = "Add New Format";
            dlg.Prompt = "Format Name";
            bool? diaRes = dlg.ShowDialog();
            // Only a false result stops here; the entered text becomes the new format's name as
            // given.
            if (diaRes == false) return;

            try
            {
                int SetId = 0;

                using (var db = new AppDbContext())
                {
                    SalaryRegisterFormat format = new SalaryRegisterFormat { Name = dlg.UserInput };
                    db.SalaryRegisterFormats.Add(format);
                    db.SaveChanges();
                    // SaveChanges fills in the generated Id, which is then used to select the new
                    // entry.
                    SetId = format.Id;
                }

                // Reloading with the new id selects it while Loading is true, so the selection
                // handler does not refresh the checkboxes.
                LoadItems(SetId);

                // The checkboxes are unticked here by hand, to match a new record whose flags have
                // not been set yet.
                chkEmpCode.IsChecked = false;
                chkEmpName.IsChecked = false;
                chkDOB.IsChecked = false;
                chkDOJ.IsChecked = false;
                chkDOE.IsChecked = false;
                chkTotalDays.IsChecked = false;
                chkPresents.IsChecked = false;
                chkAbsents.IsChecked = false;
                chkWeekOffs.IsChecked = false;
                chkPaidLeaves.IsChecked = false;
                chkUnpaidLeaves.IsChecked = false;
                chkPaidDays.IsChecked = false;
                chkUnpaidDays.IsChecked = false;
                chkDepartment.IsChecked = false;
                chkLocation.IsChecked = false;
                chkCostCenter.IsChecked = false;
                chkDesignation.IsChecked = false;
                chkESINumber.IsChecked = false;
                chkPFNumber.IsChecked = false;
                chkITPAN.IsChecked = false;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptSalaryRegisterFormat | btnAddSet_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSaveSet_Click(object sender, RoutedEventArgs e)
        {
            if (cmbSets.SelectedIndex < 0) return;

            int SetId = 0;
            if (!int.TryParse(cmbSets.SelectedValue.ToString(), out SetId)) return;

            try
            {
                using (var db = new AppDbContext())
                {
                    var format = db.SalaryRegisterFormats.Find(SetId);
                    if (format == null)
                    {
                        MessageBox.Show("Selected format was not found. Please close this window and open again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // IsChecked.Value reads each checkbox as a plain bool, which the format
                    // columns take.
                    format.EmpCode = chkEmpCode.IsChecked.Value;
                    format.EmpName = chkEmpName.IsChecked.Value;
                    format.DateOfBirth = chkDOB.IsChecked.Value;
                    format.DateOfJoining = chkDOJ.IsChecked.Value;
                    format.DateOfExit = chkDOE.IsChecked.Value;
                    format.TotalDays = chkTotalDays.IsChecked.Value;
                    format.Presents = chkPresents.IsChecked.Value;
                    format.Absents = chkAbsents.IsChecked.Value;
                    format.WeekOffs = chkWeekOffs.IsChecked.Value;
                    format.PaidLeaves = chkPaidLeaves.IsChecked.Value;
                    format.UnpaidLeaves = chkUnpaidLeaves.IsChecked.Value;
                    format.PaidDays = chkPaidDays.IsChecked.Value;
                    format.UnpaidDays = chkUnpaidDays.IsChecked.Value;
                    format.Location = chkLocation.IsChecked.Value;
                    format.CostCenter = chkCostCenter.IsChecked.Value;
                    format.Department = chkDepartment.IsChecked.Value;
                    format.Designation = chkDesignation.IsChecked.Value;
                    format.EsiNo = chkESINumber.IsChecked.Value;
                    format.UAN = chkPFNumber.IsChecked.Value;
                    format.PAN = chkITPAN.IsChecked.Value;

                    // Marking the entry Modified makes SaveChanges write every column of the
                    // record back.
                    db.Entry(format).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();

                    // A toast, not a message box, confirms the save, so the window stays usable.
                    ToastNotifications.Messages.InformationExtensions.ShowInformation(lorvonex.Classes.EnVar.toastNotifier, "Format successfully saved");
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winRptSalaryRegisterFormat | btnSaveSet_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the main window before this one closes.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
