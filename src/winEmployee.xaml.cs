/*
 * Drives a WPF window that adds, shows, edits, activates, deactivates and deletes one employee,
 * together with its relatives, dated work profiles and dated salary component amounts. Every
 * database read or write opens its own short-lived AppDbContext. Window_Loaded fills the three
 * salary component lists and the five lookup combo boxes before it calls LoadData and
 * LoadRelatives, because LoadProfiles picks among those combo items and LoadSalary writes amounts
 * into those lists. EmployeeId is the shared state that switches each handler between add mode (0)
 * and edit mode, and EnableDisableControls is re-run after EmployeeId or RecordActive changes.
 * StartDateProfile and StartDateSalary hold the effective dates of the profile and salary set on
 * screen, and btnSave_Click writes the combo selections and grid amounts under those dates.
 */
using ImageProcessor;
using ImageProcessor.Imaging.Formats;
using Microsoft.Win32;
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winEmployee.xaml
    /// </summary>
    public partial class winEmployee : Window
    {
        /// <summary>
        /// Zero means a new, unsaved employee. A caller can set a positive id before the window
        /// loads to open an existing record. Saving a new employee, deleting one, and the
        /// previous/next buttons change it afterwards.
        /// </summary>
        public int EmployeeId = 0;
        /// <summary>
        /// Copy of the loaded employee's IsActive flag. EnableDisableControls uses it to choose
        /// among Activate, Deactivate and Delete without reading the database. It stays true for a
        /// new record.
        /// </summary>
        private bool RecordActive = true;

        /// <summary>
        /// Effective dates of the work profile and salary set currently on screen. In edit mode
        /// btnSave_Click uses them as the key: it updates or adds the profile with StartDateProfile
        /// and replaces the salary rows dated StartDateSalary.
        /// </summary>
        private DateTime StartDateProfile = DateTime.Now;
        private DateTime StartDateSalary = DateTime.Now;

        /// <summary>
        /// Each list holds one SalaryDTO per active component of one CompType (F, R or T), in
        /// SortId order. The grids are bound to these same objects, so btnSave_Click reads the
        /// edited amounts from here and stores only those above zero.
        /// </summary>
        public List<SalaryDTO> fixedSalary = new List<SalaryDTO>();
        public List<SalaryDTO> rateSalary = new List<SalaryDTO>();
        public List<SalaryDTO> timeSalary = new List<SalaryDTO>();
        public winEmployee()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DragMove is only called for the left button because it throws unless the left mouse
        /// button is pressed.
        /// </summary>
        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Fills the lookups and component lists first, then loads an existing employee or sets
        /// add-mode defaults, and finally sets control states.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (AppDbContext _context = new AppDbContext())
            {
                // The three queries differ only in CompType. Amounts start at 0; for an existing
                // employee LoadSalary fills them, and for a new one the user types them.
                fixedSalary = _context.Components.Where(a => a.CompType == "F" && a.IsActive == true).OrderBy(a => a.SortId).Select(sc => new SalaryDTO
                {
                    id = sc.Id,
                    name = sc.Name,
                    amount = 0
                }).ToList();
                rateSalary = _context.Components.Where(a => a.CompType == "R" && a.IsActive == true).OrderBy(a => a.SortId).Select(sc => new SalaryDTO
                {
                    id = sc.Id,
                    name = sc.Name,
                    amount = 0
                }).ToList();
                timeSalary = _context.Components.Where(a => a.CompType == "T" && a.IsActive == true).OrderBy(a => a.SortId).Select(sc => new SalaryDTO
                {
                    id = sc.Id,
                    name = sc.Name,
                    amount = 0
                }).ToList();
                // Initial binding. Later code sets ItemsSource to null and then back to the list,
                // because neither List nor SalaryDTO raises change notifications when amounts
                // change in place.
                SalGridFixed.ItemsSource = fixedSalary;
                SalGridRate.ItemsSource = rateSalary;
                SalGridTime.ItemsSource = timeSalary;

                // Combo items are IdNameDTO objects added in table order. btnSave_Click casts each
                // combo's SelectedValue to int to get the lookup id for the WorkProfile row.
                foreach (Location l in _context.Locations)
                {
                    cmbLocation.Items.Add(new IdNameDTO { id = l.Id, name = l.Name });
                }
                foreach (CostCenter l in _context.CostCenters)
                {
                    cmbCostCenter.Items.Add(new IdNameDTO { id = l.Id, name = l.Name });
                }
                foreach (Department l in _context.Departments)
                {
                    cmbDepartment.Items.Add(new IdNameDTO { id = l.Id, name = l.Name });
                }
                foreach (Designation l in _context.Designations)
                {
                    cmbDesignation.Items.Add(new IdNameDTO { id = l.Id, name = l.Name });
                }
                foreach (Shift l in _context.Shifts)
                {
                    cmbShift.Items.Add(new IdNameDTO { id = l.Id, name = l.Name });
                }
            }

            // An existing employee is loaded only after the combos and lists above are filled,
            // because LoadProfiles selects among those items and LoadSalary writes into those
            // lists.
            if (EmployeeId > 0)
            {
                LoadData();
                LoadRelatives();
            }
            else
            {
                // For a new employee, the first item of each non-empty lookup is preselected so
                // save validation passes without explicit picks. An empty lookup stays at -1, and
                // btnSave_Click then refuses to save.
                if (cmbLocation.Items.Count > 0) cmbLocation.SelectedIndex = 0;
                if (cmbCostCenter.Items.Count > 0) cmbCostCenter.SelectedIndex = 0;
                if (cmbDepartment.Items.Count > 0) cmbDepartment.SelectedIndex = 0;
                if (cmbDesignation.Items.Count > 0) cmbDesignation.SelectedIndex = 0;
                if (cmbShift.Items.Count > 0) cmbShift.SelectedIndex = 0;
            }
            // Runs last. In edit mode it sets the status buttons from RecordActive, which LoadData
            // has just set. In add mode it puts today into the joining, confirmation and effective
            // dates and focuses the first name.
            EnableDisableControls();

        }

        /// <summary>
        /// Copies one Employee row into the form, loads the photo, then shows the latest profile
        /// and salary set. It returns without touching the form when EmployeeId is not positive or
        /// the row no longer exists, and only a missing row shows a warning.
        /// </summary>
        public void LoadData()
        {
            if (EmployeeId <= 0) return;

            using (AppDbContext _context = new AppDbContext())
            {
                var emp = _context.Employees.Where(a => a.Id == EmployeeId).FirstOrDefault();
                if (emp == null)
                {
                    MessageBox.Show("Employee not found. Please close and re-open this window.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Captured here because callers run EnableDisableControls after this method, and
                // that method decides the status buttons from this flag.
                RecordActive = emp.IsActive;

                txtEmpCode.Content = emp.EmployeeCode;
                // The exit date is display-only and shows blank when null.
                dtDOE.Content = emp.DateOfExit == null ? "" : emp.DateOfExit.Value.ToString("dd/MM/yyyy");
                // The pickers get the DateTime's default string form through Text and parse it
                // back into SelectedDate. LoadProfiles and LoadSalary below read
                // dtDOJ.SelectedDate as their fallback date.
                dtDOJ.Text = emp.DateOfJoining.ToString();
                dtDOC.Text = emp.DateOfConfirmation.ToString();
                txtFirstName.Text = emp.FirstName;
                txtMiddleName.Text = emp.MiddleName;
                txtLastName.Text = emp.LastName;
                // Any gender value other than M or F, including null, shows as the third option,
                // and btnSave_Click writes that option back as T.
                if (emp.Gender == "M") rdMale.IsChecked = true;
                else if (emp.Gender == "F") rdFemale.IsChecked = true;
                else rdTransgender.IsChecked = true;

                dtDOB.Text = emp.DateOfBirth.ToString();
                txtPhoneOffice.Text = emp.PhoneOffice;
                // A stored mobile of 0 shows as "0", which btnSave_Click treats the same as blank
                // and stores as 0 again.
                txtPhoneMobile.Text = emp.PhoneMobile.ToString();
                txtPhoneEmergency.Text = emp.EmergencyContact;
                txtPhoneHome.Text = emp.PhoneHome;

                txtPerLine1.Text = emp.PermanentAddressLine1;
                txtPerLine2.Text = emp.PermanentAddressLine2;
                txtPerCity.Text = emp.PermanentCity;
                txtPerState.Text = emp.PermanentState;
                txtPerCountry.Text = emp.PermanentCountry;
                txtPerPinCode.Text = emp.PermanentPin;
                txtPreLine1.Text = emp.PresentAddressLine1;
                txtPreLine2.Text = emp.PresentAddressLine2;
                txtPreCity.Text = emp.PresentCity;
                txtPreState.Text = emp.PresentState;
                txtPreCountry.Text = emp.PresentCountry;
                txtPrePinCode.Text = emp.PresentPin;
                txtPassport.Text = emp.PassportNumber;
                txtDL.Text = emp.DlNumber;
                cmbBloodGroup.Text = emp.BloodGroup;
                txtOfficeEmail.Text = emp.OfficeEmail;
                txtPersonalEmail.Text = emp.PersonalEmail;
                numNotice.Text = emp.NoticePeriodDays.ToString();
                txtComments.Text = emp.Comments;

                txtBankName.Text = emp.BankName;
                txtBankIfsc.Text = emp.BankIfsc;
                txtBankAccount.Text = emp.BankAccountNumber;
                txtPan.Text = emp.Pan;
                txtUan.Text = emp.Uan;
                txtEsiNo.Text = emp.EsiNo;

                // The marriage date is loaded even for a single employee, but its picker is
                // disabled. btnSave_Click writes the date only while married is checked.
                dtDOM.SelectedDate = emp.DateOfMarriage;
                if (emp.IsMarried)
                {
                    rdMarried.IsChecked = true;
                    dtDOM.IsEnabled = true;
                }
                else
                {
                    rdSingle.IsChecked = true;
                    dtDOM.IsEnabled = false;
                }

                // These button states are set again by EnableDisableControls from RecordActive
                // once the caller runs it.
                if (emp.IsActive)
                {
                    btnDeactivate.IsEnabled = true;
                    btnDelete.IsEnabled = false;
                }
                else
                {
                    btnDeactivate.IsEnabled = false;
                    btnDelete.IsEnabled = true;
                }

                // Photos live at AppDataPath/Employees/<EmployeeId>/img.jpg. Both folder levels
                // are created if missing, even when no photo exists yet.
                string dir = Path.Combine(EnVar.AppDataPath, "Employees");
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                dir = Path.Combine(dir, EmployeeId.ToString());
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                string photoFile = Path.Combine(dir, "img.jpg");
                if (File.Exists(photoFile))
                {
                    // OnLoad caching reads the whole file during EndInit and releases it, so the
                    // photo upload can overwrite img.jpg while it is displayed.
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(photoFile, UriKind.Absolute);
                    bi.EndInit();
                    imgEmployee.Source = bi;
                }
                else
                    imgEmployee.Source = null;

                // LoadProfiles and LoadSalary each open their own context. They must run after
                // dtDOJ is set above, because each falls back to that date when the employee has
                // no rows.
                LoadProfiles();
                LoadSalary();
            }
        }

        /// <summary>
        /// Rebinds the relatives grid for the current EmployeeId. The edit and delete properties
        /// carry the hyperlink captions, and the hyperlink handlers read the row back through its
        /// DataContext.
        /// </summary>
        private void LoadRelatives()
        {
            using (AppDbContext _context = new AppDbContext())
            {
                // dob is left empty in the query and formatted afterwards in memory, because
                // Entity Framework cannot translate a formatted ToString into SQL.
                List<RelativeDTO> relatives = _context.Relatives.Where(a => a.EmployeeId == EmployeeId)
                    .Select(r => new RelativeDTO
                    {
                        id = r.Id,
                        name = r.Name,
                        relation = r.Relationship,
                        _dob = r.DateOfBirth,
                        dob = "",
                        dependent = r.IsDependent,
                        edit = "Edit",
                        delete = "Delete"
                    }).ToList();
                // Example: a stored birth date of 5 March 1990 becomes "05/03/1990", and a null
                // date becomes an empty string.
                relatives.ForEach(a => a.dob = a._dob == null ? "" : a._dob.Value.ToString("dd/MM/yyyy"));
                gridRelatives.ItemsSource = relatives;
            }
        }

        /// <summary>
        /// Shows the work profile with the latest StartDate and selects its lookup values. With no
        /// profile it only sets the profile date from the joining date, or today when that picker
        /// is empty, and leaves the combos as they are.
        /// </summary>
        private void LoadProfiles()
        {
            using (AppDbContext _context = new AppDbContext())
            {
                // load the latest profile
                var pf = _context.WorkProfiles.Where(a => a.EmployeeId == EmployeeId).OrderByDescending(a => a.StartDate).FirstOrDefault();

                if (pf == null)
                {
                    StartDateProfile = dtDOJ.SelectedDate == null ? DateTime.Today : dtDOJ.SelectedDate.Value;
                    lblDateProfile.Content = StartDateProfile.ToString("dd/MM/yyyy");
                    return;
                }

                StartDateProfile = pf.StartDate;
                lblDateProfile.Content = StartDateProfile.ToString("dd/MM/yyyy");

                // Each loop scans for the profile's id and sets SelectedValue only on a match. An
                // id that is not among the loaded lookups leaves the previous selection in place
                // instead of clearing it.
                foreach (var i in cmbLocation.Items)
                {
                    IdNameDTO item = (IdNameDTO)i;
                    if (item.id == pf.LocationId)
                    {
                        cmbLocation.SelectedValue = item.id;
                        break;
                    }
                }
                foreach (var i in cmbCostCenter.Items)
                {
                    IdNameDTO item = (IdNameDTO)i;
                    if (item.id == pf.CostCenterId)
                    {
                        cmbCostCenter.SelectedValue = item.id;
                        break;
                    }
                }
                foreach (var i in cmbDepartment.Items)
                {
                    IdNameDTO item = (IdNameDTO)i;
                    if (item.id == pf.DepartmentId)
                    {
                        cmbDepartment.SelectedValue = item.id;
                        break;
                    }
                }
                foreach (var i in cmbDesignation.Items)
                {
                    IdNameDTO item = (IdNameDTO)i;
                    if (item.id == pf.DesignationId)
                    {
                        cmbDesignation.SelectedValue = item.id;
                        break;
                    }
                }
                foreach (var i in cmbShift.Items)
                {
                    IdNameDTO item = (IdNameDTO)i;
                    if (item.id == pf.ShiftId)
                    {
                        cmbShift.SelectedValue = item.id;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the amounts of the salary set with the latest StartDate. Every amount is first
        /// reset to 0, so components missing from that set, or all components when no set exists,
        /// show zero.
        /// </summary>
        private void LoadSalary()
        {
            using (AppDbContext _context = new AppDbContext())
            {
                // load the latest salary record
                var salaryRecord = _context.Salaries.Where(a => a.EmployeeId == EmployeeId).OrderByDescending(a => a.StartDate).FirstOrDefault();
                fixedSalary.ForEach(a => a.amount = 0);
                rateSalary.ForEach(a => a.amount = 0);
                timeSalary.ForEach(a => a.amount = 0);

                // With no salary rows, the effective date falls back to the joining date, or today
                // when that picker is empty, and the grids show all zeros.
                if (salaryRecord == null)
                {
                    StartDateSalary = dtDOJ.SelectedDate == null ? DateTime.Today : dtDOJ.SelectedDate.Value;
                    lblDateSalary.Content = StartDateSalary.ToString("dd/MM/yyyy");
                    // Setting ItemsSource to null and back forces the grid to re-read the amounts
                    // that were changed in place.
                    SalGridFixed.ItemsSource = null;
                    SalGridFixed.ItemsSource = fixedSalary;
                    SalGridRate.ItemsSource = null;
                    SalGridRate.ItemsSource = rateSalary;
                    SalGridTime.ItemsSource = null;
                    SalGridTime.ItemsSource = timeSalary;
                    return;
                }

                StartDateSalary = salaryRecord.StartDate;
                lblDateSalary.Content = StartDateSalary.ToString("dd/MM/yyyy");
                // All rows sharing the latest StartDate form one set, one row per component. Each
                // row's ComponentId is matched against all three lists. Example: if that date has
                // rows for components 3 and 7 but only 3 is an active component, 3 shows its
                // amount and 7 is not shown.
                foreach (Salary rec in _context.Salaries.Where(a => a.EmployeeId == EmployeeId && a.StartDate == salaryRecord.StartDate).ToList())
                {
                    foreach (SalaryDTO comp in fixedSalary)
                    {
                        if (comp.id == rec.ComponentId)
                            comp.amount = rec.Amount;
                    }
                    foreach (SalaryDTO comp in rateSalary)
                    {
                        if (comp.id == rec.ComponentId)
                            comp.amount = rec.Amount;
                    }
                    foreach (SalaryDTO comp in timeSalary)
                    {
                        if (comp.id == rec.ComponentId)
                            comp.amount = rec.Amount;
                    }
                }
                SalGridFixed.ItemsSource = null;
                SalGridFixed.ItemsSource = fixedSalary;
                SalGridRate.ItemsSource = null;
                SalGridRate.ItemsSource = rateSalary;
                SalGridTime.ItemsSource = null;
                SalGridTime.ItemsSource = timeSalary;
            }
        }

        /// <summary>
        /// Sets title, joining-date editing, status buttons and the relatives panel from EmployeeId
        /// and RecordActive. In add mode it also resets the joining, confirmation and both
        /// effective dates to today.
        /// </summary>
        public void EnableDisableControls()
        {
            if (EmployeeId == 0)
            {
                lblTitle.Content = "Add New Employee";
                // In add mode the joining date is edited directly. For a saved employee the picker
                // is locked, and the date changes only through btnEditDoj_Click, which also moves
                // the profile and salary rows dated on it.
                dtDOJ.IsEnabled = true;
                btnEditDoj.IsEnabled = false;
                // Setting dtDOJ here can fire dtDOJ_SelectedDateChanged. With EmployeeId still 0,
                // that handler copies the same date into both effective dates, as the lines below
                // also do.
                dtDOJ.SelectedDate = DateTime.Today;
                dtDOC.SelectedDate = DateTime.Today;

                btnActivate.IsEnabled = false;
                btnDeactivate.IsEnabled = false;
                btnDelete.IsEnabled = false;

                // Relatives are stored against EmployeeId, so the panel stays disabled and the
                // notice stays visible until the first save creates the employee.
                lblRelativeNotice.Visibility = Visibility.Visible;
                stackRelatives.IsEnabled = false;

                StartDateProfile = DateTime.Today;
                StartDateSalary = DateTime.Today;
                lblDateProfile.Content = StartDateProfile.ToString("dd/MM/yyyy");
                lblDateSalary.Content = StartDateSalary.ToString("dd/MM/yyyy");
                txtFirstName.Focus();
            }
            else
            {
                lblTitle.Content = "Edit Employee";
                dtDOJ.IsEnabled = false;
                btnEditDoj.IsEnabled = true;
                // An active record can only be deactivated. An inactive one can be reactivated or
                // deleted, which matches the IsActive check in btnDelete_Click.
                if (RecordActive)
                {
                    btnActivate.IsEnabled = false;
                    btnDeactivate.IsEnabled = true;
                    btnDelete.IsEnabled = false;
                }
                else
                {
                    btnActivate.IsEnabled = true;
                    btnDeactivate.IsEnabled = false;
                    btnDelete.IsEnabled = true;
                }
                // The add and view buttons for profile and salary history are enabled here for a
                // saved employee.
                btnAddProfile.IsEnabled = true;
                btnViewProfile.IsEnabled = true;
                btnAddSalary.IsEnabled = true;
                btnViewSalary.IsEnabled = true;

                lblRelativeNotice.Visibility = Visibility.Hidden;
                stackRelatives.IsEnabled = true;
            }
        }

        /// <summary>
        /// Only acts before the first save, and ignores a cleared date. For a saved employee the
        /// effective dates follow the stored profile and salary instead.
        /// </summary>
        private void dtDOJ_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EmployeeId == 0 && dtDOJ.SelectedDate.HasValue)
            {
                // until the employee gets created, we will keep the profile and salary start dates same as DOJ
                StartDateProfile = dtDOJ.SelectedDate.Value;
                StartDateSalary = dtDOJ.SelectedDate.Value;
                lblDateProfile.Content = StartDateProfile.ToString("dd/MM/yyyy");
                lblDateSalary.Content = StartDateSalary.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// After confirmation, moves the joining date of a saved employee. It refuses when a
        /// MonthSalaries row exists in any period starting before the new date. Profile and salary
        /// rows dated exactly on the old joining date move with it.
        /// </summary>
        private void btnEditDoj_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("This will also update effective date of starting work profile and salary records. \nYou will not be able to change date of joining if employee has been paid in any periods prior to new date of joining.\n\nAre you sure you want to change Date of Joining?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.No)
                return;

            try
            {
                winDialogDate win = new winDialogDate() { Owner = this };
                win.Prompt = "New Date";
                win.Date = dtDOJ.SelectedDate.Value;
                if (win.ShowDialog() == false)
                    return;
                // The date is read before Close. Closing only releases the dialog, because
                // ShowDialog has already returned.
                DateTime newDate = win.Date;
                win.Close();

                DateTime OldDate = dtDOJ.SelectedDate.Value;
                // An unchanged date is refused before any database work.
                if (newDate == OldDate)
                {
                    MessageBox.Show("New and old dates are same.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                using (AppDbContext _context = new AppDbContext())
                {
                    var emp = _context.Employees.Find(EmployeeId);
                    if (emp == null)
                    {
                        MessageBox.Show("Employee record was not found. Please close and open again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // Example: with a new joining date of 1 March, a MonthSalaries row in a period
                    // with DateStart 1 February blocks the change. A period starting on 1 March
                    // itself does not, because the test is strictly earlier.
                    if ((from ms in _context.MonthSalaries join p in _context.Periods on ms.PeriodId equals p.Id where ms.EmployeeId == EmployeeId && p.DateStart < newDate select ms.Id).Any())
                    {
                        MessageBox.Show("Employee has been paid in a period prior to the new date of joining. Date of joining cannot be changed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    emp.DateOfJoining = newDate;
                    _context.Entry(emp).State = EntityState.Modified;
                    // Only rows whose StartDate equals the old joining date exactly are moved.
                    // Later profiles and salary sets keep their dates.
                    foreach (WorkProfile wp in _context.WorkProfiles.Where(a => a.EmployeeId == EmployeeId && a.StartDate == OldDate).ToList())
                    {
                        wp.StartDate = newDate;
                        _context.Entry(wp).State = EntityState.Modified;
                    }
                    foreach (Salary sal in _context.Salaries.Where(a => a.EmployeeId == EmployeeId && a.StartDate == OldDate).ToList())
                    {
                        sal.StartDate = newDate;
                        _context.Entry(sal).State = EntityState.Modified;
                    }
                    // One SaveChanges commits the employee, profile and salary changes together,
                    // so none of them is written if it throws.
                    _context.SaveChanges();
                    // The picker changes only after the save succeeds. Then the latest profile and
                    // salary are reloaded, so the effective-date labels show the moved rows.
                    dtDOJ.SelectedDate = newDate;
                    LoadProfiles();
                    LoadSalary();
                }
            }
            catch (Exception err)
            {
                Logger.LogIt("error", "winEmployee | btnEditDoj_Click | " + err.Message);
                MessageBox.Show("An error occurred. \n" + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Replaces the photo with a 300x400 JPEG at quality 70, written to the employee's img.jpg.
        /// It does nothing for an unsaved employee, because the folder is named by EmployeeId.
        /// </summary>
        private void imgEmployee_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (EmployeeId == 0) return;
            // select file
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = ".jpg";
            // The filter offers jpg, jpeg, png and bmp files. All of them are converted to JPEG
            // before saving, so the stored name is always img.jpg.
            ofd.Filter = "Image Files | *.jpg;*.jpeg;*.png;*.bmp;";
            ofd.Title = "Select picture";
            if (ofd.ShowDialog() == false)
                return;

            string dir = Path.Combine(EnVar.AppDataPath, "Employees");
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            dir = Path.Combine(dir, EmployeeId.ToString());
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            string photoFile = Path.Combine(dir, "img.jpg");

            try
            {
                // resize the image, set the quality level and save to destination
                byte[] rawData = File.ReadAllBytes(ofd.FileName);
                ISupportedImageFormat format = new JpegFormat { Quality = 70 };
                System.Drawing.Size size = new System.Drawing.Size(300, 400);
                using (MemoryStream inStream = new MemoryStream(rawData))
                {
                    using (MemoryStream outStream = new MemoryStream())
                    {
                        using (ImageFactory imageFactory = new ImageFactory(preserveExifData: true))
                        {
                            // Load, resize, set the format and quality and save an image.
                            imageFactory.Load(inStream).Resize(size).Format(format).BackgroundColor(Color.White).Save(outStream);
                        }
                        // The file is opened only after the processing pipeline has finished, so a
                        // file that cannot be read as an image throws before img.jpg is touched.
                        // FileMode.Create overwrites any earlier photo.
                        using (FileStream fs = new FileStream(photoFile, FileMode.Create))
                        {
                            outStream.CopyTo(fs);
                            fs.Close();
                        }
                    }
                }

                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                // IgnoreImageCache stops WPF from returning the earlier cached bitmap for the same
                // img.jpg path, so the new photo shows at once.
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.UriSource = new Uri(photoFile, UriKind.Absolute);
                bi.EndInit();
                imgEmployee.Source = bi;
            }
            catch (Exception err)
            {
                Logger.LogIt("error", "winEmployee | imgEmployee_MouseLeftButtonDown | " + err.Message);
                // Any failure while reading, processing or writing lands here and is reported as
                // an invalid image, and the previously displayed photo stays.
                MessageBox.Show("Selected file does not appear to be a valid image. \n" + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// One-way copy of the permanent address fields into the present ones. Present fields are
        /// overwritten even when the permanent ones are blank. Nothing is saved until
        /// btnSave_Click.
        /// </summary>
        private void btnCopyAddress_Click(object sender, RoutedEventArgs e)
        {
            txtPreLine1.Text = txtPerLine1.Text;
            txtPreLine2.Text = txtPerLine2.Text;
            txtPreCity.Text = txtPerCity.Text;
            txtPreState.Text = txtPerState.Text;
            txtPreCountry.Text = txtPerCountry.Text;
            txtPrePinCode.Text = txtPerPinCode.Text;
        }

        /// <summary>
        /// Enables the marriage date picker only while married is checked. The picker keeps its
        /// date either way.
        /// </summary>
        private void rdMarried_Click(object sender, RoutedEventArgs e)
        {
            dtDOM.IsEnabled = (bool)rdMarried.IsChecked;
        }

        /// <summary>
        /// Starts a new dated work profile on screen only. It checks that the date is not before
        /// joining and not already used, then sets StartDateProfile and clears the combos. Nothing
        /// is written until btnSave_Click adds a profile under that date.
        /// </summary>
        private void btnAddProfile_Click(object sender, RoutedEventArgs e)
        {
            winDialogDate win = new winDialogDate() { Owner = this };
            win.Prompt = "Effective Date";
            win.Date = DateTime.Today;
            if (win.ShowDialog() == true)
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    if (win.Date < dtDOJ.SelectedDate.Value)
                    {
                        MessageBox.Show("Effective date should be on or after joining date.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // An existing date is refused because btnSave_Click identifies a profile by
                    // employee and StartDate, and would otherwise overwrite that profile.
                    var rec = _context.WorkProfiles.Where(a => a.EmployeeId == EmployeeId && a.StartDate == win.Date);
                    if (rec.Count() > 0)
                    {
                        MessageBox.Show("A work profile for selected date already exist.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    StartDateProfile = win.Date;
                    lblDateProfile.Content = StartDateProfile.ToString("dd/MM/yyyy");
                    // Clearing all five combos makes save validation require a fresh choice for
                    // every lookup in the new profile.
                    cmbLocation.SelectedIndex = -1;
                    cmbCostCenter.SelectedIndex = -1;
                    cmbDepartment.SelectedIndex = -1;
                    cmbDesignation.SelectedIndex = -1;
                    cmbShift.SelectedIndex = -1;
                }
            }
            win.Close();
        }

        /// <summary>
        /// Opens the profile history dialog. Only when it reports a deletion does this call
        /// SetActiveWorkProfiles for the active period and reload the latest remaining profile.
        /// </summary>
        private void btnViewProfile_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeWorkProfileDialog win = new winEmployeeWorkProfileDialog() { Owner = this };
            win.EmployeeId = EmployeeId;
            win.ShowDialog();
            if (win.DeletionDone)
            {
                Classes.DbFunctions.SetActiveWorkProfiles(EnVar.ActivePeriodId);
                LoadProfiles();
            }
            win.Close();
        }

        /// <summary>
        /// Starts a new dated salary set on screen only. The date must be on or after joining and
        /// not already used. All amounts are zeroed for entry, and btnSave_Click stores the set
        /// under StartDateSalary.
        /// </summary>
        private void btnAddSalary_Click(object sender, RoutedEventArgs e)
        {
            winDialogDate win = new winDialogDate() { Owner = this };
            win.Prompt = "Effective Date";
            win.Date = DateTime.Today;
            if (win.ShowDialog() == true)
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    if (win.Date < dtDOJ.SelectedDate.Value)
                    {
                        MessageBox.Show("Effective date should be on or after joining date.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // Refused for the same reason as profiles: btnSave_Click deletes and rewrites
                    // the rows of StartDateSalary, so reusing a date would replace that existing
                    // set.
                    var rec = _context.Salaries.Where(a => a.EmployeeId == EmployeeId && a.StartDate == win.Date);
                    if (rec.Count() > 0)
                    {
                        MessageBox.Show("A salary record for selected date already exist.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                // The new date and zeroed amounts are applied only after the context is disposed.
                // The database stays unchanged until save.
                StartDateSalary = win.Date;
                lblDateSalary.Content = StartDateSalary.ToString("dd/MM/yyyy");
                // clear the screen
                fixedSalary.ForEach(a => a.amount = 0);
                rateSalary.ForEach(a => a.amount = 0);
                timeSalary.ForEach(a => a.amount = 0);
                SalGridFixed.ItemsSource = null;
                SalGridFixed.ItemsSource = fixedSalary;
                SalGridRate.ItemsSource = null;
                SalGridRate.ItemsSource = rateSalary;
                SalGridTime.ItemsSource = null;
                SalGridTime.ItemsSource = timeSalary;
            }
            win.Close();
        }

        /// <summary>
        /// Opens the salary history dialog. Only after it reports a deletion does this call
        /// SetActiveSalaries for the active period and reload the latest remaining set.
        /// </summary>
        private void btnViewSalary_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeSalaryDialog win = new winEmployeeSalaryDialog() { Owner = this };
            win.EmployeeId = EmployeeId;
            win.ShowDialog();
            if (win.DeletionDone)
            {
                Classes.DbFunctions.SetActiveSalaries(EnVar.ActivePeriodId);
                LoadSalary();
            }
            win.Close();
        }

        /// <summary>
        /// Validates the form, then in one context either inserts a new employee with a first
        /// profile and salary set dated on joining, or updates the existing employee and writes the
        /// profile and salary set under StartDateProfile and StartDateSalary. Either way it then
        /// calls SetActiveWorkProfiles and SetActiveSalaries for the active period.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in form order and stop at the first failure, showing a warning and
            // focusing that field where a focus call follows.
            if (dtDOJ.SelectedDate == null)
            {
                MessageBox.Show("Please enter Date of Joining", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                dtDOJ.Focus();
                return;
            }
            if (dtDOC.SelectedDate == null)
            {
                MessageBox.Show("Please enter Date of Confirmation", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                dtDOC.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(txtFirstName.Text))
            {
                MessageBox.Show("Please enter First Name", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtFirstName.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(txtLastName.Text))
            {
                MessageBox.Show("Please enter Last Name", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtLastName.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(dtDOB.Text))
            {
                MessageBox.Show("Please enter Date of Birth", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                dtDOB.Focus();
                return;
            }

            // Example: "9876543210" parses and is stored as that number. "98765" or "98765abcde"
            // is refused. Blank or "0" keeps 0, which is then stored.
            long lngMobile = 0;
            if (txtPhoneMobile.Text != "" && txtPhoneMobile.Text != "0")
            {
                if (txtPhoneMobile.Text.Length != 10 || !long.TryParse(txtPhoneMobile.Text, out lngMobile))
                {
                    MessageBox.Show("Please enter a valid 10 digit mobile number", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtPhoneMobile.Focus();
                    return;
                }
            }

            // short.TryParse already rejects text outside the short range, and the bounds narrow
            // it to 0 to 365. So "400" or "-1" is refused, and blank stores 0.
            short shrNoticeDays = 0;
            if (numNotice.Text != "")
            {
                if (!(short.TryParse(numNotice.Text, out shrNoticeDays) && shrNoticeDays >= 0 && shrNoticeDays <= 365))
                {
                    MessageBox.Show("Please enter a valid no. of days (0-365) in Notice Period", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // Only the length of the PAN is checked, so any 10 characters pass and blank is
            // allowed.
            if (!string.IsNullOrEmpty(txtPan.Text))
            {
                if (txtPan.Text.Length != 10)
                {
                    MessageBox.Show("Please enter a valid 10 digit Income Tax PAN", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // All five lookups must be chosen, because both save paths cast each SelectedValue to
            // int for the WorkProfile row.
            if (cmbLocation.SelectedIndex < 0)
            {
                MessageBox.Show("Please select Location in employee profile", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabProfile.Focus();
                cmbLocation.Focus();
                return;
            }
            if (cmbCostCenter.SelectedIndex < 0)
            {
                MessageBox.Show("Please select Cost Center in employee profile", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabProfile.Focus();
                cmbCostCenter.Focus();
                return;
            }
            if (cmbDepartment.SelectedIndex < 0)
            {
                MessageBox.Show("Please select Department in employee profile", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabProfile.Focus();
                cmbDepartment.Focus();
                return;
            }
            if (cmbDesignation.SelectedIndex < 0)
            {
                MessageBox.Show("Please select Designation in employee profile", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabProfile.Focus();
                cmbDesignation.Focus();
                return;
            }
            if (cmbShift.SelectedIndex < 0)
            {
                MessageBox.Show("Please select Work Shift in employee profile", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabProfile.Focus();
                cmbShift.Focus();
                return;
            }

            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    // Insert path for a new employee. The update path below handles an existing
                    // one.
                    if (EmployeeId == 0)
                    {
                        Employee emp = new Employee();
                        // A placeholder code is stored because the real code is built from emp.Id,
                        // which exists only after the first SaveChanges.
                        emp.EmployeeCode = "0";
                        emp.IsActive = true;
                        emp.DateOfJoining = dtDOJ.SelectedDate.Value;
                        emp.DateOfConfirmation = dtDOC.SelectedDate.Value;
                        emp.FirstName = txtFirstName.Text;
                        emp.MiddleName = txtMiddleName.Text;
                        emp.LastName = txtLastName.Text;
                        // Example: first "A", blank middle and last "C" give "A C". With middle
                        // "B" they give "A B C".
                        emp.DisplayName = txtFirstName.Text + " " + (string.IsNullOrWhiteSpace(txtMiddleName.Text) ? "" : txtMiddleName.Text + " ") + txtLastName.Text;
                        if ((bool)rdMale.IsChecked) emp.Gender = "M";
                        else if ((bool)rdFemale.IsChecked) emp.Gender = "F";
                        else emp.Gender = "T";
                        // .Date drops any time part of the picked birth date.
                        emp.DateOfBirth = dtDOB.SelectedDate.Value.Date;
                        emp.PhoneOffice = txtPhoneOffice.Text;
                        emp.PhoneHome = txtPhoneHome.Text;
                        emp.PhoneMobile = lngMobile;
                        emp.EmergencyContact = txtPhoneEmergency.Text;
                        emp.PermanentAddressLine1 = txtPerLine1.Text;
                        emp.PermanentAddressLine2 = txtPerLine2.Text;
                        emp.PermanentCity = txtPerCity.Text;
                        emp.PermanentState = txtPerState.Text;
                        emp.PermanentCountry = txtPerCountry.Text;
                        emp.PermanentPin = txtPerPinCode.Text;

                        emp.PresentAddressLine1 = txtPreLine1.Text;
                        emp.PresentAddressLine2 = txtPreLine2.Text;
                        emp.PresentCity = txtPreCity.Text;
                        emp.PresentState = txtPreState.Text;
                        emp.PresentCountry = txtPreCountry.Text;
                        emp.PresentPin = txtPrePinCode.Text;
                        emp.PassportNumber = txtPassport.Text;
                        emp.DlNumber = txtDL.Text;
                        emp.BloodGroup = cmbBloodGroup.Text;
                        emp.OfficeEmail = txtOfficeEmail.Text;
                        emp.PersonalEmail = txtPersonalEmail.Text;
                        emp.NoticePeriodDays = shrNoticeDays;
                        emp.Comments = txtComments.Text;

                        emp.BankName = txtBankName.Text;
                        emp.BankIfsc = txtBankIfsc.Text;
                        emp.BankAccountNumber = txtBankAccount.Text;
                        emp.Pan = txtPan.Text;
                        emp.Uan = txtUan.Text;
                        emp.EsiNo = txtEsiNo.Text;

                        // DateOfMarriage is written only when married is checked and a date is
                        // picked. Otherwise the new record keeps the entity's default for that
                        // field.
                        emp.IsMarried = (bool)rdMarried.IsChecked;
                        if ((bool)rdMarried.IsChecked && dtDOM.SelectedDate != null)
                            emp.DateOfMarriage = dtDOM.SelectedDate.Value;
                        _context.Employees.Add(emp);
                        // This first SaveChanges is what makes emp.Id available for the code, the
                        // profile and the salary rows.
                        _context.SaveChanges();

                        // EmployeeId is set right after the insert, so the rows below and any
                        // later handler use the new id.
                        EmployeeId = emp.Id;
                        // The generated code is saved by the second SaveChanges below, together
                        // with the profile and salaries.
                        emp.EmployeeCode = Classes.DbFunctions.GetEmployeeCode(emp.Id, "", "", 1);
                        _context.Entry(emp).State = EntityState.Modified;

                        // insert the first profile and salary
                        WorkProfile wp = new WorkProfile
                        {
                            IsActive = true,
                            StartDate = dtDOJ.SelectedDate.Value,
                            EmployeeId = EmployeeId,
                            LocationId = (int)cmbLocation.SelectedValue,
                            CostCenterId = (int)cmbCostCenter.SelectedValue,
                            DepartmentId = (int)cmbDepartment.SelectedValue,
                            DesignationId = (int)cmbDesignation.SelectedValue,
                            ShiftId = (int)cmbShift.SelectedValue
                        };
                        // The first profile uses the joining date. In add mode StartDateProfile
                        // follows that date anyway.
                        _context.WorkProfiles.Add(wp);

                        // Only components with a positive amount become Salary rows, all dated on
                        // the joining date. Zero or negative amounts are not stored.
                        foreach (SalaryDTO comp in fixedSalary.Where(a => a.amount > 0))
                        {
                            _context.Salaries.Add(new Salary
                            {
                                StartDate = dtDOJ.SelectedDate.Value,
                                EmployeeId = EmployeeId,
                                ComponentId = comp.id,
                                Amount = comp.amount
                            });
                        }
                        foreach (SalaryDTO comp in rateSalary.Where(a => a.amount > 0))
                        {
                            _context.Salaries.Add(new Salary
                            {
                                StartDate = dtDOJ.SelectedDate.Value,
                                EmployeeId = EmployeeId,
                                ComponentId = comp.id,
                                Amount = comp.amount
                            });
                        }
                        foreach (SalaryDTO comp in timeSalary.Where(a => a.amount > 0))
                        {
                            _context.Salaries.Add(new Salary
                            {
                                StartDate = dtDOJ.SelectedDate.Value,
                                EmployeeId = EmployeeId,
                                ComponentId = comp.id,
                                Amount = comp.amount
                            });
                        }
                        // Commits the employee code, the first profile and the salary rows in one
                        // call.
                        _context.SaveChanges();

                        lblTitle.Content = "View/Edit Employee";
                        txtEmpCode.Content = emp.EmployeeCode;
                        // Re-running it with the new positive EmployeeId unlocks the relatives
                        // panel and the history buttons, and sets the status buttons for an active
                        // record.
                        EnableDisableControls();
                        ToastNotifications.Messages.InformationExtensions.ShowInformation(EnVar.toastNotifier, "Employee record successfully created");
                    }
                    else
                    {
                        // Update path. It fails with a warning when the row has been removed since
                        // loading.
                        Employee emp = _context.Employees.Find(EmployeeId);
                        if (emp == null)
                        {
                            MessageBox.Show("Employee not found. Please close this window and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        // The picker is disabled in edit mode, so this writes back the loaded date
                        // or the one set by btnEditDoj_Click.
                        emp.DateOfJoining = dtDOJ.SelectedDate.Value;
                        emp.DateOfConfirmation = dtDOC.SelectedDate.Value;
                        emp.FirstName = txtFirstName.Text;
                        emp.MiddleName = txtMiddleName.Text;
                        emp.LastName = txtLastName.Text;
                        emp.DisplayName = txtFirstName.Text + " " + (string.IsNullOrWhiteSpace(txtMiddleName.Text) ? "" : txtMiddleName.Text + " ") + txtLastName.Text;
                        if ((bool)rdMale.IsChecked) emp.Gender = "M";
                        else if ((bool)rdFemale.IsChecked) emp.Gender = "F";
                        else emp.Gender = "T";
                        emp.DateOfBirth = dtDOB.SelectedDate.Value.Date;
                        emp.PhoneOffice = txtPhoneOffice.Text;
                        emp.PhoneMobile = lngMobile;
                        emp.EmergencyContact = txtPhoneEmergency.Text;
                        emp.PhoneHome = txtPhoneHome.Text;
                        emp.PermanentAddressLine1 = txtPerLine1.Text;
                        emp.PermanentAddressLine2 = txtPerLine2.Text;
                        emp.PermanentCity = txtPerCity.Text;
                        emp.PermanentState = txtPerState.Text;
                        emp.PermanentCountry = txtPerCountry.Text;
                        emp.PermanentPin = txtPerPinCode.Text;

                        emp.PresentAddressLine1 = txtPreLine1.Text;
                        emp.PresentAddressLine2 = txtPreLine2.Text;
                        emp.PresentCity = txtPreCity.Text;
                        emp.PresentState = txtPreState.Text;
                        emp.PresentCountry = txtPreCountry.Text;
                        emp.PresentPin = txtPrePinCode.Text;
                        emp.PassportNumber = txtPassport.Text;
                        emp.DlNumber = txtDL.Text;
                        emp.BloodGroup = cmbBloodGroup.Text;
                        emp.OfficeEmail = txtOfficeEmail.Text;
                        emp.PersonalEmail = txtPersonalEmail.Text;
                        emp.NoticePeriodDays = shrNoticeDays;
                        emp.Comments = txtComments.Text;

                        emp.BankName = txtBankName.Text;
                        emp.BankIfsc = txtBankIfsc.Text;
                        emp.BankAccountNumber = txtBankAccount.Text;
                        emp.Pan = txtPan.Text;
                        emp.Uan = txtUan.Text;
                        emp.EsiNo = txtEsiNo.Text;

                        emp.IsMarried = (bool)rdMarried.IsChecked;
                        // Unchecking married leaves any stored marriage date as it was, because
                        // the field is only assigned when married is checked.
                        if ((bool)rdMarried.IsChecked && dtDOM.SelectedDate != null)
                            emp.DateOfMarriage = dtDOM.SelectedDate.Value;

                        // Marking the whole entity Modified makes the update write every mapped
                        // column, not only the changed ones.
                        _context.Entry(emp).State = EntityState.Modified;
                        _context.SaveChanges();

                        // insert or replace profile
                        WorkProfile wp = _context.WorkProfiles.Where(a => a.EmployeeId == EmployeeId && a.StartDate == StartDateProfile).FirstOrDefault();
                        // A profile whose StartDate equals StartDateProfile exactly is updated in
                        // place. Otherwise a new one is added, for example after
                        // btnAddProfile_Click picked a new date.
                        if (wp == null)
                        {
                            _context.WorkProfiles.Add(new WorkProfile
                            {
                                IsActive = true,
                                StartDate = StartDateProfile,
                                EmployeeId = EmployeeId,
                                LocationId = (int)cmbLocation.SelectedValue,
                                CostCenterId = (int)cmbCostCenter.SelectedValue,
                                DepartmentId = (int)cmbDepartment.SelectedValue,
                                DesignationId = (int)cmbDesignation.SelectedValue,
                                ShiftId = (int)cmbShift.SelectedValue
                            });
                        }
                        else
                        {
                            wp.IsActive = true;
                            wp.LocationId = (int)cmbLocation.SelectedValue;
                            wp.CostCenterId = (int)cmbCostCenter.SelectedValue;
                            wp.DepartmentId = (int)cmbDepartment.SelectedValue;
                            wp.DesignationId = (int)cmbDesignation.SelectedValue;
                            wp.ShiftId = (int)cmbShift.SelectedValue;
                            _context.Entry(wp).State = EntityState.Modified;
                        }
                        _context.SaveChanges();

                        // Every other profile of the employee is then flagged inactive, so after
                        // this save only the profile under StartDateProfile is active until
                        // SetActiveWorkProfiles runs below.
                        foreach (WorkProfile w in _context.WorkProfiles.Where(a => a.EmployeeId == EmployeeId && a.StartDate != StartDateProfile))
                        {
                            w.IsActive = false;
                            _context.Entry(w).State = EntityState.Modified;
                        }
                        _context.SaveChanges();

                        // replace salary
                        _context.Salaries.RemoveRange(_context.Salaries.Where(a => a.EmployeeId == EmployeeId && a.StartDate == StartDateSalary).ToList());
                        // The salary set for StartDateSalary is replaced wholesale. Its rows are
                        // deleted and saved first, then one row per positive amount is added.
                        // Example: changing component 4 from 500 to 0 leaves no row for it on that
                        // date.
                        _context.SaveChanges();
                        foreach (SalaryDTO comp in fixedSalary.Where(a => a.amount > 0))
                        {
                            _context.Salaries.Add(new Salary
                            {
                                StartDate = StartDateSalary,
                                EmployeeId = EmployeeId,
                                ComponentId = comp.id,
                                Amount = comp.amount
                            });
                        }
                        foreach (SalaryDTO comp in rateSalary.Where(a => a.amount > 0))
                        {
                            _context.Salaries.Add(new Salary
                            {
                                StartDate = StartDateSalary,
                                EmployeeId = EmployeeId,
                                ComponentId = comp.id,
                                Amount = comp.amount
                            });
                        }
                        foreach (SalaryDTO comp in timeSalary.Where(a => a.amount > 0))
                        {
                            _context.Salaries.Add(new Salary
                            {
                                StartDate = StartDateSalary,
                                EmployeeId = EmployeeId,
                                ComponentId = comp.id,
                                Amount = comp.amount
                            });
                        }
                        // Saves the rebuilt salary set. Other dated sets of the employee are not
                        // touched.
                        _context.SaveChanges();
                        ToastNotifications.Messages.InformationExtensions.ShowInformation(EnVar.toastNotifier, "Employee record successfully updated");
                    }
                }
                // Runs after the context is disposed, for both new and updated employees. It is
                // skipped when any save above threw, because the catch handles the exception.
                Classes.DbFunctions.SetActiveWorkProfiles(EnVar.ActivePeriodId);
                Classes.DbFunctions.SetActiveSalaries(EnVar.ActivePeriodId);
            }
            catch (Exception err)
            {
                Logger.LogIt("error", "winEmployee | btnSave_Click | " + err.Message);
                MessageBox.Show("An error occurred. \n" + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds one relative after the dialog is accepted. Father, mother and spouse are limited to
        /// one record per employee; any other relationship can repeat.
        /// </summary>
        private void btnAddRelative_Click(object sender, RoutedEventArgs e)
        {
            winEmployeeRelativeDialog win = new winEmployeeRelativeDialog() { Owner = this };
            win.RecordId = 0;
            if (win.ShowDialog() == false)
            {
                win.Close();
                return;
            }
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    // The switch uppercases the relationship, so "father" and "Father" both
                    // trigger the single-record check. The duplicate query then compares the text
                    // as entered. A null relationship skips the check through ?. and goes to
                    // default.
                    switch (win.Relationship?.ToUpper())
                    {
                        case "FATHER":
                        case "MOTHER":
                        case "SPOUSE":
                            if (_context.Relatives.Where(a => a.EmployeeId == EmployeeId && a.Relationship == win.Relationship).Count() > 0)
                            {
                                MessageBox.Show("A record with relationship " + win.Relationship +
                                    " already exist. Please edit the record or delete the existing record and add again", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                            break;
                        default:
                            // there can be more kids or other relatives
                            break;
                    }

                    // The row uses the dialog's values as they stand and is saved before the grid
                    // is rebuilt from the database.
                    _context.Relatives.Add(new Relative
                    {
                        EmployeeId = EmployeeId,
                        Relationship = win.Relationship,
                        Name = win.RelativeName,
                        DateOfBirth = win.DateOfBirth,
                        IsDependent = win.IsDependent
                    });
                    _context.SaveChanges();
                    LoadRelatives();
                }
            }
            catch (Exception err)
            {
                Logger.LogIt("error", "winEmployee | btnAddRelative_Click | " + err.Message);
                MessageBox.Show("An error occurred. \n" + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Triggered by the Edit hyperlink in a relatives row. The row's RelativeDTO comes from the
        /// hyperlink's DataContext, and the handler returns quietly when that is not a RelativeDTO.
        /// </summary>
        private void EditRelativeColumn_Click(object sender, RoutedEventArgs e)
        {
            if (!(((Hyperlink)e.OriginalSource).DataContext is RelativeDTO rowData))
                return;

            winEmployeeRelativeDialog win = new winEmployeeRelativeDialog() { Owner = this };
            win.RecordId = rowData.id;
            win.Relationship = rowData.relation;
            win.RelativeName = rowData.name;
            win.IsDependent = rowData.dependent;
            // The nullable _dob is passed, not the formatted dob text, so the dialog gets the real
            // date or null.
            win.DateOfBirth = rowData._dob;
            if (win.ShowDialog() == false)
            {
                win.Close();
                return;
            }
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    var rec = _context.Relatives.Where(a => a.Id == rowData.id).FirstOrDefault();
                    if (rec == null)
                    {
                        MessageBox.Show("Relative record not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // Relationship is not written back. Only name, birth date and dependent flag
                    // change on the stored row.
                    rec.Name = win.RelativeName;
                    rec.DateOfBirth = win.DateOfBirth;
                    rec.IsDependent = win.IsDependent;
                    _context.Entry(rec).State = EntityState.Modified;
                    _context.SaveChanges();
                    LoadRelatives();
                }
            }
            catch (Exception err)
            {
                Logger.LogIt("error", "winEmployee | EditRelativeColumn_Click | " + err.Message);
                MessageBox.Show("An error occurred. \n" + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes the relative behind the clicked row after a Yes. A row already removed elsewhere
        /// gives a warning instead of an error.
        /// </summary>
        private void DeleteRelativeColumn_Click(object sender, RoutedEventArgs e)
        {
            if (!(((Hyperlink)e.OriginalSource).DataContext is RelativeDTO rowData))
                return;
            var result = MessageBox.Show("Are you sure you want to delete this relative record?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
                return;
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    var rec = _context.Relatives.Where(a => a.Id == rowData.id).FirstOrDefault();
                    if (rec == null)
                    {
                        MessageBox.Show("Relative record not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    _context.Relatives.Remove(rec);
                    _context.SaveChanges();
                    LoadRelatives();
                }
            }
            catch (Exception err)
            {
                Logger.LogIt("error", "winEmployee | DeleteRelativeColumn_Click | " + err.Message);
                MessageBox.Show("An error occurred. \n" + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Steps to the employee with the next lower Id, active or not, and reloads the whole form.
        /// FirstOrDefault returns 0 when no lower Id exists, and that 0 is read as not found.
        /// </summary>
        private void btnPrevEmp_Click(object sender, RoutedEventArgs e)
        {
            if (EmployeeId == 0)
                return;
            using (AppDbContext _context = new AppDbContext())
            {
                var prevId = _context.Employees.Where(a => a.Id < EmployeeId).OrderByDescending(x => x.Id).Select(z => z.Id).FirstOrDefault();
                if (prevId == 0)
                {
                    MessageBox.Show("Previous employee not found.");
                    return;
                }
                // EmployeeId changes before loading, so LoadData, LoadRelatives and
                // EnableDisableControls all work on the new employee.
                EmployeeId = prevId;
                LoadData();
                LoadRelatives();
                EnableDisableControls();
            }
        }

        /// <summary>
        /// Same as the previous button, but in the other direction: it takes the smallest Id above
        /// the current one, and 0 means none.
        /// </summary>
        private void btnNextEmp_Click(object sender, RoutedEventArgs e)
        {
            if (EmployeeId == 0)
                return;
            using (AppDbContext _context = new AppDbContext())
            {
                var nextId = _context.Employees.Where(a => a.Id > EmployeeId).OrderBy(x => x.Id).Select(z => z.Id).FirstOrDefault();
                if (nextId == 0)
                {
                    MessageBox.Show("Next employee not found.");
                    return;
                }
                EmployeeId = nextId;
                LoadData();
                LoadRelatives();
                EnableDisableControls();
            }
        }

        /// <summary>
        /// Sets IsActive on the stored employee and RecordActive together, then refreshes the
        /// status buttons through EnableDisableControls.
        /// </summary>
        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            if (EmployeeId == 0) return;
            var result = MessageBox.Show("Are you sure you want to activate this employee record?", "Confirm Deactivation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
                return;

            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    var emp = _context.Employees.Find(EmployeeId);
                    emp.IsActive = true;
                    RecordActive = true;
                    _context.Entry(emp).State = EntityState.Modified;
                    _context.SaveChanges();
                    MessageBox.Show("Employee record successfully activated", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    EnableDisableControls();
                }
            }
            catch (Exception err)
            {
                Logger.LogIt("error", "winEmployee | btnDeactivate_Click | " + err.Message);
                MessageBox.Show("An error occurred. \n" + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears IsActive on the stored employee and RecordActive together. This enables Delete,
        /// which btnDelete_Click requires before it removes a record.
        /// </summary>
        private void btnDeActivate_Click(object sender, RoutedEventArgs e)
        {
            if (EmployeeId == 0) return;
            var result = MessageBox.Show("Are you sure you want to deactivate this employee record?", "Confirm Deactivation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
                return;

            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    var emp = _context.Employees.Find(EmployeeId);
                    emp.IsActive = false;
                    RecordActive = false;
                    _context.Entry(emp).State = EntityState.Modified;
                    _context.SaveChanges();
                    MessageBox.Show("Employee record successfully deactivated", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    EnableDisableControls();
                }
            }
            catch (Exception err)
            {
                Logger.LogIt("error", "winEmployee | btnDeactivate_Click | " + err.Message);
                MessageBox.Show("An error occurred. \n" + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes an inactive employee that has no MonthSalaries rows. Relatives, salaries,
        /// SalaryCaptures and work profiles are removed together with the Employee row in one
        /// SaveChanges. The window then switches to add mode with EmployeeId 0.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (EmployeeId == 0) return;
            var result = MessageBox.Show("Are you sure you want to delete this employee record?", "Confirm Deletion", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
                return;

            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    // The salary-history check comes first, so an employee with any MonthSalaries
                    // row cannot be deleted even when inactive.
                    if (_context.MonthSalaries.Where(a => a.EmployeeId == EmployeeId).Count() > 0)
                    {
                        MessageBox.Show("Employee has salary information in one or more periods and cannot be deleted.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    var emp = _context.Employees.Find(EmployeeId);
                    if (emp == null)
                    {
                        MessageBox.Show("Employee record not found. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (emp.IsActive)
                    {
                        MessageBox.Show("Employee record is currently active. First de-activate the record and then try deleting.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // The dependent rows are only queued here. The single SaveChanges below
                    // commits them and the employee together, or none of them when it throws.
                    _context.Relatives.RemoveRange(_context.Relatives.Where(a => a.EmployeeId == EmployeeId).ToList());
                    _context.Salaries.RemoveRange(_context.Salaries.Where(a => a.EmployeeId == EmployeeId).ToList());
                    _context.SalaryCaptures.RemoveRange(_context.SalaryCaptures.Where(a => a.EmployeeId == EmployeeId).ToList());
                    _context.WorkProfiles.RemoveRange(_context.WorkProfiles.Where(a => a.EmployeeId == EmployeeId).ToList());
                    _context.Employees.Remove(emp);
                    _context.SaveChanges();
                    MessageBox.Show("Employee successfully deleted", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The form fields keep the deleted employee's values. EnableDisableControls
                    // switches the title, dates and buttons to add mode.
                    EmployeeId = 0;
                    EnableDisableControls();
                }
            }
            catch (Exception err)
            {
                Logger.LogIt("error", "winEmployee | btnDelete_Click | " + err.Message);
                MessageBox.Show("An error occurred. \n" + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Focuses the first open MainWindow before closing. First throws when no MainWindow is
            // open.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }

        /// <summary>
        /// Row model for the relatives grid. _dob keeps the nullable date for the edit dialog, dob
        /// is its dd/MM/yyyy text, and edit and delete hold the hyperlink captions.
        /// </summary>
        public class RelativeDTO
        {
            public int id { get; set; }
            public string name { get; set; }
            public string relation { get; set; }
            public DateTime? _dob { get; set; }
            public string dob { get; set; }
            public bool dependent { get; set; }
            public string edit { get; set; }
            public string delete { get; set; }
        }

        /// <summary>
        /// Item type for the five lookup combo boxes. id is the value stored in WorkProfile, and
        /// name is the display text.
        /// </summary>
        public class IdNameDTO
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// One salary component row in a grid. id is the component id and amount the edited value.
        /// It has no change notification, so code that changes amounts also rebinds the grid.
        /// </summary>
        public class SalaryDTO
        {
            public int id { get; set; }
            public string name { get; set; }
            public decimal amount { get; set; }
        }
    }
}
