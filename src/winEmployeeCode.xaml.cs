/*
 * Edits the employee code format stored in the first AppConfig row: prefix, suffix and number
 * length. A sample code is shown as the fields change, and Save rewrites the code of every
 * employee. Saving writes the config in one context, then regenerates codes in a second context
 * with one SaveChanges per employee.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ToastNotifications.Messages;

using lorvonex.Models;
using lorvonex.Classes;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winEmployeeCode.xaml
    /// </summary>
    public partial class winEmployeeCode : Window
	{
        public winEmployeeCode()
		{
			this.InitializeComponent();
		}
                
        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// The Save button is disabled last, after the text boxes are filled, so text-change
        /// handling raised by that filling cannot leave it enabled.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (AppDbContext db = new AppDbContext())
                {
                    //get employee code configuration
                    var conf = db.AppConfigs.Select(ac => new configapp
                        {
                            prefix = ac.EmployeeCodePrefix,
                            suffix = ac.EmployeeCodeSuffix, 
                            num = ac.EmployeeCodeLength == null ? 0 : (int)ac.EmployeeCodeLength
                        }).FirstOrDefault();
                    // A null EmployeeCodeLength is mapped to 0 above. When no AppConfig row
                    // exists, conf is null, the exception is swallowed by the empty catch, and the
                    // boxes stay empty. A row with a null prefix only sets the length to 1.
                    if (conf.prefix != null)
                    {
                        //populate textboxes
                        txtPrefix.Text = conf.prefix;
                        txtSuffix.Text = conf.suffix;
                        numLength.Text = conf.num.ToString();
                    }
                    else
                    {
                        //set default number length
                        numLength.Text = "1";
                    }
                }
            }
            catch (System.Exception)
            {
            }
            //disable save button on load
            btnSave.IsEnabled = false;
            txtPrefix.Focus();
        }

        /// <summary>
        /// Any text that parses as a short passes, so the range accepted is -32768 to 32767. The
        /// sample always uses the number 1, formatted by Functions.AddPrefix with the parsed
        /// length.
        /// </summary>
        private void GenerateSample(object sender, TextChangedEventArgs e)
        {
            //format the sample employee code displayed based on user options

            short num;
            //validate number length
            if (!short.TryParse(numLength.Text, out num))
            {
                // An invalid length returns before the button line, so Save keeps whatever state
                // it had.
                lblSample.Content = "Invalid number length";
                return;
            }

            //generate and display sample in yellow text on top of textboxes
            lblSample.Content = "Sample: " + txtPrefix.Text + Functions.AddPrefix("0", "1", num) + txtSuffix.Text;
            
            //enable the save btn
            btnSave.IsEnabled = true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                short num;
                //validate number length
                if (!short.TryParse(numLength.Text, out num))
                {
                    // The length is parsed again because Save may already be enabled from an
                    // earlier valid edit.
                    MessageBox.Show("Please enter a number (1-9) in number length", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    numLength.Focus();
                    return;
                }

                //confirm user wants to generate new employee code
                MessageBoxResult mbResult = MessageBox.Show("This will update employee code of all employees." +
                                            "\nIt may take a while to finish. \n\nAre you sure you want to continue?", "Confirm Action", 
                                            MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (mbResult == MessageBoxResult.No) return;

                using (AppDbContext db = new AppDbContext())
                {
                    //get employee code configs
                    AppConfig cfg = db.AppConfigs.FirstOrDefault();
                    // With no config row, nothing is written here, yet the employee codes below
                    // are still regenerated from the entered values.
                    if (cfg != null)
                    {
                        cfg.EmployeeCodePrefix = txtPrefix.Text;
                        cfg.EmployeeCodeSuffix = txtSuffix.Text;
                        cfg.EmployeeCodeLength = num;

                        db.Entry(cfg).State = System.Data.Entity.EntityState.Modified;
                    }
                    db.SaveChanges();
                }

                // A second context rewrites the codes. Each employee is saved on its own, so a
                // failure partway leaves the earlier employees updated and reports the error
                // through the catch.
                using (AppDbContext db = new AppDbContext())
                {
                    //update employee code field
                    foreach(Employee emp in db.Employees)
                    {
                        // The code is built from the employee id and the same prefix, suffix and
                        // length just stored in the config.
                        emp.EmployeeCode = DbFunctions.GetEmployeeCode(emp.Id, txtPrefix.Text, txtSuffix.Text, num);
                        //save
                        db.Entry(emp).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                    }

                    //disable save button
                    btnSave.IsEnabled = false;

                    //notify user
                    EnVar.toastNotifier.ShowInformation("Employee codes updated successfully");
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Employee codes could not be updated.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // focus on main window then close
            Application.Current.Windows.OfType<MainWindow>().FirstOrDefault().Focus();
            this.Close();
        }


        /// <summary>
        /// This is the projection target for the AppConfig row read on load; num holds 0 when no
        /// length is stored.
        /// </summary>
        public class configapp
        {
            //configuration model
            public string prefix;
            public string suffix;
            public int num;
        }

	}
}
