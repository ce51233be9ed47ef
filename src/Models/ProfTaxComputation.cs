/*
 * Entity holding one computation row tagged with PeriodId and EmployeeId. StateName is required
 * but has no StringLength, so its length is not limited.
 */
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class ProfTaxComputation
    {
        [Key]
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public int EmployeeId { get; set; }
        [Required]
        public string StateName { get; set; }
        public int Salary { get; set; }
        public int Deduction { get; set; }
    }
}
