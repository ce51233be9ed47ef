/*
 * Plain data classes for attendance: kinds of attendance with their grant, encashment and lapse
 * settings, daily captures per employee, per-period corrections and summaries, import settings,
 * and raw punches with the slots built from them. No class holds logic. They relate only through
 * integer fields such as EmployeeId, AttendanceId and PeriodId. The DataAnnotations attributes
 * carry the only rules: keys, required values and maximum string lengths.
 */
using System;

namespace lorvonex.Models
{
    /// <summary>
    /// Name, Alias and Color are [Required], so validation rejects a null or empty value, and each
    /// is capped by its StringLength; Alias holds at most two characters.
    /// </summary>
    public class AttendanceType
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Name { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(2)]
        public string Alias { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string Color { get; set; }

        /// <summary>
        /// Optional single-character code; unlike the fields above it has no [Required], so it may
        /// be null.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(1)]
        public string SysCode { get; set; }

        public bool IsDefault { get; set; }

        public bool IsPaid { get; set; }

        public bool IsBalance { get; set; }

        public bool IsGrant { get; set; }
        
        public bool IsLapse { get; set; }

        public bool IsEncash { get; set; }
        
        /// <summary>
        /// Also one character at most and optional; the decimal limits and counts below keep
        /// fractional values such as 1.5 exactly.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(1)]
        public string GrantCondition { get; set; }

        public decimal GrantBaseLimit { get; set; }

        public decimal GrantCount { get; set; }

        public bool GrantIfBaseMoreThan { get; set; }

        public decimal EncashLimit { get; set; }

        /// <summary>
        /// The month fields are plain shorts with no range attribute, so nothing in this class
        /// limits them to 1 through 12.
        /// </summary>
        public short EncashMonth { get; set; }

        public decimal LapseAbove { get; set; }

        public short LapseMonth { get; set; }
        
    }

    public class AttendanceEncashComponent
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int AttendanceId { get; set; }

        public int ComponentId { get; set; }
    }

    public class AttendanceCapture
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public DateTime Date { get; set; }

        public int EmployeeId { get; set; }

        /// <summary>
        /// The first attendance id is non-nullable, while the second is int? and may be null, so a
        /// capture holds either one or two attendance ids.
        /// </summary>
        public int AttendanceId1 { get; set; }

        public int? AttendanceId2 { get; set; }

        public decimal PayFactor { get; set; }

        public bool IsDefault { get; set; }

        public string Comments { get; set; }
    }

    public class AttendanceCorrection
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int PeriodId { get; set; }

        public int EmployeeId { get; set; }

        public int AttendanceId { get; set; }

        public decimal Days { get; set; }
    }

    public class AttendanceSummary
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int PeriodId { get; set; }

        public int EmployeeId { get; set; }

        public int AttendanceId { get; set; }

        /// <summary>
        /// Each balance column is stored on its own; nothing in this class derives Closing from
        /// Opening, Granted, Taken, Lapsed, Encashed and Correction, so Closing changes only when
        /// it is assigned.
        /// </summary>
        public decimal Opening { get; set; }

        public decimal Granted { get; set; }

        public decimal Taken { get; set; }
        
        public decimal Lapsed { get; set; }

        public decimal Encashed { get; set; }

        public decimal Correction { get; set; }

        public decimal Closing { get; set; }
    }

    public class AttendanceImportSetting
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        /// <summary>
        /// ImportType is a required single character; the Text and Access fields below are all
        /// optional, and the column positions are nullable shorts.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(1)]
        public string ImportType { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(10)]
        public string TextColSeparator { get; set; }

        public short? TextCodeColumn { get; set; }

        public short? TextDateTimeColumn { get; set; }

        public string TextDateTimeFormat { get; set; }
        
        public string AccessMdbPath { get; set; }

        public string AccessMdwPath { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string AccessUsername { get; set; }

        public string AccessPassword { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string AccessTable { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string AcceseCodeColumn { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string AccessDateTimeColumn { get; set; }
    }

    /// <summary>
    /// Unlike most classes in this file it has no [Key] attribute; MinPresentMinutes is a plain int
    /// with no range check.
    /// </summary>
    public class AttendanceSetting
    {
        public int Id { get; set; }

        public string DefaultAttendance { get; set; }

        public bool PresentIfPunchFound { get; set; }

        public int MinPresentMinutes { get; set; }
    }

    public class AttendancePunch
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int EmployeeId { get; set; }

        public DateTime TimeStamp { get; set; }

        public bool Manual { get; set; }
    }

    public class AttendancePunchSlot
    {
        public int Id { get; set; }

        public int EmployeeId { get; set; }

        public DateTime Start { get; set; }

        public bool StartManual { get; set; }

        public DateTime End { get; set; }
        
        public bool EndManual { get; set; }

        /// <summary>
        /// Minutes is stored, not computed from Start and End here; a slot from 09:00 to 17:30
        /// spans 510 minutes, but the property holds whatever value was assigned.
        /// </summary>
        public int Minutes { get; set; }

        public bool InOffice { get; set; }
    }



}
