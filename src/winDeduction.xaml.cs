/*
 * Manages the salary deduction setup in a WPF window backed by an Entity Framework context.
 * `LoadItems` fills the deduction grid and three deduction combo boxes, and `Window_Loaded` builds
 * checkbox lists of departments and components. Each combo drives one settings panel: the
 * departments a deduction applies to, the fixed amount with an optional component condition, and
 * the percentage rules. Each panel's SelectionChanged handler copies stored values into controls,
 * and its save button writes them back. Every handler opens its own short-lived `AppDbContext`, so
 * no tracked entities are shared between calls.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace lorvonex
{
    public partial class winDeduction : Window
    {
        public winDeduction()
        {
            InitializeComponent();
        }

        #region Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid and combos are filled before the checkbox lists are built. Selecting in a
            // combo later relies on those lists already holding one checkbox per department or
            // component.
            LoadItems();

            using (var ds = new AppDbContext())
            {
                // Load Departments
                var dts = ds.Departments.OrderBy(a => a.Name).ToList();
                foreach (var item in dts)
                {
                    // The entity Id is kept in `Uid` as a string. Later handlers match stored rows
                    // by comparing `Uid` with `Id.ToString()`, and read it back with
                    // `Convert.ToInt32` when saving.
                    var chk = new CheckBox() { Content = item.Name, Uid = item.Id.ToString() };
                    lstApplyDepartments.Items.Add(chk);
                }

                // Load Components
                var comps = ds.Components.OrderBy(a => a.SortId).ToList();
                foreach (var item in comps)
                {
                    // Two separate `CheckBox` instances are built for each component because a WPF
                    // element can belong to only one parent. The percent list and the condition
                    // list therefore keep independent checked states.
                    var chk = new CheckBox() { Content = item.Name, Uid = item.Id.ToString() };
                    lstPerComps.Items.Add(chk);
                    var chk1 = new CheckBox() { Content = item.Name, Uid = item.Id.ToString() };
                    lstConditionComps.Items.Add(chk1);
                }
            }
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a drag, since `DragMove` requires the left mouse button
            // to be down.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }
        #endregion

        #region Click Events
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A null row tells `AddEdit` to open the dialog in add mode with blank defaults.
            AddEdit(null);
        }

        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            // The grid row bound to the clicked hyperlink supplies the deduction's Id and type.
            var rowData = ((Hyperlink)e.OriginalSource).DataContext as GridItem;
            // Type "S" marks a system-defined deduction. `LoadItems` already blanks its Edit text,
            // and this check blocks editing even if the link is reached.
            if (rowData.DedType == "S")
            {
                MessageBox.Show("System generated deduction cannot be edited.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            AddEdit(rowData);
        }

        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            var rowData = ((Hyperlink)e.OriginalSource).DataContext as GridItem;
            if (rowData.DedType == "S")
            {
                MessageBox.Show("System generated deduction cannot be deleted", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            using (var ds = new AppDbContext())
            {
                // The deduction is looked up again by Id so the delete acts on the current
                // database row, not the grid snapshot.
                var item = ds.Deductions.Find(rowData.Id);
                if (item == null)
                {
                    MessageBox.Show("Deduction not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // A deduction is deleted only when no capture row and no monthly salary row refers
                // to it. If either table has even one reference, the delete stops before the
                // confirmation prompt.
                if (ds.DeductionCaptures.Where(a => a.DeductionId == rowData.Id).Count() > 0 ||
                    ds.MonthSalaries.Where(a => a.DeductionId == rowData.Id).Count() > 0)
                {
                    MessageBox.Show("Deduction is in use and cannot be deleted.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var res = MessageBox.Show("Are you sure you want to delete this deduction?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (res == MessageBoxResult.Yes)
                {
                    ds.Deductions.Remove(item);
                    ds.SaveChanges();
                    // The grid and combos are refilled so the removed deduction disappears from
                    // every list in the window.
                    LoadItems();
                }
            }
        }

        private void cmbDedApply_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // `LoadItems` clears this combo's items, which fires SelectionChanged with index -1.
            // This guard skips that case and any empty selection.
            if (cmbDedApply.SelectedIndex < 0) return;

            using (var ds = new AppDbContext())
            {
                // The cast expects `SelectedValue` to hold the deduction Id as an int.
                int DeductionId = (int)cmbDedApply.SelectedValue;
                var item = ds.Deductions.Find(DeductionId);
                if (item == null)
                {
                    MessageBox.Show("Deduction was not found. Please close this window and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // All department boxes are unchecked first, so checks left from a previously
                // selected deduction do not carry over.
                foreach (CheckBox check in lstApplyDepartments.Items)
                {
                    check.IsChecked = false;
                }
                if (item.DepartmentCondition)
                {
                    rdApplyAll.IsChecked = false;
                    rdApplyDepartments.IsChecked = true;
                    // Each stored department link checks the box whose `Uid` equals its
                    // `DepartmentId`. Links to departments missing from the list are ignored.
                    var sds = ds.DeductionDepartments.Where(a => a.DeductionId == DeductionId).ToList();
                    foreach (var dep in sds)
                    {
                        foreach (CheckBox check in lstApplyDepartments.Items)
                        {
                            if (check.Uid == dep.DepartmentId.ToString())
                            {
                                check.IsChecked = true;
                            }
                        }
                    }
                }
                else
                {
                    rdApplyDepartments.IsChecked = false;
                    rdApplyAll.IsChecked = true;
                }
                // Setting `IsChecked` from code does not raise Click, so the handler is called
                // directly to enable or disable the department list to match the radio buttons.
                rdApplyNoApply_Click(null, null);
            }
        }

        private void rdApplyNoApply_Click(object sender, RoutedEventArgs e)
        {
            // The department list can be edited only while "apply to departments" is selected.
            if (rdApplyDepartments.IsChecked == true) lstApplyDepartments.IsEnabled = true;
            else lstApplyDepartments.IsEnabled = false;
        }

        private void btnSaveApplicable_Click(object sender, RoutedEventArgs e)
        {
            if (cmbDedApply.SelectedIndex < 0) return;
            int DeductionId = (int)cmbDedApply.SelectedValue;
            using (var ds = new AppDbContext())
            {
                var item = ds.Deductions.Find(DeductionId);
                if (item == null)
                {
                    MessageBox.Show("Deduction not found. Please close and reopen this window and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Choosing "apply to all" clears the department flag and deletes every stored
                // department link for this deduction in one save.
                if (rdApplyAll.IsChecked == true)
                {
                    item.DepartmentCondition = false;
                    ds.Entry(item).State = System.Data.Entity.EntityState.Modified;
                    var deds = ds.DeductionDepartments.Where(a => a.DeductionId == DeductionId).ToList();
                    ds.DeductionDepartments.RemoveRange(deds);
                    ds.SaveChanges();
                    MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // New link rows are built from the checked boxes. For example, checked departments
                // with Uids "3" and "7" give two rows with `DepartmentId` 3 and 7.
                List<DeductionDepartment> deps = new List<DeductionDepartment>();
                foreach (CheckBox check in lstApplyDepartments.Items)
                {
                    if (check.IsChecked == true)
                    {
                        deps.Add(new DeductionDepartment() { DeductionId = DeductionId, DepartmentId = Convert.ToInt32(check.Uid) });
                    }
                }
                // Department mode must have at least one department, so nothing is saved when the
                // list is empty.
                if (deps.Count == 0)
                {
                    MessageBox.Show("Please select at least one department to apply this deduction.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                item.DepartmentCondition = true;
                ds.Entry(item).State = System.Data.Entity.EntityState.Modified;
                // Existing links are removed and the new set is added before a single
                // `SaveChanges`. The flag change and the replacement are therefore committed
                // together.
                ds.DeductionDepartments.RemoveRange(ds.DeductionDepartments.Where(a => a.DeductionId == DeductionId).ToList());
                ds.DeductionDepartments.AddRange(deps);
                ds.SaveChanges();
                MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void cmbConditionDeds_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This guard covers the -1 selection raised when `LoadItems` clears the combo.
            if (cmbConditionDeds.SelectedIndex < 0) return;

            using (var ds = new AppDbContext())
            {
                int DeductionId = (int)cmbConditionDeds.SelectedValue;
                var item = ds.Deductions.Find(DeductionId);
                if (item == null)
                {
                    MessageBox.Show("Deduction was not found. Please close this window and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The fixed amount is shown whether or not a condition is set.
                txtFixedAmount.Text = item.FixedAmount.ToString();
                foreach (CheckBox check in lstConditionComps.Items)
                {
                    check.IsChecked = false;
                }
                // The condition amount, direction and component checks are loaded only when the
                // condition flag is stored as set. Otherwise the fields keep whatever text they
                // had before.
                if (item.FixedCondition)
                {
                    chkCondition.IsChecked = true;
                    txtConditionAmount.Text = item.FixedConditionAmount.ToString();
                    if (item.FixedConditionLessThan) rdConditionLess.IsChecked = true;
                    else rdConditionMore.IsChecked = true;

                    var sds = ds.DeductionConditionalComponents.Where(a => a.DeductionId == DeductionId).ToList();
                    foreach (var com in sds)
                    {
                        foreach (CheckBox check in lstConditionComps.Items)
                        {
                            if (check.Uid == com.ComponentId.ToString()) check.IsChecked = true;
                        }
                    }
                }
                else
                {
                    chkCondition.IsChecked = false;
                }
                // Called directly so the condition panels are enabled or disabled to match the
                // checkbox, since changing `IsChecked` from code raises no Click.
                chkCondition_Click(null, null);
            }
        }

        private void chkCondition_Click(object sender, RoutedEventArgs e)
        {
            if (chkCondition.IsChecked == true)
            {
                stackCondition.IsEnabled = true; stackConditionComps.IsEnabled = true;
            }
            else
            {
                stackCondition.IsEnabled = false; stackConditionComps.IsEnabled = false;
            }
        }

        private void btnDedConditionsSave_Click(object sender, RoutedEventArgs e)
        {
            if (cmbConditionDeds.SelectedIndex < 0) return;

            int DeductionId = (int)cmbConditionDeds.SelectedValue;
            using (var ds = new AppDbContext())
            {
                var item = ds.Deductions.Find(DeductionId);
                if (item == null)
                {
                    MessageBox.Show("Deduction not found. Please close and reopen this window and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                decimal amt;
                // The fixed amount must parse as a decimal and be zero or more. It is validated
                // before the condition branch, so it is saved on both paths.
                if (!decimal.TryParse(txtFixedAmount.Text, out amt) || amt < 0)
                {
                    MessageBox.Show("Please enter deduction amount.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtFixedAmount.Focus(); txtFixedAmount.SelectAll();
                    return;
                }
                item.FixedAmount = amt;
                // With the condition off, the amount resets to 0 and all conditional component
                // rows for this deduction are deleted. The less-than flag is left as stored.
                if (chkCondition.IsChecked == false)
                {
                    item.FixedCondition = false;
                    item.FixedConditionAmount = 0;
                    ds.Entry(item).State = System.Data.Entity.EntityState.Modified;
                    var capdel = ds.DeductionConditionalComponents.Where(a => a.DeductionId == DeductionId).ToList();
                    ds.DeductionConditionalComponents.RemoveRange(capdel);
                    ds.SaveChanges();
                    MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                decimal pamt;
                // The condition amount only has to parse; unlike the fixed amount, the code sets
                // no lower bound on it.
                if (!decimal.TryParse(txtConditionAmount.Text, out pamt))
                {
                    MessageBox.Show("Please enter a valid amount.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtConditionAmount.Focus(); txtConditionAmount.SelectAll();
                    return;
                }
                // The `DeductionFixedComponent` objects built here are stored in the
                // `DeductionConditionalComponents` set further down.
                List<DeductionFixedComponent> CompList = new List<DeductionFixedComponent>();
                foreach (CheckBox check in lstConditionComps.Items)
                {
                    if (check.IsChecked == true)
                    {
                        CompList.Add(new DeductionFixedComponent() { DeductionId = DeductionId, ComponentId = Convert.ToInt32(check.Uid) });
                    }
                }
                // A condition with no components is rejected before any field is changed. The
                // context is then disposed without saving.
                if (CompList.Count == 0)
                {
                    MessageBox.Show("Please select at least one component to apply this condition.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                item.FixedCondition = true;
                item.FixedConditionAmount = pamt;
                // Less-than is stored only when its radio button is checked; otherwise the "more
                // than" direction is stored.
                item.FixedConditionLessThan = rdConditionLess.IsChecked == true;
                ds.Entry(item).State = System.Data.Entity.EntityState.Modified;
                // Old component rows are removed and the new ones added before a single save, so
                // this deduction keeps exactly the checked set.
                ds.DeductionConditionalComponents.RemoveRange(ds.DeductionConditionalComponents.Where(a => a.DeductionId == DeductionId).ToList());
                ds.DeductionConditionalComponents.AddRange(CompList);
                ds.SaveChanges();
                MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void cmbPercentDeds_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbPercentDeds.SelectedIndex < 0) return;

            using (var ds = new AppDbContext())
            {
                int DeductionId = (int)cmbPercentDeds.SelectedValue;
                var item = ds.Deductions.Find(DeductionId);
                // Only percent-type ("P") deductions are handled here. Any other type gets the
                // same not-found warning as a missing row.
                if (item == null || item.DedType != "P")
                {
                    MessageBox.Show("Deduction was not found. Please close this window and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Percentage, minimum and maximum are loaded into their text boxes whether or not
                // the percent condition is set.
                txtPercent.Text = item.Percentage.ToString();
                txtPercentMin.Text = item.PercentMin.ToString();
                txtPercentMax.Text = item.PercentMax.ToString();

                foreach (CheckBox check in lstPerComps.Items)
                {
                    check.IsChecked = false;
                }
                // The component checks always come from the stored percent component rows, because
                // at least one component is required for every percent deduction.
                var sds = ds.DeductionPercentComponents.Where(a => a.DeductionId == DeductionId).ToList();
                foreach (var com in sds)
                {
                    foreach (CheckBox check in lstPerComps.Items)
                    {
                        if (check.Uid == com.ComponentId.ToString()) check.IsChecked = true;
                    }
                }

                if (item.PercentCondition)
                {
                    chkPercentCondition.IsChecked = true;
                    if (item.PercentConditionLessThan) rdPerLessThan.IsChecked = true;
                    else rdPerMoreThan.IsChecked = true;

                    txtPercentConditionAmount.Text = item.PercentConditionAmount.ToString();
                }
                else
                {
                    // With no condition, the controls show the defaults that
                    // `btnSavePercent_Click` writes in that case: less-than selected and amount 0.
                    chkPercentCondition.IsChecked = false;
                    rdPerLessThan.IsChecked = true;
                    txtPercentConditionAmount.Text = "0";
                }
                // Calling the click handler directly syncs the enabled state of the condition
                // panel.
                chkPerLimit_Click(null, null);
            }
        }

        private void chkPerLimit_Click(object sender, RoutedEventArgs e)
        {
            // The condition panel can be edited only while the percent condition checkbox is
            // ticked.
            if (chkPercentCondition.IsChecked == true) stackPer.IsEnabled = true;
            else stackPer.IsEnabled = false;
        }

        private void btnSavePercent_Click(object sender, RoutedEventArgs e)
        {
            if (cmbPercentDeds.SelectedIndex < 0) return;

            using (var ds = new AppDbContext())
            {
                int DeductionId = (int)cmbPercentDeds.SelectedValue;
                var item = ds.Deductions.Find(DeductionId);
                if (item == null || item.DedType != "P")
                {
                    MessageBox.Show("Deduction was not found. Please close this window and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                decimal pcent;
                // The checks run in order: percentage, minimum, maximum, components, then the
                // condition amount. The first failure focuses its field and returns. Each numeric
                // check rejects unparsable or negative input.
                if (!decimal.TryParse(txtPercent.Text, out pcent) || pcent < 0)
                {
                    MessageBox.Show("Please enter a valid percentage (0-100).", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtPercent.Focus(); txtPercent.SelectAll();
                    return;
                }

                decimal percentMin;
                if (!decimal.TryParse(txtPercentMin.Text, out percentMin) || percentMin < 0)
                {
                    MessageBox.Show("Please enter a valid Minimum Amount.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtPercentMin.Focus(); txtPercentMin.SelectAll();
                    return;
                }

                decimal percentMax;
                if (!decimal.TryParse(txtPercentMax.Text, out percentMax) || percentMax < 0)
                {
                    MessageBox.Show("Please enter a valid Maximum Amount.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtPercentMax.Focus(); txtPercentMax.SelectAll();
                    return;
                }

                // At least one component is required, since these rows define which components the
                // percentage is taken from.
                List<DeductionPercentComponent> CompList = new List<DeductionPercentComponent>();
                foreach (CheckBox check in lstPerComps.Items)
                {
                    if (check.IsChecked == true)
                    {
                        CompList.Add(new DeductionPercentComponent() { DeductionId = DeductionId, ComponentId = Convert.ToInt32(check.Uid) });
                    }
                }
                if (CompList.Count == 0)
                {
                    MessageBox.Show("Please select at least one component to calculate deduction.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The entity is changed only after every check has passed. An early return leaves
                // it unmodified and unsaved.
                if (chkPercentCondition.IsChecked == true)
                {
                    decimal pcondAmt;
                    if (!decimal.TryParse(txtPercentConditionAmount.Text, out pcondAmt))
                    {
                        MessageBox.Show("Please enter a valid Base Amount.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        txtPercentConditionAmount.Focus(); txtPercentConditionAmount.SelectAll();
                        return;
                    }
                    item.PercentCondition = true;
                    item.PercentConditionAmount = pcondAmt;
                    if (rdPerLessThan.IsChecked == true) item.PercentConditionLessThan = true;
                    else item.PercentConditionLessThan = false;
                }
                else
                {
                    // Turning the condition off stores amount 0 and less-than true, which matches
                    // what the selection handler shows for an unconditioned deduction.
                    item.PercentCondition = false;
                    item.PercentConditionAmount = 0;
                    item.PercentConditionLessThan = true;
                }
                item.Percentage = pcent;
                item.PercentMin = percentMin;
                item.PercentMax = percentMax;

                ds.Entry(item).State = System.Data.Entity.EntityState.Modified;
                // The percent component rows for this deduction are replaced as a whole in the
                // same save as the entity fields.
                ds.DeductionPercentComponents.RemoveRange(ds.DeductionPercentComponents.Where(a => a.DeductionId == DeductionId).ToList());
                ds.DeductionPercentComponents.AddRange(CompList);
                ds.SaveChanges();

                MessageBox.Show("Changes successfully saved.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // `First` requires a `MainWindow` to be open. Focus is moved there before this window
            // closes.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            Close();
        }
        #endregion

        #region Functionality
        /// <summary>
        /// Row model for the deduction grid, filled by the projection in `LoadItems`. `edit` and
        /// `delete` carry the hyperlink text, which is empty for system deductions.
        /// </summary>
        public class GridItem
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Alias { get; set; }
            public bool IsActive { get; set; }
            public int SortId { get; set; }
            public string DedType { get; set; }
            public string DedTypeDisplay { get; set; }
            public string edit { get; set; }
            public string delete { get; set; }
        }

        public void LoadItems()
        {
            using (var ds = new AppDbContext())
            {
                // The projection is built into the query. `DedTypeDisplay` maps F to Fixed, P to
                // Percent, M to Manual, and any other code to System Defined.
                var dts = ds.Deductions.Select(d => new GridItem()
                {
                    Id = d.Id,
                    Name = d.Name,
                    Alias = d.Alias,
                    IsActive = d.IsActive,
                    SortId = d.SortId,
                    DedType = d.DedType,
                    DedTypeDisplay = (d.DedType == "F" ? "Fixed" : d.DedType == "P" ? "Percent" : d.DedType == "M" ? "Manual" : "System Defined"),
                    edit = (d.DedType == "S" ? "" : "Edit"),
                    delete = (d.DedType == "S" ? "" : "Delete")
                })
                .OrderByDescending(a => a.DedType).ThenBy(a => a.SortId).ToList();

                DeductionGrid.ItemsSource = dts;

                // The combos are cleared before refilling so repeated calls do not duplicate
                // entries. Clearing also resets their selection, which the SelectionChanged guards
                // handle.
                cmbDedApply.Items.Clear();
                cmbConditionDeds.Items.Clear();
                cmbPercentDeds.Items.Clear();
                // System (S) and manual (M) deductions appear in no combo. F and P go to the
                // department combo, F alone to the condition combo, and P alone to the percent
                // combo.
                foreach (var item in dts.Where(a => a.DedType != "S" && a.DedType != "M"))
                {
                    cmbDedApply.Items.Add(new Tuple<int, string>(item.Id, item.Name));
                    if (item.DedType == "F")
                    {
                        cmbConditionDeds.Items.Add(new Tuple<int, string>(item.Id, item.Name));
                    }
                    if (item.DedType == "P")
                    {
                        cmbPercentDeds.Items.Add(new Tuple<int, string>(item.Id, item.Name));
                    }
                }
            }
        }

        private void AddEdit(GridItem gridItem)
        {
            // Setting the owner keeps the dialog modal over this window.
            var dialog = new winDeductionDialog() { Owner = this };
            if (gridItem == null)
            {
                dialog.TitleText = "Add Salary Deduction";
                dialog.DeductionId = 0;
                dialog.DeductionName = "";
                dialog.alias = "";
                dialog.dedtype = "";
                // In add mode `active` is not set, so it keeps whatever default the dialog has.
                dialog.sortid = 1;
            }
            else
            {
                dialog.TitleText = "Edit Salary Deduction";
                dialog.DeductionId = gridItem.Id;
                dialog.DeductionName = gridItem.Name;
                dialog.alias = gridItem.Alias;
                dialog.dedtype = gridItem.DedType;
                dialog.sortid = gridItem.SortId;
                dialog.active = gridItem.IsActive;
            }

            // Values are read back from the dialog only when it closes with a true result.
            // Cancelling changes nothing.
            if (dialog.ShowDialog() == true)
            {
                int DeductionId = dialog.DeductionId;
                string NewName = dialog.DeductionName;
                string alias1 = dialog.alias;
                string dedtype1 = dialog.dedtype;
                int sortid1 = dialog.sortid;
                bool active1 = dialog.active;
                try
                {

                    using (var ds = new AppDbContext())
                    {
                        // The name check ignores case and excludes the row's own Id. For a new row
                        // the Id is 0, so every existing name counts. For example, adding "loan"
                        // is rejected when "Loan" already exists.
                        if (ds.Deductions.Where(a => a.Id != DeductionId && a.Name.ToLower() == NewName.ToLower()).Count() > 0)
                        {
                            MessageBox.Show("A Deduction with same name already exist, Please try with another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        // An Id of 0 means a new deduction. Its type comes from the dialog, and
                        // its amount and percentage fields start at zero with no condition.
                        if (DeductionId == 0)
                        {
                            var it1 = new Models.Deduction();
                            it1.Name = NewName;
                            it1.Alias = alias1;
                            it1.DedType = dedtype1;
                            // `Convert.ToInt16` throws `OverflowException` for a sort id outside
                            // the short range. The general catch below reports that.
                            it1.SortId = Convert.ToInt16(sortid1);
                            it1.IsActive = active1;
                            it1.FixedAmount = 0;
                            it1.Percentage = 0;
                            it1.PercentCondition = false;
                            it1.PercentConditionAmount = 0;
                            it1.PercentConditionLessThan = false;
                            ds.Deductions.Add(it1);
                            ds.SaveChanges();
                        }
                        else
                        {
                            var item = ds.Deductions.Find(DeductionId);
                            if (item == null)
                            {
                                MessageBox.Show("Deduction not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            // Editing updates name, alias, sort id and active state only. The
                            // dialog's type value is not written, so a deduction keeps the type it
                            // was created with.
                            item.Name = NewName;
                            item.Alias = alias1;
                            item.SortId = Convert.ToInt16(sortid1);
                            item.IsActive = active1;
                            ds.Entry(item).State = System.Data.Entity.EntityState.Modified;
                            ds.SaveChanges();
                        }
                    }
                    // The lists are reloaded only after a successful save. The early returns for a
                    // duplicate name or a missing row skip the reload.
                    LoadItems();

                }
                catch (System.Data.Entity.Validation.DbEntityValidationException ex)
                {
                    // Only the first validation message of the first failing entity is logged and
                    // shown.
                    Logger.LogIt("error", "winDeduction | AddEdit | ValidationException " + 
                        ex.EntityValidationErrors.FirstOrDefault().ValidationErrors.FirstOrDefault().ErrorMessage);
                    MessageBox.Show("An error occurred while saving Deduction.\n" + 
                        ex.EntityValidationErrors.FirstOrDefault().ValidationErrors.FirstOrDefault().ErrorMessage,
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                catch (Exception ex)
                {
                    // Any other failure, including the sort id overflow, is logged with its
                    // message and shown to the user. The window stays open.
                    Logger.LogIt("error", "winDeduction | AddEdit | " + ex.Message);
                    MessageBox.Show("An error occurred while saving Deduction.\n" + ex.Message, 
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        #endregion

    }
}
