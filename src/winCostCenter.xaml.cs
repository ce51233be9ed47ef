/*
 * Lists cost centers in a grid and lets the user add, rename and delete them. Each action opens
 * its own short-lived AppDbContext and calls LoadData afterwards to rebuild the grid from the
 * database. Names are typed into a winDialogText dialog limited to 50 characters, and both add and
 * rename reject a name that matches an existing one regardless of case. Rows carry only the id and
 * name, so edit and delete look the record up again by id before changing it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using lorvonex.Models;
using lorvonex.Classes;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winCostCenter.xaml
    /// </summary>
    public partial class winCostCenter : Window
    {

        /// <summary>
        /// This is the row shape bound to dataGrid, where edit and delete hold the fixed texts Edit
        /// and Delete set in LoadData and id is what the row handlers use to find the record.
        /// </summary>
        public class Item
        {
            public int id { get; set; }
            public string name { get; set; }
            public string edit { get; set; }
            public string delete { get; set; }
        }

        public winCostCenter()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// A fresh list replaces ItemsSource on every call, and ToList materialises the query
        /// before the context is disposed.
        /// </summary>
        private void LoadData()
        {
            using (AppDbContext db = new AppDbContext())
            {
                var data = (from tbl in db.CostCenters
                            select new Item { 
                                id = tbl.Id,
                                name = tbl.Name,
                                edit = "Edit",
                                delete = "Delete"
                            }).ToList();

                dataGrid.ItemsSource = data;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {

            winDialogText win = new winDialogText();
            win.Owner = this;
            win.TitleText = "Add Cost Center";
            win.Prompt = "Cost Center Name";
            win.UserInput = "";
            win.MaxLength = 50;
            // Only a confirmed dialog, where ShowDialog returns true, leads to a save.
            if (win.ShowDialog() == true)
            {
                //Save here
                string NewName = win.GetUserInput();

                using (AppDbContext db = new AppDbContext())
                {
                    //check duplicate entry
                    var chk = db.CostCenters.Where(a => a.Name.ToLower() == NewName.ToLower()).Count();
                    // Both sides are lowered, so Stores and STORES count as the same name, and any
                    // match stops the save.
                    if (chk > 0)
                    {
                        MessageBox.Show("A Cost Center with same name already exist. " +
                                        "Please enter another name try again.", "Warning",
                                            MessageBoxButton.OK, MessageBoxImage.Warning);

                        return;
                    }

                    //Add new cost center
                    var newCostCenter = new CostCenter();
                    newCostCenter.Name = NewName;

                    db.CostCenters.Add(newCostCenter);

                    // LoadData runs after SaveChanges, so the new row and its generated id show up
                    // in the grid.
                    db.SaveChanges();
                    LoadData();
                }
            }
        }

        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            // The click comes from the hyperlink inside a grid row, whose DataContext is that
            // row's Item.
            var rowData = (e.OriginalSource as Hyperlink).DataContext as Item;


            winDialogText win = new winDialogText();
            win.Owner = this;
            win.TitleText = "Edit Cost Center";
            win.Prompt = "Cost Center Name";
            // The dialog opens with the current name.
            win.UserInput = rowData.name;
            win.MaxLength = 50;

            if (win.ShowDialog() == true)
            {
                //Save here
                string NewName = win.GetUserInput();


                //if empty, revert back, no update
                if (String.IsNullOrWhiteSpace(NewName))
                {
                    MessageBox.Show("Please enter Cost Center name.", "Warning",
                                    MessageBoxButton.OK, MessageBoxImage.Warning);

                    return;
                }


                //update new name
                using (AppDbContext db = new AppDbContext())
                {
                    // The row may be out of date, so the record is fetched again by id, and null
                    // means it no longer exists.
                    var data = db.CostCenters.Find(rowData.id);
                    if (data == null)
                    {
                        MessageBox.Show("Cost Center not found. Please try again.", "Warning",
                                        MessageBoxButton.OK, MessageBoxImage.Warning);

                        return;
                    }

                    //check duplicate entry
                    var chk = db.CostCenters.Where(a => a.Id != rowData.id && 
                                a.Name.ToLower() == NewName.ToLower()).Count();
                    // The Id filter leaves out the record being edited, so keeping the same name
                    // or changing only its case passes the check.
                    if (chk > 0)
                    {
                        MessageBox.Show("A Cost Center with same name already exist. " +
                                        "Please enter another name try again.", "Warning",
                                            MessageBoxButton.OK, MessageBoxImage.Warning);

                        return;
                    }

                    data.Name = NewName;
                    // Marking the entry Modified makes SaveChanges write it as an update.
                    db.Entry(data).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    LoadData();
                }


            }
        }


        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            var rowData = (e.OriginalSource as Hyperlink).DataContext as Item;

            using (AppDbContext db = new AppDbContext())
            {
                var data = db.CostCenters.Find(rowData.id);
                if (data == null)
                {
                    MessageBox.Show("Data can't deleted because data not in table.");
                    return;
                }

                // The record is found before the question is asked, so the confirmation only
                // appears for a row that still exists, and answering No leaves it untouched.
                MessageBoxResult iResult;
                iResult = MessageBox.Show("Are you sure you want to delete this Item?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if( iResult == MessageBoxResult.Yes)
                { 
                    db.CostCenters.Remove(data);
                    db.SaveChanges();
                    LoadData();
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {

            // First throws InvalidOperationException when no MainWindow is open, and otherwise
            // focus moves to the main window before this one closes.
            var mw = App.Current.Windows.OfType<MainWindow>().First();
            mw.Focus();

            this.Close();
        }
    }
}
