/*
 * Lets the user pick one employee from a grid. LoadEmp reads every employee, with location,
 * department and designation names, into an in-memory list. ApplyFilters narrows that list by the
 * 'active only' checkbox and a name search whenever either changes. Clicking a row's Select link
 * stores that row's id and name in EmployeeId and EmployeeName and closes with a true result.
 * Cancel, or a link without an employee row, closes with false, and the title label lets the
 * window be dragged.
 */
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
    public partial class winEmployeeSearchDialog : Window
    {
        /// <summary>
        /// Full list, loaded once by LoadEmp. Filtering starts from it each time, so clearing the
        /// search restores every row without a new query.
        /// </summary>
        List<EmployeeDTO> employees = new List<EmployeeDTO>();

        // Form Variables
        string searchFilter = ""; // Custom Filter

        public winEmployeeSearchDialog()
        {
            InitializeComponent();
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
             
        #region [Form]
        public int EmployeeId { get; set; }
        public string EmployeeName { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            // Default Load
            chkActive.IsChecked = true;

            // Load Employee
            LoadEmp();

            txtInput.Focus();

        }

        private void ChkActive_Click(object sender, RoutedEventArgs e)
        {
            ApplyFilters();
        }

        private void SelectColumn_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = ((Hyperlink)e.OriginalSource);

            // The clicked link's DataContext is the grid row's item, so the row's employee is read
            // from it.
            EmployeeDTO employee = link.DataContext as EmployeeDTO;

            if (employee == null)
            {
                DialogResult = false;
                return;
            }

            EmployeeId = employee.id;
            EmployeeName = employee.empname;

            DialogResult = true;

        }

        public class EmployeeDTO
        {
            public int id { get; set; }
            public string empcode { get; set; }
            public string empname { get; set; }
            public bool isactive { get; set; }
            public string location { get; set; }
            public string department { get; set; }
            public string designation { get; set; }
            /// <summary>
            /// Keeps the raw joining date, while doj holds the same date as dd/MM/yyyy text for
            /// display.
            /// </summary>
            public DateTime _doj { get; set; }
            public string doj { get; set; }

            /// <summary>
            /// Holds the same text, 'Select', on every row.
            /// </summary>
            public string sel { get; set; }
        }

        private void txtInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            searchFilter = txtInput.Text;

            ApplyFilters();
        }

        private void LoadEmp()
        {
            using (AppDbContext db = new AppDbContext())
            {
                // Id-to-name lookups turn each profile's ids into names without a query per
                // employee. An id not found gives an empty string.
                var locations = db.Locations.ToDictionary(a => a.Id, a => a.Name);
                var departments = db.Departments.ToDictionary(a => a.Id, a => a.Name);
                var designations = db.Designations.ToDictionary(a => a.Id, a => a.Name);
                // the profile in force: the active one, else the latest
                var profiles = db.WorkProfiles.OrderByDescending(a => a.IsActive).ThenByDescending(a => a.StartDate).ToList()
                    .GroupBy(a => a.EmployeeId).ToDictionary(g => g.Key, g => g.First());

                // Employees are read first and mapped in memory, because the projection uses the
                // dictionaries above, and rows come sorted by display name. If one employee has
                // two inactive profiles, the one that started later is used, and an active profile
                // wins over both. An employee with no profile gets empty location, department and
                // designation.
                employees = db.Employees.OrderBy(a => a.DisplayName).ToList().Select(e =>
                {
                    profiles.TryGetValue(e.Id, out WorkProfile wp);
                    return new EmployeeDTO
                    {
                        id = e.Id,
                        empcode = e.EmployeeCode,
                        empname = e.DisplayName,
                        isactive = e.IsActive,
                        location = wp != null && locations.TryGetValue(wp.LocationId, out string l) ? l : "",
                        department = wp != null && departments.TryGetValue(wp.DepartmentId, out string d) ? d : "",
                        designation = wp != null && designations.TryGetValue(wp.DesignationId, out string g) ? g : "",
                        _doj = e.DateOfJoining,
                        doj = e.DateOfJoining.ToString("dd/MM/yyyy"),
                        sel = "Select"
                    };
                }).ToList();
            }

            ApplyFilters();
        }

        private void ApplyFilters()
        {
            // With no search text and the active box unchecked, the whole list is shown as is.
            // Window_Loaded checks the box before LoadEmp, so the first grid shows only active
            // employees.
            if (String.IsNullOrWhiteSpace(searchFilter) && chkActive.IsChecked == false)
            {
                dataGrid.ItemsSource = employees;
                return;
            }

            // Both conditions must hold. The active test applies only when the box is checked, and
            // the name test is a substring match that ignores case, so 'ab' matches 'Abc' and
            // 'cab'.
            var filteredEmployees = employees.Where(a =>
            (chkActive.IsChecked == true ? a.isactive == true : true) &&
            (!String.IsNullOrWhiteSpace(searchFilter) ? a.empname.ToLower().Contains(searchFilter.ToLower()) : true)
            ).ToList();

            dataGrid.ItemsSource = filteredEmployees;

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion
        

    }
}
