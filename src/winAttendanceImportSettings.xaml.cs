/*
 * Lets the user choose where attendance logs are imported from (a delimited text file, Excel, or
 * an MS Access database) and stores that choice in the first row of AttendanceImportSettings.
 * Window_Loaded reads that row, checks the matching radio button and fills its panel. The three
 * radio click handlers keep exactly one source enabled. Each save button updates the row if it
 * exists or inserts it if not, sets ImportType to "T", "E" or "A", and writes only that source's
 * fields. For Access, Connect reads the schema into the tableNames and columnNames fields, and the
 * table selection handler filters columnNames to fill the two column dropdowns.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using lorvonex.Classes;
using lorvonex.Models;
using ToastNotifications.Messages;

namespace lorvonex
{
    public partial class winAttendanceImportSettings : Window
    {
        /// <summary>
        /// Result of GetSchema("Tables") from the last successful Connect, or null if Connect has
        /// not succeeded. cmbAccessLogTable_SelectionChanged does nothing while this is null or
        /// empty.
        /// </summary>
        private DataTable tableNames;
        /// <summary>
        /// Result of GetSchema("Columns"), which holds the columns of every table. Its DefaultView
        /// is filtered to the selected log table whenever the table selection changes.
        /// </summary>
        private DataTable columnNames;

        public winAttendanceImportSettings()
        {
            InitializeComponent();
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, so other buttons are ignored
            // rather than passed to it.
            if (e.ChangedButton != MouseButton.Left) return;
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // load values from database
            try
            {
                using (var db = new AppDbContext())
                {
                    // The settings table is used as a single record: only the first row is read
                    // here, and the save handlers write to that same row.
                    var config = db.AttendanceImportSettings.FirstOrDefault();

                    // With no saved row, every control keeps its XAML default state.
                    if (config == null) return;

                    // All three sources are cleared before the matching one is enabled. An
                    // ImportType other than "T", "E" or "A" therefore leaves every panel unchecked
                    // and disabled.
                    rdText.IsChecked = false;
                    gridText.IsEnabled = false;
                    rdExcel.IsChecked = false;
                    stackExcel.IsEnabled = false;
                    rdAccess.IsChecked = false;
                    gridAccess.IsEnabled = false;

                    if (config.ImportType == "T")
                    {
                        rdText.IsChecked = true;
                        gridText.IsEnabled = true;
                        cmbTextColSeparator.Text = config.TextColSeparator;
                        // The column numbers are nullable shorts, so ?.ToString() leaves the box
                        // empty when no value was saved.
                        txtTextECodeCol.Text = config.TextCodeColumn?.ToString();
                        txtTextDateTimeCol.Text = config.TextDateTimeColumn?.ToString();
                        cmbTextDateTimeFormat.Text = config.TextDateTimeFormat;
                    }
                    else if (config.ImportType == "E")
                    {
                        rdExcel.IsChecked = true;
                        stackExcel.IsEnabled = true;
                    }
                    else if (config.ImportType == "A")
                    {
                        rdAccess.IsChecked = true;
                        gridAccess.IsEnabled = true;
                        txtAccessMDBPath.Text = config.AccessMdbPath;
                        txtAccessMDWPath.Text = config.AccessMdwPath;
                        txtAccessUser.Text = config.AccessUsername;
                        txtAccessPassword.Password = config.AccessPassword;
                        if (!string.IsNullOrWhiteSpace(config.AccessTable))
                        {
                            // The dropdowns are normally filled by Connect. Adding the saved value
                            // as the only item shows it at once and satisfies the item-count check
                            // in btnSaveAccess_Click without reconnecting. Clicking Connect clears
                            // these single items.
                            cmbAccessLogTable.Items.Add(config.AccessTable);
                            cmbAccessLogTable.SelectedIndex = 0;
                        }
                        if (!string.IsNullOrWhiteSpace(config.AcceseCodeColumn))
                        {
                            cmbAccessECodeCol.Items.Add(config.AcceseCodeColumn);
                            cmbAccessECodeCol.SelectedIndex = 0;
                        }
                        if (!string.IsNullOrWhiteSpace(config.AccessDateTimeColumn))
                        {
                            cmbAccessDateTimeCol.Items.Add(config.AccessDateTimeColumn);
                            cmbAccessDateTimeCol.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown, and the window stays open with whatever state was
                // set before the failure.
                Logger.LogIt("error", "winAttendanceImportSettings | Window_Loaded | " + ex.Message);
                MessageBox.Show("A problem occurred while loading settings.\n" + ex.Message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Text Format

        private void rdText_Click(object sender, RoutedEventArgs e)
        {
            // The handler runs on every click, so it returns unless the click left this radio
            // checked.
            if (rdText.IsChecked != true) return;
            // The radio buttons are not grouped, so each click handler unchecks and disables the
            // other two sources itself.
            gridText.IsEnabled = true;
            rdExcel.IsChecked = false;
            stackExcel.IsEnabled = false;
            rdAccess.IsChecked = false;
            gridAccess.IsEnabled = false;
        }

        private void btnTextSave_Click(object sender, RoutedEventArgs e)
        {
            // Validations start
            if (cmbTextColSeparator.SelectedIndex < 0)
            {
                MessageBox.Show("Please select column separator", "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                cmbTextColSeparator.Focus();
                return;
            }

            short codeColumn;
            // TryParse rejects empty text, non-numbers and values outside the short range (above
            // 32767 or below -32768). Zero and negative numbers pass this check.
            if (!short.TryParse(txtTextECodeCol.Text, out codeColumn))
            {
                MessageBox.Show("Please enter Employee code column", "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                txtTextECodeCol.Focus();
                return;
            }

            short dateTimeColumn;
            if (!short.TryParse(txtTextDateTimeCol.Text, out dateTimeColumn))
            {
                MessageBox.Show("Please enter Date/Time column",
                    "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtTextDateTimeCol.Focus();
                return;
            }

            // Unlike the separator, the format is checked by its Text, so a custom format typed
            // into the combo box is accepted.
            if (string.IsNullOrWhiteSpace(cmbTextDateTimeFormat.Text))
            {
                MessageBox.Show("Please select date/time format",
                    "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbTextDateTimeFormat.Focus();
                return;
            }
            // Validations end

            try
            {
                using (var db = new AppDbContext())
                {
                    // Insert-or-update on the single settings row: a new row is created only when
                    // the table is empty.
                    var config = db.AttendanceImportSettings.FirstOrDefault();
                    if (config == null)
                    {
                        db.AttendanceImportSettings.Add(new AttendanceImportSetting
                        {
                            ImportType = "T",
                            TextColSeparator = cmbTextColSeparator.Text,
                            TextCodeColumn = codeColumn,
                            TextDateTimeColumn = dateTimeColumn,
                            TextDateTimeFormat = cmbTextDateTimeFormat.Text
                        });
                        db.SaveChanges();
                    }
                    else
                    {
                        // Only ImportType and the Text fields are written here. Access values from
                        // an earlier save stay in the row.
                        config.ImportType = "T";
                        config.TextColSeparator = cmbTextColSeparator.Text;
                        config.TextCodeColumn = codeColumn;
                        config.TextDateTimeColumn = dateTimeColumn;
                        config.TextDateTimeFormat = cmbTextDateTimeFormat.Text;
                        // Marking the whole entity Modified makes SaveChanges write every column,
                        // not just the ones the context saw change.
                        db.Entry(config).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                    }
                }
                // Reached only if SaveChanges did not throw, so the toast confirms a completed
                // write.
                EnVar.toastNotifier.ShowSuccess("Settings successfully updated.");
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImportSettings | btnTextSave_Click | " + ex.Message);
                MessageBox.Show("A problem occurred while loading settings. Please contact support.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Excel format

        private void rdExcel_Click(object sender, RoutedEventArgs e)
        {
            // Same one-of-three rule as rdText_Click, with the Excel panel enabled instead.
            if (rdExcel.IsChecked != true) return;
            rdText.IsChecked = false;
            gridText.IsEnabled = false;
            stackExcel.IsEnabled = true;
            rdAccess.IsChecked = false;
            gridAccess.IsEnabled = false;
        }

        private void btnExcelFormat_Click(object sender, RoutedEventArgs e)
        {
            // A sample workbook kept in the Resources folder under the application path, showing
            // the layout the Excel import expects.
            var filepath = EnVar.AppPath + "\\Resources\\timeimport.xlsx";
            if (System.IO.File.Exists(filepath))
            {
                try
                {
                    // With UseShellExecute the file opens in whatever program is registered for
                    // .xlsx files, rather than being run directly.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filepath) { UseShellExecute = true });
                }
                catch
                {
                    // Any failure to launch, such as no program registered for the extension, ends
                    // up in this generic warning.
                    MessageBox.Show("An error occurred while opening the file. \nPlease contact support.", "Warning",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("Sample file was not found. Please contact support to get sample file.",
                    "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Excel needs no further settings, so nothing is validated. Only ImportType changes, and
        /// the other sources' fields are kept.
        /// </summary>
        private void btnExcelSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    var config = db.AttendanceImportSettings.FirstOrDefault();
                    if (config == null)
                    {
                        db.AttendanceImportSettings.Add(new AttendanceImportSetting
                        {
                            ImportType = "E",
                        });
                        db.SaveChanges();
                    }
                    else
                    {
                        config.ImportType = "E";
                        db.Entry(config).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                    }
                }
                EnVar.toastNotifier.ShowSuccess("Settings successfully updated.");
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImportSettings | btnExcelSave_Click | " + ex.Message);
                MessageBox.Show("A problem occurred while loading settings. Please contact support.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region MS Access Format

        private void rdAccess_Click(object sender, RoutedEventArgs e)
        {
            // Same one-of-three rule as the other radio handlers, with the Access panel enabled.
            if (rdAccess.IsChecked != true) return;
            rdText.IsChecked = false;
            gridText.IsEnabled = false;
            rdExcel.IsChecked = false;
            stackExcel.IsEnabled = false;
            gridAccess.IsEnabled = true;
        }

        private void btnAccessMDBBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Access Database|*.mdb",
                Title = "Select MDB File Location"
            };
            // Cancelling the dialog leaves the current path in the text box unchanged.
            if (ofd.ShowDialog() == false) return;

            txtAccessMDBPath.Text = ofd.FileName;
        }

        private void btnAccessMDWBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Workgroup Security File|*.mdw",
                Title = "Select MDW File Location"
            };
            // The MDW workgroup file is optional. It is only used by Connect when a user name is
            // also entered.
            if (ofd.ShowDialog() == false) return;

            txtAccessMDWPath.Text = ofd.FileName;
        }

        private void btnAccessConnect_Click(object sender, RoutedEventArgs e)
        {
            // Validations
            if (string.IsNullOrEmpty(txtAccessMDBPath.Text))
            {
                // Only emptiness is checked here. Whether the file exists is found out when the
                // connection is opened.
                MessageBox.Show("Please select MDB file location.", @"Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // if everything is fine then connect to database and fill table and column list
            cmbAccessLogTable.Items.Clear();
            // Clearing old lists lets the new database's tables replace them. Clearing the items
            // resets SelectedIndex to -1, so the SelectionChanged handler returns early.
            cmbAccessECodeCol.Items.Clear();
            cmbAccessDateTimeCol.Items.Clear();
            try
            {
                using (OleDbConnection conn = new OleDbConnection())
                {
                    // The connection string is built from whichever credentials are filled in. An
                    // MDB path alone gives a plain shared open. A user without an MDW uses the
                    // database password. A user with an MDW authenticates against that workgroup
                    // file.
                    if (string.IsNullOrWhiteSpace(txtAccessPassword.Password) &&
                        string.IsNullOrWhiteSpace(txtAccessUser.Text) &&
                        string.IsNullOrWhiteSpace(txtAccessMDWPath.Text))
                    {
                        var builder = new OleDbConnectionStringBuilder
                        {
                            Provider = "Microsoft.Jet.OLEDB.4.0",
                            DataSource = txtAccessMDBPath.Text
                        };
                        // "Share Deny None" is the Jet mode that opens the file shared, so other
                        // processes can keep the log database open while it is read.
                        builder["Mode"] = "Share Deny None";
                        conn.ConnectionString = builder.ConnectionString;
                    }

                    if (string.IsNullOrWhiteSpace(txtAccessMDWPath.Text) &&
                        !string.IsNullOrWhiteSpace(txtAccessUser.Text))
                    {
                        var builder = new OleDbConnectionStringBuilder
                        {
                            Provider = "Microsoft.Jet.OLEDB.4.0",
                            DataSource = txtAccessMDBPath.Text
                        };
                        builder["User Id"] = txtAccessUser.Text;
                        // With no workgroup file, the password is passed as the MDB's own database
                        // password rather than as a user password.
                        builder["Jet OLEDB:Database Password"] = txtAccessPassword.Password;
                        conn.ConnectionString = builder.ConnectionString;
                    }

                    if (!string.IsNullOrWhiteSpace(txtAccessMDWPath.Text) &&
                        !string.IsNullOrWhiteSpace(txtAccessUser.Text))
                    {
                        var builder = new OleDbConnectionStringBuilder
                        {
                            Provider = "Microsoft.Jet.OLEDB.4.0",
                            DataSource = txtAccessMDBPath.Text
                        };
                        // Names the workgroup security file, and User Id and Password are then
                        // checked against it.
                        builder["Jet OLEDB:System database"] = txtAccessMDWPath.Text;
                        builder["User Id"] = txtAccessUser.Text;
                        builder["Password"] = txtAccessPassword.Password;
                        conn.ConnectionString = builder.ConnectionString;
                    }

                    // Opening the connection surfaces a wrong path, password or provider problem
                    // as an exception, which the catch below reports.
                    conn.Open();
                    tableNames = conn.GetSchema("Tables");
                    // Both schemas are kept in fields so the table selection handler can filter
                    // columns without reconnecting.
                    columnNames = conn.GetSchema("Columns");

                    for (int i = 0; i < tableNames.Rows.Count; i++)
                    {
                        // Every row returned by GetSchema("Tables") is listed by its TABLE_NAME
                        // value.
                        cmbAccessLogTable.Items.Add(tableNames.Rows[i]["TABLE_NAME"].ToString());
                    }

                    // No table is preselected, so the user has to pick one before the column lists
                    // are filled.
                    cmbAccessLogTable.SelectedIndex = -1;

                    conn.Close();

                    MessageBox.Show("Successufully connected to the database.\nSelect log table from the list.",
                        "Connection Successful", MessageBoxButton.OK, MessageBoxImage.Information);
                    cmbAccessLogTable.Focus();
                }
            }
            catch (Exception ex)
            {
                // On failure the three dropdowns stay empty, because they were cleared before the
                // attempt.
                Logger.LogIt("error", "winAttendanceImportSettings | btnAccessConnect_Click | " + ex.Message);
                MessageBox.Show("Could not connect to the database. Please check settings and try again.\n\n" +
                                ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cmbAccessLogTable_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Until Connect succeeds tableNames is null. Picking one of the items restored by
            // Window_Loaded therefore changes nothing here.
            if (tableNames == null || tableNames.Rows.Count == 0) return;
            if (cmbAccessLogTable.SelectedIndex < 0) return;
            cmbAccessECodeCol.Items.Clear();
            cmbAccessDateTimeCol.Items.Clear();
            // DataView filter syntax uses single-quoted literals, so quotes in the name are
            // doubled. For example, a table named Log'Data gives TABLE_NAME = 'Log''Data'.
            columnNames.DefaultView.RowFilter = "TABLE_NAME = '" +
                (cmbAccessLogTable.SelectedValue?.ToString() ?? string.Empty).Replace("'", "''") + "'";
            for (int i = 0; i < columnNames.DefaultView.Count; i++)
            {
                // Both column dropdowns get the same list, and the user chooses which column holds
                // the code and which holds the date/time.
                cmbAccessECodeCol.Items.Add(columnNames.DefaultView[i]["COLUMN_NAME"].ToString());
                cmbAccessDateTimeCol.Items.Add(columnNames.DefaultView[i]["COLUMN_NAME"].ToString());
            }
        }

        private void btnSaveAccess_Click(object sender, RoutedEventArgs e)
        {
            // Validations
            if (string.IsNullOrEmpty(txtAccessMDBPath.Text))
            {
                MessageBox.Show("Please select MDB file location.", "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The lists are non-empty either after Connect or after Window_Loaded restored saved
            // Access values. An empty list means neither has happened.
            if (cmbAccessLogTable.Items.Count == 0 || cmbAccessECodeCol.Items.Count == 0 ||
                cmbAccessDateTimeCol.Items.Count == 0)
            {
                MessageBox.Show("Please click on 'Connect' to fetch list of table and columns", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbAccessLogTable.Focus();
                return;
            }
            // The selection checks run after the item-count check, so an empty list gets the
            // "Connect" hint rather than a "select" hint.
            if (cmbAccessLogTable.SelectedIndex < 0)
            {
                MessageBox.Show("Please select Log Table from dropdown", "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                cmbAccessLogTable.Focus();
                return;
            }
            if (cmbAccessECodeCol.SelectedIndex < 0)
            {
                MessageBox.Show("Please select Employee Code Column from dropdown", "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                cmbAccessECodeCol.Focus();
                return;
            }
            if (cmbAccessDateTimeCol.SelectedIndex < 0)
            {
                MessageBox.Show("Please select Date/Time Column from dropdown", "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                cmbAccessDateTimeCol.Focus();
                return;
            }

            // everything is fine so save data now
            try
            {
                using (var db = new AppDbContext())
                {
                    var config = db.AttendanceImportSettings.FirstOrDefault();
                    if (config == null)
                    {
                        // The Access fields are saved from the combo boxes' Text, which is the
                        // displayed text of the selected item.
                        db.AttendanceImportSettings.Add(new AttendanceImportSetting
                        {
                            ImportType = "A",
                            AccessMdbPath = txtAccessMDBPath.Text,
                            AccessMdwPath = txtAccessMDWPath.Text,
                            AccessTable = cmbAccessLogTable.Text,
                            AccessUsername = txtAccessUser.Text,
                            AccessPassword = txtAccessPassword.Password,
                            AcceseCodeColumn = cmbAccessECodeCol.Text,
                            AccessDateTimeColumn = cmbAccessDateTimeCol.Text,
                        });
                        db.SaveChanges();
                    }
                    else
                    {
                        // Only ImportType and the Access fields are overwritten. Text-format
                        // fields from earlier saves stay in the row.
                        config.ImportType = "A";
                        config.AccessMdbPath = txtAccessMDBPath.Text;
                        config.AccessMdwPath = txtAccessMDWPath.Text;
                        config.AccessTable = cmbAccessLogTable.Text;
                        config.AccessUsername = txtAccessUser.Text;
                        config.AccessPassword = txtAccessPassword.Password;
                        config.AcceseCodeColumn = cmbAccessECodeCol.Text;
                        config.AccessDateTimeColumn = cmbAccessDateTimeCol.Text;
                        db.Entry(config).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                    }
                }
                EnVar.toastNotifier.ShowSuccess("Settings successfully updated.");
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winAttendanceImportSettings | btnSaveAccess_Click | " + ex.Message);
                // Unlike the other save handlers, this one includes the exception message in the
                // error dialog.
                MessageBox.Show("A problem occurred while saving.\n" + ex.Message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the first open MainWindow before this window closes. First throws
            // if no MainWindow is open.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            this.Close();
        }
    }
}
