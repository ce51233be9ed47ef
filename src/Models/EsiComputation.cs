/*
 * Entity holding one computation row tagged with PeriodId and EmployeeId. Wages and both
 * contributions are whole ints, ReasonCode holds at most two characters, and DateOfExit may be
 * null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class EsiComputation
    {
        [Key]
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public int EmployeeId { get; set; }
        public int Wages { get; set; }
        public short DaysPaid { get; set; }
        [StringLength(2)]
        public string ReasonCode { get; set; }
        public DateTime? DateOfExit { get; set; }
        public int EmployeeContribution { get; set; }
        public int EmployerContribution { get; set; }
    }
}
