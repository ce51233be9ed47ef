/*
 * Defines the Employee entity, whose data annotations set the key, the required columns and the
 * maximum text lengths that EF uses for the table and for validation. It also defines
 * EmployeeExit, which turns an exit-reason enum value, or its numeric index, into display text.
 * GetNameByIndex maps each index to a Code and passes it to GetNameByCode, so both methods return
 * the same text for the same reason.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class Employee
    {
        /// <summary>
        /// Putting [Key] on an int makes Id the primary key, which EF by convention treats as
        /// generated by the database.
        /// </summary>
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// [Required] makes the column non-null, and EF validation rejects null or empty strings at
        /// SaveChanges. StringLength limits the value to 25 characters in that same validation,
        /// since SQLite itself does not enforce declared text lengths.
        /// </summary>
        [Required]
        [StringLength(25)]
        public string EmployeeCode { get; set; }
        public bool IsActive { get; set; }
        [Required]
        [StringLength(100)]
        public string FirstName { get; set; }
        [StringLength(100)]
        public string MiddleName { get; set; }
        [Required]
        [StringLength(100)]
        public string LastName { get; set; }
        [Required]
        [StringLength(300)]
        public string DisplayName { get; set; }
        /// <summary>
        /// Holds a single character at most; nothing here restricts which character it is.
        /// </summary>
        [StringLength(1)]
        public string Gender { get; set; }
        [StringLength(100)]
        public string PermanentAddressLine1 { get; set; }
        [StringLength(100)]
        public string PermanentAddressLine2 { get; set; }
        [StringLength(100)]
        public string PermanentCity { get; set; }
        [StringLength(100)]
        public string PermanentState { get; set; }
        [StringLength(100)]
        public string PermanentCountry { get; set; }
        [StringLength(6)]
        public string PermanentPin { get; set; }
        [StringLength(100)]
        public string PresentAddressLine1 { get; set; }
        [StringLength(100)]
        public string PresentAddressLine2 { get; set; }
        [StringLength(100)]
        public string PresentCity { get; set; }
        [StringLength(100)]
        public string PresentState { get; set; }
        [StringLength(100)]
        public string PresentCountry { get; set; }
        [StringLength(6)]
        public string PresentPin { get; set; }
        [StringLength(100)]
        public string OfficeEmail { get; set; }
        [StringLength(100)]
        public string PersonalEmail { get; set; }
        [StringLength(20)]
        public string PhoneOffice { get; set; }
        /// <summary>
        /// Stored as a nullable 64-bit number rather than text, so leading zeros, spaces or a plus
        /// sign cannot be kept, unlike the other phone fields.
        /// </summary>
        public long? PhoneMobile { get; set; }
        [StringLength(20)]
        public string EmergencyContact { get; set; }
        [StringLength(20)]
        public string PhoneHome { get; set; }
        /// <summary>
        /// These three dates are non-nullable and always hold a value; if never set, they are saved
        /// as DateTime.MinValue. DateOfExit and DateOfMarriage, by contrast, may be null.
        /// </summary>
        public DateTime DateOfBirth { get; set; }
        public DateTime DateOfJoining { get; set; }
        public DateTime DateOfConfirmation { get; set; }
        public DateTime? DateOfExit { get; set; }
        public short? ReasonOfExit { get; set; }
        [StringLength(20)]
        public string PassportNumber { get; set; }
        [StringLength(20)]
        public string DlNumber { get; set; }
        [StringLength(50)]
        public string BankName { get; set; }
        [StringLength(20)]
        public string BankAccountNumber { get; set; }
        [StringLength(11)]
        public string BankIfsc { get; set; }
        [StringLength(10)]
        public string Pan { get; set; }
        [StringLength(20)]
        public string Uan { get; set; }
        [StringLength(20)]
        public string EsiNo { get; set; }
        [StringLength(5)]
        public string BloodGroup { get; set; }
        public bool IsMarried { get; set; }
        /// <summary>
        /// Nothing in this class ties DateOfMarriage to IsMarried, so either can be set without the
        /// other.
        /// </summary>
        public DateTime? DateOfMarriage { get; set; }
        public short NoticePeriodDays { get; set; }
        [StringLength(200)]
        public string Comments { get; set; }
        public int? AttendanceMachineCode { get; set; }
    }

    public class EmployeeExit
    {
        /// <summary>
        /// The members have no explicit values, so they are numbered 0 through 6 in declaration
        /// order, and GetNameByIndex relies on that order.
        /// </summary>
        public enum Code
        {
            CAREER_OPPORTUNITY,
            COMPENSATION,
            WORK_PROFILE,
            WORK_LIFE_BALANCE,
            INTERNAL_TRANSFER,
            RETIREMENT,
            OTHERS
        }

        /// <summary>
        /// Returns an empty string for any value outside the seven members, such as (Code)9.
        /// </summary>
        public static string GetNameByCode(EmployeeExit.Code code)
        {
            if (code == EmployeeExit.Code.CAREER_OPPORTUNITY) return "Better Career Opportunity";
            if (code == EmployeeExit.Code.COMPENSATION) return "Better Compensation";
            if (code == EmployeeExit.Code.WORK_PROFILE) return "Dis-satisfaction with Work Profile";
            if (code == EmployeeExit.Code.WORK_LIFE_BALANCE) return "Dis-satisfaction with Work Life Balance";
            if (code == EmployeeExit.Code.INTERNAL_TRANSFER) return "Internal Transfer";
            if (code == EmployeeExit.Code.RETIREMENT) return "Retirement";
            if (code == EmployeeExit.Code.OTHERS) return "Others";
            return "";
        }

        /// <summary>
        /// Example: index 3 maps to WORK_LIFE_BALANCE and returns "Dis-satisfaction with Work Life
        /// Balance". An index below 0 or above 6 returns an empty string.
        /// </summary>
        public static string GetNameByIndex(int index)
        {
            if (index == 0) return GetNameByCode(EmployeeExit.Code.CAREER_OPPORTUNITY);
            if (index == 1) return GetNameByCode(EmployeeExit.Code.COMPENSATION);
            if (index == 2) return GetNameByCode(EmployeeExit.Code.WORK_PROFILE);
            if (index == 3) return GetNameByCode(EmployeeExit.Code.WORK_LIFE_BALANCE);
            if (index == 4) return GetNameByCode(EmployeeExit.Code.INTERNAL_TRANSFER);
            if (index == 5) return GetNameByCode(EmployeeExit.Code.RETIREMENT);
            if (index == 6) return GetNameByCode(EmployeeExit.Code.OTHERS);
            return "";
        }
    }
}
