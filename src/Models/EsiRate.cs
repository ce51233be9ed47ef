/*
 * Dated rate entity with an IsActive flag. Employee and Employer are decimal values, while Ceiling
 * is a whole-number int.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class EsiRate
    {
        [Key]
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public DateTime StartDate { get; set; }
        public decimal Employee { get; set; }
        public decimal Employer { get; set; }
        public int Ceiling { get; set; }
    }
}
