/*
 * Shows salary components in a grid and lets the user add, edit, delete and configure them,
 * opening a new AppDbContext for each action. LoadGrid projects each component into the nested
 * Item row, where the one-letter type code sets the display text and which hyperlink captions
 * appear. The row hyperlinks lead to the edit, settings and delete handlers, which read the bound
 * Item from the hyperlink's DataContext. Adding and editing share AddEdit, which runs the dialog,
 * checks that name and alias are unique, saves, then reloads the grid.
 */
using MaterialDesignThemes.Wpf;
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winComponent.xaml
    /// </summary>
    public partial class winComponent : Window
    {
        public winComponent()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The info panel starts hidden and is shown only while the pointer is over the info
            // icon, through IcoInfo_Show and IcoInfo_Hide.
            stackInfo.Visibility = Visibility.Hidden;
            LoadGrid();
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a drag, since DragMove needs the left mouse button to be
            // held down.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left) { this.DragMove(); }
        }


        public void LoadGrid()
        {
            using (var db = new AppDbContext())
            {
                // The projection and its code-to-text mapping run inside the query. For example,
                // CompType "T" gives "Time Linked" with the captions "Edit", "Settings" and
                // "Delete". "S" gives "System Defined" with empty edit, settings and delete
                // captions. Any code other than F, R, C, T or M also maps to "System Defined".
                // Rows are ordered by SortId.
                var list = db.Components.Select(c => new Item
                {
                    Id = c.Id,
                    Name = c.Name,
                    Alias = c.Alias,
                    IsActive = c.IsActive,
                    SortId = c.SortId,
                    CompType = c.CompType,
                    CompTypeDisplay = c.CompType == "F" ? "Fixed" : c.CompType == "R" ? "Rate Based" : c.CompType == "C" ? "Calculated Rate" : c.CompType == "T" ? "Time Linked" : c.CompType == "M" ? "Manual": "System Defined",
                    edit = c.CompType == "S" ? "" : "Edit",
                    timeconfig = c.CompType == "T" || c.CompType == "C" ? "Settings" : "",
                    delete = c.CompType == "S" ? "" : "Delete"
                }).OrderBy(a => a.SortId).ToList();
                // Setting ItemsSource replaces the whole list, so a fresh call reflects every save
                // or delete.
                lstComponents.ItemsSource = list;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A null row tells AddEdit to treat the dialog as a new component.
            AddEdit(null);
        }

        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            // The cast assumes the click comes from a Hyperlink inside a grid row, whose
            // DataContext is that row's Item.
            var hyperlink = (Hyperlink)e.OriginalSource;
            var gridItem = hyperlink.DataContext as Item;
            // LoadGrid gives "S" rows an empty edit caption, and this check also blocks the edit
            // if the link is clicked anyway.
            if (gridItem.CompType == "S")
            {
                MessageBox.Show("System generated component cannot be edited.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                AddEdit(gridItem);
            }            
        }

        private void SettingsColumn_Click(object sender, RoutedEventArgs e)
        {
            var hyperlink = (Hyperlink)e.OriginalSource;
            var rowData = hyperlink.DataContext as Item;
            // Only time-linked ("T") and calculated-rate ("C") rows get a settings caption, so
            // every other type stops here.
            if (rowData.CompType != "T" && rowData.CompType != "C") {
                MessageBox.Show("Settings are not applicable for this component.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (rowData.CompType == "T")
            {
                try
                {
                    using (var db = new AppDbContext())
                    {
                        var dlg = new winComponentTimeDialog
                        {
                            Owner = this
                        };
                        dlg.ComponentId = rowData.Id;
                        dlg.ComponentName = rowData.Name + " (" + rowData.Alias + ")";
                        // One settings row per component is read; if there are several,
                        // FirstOrDefault takes one of them.
                        var component = db.ComponentTimeSettings.Where(a => a.ComponentId == rowData.Id).FirstOrDefault();
                        if (component != null)
                        {
                            dlg.PayInHours = component.PayInHours;
                            dlg.PayOutHours = component.PayOutHours;
                            dlg.PayEarlyHours = component.PayEarlyHours;
                            dlg.PayEarlyHoursFull = component.PayEarlyHoursFull;
                            dlg.MinEarlyMins = component.MinEarlyMins;
                            dlg.PayLateHours = component.PayLateHours;
                            dlg.PayLateHoursFull = component.PayLateHoursFull;
                            dlg.MinLateMins = component.MinLateMins;
                        }
                        else {
                            // With no stored settings, the dialog opens with all flags off and
                            // both minute thresholds at zero.
                            dlg.PayInHours = false;
                            dlg.PayOutHours = false;
                            dlg.PayEarlyHours = false;
                            dlg.PayEarlyHoursFull = false;
                            dlg.MinEarlyMins = 0;
                            dlg.PayLateHours = false;
                            dlg.PayLateHoursFull = false;
                            dlg.MinLateMins = 0;
                        }
                        // A false result means the dialog was cancelled, so the method returns
                        // without writing anything.
                        if (dlg.ShowDialog() == false) { return; }
                        if (component == null)
                        {
                            // A settings row is created only on the first save and is linked to
                            // the component by ComponentId.
                            component = new ComponentTimeSetting {
                                ComponentId = rowData.Id,
                                PayInHours = dlg.PayInHours,
                                PayOutHours = dlg.PayOutHours,
                                PayEarlyHours = dlg.PayEarlyHours,
                                PayEarlyHoursFull = dlg.PayEarlyHoursFull,
                                MinEarlyMins = dlg.MinEarlyMins,
                                PayLateHours = dlg.PayLateHours,
                                PayLateHoursFull = dlg.PayLateHoursFull,
                                MinLateMins = dlg.MinLateMins
                            };
                            db.ComponentTimeSettings.Add(component);
                            db.SaveChanges();
                        }
                        else {
                            component.ComponentId = rowData.Id;
                            component.PayInHours = dlg.PayInHours;
                            component.PayOutHours = dlg.PayOutHours;
                            component.PayEarlyHours = dlg.PayEarlyHours;
                            component.PayEarlyHoursFull = dlg.PayEarlyHoursFull;
                            component.MinEarlyMins = dlg.MinEarlyMins;
                            component.PayLateHours = dlg.PayLateHours;
                            component.PayLateHoursFull = dlg.PayLateHoursFull;
                            component.MinLateMins = dlg.MinLateMins;
                            // Marking the tracked entity as Modified makes SaveChanges write all
                            // of its columns.
                            db.Entry(component).State = System.Data.Entity.EntityState.Modified;
                            db.SaveChanges();
                        }
                        // The toast appears only after SaveChanges succeeds. An exception jumps to
                        // the catch block, which logs it and shows a warning instead.
                        ToastNotifications.Messages.SuccessExtensions.ShowSuccess(EnVar.toastNotifier, "Settings successfully saved");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogIt("error", "winComponent | TimeConfigColumn_Click | " + ex.Message);
                    MessageBox.Show("An error occurred while saving.\n" + ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else if (rowData.CompType == "C") {
                try
                {
                    using (var db = new AppDbContext())
                    {
                        var dlg = new winComponentCalculatedDialog
                        {
                            Owner = this
                        };
                        dlg.ComponentId = rowData.Id;
                        dlg.ComponentName = rowData.Name + " (" + rowData.Alias + ")";
                        // The calculated-rate dialog receives only the id and display name, and
                        // its result is not read here.
                        dlg.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogIt("error", "winComponent | TimeConfigColumn_Click | " + ex.Message);
                    MessageBox.Show("An error occurred while saving.\n" + ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void AddEdit(Item gridItem)
        {
            var dlg = new winComponentDialog
            {
                Owner = this
            };

            // A null row means add: the fields start blank, the type is "F" (Fixed) and the sort
            // order is 0. An existing row fills the dialog with its stored values.
            if (gridItem == null)
            {
                dlg.TitleText = "Add Salary Component";
                dlg.compid = 0;
                dlg.compname = "";
                dlg.alias = "";
                dlg.comptype = "F";
                dlg.sortid = 0;
            }
            else {
                dlg.TitleText = "Edit Salary Component";
                dlg.compid = gridItem.Id;
                dlg.compname = gridItem.Name;
                dlg.alias = gridItem.Alias;
                dlg.comptype = gridItem.CompType;
                dlg.sortid = gridItem.SortId;
                dlg.active = gridItem.IsActive;
            }
            if (dlg.ShowDialog() == true)
            {
                // The values are read only after the dialog closes with true, so a cancelled
                // dialog changes nothing.
                var ComponentId = dlg.compid;
                var ComponentName = dlg.compname;
                var Alias = dlg.alias;
                var CompType = dlg.comptype;
                var sortId = dlg.sortid;
                var active = dlg.active;

                try
                {
                    using (var db = new AppDbContext())
                    {
                        // The name check ignores case and excludes the component's own Id, so
                        // re-saving an unchanged name passes. For example, renaming Id 5 from
                        // "Basic" to "BASIC" counts only rows whose Id is not 5, giving 0. A new
                        // component (Id 0) named "basic" matches the existing row, so the save
                        // stops.
                        int r = db.Components.Where(a => a.Id != ComponentId && a.Name.ToLower() == ComponentName.ToLower()).Count();
                        if (r > 0)
                        {
                            MessageBox.Show("A Salary Components with this name already exist. Please try with another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        else
                        {
                            // The alias gets the same case-insensitive check, but only after the
                            // name has passed.
                            r = db.Components.Where(a => a.Id != ComponentId && a.Alias.ToLower() == Alias.ToLower()).Count();
                            if (r > 0)
                            {
                                MessageBox.Show("A Salary Components with this name already exist. Please try with another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                        // Id 0 marks a new component, because AddEdit sets compid to 0 when
                        // adding.
                        if (ComponentId == 0)
                        {
                            var comp = new Component
                            {
                                Name = ComponentName,
                                Alias = Alias,
                                CompType = CompType,
                                SortId = sortId,
                                IsActive = active
                            };
                            db.Components.Add(comp);
                            db.SaveChanges();                            
                        }
                        else
                        {
                            // Find returns null when the row no longer exists, for example if it
                            // was deleted from another window.
                            var comp = db.Components.Find(ComponentId);
                            if (comp == null)
                            {
                                MessageBox.Show("Salary Component not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                            // CompType is not copied back on edit, so a component keeps the type
                            // it was stored with.
                            comp.Name = ComponentName;
                            comp.Alias = Alias;
                            comp.SortId = sortId;
                            comp.IsActive = active;
                            db.Entry(comp).State = System.Data.Entity.EntityState.Modified;
                            db.SaveChanges();        
                        }
                    }
                    // The grid reloads only after a successful save; the validation returns above
                    // skip the reload.
                    LoadGrid();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occurred while saving.\n" + ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Logger.LogIt("error", "winComponent.xaml.cs | AddEdit | " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Row model for the grid. The edit, timeconfig and delete properties hold the hyperlink
        /// captions, and an empty string means that action does not apply to the row.
        /// </summary>
        public class Item
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Alias { get; set; }
            public bool IsActive { get; set; }
            public int SortId { get; set; }
            public string CompType { get; set; }
            public string CompTypeDisplay { get; set; }
            public string edit { get; set; }
            public string timeconfig { get; set; }
            public string delete { get; set; }
        }

        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            var hyperlink = (Hyperlink)e.OriginalSource;
            var rowData = hyperlink.DataContext as Item;
            if (rowData.CompTypeDisplay == "Others") {
                MessageBox.Show("System generated component cannot be deleted.");
                return;

            }
            using (var db = new AppDbContext())
            {
                // Find loads and tracks the entity, so the later Remove works on this same
                // instance within the one context.
                var item = db.Components.Find(rowData.Id);
                if (item == null)
                {
                    MessageBox.Show("Salary Component not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // References in any of the three salary tables block the delete. The user is asked
                // to confirm only after these checks pass.
                var CompCount1 = db.SalaryCaptures.Where(a => a.ComponentId == rowData.Id).Count();
                var CompCount2 = db.MonthSalaries.Where(a => a.ComponentId == rowData.Id).Count();
                var CompCount3 = db.Salaries.Where(a => a.ComponentId == rowData.Id).Count();
                if (CompCount1 > 0 || CompCount2 > 0 || CompCount3 > 0)
                {
                    MessageBox.Show("Salary Component is in use and cannot be deleted.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The delete and the grid reload happen only when the user answers Yes. Any other
                // answer leaves the data and grid unchanged.
                var result = MessageBox.Show("Are you sure you want to delete this component?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    db.Components.Remove(item);
                    db.SaveChanges();
                    LoadGrid();
                }
            }
        }
        private void IcoInfo_Show(object sender, MouseEventArgs e)
        {
            stackInfo.Visibility = Visibility.Visible;
        }

        private void IcoInfo_Hide(object sender, MouseEventArgs e)
        {
            stackInfo.Visibility = Visibility.Hidden;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the first open MainWindow before this window closes. First throws
            // if no MainWindow is open.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
