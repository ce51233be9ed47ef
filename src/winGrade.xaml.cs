/*
 * Manages the list of grades: LoadData fills dataGrid from the Grades table, and the add, edit and
 * delete handlers each open their own AppDbContext, change one row, save, and then call LoadData
 * so the grid shows the stored state. Add and edit take the name from a winDialogText dialog
 * limited to 20 characters, while the Edit and Delete links in each row find their grade through
 * the row's Item. A grade that still has designations pointing at it is not deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using lorvonex.Models;
using System.Windows.Input;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winGrade.xaml
    /// </summary>
    public partial class winGrade : Window
    {
        public winGrade()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, so presses of other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void LoadData()
        {
            using (var db = new AppDbContext())
            {
                // Each grade becomes an Item whose edit and delete fields hold the fixed link
                // text, and ToList runs the query before the context is disposed, so the grid gets
                // a plain in-memory list.
                var items = db.Grades.Select(tbl => new Item { id = tbl.Id, name = tbl.Name, edit = "Edit", delete = "Delete" }).ToList();
                dataGrid.ItemsSource = items;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            winDialogText win = new winDialogText { Owner = this };
            win.TitleText = "Add Grade";
            win.Prompt = "Grade Name";
            win.MaxLength = 20;
            win.UserInput = "";
            if (win.ShowDialog() == true)
            {
                string name = win.GetUserInput();
                // A blank or whitespace-only name is refused with a warning and nothing is saved.
                if (string.IsNullOrWhiteSpace(name)) { MessageBox.Show("Please enter grade name.", "Input Required", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

                using (var db = new AppDbContext())
                {
                    Grade tbl = new Grade();
                    tbl.Name = name;
                    db.Grades.Add(tbl);
                    db.SaveChanges();

                    LoadData();
                }
            }
        }

        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            // The clicked link's DataContext is the Item of its row, which supplies the current
            // name for the dialog and the id to look up.
            Item rowData = ((Hyperlink)e.OriginalSource).DataContext as Item;
            winDialogText win = new winDialogText { Owner = this };
            win.TitleText = "Edit Grade";
            win.Prompt = "Grade Name";
            win.MaxLength = 20;
            win.UserInput = rowData.name;
            if (win.ShowDialog() == true)
            {
                string name = win.GetUserInput();

                using (var db = new AppDbContext())
                {
                    // The grade is looked up again by id because it may have been removed since
                    // the grid was loaded; a missing row shows an error and leaves the grid as it
                    // is.
                    Grade tbl = db.Grades.Find(rowData.id);
                    if (tbl == null) { MessageBox.Show("Grade not found. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }
                    tbl.Name = name;
                    db.Entry(tbl).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();

                    LoadData();
                }
            }
        }

        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            Item rowData = ((Hyperlink)e.OriginalSource).DataContext as Item;
            MessageBoxResult messageBoxResult = MessageBox.Show("Are you sure you want to delete this Item?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (messageBoxResult == MessageBoxResult.Yes)
            {
                // delete item from data source
                using (var db = new AppDbContext())
                {
                    // This check runs before the grade is loaded: if any designation still has
                    // this GradeId, the delete stops with a message, so no designation is left
                    // pointing at a removed grade.
                    if (db.Designations.Where(d => d.GradeId == rowData.id).Count() > 0) 
                    {
                        MessageBox.Show("There are designations attached to this Grade. Please update designations and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    var tbl = db.Grades.Find(rowData.id);
                    if (tbl == null) { MessageBox.Show("Grade not found. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }
                    db.Grades.Remove(tbl);
                    db.SaveChanges();

                    LoadData();
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the first open MainWindow before this window closes; First
            // expects one to be open.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }

        public class Item
        {
            public int id { get; set; }
            public string name { get; set; }
            public string edit { get; set; }
            public string delete { get; set; }
        }
    }
}
