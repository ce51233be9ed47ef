/*
 * Builds a monthly salary register for one pay period, shows it in a data grid, and turns the same
 * figures into an Excel export, a printed register or per-employee salary slips. Window_Loaded
 * picks the latest period, and the previous/next buttons move between periods. btnGenerate_Click
 * reads the attendance summaries, salary lines, fixed salaries and master names, and fills the
 * shared DataTable along with the ordered SalComps and SalDeds lists. The grid, the Excel export,
 * the register and the slips all read that shared state. Generate must therefore run before the
 * other outputs have anything to show, and the period buttons empty the rows again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using lorvonex.Classes;
using lorvonex.Models;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winRptSalaryRegister.xaml
    /// </summary>
    public partial class winRptSalaryRegister : UserControl
    {
        /// <summary>
        /// The period currently selected; every handler reads its Id or Name, and a null value
        /// makes the period and generate buttons return without doing anything.
        /// </summary>
        Period period;
        /// <summary>
        /// The layout chosen in the register dialog, either the built-in all-fields format (Id 0)
        /// or a row read from SalaryRegisterFormats; its boolean flags decide which lines each
        /// printed column carries.
        /// </summary>
        SalaryRegisterFormat salformat;

        //Styles for Header and Gridcell
        static Style styleHeaderDefault, styleHeaderRight;
        /// <summary>
        /// Static, so all instances share them; Window_Loaded rebuilds all four each time the
        /// control loads, before any grid columns are generated.
        /// </summary>
        static Style styleCellDefault, styleCellRight;

        /// <summary>
        /// Rebuilt by each Generate run with one row per employee; its columns are added in display
        /// order, and that order drives both the grid columns and the printed captions.
        /// </summary>
        private DataTable table = new DataTable();
        /// <summary>
        /// Earning components that appear in the period, in SortId then Name order; the
        /// per-component column names and the register and slip loops all follow this order, so
        /// captions and values line up.
        /// </summary>
        private List<CompDedDTO> SalComps = new List<CompDedDTO>();
        /// <summary>
        /// Deductions present in the period's salary lines, ordered like SalComps; each one owns a
        /// single "ded_&lt;id&gt;" column.
        /// </summary>
        private List<CompDedDTO> SalDeds = new List<CompDedDTO>();

        /// <summary>
        /// Flat copy of a component or deduction row; cdtype holds the component or deduction type
        /// code, tested below for "F", "T", "R" and "C".
        /// </summary>
        private class CompDedDTO
        {
            public int id { get; set; }
            public string cdtype { get; set; }
            public string alias { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Per-employee snapshot built during Generate, combining employee master data with the
        /// names resolved from the work profile in force at period end.
        /// </summary>
        private class EmpInfo
        {
            public int empid;
            public string empcode;
            public string empname;
            public DateTime dob;
            public DateTime doj;
            /// <summary>
            /// Nullable because an employee who has not exited has no exit date; it becomes an
            /// empty string in the table.
            /// </summary>
            public DateTime? doe;
            public string location;
            public string costcenter;
            public string department;
            public string designation;
            public string esino;
            public string uan;
            public string pan;
        }

        public winRptSalaryRegister()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the control loads: it builds the four grid styles, then selects the period
        /// with the latest end date as the starting period.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Style header and cell alignments by code, since only Binding is allowed in xaml
            styleHeaderDefault = new Style(typeof(DataGridColumnHeader));
            // Right-aligned header style based on the empty default; gridData_AutoGeneratingColumn
            // hands it to numeric columns only.
            styleHeaderRight = new Style(typeof(DataGridColumnHeader));
            styleHeaderRight.BasedOn = styleHeaderDefault;
            styleHeaderRight.Setters.Add(new Setter(DataGridColumnHeader.HorizontalAlignmentProperty, HorizontalAlignment.Right));
            styleHeaderRight.Setters.Add(new Setter(DataGridColumnHeader.PaddingProperty, new Thickness(20, 0, 20, 0))); //L,U,R,L

            // The cell styles follow the same pattern, so number cells can sit right-aligned under
            // their right-aligned headers.
            styleCellDefault = new Style(typeof(DataGridCell));
            styleCellRight = new Style(typeof(DataGridCell));
            styleCellRight.BasedOn = styleCellDefault;
            styleCellRight.Setters.Add(new Setter(DataGridCell.HorizontalAlignmentProperty, HorizontalAlignment.Right));
            styleCellRight.Setters.Add(new Setter(DataGridCell.PaddingProperty, new Thickness(20, 20, 20, 20)));

            //Get Period details
            try
            {
                using (var db = new AppDbContext())
                {
                    // Newest period by DateEnd; FirstOrDefault yields null when the table is
                    // empty, and the other handlers then return at their null checks.
                    period = db.Periods.OrderByDescending(a => a.DateEnd).FirstOrDefault();
                    lblperiod.Content = period.Name;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported, and the control stays open with whatever period
                // value was reached.
                Logger.LogIt("error", "winRptSalaryRegister | Window_Loaded | " + ex.Message);
                MessageBox.Show("A problem occurred while loading period. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        //To display Column Caption instead of Column Name
        //To align Column Header and Cell Text to the right
        private void gridData_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Fires once per DataTable column when the grid binds to table.DefaultView;
            // e.PropertyName is the column name, so the column's Caption (for example "Cost
            // Center" for "costcenter") becomes the visible header.
            e.Column.Header = table.Columns[e.PropertyName].Caption;
            // Prefix carries no data here; AddColumn sets it to "x" for decimal columns only, and
            // that marker selects the right-aligned header and cell styles.
            e.Column.HeaderStyle = (table.Columns[e.PropertyName].Prefix == "x" ? styleHeaderRight : styleHeaderDefault);
            e.Column.CellStyle = (table.Columns[e.PropertyName].Prefix == "x" ? styleCellRight : styleCellDefault);
        }

        //Previous Period
        private void btnPreviousPeriod_Click(object sender, RoutedEventArgs e)
        {
            // Without a current period there is no Id to step back from.
            if (period == null) return;

            // A returned id of 0 is treated as no earlier period, so the selection stays
            // unchanged.
            int periodid = DbFunctions.GetPreviousPeriod(period.Id);
            if (periodid != 0)
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(periodid);
                    if (period != null)
                    {
                        lblperiod.Content = period.Name;
                        // Unbinding and clearing the rows keeps the previous period's figures from
                        // showing under the new period name; the columns stay, but the register
                        // and slip checks see zero rows until Generate runs again.
                        gridData.ItemsSource = null;
                        table.Rows.Clear();
                    }
                }
            }
        }

        //Next Period
        private void btnNextPeriod_Click(object sender, RoutedEventArgs e)
        {
            if (period == null) return;

            // Mirrors the previous-period handler: 0 means there is no later period, and a found
            // period clears the grid rows.
            int periodid = DbFunctions.GetNextPeriod(period.Id);
            if (periodid != 0)
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(periodid);
                    if (period != null)
                    {
                        lblperiod.Content = period.Name;
                        gridData.ItemsSource = null;
                        table.Rows.Clear();
                    }
                }
            }
        }

        //Generate
        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            // Generate rebuilds table, SalComps and SalDeds from scratch for the selected period
            // and binds the result to the grid.
            if (period == null) return;

            try
            {
                // Unbinding before replacing the table means the grid never holds a view of the
                // old table while new columns are being created.
                gridData.ItemsSource = null;
                table = new DataTable();
                SalComps = new List<CompDedDTO>();
                SalDeds = new List<CompDedDTO>();

                using (var db = new AppDbContext())
                {
                    // All summaries and salary lines for the period are loaded once and then
                    // filtered per employee in memory; each summary row brings one employee into
                    // the register.
                    var summaries = db.MonthSummaries.Where(a => a.PeriodId == period.Id).ToList();
                    var lines = db.MonthSalaries.Where(a => a.PeriodId == period.Id).ToList();
                    var locations = db.Locations.ToDictionary(a => a.Id, a => a.Name);
                    var costcenters = db.CostCenters.ToDictionary(a => a.Id, a => a.Name);
                    var departments = db.Departments.ToDictionary(a => a.Id, a => a.Name);
                    var designations = db.Designations.ToDictionary(a => a.Id, a => a.Name);
                    // Returns the master name for a nullable id, or an empty string when the id is
                    // null or missing from the dictionary, so a missing work profile leaves blank
                    // cells instead of failing.
                    string NameOf(Dictionary<int, string> names, int? id) => id != null && names.ContainsKey((int)id) ? names[(int)id] : "";

                    //Employees of the period with the work profile and the salary in force
                    var emps = new List<EmpInfo>();
                    // Maps employee id to the salary rows in force at period end; every employee
                    // added to emps also gets an entry, so the lookup during row building always
                    // finds a key.
                    var fixeds = new Dictionary<int, List<Salary>>();
                    foreach (var ms in summaries)
                    {
                        // A summary whose employee no longer exists is skipped entirely, and no
                        // row is produced for it.
                        var emp = db.Employees.Find(ms.EmployeeId);
                        if (emp == null) continue;
                        // Takes the most recent work profile starting on or before period end;
                        // with profiles starting 1 Jan and 1 Jun and a period ending 30 Apr, the 1
                        // Jan profile is used.
                        var wp = db.WorkProfiles.Where(a => a.EmployeeId == emp.Id && a.StartDate <= period.DateEnd).OrderByDescending(a => a.StartDate).FirstOrDefault();
                        emps.Add(new EmpInfo
                        {
                            empid = emp.Id,
                            empcode = emp.EmployeeCode,
                            empname = emp.DisplayName,
                            dob = emp.DateOfBirth,
                            doj = emp.DateOfJoining,
                            doe = emp.DateOfExit,
                            location = NameOf(locations, wp?.LocationId),
                            costcenter = NameOf(costcenters, wp?.CostCenterId),
                            department = NameOf(departments, wp?.DepartmentId),
                            designation = NameOf(designations, wp?.DesignationId),
                            esino = emp.EsiNo,
                            uan = emp.Uan,
                            pan = emp.Pan
                        });
                        // Salary rows can carry several start dates; only those starting on or
                        // before period end are candidates.
                        var salaries = db.Salaries.Where(a => a.EmployeeId == emp.Id && a.StartDate <= period.DateEnd).ToList();
                        // DefaultIfEmpty gives DateTime's default value when the employee has no
                        // salary rows, so Max does not throw and the filter below returns an empty
                        // list.
                        var salstart = salaries.Select(a => a.StartDate).DefaultIfEmpty().Max();
                        // Every row sharing the latest start date forms the salary in force, one
                        // row per component; with starts on 1 Jan and 1 Apr, only the 1 Apr rows
                        // are kept.
                        fixeds[emp.Id] = salaries.Where(a => a.StartDate == salstart).ToList();
                    }

                    //Components and deductions paid in the period or in the fixed salaries
                    var compids = lines.Where(a => a.ComponentId != null).Select(a => (int)a.ComponentId)
                        .Union(fixeds.Values.SelectMany(a => a).Select(a => a.ComponentId)).ToList();
                    // Deductions come only from the period's salary lines; Distinct stops a
                    // deduction paid to several employees from producing duplicate columns.
                    var dedids = lines.Where(a => a.DeductionId != null).Select(a => (int)a.DeductionId).Distinct().ToList();
                    // The ids in compids come from both paid lines and fixed salaries (Union
                    // removes duplicates), so a component that is fixed but earned nothing still
                    // gets its columns, with zero earned.
                    SalComps = db.Components.Where(a => compids.Contains(a.Id)).OrderBy(a => a.SortId).ThenBy(a => a.Name)
                        .Select(a => new CompDedDTO { id = a.Id, cdtype = a.CompType, alias = a.Alias, name = a.Name }).ToList();
                    SalDeds = db.Deductions.Where(a => dedids.Contains(a.Id)).OrderBy(a => a.SortId).ThenBy(a => a.Name)
                        .Select(a => new CompDedDTO { id = a.Id, cdtype = a.DedType, alias = a.Alias, name = a.Name }).ToList();

                    //Columns: Caption is the header, Prefix "x" a right aligned column
                    void AddColumn(string name, string caption, Type type)
                    {
                        // Adds one typed column; the name is the key that rows and printing use,
                        // and the caption is what the grid shows.
                        var dc = table.Columns.Add(name, type);
                        dc.Caption = caption;
                        // Marks every decimal column with "x" so the grid right-aligns it; string
                        // columns keep the default styles.
                        if (type == typeof(decimal)) dc.Prefix = "x";
                    }
                    AddColumn("empcode", "Code", typeof(string));
                    AddColumn("empname", "Name", typeof(string));
                    AddColumn("location", "Location", typeof(string));
                    AddColumn("costcenter", "Cost Center", typeof(string));
                    AddColumn("department", "Department", typeof(string));
                    AddColumn("designation", "Designation", typeof(string));
                    // Dates are stored as preformatted strings, so the grid, the export and both
                    // printouts show the same text.
                    AddColumn("dob", "DOB", typeof(string));
                    AddColumn("doj", "DOJ", typeof(string));
                    AddColumn("doe", "DOE", typeof(string));
                    AddColumn("esino", "ESI No.", typeof(string));
                    AddColumn("uan", "UAN", typeof(string));
                    AddColumn("pan", "PAN", typeof(string));
                    AddColumn("totaldays", "Total Days", typeof(decimal));
                    AddColumn("presents", "Presents", typeof(decimal));
                    AddColumn("absents", "Absents", typeof(decimal));
                    AddColumn("weekoffs", "Week Offs", typeof(decimal));
                    AddColumn("paidleaves", "Paid Leaves", typeof(decimal));
                    AddColumn("unpaidleaves", "Unpaid Leaves", typeof(decimal));
                    AddColumn("paiddays", "Paid Days", typeof(decimal));
                    AddColumn("unpaiddays", "Unpaid Days", typeof(decimal));
                    // Each component gets three columns keyed by its id (fixed, units, earned);
                    // for alias "BASIC" with id 3 these are "comp_fixed_3", "comp_units_3" and
                    // "comp_earned_3".
                    foreach (CompDedDTO c in SalComps)
                    {
                        AddColumn("comp_fixed_" + c.id.ToString(), c.alias + " Fixed", typeof(decimal));
                        AddColumn("comp_units_" + c.id.ToString(), c.alias + " Units", typeof(decimal));
                        AddColumn("comp_earned_" + c.id.ToString(), c.alias, typeof(decimal));
                    }
                    foreach (CompDedDTO d in SalDeds)
                        AddColumn("ded_" + d.id.ToString(), d.alias, typeof(decimal));
                    AddColumn("salgross", "Gross", typeof(decimal));
                    AddColumn("salearned", "Earned", typeof(decimal));
                    AddColumn("salded", "Deductions", typeof(decimal));
                    AddColumn("salnet", "Net", typeof(decimal));

                    //Rows
                    prog1.Maximum = Math.Max(emps.Count, 1);
                    // The maximum set just above is at least 1, so the progress bar keeps a valid
                    // range even when no employee was found.
                    prog1.Value = 0;
                    // Rows are added in employee-code order; the printouts later re-sort through
                    // DefaultView.
                    foreach (EmpInfo ei in emps.OrderBy(a => a.empcode))
                    {
                        // The summary row that brought this employee in is found again by employee
                        // id; First takes the earliest match if an employee has more than one.
                        var ms = summaries.First(a => a.EmployeeId == ei.empid);
                        var emplines = lines.Where(a => a.EmployeeId == ei.empid).ToList();
                        DataRow row = table.NewRow();
                        row["empcode"] = ei.empcode;
                        row["empname"] = ei.empname;
                        row["location"] = ei.location;
                        row["costcenter"] = ei.costcenter;
                        row["department"] = ei.department;
                        row["designation"] = ei.designation;
                        // The invariant format info keeps "/" as a literal separator in any
                        // culture; 5 March 1990 becomes "05/03/1990".
                        row["dob"] = ei.dob.ToString("dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                        row["doj"] = ei.doj.ToString("dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                        // An open-ended employee gets an empty string, which the slip printout
                        // tests to decide whether to show the Date of Exit line.
                        row["doe"] = ei.doe != null ? ei.doe.Value.ToString("dd/MM/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo) : "";
                        row["esino"] = ei.esino;
                        row["uan"] = ei.uan;
                        row["pan"] = ei.pan;
                        row["totaldays"] = ms.TotalDays;
                        row["presents"] = ms.Presents;
                        row["absents"] = ms.Absents;
                        row["weekoffs"] = ms.WeekOffs;
                        row["paidleaves"] = ms.PaidLeaves;
                        row["unpaidleaves"] = ms.UnpaidLeaves;
                        row["paiddays"] = ms.PaidDays;
                        row["unpaiddays"] = ms.UnpaidDays;

                        // Running totals per employee: gross from fixed amounts, earned from paid
                        // component lines, ded from deduction lines.
                        decimal gross = 0, earned = 0, ded = 0;
                        foreach (CompDedDTO c in SalComps)
                        {
                            // Sum over an empty sequence is 0, so a component the employee does
                            // not have shows 0 in all three of its columns.
                            var fixedamt = fixeds[ei.empid].Where(a => a.ComponentId == c.id).Sum(a => a.Amount);
                            var earnedamt = emplines.Where(a => a.ComponentId == c.id).Sum(a => a.Amount);
                            row["comp_fixed_" + c.id.ToString()] = fixedamt;
                            // Units are summed from the same salary lines as the earned amount for
                            // this component.
                            row["comp_units_" + c.id.ToString()] = emplines.Where(a => a.ComponentId == c.id).Sum(a => a.Units);
                            row["comp_earned_" + c.id.ToString()] = earnedamt;
                            // Only type "F" components add their fixed amount to gross, while
                            // every component's earned amount adds to earned.
                            if (c.cdtype == "F") gross += fixedamt;
                            earned += earnedamt;
                        }
                        foreach (CompDedDTO d in SalDeds)
                        {
                            var dedamt = emplines.Where(a => a.DeductionId == d.id).Sum(a => a.Amount);
                            row["ded_" + d.id.ToString()] = dedamt;
                            ded += dedamt;
                        }
                        row["salgross"] = gross;
                        row["salearned"] = earned;
                        row["salded"] = ded;
                        // Net is earned minus deductions; for example, Basic (F) fixed 10000
                        // earned 9000, an hourly component earned 500 and PF 1080 give gross
                        // 10000, earned 9500, ded 1080, net 8420.
                        row["salnet"] = earned - ded;
                        table.Rows.Add(row);
                        prog1.Value++;
                    }
                }

                // Binding the view triggers gridData_AutoGeneratingColumn once per column, in the
                // order the columns were added.
                gridData.ItemsSource = table.DefaultView;
            }
            catch (Exception ex)
            {
                // The message includes the exception text; the grid stays unbound because
                // ItemsSource is set only after the table is fully built.
                Logger.LogIt("error", "winRptSalaryRegister | btnGenerate_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        //Export Excel
        private void btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Checks the grid, not the table, because the export reads the bound grid.
            if (gridData.ItemsSource == null || gridData.Items.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Exports the grid with "#,##0.00" as the number format and the period name in the
            // file name; an empty path signals failure.
            var filepath = ExportExcel.FromDataGrid(gridData, "Salary_Register_" + period.Name, "#,##0.00");
            // UseShellExecute lets the operating system open the file with its associated
            // application.
            if (!String.IsNullOrEmpty(filepath)) System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filepath) { UseShellExecute = true });
            else MessageBox.Show("Unable to generate report. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        //Salary Register
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // Register needs rows from a completed Generate; after a period change the rows are
            // cleared, so this check fails until Generate runs again.
            if (table == null || table.Rows.Count == 0 || table.Columns.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //Open Dialog
            //** without owner, the show dialog goes off somewhere
            var mainwindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // The main window is set as owner so the modal dialog appears over it.
            var dialog = new winRptSalaryRegisterDialog { Owner = mainwindow };
            // A false result means the dialog was cancelled, so nothing is printed.
            if (dialog.ShowDialog() == false) return;

            int RecordCount = dialog.RecordCount;
            bool SortByCode = dialog.SortByCode;

            // FormatId 0 selects a built-in format with every field flag set, so every field line
            // is printed.
            if (dialog.FormatId == 0)
            {
                //Use Default
                salformat = new SalaryRegisterFormat()
                {
                    Id = 0,
                    Name = "Default",
                    IsDefault = true,
                    Absents = true,
                    CostCenter = true,
                    DateOfBirth = true,
                    DateOfExit = true, 
                    DateOfJoining = true,
                    Department = true,
                    Designation = true,
                    EmpCode = true,
                    EmpName = true,
                    EsiNo = true,
                    Location = true,
                    PaidDays = true,
                    PaidLeaves = true, 
                    PAN = true,
                    Presents = true,
                    TotalDays = true,
                    UAN = true,
                    UnpaidDays = true,
                    UnpaidLeaves = true,
                    WeekOffs = true
                };
            }
            else
            {
                //Read Format
                try
                {
                    using (var db = new AppDbContext())
                    {
                        // Find returns null for an unknown id, and the null check below reports
                        // that case.
                        salformat = db.SalaryRegisterFormats.Find(dialog.FormatId);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogIt("error", "winRptSalaryRegister | btnRegister_Click (Selecting Format) | " + ex.Message);
                    MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            dialog.Close();

            // Every field line below reads salformat flags, so printing stops here if no format is
            // available.
            if (salformat == null)
            {
                MessageBox.Show("Please select a salary register format.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Page heading rows: the company name as title, the period line as subtitle, then a
            // blank separator.
            List<PrintHelper.RowData> headerrows = new List<PrintHelper.RowData>
            {
                new PrintHelper.RowData 
                {
                    columns = new List<PrintHelper.ColumnData> 
                    { 
                        new PrintHelper.ColumnData() { text = EnVar.CompanyName, alignment = 1, width = 80, fontstyle = PrintHelper.FontStyle.Title } 
                    }
                },

                new PrintHelper.RowData 
                {
                    columns = new List<PrintHelper.ColumnData> 
                    { 
                        new PrintHelper.ColumnData() { text = "Salary Register for the month of " + period.Name, alignment = 1, width = 80, fontstyle = PrintHelper.FontStyle.SubTitle } 
                    }
                },

                //Separator
                new PrintHelper.RowData { lineSeparator = true, lineSeparatorCharacter = " " }
            };

            //Comps and Deds
            var comps = "";
            var compsfixed = "";
            var deds = "";
            // The caption lists come from table column order, which follows SalComps order, so
            // each caption sits on the same line as its amount in the data rows.
            foreach (DataColumn dc in table.Columns)
            {
                if (dc.ColumnName.Contains("comp_earned_"))
                {
                    compsfixed += dc.Caption + "\n";
                    comps += dc.Caption + "\n";
                }
            }
            // Matches only "ded_<id>" columns; "salded" does not contain "ded_", so the total
            // column is not listed.
            foreach (DataColumn dc in table.Columns)
            {
                if (dc.ColumnName.Contains("ded_"))
                    deds += dc.Caption + "\n";
            }

            //Table Header rows
            var tableheader = new List<PrintHelper.RowData>();
            // Group captions across the top; this row uses the same widths, in the same order, as
            // the data row columns built in the loop.
            tableheader.Add(new PrintHelper.RowData //TableHeaderRow
            {
                columns = new List<PrintHelper.ColumnData>
                {
                    new PrintHelper.ColumnData() { text = "", alignment = 0, width = 5, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = "Basic Details", alignment = 0, width = 20, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = "HR Info", alignment = 0, width = 10, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = "Days", alignment = 0, width = 5, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = "Gross Salary", alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = "Earnings", alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = "Units", alignment = 2, width = 5, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = "Deductions", alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = "Totals", alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold }
                }
            });
            tableheader.Add(new PrintHelper.RowData //TableHeaderRow Separator
            {
                lineSeparator = true,
                lineSeparatorCharacter = "-"
            });
            // Field-caption row: each cell joins one label per enabled flag with "\n", in the same
            // order the loop appends values, so label n matches value line n.
            tableheader.Add(new PrintHelper.RowData //TableHeaderRow Field captions
            {
                columns = new List<PrintHelper.ColumnData>
                {
                    new PrintHelper.ColumnData() { text = "SR", alignment = 0, width = 5, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData()
                    {
                        text = (salformat.EmpName ? "Employee Name\n" : "")
                            + (salformat.EmpCode ? "Employee Code\n" : "")
                            + (salformat.Location ? "Location\n" : "")
                            + (salformat.CostCenter ? "Cost Center\n" : "")
                            + (salformat.Department ? "Department\n" : "")
                            + (salformat.Designation ? "Designation" : ""),
                        alignment = 0,
                        width = 20,
                        fontstyle = PrintHelper.FontStyle.Bold
                    },
                    new PrintHelper.ColumnData()
                    {
                        text = (salformat.DateOfBirth ? "DOB\n" : "")
                            + (salformat.DateOfJoining ? "DOJ\n" : "")
                            + (salformat.DateOfExit ? "DOE\n" : "")
                            + (salformat.EsiNo ? "ESI\n" : "")
                            + (salformat.UAN ? "UAN\n" : "")
                            + (salformat.PAN ? "PAN\n" : ""),
                        alignment = 0,
                        width = 10,
                        fontstyle = PrintHelper.FontStyle.Bold
                    },
                    new PrintHelper.ColumnData()
                    {
                        text = (salformat.TotalDays ? "TD\n" : "")
                            + (salformat.Presents ? "P\n" : "")
                            + (salformat.Absents ? "A\n" : "")
                            + (salformat.WeekOffs ? "WO\n" : "")
                            + (salformat.PaidLeaves ? "PL\n" : "")
                            + (salformat.UnpaidLeaves ? "UL\n" : "")
                            + (salformat.PaidDays ? "PD\n" : "")
                            + (salformat.UnpaidDays ? "UD\n" : ""),
                        alignment = 0,
                        width = 5,
                        fontstyle = PrintHelper.FontStyle.Bold
                    },
                    new PrintHelper.ColumnData() { text = comps, alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = compsfixed, alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = "", alignment = 2, width = 5, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = deds, alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold },
                    new PrintHelper.ColumnData() { text = "Earnings\nDeductions\nNet Earnings", alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold }
                }
            });
            tableheader.Add(new PrintHelper.RowData //TableHeaderRow Separator
            {
                lineSeparator = true,
                lineSeparatorCharacter = "-"
            });

            List<PrintHelper.RowData> datarows = new List<PrintHelper.RowData>();

            int recordcounter = 0;

            // Sorting the default view by code or name sets the print order; rows are read through
            // DefaultView[rowno], so rowno follows the sorted order.
            table.DefaultView.Sort = (SortByCode ? "empcode" : "empname");
            // The view has no row filter, so its count equals table.Rows.Count and every index is
            // valid.
            for (int rowno = 0; rowno < table.Rows.Count; rowno++)
            {
                //Basic Details
                PrintHelper.ColumnData colno = new PrintHelper.ColumnData {
                    alignment = 0,
                    text = (rowno + 1).ToString(),
                    width = 5
                };

                // Basic Details: one line per enabled flag, in the same order as the caption cell.
                var sval = "";
                if (salformat.EmpName) sval += table.DefaultView[rowno]["empname"].ToString() + "\n";
                if (salformat.EmpCode) sval += table.DefaultView[rowno]["empcode"].ToString() + "\n";
                if (salformat.Location) sval += table.DefaultView[rowno]["location"].ToString() + "\n";
                if (salformat.CostCenter) sval += table.DefaultView[rowno]["costcenter"].ToString() + "\n";
                if (salformat.Department) sval += table.DefaultView[rowno]["department"].ToString() + "\n";
                if (salformat.Designation) sval += table.DefaultView[rowno]["designation"].ToString() + "\n";
                PrintHelper.ColumnData colbasic = new PrintHelper.ColumnData
                { 
                    alignment = 0,
                    text = sval,
                    width = 20
                };

                //HR Info
                sval = "";
                // HR Info values follow the DOB, DOJ, DOE, ESI, UAN, PAN caption order; an empty
                // DOE still adds a blank line, so later lines keep their positions.
                if (salformat.DateOfBirth) sval += table.DefaultView[rowno]["dob"].ToString() + "\n";
                if (salformat.DateOfJoining) sval += table.DefaultView[rowno]["doj"].ToString() + "\n";
                if (salformat.DateOfExit) sval += table.DefaultView[rowno]["doe"].ToString() + "\n";
                if (salformat.EsiNo) sval += table.DefaultView[rowno]["esino"].ToString() + "\n";
                if (salformat.UAN) sval += table.DefaultView[rowno]["uan"].ToString() + "\n";
                if (salformat.PAN) sval += table.DefaultView[rowno]["pan"].ToString() + "\n";
                PrintHelper.ColumnData colhrinfo = new PrintHelper.ColumnData { 
                    alignment = 0,
                    text = sval,
                    width = 10
                };

                //Days
                sval = "";
                // Day counts print their raw decimal text, while money columns below go through
                // FormatNumber with 2 decimals.
                if (salformat.TotalDays) sval += table.DefaultView[rowno]["totaldays"].ToString() + "\n";
                if (salformat.Presents) sval += table.DefaultView[rowno]["presents"].ToString() + "\n";
                if (salformat.Absents) sval += table.DefaultView[rowno]["absents"].ToString() + "\n";
                if (salformat.WeekOffs) sval += table.DefaultView[rowno]["weekoffs"].ToString() + "\n";
                if (salformat.PaidLeaves) sval += table.DefaultView[rowno]["paidleaves"].ToString() + "\n";
                if (salformat.UnpaidLeaves) sval += table.DefaultView[rowno]["unpaidleaves"].ToString() + "\n";
                if (salformat.PaidDays) sval += table.DefaultView[rowno]["paiddays"].ToString() + "\n";
                if (salformat.UnpaidDays) sval += table.DefaultView[rowno]["unpaiddays"].ToString() + "\n";
                PrintHelper.ColumnData coldays = new PrintHelper.ColumnData { 
                    alignment = 0,
                    text = sval,
                    width = 5
                };

                //Components
                var scompsearned = "";
                var scompsfixed = "";
                var scompsunits = "";
                // Every component adds exactly one line to each of the fixed, units and earned
                // strings (a value or "-"), which keeps the three columns aligned line by line.
                foreach (CompDedDTO c in this.SalComps)
                {
                    if (c.cdtype == "F")
                        scompsfixed += Functions.FormatNumber(table.DefaultView[rowno]["comp_fixed_" + c.id.ToString()].ToString(), 2) + "\n";
                    else
                        scompsfixed += "-\n";

                    // Units are printed only for component types "T", "R" and "C"; every other
                    // type gets "-".
                    if (c.cdtype == "T" || c.cdtype == "R" || c.cdtype == "C")
                        scompsunits += Functions.FormatNumber(table.DefaultView[rowno]["comp_units_" + c.id.ToString()].ToString(), 2) + "\n";
                    else
                        scompsunits += "-\n";

                    scompsearned += Functions.FormatNumber(table.DefaultView[rowno]["comp_earned_" + c.id.ToString()].ToString(), 2) + "\n";
                }
                PrintHelper.ColumnData colfixed = new PrintHelper.ColumnData
                { 
                    alignment = 2,
                    text = scompsfixed,
                    width = 10
                };
                PrintHelper.ColumnData colearned = new PrintHelper.ColumnData
                { 
                    alignment = 2,
                    text = scompsearned,
                    width = 10
                };
                PrintHelper.ColumnData colunits = new PrintHelper.ColumnData
                {
                    alignment = 2,
                    text = scompsunits,
                    width = 5
                };

                sval = "";
                foreach (CompDedDTO d in this.SalDeds)
                {
                    // One formatted amount per deduction, in SalDeds order, matching the deds
                    // caption list.
                    sval += Functions.FormatNumber(table.DefaultView[rowno]["ded_" + d.id.ToString()].ToString(), 2) + "\n";
                }
                PrintHelper.ColumnData coldeds = new PrintHelper.ColumnData
                { 
                    alignment = 2,
                    text = sval,
                    width = 10
                };

                // Totals column stacks earned, deductions and net in the order of its
                // "Earnings\nDeductions\nNet Earnings" caption.
                sval = "";
                sval += Functions.FormatNumber(table.DefaultView[rowno]["salearned"].ToString(), 2) + "\n";
                sval += Functions.FormatNumber(table.DefaultView[rowno]["salded"].ToString(), 2) + "\n";
                sval += Functions.FormatNumber(table.DefaultView[rowno]["salnet"].ToString(), 2) + "\n";
                PrintHelper.ColumnData colnets = new PrintHelper.ColumnData
                { 
                    alignment = 2,
                    text = sval,
                    width = 10,
                    fontstyle = PrintHelper.FontStyle.Bold
                };

                // The order of columns here must match the widths of the header rows for the
                // printed grid to line up.
                datarows.Add(new PrintHelper.RowData
                {
                    columns = new List<PrintHelper.ColumnData> { colno, colbasic, colhrinfo, coldays, colfixed, colearned, colunits, coldeds, colnets }
                });

                //Separator
                datarows.Add(new PrintHelper.RowData
                {
                    lineSeparator = true,
                    lineSeparatorCharacter = "-"
                });
                
                // A page break follows every RecordCount employees; with RecordCount 3, breaks
                // come after rows 3, 6 and 9. A count of 0 or less never matches, so no breaks are
                // added.
                recordcounter++;
                if (RecordCount == recordcounter)
                {
                    //Page break
                    datarows.Add(new PrintHelper.RowData
                    {
                        pageBreak = true
                    });

                    //Reset counter
                    recordcounter = 0;
                }
            }

            //Print
            PrintHelper printhelper = new PrintHelper(10);
            // The header rows, table header rows and data rows are handed to PrintHelper, and
            // output goes to the PDF destination.
            printhelper.DocumentName = "Salary Register";
            printhelper.HeaderRows = headerrows;
            printhelper.TableHeaderRows = tableheader;
            printhelper.DataRows = datarows;
            printhelper.Print(PrintHelper.Destination.Pdf);
        
        }

        //Salary Slips
        private void btnSlips_Click(object sender, RoutedEventArgs e)
        {
            // Slips read the same table as the register, so Generate must have produced rows for
            // the current period.
            if (table == null || table.Rows.Count == 0 || table.Columns.Count == 0)
            {
                MessageBox.Show("No data found to generate report.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //Open Dialog
            //** without owner, the show dialog goes off somewhere
            var mainwindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // The slip dialog supplies only records per page and sort order; slips use no format
            // selection.
            var dialog = new winRptSalarySlipDialog { Owner = mainwindow };
            if (dialog.ShowDialog() == false) return;

            int RecordCount = dialog.RecordCount;
            bool SortByCode = dialog.SortByCode;
            dialog.Close();

            List<PrintHelper.RowData> datarows = new List<PrintHelper.RowData>();

            int recordcounter = 0;

            // Print order comes from the sorted default view, as in the register.
            table.DefaultView.Sort = (SortByCode ? "empcode" : "empname");
            for (int rowno = 0; rowno < table.Rows.Count; rowno++)
            {
                // Every slip repeats the company title and subtitle inside the data rows, because
                // the slips use no shared table header.
                datarows.Add(new PrintHelper.RowData
                {
                    columns = new List<PrintHelper.ColumnData> 
                    { 
                        new PrintHelper.ColumnData() { text = EnVar.CompanyName, alignment = 1, width = 80, fontstyle = PrintHelper.FontStyle.Title } 
                    }
                });

                datarows.Add(new PrintHelper.RowData
                {
                    columns = new List<PrintHelper.ColumnData> 
                    { 
                        new PrintHelper.ColumnData() { text = "Salary Slip for the month of " + period.Name, alignment = 1, width = 80, fontstyle = PrintHelper.FontStyle.SubTitle } 
                    }
                });

                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = " " 
                });
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = "-" 
                });

                // Label column paired with col2; the six labels match the six values appended
                // below, in the same order.
                PrintHelper.ColumnData col1 = new PrintHelper.ColumnData
                {
                    alignment = 0,
                    text = "Employee Name\nEmployee Code\nLocation\nCost Center\nDepartment\nDesignation",
                    width = 15
                };
                var s = "";
                s += table.DefaultView[rowno]["empname"].ToString() + "\n";
                s += table.DefaultView[rowno]["empcode"].ToString() + "\n";
                s += table.DefaultView[rowno]["location"].ToString() + "\n";
                s += table.DefaultView[rowno]["costcenter"].ToString() + "\n";
                s += table.DefaultView[rowno]["department"].ToString() + "\n";
                s += table.DefaultView[rowno]["designation"].ToString() + "\n";
                PrintHelper.ColumnData col2 = new PrintHelper.ColumnData
                { 
                    alignment = 0,
                    text = s,
                    width = 20
                };

                // The Date of Exit label is added only when the row has an exit date, so the label
                // list and the value list stay the same length.
                var ttlresignedon = String.IsNullOrEmpty(table.DefaultView[rowno]["doe"].ToString()) ? "" : "Date of Exit\n";
                PrintHelper.ColumnData col3 = new PrintHelper.ColumnData
                { 
                    alignment = 0,
                    text = "Date of Birth\nDate of Joining\n" + ttlresignedon + "ESI No.\nUAN\nPAN",
                    width = 15
                };
                s = "";
                s += table.DefaultView[rowno]["dob"].ToString() + "\n";
                s += table.DefaultView[rowno]["doj"].ToString() + "\n";
                // Uses the same empty test as the label so the DOE value line appears exactly when
                // its label does.
                s += String.IsNullOrEmpty(table.DefaultView[rowno]["doe"].ToString()) ? "" : table.DefaultView[rowno]["doe"].ToString() + "\n";
                s += table.DefaultView[rowno]["esino"].ToString() + "\n";
                s += table.DefaultView[rowno]["uan"].ToString() + "\n";
                s += table.DefaultView[rowno]["pan"].ToString() + "\n";
                PrintHelper.ColumnData col4 = new PrintHelper.ColumnData
                { 
                    alignment = 0,
                    text = s,
                    width = 15
                };

                // Unlike the register, the slip lists six day counts and leaves out paid and
                // unpaid leaves.
                PrintHelper.ColumnData col5 = new PrintHelper.ColumnData
                { 
                    alignment = 0,
                    text = "Total Days\nPresents\nAbsents\nWeek Offs\nPaid Days\nUnpaid Days",
                    width = 10
                };
                s = "";
                s += table.DefaultView[rowno]["totaldays"].ToString() + "\n";
                s += table.DefaultView[rowno]["presents"].ToString() + "\n";
                s += table.DefaultView[rowno]["absents"].ToString() + "\n";
                s += table.DefaultView[rowno]["weekoffs"].ToString() + "\n";
                s += table.DefaultView[rowno]["paiddays"].ToString() + "\n";
                s += table.DefaultView[rowno]["unpaiddays"].ToString() + "\n";
                PrintHelper.ColumnData col6 = new PrintHelper.ColumnData
                { 
                    alignment = 0,
                    text = s,
                    width = 5
                };

                // One row holds three label/value pairs side by side: identity, HR details and
                // days.
                datarows.Add(new PrintHelper.RowData 
                { 
                    columns = new List<PrintHelper.ColumnData> { col1, col2, col3, col4, col5, col6 } 
                });

                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = "-" 
                });

                //TableHeaderRow
                datarows.Add(new PrintHelper.RowData 
                { 
                    columns = new List<PrintHelper.ColumnData> 
                    { 
                        new PrintHelper.ColumnData() { text = "Salary Components", alignment = 0, width = 20, fontstyle = PrintHelper.FontStyle.Bold },
                        new PrintHelper.ColumnData() { text = "Gross", alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold },
                        new PrintHelper.ColumnData() { text = "Earned", alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold },
                        new PrintHelper.ColumnData() { text = "Units", alignment = 2, width = 5, fontstyle = PrintHelper.FontStyle.Bold },

                        new PrintHelper.ColumnData { text = "", alignment = 0, width = 5 },

                        new PrintHelper.ColumnData() { text = "Deductions", alignment = 0, width = 20, fontstyle = PrintHelper.FontStyle.Bold },
                        new PrintHelper.ColumnData() { text = "Amount", alignment = 2, width = 10, fontstyle = PrintHelper.FontStyle.Bold },
                    } 
                });
                
                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = "-" 
                });

                // Four parallel multi-line strings, one line per component, rendered as aligned
                // columns under the Salary Components header.
                var scompnames = "";
                var scompsfixed = "";
                var scompsearned = "";
                var scompsunits = "";

                foreach (CompDedDTO c in this.SalComps)
                {
                    scompnames += c.name + "\n";

                    // Fixed amounts are shown only for type "F" components, the same ones that
                    // make up salgross.
                    if (c.cdtype == "F")
                    {
                        scompsfixed += Functions.FormatNumber(table.DefaultView[rowno]["comp_fixed_" + c.id.ToString()].ToString(), 2) + "\n";
                    }
                    else
                    {
                        scompsfixed += "-\n";
                    }

                    scompsearned += Functions.FormatNumber(table.DefaultView[rowno]["comp_earned_" + c.id.ToString()].ToString(), 2) + "\n";

                    // Units follow the same type rule as the register: "T", "R" and "C" show a
                    // value, the rest "-".
                    if (c.cdtype == "T" || c.cdtype == "R" || c.cdtype == "C")
                    {
                        scompsunits += Functions.FormatNumber(table.DefaultView[rowno]["comp_units_" + c.id.ToString()].ToString(), 2) + "\n";
                    }
                    else
                    {
                        scompsunits += "-\n";
                    }
                }

                var sdednames = "";
                var sdedamounts = "";
                // Deduction names and amounts are built as parallel strings so each amount sits
                // beside its name.
                foreach (CompDedDTO d in this.SalDeds)
                {
                    sdednames += d.name + "\n";
                    sdedamounts += Functions.FormatNumber(table.DefaultView[rowno]["ded_" + d.id.ToString()].ToString(), 2) + "\n";
                }

                // Components on the left, a blank spacer column, then deductions on the right;
                // each side keeps its own line count.
                datarows.Add(new PrintHelper.RowData 
                { 
                    columns = new List<PrintHelper.ColumnData> 
                    { 
                        new PrintHelper.ColumnData { text = scompnames, alignment = 0, width = 20 },
                        new PrintHelper.ColumnData { text = scompsfixed, alignment = 2, width = 10 },
                        new PrintHelper.ColumnData { text = scompsearned, alignment = 2, width = 10 },
                        new PrintHelper.ColumnData { text = scompsunits, alignment = 2, width = 5 },
                        new PrintHelper.ColumnData { text = "", alignment = 0, width = 5 },

                        new PrintHelper.ColumnData { text = sdednames, alignment = 0, width = 20 },
                        new PrintHelper.ColumnData { text = sdedamounts, alignment = 2, width = 10 }
                    } 
                });

                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = "-" 
                });

                //Total Earnings and Deductions
                datarows.Add(new PrintHelper.RowData 
                { 
                    columns = new List<PrintHelper.ColumnData> 
                    { 
                        new PrintHelper.ColumnData() { text = "Total Earnings", alignment = 0, width = 20 },
                        new PrintHelper.ColumnData() 
                        { 
                            text = Functions.FormatNumber(table.DefaultView[rowno]["salgross"].ToString(), 2), 
                            alignment = 2, 
                            width = 10, 
                            fontstyle = PrintHelper.FontStyle.Bold 
                        },
                        new PrintHelper.ColumnData() 
                        { 
                            text = Functions.FormatNumber(table.DefaultView[rowno]["salearned"].ToString(), 2), 
                            alignment = 2, 
                            width = 10, 
                            fontstyle = PrintHelper.FontStyle.Bold 
                        },
                        new PrintHelper.ColumnData { text = "", alignment = 0, width = 5 },
                        new PrintHelper.ColumnData { text = "", alignment = 0, width = 5 },

                        new PrintHelper.ColumnData() { text = "Total Deductions", alignment = 0, width = 20 },
                        new PrintHelper.ColumnData() 
                        { 
                            text = Functions.FormatNumber(table.DefaultView[rowno]["salded"].ToString(), 2), 
                            alignment = 2, 
                            width = 10, 
                            fontstyle = PrintHelper.FontStyle.Bold 
                        }
                    } 
                });

                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = "-"
                });

                //Net Amount
                datarows.Add(new PrintHelper.RowData 
                { 
                    columns = new List<PrintHelper.ColumnData> 
                    { 
                        new PrintHelper.ColumnData() 
                        { 
                            // Net in figures and in words, both from the salnet column.
                            text = "Net Salary: Rs." 
                                + Functions.FormatNumber(table.DefaultView[rowno]["salnet"].ToString(), 2) 
                                + " (" + Functions.AmountInWords(Convert.ToDecimal(table.DefaultView[rowno]["salnet"]), "Rupees ") + ")", 
                            alignment = 0, 
                            width = 15, 
                            fontstyle = PrintHelper.FontStyle.Bold
                        }
                    } 
                });

                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = "-" 
                });

                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = " " 
                });

                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = " " 
                });

                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = " " 
                });

                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = " " 
                });

                //Separator
                datarows.Add(new PrintHelper.RowData 
                { 
                    lineSeparator = true, 
                    lineSeparatorCharacter = " " 
                });

                // Same page-break rule as the register: a break after every RecordCount slips,
                // never when the count is 0 or less.
                recordcounter++;
                if (RecordCount == recordcounter)
                {
                    //Page break
                    datarows.Add(new PrintHelper.RowData
                    {
                        pageBreak = true
                    });

                    //Reset counter
                    recordcounter = 0;
                }
            }

            //Print
            var printhelper = new PrintHelper(10);
            printhelper.DocumentName = "Salary Slips";
            // Null because each slip carries its own headings in the data rows.
            printhelper.TableHeaderRows = null;
            printhelper.DataRows = datarows;
            // Page numbers are turned off for slips.
            printhelper.PrintPageNo = false;
            printhelper.Print(PrintHelper.Destination.Pdf);
        }

        //Exit
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the main window's content panel removes this control from view.
            var mainwindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            mainwindow.panelMainArea.Children.Clear();
        }
    }
}
