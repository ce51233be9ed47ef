/*
 * Lets a user review and edit the bank name, IFSC and account number of every active employee in
 * one grid, then writes the values back. Window_Loaded calls LoadData, which projects active
 * Employee rows into BankEmp objects kept in bankemps and shown by EmpBankGrid. btnSave_Click
 * walks that same list, checks each row and saves it through its own short-lived context. Database
 * errors are logged with a window and method prefix and shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using lorvonex.Models;
using ToastNotifications.Messages;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winEmployeeBankDetails.xaml
    /// </summary>
    public partial class winEmployeeBankDetails : Window
    {
        #region Private Members
        /// <summary>
        /// Holds the rows shown by the grid, and btnSave_Click saves whatever values these objects
        /// hold when it runs. The list is empty until LoadData succeeds, so a save before loading
        /// writes nothing.
        /// </summary>
        private List<BankEmp> bankemps = new List<BankEmp>();
        #endregion

        #region Constructor
        public winEmployeeBankDetails()
        {
            InitializeComponent();
        }
        #endregion

        #region Label Events
        /// <summary>
        /// DragMove works only while the left button is down, which is why other buttons are
        /// ignored here.
        /// </summary>
        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        #endregion

        #region Form Controls Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoadData();            
        }
        #endregion

        #region Load Data Function
        public void LoadData()
        {
            try
            {
                using (AppDbContext dbContext = new AppDbContext())
                {
                    // Only active employees are listed, so inactive employees cannot be edited
                    // here. ToList materialises the projection before the context is disposed,
                    // which lets the grid keep using the rows afterwards.
                    bankemps = dbContext.Employees.Where(a => a.IsActive == true).Select
                                (emp => new BankEmp
                                {
                                    employeeid = emp.Id,
                                    empname = emp.DisplayName,
                                    bankname = emp.BankName, 
                                    bankifsc = emp.BankIfsc,
                                    bankaccount =  emp.BankAccountNumber
                                }).ToList();

                    EmpBankGrid.ItemsSource = bankemps;
                }
            }
            catch (Exception ex)
            {
                // If the query fails, bankemps and the grid source are left as they were before
                // the call.
                Classes.Logger.LogIt("error", "winEmployeeBankDetails | LoadData | " + ex.Message);
                _ = MessageBox.Show("An error occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        #endregion

        #region Button Click Functions
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Each row is checked and then saved before the next row is looked at. A row that
            // fails a check ends the method after earlier rows have already been written, and no
            // toast is shown in that case.
            foreach (BankEmp emp in bankemps)
            {
                // Null, empty or whitespace values skip the length check and are saved as they
                // are; the same holds for the IFSC and account checks below.
                if (!string.IsNullOrWhiteSpace(emp.bankname))
                {
                    if (emp.bankname.Length > 50)
                    {
                        _ = MessageBox.Show("Bank Name should not be longer than 50 characters (" + emp.empname + ")", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                if (!string.IsNullOrWhiteSpace(emp.bankifsc))
                {
                    // Together the two bounds accept exactly 11 characters and check length only.
                    // For example, a 10-character code is rejected and any 11-character code
                    // passes.
                    if (emp.bankifsc.Length < 11 || emp.bankifsc.Length > 11 )
                    {
                        _ = MessageBox.Show("IFSC Code should be 11 digits only (" + emp.empname + ")", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                if (!string.IsNullOrWhiteSpace(emp.bankaccount))
                {
                    if (emp.bankaccount.Length > 20 )
                    {
                        _ = MessageBox.Show("Bank Account number should not be longer than 20 characters  (" + emp.empname + ")", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                // Each employee uses its own context and SaveChanges call, so an error on one row
                // is reported and the loop goes on with the next row.
                try
                {
                    using (AppDbContext dbContext = new AppDbContext())
                    {
                        // Find looks the employee up by primary key, and a row whose employee is
                        // not found is skipped without a message.
                        Employee employee = dbContext.Employees.Find(emp.employeeid);
                        if (employee != null)
                        {
                            employee.BankName = emp.bankname;
                            employee.BankAccountNumber = emp.bankaccount;
                            employee.BankIfsc = emp.bankifsc;
                            // Marking the whole entity Modified makes SaveChanges write all of its
                            // columns, not just the three bank fields.
                            dbContext.Entry(employee).State = System.Data.Entity.EntityState.Modified;
                            dbContext.SaveChanges();
                        }                        
                    }
                }
                catch (Exception ex)
                {
                    Classes.Logger.LogIt("error", "winEmployeeBankDetails | btnSave_Click (Inside For Loop) | " + ex.Message);
                    _ = MessageBox.Show("An error occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);                    
                }
            }

            // Shown once, after the loop finishes without stopping on a failed check.
            Classes.EnVar.toastNotifier.ShowSuccess("Details successfully updated");
        }
        
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Gives focus back to the first open MainWindow before this window closes.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            
            this.Close();
        }
        #endregion

        #region Other Class
        /// <summary>
        /// Flat row shape for the grid. The save loop uses employeeid to find the Employee, and the
        /// warning messages use empname to name the offending row.
        /// </summary>
        public class BankEmp
        {
            public int employeeid { get; set; }
            public string empname { get; set; }
            public string bankname { get; set; }
            public string bankaccount { get; set; }
            public string bankifsc { get; set; }

        }
        #endregion

    }

}
