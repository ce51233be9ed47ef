/*
 * Lets the user list, add, rename and delete departments in a borderless-style window that can be
 * dragged with the left mouse button. Each action opens its own short-lived AppDbContext, writes
 * its change, and then calls LoadData to rebuild the grid from the database, so the grid only ever
 * shows fresh copies. Row links hand their Item back through the clicked Hyperlink's DataContext.
 * Names are checked for case-insensitive uniqueness before any insert or rename, and a department
 * still referenced by a work profile cannot be deleted.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace lorvonex
{
    public partial class winDepartment : Window
    {
        public winDepartment()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held, so the check keeps other buttons
            // from reaching it.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }


        /// <summary>
        /// Rebuilds the grid from scratch: every department is projected into a detached Item,
        /// sorted by name, and the list replaces ItemsSource. The context is disposed once the list
        /// is materialised, which is safe because the grid holds plain Item objects, not tracked
        /// entities.
        /// </summary>
        private void LoadData()
        {
            using (var db = new AppDbContext())
            {
                // The edit and delete strings are the same fixed captions on every row, carried so
                // each row's link columns have text to show.
                var result = (from tbl in db.Departments
                              select new Item
                              {
                                  id = tbl.Id,
                                  name = tbl.Name,
                                  edit = "Edit",
                                  delete = "Delete"
                              }).OrderBy(a => a.name).ToList();

                dataGrid.ItemsSource = result;
            }
        }


        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts empty and caps input at 50 characters.
            var diag = new winDialogText();
            diag.Owner = this;
            diag.TitleText = "Add Department";
            diag.Prompt = "Name *";
            diag.UserInput = "";
            diag.MaxLength = 50;
            // Only a true result proceeds; cancelling the dialog changes nothing.
            if (diag.ShowDialog() == true)
            {
                string NewName = diag.GetUserInput();
                

                using (var db = new AppDbContext())
                {
                    // Both sides are lowercased, so "Sales" and "sales" count as duplicates; any
                    // match stops the insert before anything is added.
                    int c = db.Departments.Where(a => a.Name.ToLower() == NewName.ToLower()).Count();
                    if (c > 0)
                    {
                        MessageBox.Show("A Department with this name already exist. Please select another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    Department record = new Department();
                    record.Name = NewName;
                    db.Departments.Add(record);
                    db.SaveChanges();

                    // Reloads inside the using block so the grid reflects the saved row, including
                    // its new Id.
                    LoadData();
                }
            }
        }
        

        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            // The clicked Hyperlink's DataContext is the row's Item, which gives the Id and
            // current name.
            var rowData = (((e.OriginalSource as System.Windows.Documents.Hyperlink)).DataContext as Item);

            var diag = new winDialogText();
            diag.Owner = this;
            diag.TitleText = "Edit Department";
            diag.Prompt = "Name *";
            // Pre-fills the dialog with the current name so the user edits rather than retypes it.
            diag.UserInput = rowData.name;
            diag.MaxLength = 50;
            if (diag.ShowDialog() == true)
            {
                string NewName = diag.GetUserInput();

                using (var db = new AppDbContext())
                {
                    // Find looks the row up by key; a row deleted since the grid loaded yields
                    // null.
                    Department record = db.Departments.Find(rowData.id);
                    if (record == null)
                    {
                        MessageBox.Show("Data not found.");
                        return;
                    }

                    // Excludes the record itself, so saving the same name or only changing its
                    // case passes the check.
                    int c = db.Departments.Where(a => a.Id != rowData.id && a.Name.ToLower() == NewName.ToLower()).Count();
                    if (c > 0)
                    {
                        MessageBox.Show("A Department with this name already exist. Please select another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    record.Name = NewName;
                    db.Entry(record).State = EntityState.Modified;
                    db.SaveChanges();

                    LoadData();
                }
            }
        }

        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            var rowData = (((e.OriginalSource as System.Windows.Documents.Hyperlink)).DataContext as Item);

            using (var db = new AppDbContext())
            {
                // Re-reads the department so a row removed elsewhere is caught before the other
                // checks.
                Department record = db.Departments.Find(rowData.id);
                if (record == null)
                {
                    MessageBox.Show("Department not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Any work profile pointing at this department blocks the delete, so no profile is
                // left referring to a removed Id.
                int c = db.WorkProfiles.Where(a => a.DepartmentId == rowData.id).Count();
                if (c > 0)
                {
                    MessageBox.Show("Department is in use and cannot be deleted. Remove this Department from employee work profiles and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The confirmation is asked only after both checks pass, so the user is never
                // asked about a delete that would be refused.
                MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this Department?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    db.Departments.Remove(record);
                    db.SaveChanges();

                    LoadData();
                }
            }
        }
        

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {

        }
        
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Returns focus to the main window before closing; First throws if no MainWindow is
            // open.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            Close();
        }

        /// <summary>
        /// Flat row model for the grid, detached from the database context.
        /// </summary>
        public class Item
        {
            public int id { get; set; }
            public string name { get; set; }
            public string edit { get; set; }
            public string delete { get; set; }
        }
        
    }
}
