/*
 * Lists stored locations in a grid and lets the user add, edit or delete them. LoadData reads
 * every location into row objects, and each successful add, edit or delete calls it again to
 * refresh the grid. Add and edit both go through AddEdit. It fills winLocationDialog's public
 * fields, shows the dialog modally and, on OK, checks for a duplicate name and state before
 * inserting or updating. Each operation opens its own short-lived database context.
 */
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace lorvonex
{
    public partial class winLocation : Window
    {
        public winLocation()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, so the check lets a left-click
            // anywhere on the window drag it without failing on other buttons.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void LoadData()
        {
            using (var db = new AppDbContext())
            {
                // ToList runs the query while the context is still open, so the grid keeps plain
                // Item rows after the context is disposed; every row gets fixed Edit and Delete
                // link text.
                var ItemSource = db.Locations.Select(tbl => new Item
                {
                    id = tbl.Id,
                    name = tbl.Name,
                    statename = tbl.StateName,
                    edit = "Edit",
                    delete = "Delete"
                }).ToList();

                dataGrid.ItemsSource = ItemSource;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddEdit(null);
        }

        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            // The clicked hyperlink's DataContext is the Item of its grid row.
            Item current = ((Hyperlink)e.OriginalSource).DataContext as Item;
            AddEdit(current);
        }

        public void AddEdit(Item gridItem)
        {
            // Owner keeps the dialog above this window.
            winLocationDialog winDialog = new winLocationDialog
            {
                Owner = this
            };

            // A null item means add: id 0 marks a new location and the dialog starts with empty
            // fields.
            if (gridItem == null)
            {
                winDialog.TitleText = "Add Location";
                winDialog.LocationName = "";
                winDialog.StateName = "";
                winDialog.LocationId = 0;
            }
            else
            {
                winDialog.TitleText = "Edit Location";
                winDialog.LocationId = gridItem.id;
                winDialog.LocationName = gridItem.name;
                winDialog.StateName = gridItem.statename;
            }

            bool? CloseResult = winDialog.ShowDialog();
            if (CloseResult == true)
            {
                int LocationId = winDialog.GetLocationId();
                string NewName = winDialog.GetName();
                string NewState = winDialog.GetState();


                using (var db = new AppDbContext())
                {
                    // The check ignores case and skips the row being edited, so saving a location
                    // unchanged is not a duplicate: editing id 5, Pune in Maharashtra, matches
                    // only id 5, which is excluded, giving a count of 0.
                    if (db.Locations.Where(a => a.Id != LocationId && a.Name.ToLower() == NewName.ToLower() && a.StateName.ToLower() == NewState.ToLower()).Count() > 0)
                    {
                        MessageBox.Show("A location with the same name already exist. Please try with another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Id 0 comes only from the add path, so it selects insert; any other id
                    // updates the existing row.
                    if (LocationId == 0)
                    {
                        var newLocation = new Location();
                        newLocation.Name = NewName;
                        newLocation.StateName = NewState;
                        db.Locations.Add(newLocation);
                        db.SaveChanges();
                    }
                    else
                    {
                        // The row may have been deleted since the grid loaded, so a missing record
                        // aborts without saving.
                        var existingLocation = db.Locations.Find(gridItem.id);
                        if (existingLocation == null)
                        {
                            MessageBox.Show("Selected Location was not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        else
                        {
                            existingLocation.Name = NewName;
                            existingLocation.StateName = NewState;
                            // Marking the entry Modified makes SaveChanges write all of the row's
                            // columns.
                            db.Entry(existingLocation).State = System.Data.Entity.EntityState.Modified;
                            db.SaveChanges();
                        }
                    }


                    // Refreshes the grid with the new or changed row; early returns skip it.
                    LoadData();
                }
            }
        }

        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            Item rowData = ((Hyperlink)e.OriginalSource).DataContext as Item;

            using (var db = new AppDbContext())
            {
                //check if this is the only location. 
                if (db.Locations.Count() == 1)
                {
                    // At least one location must remain, so the last one is kept whether or not it
                    // is in use.
                    MessageBox.Show("This is the only location and cannot be deleted.", "Warning!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //check if any employee is assigned to this location.
                if (db.WorkProfiles.Where(a => a.LocationId == rowData.id).Count() > 0)
                {
                    // Locations referenced by any work profile are refused, so no profile is left
                    // pointing at a missing location.
                    MessageBox.Show("This location is in use and cannot be deleted. Remove this Location from employee work profiles and try again.", "Warning!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //confirm delete
                MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this Location?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // Re-read by id in case the row was removed after the grid loaded; a missing
                    // one ends silently.
                    Location location = db.Locations.Find(rowData.id);
                    if (location == null) return;

                    //delete holidays
                    db.Holidays.RemoveRange(db.Holidays.Where(a => a.LocationId == rowData.id));

                    //delete week offs
                    db.WeekOffs.RemoveRange(db.WeekOffs.Where(a => a.LocationId == rowData.id));

                    //delete location
                    db.Locations.Remove(location);
                    // Holidays, week offs and the location are all written by this one SaveChanges
                    // call.
                    db.SaveChanges();

                    LoadData();
                }
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Returns focus to the main window before closing; First throws if no MainWindow is
            // open.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            Close();
        }

        /// <summary>
        /// One grid row; edit and delete hold the text shown in the row's Edit and Delete links.
        /// </summary>
        public class Item
        {
            public int id { get; set; }
            public string name { get; set; }
            public string statename { get; set; }
            public string edit { get; set; }
            public string delete { get; set; }
        }
    }
}
