/*
 * Holds one employee loan: the amount, a required interest-method text of up to 20 characters, a
 * decimal rate, and separate dates for payment and for the start of deductions; nothing here
 * computes interest or instalments.
 */
using System;

namespace lorvonex.Models
{
    public class Loan
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int EmployeeId { get; set; }

        public decimal LoanAmount { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string InterestMethod { get; set; }

        public decimal InterestRate { get; set; }

        public DateTime PaymentDate { get; set; }

        public DateTime DeductionStartDate { get; set; }
    }
}
