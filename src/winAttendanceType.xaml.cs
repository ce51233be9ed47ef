/*
 * Maintains attendance and leave types in a WPF window: a grid of the user-defined types with add,
 * edit and delete links, plus three panels that set grant, encashment and lapse rules for a
 * selected balance-tracked type. LoadData fills the grid and the three leave combos from the
 * database. It is rerun after every add, edit or delete so the combos stay in step with the grid.
 * Each leave combo's SelectionChanged handler resets its panel to defaults and then fills it from
 * the saved record, and the matching Save button validates the panel and writes it back. Every
 * handler opens its own short-lived AppDbContext, so no entity is carried between calls.
 */
using MaterialDesignThemes.Wpf;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winAttendanceType.xaml
    /// </summary>
    public partial class winAttendanceType : Window
    {
        public winAttendanceType()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the window loads: fills the grid and leave combos, then both month combos,
        /// then the salary components that encashment can be based on.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
            // Month items carry Id 1 to 12 beside the name, so a saved month is that number; the
            // third item, for example, stores 3.
            for (int cc = 1; cc <= 12; ++cc)
            {
                cmbLapseMonth.Items.Add(new { Id = cc, Name = lorvonex.Classes.Functions.GetMonthName(cc) });
                cmbEncashMonth.Items.Add(new { Id = cc, Name = lorvonex.Classes.Functions.GetMonthName(cc) });
            }
            using (AppDbContext dc = new AppDbContext())
            {
                // Only components whose CompType is "F", in either case, are offered, in SortId
                // order.
                foreach (Component comp in dc.Components.Where(a => a.CompType.ToUpper() == "F").OrderBy(a => a.SortId).ToList())
                {
                    // The component Id is kept as text in Uid; CmbEncashLeave_SelectionChanged
                    // matches it by string compare and BtnSaveEncash_Click turns it back into a
                    // number with Convert.ToInt32.
                    CheckBox chk = new CheckBox()
                    {
                        Uid = comp.Id.ToString(),
                        Content = comp.Name
                    };
                    lstEncashComps.Items.Add(chk);
                }
            }
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down and throws otherwise, so presses of other
            // buttons are ignored here.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Rebuilds the grid and the grant, encash and lapse combos; the combos are cleared first
        /// so repeated calls after each save do not duplicate entries.
        /// </summary>
        private void LoadData()
        {
            using (AppDbContext dc = new AppDbContext())
            {
                // Only types with a null or empty SysCode are fetched, so system-defined types are
                // not shown in the grid, and for the fetched rows the edit and delete ternaries
                // give "Edit" and "Delete". The Yes/No strings sit beside the bool flags for
                // display in the grid.
                List<GridItem> source = (from at in dc.AttendanceTypes
                                         where (string.IsNullOrEmpty(at.SysCode))
                                         select new GridItem
                                         {
                                             Id = at.Id,
                                             Name = at.Name,
                                             Alias = at.Alias,
                                             Color = at.Color,
                                             IsDefault = at.IsDefault,
                                             IsPaid = at.IsPaid,
                                             IsPaidDisplay = (at.IsPaid == true ? "Yes" : "No"),
                                             IsBalance = at.IsBalance,
                                             IsBalanceDisplay = (at.IsBalance == true ? "Yes" : "No"),
                                             SysCode = at.SysCode,
                                             edit = (string.IsNullOrEmpty(at.SysCode) ? "Edit" : ""),
                                             delete = (string.IsNullOrEmpty(at.SysCode) ? "Delete" : "")
                                         }).ToList();
                // The same list also feeds the leave combos below, so no second query is needed.
                GridAttendance.ItemsSource = source;
                //set other combos too.
                cmbGrant.Items.Clear();
                cmbEncash.Items.Clear();
                cmbLapse.Items.Clear();
                // The leave combos list only rows whose SysCode is null and whose IsBalance is
                // set; each item holds just the Id and Name.
                foreach (GridItem at in source.Where(a=>a.SysCode == null).Where(a=>a.IsBalance))
                {
                    cmbGrant.Items.Add(new { Id = at.Id, Name = at.Name });
                    cmbEncash.Items.Add(new { Id = at.Id, Name = at.Name });
                    cmbLapse.Items.Add(new { Id = at.Id, Name = at.Name });
                }
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A null item tells AddEdit to open the dialog in add mode with Id 0.
            AddEdit(null);
        }

        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            // The link's DataContext is the grid row it sits in.
            GridItem gridItem = ((Hyperlink)e.OriginalSource).DataContext as GridItem;
            // System-defined rows are refused here as well as being filtered out in LoadData.
            if (!string.IsNullOrEmpty(gridItem.SysCode))
            {
                System.Windows.MessageBox.Show("System Defined Attendance Types cannot be edited.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            AddEdit(gridItem);
        }

        /// <summary>
        /// Flat row shape bound to the grid; edit and delete hold the link texts for each row.
        /// </summary>
        public class GridItem
        {
            public int Id { set; get; }
            public string Name { set; get; }
            public string Alias { set; get; }
            public string Color { set; get; }
            public bool IsDefault { set; get; }
            public bool IsBalance { set; get; }
            public string IsBalanceDisplay { set; get; }
            public bool IsPaid { set; get; }
            public string IsPaidDisplay { set; get; }
            public string SysCode { set; get; }
            public string edit { set; get; }
            public string delete { get; set; }
        }

        /// <summary>
        /// Opens the add/edit dialog, prefilled from the row or blank when gridItem is null. On OK
        /// it validates the name, checks that name and alias are unique, then inserts or updates
        /// the record and reloads. AttendanceId 0 marks an add; any other value is an edit of that
        /// Id.
        /// </summary>
        public void AddEdit(GridItem gridItem)
        {
            winAttendanceTypeDialog dialog = new winAttendanceTypeDialog()
            {
                Owner = this
            };
            if (gridItem == null)
            {
                dialog.TitleText = "Add Leave";
                dialog.AttendanceId = 0;
                dialog.AttendanceName = "";
                dialog.Alias = "";
                dialog.LeaveColor = "";
                dialog.PresentAbsent = false;
            }
            else
            {
                dialog.TitleText = "Edit Leave";
                dialog.AttendanceId = gridItem.Id;
                dialog.AttendanceName = gridItem.Name;
                dialog.Alias = gridItem.Alias;
                dialog.LeaveColor = gridItem.Color;
                dialog.Payable = gridItem.IsPaid;
                dialog.Balance = gridItem.IsBalance;
                // Only the "P" and "A" system codes set PresentAbsent and pass the default flag to
                // the dialog; every other row gets PresentAbsent false.
                if (gridItem.SysCode == "P" || gridItem.SysCode == "A")
                {
                    dialog.PresentAbsent = true;
                    dialog.IsDefault = gridItem.IsDefault;
                }
                else
                {
                    dialog.PresentAbsent = false;
                }
            }
            
            // Nothing is saved unless the dialog returns true; cancelling leaves the database
            // unchanged.
            if (dialog.ShowDialog() == true)
            {
                int AttendanceId = dialog.AttendanceId;
                string AttendanceName = dialog.AttendanceName;
                string Alias = dialog.Alias;
                string LeaveColor = dialog.LeaveColor;
                bool Payable = dialog.Payable;
                bool Balance = dialog.Balance;
                bool Default = dialog.IsDefault;
                // A blank or whitespace-only name stops the save before any database work.
                if (string.IsNullOrWhiteSpace(AttendanceName))
                {
                    System.Windows.MessageBox.Show("Please enter Attendance Name", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // Name and alias are compared case-insensitively by lowering both sides, leaving
                // out the row being edited so keeping its own name or alias is not a clash; "Sick"
                // clashes with an existing "SICK".
                using (AppDbContext dc = new AppDbContext())
                {
                    //check if leave name is unique
                    if (dc.AttendanceTypes.Where(a => a.Id != AttendanceId && a.Name.ToLower() == AttendanceName.ToLower()).Count() > 0)
                    {
                        System.Windows.MessageBox.Show("An attendance with this 'Name' already exist. Please try with another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    if (dc.AttendanceTypes.Where(a => a.Id != AttendanceId && a.Alias.ToLower() == Alias.ToLower()).Count() > 0)
                    {
                        System.Windows.MessageBox.Show("An attendance with this 'Alias' exist. Please try with another alias.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    // New records always start with IsDefault false, whatever the dialog returned.
                    if (AttendanceId == 0)
                    {
                        AttendanceType AttendanceObj = new AttendanceType()
                        {
                            Name = AttendanceName,
                            Alias = Alias,
                            Color = LeaveColor,
                            IsPaid = Payable,
                            IsBalance = Balance,
                            IsDefault = false
                        };
                        dc.AttendanceTypes.Add(AttendanceObj);
                        dc.SaveChanges();
                    }
                    else
                    {
                        // The row may have been removed since the grid was loaded, which the null
                        // check below covers.
                        AttendanceType AttendanceObj = dc.AttendanceTypes.Find(AttendanceId);
                        if (AttendanceObj == null)
                        {
                            System.Windows.MessageBox.Show("Attendance not found. Please close this window and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        AttendanceObj.Name = AttendanceName;
                        AttendanceObj.Alias = Alias;
                        AttendanceObj.Color = LeaveColor;
                        AttendanceObj.IsPaid = Payable;
                        AttendanceObj.IsBalance = Balance;
                        // The default flag is kept only when the stored SysCode is "P" or "A"; any
                        // other type is forced to false.
                        AttendanceObj.IsDefault = (AttendanceObj.SysCode == "P" || AttendanceObj.SysCode == "A") ? Default : false;
                        dc.Entry(AttendanceObj).State = EntityState.Modified;
                        dc.SaveChanges();
                    }
                    // Reloading refreshes both grid and combos, so a renamed or new balance type
                    // appears in the leave panels.
                    LoadData();
                }
            }
        }
        
        /// <summary>
        /// Deletes a user-defined type after checking that it still exists, that nothing refers to
        /// it, and that the user confirms.
        /// </summary>
        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            GridItem gridItem = ((Hyperlink)e.OriginalSource).DataContext as GridItem;
            if (!string.IsNullOrEmpty(gridItem.SysCode))
            {
                System.Windows.MessageBox.Show("System Defined Attendance Types cannot be deleted.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            using (AppDbContext dc = new AppDbContext())
            {
                AttendanceType AttendanceObj = dc.AttendanceTypes.Find(gridItem.Id);
                if (AttendanceObj == null)
                {
                    System.Windows.MessageBox.Show("Attendance not found. Please close this window and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // The type counts as in use if any capture row holds its Id in AttendanceId1 or
                // AttendanceId2, or any correction row refers to it; any one match blocks the
                // delete.
                if (dc.AttendanceCaptures.Where(ac=>ac.AttendanceId1 == AttendanceObj.Id).Count()>0 || dc.AttendanceCaptures.Where(ac => ac.AttendanceId2 == AttendanceObj.Id).Count() > 0 || dc.AttendanceCorrections.Where(ac => ac.AttendanceId == AttendanceObj.Id).Count() > 0)
                {
                    System.Windows.MessageBox.Show("Attendance is in use and cannot be deleted.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // The confirmation comes after the usage checks, so the user is asked only about
                // types that can be removed.
                MessageBoxResult rslt = System.Windows.MessageBox.Show("Are you sure you want to delete this Attendance Type?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (rslt == MessageBoxResult.Yes)
                {
                    dc.AttendanceTypes.Remove(AttendanceObj);
                    dc.SaveChanges();
                    LoadData();
                }
            }
        }

        /// <summary>
        /// Ticking the grant box enables the two grant condition panels; unticking disables them
        /// but keeps their values.
        /// </summary>
        private void ChkGrant_Click(object sender, RoutedEventArgs e)
        {
            if (chkGrant.IsChecked == true)
            {
                stackGrant1.IsEnabled = true;
                stackGrant2.IsEnabled = true;
            }
            else
            {
                stackGrant1.IsEnabled = false;
                stackGrant2.IsEnabled = false;
            }
        }

        /// <summary>
        /// With no leave selected the grant box and save button are disabled. Otherwise the panel
        /// is reset to defaults first, so values from the previously chosen leave never carry over,
        /// and then filled from the record if its grant rule is on.
        /// </summary>
        private void CmbGrantLeave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbGrant.SelectedIndex < 0)
            {
                chkGrant.IsEnabled = false;
                btnGrant.IsEnabled = false;
            }
            else
            {
                chkGrant.IsEnabled = true;
                chkGrant.IsChecked = false;
                stackGrant1.IsEnabled = false;
                stackGrant2.IsEnabled = false;
                cmbGrantCondLv.SelectedIndex = -1;
                rdGrantCondLess.IsChecked = true;
                numGrantCondNum.Text = "0";
                numGrantNum.Text = "0";
                btnGrant.IsEnabled = true;

                using (AppDbContext dc = new AppDbContext())
                {
                    int LeaveId = Convert.ToInt16(cmbGrant.SelectedValue);
                    AttendanceType att = dc.AttendanceTypes.Where(a => a.Id == LeaveId).FirstOrDefault();
                    // When the record's grant rule is off, the early return leaves the panel at
                    // the defaults set above.
                    if (att.IsGrant == false)
                        return;
                    stackGrant1.IsEnabled = true;
                    stackGrant2.IsEnabled = true;
                    chkGrant.IsChecked = true;
                    // A GrantCondition of "P" shows as "Presents" and any other value as
                    // "Absents"; BtnSaveGrant_Click stores the first letter of this text.
                    cmbGrantCondLv.Text = (att.GrantCondition == "P" ? "Presents" : "Absents");
                    // The radio pair picks whether the grant applies when the base count is above
                    // or below the limit.
                    if (att.GrantIfBaseMoreThan == true)
                        rdGrantCondMore.IsChecked = true;
                    else
                        rdGrantCondLess.IsChecked = true;
                    numGrantCondNum.Text = att.GrantBaseLimit.ToString();
                    numGrantNum.Text = att.GrantCount.ToString();
                }
            }
        }

        /// <summary>
        /// Saves the grant rule of the selected leave. Unticked saves only IsGrant false and leaves
        /// the stored condition fields as they were; ticked needs a condition type and two numbers.
        /// </summary>
        private void BtnSaveGrant_Click(object sender, RoutedEventArgs e)
        {
            if (cmbGrant.SelectedIndex < 0)
                return;
            using (AppDbContext dc = new AppDbContext())
            {
                int LeaveId = (int)cmbGrant.SelectedValue;
                AttendanceType att = dc.AttendanceTypes.Find(LeaveId);
                if (att == null)
                {
                    System.Windows.MessageBox.Show("Selected leave type was not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    cmbGrant.Focus();
                    return;
                }
                if (chkGrant.IsChecked==false)
                {
                    att.IsGrant = false;
                    dc.Entry(att).State = EntityState.Modified;
                    dc.SaveChanges();
                    System.Windows.MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (cmbGrantCondLv.SelectedIndex < 0)
                {
                    System.Windows.MessageBox.Show("Please select type of leave grant condition.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    cmbGrantCondLv.Focus();
                    return;
                }
                decimal grantConditionNum;
                // TryParse rejects empty or non-numeric text such as "" or "5d", showing a message
                // and focusing the field.
                if (!decimal.TryParse(numGrantCondNum.Text,out grantConditionNum))
                {
                    System.Windows.MessageBox.Show("Please enter a valid value in condition days.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    numGrantCondNum.Focus();
                    return;
                }
                decimal grantNum;
                if (!decimal.TryParse(numGrantNum.Text, out grantNum))
                {
                    System.Windows.MessageBox.Show("Please enter a valid value for number of leaves to be granted.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    numGrantNum.Focus();
                    return;
                }
                att.IsGrant = true;
                att.GrantIfBaseMoreThan = (rdGrantCondMore.IsChecked == true ? true : false);
                // The first letter of the combo text becomes the stored code: "Presents" gives
                // "P", "Absents" gives "A".
                att.GrantCondition = cmbGrantCondLv.Text.Substring(0, 1);
                // Both numbers keep one decimal place; decimal Math.Round sends midpoints to the
                // even digit, so 2.35 becomes 2.4 and 2.25 becomes 2.2.
                att.GrantBaseLimit = Math.Round(grantConditionNum, 1);
                att.GrantCount = Math.Round(grantNum, 1);
                dc.Entry(att).State = EntityState.Modified;
                dc.SaveChanges();
                System.Windows.MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Same enable/disable toggle as the grant box, for the two encashment panels.
        /// </summary>
        private void chkEncash_Click(object sender, RoutedEventArgs e)
        {
            if (chkEncash.IsChecked == true)
            {
                stackEncash1.IsEnabled = true;
                stackEncash2.IsEnabled = true;
            }
            else
            {
                stackEncash1.IsEnabled = false;
                stackEncash2.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same reset-then-load pattern as the grant panel: defaults and all component boxes
        /// unticked first, then filled from the record when its encash rule is on.
        /// </summary>
        private void CmbEncashLeave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbEncash.SelectedIndex < 0)
            {
                chkEncash.IsEnabled = false;
                btnEncash.IsEnabled = false;
            }
            else
            {
                chkEncash.IsEnabled = true;
                chkEncash.IsChecked = false;
                stackEncash1.IsEnabled = false;
                stackEncash2.IsEnabled = false;
                numEncash.Text = "0";
                cmbEncashMonth.SelectedIndex = -1;
                btnEncash.IsEnabled = true;
                foreach (CheckBox chk in lstEncashComps.Items)
                    chk.IsChecked = false;

                using (AppDbContext dc = new AppDbContext())
                {
                    int leaveId = (int)cmbEncash.SelectedValue;
                    AttendanceType att = dc.AttendanceTypes.Where(a => a.Id == leaveId).FirstOrDefault();
                    if (att.IsEncash == false)
                        return;
                    chkEncash.IsChecked = true;
                    stackEncash1.IsEnabled = true;
                    stackEncash2.IsEnabled = true;
                    // The stored month is cast to int to match the Id of the month items.
                    cmbEncashMonth.SelectedValue = (int)att.EncashMonth;
                    numEncash.Text = att.EncashLimit.ToString();
                    // Each saved component link ticks the first checkbox whose Uid equals its
                    // ComponentId as text; links to components not in the list tick nothing.
                    foreach (AttendanceEncashComponent enc in dc.AttendanceEncashComponents.Where(a => a.AttendanceId == leaveId))
                    {
                        foreach (CheckBox chk in lstEncashComps.Items)
                        {
                            if (chk.Uid == enc.ComponentId.ToString())
                            {
                                chk.IsChecked = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables the lapse panel only while the lapse box is ticked.
        /// </summary>
        private void chkLapse_Click(object sender, RoutedEventArgs e)
        {
            if (chkLapse.IsChecked == true)
                stackLapse1.IsEnabled = true;
            else
                stackLapse1.IsEnabled = false;
        }

        /// <summary>
        /// Saves the encash rule of the selected leave and replaces its component links with the
        /// ticked boxes.
        /// </summary>
        private void BtnSaveEncash_Click(object sender, RoutedEventArgs e)
        {
            if (cmbEncash.SelectedIndex < 0)
                return;
            using (AppDbContext dc = new AppDbContext())
            {
                int LeaveId = (int)cmbEncash.SelectedValue;
                AttendanceType att = dc.AttendanceTypes.Find(LeaveId);
                if (att == null)
                {
                    System.Windows.MessageBox.Show("Selected leave type was not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    cmbEncash.Focus();
                    return;
                }
                // Unticked saves only IsEncash false; the month, limit and component links stay
                // stored.
                if (chkEncash.IsChecked == false)
                {
                    att.IsEncash = false;
                    dc.Entry(att).State = EntityState.Modified;
                    dc.SaveChanges();
                    System.Windows.MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (cmbEncashMonth.SelectedIndex < 0)
                {
                    System.Windows.MessageBox.Show("Please select an encashment month", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    cmbEncashMonth.Focus();
                    return;
                }
                decimal encashLimit;
                if (!decimal.TryParse(numEncash.Text, out encashLimit))
                {
                    System.Windows.MessageBox.Show("Please enter a valid value of leaves to be encashed", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    numEncash.Focus();
                    return;
                }
                // Ticked components are gathered before anything is written, so an empty selection
                // is rejected without changing the record.
                List<AttendanceEncashComponent> encashComps = new List<AttendanceEncashComponent>();
                foreach (CheckBox chk in lstEncashComps.Items)
                {
                    if (chk.IsChecked == true)
                    {
                        encashComps.Add(new AttendanceEncashComponent { ComponentId = Convert.ToInt32(chk.Uid), AttendanceId = LeaveId });
                    }
                }
                if (encashComps.Count == 0)
                {
                    System.Windows.MessageBox.Show("Please select at least one salary component to calculate encashment amount.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    lstEncashComps.Focus();
                    return;
                }
                att.IsEncash = true;
                att.EncashMonth = Convert.ToInt16(cmbEncashMonth.SelectedValue);
                att.EncashLimit = encashLimit;
                dc.Entry(att).State = EntityState.Modified;
                dc.SaveChanges();
                //delete all components
                dc.AttendanceEncashComponents.RemoveRange(dc.AttendanceEncashComponents.Where(a => a.AttendanceId == LeaveId).ToList());
                // All old links for this leave are removed and saved before the new set is added,
                // so the stored links end up as the ticked components; stored {1,2} with {2,3}
                // ticked ends as {2,3}.
                dc.SaveChanges();
                dc.AttendanceEncashComponents.AddRange(encashComps);
                dc.SaveChanges();
                System.Windows.MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// With no leave selected the lapse box and save button are disabled; otherwise the panel
        /// is reset, then filled from the record if its lapse rule is on.
        /// </summary>
        private void CmbLapseLeave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbLapse.SelectedIndex < 0)
            {
                chkLapse.IsEnabled = false;
                btnLapse.IsEnabled = false;
            }
            else
            {
                chkLapse.IsEnabled = true;
                chkLapse.IsChecked = false;
                stackLapse1.IsEnabled = false;
                cmbLapseMonth.SelectedIndex = -1;
                numLapseAbove.Text = "0";
                btnLapse.IsEnabled = true;
                using (AppDbContext dc = new AppDbContext())
                {
                    int LeaveId = (int)cmbLapse.SelectedValue;
                    AttendanceType att = dc.AttendanceTypes.Where(a => a.Id == LeaveId).FirstOrDefault();
                    if (att.IsLapse == false)
                        return;
                    chkLapse.IsChecked = true;
                    stackLapse1.IsEnabled = true;
                    cmbLapseMonth.SelectedValue = (int)att.LapseMonth;
                    numLapseAbove.Text = att.LapseAbove.ToString();
                }
            }
        }
        
        /// <summary>
        /// Saves the lapse rule of the selected leave.
        /// </summary>
        private void BtnSaveLapse_Click(object sender, RoutedEventArgs e)
        {
            if (cmbLapse.SelectedIndex < 0)
                return;
            using (AppDbContext dc = new AppDbContext())
            {
                int LeaveId = (int)cmbLapse.SelectedValue;
                AttendanceType att = dc.AttendanceTypes.Find(LeaveId);
                if (att == null)
                {
                    System.Windows.MessageBox.Show("Selected attendance not found. Please try again.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    cmbLapse.Focus();
                    return;
                }
                // Unlike the grant and encash saves, turning lapse off also zeroes LapseAbove and
                // LapseMonth.
                if (chkLapse.IsChecked == false)
                {
                    att.IsLapse = false;
                    att.LapseAbove = 0;
                    att.LapseMonth = 0;
                    dc.Entry(att).State = EntityState.Modified;
                    dc.SaveChanges();
                    System.Windows.MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The number is parsed before the month is checked, so a bad number is reported
                // first; its text is selected for retyping.
                decimal lapseAbove;
                if (!decimal.TryParse(numLapseAbove.Text, out lapseAbove))
                {
                    System.Windows.MessageBox.Show("Please enter a valid value in leave lapse number.", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                    numLapseAbove.Focus();
                    numLapseAbove.SelectAll();
                    return;
                }
                if (cmbLapseMonth.SelectedIndex < 0)
                {
                    System.Windows.MessageBox.Show("Please select leave lapse month", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    cmbLapseMonth.Focus();
                    return;
                }
                // No rounding is applied here, unlike the grant numbers.
                att.IsLapse = true;
                att.LapseMonth = Convert.ToInt16(cmbLapseMonth.SelectedValue);
                att.LapseAbove = lapseAbove;
                dc.Entry(att).State = EntityState.Modified;
                dc.SaveChanges();
                System.Windows.MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Gives focus back to the main window before this one closes.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
