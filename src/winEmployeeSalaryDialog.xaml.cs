/*
 * Shows one employee's salary history in a WPF window. It lists the distinct salary start dates,
 * newest first, and for a chosen date fills three grids with the active fixed, rate and time
 * components. EmployeeId must be set before the window loads. Clicking a date's link loads its
 * components. Deleting a date removes all of that employee's salary rows for it, reloads the dates
 * and sets DeletionDone. Each action opens its own short-lived database context.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using lorvonex.Models;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace lorvonex
{
    public partial class winEmployeeSalaryDialog : Window
    {
        /// <summary>
        /// Zero or negative makes LoadDates return without querying.
        /// </summary>
        public int EmployeeId { get; set; }
        /// <summary>
        /// Reset to false on each load; set true only after a delete is saved.
        /// </summary>
        public bool DeletionDone { get; set; }
        /// <summary>
        /// The lists bound to the component grids; LoadSalary replaces them and LoadDates empties
        /// them.
        /// </summary>
        List<SalaryDTO> fixedSalary = new List<SalaryDTO>();
        List<SalaryDTO> rateSalary = new List<SalaryDTO>();
        List<SalaryDTO> timeSalary = new List<SalaryDTO>();
        public winEmployeeSalaryDialog()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DeletionDone = false;
            LoadDates();
        }

        public void LoadDates()
        {
            if (EmployeeId <= 0) return;

            using (var db = new AppDbContext())
            {
                var einfo = db.Employees.Find(EmployeeId);
                if (einfo == null)
                    return;
                lblEmployeeName.Content = einfo.DisplayName;
                // Emptying the bound lists and refreshing clears the component grids, so no
                // components from a previously chosen or deleted date stay visible.
                fixedSalary.Clear();
                rateSalary.Clear();
                timeSalary.Clear();
                SalFixedGrid.Items.Refresh();
                SalrateGrid.Items.Refresh();
                SalTimeGrid.Items.Refresh();
                // Distinct compares every projected field, but date and delete are the same for
                // all rows, so rows collapse to one per start date; the text form is filled in
                // memory afterwards, as two-digit day and month with a four-digit year.
                var dates = db.Salaries.Where(a => a.EmployeeId == EmployeeId).Select(s => new DateDTO { dt = s.StartDate, date = "", delete = "Delete" }).Distinct().OrderByDescending(x => x.dt).ToList();
                dates.ForEach(a => a.date = a.dt.ToString("dd-MM-yyyy"));
                GridDate.ItemsSource = dates;
            }
        }

        private void LoadColumn_Click(object sender, RoutedEventArgs e)
        {
            // The clicked link's DataContext is the DateDTO of its row.
            var rowData = (e.OriginalSource as System.Windows.Documents.Hyperlink).DataContext as DateDTO;
            LoadSalary(rowData.dt);
        }

        public void LoadSalary(DateTime date)
        {

            // Each query left-joins the active components of one type to this employee's salary
            // rows with exactly that start date; DefaultIfEmpty keeps components without a row,
            // shown with amount 0. Fixed rows take the component id, while rate and time rows take
            // the salary's ComponentId, so they get 0 when no row exists.
            using (var db = new AppDbContext())
            {
                // Load fixed
                fixedSalary = db.Components.Where(a => a.IsActive == true && a.CompType == "F").SelectMany(sc => db.Salaries.Where(a => a.ComponentId == sc.Id && a.EmployeeId == this.EmployeeId && a.StartDate == date).DefaultIfEmpty(), (sc, s) => new SalaryDTO
                {
                    id = sc.Id,
                    name = sc.Name,
                    amount = (s != null) ? s.Amount : 0
                }).ToList();

                // Load Rate
                rateSalary = db.Components.Where(a => a.IsActive == true && a.CompType ==
                "R").SelectMany(sc => db.Salaries.Where(a => a.ComponentId == sc.Id && a.EmployeeId == this.EmployeeId && a.StartDate == date).DefaultIfEmpty(), (sc, s) => new SalaryDTO
                {
                    id = (s != null) ? s.ComponentId : 0,
                    name = sc.Name,
                    amount = (s != null) ? s.Amount : 0
                }).ToList();
                // Load time
                timeSalary = db.Components.Where(a => a.IsActive == true && a.CompType ==
                "T").SelectMany(sc => db.Salaries.Where(a => a.ComponentId == sc.Id && a.EmployeeId == this.EmployeeId && a.StartDate == date).DefaultIfEmpty(), (sc, s) => new SalaryDTO
                {
                    id = (s != null) ? s.ComponentId : 0,
                    name = sc.Name,
                    amount = (s != null) ? s.Amount : 0
                }).ToList();
            }
            // Each grid is rebound to the list the query just produced.
            SalFixedGrid.ItemsSource = "";
            SalFixedGrid.ItemsSource = fixedSalary;
            SalrateGrid.ItemsSource = "";
            SalrateGrid.ItemsSource = rateSalary;
            SalTimeGrid.ItemsSource = "";
            SalTimeGrid.ItemsSource = timeSalary;
        }
        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            var rowData = (e.OriginalSource as System.Windows.Documents.Hyperlink).DataContext as DateDTO;
            MessageBoxResult confirmation = MessageBox.Show("Are you sure you want to delete this salary record?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Only No returns early; the box offers just Yes and No.
            if (confirmation == MessageBoxResult.No)
            {
                return;
            }

            try
            {
                using (var db = new AppDbContext())
                {
                    // Deletes every component row sharing that start date for this employee, not
                    // one component.
                    db.Salaries.RemoveRange(db.Salaries.Where(a => a.EmployeeId == EmployeeId && a.StartDate == rowData.dt).ToList());
                    db.SaveChanges();
                    // Reloading empties the component grids and lists the remaining dates.
                    LoadDates();
                    // An exception in the delete or reload skips this line and is caught below
                    // with no message.
                    this.DeletionDone = true;
                }
            }
            catch (Exception)
            {
            }
        }
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region  DTO
        /// <summary>
        /// A date grid row: dt is the start date, date its text form, delete the link caption.
        /// </summary>
        public class DateDTO
        {
            public DateTime dt { get; set; }
            public string date { get; set; }
            public string delete { get; set; }
        }

        /// <summary>
        /// A component row: id, display name and amount.
        /// </summary>
        public class SalaryDTO
        {
            public int id { get; set; }
            public string name { get; set; }
            public decimal amount { get; set; }
        }
        #endregion
    }
}
