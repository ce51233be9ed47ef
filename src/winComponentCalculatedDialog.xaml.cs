/*
 * Lets the user pick which components are linked to one component, and stores that choice. The
 * caller sets ComponentId and ComponentName before showing the window. On load, the stored link
 * rows for ComponentId fill LinkedComponentIds, and each component whose CompType upper-cased
 * equals "F" becomes a check box, ticked when its id is in that list. Saving replaces all link
 * rows for ComponentId with one row per ticked box inside one transaction, then closes the dialog.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winComponentCalculatedDialog.xaml
    /// </summary>
    public partial class winComponentCalculatedDialog : Window
    {
        public winComponentCalculatedDialog()
        {
            InitializeComponent();
        }

        int comp_id;
        public int ComponentId { get { return comp_id; } set { comp_id = value; } }
        string comp_name;
        public string ComponentName { get { return comp_name; } set { comp_name = value; } }
        List<int> linkedcomps;
        public List<int> LinkedComponentIds { get { return linkedcomps; } set { linkedcomps = value; } }

        /// <summary>
        /// DragMove is started only for the left button, so the window can be dragged by its label.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblName.Content = ComponentName;

            try
            {
                using (AppDbContext ds = new AppDbContext())
                {
                    // Reloaded from the database here, so any list the caller assigned before
                    // showing the dialog is replaced.
                    LinkedComponentIds = ds.CalculatedComponentSettings.Where(a => a.ComponentId == ComponentId).Select(a => a.LinkedComponentId).ToList();
                    foreach (Component comp in ds.Components.Where(a => a.CompType.ToUpper() == "F").OrderBy(a => a.SortId).ToList())
                    {
                        // The component id is kept as text in Uid; btnSave_Click parses it back
                        // with Convert.ToInt32 to build each link row.
                        CheckBox chk = new CheckBox { Uid = comp.Id.ToString(), Content = comp.Name };
                        if (LinkedComponentIds.Contains(comp.Id))
                            chk.IsChecked = true;
                        lstComps.Items.Add(chk);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winComponentCalculatedDialog | Window_Loaded | " + ex.Message);
                MessageBox.Show("An error occurred while saving.\n" + ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext ds = new AppDbContext())
                using (var transaction = ds.Database.BeginTransaction())
                {
                    // Old links are deleted before the new ones are added, so unticking a box
                    // removes its row; both steps share the transaction, so an error before Commit
                    // leaves the earlier rows in place when the transaction is disposed without a
                    // commit.
                    ds.CalculatedComponentSettings.RemoveRange(ds.CalculatedComponentSettings.Where(a => a.ComponentId == ComponentId).ToList());
                    ds.SaveChanges();
                    // Every item in lstComps is a CheckBox added in Window_Loaded, so the loop's
                    // cast holds.
                    foreach (CheckBox chk in lstComps.Items)
                    {
                        if (chk.IsChecked == true)
                        {
                            ds.CalculatedComponentSettings.Add(new CalculatedComponentSetting { ComponentId = ComponentId, LinkedComponentId = Convert.ToInt32(chk.Uid) });
                            ds.SaveChanges();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winComponentCalculatedDialog | btnSave_Click | " + ex.Message);
                MessageBox.Show("An error occurred while saving.\n" + ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Reached after the catch as well, so the dialog closes with a true result whether or
            // not the save went through.
            this.DialogResult = true;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
