/*
 * Tax-rate row keyed by Id: a required Category of at most two characters, an integer Above, a
 * decimal Percent, an integer FixedAmount, an Alternate flag and FyEndDate.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class IncomeTaxRate
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(2)]
        public string Category { get; set; }
        public int Above { get; set; }
        public decimal Percent { get; set; }
        public int FixedAmount { get; set; }
        public bool Alternate { get; set; }
        public DateTime FyEndDate { get; set; }
    }
}
