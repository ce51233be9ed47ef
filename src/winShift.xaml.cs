/*
 * Lists the work shifts stored in the database in a grid and lets the user add, edit and delete
 * them. Adding and editing go through the modal winShiftDialog. Each handler opens its own
 * short-lived AppDbContext. A successful add, edit or delete calls LoadShift again, so the grid is
 * rebuilt from the saved data. Add and edit reject a start time that is not earlier than the end
 * time, and a name that matches another shift when case is ignored. When the saved shift is marked
 * default, the other shifts lose that flag in the same SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winShift.xaml
    /// </summary>
    public partial class winShift : Window
    {
        public winShift()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the grid as soon as the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadShift();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove may only be called while the left button is down, so the check lets a
            // left-button press drag the window and leaves other buttons alone.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        /// <summary>
        /// Rebuilds the grid rows from every Shift in the database and binds a fresh list; GridItem
        /// raises no change notifications, so rebinding is how edits become visible.
        /// </summary>
        public void LoadShift()
        {
            using (AppDbContext db = new AppDbContext())
            {
                // The projection runs as a database query, so the formatted time strings start
                // empty and are filled in memory after ToList, where the call to
                // Functions.AddPrefix can run.
                var res = db.Shifts.Select(s => new GridItem
                {
                    id = s.Id,
                    name = s.Name,
                    starthh = s.StartHH,
                    startmm = s.StartMM,
                    endhh = s.EndHH,
                    endmm = s.EndMM,
                    starttime = "",
                    endtime = "",
                    isdefault = s.IsDefault,
                    edit = "Edit",
                    delete = "Delete"
                }).ToList();

                // Each time string is the hour and the minute, each passed through
                // Functions.AddPrefix with "0" and a width of 2, joined by a colon.
                res.ForEach(a => a.starttime = Functions.AddPrefix("0", a.starthh.ToString(), 2) + ":" + Functions.AddPrefix("0", a.startmm.ToString(), 2));
                res.ForEach(a => a.endtime = Functions.AddPrefix("0", a.endhh.ToString(), 2) + ":" + Functions.AddPrefix("0", a.endmm.ToString(), 2));

                this.ShiftsGrid.ItemsSource = res;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            winShiftDialog popup = new winShiftDialog();
            popup.Owner = this;
            popup.TitleText = "Add Shift";
            // ShiftId 0 marks a shift that is not yet saved; the dialog opens pre-filled with 9:00
            // to 18:00.
            popup.ShiftId = 0;
            popup.ShiftName = "";
            popup.StartHH = 9;
            popup.StartMM = 0;
            popup.EndHH = 18;
            popup.EndMM = 0;

            if (popup.ShowDialog() == true)
            {
                string ShiftName = popup.GetShiftName();
                short starthh = popup.GetStartHH();
                short startmm = popup.GetStartMM();
                short endhh = popup.GetEndHH();
                short endmm = popup.GetEndMM();
                bool defaultshift = popup.GetDefault();

                // Hours are compared first, and minutes only when the hours match. For example,
                // 09:30 to 09:30 is rejected, 09:30 to 10:00 is accepted, and an overnight shift
                // such as 22:00 to 06:00 is rejected. On rejection the entered values are
                // discarded.
                if (starthh > endhh)
                {
                    MessageBox.Show("Shift start time should be earlier than Shift end time", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (starthh == endhh && startmm >= endmm)
                {
                    MessageBox.Show("Shift start time should be earlier than Shift end time", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                using (AppDbContext db = new AppDbContext())
                {
                    // Both sides are lowered before comparing, so "Night" and "night" count as the
                    // same name.
                    int nameCount = db.Shifts.Where(a => a.Name.ToLower() == ShiftName.ToLower()).Count();
                    if (nameCount > 0)
                    {
                        MessageBox.Show("A Shift with this name already exist. Please try another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    Models.Shift shift = new Models.Shift();
                    shift.Name = ShiftName;
                    shift.StartHH = starthh;
                    shift.StartMM = startmm;
                    shift.EndHH = endhh;
                    shift.EndMM = endmm;
                    shift.IsDefault = defaultshift;
                    db.Shifts.Add(shift);

                    // Shifts loaded here are tracked by this context, so changing IsDefault and
                    // marking them Modified queues an update for each. The query reads the
                    // database, so it returns the existing rows and not the shift just added,
                    // which keeps its default flag.
                    if (defaultshift)
                    {
                        foreach(Models.Shift sh in db.Shifts.ToList())
                        {
                            sh.IsDefault = false;
                            db.Entry(sh).State = System.Data.Entity.EntityState.Modified;
                        }
                    }

                    // One SaveChanges writes the new shift and any cleared default flags together.
                    db.SaveChanges();
                    LoadShift();
                }

            }
        }

        /// <summary>
        /// The clicked Hyperlink's DataContext is the GridItem of its row, which supplies the id
        /// and the current values to pre-fill.
        /// </summary>
        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            var hyperlink = e.OriginalSource as Hyperlink;
            GridItem rowData = hyperlink.DataContext as GridItem;

            winShiftDialog popup = new winShiftDialog();
            popup.Owner = this;
            popup.TitleText = "Edit Shift";
            popup.ShiftId = rowData.id;
            popup.ShiftName = rowData.name;
            popup.StartHH = rowData.starthh;
            popup.StartMM = rowData.startmm;
            popup.EndHH = rowData.endhh;
            popup.EndMM = rowData.endmm;
            popup.IsDefault = rowData.isdefault;
            
            if (popup.ShowDialog() == true)
            {
                string ShiftName = popup.GetShiftName();
                short starthh = popup.GetStartHH();
                short startmm = popup.GetStartMM();
                short endhh = popup.GetEndHH();
                short endmm = popup.GetEndMM();
                bool defaultshift = popup.GetDefault();

                if (starthh > endhh)
                {
                    MessageBox.Show("Shift start time should be earlier than Shift end time", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (starthh == endhh && startmm >= endmm)
                {
                    MessageBox.Show("Shift start time should be earlier than Shift end time", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                using (AppDbContext db = new AppDbContext())
                {
                    // The edited shift's own id is excluded, so keeping its name or changing only
                    // its case is not reported as a duplicate.
                    int nameCount = db.Shifts.Where(a => a.Id != rowData.id && a.Name.ToLower() == ShiftName.ToLower()).Count();
                    if (nameCount > 0)
                    {
                        MessageBox.Show("A Shift with this name already exist. Please try another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // The shift is read again by id, because the row shown in the grid may have
                    // been deleted since the grid was loaded.
                    Models.Shift shift = db.Shifts.Find(rowData.id);
                    if (shift == null)
                    {
                        MessageBox.Show("Shift not found. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    shift.Name = ShiftName;
                    shift.StartHH = starthh;
                    shift.StartMM = startmm;
                    shift.EndHH = endhh;
                    shift.EndMM = endmm;
                    shift.IsDefault = defaultshift;
                    db.Entry(shift).State = System.Data.Entity.EntityState.Modified;
                    
                    if (defaultshift)
                    {
                        // The edited shift is excluded here so the default flag just set on it is
                        // not cleared again.
                        foreach (Models.Shift sh in db.Shifts.Where(a => a.Id != rowData.id).ToList())
                        {
                            sh.IsDefault = false;
                            db.Entry(sh).State = System.Data.Entity.EntityState.Modified;
                        }
                    }


                    db.SaveChanges();
                    LoadShift();
                }
            }
        }

        /// <summary>
        /// Deletes the clicked shift after three steps: it must still exist, no WorkProfile may
        /// reference it, and the user must confirm. The checks run before the prompt, so the user
        /// is never asked to confirm a delete that would be refused.
        /// </summary>
        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            var hyperlink = e.OriginalSource as Hyperlink;
            GridItem rowData = hyperlink.DataContext as GridItem;

            using (AppDbContext db = new AppDbContext())
            {
                Models.Shift shift = db.Shifts.Find(rowData.id);
                if (shift == null)
                {
                    MessageBox.Show("Shift not found. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Any WorkProfile whose ShiftId equals this shift's id blocks the delete.
                int usageCount = db.WorkProfiles.Where(a => a.ShiftId == rowData.id).Count();
                if (usageCount > 0)
                {
                    MessageBox.Show("This Shift is in use and cannot be deleted. Remove this Shift from employee work profiles and try again.", "Warning!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


                MessageBoxResult confirm = MessageBox.Show("Are you sure you want to delete this work shift?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (confirm == MessageBoxResult.Yes)
                {
                    db.Shifts.Remove(shift);
                    db.SaveChanges();
                    LoadShift();
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Focus is handed back to the first open MainWindow before closing; First throws if
            // none is open.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }

        /// <summary>
        /// One grid row. It holds the raw hour and minute values for pre-filling the dialog and the
        /// formatted HH:MM strings for display.
        /// </summary>
        public class GridItem
        {
            public int id { get; set; }
            public string name { get; set; }
            public Int16 starthh { get; set; }
            public Int16 startmm { get; set; }
            public String starttime { get; set; }
            public String endtime { get; set; }
            public Int16 endhh { get; set; }
            public Int16 endmm { get; set; }
            public bool isdefault { get; set; }
            /// <summary>
            /// edit and delete hold the fixed link text "Edit" and "Delete" that LoadShift sets on
            /// every row.
            /// </summary>
            public string edit { get; set; }
            public string delete { get; set; }
        }
    }
}
