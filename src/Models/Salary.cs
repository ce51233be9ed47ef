/*
 * Data classes for pay: standing salary amounts per employee and component, captured units and
 * rates for each period, monthly result rows and totals, and register formats made of one flag per
 * field. No class holds logic, so every amount is stored as set rather than worked out here,
 * including totals such as NetAmount. Rows relate through integer employee, period, component and
 * deduction ids.
 */
using System;

namespace lorvonex.Models
{
    public class Salary
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }
        
        public int EmployeeId { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// StartDate and IsActive are separate fields, and nothing here prevents one employee and
        /// component from having several rows that differ by start date.
        /// </summary>
        public DateTime StartDate { get; set; }

        public int ComponentId { get; set; }
        
        public decimal Amount { get; set; }
    }

    public class SalaryCapture
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int PeriodId { get; set; }

        public int EmployeeId { get; set; }

        public int ComponentId { get; set; }

        public decimal Units { get; set; }

        public decimal Rate { get; set; }

        public bool IsArrear { get; set; }

        
    }

    public class MonthSalary
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }
        
        public int EmployeeId { get; set; }

        public int PeriodId { get; set; }

        /// <summary>
        /// Both ids are int?, so a row can point to a component, a deduction or neither; nothing
        /// here requires exactly one. Amount is stored beside Rate and Units rather than computed
        /// from them, so 26 units at a rate of 500 gives 13000 only if that value is set.
        /// </summary>
        public int? ComponentId { get; set; }

        public int? DeductionId { get; set; }

        public decimal Rate { get; set; }

        public decimal Units { get; set; }

        public decimal Amount { get; set; }

        public bool IsArrear { get; set; }
    }

    public class MonthSummary
    {
        public int Id { get; set; }

        public int EmployeeId { get; set; }

        public int PeriodId { get; set; }

        public decimal Presents { get; set; }

        public decimal Absents { get; set; }

        public decimal WeekOffs { get; set; }

        public decimal Holidays { get; set; }

        public decimal PaidLeaves { get; set; }

        public decimal UnpaidLeaves { get; set; }

        public decimal TotalDays { get; set; }

        public decimal PaidDays { get; set; }

        public decimal UnpaidDays { get; set; }

        public decimal EarnedAmount { get; set; }

        public decimal DeductionAmount { get; set; }

        public decimal NetAmount { get; set; }
    }

    public class SalaryRegisterFormat
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string Name { get; set; }

        /// <summary>
        /// Each boolean below is an independent flag for one field, such as EmpCode or PAN; a newly
        /// constructed format has all of them false.
        /// </summary>
        public bool IsDefault { get; set; }

        public bool EmpCode { get; set; }

        public bool EmpName { get; set; }
                
        public bool DateOfBirth { get; set; }

        public bool DateOfJoining { get; set; }

        public bool DateOfExit { get; set; }

        public bool EsiNo { get; set; }

        public bool UAN { get; set; }

        public bool PAN { get; set; }

        public bool Location { get; set; }

        public bool CostCenter { get; set; }

        public bool Department { get; set; }

        public bool Designation { get; set; }

        public bool TotalDays { get; set; }

        public bool Presents { get; set; }

        public bool WeekOffs { get; set; }

        public bool Absents { get; set; }

        public bool PaidLeaves { get; set; }

        public bool UnpaidLeaves { get; set; }

        public bool PaidDays { get; set; }

        public bool UnpaidDays { get; set; }

    }
}
