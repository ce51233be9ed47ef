/*
 * Data classes for deductions. Each Deduction row holds a fixed-amount rule and a percentage rule,
 * each with an optional condition. Join rows tie a deduction to departments and to the components
 * each rule uses. DeductionCapture stores an amount per period, deduction and employee. Nothing
 * here computes a deduction; the classes relate only through integer ids.
 */
namespace lorvonex.Models
{
    public class Deduction
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string Name { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(5)]
        public string Alias { get; set; }

        public bool IsActive { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(10)]
        public string DedType { get; set; }

        public int SortId { get; set; }

        public bool DepartmentCondition { get; set; }
        
        public decimal FixedAmount { get; set; }

        public bool FixedCondition { get; set; }

        public bool FixedConditionLessThan { get; set; }

        /// <summary>
        /// Each condition is a flag, a less-than flag and an amount stored as separate fields;
        /// PercentMin and PercentMax below are independent decimals with no attribute relating
        /// them.
        /// </summary>
        public decimal FixedConditionAmount { get; set; }

        public decimal Percentage { get; set; }

        public decimal PercentMin { get; set; }

        public decimal PercentMax { get; set; }

        public bool PercentCondition { get; set; }

        public bool PercentConditionLessThan { get; set; }

        public decimal PercentConditionAmount { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(10)]
        public string SysCode { get; set; }
    }

    /// <summary>
    /// One row per deduction–department pair; unlike the two join classes below, it has no [Key]
    /// attribute.
    /// </summary>
    public class DeductionDepartment
    {
        public int Id { get; set; }
        public int DeductionId { get; set; }
        public int DepartmentId { get; set; }
    }

    public class DeductionFixedComponent
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }
        public int DeductionId { get; set; }

        public int ComponentId { get; set; }
    }

    public class DeductionPercentComponent
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }
        public int DeductionId { get; set; }

        public int ComponentId { get; set; }
    }

    public class DeductionCapture
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }
        
        public int PeriodId { get; set; }

        public int DeductionId { get; set; }

        public int EmployeeId { get; set; }

        public decimal Amount { get; set; }

        
    }

}
