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
            public DateTime _doj { get; set; }
            public string doj { get; set; }

            public string sel { get; set; }
        }

        private void txtInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            searchFilter = txtInput.Text;

            ApplyFilters();
        }

        private void ApplyFilters()
        {
            if (String.IsNullOrWhiteSpace(searchFilter) && chkActive.IsChecked == false)
            {
                dataGrid.ItemsSource = employees;
                return;
            }

            var empx = employees.Where(a =>
            (chkActive.IsChecked == true ? a.isactive == true : true) &&
            (!String.IsNullOrWhiteSpace(searchFilter) ? a.empname.ToLower().Contains(searchFilter.ToLower()) : true)
            ).ToList();

            dataGrid.ItemsSource = empx;

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion
        

    }
}
