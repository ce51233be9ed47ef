/*
 * PfVoluntary row for an employee and period, storing both decimal Amount and Percent, with no
 * rule between them.
 */
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class PfVoluntary
    {
        [Key]
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public int PeriodId { get; set; }
        public decimal Amount { get; set; }
        public decimal Percent { get; set; }
    }
}
