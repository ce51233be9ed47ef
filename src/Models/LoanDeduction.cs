/*
 * One deduction row for a loan and an employee on a date, holding decimal Amount, Interest and
 * Principal, with no rule linking the three.
 */
using System;

namespace lorvonex.Models
{
    public class LoanDeduction
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int LoanId { get; set; }

        public int EmployeeId { get; set; }

        public DateTime DeductionDate { get; set; }

        public decimal Amount { get; set; }

        public decimal Interest { get; set; }

        public decimal Principal { get; set; }
    }
}
