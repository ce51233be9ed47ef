/*
 * Entity Framework 6 context that opens its own SQLite connection to the file at EnVar.DbFilePath
 * and exposes one DbSet for each stored entity type. Callers create a context, query or change the
 * sets, and call SaveChanges. Disposing the context also closes its connection. This class has no
 * OnModelCreating override, so tables and columns come from EF conventions and from the data
 * annotations on each entity class.
 */
using lorvonex.Classes;
using System.Data.Entity;
using System.Data.SQLite;

namespace lorvonex.Models
{
    public class AppDbContext : DbContext
    {
        /// <summary>
        /// Each context instance builds a new SQLiteConnection, so contexts never share a
        /// connection. Setting contextOwnsConnection to true makes the context responsible for
        /// disposing it. Version=3 in the connection string selects the SQLite 3 file format, and
        /// the path is read from EnVar.DbFilePath every time a context is constructed.
        /// </summary>
        public AppDbContext()
            : base(new SQLiteConnection
            {
                ConnectionString = "data source=" + EnVar.DbFilePath + ";Version=3;"
            }, contextOwnsConnection: true)
        { }

        /// <summary>
        /// The sets are virtual so they can be overridden, for example by a mocking framework. The
        /// entity classes shown in these files carry no Table attribute, so EF names each table
        /// after the class, not after the property.
        /// </summary>
        public virtual DbSet<AppConfig> AppConfigs { get; set; }
        public virtual DbSet<AppLog> AppLogs { get; set; }

        public virtual DbSet<IndianState> IndianStates { get; set; }

        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<UserAccess> UserAccesses { get; set; }

        public virtual DbSet<CostCenter> CostCenters { get; set; }
        public virtual DbSet<Department> Departments { get; set; }
        public virtual DbSet<Location> Locations { get; set; }
        public virtual DbSet<Grade> Grades { get; set; }
        public virtual DbSet<Designation> Designations { get; set; }
        public virtual DbSet<Shift> Shifts { get; set; }
        public virtual DbSet<WeekOff> WeekOffs { get; set; }
        public virtual DbSet<Holiday> Holidays { get; set; }
        public virtual DbSet<Period> Periods { get; set; }

        public virtual DbSet<Component> Components { get; set; }
        public virtual DbSet<ComponentTimeSetting> ComponentTimeSettings { get; set; }
        public virtual DbSet<CalculatedComponentSetting> CalculatedComponentSettings { get; set; }

        public virtual DbSet<Deduction> Deductions { get; set; }
        public virtual DbSet<DeductionDepartment> DeductionDepartments { get; set; }
        /// <summary>
        /// This set is named DeductionConditionalComponents, but its element type is
        /// DeductionFixedComponent, so queries through it return DeductionFixedComponent rows.
        /// </summary>
        public virtual DbSet<DeductionFixedComponent> DeductionConditionalComponents { get; set; }
        public virtual DbSet<DeductionPercentComponent> DeductionPercentComponents { get; set; }
        public virtual DbSet<Loan> Loans { get; set; }
        public virtual DbSet<LoanDeduction> LoanDeductions { get; set; }
        public virtual DbSet<DeductionCapture> DeductionCaptures { get; set; }

        public virtual DbSet<AttendanceType> AttendanceTypes { get; set; }
        public virtual DbSet<AttendanceEncashComponent> AttendanceEncashComponents { get; set; }
        public virtual DbSet<AttendanceCapture> AttendanceCaptures { get; set; }
        public virtual DbSet<AttendanceCorrection> AttendanceCorrections { get; set; }
        public virtual DbSet<AttendanceSummary> AttendanceSummaries { get; set; }
        public virtual DbSet<AttendanceImportSetting> AttendanceImportSettings { get; set; }
        public virtual DbSet<AttendancePunch> AttendancePunches { get; set; }
        public virtual DbSet<AttendancePunchSlot> AttendancePunchSlots { get; set; }
        public virtual DbSet<AttendanceTimeSummary> AttendanceTimeSummaries { get; set; }
        public virtual DbSet<AttendanceSetting> AttendanceSettings { get; set; }

        public virtual DbSet<Employee> Employees { get; set; }
        public virtual DbSet<Relative> Relatives { get; set; }
        public virtual DbSet<WorkProfile> WorkProfiles { get; set; }
        public virtual DbSet<Salary> Salaries { get; set; }
        public virtual DbSet<SalaryCapture> SalaryCaptures { get; set; }
        public virtual DbSet<MonthSalary> MonthSalaries { get; set; }
        public virtual DbSet<MonthSummary> MonthSummaries { get; set; }
        public virtual DbSet<SalaryRegisterFormat> SalaryRegisterFormats { get; set; }

        /// <summary>
        /// The Esi, Pf and ProfTax groups each combine a component set, a rate set and a
        /// computation set; the Pf group also has arrear and voluntary sets.
        /// </summary>
        public virtual DbSet<EsiComponent> EsiComponents { get; set; }
        public virtual DbSet<EsiRate> EsiRates { get; set; }
        public virtual DbSet<EsiComputation> EsiComputations { get; set; }
        public virtual DbSet<PfComponent> PfComponents { get; set; }
        public virtual DbSet<PfRate> PfRates { get; set; }
        public virtual DbSet<PfComputation> PfComputations { get; set; }
        public virtual DbSet<PfComputationArrear> PfComputationArrears { get; set; }
        public virtual DbSet<ProfTaxComponent> ProfTaxComponents { get; set; }
        public virtual DbSet<ProfTaxRate> ProfTaxRates { get; set; }
        public virtual DbSet<PfVoluntary> PfVoluntaries { get; set; }
        public virtual DbSet<ProfTaxComputation> ProfTaxComputations { get; set; }

        public virtual DbSet<IncomeTaxComponent> IncomeTaxComponents { get; set; }
        public virtual DbSet<IncomeTaxRate> IncomeTaxRates { get; set; }
        public virtual DbSet<IncomeTaxHeadLimit> IncomeTaxHeadLimits { get; set; }
        public virtual DbSet<IncomeTaxDeductionLimit> IncomeTaxDeductionLimits { get; set; }
        public virtual DbSet<IncomeTaxDeclaration> IncomeTaxDeclarations { get; set; }
        public virtual DbSet<IncomeTaxComputation> IncomeTaxComputations { get; set; }

    }
}
