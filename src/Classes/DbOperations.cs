/*
 * Sets up the SQLite data files the program keeps, one per company, and keeps a JSON index of
 * them. It also brings older files up to the current schema. The tables cover payroll, attendance
 * and statutory deductions. InitializeApplication has to run first, because it fills
 * EnVar.AppDataPath, the folder the company-file methods read and write. CreateNewCompany picks a
 * free DATA file name and points EnVar.DbFilePath at it. It then builds every table through
 * AppDbContext, seeds defaults and calls GenerateListOfCompanies, which reads each file's
 * AppConfigs.CompanyName into list.json for GetListOfCompanies to return. UpgradeDatabase walks a
 * file's stored DbVersion forward one step at a time, so the DbVersion constant, the CREATE
 * statements and the upgrade steps have to change together.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using lorvonex.Models;

namespace lorvonex.Classes
{
    /// <summary>
    /// Holds only static members and one nested DTO, with no instance state. The state these
    /// methods share lives in EnVar: the data folder path, the temp path and the current database
    /// file path.
    /// </summary>
    public class DbOperations
    {
        /// <summary>
        /// Schema version stamped into AppConfigs.DbVersion by CreateNewCompany and quoted in
        /// UpgradeDatabase's success message. The upgrade chain ends at the literal 7, not at this
        /// constant. Raising it without adding a matching upgrade step would leave upgraded files
        /// stamped lower than new ones. Adding a table or column without matching CREATE statements
        /// would leave new files short of what upgraded files have.
        /// </summary>
        public const int DbVersion = 7;
        /// <summary>
        /// Fills the EnVar paths and makes sure the data folder and its Temp subfolder exist.
        /// Returns true on success. On any exception it shows a message box and returns false, and
        /// EnVar keeps whatever fields were assigned before the failing step. The later methods
        /// here build every file path from EnVar.AppDataPath, so they depend on this having
        /// succeeded.
        /// </summary>
        public static bool InitializeApplication()
        {
            try
            {
                EnVar.AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // CommonApplicationData is a machine-wide folder (on Windows normally
                // ProgramData), so every user of the machine sees the same company files and the
                // same list.json.
                EnVar.AppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                // The program's own subfolder is appended. All company databases and list.json sit
                // directly in this folder, and GenerateListOfCompanies probes every file found
                // here.
                EnVar.AppDataPath = System.IO.Path.Combine(EnVar.AppDataPath, "NORTATO");
                // Directory.CreateDirectory also creates missing parent folders. The existence
                // check only avoids the call when the folder is already there.
                if (!Directory.Exists(EnVar.AppDataPath))
                    Directory.CreateDirectory(EnVar.AppDataPath);
                // Temp is a subdirectory of the data folder. Directory.GetFiles in
                // GenerateListOfCompanies returns files only, so this folder is never opened as a
                // database.
                EnVar.AppTempPath = System.IO.Path.Combine(EnVar.AppDataPath, "Temp");
                if (!Directory.Exists(EnVar.AppTempPath))
                    Directory.CreateDirectory(EnVar.AppTempPath);
                // Sets the AppDomain "DataDirectory" value. Connection strings that contain the
                // |DataDirectory| token resolve it to this folder for the rest of the process.
                AppDomain.CurrentDomain.SetData("DataDirectory", EnVar.AppDataPath);
                // BaseDirectory is the folder the executable was loaded from and normally ends
                // with a path separator.
                EnVar.AppPath = AppDomain.CurrentDomain.BaseDirectory;
                
                return true;
            }
            catch (Exception Ex)
            {
                // Ex.Message is appended after a line break. The method does not rethrow, so the
                // caller learns of the failure only through the false return.
                System.Windows.MessageBox.Show("A problem occurred while initializing the application. \n" + Ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        /// <summary>
        /// Shape of one entry in list.json. Json.NET writes property names as they are, so the JSON
        /// keys are the lowercase "file" and "name". Renaming these properties changes the file
        /// format, and an existing list.json would then deserialize with null fields.
        /// </summary>
        public class CompanyDTO
        {
            /// <summary>
            /// Full path of the company's SQLite file, as returned by Directory.GetFiles.
            /// </summary>
            public string file { get; set; }
            /// <summary>
            /// CompanyName read from the first row of that file's AppConfigs table; entries with an
            /// empty name are never written.
            /// </summary>
            public string name { get; set; }
        }
        /// <summary>
        /// Returns the company list from list.json and regenerates the file first when
        /// ForceGenerate is true or the file is missing. It returns null when the file still does
        /// not exist afterwards, including when no folder entry yielded a company name. It also
        /// returns null when reading or parsing throws; that error is logged and not shown.
        /// </summary>
        public static List<CompanyDTO> GetListOfCompanies(bool ForceGenerate = false)
        {
            try
            {
                // Same path GenerateListOfCompanies writes to, built from EnVar.AppDataPath, so
                // InitializeApplication must have run or Path.Combine receives null.
                string CompanyFile = System.IO.Path.Combine(EnVar.AppDataPath, "list.json");
                // A forced call rebuilds the list even when list.json exists. That is the way to
                // pick up company files added or removed outside CreateNewCompany.
                if (ForceGenerate || !File.Exists(CompanyFile))
                    GenerateListOfCompanies();
                // Checked again because generation deletes list.json and writes a new one only
                // when at least one company was found. An empty folder therefore ends here with
                // null rather than an empty list.
                if (!File.Exists(CompanyFile))
                    return null;
                // The whole file is read and parsed in one go. A file holding the JSON literal
                // null also yields null here.
                string json = System.IO.File.ReadAllText(CompanyFile);
                List<CompanyDTO> companies = JsonConvert.DeserializeObject<List<CompanyDTO>>(json);
                return companies;
            }
            catch (Exception Ex)
            {
                // Only the message is logged, without a stack trace. The method name is prefixed
                // so the log line can be traced back here.
                Logger.LogIt("error", "DbOperations.GetListOfCompanies() | " + Ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Rebuilds list.json by probing every file directly in the data folder as a SQLite
        /// database and collecting the ones whose AppConfigs table has a non-empty CompanyName.
        /// Files that fail to open or query are skipped silently by the inner catch. Only an error
        /// outside the per-file loop, such as an unreadable folder or a failed write of list.json,
        /// reaches the outer catch and its message box. It is async void, so it cannot be awaited
        /// and returns no result; success shows only as list.json existing afterwards.
        /// </summary>
        public static async void GenerateListOfCompanies()
        {
            try
            {
                // Collects the entries in the order Directory.GetFiles returns them; no sorting is
                // applied, so list.json order follows the file system listing.
                List<CompanyDTO> companies = new List<CompanyDTO>();
                // Only the top level of the data folder is listed. Temp and any other subfolders
                // are excluded because GetFiles returns files, not directories.
                string[] files = Directory.GetFiles(EnVar.AppDataPath);
                // The loop first skips by extension text: any path whose last four characters are
                // "json" (so list.json itself) or whose last three are "dto". Every other file,
                // whatever its name, is tried as a database. Paths are full paths, so Substring
                // always has enough characters to take.
                foreach (string filePath in files)
                {
                    //ignore .JSON file
                    if(filePath.Substring(filePath.Length - 4, 4).ToLower() == "json")
                        continue;
                    //ignore DTO file
                    if(filePath.Substring(filePath.Length - 3, 3).ToLower() == "dto")
                        continue;
                    // Per-file try: a file that is not SQLite, or lacks an AppConfigs table,
                    // throws from Open or ExecuteReader. That file is dropped and the next one is
                    // tried.
                    try
                    {
                        // Stays empty unless a row is read, and an empty name means the file is
                        // not listed.
                        string Name = "";
                        // A new connection per file, opened and closed inside the loop so that no
                        // handle to the previous file stays open.
                        SQLiteConnection conn = new SQLiteConnection();
                        // The path goes into the connection string unquoted. "Version=3" selects
                        // the SQLite 3 file format, for example "data
                        // source=C:\ProgramData\...\DATA00001;Version=3".
                        conn.ConnectionString = "data source=" + filePath + ";Version=3";
                        // Opening does not validate the file contents; a non-database file usually
                        // fails at the query below instead.
                        conn.Open();
                        SQLiteCommand cmd = new SQLiteCommand("", conn);
                        // No WHERE or ORDER BY is used, so when several AppConfigs rows exist the
                        // first row SQLite returns supplies the name.
                        cmd.CommandText = "SELECT CompanyName FROM AppConfigs; ";
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        // HasRows guards the read, so an AppConfigs table with no rows leaves Name
                        // empty and the file unlisted.
                        if(reader.HasRows)
                        {
                            // Advances to the first row only. This await is the point where the
                            // caller of this async void method may regain control before the list
                            // is written.
                            await reader.ReadAsync();
                            // ToString on a database NULL value gives an empty string, so a NULL
                            // CompanyName is treated the same as no row.
                            Name = reader["CompanyName"].ToString() ?? "";
                        }
                        // Reader and connection are closed explicitly only on the success path;
                        // when an exception is thrown before these lines they are left for garbage
                        // collection.
                        reader.Close();
                        conn.Close();

                        // Files whose AppConfigs yields no usable name are treated as not being
                        // company files.
                        if(!String.IsNullOrEmpty(Name))
                        {
                            // Stores the full path and the name. Two files with the same company
                            // name both appear, because nothing here removes duplicates.
                            companies.Add(new CompanyDTO() { file = filePath, name = Name });
                        }
                    }
                    catch (Exception ex) { }
                }
                // Same file name GetListOfCompanies reads.
                string CompanyFile = System.IO.Path.Combine(EnVar.AppDataPath, "list.json");
                // File.Delete does not throw when the file is missing. The old list is removed
                // even when no companies were found, so a stale list never survives a rebuild.
                File.Delete(CompanyFile);
                // With zero companies no file is written, and GetListOfCompanies then sees a
                // missing list.json and returns null.
                if (companies.Count > 0)
                {
                    // Serializes with Json.NET defaults: one unindented JSON array of {"file":
                    // ..., "name": ...} objects.
                    string jsonString = JsonConvert.SerializeObject(companies);
                    // WriteAllText overwrites any file that appeared between the delete and this
                    // write.
                    File.WriteAllText(CompanyFile, jsonString);
                }

            }
            catch (Exception ex)
            {
                // Shown to the user, not logged. Any entries collected before the failure are not
                // written, and list.json may already be deleted at this point.
                MessageBox.Show("Error while generating list of companies. \nTry restarting the application. \n\nDetailed error message:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Creates a new company database file, builds the full schema and seeds it with default
        /// masters, statutory rate tables and an administrator user. Returns true and refreshes
        /// list.json on success. On failure it returns false with a user-facing reason in Message.
        /// CompanyName must be non-empty. StateName goes into AppConfigs and the default location.
        /// dateStart and dateEnd define the first active period, and dateStart also starts the PF
        /// rate.
        /// </summary>
        public static bool CreateNewCompany(string CompanyName, string Address1, string Address2, string City, string StateName, DateTime dateStart, DateTime dateEnd, out string Message)
        {
            // Message is always assigned because it is an out parameter; success leaves it empty.
            Message = "";
            // Only the company name is validated here. Other required values surface later as
            // database or entity validation errors caught below.
            if(String.IsNullOrEmpty(CompanyName))
            {
                // Returned before any file name is chosen, so EnVar.DbFilePath is left untouched
                // in this case.
                Message = "Please specify company name.";
                return false;
            }
            
            //find a unique DB name
            string FileName = "DATA";
            // The counter starts at 1 and is a short, so the (short) cast below wraps to -32768
            // past 32767.
            short Counter = 1;
            // Builds the first candidate name from "DATA" plus whatever Functions.AddPrefix
            // returns for the counter text. The probe below only requires that distinct counters
            // give distinct names.
            string FileCaption = FileName + Functions.AddPrefix("0", Counter.ToString(), 5);
            // Probes upward until a name is free in the data folder, so deleted files leave gaps
            // that get reused. For example, with only DATA plus the counter-1 and counter-2
            // captions present, the loop stops at counter 3. The name has no extension, which
            // keeps it past the "json" and "dto" filters in GenerateListOfCompanies.
            while(File.Exists(System.IO.Path.Combine(EnVar.AppDataPath, FileCaption)))
            {
                // The arithmetic is done in int and cast back to short, because short + int yields
                // int in C#.
                Counter = (short)(Counter + 1);
                FileCaption = FileName + Functions.AddPrefix("0", Counter.ToString(), 5);
            }
            
            // Assigned before AppDbContext is constructed below, so anything that reads
            // EnVar.DbFilePath while the context is built sees the new file. It is not restored
            // when creation fails, so after a false return it still names the new, possibly
            // partial, file.
            EnVar.DbFilePath = System.IO.Path.Combine(EnVar.AppDataPath, FileCaption);
            // Each ExecuteSqlCommand batch and each SaveChanges call below runs and commits on its
            // own. If a later step throws, the tables and rows already written stay in the new
            // file; nothing here deletes it.
            try
            {
                // The first two raw SQL batches create the base tables (AppConfigs, AppLogs,
                // IndianStates, Users, UserAccesses) and the master tables (cost centers,
                // departments, locations, grades, designations, shifts, week-offs, holidays,
                // periods, components and their settings). Each string holds several CREATE TABLE
                // statements separated by semicolons. Every Id column is INTEGER PRIMARY KEY
                // AUTOINCREMENT, so the first row inserted into an empty table gets Id 1. The
                // seeding below relies on that.
                using(AppDbContext app = new AppDbContext())
                {
                    //create tables
                    //base
                    app.Database.ExecuteSqlCommand(
                        "CREATE TABLE 'AppConfigs' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'CompanyName' TEXT NOT NULL, " +
                            "'StateName' TEXT NOT NULL, " +
                            "'DbVersion' INTEGER NOT NULL, " +
                            "'EmployeeCodePrefix' TEXT, " +
                            "'EmployeeCodeSuffix' TEXT, " +
                            "'EmployeeCodeLength' INTEGER, " +
                            "'CreatedOn' TEXT NOT NULL); " +
                        "CREATE TABLE 'AppLogs' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " + 
                            "'LogType' TEXT NOT NULL, " +
                            "'LogDescription' TEXT NOT NULL, " +
                            "'Username' TEXT NOT NULL, " +
                            "'Ts' TEXT NOT NULL, " +
                            "'Synced' INTEGER NOT NULL); " +
                        "CREATE TABLE 'IndianStates' (" +
                            "'Name' TEXT PRIMARY KEY); " +
                        "CREATE TABLE 'Users' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Username' TEXT NOT NULL, " +
                            "'FullName' TEXT NOT NULL, " +
                            "'EmailId' TEXT, " +
                            "'Mobile' INTEGER, " +
                            "'Salt' TEXT NOT NULL, " +
                            "'Password' TEXT NOT NULL, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'IsAdmin' INTEGER NOT NULl, " +
                            "'AgreementAcceptedOn' TEXT, " +
                            "'LastLogin' TEXT); " + 
                        "CREATE TABLE 'UserAccesses' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Userid' INTEGER NOT NULL, " +
                            "'AccessArea' TEXT NOT NULL); "
                    );
                    //masters
                    app.Database.ExecuteSqlCommand(
                        "CREATE TABLE 'CostCenters' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL); " +
                        "CREATE TABLE 'Departments' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL); " +
                        "CREATE TABLE 'Locations' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL, " +
                            "'StateName' TEXT NOT NULL, " +
                            "'EsiApplicable' INTEGER NOT NULL, " +
                            "'PfApplicable' INTEGER NOT NULL, " +
                            "'PTaxApplicable' INTEGER NOT NULL, " +
                            "'ITaxApplicable' INTEGER NOT NULL, " +
                            "'ITaxMetro' INTEGER NOT NULL); " +
                        "CREATE TABLE 'Grades' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL); " +
                        "CREATE TABLE 'Designations' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL, " +
                            "'GradeId' INTEGER NOT NULL); " +
                        "CREATE TABLE 'Shifts' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL, " +
                            "'StartHH' INTEGER NOT NULL, " +
                            "'StartMM' INTEGER NOT NULL, " +
                            "'EndHH' INTEGER NOT NULL, " +
                            "'EndMM' INTEGER NOT NULL, " +
                            "'IsDefault' INTEGER NOT NULL); " +
                        "CREATE TABLE 'WeekOffs' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'LocationId' INTEGER NOT NULL, " +
                            "'Mon' INTEGER NOT NULL, " +
                            "'Tue' INTEGER NOT NULL, " +
                            "'Wed' INTEGER NOT NULL, " +
                            "'Thu' INTEGER NOT NULL, " +
                            "'Fri' INTEGER NOT NULL, " +
                            "'Sat' INTEGER NOT NULL, " +
                            "'Sun' INTEGER NOT NULL); " +
                        "CREATE TABLE 'Holidays' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL, " +
                            "'Date' TEXT NOT NULL, " +
                            "'LocationId' INTEGER NOT NULL); " +
                        "CREATE TABLE 'Periods' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL, " +
                            "'DateStart' TEXT NOT NULL, " +
                            "'DateEnd' TEXT NOT NULL, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'IsClosed' INTEGER NOT NULL); " +
                        "CREATE TABLE 'Components' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL, " +
                            "'Alias' TEXT NOT NULL, " +
                            "'CompType' TEXT NOT NULL, " +
                            "'SortId' INTEGER NOT NULL, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'SysCode' TEXT); " +
                        "CREATE TABLE 'ComponentTimeSettings' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'ComponentId' INTEGER NOT NULL, " +
                            "'PayInHours' INTEGER NOT NULL, " +
                            "'PayOutHours' INTEGER NOT NULL, " +
                            "'PayEarlyHours' INTEGER NOT NULL, " +
                            "'PayEarlyHoursFull' INTEGER NOT NULL, " +
                            "'PayLateHours' INTEGER NOT NULL, " +
                            "'PayLateHoursFull' INTEGER NOT NULL, " +
                            "'MinEarlyMins' INTEGER NOT NULL, " +
                            "'MinLateMins'  INTEGER NOT NULL); " +
                        "CREATE TABLE 'CalculatedComponentSettings' (" + 
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'ComponentId' INTEGER NOT NULL, " +
                            "'LinkedComponentId' INTEGER NOT NULL); "
                    );
                    // Deduction tables: the deduction definitions with their fixed and percentage
                    // settings, link tables from a deduction to departments and to components,
                    // per-period captured amounts, loans and loan installments. NUMERIC columns
                    // hold the money and percentage values; INTEGER columns holding flags are
                    // stored as 0 or 1.
                    app.Database.ExecuteSqlCommand(
                        "CREATE TABLE 'Deductions' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL, " +
                            "'Alias' TEXT NOT NULL, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'DedType' TEXT NOT NULL, " +
                            "'SortId' INTEGER NOT NULL, " +
                            "'DepartmentCondition' INTEGER NOT NULL, " +
                            "'FixedAmount' NUMERIC NOT NULL, " +
                            "'FixedCondition' INTEGER NOT NULL, " +
                            "'FixedConditionLessThan' INTEGER NOT NULL, " +
                            "'FixedConditionAmount' NUMERIC NOT NULL, " +
                            "'Percentage' NUMERIC NOT NULL, " +
                            "'PercentMin' NUMERIC NOT NULL, " +
                            "'PercentMax' NUMERIC NOT NULL, " +
                            "'PercentCondition' INTEGER NOT NULL, " +
                            "'PercentConditionLessThan' INTEGER NOT NULL, " +
                            "'PercentConditionAmount' NUMERIC NOT NULL, " +
                            "'SysCode' TEXT); " +
                        "CREATE TABLE 'DeductionDepartments' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'DeductionId' INTEGER NOT NULL, " +
                            "'DepartmentId' INTEGER NOT NULL); " +
                        "CREATE TABLE 'DeductionFixedComponents' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'DeductionId' INTEGER NOT NULL, " +
                            "'ComponentId' INTEGER NOT NULL); " +
                        "CREATE TABLE 'DeductionPercentComponents' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'DeductionId' INTEGER NOT NULL, " +
                            "'ComponentId' INTEGER NOT NULL); " +
                        "CREATE TABLE 'DeductionCaptures' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'DeductionId' INTEGER NOT NULL, " +
                            "'Amount' NUMERIC NOT NULL); " +
                        "CREATE TABLE 'Loans' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'LoanAmount' NUMERIC NOT NULL, " +
                            "'InterestMethod' TEXT NOT NULL, " +
                            "'InterestRate' NUMERIC NOT NULL, " +
                            "'PaymentDate' TEXT NOT NULL, " +
                            "'DeductionStartDate' TEXT NOT NULL); " +
                        "CREATE TABLE 'LoanDeductions' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'LoanId' INTEGER NOT NULL, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'DeductionDate' TEXT NOT NULL, " +
                            "'Amount' NUMERIC NOT NULL, " +
                            "'Interest' NUMERIC NOT NULL, " +
                            "'Principal' NUMERIC NOT NULL); "
                    );
                    // Attendance tables: types with grant, lapse and encash settings, daily
                    // captures, corrections, period summaries, import settings, raw punches, punch
                    // slots, daily time summaries and a single-row settings table.
                    // AttendanceCaptures already includes IsDefault here. UpgradeDatabase adds
                    // that column for version-2 files, so new and upgraded files match.
                    app.Database.ExecuteSqlCommand(
                        "CREATE TABLE 'AttendanceTypes' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL, " +
                            "'Alias' TEXT NOT NULL, " +
                            "'SysCode' TEXT, " +
                            "'Color' TEXT NOT NULL, " +
                            "'IsDefault' INTEGER NOT NULL, " +
                            "'IsPaid' INTEGER NOT NULL, " +
                            "'IsBalance' INTEGER NOT NULL, " +
                            "'IsGrant' INTEGER NOT NULL, " +
                            "'IsLapse' INTEGER NOT NULL, " +
                            "'IsEncash' INTEGER NOT NULL, " +
                            "'GrantCondition' TEXT, " +
                            "'GrantBaseLimit' NUMERIC NOT NULL, " +
                            "'GrantCount' NUMERIC NOT NULL, " +
                            "'GrantIfBaseMoreThan' INTEGER NOT NULL, " +
                            "'EncashLimit' NUMERIC NOT NULL, " +
                            "'EncashMonth' INTEGER NOT NULL, " +
                            "'LapseAbove' NUMERIC NOT NULL, " +
                            "'LapseMonth' INTEGER NOT NULL); " +
                        "CREATE TABLE 'AttendanceEncashComponents' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'AttendanceId' INTEGER NOT NULL, " +
                            "'ComponentId' INTEGER NOT NULL); " +
                        "CREATE TABLE 'AttendanceCaptures' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Date' TEXT NOT NULL, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'AttendanceId1' INTEGER NOT NULL, " +
                            "'AttendanceId2' INTEGER, " +
                            "'PayFactor' NUMERIC NOT NULL, " +
                            "'IsDefault' INTEGER NOT NULL, " +
                            "'Comments' TEXT); " +
                        "CREATE TABLE 'AttendanceCorrections' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'AttendanceId' INTEGER NOT NULL, " +
                            "'Days' NUMERIC NOT NULL); " +
                        "CREATE TABLE 'AttendanceSummaries' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'AttendanceId' INTEGER NOT NULL, " +
                            "'Opening' NUMERIC NOT NULL, " +
                            "'Granted' NUMERIC NOT NULL, " +
                            "'Taken' NUMERIC NOT NULL, " +
                            "'Lapsed' NUMERIC NOT NULL, " +
                            "'Encashed' NUMERIC NOT NULL, " +
                            "'Correction' NUMERIC NOT NULL, " +
                            "'Closing' NUMERIC NOT NULL); " +
                        "CREATE TABLE 'AttendanceImportSettings' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'ImportType' TEXT NOT NULL, " +
                            "'TextColSeparator' TEXT, " +
                            "'TextCodeColumn' INTEGER, " +
                            "'TextDateTimeColumn' INTEGER, " +
                            "'TextDateTimeFormat' TEXT, " +
                            "'AccessMdbPath' TEXT, " +
                            "'AccessMdwPath' TEXT, " +
                            "'AccessUsername' TEXT, " +
                            "'AccessPassword' TEXT, " +
                            "'AccessTable' TEXT, " +
                            "'AcceseCodeColumn' TEXT, " +
                            "'AccessDateTimeColumn' TEXT); " +
                        "CREATE TABLE 'AttendancePunches' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'TimeStamp' TEXT NOT NULL, " +
                            "'Manual' INTEGER NOT NULL); " +
                        "CREATE TABLE 'AttendancePunchSlots' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'Start' TEXT NOT NULL, " +
                            "'StartManual' INTEGER NOT NULL, " +
                            "'End' TEXT NOT NULL, " +
                            "'EndManual' INTEGER NOT NULL, " +
                            "'Minutes' INTEGER NOT NULL, " +
                            "'InOffice' INTEGER NOT NULL); " +
                        "CREATE TABLE 'AttendanceTimeSummaries' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'Date' TEXT NOT NULL, " +
                            "'ShiftStart' TEXT NOT NULL, " +
                            "'ShiftEnd' TEXT NOT NULL, " +
                            "'ActualStart' TEXT, " +
                            "'ActualEnd' TEXT, " +
                            "'EarlyMinutes' INTEGER NOT NULL, " +
                            "'InMinutes' INTEGER NOT NULL, " +
                            "'OutMinutes' INTEGER NOT NULL, " +
                            "'LateMinutes' INTEGER NOT NULL); " +
                        "CREATE TABLE 'AttendanceSettings' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'DefaultAttendance' TEXT NOT NULL, " +
                            "'PresentIfPunchFound' INTEGER NOT NULL, " +
                            "'MinPresentMinutes' INTEGER NOT NULL); "
                    );
                    // Employee master with personal, address, bank and statutory fields, plus
                    // relatives and dated work profiles. A work profile links an employee to a
                    // department, designation, location, cost center and shift.
                    app.Database.ExecuteSqlCommand(
                        "CREATE TABLE 'Employees' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeCode' TEXT NOT NULL, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'FirstName' TEXT NOT NULL, " +
                            "'MiddleName' TEXT, " +
                            "'LastName' TEXT NOT NULL, " +
                            "'DisplayName' TEXT NOT NULL, " +
                            "'Gender' TEXT NOT NULL, "+
                            "'PermanentAddressLine1' TEXT, " +
                            "'PermanentAddressLine2' TEXT, " +
                            "'PermanentCity' TEXT, " +
                            "'PermanentState' TEXT, " +
                            "'PermanentCountry' TEXT, " +
                            "'PermanentPin' TEXT, " +
                            "'PresentAddressLine1' TEXT, " +
                            "'PresentAddressLine2' TEXT, " +
                            "'PresentCity' TEXT, " +
                            "'PresentState' TEXT, " +
                            "'PresentCountry' TEXT, " +
                            "'PresentPin' TEXT, " +
                            "'EmergencyContact' TEXT, " +
                            "'OfficeEmail' TEXT, " +
                            "'PersonalEmail' TEXT, " +
                            "'PhoneOffice' TEXT, " +
                            "'PhoneMobile' INTEGER, " +
                            "'PhoneHome' TEXT, " +
                            "'DateOfJoining' TEXT NOT NULL, " +
                            "'DateOfConfirmation' TEXT NOT NULL, " +
                            "'DateOfExit' TEXT, " +
                            "'ReasonOfExit' INTEGER, " +
                            "'PassportNumber' TEXT, " +
                            "'DlNumber' TEXT, " +
                            "'BankName' TEXT, " +
                            "'BankAccountNumber' TEXT, " +
                            "'BankIfsc' TEXT, " +
                            "'DateOfBirth' TEXT NOT NULL, " +
                            "'BloodGroup' TEXT, " +
                            "'Pan' TEXT, " +
                            "'Uan' TEXT, " +
                            "'EsiNo' TEXT, " +
                            "IsMarried INTEGER NOT NULL, " +
                            "'DateOfMarriage' TEXT, " +
                            "'NoticePeriodDays' INTEGER NOT NULL, " +
                            "'Comments' TEXT, " +
                            "'AttendanceMachineCode' INTEGER); " +
                        "CREATE TABLE 'Relatives' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'Relationship' TEXT NOT NULL, " +
                            "'Name' TEXT NOT NULL, " +
                            "'DateOfBirth' TEXT, " +
                            "'IsDependent' INTEGER NOT NULL); " +
                        "CREATE TABLE 'WorkProfiles' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'StartDate' TEXT NOT NULL, " +
                            "'DepartmentId' INTEGER NOT NULL, " +
                            "'DesignationId' INTEGER NOT NULL, " +
                            "'LocationId' INTEGER NOT NULL, " +
                            "'CostCenterId' INTEGER NOT NULL, " +
                            "'ShiftId' INTEGER NOT NULL, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'ReportingManagerId' INTEGER, " +
                            "'HrManagerId' INTEGER);"
                    );
                    // Salary tables: dated component amounts per employee, per-period captured
                    // units and rates, the computed monthly lines, in which each row carries
                    // either a ComponentId or a DeductionId, the monthly totals, and
                    // salary-register column layouts whose INTEGER columns act as on/off flags.
                    app.Database.ExecuteSqlCommand(
                        "CREATE TABLE 'Salaries' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'StartDate' TEXT NOT NULL, " +
                            "'ComponentId' INTEGER NOT NULL, " +
                            "'Amount' NUMERIC NOT NULL); " +
                        "CREATE TABLE 'SalaryCaptures' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'ComponentId' INTEGER NOT NULL, " +
                            "'Units' NUMERIC NOT NULL, " +
                            "'Rate' NUMERIC NOT NULL, "+
                            "'IsArrear' INTEGER NOT NULL); " +
                        "CREATE TABLE 'MonthSalaries' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'ComponentId' INTEGER, " +
                            "'DeductionId' INTEGER, " +
                            "'Rate' NUMERIC NOT NULL, " +
                            "'Units' NUMERIC NOT NULL, " +
                            "'Amount' NUMERIC NOT NULL, "+
                            "'IsArrear' INTEGER NOT NULL); "+
                        "CREATE TABLE 'MonthSummaries' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'Presents' NUMERIC NOT NULL, " +
                            "'Absents' NUMERIC NOT NULL, " +
                            "'WeekOffs' NUMERIC NOT NULL, " +
                            "'Holidays' NUMERIC NOT NULL, " +
                            "'PaidLeaves' NUMERIC NOT NULL, " +
                            "'UnpaidLeaves' NUMERIC NOT NULL, " +
                            "'TotalDays' NUMERIC NOT NULL, " +
                            "'PaidDays' NUMERIC NOT NULL, " +
                            "'UnpaidDays' NUMERIC NOT NULL, " +
                            "'EarnedAmount' NUMERIC NOT NULL, " +
                            "'DeductionAmount' NUMERIC NOT NULL, " +
                            "'NetAmount' NUMERIC NOT NULL); " +
                        "CREATE TABLE 'SalaryRegisterFormats'(" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Name' TEXT NOT NULL, " +
                            "'IsDefault' INTEGER NOT NULL, " +
                            "'EmpCode' INTEGER NOT NULL, " +
                            "'EmpName' INTEGER NOT NULL, " +
                            "'DateOfBirth' INTEGER NOT NULL, " +
                            "'DateOfJoining' INTEGER NOT NULL, " +
                            "'DateOfExit' INTEGER NOT NULL, " +
                            "'EsiNo' INTEGER NOT NULL, " +
                            "'UAN' INTEGER NOT NULL, " +
                            "'PAN' INTEGER NOT NULL, " +
                            "'Location' INTEGER NOT NULL, " +
                            "'CostCenter' INTEGER NOT NULL, " +
                            "'Department' INTEGER NOT NULL, " +
                            "'Designation' INTEGER NOT NULL, " +
                            "'TotalDays' INTEGER NOT NULL, " +
                            "'Presents' INTEGER NOT NULL, " +
                            "'Absents' INTEGER NOT NULL, " +
                            "'WeekOffs' INTEGER NOT NULL, " +
                            "'PaidLeaves' INTEGER NOT NULL, " +
                            "'UnpaidLeaves' INTEGER NOT NULL, " +
                            "'PaidDays' INTEGER NOT NULL, " +
                            "'UnpaidDays' INTEGER NOT NULL); "
                    );
                    // Statutory tables for ESI, PF (with arrears and voluntary contributions) and
                    // professional tax: dated rate rows, the components each one is based on, and
                    // per-period computation results. PfComputationArrears and
                    // SalaryCaptures.IsArrear are created here directly, while UpgradeDatabase
                    // adds them for version-5 files.
                    app.Database.ExecuteSqlCommand(
                        "CREATE TABLE 'EsiRates' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'StartDate' TEXT NOT NULL, " +
                            "'Employee' NUMERIC NOT NULL, " +
                            "'Employer' NUMERIC NOT NULL, " +
                            "'Ceiling' INTEGER NOT NULL); " +
                        "CREATE TABLE 'EsiComponents' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'ComponentId' INTEGER NOT NULL); " +
                        "CREATE TABLE 'EsiComputations' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'Wages' INTEGER NOT NULL, " +
                            "'DaysPaid' INTEGER NOT NULL, " +
                            "'ReasonCode' TEXT, " +
                            "'DateOfExit' TEXT, " +
                            "'EmployeeContribution' INTEGER NOT NULL, " +
                            "'EmployerContribution' INTEGER NOT NULL); " +
                        "CREATE TABLE 'PfRates' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'StartDate' TEXT NOT NULL, " +
                            "'EmployeePfPercent' NUMERIC NOT NULL, " +
                            "'EmployerPfPercent' NUMERIC NOT NULL, " +
                            "'EmployerPensionPercent' NUMERIC NOT NULL, " +
                            "'EmployeePfPercentSenior' NUMERIC NOT NULL, " +
                            "'EmployerPfPercentSenior' NUMERIC NOT NULL, " +
                            "'EmployerPensionPercentSenior' INTEGER NOT NULL, " +
                            "'SeniorAge' INTEGER NOT NULL, " +
                            "'EmployeePfMaxSalary' INTEGER NOT NULL, " +
                            "'EmployerPfMaxSalary' INTEGER NOT NULL, " +
                            "'EmployerPensionMaxSalary' INTEGER NOT NULL, " +
                            "'EdliMaxSalary' INTEGER NOT NULL); " +
                        "CREATE TABLE 'PfComponents' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'ComponentId' INTEGER NOT NULL); " +
                        "CREATE TABLE 'PfComputations' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'GrossWages' INTEGER NOT NULL, " +
                            "'PfWages' INTEGER NOT NULL, " +
                            "'PensionWages' INTEGER NOT NULL, " +
                            "'EdliWages' INTEGER NOT NULL, " +
                            "'EmployeeAmount' INTEGER NOT NULL, " +
                            "'EmployerAmount' INTEGER NOT NULL, " +
                            "'PensionAmount' INTEGER NOT NULL, " +
                            "'NcpDays' INTEGER NOT NULL, " +
                            "'Refund' INTEGER NOT NULL); "+
                        "CREATE TABLE 'PfComputationArrears' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'PfWages' INTEGER NOT NULL, " +
                            "'PensionWages' INTEGER NOT NULL, " +
                            "'EdliWages' INTEGER NOT NULL, " +
                            "'EmployeeAmount' INTEGER NOT NULL, " +
                            "'EmployerAmount' INTEGER NOT NULL, " +
                            "'PensionAmount' INTEGER NOT NULL); " +
                        "CREATE TABLE 'PfVoluntaries' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'AMOUNT' NUMERIC NOT NULL, " +
                            "'Percent' NUMERIC NOT NULL); " +
                        "CREATE TABLE 'ProfTaxRates' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'StateName' TEXT NOT NULL, " +
                            "'StartDate' TEXT NOT NULL, " +
                            "'DeductionMonth' INTEGER NOT NULL, " +
                            "'LimitFrom' NUMERIC NOT NULL, " +
                            "'LimitTo' NUMERIC NOT NULL, " +
                            "'Amount' NUMERIC NOT NULL); " +
                        "CREATE TABLE 'ProfTaxComponents' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'ComponentId' INTEGER NOT NULL); " +
                        "CREATE TABLE 'ProfTaxComputations' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'StateName' TEXT NOT NULL, " +
                            "'Salary' INTEGER NOT NULL, " +
                            "'Deduction' INTEGER NOT NULL); "
                    );
                    // Income tax tables keyed by a financial-year end date, plus declarations and
                    // computation lines. The next, unnumbered batch creates the indexes on
                    // EmployeeId, PeriodId and similar lookup columns. DROP TABLE removes a
                    // table's indexes, which is why the upgrade steps that rebuild tables recreate
                    // theirs.
                    app.Database.ExecuteSqlCommand(
                        "CREATE TABLE 'IncomeTaxRates' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Category' TEXT NOT NULL, " +
                            "'Above' INTEGER NOT NULL, " +
                            "'Percent' NUMERIC NOT NULL, " +
                            "'FixedAmount' INTEGER NOT NULL, " +
                            "'Alternate' INTEGER NOT NULL, " +
                            "'FyEndDate' TEXT NOT NULl); " +
                        "CREATE TABLE 'IncomeTaxComponents' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'ComponentId' INTEGER NOT NULL, " +
                            "'Basic' INTEGER NOT NULL, " +
                            "'Hra' INTEGER NOT NULL, " +
                            "'Profit' INTEGER NOT NULL, " +
                            "'Perk' INTEGER NOT NULL, " +
                            "'EntAll' INTEGER NOT NULL, " +
                            "'Exempt' INTEGER NOT NULL, " +
                            "'ExemptAltScheme' INTEGER NOT NULL); " +
                        "CREATE TABLE 'IncomeTaxHeadLimits' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'Code' TEXT NOT NULL, " +
                            "'Limit' INTEGER NOT NULL, " +
                            "'FyEndDate' TEXT NOT NULL); " +
                        "CREATE TABLE 'IncomeTaxDeductionLimits' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'HeadCode' TEXT, " +
                            "'Code' TEXT NOT NULL, " +
                            "'Limit' INTEGER NOT NULL, " +
                            "'IsActive' INTEGER NOT NULL, " +
                            "'FyEndDate' TEXT NOT NULL); " +
                        "CREATE TABLE 'IncomeTaxDeclarations' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'HeadCode' TEXT, " +
                            "'Code' TEXT NOT NULL, " +
                            "'Amount' INTEGER NOT NULL, " +
                            "'FyYearEnd' TEXT NOT NULL); " +
                        "CREATE TABLE 'IncomeTaxComputations' (" +
                            "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                            "'EmployeeId' INTEGER NOT NULL, " +
                            "'PeriodId' INTEGER NOT NULL, " +
                            "'SerialNo' INTEGER NOT NULL, " +
                            "'Description' TEXT, " +
                            "'SubSubAmount' INTEGER NOT NULL, " +
                            "'SubAmount' INTEGER NOT NULL, " +
                            "'Amount' INTEGER NOT NULL); "
                    );
                    //indexes
                    app.Database.ExecuteSqlCommand(
                        "CREATE INDEX 'AppLogs_IX_Synced' ON 'Applogs' ('Synced'); " +
                        "CREATE INDEX 'WeekOffs_IX_LocationId' ON 'WeekOffs' ('LocationId'); " +
                        "CREATE INDEX 'Holidays_IX_LocationId' ON 'Holidays' ('LocationId'); " +
                        "CREATE INDEX 'DeductionCaptures_IX_EmployeeId' ON 'DeductionCaptures' ('EmployeeId'); " +
                        "CREATE INDEX 'DeductionCaptures_IX_PeriodId' ON 'DeductionCaptures' ('PeriodId'); " +
                        "CREATE INDEX 'LoanDeductions_IX_EmployeeId' ON 'LoanDeductions' ('EmployeeId'); " +
                        "CREATE INDEX 'AttendanceCaptures_IX_EmployeeId' ON 'AttendanceCaptures' ('EmployeeId'); " +
                        "CREATE INDEX 'AttendanceSummaries_IX_EmployeeId' ON 'AttendanceSummaries' ('EmployeeId'); " +
                        "CREATE INDEX 'AttendanceSummaries_IX_PeriodId' ON 'AttendanceSummaries' ('PeriodId'); " +
                        "CREATE INDEX 'AttendancePunches_IX_EmployeeId' ON 'AttendancePunches' ('EmployeeId'); " +
                        "CREATE INDEX 'AttendancePunchSlots_IX_EmployeeId' ON 'AttendancePunchSlots' ('EmployeeId'); " +
                        "CREATE INDEX 'AttendanceTimeSummaries_IX_EmployeeId' ON 'AttendanceTimeSummaries' ('EmployeeId');"+
                        "CREATE INDEX 'Employees_IX_DateOfJoining' ON 'Employees' ('DateOfJoining');"+
                        "CREATE INDEX 'Employees_IX_DateOfExit' ON 'Employees' ('DateOfExit');"+
                        "CREATE INDEX 'WorkProfiles_IX_EmployeeId' ON 'WorkProfiles' ('EmployeeId');"+
                        "CREATE INDEX 'Salaries_IX_EmployeeId' ON 'Salaries' ('EmployeeId');"+
                        "CREATE INDEX 'Salaries_IX_IsActive' ON 'Salaries' ('IsActive');"+
                        "CREATE INDEX 'SalaryCaptures_IX_PeriodId' ON 'SalaryCaptures' ('PeriodId');"+
                        "CREATE INDEX 'SalaryCaptures_IX_EmployeeId' ON 'SalaryCaptures' ('EmployeeId');"+
                        "CREATE INDEX 'MonthSalaries_IX_PeriodId' ON 'MonthSalaries' ('PeriodId');"+
                        "CREATE INDEX 'MonthSalaries_IX_EmployeeId' ON 'MonthSalaries' ('EmployeeId');"+
                        "CREATE INDEX 'MonthSummaries_IX_PeriodId' ON 'MonthSummaries' ('PeriodId');"+
                        "CREATE INDEX 'MonthSummaries_IX_EmployeeId' ON 'MonthSummaries' ('EmployeeId');"+
                        "CREATE INDEX 'ProfTaxRates_IX_StateName' ON 'ProfTaxRates' ('StateName');"
                    );
                    // The single configuration row is written first and stamped with the current
                    // DbVersion constant, which is the value UpgradeDatabase later compares
                    // against. CompanyName is what GenerateListOfCompanies reads back to list the
                    // file. CreatedOn is stored in UTC.
                    AppConfig cnf = new AppConfig();
                    cnf.CompanyName = CompanyName;
                    cnf.StateName = StateName;
                    cnf.CreatedOn = DateTime.UtcNow;
                    cnf.DbVersion = DbVersion;
                    app.AppConfigs.Add(cnf);
                    app.SaveChanges();

                    // Seeds 36 state and union-territory names. Name is the primary key of
                    // IndianStates, so a repeated name in this list would make the SaveChanges
                    // after it fail.
                    app.IndianStates.AddRange(new List<IndianState> {
                        new IndianState { Name = "Andaman and Nicobar Islands" },
                        new IndianState { Name = "Andhra Pradesh" },
                        new IndianState { Name = "Arunachal Pradesh" },
                        new IndianState { Name = "Assam" },
                        new IndianState { Name = "Bihar" },
                        new IndianState { Name = "Chandigarh" },
                        new IndianState { Name = "Chhattisgarh" },
                        new IndianState { Name = "Dadra and Nagar Haveli" },
                        new IndianState { Name = "Daman and Diu" },
                        new IndianState { Name = "Delhi" },
                        new IndianState { Name = "Goa" },
                        new IndianState { Name = "Gujarat" },
                        new IndianState { Name = "Haryana" },
                        new IndianState { Name = "Himachal Pradesh" },
                        new IndianState { Name = "Jammu and Kashmir" },
                        new IndianState { Name = "Jharkhand" },
                        new IndianState { Name = "Karnataka" },
                        new IndianState { Name = "Kerala" },
                        new IndianState { Name = "Lakshadweep" },
                        new IndianState { Name = "Madhya Pradesh" },
                        new IndianState { Name = "Maharashtra" },
                        new IndianState { Name = "Manipur" },
                        new IndianState { Name = "Meghalaya" },
                        new IndianState { Name = "Mizoram" },
                        new IndianState { Name = "Nagaland" },
                        new IndianState { Name = "Odisha" },
                        new IndianState { Name = "Puducherry" },
                        new IndianState { Name = "Punjab" },
                        new IndianState { Name = "Rajasthan" },
                        new IndianState { Name = "Sikkim" },
                        new IndianState { Name = "Tamil Nadu" },
                        new IndianState { Name = "Telangana" },
                        new IndianState { Name = "Tripura" },
                        new IndianState { Name = "Uttar Pradesh" },
                        new IndianState { Name = "Uttarakhand" },
                        new IndianState { Name = "West Bengal" }
                    });
                    app.SaveChanges();

                    // A fresh 20-character salt per company file, so the same input gives a
                    // different stored hash in each file.
                    string Salt = Functions.RandomString(20);
                    SHA256 crypt = SHA256.Create();
                    // SHA-256 over the UTF-16 (Encoding.Unicode) bytes of the lowercase text
                    // "admin" followed by the salt. Any code that checks this value has to rebuild
                    // the same string, in the same order, with the same encoding and the same
                    // Functions.HashToString conversion.
                    string HashSalt = Functions.HashToString(crypt.ComputeHash(Encoding.Unicode.GetBytes("admin".ToLower() + Salt)));
                    // Creates the single initial user, with both IsActive and IsAdmin set, so the
                    // new file is not left without an administrator.
                    app.Users.Add(new User
                    {
                        FullName = "Administrator",
                        IsActive = true,
                        IsAdmin = true,
                        Username = "admin",
                        Password = HashSalt,
                        Salt = Salt
                    });
                    // Each master below is saved on its own before the next one is added, so the
                    // row a later default refers to by Id already exists.
                    app.SaveChanges();
                    //masters
                    app.CostCenters.Add(new CostCenter { Name = "Default Cost Center" });
                    app.SaveChanges();
                    app.Departments.Add(new Department { Name = "Default Department" });
                    app.SaveChanges();
                    app.Grades.Add(new Grade { Name = "Default Grade" });
                    app.SaveChanges();
                    // GradeId 1 is the Id AUTOINCREMENT gave to "Default Grade", the only row just
                    // inserted into the empty Grades table.
                    app.Designations.Add(new Designation { Name = "Default Designation", GradeId = 1 });
                    app.SaveChanges();
                    // Uses the company's StateName. ESI and PF are off for this location, and the
                    // other applicability flags are left at their defaults.
                    app.Locations.Add(new Location { Name = "Default Location", StateName = StateName, ESIApplicable = false, PFApplicable = false });
                    app.SaveChanges();
                    // Default shift runs from 9:00 to 18:00, stored as separate hour and minute
                    // integers.
                    app.Shifts.Add(new Shift { Name = "Default Shift", StartHH = 9, StartMM = 0, EndHH = 18, EndMM = 0, IsDefault = true });
                    app.SaveChanges();
                    // LocationId 1 is the "Default Location" saved just above. Only Sun is true,
                    // so Sunday is the sole week-off day.
                    app.WeekOffs.Add(new WeekOff { Mon = false, Tue = false, Wed = false, Thu = false, Fri = false, Sat = false, Sun = true, LocationId =1 });
                    app.SaveChanges();
                    // The first period is active and open. Its name comes from dateStart using the
                    // current culture, for example 1 April 2020 gives "Apr-2020" under English
                    // month names.
                    app.Periods.Add(new Period { Name = dateStart.ToString("MMM-yyyy"), DateStart = dateStart, DateEnd = dateEnd, IsActive = true, IsClosed = false });
                    app.SaveChanges();
                    // Four built-in components, each carrying a SysCode. Two have CompType "F" and
                    // two "S", and the SortId values 1, 2, 11 and 12 fix their display order.
                    app.Components.AddRange(new List<Component>()
                    {
                        new Component() { Name = "Basic Salary", Alias = "BASIC", SysCode = "BASIC", CompType = "F", IsActive = true, SortId = 1 },
                        new Component() { Name = "House Rent Allowance", Alias = "HRA", SysCode = "HRA", CompType = "F", IsActive = true, SortId = 2 },
                        new Component() { Name = "Leave Encashment", Alias = "L.E.", SysCode = "LE", CompType = "S", IsActive = true, SortId = 11 },
                        new Component() { Name = "Loan", Alias = "LOAN", SysCode = "LOAN", CompType = "S", IsActive = true, SortId = 12 }
                    });
                    app.SaveChanges();
                    // Six built-in deductions, all created inactive with DedType "S". Each has a
                    // SysCode identical to its alias.
                    app.Deductions.AddRange(new List<Deduction>() {
                        new Deduction() { Name = "ESI", Alias = "ESI", DedType = "S", SysCode="ESI", IsActive = false, SortId = 1 },
                        new Deduction() { Name = "PF", Alias = "PF", DedType = "S", SysCode="PF", IsActive = false, SortId = 2 },
                        new Deduction() { Name = "VPF", Alias = "VPF", DedType = "S", SysCode="VPF", IsActive = false, SortId = 3 },
                        new Deduction() { Name = "PROF TAX", Alias = "PTAX", DedType = "S", SysCode="PTAX", IsActive = false, SortId = 4 },
                        new Deduction() { Name = "INC TAX", Alias = "ITAX", DedType = "S", SysCode="ITAX", IsActive = false, SortId = 5 },
                        new Deduction() { Name = "LOAN INST", Alias = "LOAN", DedType = "S", SysCode="LOAN", IsActive = false, SortId = 6 }
                    });
                    app.SaveChanges();
                    // Six attendance types. Only PRESENT is IsDefault, and only the first four
                    // carry a SysCode; the two leave types have none.
                    app.AttendanceTypes.AddRange(new List<AttendanceType>() {
                        new AttendanceType() { Name = "PRESENT", Alias = "P", IsPaid = true, IsDefault = true, Color="Blue", SysCode="P" },
                        new AttendanceType() { Name = "ABSENT", Alias = "A", IsPaid = false, Color = "Red", SysCode="A" },
                        new AttendanceType() { Name = "HOLIDAY", Alias = "H", IsPaid = true, Color = "Green", SysCode="H" },
                        new AttendanceType() { Name = "WEEKOFF", Alias = "W", IsPaid = true, Color = "Gray", SysCode="W" },
                        new AttendanceType() { Name = "CASUAL LEAVE", Alias = "CL", IsPaid = true, Color = "Orange" },
                        new AttendanceType() { Name = "SICK LEAVE", Alias = "SL", IsPaid = true, Color = "Orange" }
                    });
                    app.SaveChanges();
                    // DefaultAttendance "A" matches the Alias and SysCode of the ABSENT type
                    // seeded just above. MinPresentMinutes is 10.
                    app.AttendanceSettings.Add(new AttendanceSetting { DefaultAttendance = "A", PresentIfPunchFound = true, MinPresentMinutes = 10 });
                    app.SaveChanges();
                    // Seeded with a fixed start date of 1 July 2019, a Ceiling of 21000, an
                    // Employee rate of 0.75 and an Employer rate of 3.25. IsActive is not set
                    // here.
                    app.EsiRates.Add(new EsiRate
                    {
                        StartDate = new DateTime(2019, 7, 1),
                        Ceiling = 21000,
                        Employee = 0.75M,
                        Employer = 3.25M
                    });
                    app.SaveChanges();
                    // The PF rate starts on the first period's start date and is created inactive.
                    // The senior columns apply from SeniorAge 58. The employee PF maximum salary
                    // is 0, while the employer PF, pension and EDLI maximums are 21000.
                    app.PfRates.Add(new PfRate
                    {
                        IsActive = false,
                        StartDate = dateStart,
                        EmployeePfPercent = 12,
                        EmployerPfPercent = 3.67M,
                        EmployerPensionPercent = 8.33M,
                        EmployeePfPercentSenior = 12,
                        EmployerPfPercentSenior = 12,
                        EmployerPensionPercentSenior = 0,
                        SeniorAge = 58,
                        EmployeePfMaxSalary = 0,
                        EmployerPfMaxSalary = 21000,
                        EmployerPensionMaxSalary = 21000,
                        EdliMaxSalary = 21000
                    });
                    app.SaveChanges();
                    // Professional tax bands for a set of states, all inactive, each starting 1
                    // April 2017, and each state's last band ending at 99999999. Most rows have
                    // DeductionMonth 0. Madhya Pradesh and Maharashtra also repeat a band with
                    // DeductionMonth 3 and a different Amount, so a lookup by state and salary
                    // alone can match two rows.
                    app.ProfTaxRates.AddRange(new List<ProfTaxRate>()
                    {
                        new ProfTaxRate { IsActive = false, StateName = "Andhra Pradesh", LimitFrom = 0, LimitTo = 4999, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Andhra Pradesh", LimitFrom = 5000, LimitTo = 5999, Amount = 60, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Andhra Pradesh", LimitFrom = 6000, LimitTo = 9999, Amount = 80, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Andhra Pradesh", LimitFrom = 10000, LimitTo = 14999, Amount = 100, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Andhra Pradesh", LimitFrom = 15000, LimitTo = 19999, Amount = 150, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Andhra Pradesh", LimitFrom = 20000, LimitTo = 99999999, Amount = 200, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Assam", LimitFrom = 0, LimitTo = 3500, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Assam", LimitFrom = 3501, LimitTo = 5000, Amount = 30, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Assam", LimitFrom = 5001, LimitTo = 7000, Amount = 75, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Assam", LimitFrom = 7001, LimitTo = 9000, Amount = 110, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Assam", LimitFrom = 9001, LimitTo = 99999999, Amount = 208, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Chhattisgarh", LimitFrom = 0, LimitTo = 12500, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Chhattisgarh", LimitFrom = 12501, LimitTo = 16667, Amount = 150, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Chhattisgarh", LimitFrom = 16668, LimitTo = 20833, Amount = 180, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Chhattisgarh", LimitFrom = 20834, LimitTo = 25000, Amount = 190, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Chhattisgarh", LimitFrom = 25001, LimitTo = 99999999, Amount = 200, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Gujarat", LimitFrom = 0, LimitTo = 2999, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Gujarat", LimitFrom = 3000, LimitTo = 5999, Amount = 20, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Gujarat", LimitFrom = 6000, LimitTo = 8999, Amount = 80, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Gujarat", LimitFrom = 9000, LimitTo = 11999, Amount = 150, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Gujarat", LimitFrom = 12000, LimitTo = 99999999, Amount = 200, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Karnataka", LimitFrom = 0, LimitTo = 2999, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Karnataka", LimitFrom = 3000, LimitTo = 4999, Amount = 30, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Karnataka", LimitFrom = 5000, LimitTo = 7999, Amount = 60, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Karnataka", LimitFrom = 8000, LimitTo = 9999, Amount = 100, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Karnataka", LimitFrom = 10000, LimitTo = 14999, Amount = 150, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Karnataka", LimitFrom = 15000, LimitTo = 99999999, Amount = 200, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Kerala", LimitFrom = 0, LimitTo = 1999, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Kerala", LimitFrom = 2000, LimitTo = 2999, Amount = 20, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Kerala", LimitFrom = 3000, LimitTo = 4999, Amount = 30, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Kerala", LimitFrom = 5000, LimitTo = 7499, Amount = 50, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Kerala", LimitFrom = 7500, LimitTo = 9999, Amount = 75, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Kerala", LimitFrom = 10000, LimitTo = 12499, Amount = 100, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Kerala", LimitFrom = 12500, LimitTo = 16666, Amount = 125, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Kerala", LimitFrom = 16667, LimitTo = 20833, Amount = 166, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Kerala", LimitFrom = 20834, LimitTo = 99999999, Amount = 208, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Madhya Pradesh", LimitFrom = 0, LimitTo = 10000, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Madhya Pradesh", LimitFrom = 10001, LimitTo = 12500, Amount = 88, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Madhya Pradesh", LimitFrom = 10001, LimitTo = 12500, Amount = 87, DeductionMonth=3, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Madhya Pradesh", LimitFrom = 12501, LimitTo = 15000, Amount = 125, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Madhya Pradesh", LimitFrom = 15001, LimitTo = 99999999, Amount = 208, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Madhya Pradesh", LimitFrom = 15001, LimitTo = 99999999, Amount = 212, DeductionMonth=3, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Maharashtra", LimitFrom = 0, LimitTo = 2499, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Maharashtra", LimitFrom = 2500, LimitTo = 3500, Amount = 60, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Maharashtra", LimitFrom = 3500, LimitTo = 4999, Amount = 120, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Maharashtra", LimitFrom = 5000, LimitTo = 9999, Amount = 175, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Maharashtra", LimitFrom = 10000, LimitTo = 99999999, Amount = 200, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Maharashtra", LimitFrom = 10000, LimitTo = 99999999, Amount = 300, DeductionMonth=3, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Meghalaya", LimitFrom = 0, LimitTo = 4166, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Meghalaya", LimitFrom = 4167, LimitTo = 6250, Amount = 17, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Meghalaya", LimitFrom = 6251, LimitTo = 8333, Amount = 25, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Meghalaya", LimitFrom = 8334, LimitTo = 12500, Amount = 42, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Meghalaya", LimitFrom = 12501, LimitTo = 16666, Amount = 63, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Meghalaya", LimitFrom = 16667, LimitTo = 20833, Amount = 33, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Meghalaya", LimitFrom = 20834, LimitTo = 25000, Amount = 35, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Meghalaya", LimitFrom = 25001, LimitTo = 99999999, Amount = 38, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Odisha", LimitFrom = 0, LimitTo = 5000, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Odisha", LimitFrom = 5001, LimitTo = 6000, Amount = 30, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Odisha", LimitFrom = 6001, LimitTo = 8000, Amount = 50, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Odisha", LimitFrom = 8001, LimitTo = 10000, Amount = 75, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Odisha", LimitFrom = 10001, LimitTo = 15000, Amount = 100, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Odisha", LimitFrom = 15001, LimitTo = 20000, Amount = 150, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Odisha", LimitFrom = 20001, LimitTo = 99999999, Amount = 200, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tamil Nadu", LimitFrom = 0, LimitTo = 3500, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tamil Nadu", LimitFrom = 3501, LimitTo = 5000, Amount = 17, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tamil Nadu", LimitFrom = 5001, LimitTo = 7500, Amount = 39, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tamil Nadu", LimitFrom = 7501, LimitTo = 10000, Amount = 85, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tamil Nadu", LimitFrom = 10001, LimitTo = 12500, Amount = 127, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tamil Nadu", LimitFrom = 12501, LimitTo = 99999999, Amount = 183, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tripura", LimitFrom = 0, LimitTo = 2500, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tripura", LimitFrom = 2501, LimitTo = 3500, Amount = 55, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tripura", LimitFrom = 3501, LimitTo = 4500, Amount = 85, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tripura", LimitFrom = 4501, LimitTo = 6500, Amount = 100, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tripura", LimitFrom = 6501, LimitTo = 10000, Amount = 140, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "Tripura", LimitFrom = 10001, LimitTo = 99999999, Amount = 180, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "West Bengal", LimitFrom = 0, LimitTo = 5000, Amount = 0, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "West Bengal", LimitFrom = 5001, LimitTo = 6000, Amount = 40, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "West Bengal", LimitFrom = 6001, LimitTo = 7000, Amount = 45, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "West Bengal", LimitFrom = 7001, LimitTo = 8000, Amount = 50, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "West Bengal", LimitFrom = 8001, LimitTo = 9000, Amount = 90, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "West Bengal", LimitFrom = 9001, LimitTo = 15000, Amount = 110, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "West Bengal", LimitFrom = 15001, LimitTo = 25000, Amount = 130, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "West Bengal", LimitFrom = 25001, LimitTo = 40000, Amount = 150, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) },
                        new ProfTaxRate { IsActive = false, StateName = "West Bengal", LimitFrom = 40001, LimitTo = 99999999, Amount = 200, DeductionMonth=0, StartDate=new DateTime(2017, 4, 1) }
                    });
                    // Saved as one batch, so a validation failure in any band rejects the whole
                    // list.
                    app.SaveChanges();
                    // One fixed financial-year end date, 31 March 2021, is stamped on every income
                    // tax head limit, deduction limit and rate row seeded below.
                    DateTime fyEndDate = new DateTime(2021, 3, 31);
                    // One head limit of 150000 under the _80CX code, which the first group of
                    // deduction limits below names as their HeadCode.
                    app.IncomeTaxHeadLimits.AddRange(new IncomeTaxHeadLimit[] {
                        new IncomeTaxHeadLimit() { Code = IncomeTaxCodes.Code._80CX.ToString(), Limit = 150000, FyEndDate = fyEndDate },
                    });
                    app.SaveChanges();
                    // 33 deduction limits, all active. The first 11 carry HeadCode _80CX and so
                    // sit under the head limit above; the other 22 have no HeadCode. Several have
                    // Limit 0.
                    app.IncomeTaxDeductionLimits.AddRange(new IncomeTaxDeductionLimit[] {
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80C_EPF.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80C_PPF.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80C_HLP.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80C_IP.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80C_TD.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80C_NSC.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80C_MF.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80C_CE.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80C_O.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80CCC.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { HeadCode = IncomeTaxCodes.Code._80CX.ToString(), Code =IncomeTaxCodes.Code._80CCD.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80CCG.ToString(), Limit = 50000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80CCD1A.ToString(), Limit = 50000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80CCD2.ToString(), Limit = 150000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80D.ToString(), Limit = 25000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80D_S.ToString(), Limit = 30000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80D_P.ToString(), Limit = 25000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80D_PS.ToString(), Limit = 30000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80DD.ToString(), Limit = 50000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80DD_S.ToString(), Limit = 100000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80DDB.ToString(), Limit = 40000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80DDB_S1.ToString(), Limit = 60000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80DDB_S2.ToString(), Limit = 80000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80E.ToString(), Limit = 0, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80G_50.ToString(), Limit = 0, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80G_100.ToString(), Limit = 0, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80GGA_C.ToString(), Limit = 10000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80GGA_NC.ToString(), Limit = 0, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80GGC.ToString(), Limit = 0, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80TTA.ToString(), Limit = 10000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80U.ToString(), Limit = 50000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80U_S.ToString(), Limit = 100000, IsActive = true, FyEndDate = fyEndDate },
                        new IncomeTaxDeductionLimit() { Code =IncomeTaxCodes.Code._80EE.ToString(), Limit = 100000, IsActive = true, FyEndDate = fyEndDate }
                    });
                    app.SaveChanges();
                    // Slab rows per Category, with Alternate false and true as separate sets.
                    // Within each set, a row's FixedAmount equals the previous row's FixedAmount
                    // plus the previous Percent of the gap between the two Above values. For
                    // example, category J: 0 + 5% of 250000 = 12500, then 12500 + 20% of 500000 =
                    // 112500. New slabs have to keep that chain.
                    app.IncomeTaxRates.AddRange(new IncomeTaxRate[] {
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = false, Category = "J", Above = 250001, FixedAmount = 0, Percent = 5 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = false, Category = "J", Above = 500001, FixedAmount = 12500, Percent = 20 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = false, Category = "J", Above = 1000001, FixedAmount = 112500, Percent = 30 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = false, Category = "S1", Above = 300001, FixedAmount = 0, Percent = 5 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = false, Category = "S1", Above = 500001, FixedAmount = 10000, Percent = 20 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = false, Category = "S1", Above = 1000001, FixedAmount = 110000, Percent = 30 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = false, Category = "S2", Above = 500001, FixedAmount = 0, Percent = 20 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = false, Category = "S2", Above = 1000001, FixedAmount = 100000, Percent = 30 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = true, Category = "J", Above = 250001, FixedAmount = 0, Percent = 5 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = true, Category = "J", Above = 500001, FixedAmount = 12500, Percent = 10 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = true, Category = "J", Above = 750001, FixedAmount = 37500, Percent = 15 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = true, Category = "J", Above = 1000001, FixedAmount = 75000, Percent = 20 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = true, Category = "J", Above = 1250001, FixedAmount = 125000, Percent = 25 },
                        new IncomeTaxRate() { FyEndDate = fyEndDate, Alternate = true, Category = "J", Above = 1500001, FixedAmount = 187500, Percent = 30 }
                    });
                    // Last write of the seeding. Only after this point does control leave the
                    // using block and reach the list refresh.
                    app.SaveChanges();
                }
            }
            catch (DbEntityValidationException e)
            {
                // Reports only the first message of the first failing entity. For example, a
                // missing required property on the admin user surfaces as that single property's
                // validation message.
                Message = e.EntityValidationErrors.ToList()[0].ValidationErrors.ToList()[0].ErrorMessage;
                return false;
            }
            catch (Exception ex)
            {
                // Takes the deepest message up to two levels down, because the useful SQLite error
                // is typically wrapped in outer update exceptions. For example, an exception
                // wrapping an update exception that wraps a SQLite error yields the SQLite error's
                // text.
                if (ex.InnerException != null)
                    if (ex.InnerException.InnerException != null)
                        Message = ex.InnerException.InnerException.Message;
                    else
                        Message = ex.InnerException.Message;
                else
                    Message = ex.Message;
                // No list refresh on failure, so a partially built file is not added to list.json
                // here; a later forced GenerateListOfCompanies would list it if its AppConfigs row
                // was saved.
                return false;
            }
            // Rebuilds list.json so the new company appears; this call is not awaited.
            DbOperations.GenerateListOfCompanies();
            // Returns true as soon as the list refresh has been started.
            return true;
        }
        /// <summary>
        /// Upgrades the database the AppDbContext opens, from its stored DbVersion up to 7, one
        /// version at a time. It returns true with a success message, including when no step was
        /// needed. It returns false with a message when the AppConfigs row is missing or any SQL
        /// fails; errors are also logged.
        /// </summary>
        public static bool UpgradeDatabase(out string Message)
        {
            try
            {
                // A single context serves the version read and every upgrade statement.
                using (AppDbContext app = new AppDbContext())
                {
                    //check current version
                    AppConfig cnf = app.AppConfigs.FirstOrDefault();
                    // FirstOrDefault returns null when the AppConfigs table exists but holds no
                    // rows. A file with no AppConfigs table at all makes the query throw, and that
                    // case lands in the catch below instead.
                    if (cnf == null)
                    {
                        Message = "Database file is either corrupted or invalid. [AppConfigs Table not found]";
                        return false;
                    }

                    // Each following if tests the local ver, and each step raises ver before the
                    // next test, so the steps chain. A version-1 file runs all six steps in order,
                    // a version-5 file runs only the last two, and a file already at 7 or higher
                    // runs none. The version-1 step rebuilds AttendanceTimeSummaries and
                    // AttendanceCaptures through temporary tables, because SQLite cannot alter a
                    // column in place.
                    var ver = cnf.DbVersion;
                    //v1 to v2
                    if (ver == 1)
                    {
                        //sqlite doesn't support column change, hence create temp 
                        app.Database.ExecuteSqlCommand(
                            " CREATE TEMPORARY TABLE 'temp1' (" +
                                "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "'EmployeeId' INTEGER NOT NULL, " +
                                "'Date' TEXT NOT NULL, " +
                                "'ShiftStart' TEXT NOT NULL, " +
                                "'ShiftEnd' TEXT NOT NULL, " +
                                "'ActualStart' TEXT, " +
                                "'ActualEnd' TEXT, " +
                                "'EarlyMinutes' INTEGER NOT NULL, " +
                                "'InMinutes' INTEGER NOT NULL, " +
                                "'OutMinutes' INTEGER NOT NULL, " +
                                "'LateMinutes' INTEGER NOT NULL); " +
                            "INSERT INTO 'temp1' (EmployeeId, Date, ShiftStart, ShiftEnd, ActualStart, ActualEnd, EarlyMinutes, InMinutes, OutMinutes, LateMinutes) " +
                            "SELECT EmployeeId, Date, ShiftStart, ShiftEnd, ActualStart, ActualEnd, EarlyMinutes, InMinutes, 0, LateMinutes FROM AttendanceTimeSummaries; " +
                            "DROP TABLE 'AttendanceTimeSummaries'; " +
                            "CREATE TABLE 'AttendanceTimeSummaries' (" +
                                "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "'EmployeeId' INTEGER NOT NULL, " +
                                "'Date' TEXT NOT NULL, " +
                                "'ShiftStart' TEXT NOT NULL, " +
                                "'ShiftEnd' TEXT NOT NULL, " +
                                "'ActualStart' TEXT, " +
                                "'ActualEnd' TEXT, " +
                                "'EarlyMinutes' INTEGER NOT NULL, " +
                                "'InMinutes' INTEGER NOT NULL, " +
                                "'OutMinutes' INTEGER NOT NULL, " +
                                "'LateMinutes' INTEGER NOT NULL); " +
                            "INSERT INTO 'AttendanceTimeSummaries' (EmployeeId, Date, ShiftStart, ShiftEnd, ActualStart, ActualEnd, EarlyMinutes, InMinutes, OutMinutes, LateMinutes) " +
                            "SELECT EmployeeId, Date, ShiftStart, ShiftEnd, ActualStart, ActualEnd, EarlyMinutes, InMinutes, OutMinutes, LateMinutes FROM temp1; " +
                            "DROP TABLE 'temp1'; "+
                            "CREATE INDEX 'AttendanceTimeSummaries_IX_EmployeeId' ON 'AttendanceTimeSummaries' ('EmployeeId'); "
                        );
                        //change data type
                        app.Database.ExecuteSqlCommand(
                            " CREATE TEMPORARY TABLE 'temp1' (" +
                                "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "'Date' TEXT NOT NULL, " +
                                "'EmployeeId' INTEGER NOT NULL, " +
                                "'AttendanceId1' INTEGER NOT NULL, " +
                                "'AttendanceId2' INTEGER, " +
                                "'PayFactor' NUMERIC NOT NULL, " +
                                "'Comments' TEXT); " +
                            "INSERT INTO 'temp1' (Date, EmployeeId, AttendanceId1, AttendanceId2, PayFactor, Comments) " +
                            "SELECT Date, EmployeeId, AttendanceId1, AttendanceId2, PayFactor, Comments FROM AttendanceCaptures; " +
                            "DROP TABLE 'AttendanceCaptures'; " +
                            "CREATE TABLE 'AttendanceCaptures' (" +
                                "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "'Date' TEXT NOT NULL, " +
                                "'EmployeeId' INTEGER NOT NULL, " +
                                "'AttendanceId1' INTEGER NOT NULL, " +
                                "'AttendanceId2' INTEGER, " +
                                "'PayFactor' NUMERIC NOT NULL, " +
                                "'Comments' TEXT); " +
                            "INSERT INTO 'AttendanceCaptures' (Date, EmployeeId, AttendanceId1, AttendanceId2, PayFactor, Comments) " +
                            "SELECT Date, EmployeeId, AttendanceId1, AttendanceId2, PayFactor, Comments FROM temp1; " +
                            "DROP TABLE 'temp1'; "+
                            "CREATE INDEX 'AttendanceCaptures_IX_EmployeeId' ON 'AttendanceCaptures' ('EmployeeId'); "
                        );

                        // Each step stamps its new version into AppConfigs right after its own
                        // SQL. If a later step fails, the stored version stays at the last
                        // completed step, and the next call resumes from there. In the version-1
                        // step above, Id is left out of the INSERT lists, so rebuilt rows get new
                        // Ids, and every copied time summary gets OutMinutes 0. The indexes are
                        // recreated because DROP TABLE removed them.
                        app.Database.ExecuteSqlCommand(
                            "UPDATE AppConfigs SET DbVersion=2; "
                        );
                        // Updating the local copy lets the next if run in this same call; the cnf
                        // entity is not refreshed.
                        ver = 2;
                    }
                    // Version 2 to 3 first rebuilds AppConfigs through a temporary table. LIMIT 1
                    // on both copies means only one configuration row survives, and it gets a new
                    // Id. Then it adds IsDefault to AttendanceCaptures.
                    if (ver == 2)
                    {
                        //new table parameters, default value used because sqlite doesn't support add column without default constraint.
                        app.Database.ExecuteSqlCommand(
                            " CREATE TEMPORARY TABLE 'temp1' (" +
                                "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "'CompanyName' TEXT NOT NULL, " +
                                "'StateName' TEXT NOT NULL, " +
                                "'DbVersion' INTEGER NOT NULL, " +
                                "'EmployeeCodePrefix' TEXT, " +
                                "'EmployeeCodeSuffix' TEXT, " +
                                "'EmployeeCodeLength' INTEGER, " +
                                "'CreatedOn' TEXT NOT NULL); " +
                            "INSERT INTO 'temp1' (CompanyName, StateName, DbVersion, EmployeeCodePrefix, EmployeeCodeSuffix, EmployeeCodeLength, CreatedOn) " +
                            "SELECT CompanyName, StateName, DbVersion, EmployeeCodePrefix, EmployeeCodeSuffix, EmployeeCodeLength, CreatedOn FROM AppConfigs LIMIT 1; " +
                            "DROP TABLE 'AppConfigs'; " +
                            "CREATE TABLE 'AppConfigs' (" +
                                "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "'CompanyName' TEXT NOT NULL, " +
                                "'StateName' TEXT NOT NULL, " +
                                "'DbVersion' INTEGER NOT NULL, " +
                                "'EmployeeCodePrefix' TEXT, " +
                                "'EmployeeCodeSuffix' TEXT, " +
                                "'EmployeeCodeLength' INTEGER, " +
                                "'CreatedOn' TEXT NOT NULL); " +
                            "INSERT INTO 'AppConfigs' (CompanyName, StateName, DbVersion, EmployeeCodePrefix, EmployeeCodeSuffix, EmployeeCodeLength, CreatedOn) " +
                            "SELECT CompanyName, StateName, DbVersion, EmployeeCodePrefix, EmployeeCodeSuffix, EmployeeCodeLength, CreatedOn FROM 'temp1' LIMIT 1; " +
                            "DROP TABLE 'temp1'; "
                        );
                        // SQLite's ADD COLUMN with NOT NULL needs a non-null default, so every
                        // existing capture row gets IsDefault 0.
                        app.Database.ExecuteSqlCommand(
                            "ALTER TABLE 'AttendanceCaptures' ADD COLUMN 'IsDefault' INTEGER NOT NULL DEFAULT(0); "
                        );
                        app.Database.ExecuteSqlCommand(
                            "UPDATE AppConfigs SET DbVersion=3; "
                        );
                        ver = 3;
                    }
                    // Version 3 to 4 adds two columns in one batch. Existing salary register
                    // formats get WeekOffs 0, and the existing attendance settings row gets
                    // PresentIfPunchFound 1, which matches the value CreateNewCompany seeds.
                    if (ver == 3)
                    {
                        app.Database.ExecuteSqlCommand(
                            "ALTER TABLE 'SalaryRegisterFormats' ADD COLUMN 'WeekOffs' INTEGER NOT NULL DEFAULT(0); " +
                            "ALTER TABLE 'AttendanceSettings' ADD COLUMN 'PresentIfPunchFound' INTEGER NOT NULL DEFAULT(1); "
                        );
                        app.Database.ExecuteSqlCommand(
                            "UPDATE AppConfigs SET DbVersion=4; "
                        );
                        ver = 4;
                    }
                    // Version 4 to 5 only creates CalculatedComponentSettings, with the same
                    // definition CreateNewCompany uses. Running it on a file that already has the
                    // table would fail on CREATE TABLE.
                    if(ver == 4)
                    {
                        app.Database.ExecuteSqlCommand(
                            "CREATE TABLE 'CalculatedComponentSettings' (" +
                                "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "'ComponentId' INTEGER NOT NULL, " +
                                "'LinkedComponentId' INTEGER NOT NULL); "
                        );

                        app.Database.ExecuteSqlCommand(
                            "UPDATE AppConfigs SET DbVersion=5; "
                        );
                        ver = 5;
                    }
                    // Version 5 to 6 adds IsArrear to SalaryCaptures, defaulting existing rows to
                    // 0, and creates PfComputationArrears with the same columns CreateNewCompany
                    // uses.
                    if (ver == 5)
                    {
                        app.Database.ExecuteSqlCommand(
                            "ALTER TABLE 'SalaryCaptures' ADD COLUMN 'IsArrear' INTEGER NOT NULL DEFAULT(0); "
                        );
                        app.Database.ExecuteSqlCommand(
                            "CREATE TABLE 'PfComputationArrears' (" +
                                "'Id' INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "'PeriodId' INTEGER NOT NULL, " +
                                "'EmployeeId' INTEGER NOT NULL, " +
                                "'PfWages' INTEGER NOT NULL, " +
                                "'PensionWages' INTEGER NOT NULL, " +
                                "'EdliWages' INTEGER NOT NULL, " +
                                "'EmployeeAmount' INTEGER NOT NULL, " +
                                "'EmployerAmount' INTEGER NOT NULL, " +
                                "'PensionAmount' INTEGER NOT NULL);"
                        );
                        app.Database.ExecuteSqlCommand(
                            "UPDATE AppConfigs SET DbVersion=6; "
                        );
                        ver = 6;
                    }
                    // Version 6 to 7 adds IsDefault to SalaryRegisterFormats, so every existing
                    // format starts with 0. New files get this column from CreateNewCompany.
                    if(ver == 6)
                    {
                        app.Database.ExecuteSqlCommand(
                            "ALTER TABLE 'SalaryRegisterFormats' ADD COLUMN 'IsDefault' INTEGER NOT NULL DEFAULT(0); "
                        );
                        app.Database.ExecuteSqlCommand(
                            "UPDATE AppConfigs SET DbVersion=7; "
                        );
                        ver = 7;
                    }

                    // The message quotes the DbVersion constant, not ver, so it reads the same
                    // whether steps ran or the file was already current.
                    Message = "Database successfully upgraded to version " + DbOperations.DbVersion.ToString();
                    return true;
                }
            }
            catch (Exception Ex)
            {
                // Only the top-level message and one level of InnerException are used, unlike
                // CreateNewCompany, which looks two levels deep.
                string Msg = Ex.Message;
                if (Ex.InnerException != null)
                    Msg = Ex.InnerException.Message;
                // Logged before returning, so the failing statement's error is kept even though
                // the stored DbVersion already reflects any steps that completed before it.
                Logger.LogIt("error", "DbOperations | UpgradeDatabase | Error : " + Msg);
                // The message is returned through Message for the caller to show; this method
                // shows nothing itself.
                Message = "An error occurred while connecting to databse.\n" + Msg;
                return false;
            }
        }

    }
}
