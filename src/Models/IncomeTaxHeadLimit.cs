/*
 * Two yearly limit tables for income tax: one gives an int limit per code, the other an int limit
 * per code within a head. Each row applies to the financial year ending on FyEndDate.
 */
using System;

namespace lorvonex.Models
{
    public class IncomeTaxHeadLimit
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string Code { get; set; }

        public int Limit { get; set; }

        public DateTime FyEndDate { get; set; }
        
    }

    public class IncomeTaxDeductionLimit
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string HeadCode { get; set; }

        /// <summary>
        /// Code is required here and capped at 10 characters, shorter than the 20 allowed for
        /// HeadCode.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(10)]
        public string Code { get; set; }

        public int Limit { get; set; }

        public bool IsActive { get; set; }

        public DateTime FyEndDate { get; set; }
    }
}
