/*
 * Maintains holidays per location and year: Window_Loaded fills the year and location combo boxes,
 * and LoadGrid shows the holidays of the selected location within the selected calendar year,
 * sorted by date. Adding and editing go through a winHolidayDialog whose date comes back as text
 * and is parsed here, and both refuse a second holiday on the same date at the same location. Each
 * change opens its own AppDbContext, saves, and calls LoadGrid so the grid follows the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel.DataAnnotations;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winHoliday.xaml
    /// </summary>
    public partial class winHoliday : Window
    {
        public winHoliday()
        {
            InitializeComponent();
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, so the title label drags the window only on a
            // left press.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The year list spans ten years back and nine ahead of the current UTC year: for year
            // Y the loop adds Y-10 through Y+9, twenty entries, and then selects Y.
            int yearnow = DateTime.UtcNow.Year;
            for (int i = yearnow - 10; i < (yearnow + 10); i++)
            {
                cmbyear.Items.Add(i);
            }
            cmbyear.SelectedValue = yearnow;

            using (var db = new lorvonex.Models.AppDbContext())
            {
                // Locations are projected to id and name pairs and materialised before the context
                // is disposed; the location id is later read back through SelectedValue.
                var datasource = db.Locations.Select(l => new { id = l.Id, name = l.Name }).ToList();
                cmblocation.ItemsSource = datasource;
            }

            cmblocation.Focus();
        }

        private void CmbLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadGrid();
        }

        private void CmbYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadGrid();
        }

        private void LoadGrid()
        {
            // Both a location and a year must be selected; until then the grid is left untouched.
            if (cmblocation.SelectedIndex < 0 ) return ;
            if (cmbyear.SelectedIndex < 0 ) return ;
            using (var db = new lorvonex.Models.AppDbContext())
            {
                // The year item is the int added in Window_Loaded; the range runs from midnight on
                // 1 January to midnight on 31 December of that year, both ends included in the
                // query.
                int year = Convert.ToInt16(cmbyear.SelectedItem);
                int location = Convert.ToInt32(cmblocation.SelectedValue);
                DateTime datefrom = new DateTime(year, 1, 1);
                DateTime dateto = new DateTime(year, 12, 31);
                var items = db.Holidays.Where(a => a.Date >= datefrom && a.Date <= dateto && a.LocationId == location).OrderBy(b => b.Date).Select(h => new GridItem { id = h.Id, name = h.Name, date = h.Date, datedisplay = "", edit = "Edit", delete = "Delete" }).ToList();
                // The dd/MM/yyyy text is filled in after ToList, so the format call runs on the
                // loaded objects and not inside the database query.
                items.ForEach(a => { a.datedisplay = a.date.ToString("dd/MM/yyyy"); });
                // Clearing ItemsSource first makes the grid drop the old list before the new one
                // is bound.
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = items;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // An empty location text means no location is chosen, and a new holiday needs one to
            // attach to.
            if (cmblocation.Text == "")
            {
                MessageBox.Show("Please Select Location.");
                return;
            }

            winHolidayDialog win = new winHolidayDialog { Owner = this };
            win.TitleText = "Add Holiday";
            win.name = "";
            if (win.ShowDialog() == true)
            {
                string _tempdate = win.Getdate();
                string holidayname = win.GetName();

                using (var db = new lorvonex.Models.AppDbContext())
                {
                    int locationid = Convert.ToInt32(cmblocation.SelectedValue);
                    // Convert.ToDateTime parses the dialog's text with the current culture; the
                    // result is used both for the duplicate check and as the stored date.
                    DateTime _date = Convert.ToDateTime( _tempdate);

                    // Only one holiday per date and location is allowed; a match stops the add
                    // with a message.
                    var checkduplicate = db.Holidays.Where(a => a.Date == _date && a.LocationId == locationid).FirstOrDefault();
                    if (checkduplicate != null)
                    {
                        MessageBox.Show("Holiday with same date holiday already exist, Please try with another date.");
                        return;
                    }

                    lorvonex.Models.Holiday tbl = new lorvonex.Models.Holiday();
                    tbl.Name = holidayname;
                    tbl.Date = _date;
                    tbl.LocationId = locationid;
                    db.Holidays.Add(tbl);
                    db.SaveChanges();

                    LoadGrid();
                }
            }
        }

        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            if (cmblocation.Text == "")
            {
                MessageBox.Show("Please Select Location.");
                return;
            }

            // The row's GridItem supplies the id, and its DateTime date, not the display text,
            // goes back into the dialog.
            GridItem rowdata = ((Hyperlink)e.OriginalSource).DataContext as GridItem;

            winHolidayDialog win = new winHolidayDialog { Owner = this };
            win.TitleText = "Edit Holiday";
            win.name = rowdata.name;
            win.date = rowdata.date;
            if (win.ShowDialog() == true)
            {
                string _tempdate = win.Getdate();
                string holidayname = win.GetName();

                using (var db = new lorvonex.Models.AppDbContext())
                {
                    // Neither the date text nor the name may be blank; this is checked before
                    // anything is read from the database.
                    if (string.IsNullOrWhiteSpace(_tempdate) || string.IsNullOrWhiteSpace(holidayname))
                    {
                        MessageBox.Show("Please Enter date and holiday name.");
                        return;
                    }

                    var tbl = db.Holidays.Find(rowdata.id);
                    if (tbl == null) { MessageBox.Show("Data not found."); return; }

                    int locationid = Convert.ToInt32(cmblocation.SelectedValue);
                    DateTime _date = Convert.ToDateTime(_tempdate);

                    // Excluding the holiday's own Id lets an edit keep its date, while any other
                    // holiday on the new date at the selected location blocks the change;
                    // LocationId is not reassigned below, so the holiday keeps its location.
                    var checkholiday = db.Holidays.Where(a => a.Id != tbl.Id && a.Date == _date && a.LocationId == locationid).FirstOrDefault();
                    if (checkholiday != null)
                    {
                        MessageBox.Show("Holiday with same date holiday already exist, Please try with another date.");
                        return;
                    }

                    tbl.Name = holidayname;
                    tbl.Date = _date;
                    db.Entry(tbl).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    MessageBox.Show("Holiday successfully updated.");
                    LoadGrid();
                }
            }
        }

        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            // Deletion works from the row's id alone, after a Yes on the confirmation.
            GridItem rowdata = ((Hyperlink)e.OriginalSource).DataContext as GridItem;
            MessageBoxResult messageBoxResult = MessageBox.Show("Are you sure you want to delete this Item?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (messageBoxResult == MessageBoxResult.Yes)
            {
                // delete item from data source
                using (var db = new lorvonex.Models.AppDbContext())
                {
                    var tbl = db.Holidays.Find(rowdata.id);
                    if (tbl == null) { MessageBox.Show("Data not found."); return; }
                    db.Holidays.Remove(tbl);
                    db.SaveChanges();


                    LoadGrid();
                }
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the first open MainWindow before this window closes; First
            // expects one to be open.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }

        /// <summary>
        /// Row model for the grid: date keeps the full DateTime for the edit dialog, datedisplay
        /// holds its dd/MM/yyyy text, and edit and delete hold the link text.
        /// </summary>
        public class GridItem
        {
            public int id { get; set; }
            public string name { get; set; }
            public DateTime date { get; set; }
            public string edit { get; set; }
            public string delete { get; set; }
            public string datedisplay { get; set; }
        }
    }
}
