/*
 * Shows one employee's work profile history in a grid and lets the user delete rows from it. The
 * caller sets EmployeeId before the window loads. Loaddata then reads that employee's profiles
 * from the database and turns each lookup id into a display name. The rows are bound to
 * GridProfiles, newest start date first. A delete removes the row from the database, sets
 * DeletionDone and reloads the grid. Each database step opens and disposes its own AppDbContext.
 */
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winEmployeeWorkProfileDialog.xaml
    /// </summary>
    public partial class winEmployeeWorkProfileDialog : Window
    {
        public winEmployeeWorkProfileDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be set before the window loads; at zero or below, Loaddata returns at once and the
        /// grid stays empty.
        /// </summary>
        public int EmployeeId { get; set; }
        /// <summary>
        /// Starts false on load and becomes true after any confirmed deletion, so the caller can
        /// read it once the dialog closes.
        /// </summary>
        public bool DeletionDone { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Loaddata();
            DeletionDone = false;
        }

        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            // The clicked Hyperlink's DataContext is taken as the row object; anything that is not
            // a WProfile gives null and the click is ignored.
            WProfile record = ((Hyperlink)e.OriginalSource).DataContext as WProfile;
            if (record == null) return;

            MessageBoxResult res = MessageBox.Show("Are you sure you want to delete this record?",
                                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == MessageBoxResult.No) return;

            using (var db = new AppDbContext())
            {
                // The row is only a display projection, so the entity is fetched again by id in
                // this new context before it is removed.
                db.WorkProfiles.Remove(db.WorkProfiles.Find(record.id));
                db.SaveChanges();
            }
            DeletionDone = true;
            Loaddata();
        }

        public void Loaddata()
        {
            // Both early returns leave the employee label and grid as they were.
            if (EmployeeId <= 0) return;

            using (var db = new AppDbContext())
            {
                var einfo = db.Employees.Find(EmployeeId);
                if (einfo == null)
                    return;
                lblEmployeeName.Content = einfo.DisplayName;

                // Each lookup table is loaded whole into a dictionary keyed by id, so names are
                // resolved in memory.
                var locations = db.Locations.ToDictionary(a => a.Id, a => a.Name);
                var costcenters = db.CostCenters.ToDictionary(a => a.Id, a => a.Name);
                var departments = db.Departments.ToDictionary(a => a.Id, a => a.Name);
                var designations = db.Designations.ToDictionary(a => a.Id, a => a.Name);
                var shifts = db.Shifts.ToDictionary(a => a.Id, a => a.Name);

                // The first ToList runs the query, so the Select with TryGetValue and date
                // formatting runs in memory. Missing lookup ids become empty strings. For example,
                // a StartDate of 5 March 2024 gives date "05-03-2024", while _date keeps the
                // DateTime.
                List<WProfile> profiles = db.WorkProfiles.Where(a => a.EmployeeId == EmployeeId).OrderByDescending(a => a.StartDate).ToList()
                    .Select(w => new WProfile
                    {
                        id = w.Id,
                        _date = w.StartDate,
                        date = w.StartDate.ToString("dd-MM-yyyy"),
                        location = locations.TryGetValue(w.LocationId, out string l) ? l : "",
                        costcenter = costcenters.TryGetValue(w.CostCenterId, out string c) ? c : "",
                        department = departments.TryGetValue(w.DepartmentId, out string d) ? d : "",
                        designation = designations.TryGetValue(w.DesignationId, out string g) ? g : "",
                        shift = shifts.TryGetValue(w.ShiftId, out string s) ? s : "",
                        delete = "Delete"
                    }).ToList();
                GridProfiles.ItemsSource = profiles;
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Flat display row for the grid: one per work profile, with names in place of lookup ids.
        /// </summary>
        public class WProfile
        {
            public int id { get; set; }
            public DateTime _date { get; set; }
            public String date { get; set; }
            public String location { get; set; }
            public String costcenter { get; set; }
            public String department { get; set; }
            public String designation { get; set; }
            public String shift { get; set; }
            /// <summary>
            /// Loaddata always sets this to the literal text "Delete".
            /// </summary>
            public String delete { get; set; }
        }
    }
}
