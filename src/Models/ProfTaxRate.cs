/*
 * Dated rate entity with an IsActive flag. Unlike in ProfTaxComputation, StateName here is
 * optional. DeductionMonth is a short, and LimitFrom, LimitTo and Amount are whole ints.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class ProfTaxRate
    {
        [Key]
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public string StateName { get; set; }
        public DateTime StartDate { get; set; }
        public short DeductionMonth { get; set; }
        public int LimitFrom { get; set; }
        public int LimitTo { get; set; }
        public int Amount { get; set; }
    }
}
