/*
 * Dated rate entity with an IsActive flag. Each of the three decimal percents has a Senior
 * counterpart, and SeniorAge is stored next to them as a short. The four MaxSalary fields are
 * whole-number int limits, stored separately on each rate row.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class PfRate
    {
        [Key]
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public DateTime StartDate { get; set; }
        public decimal EmployeePfPercent { get; set; }
        public decimal EmployerPfPercent { get; set; }
        public decimal EmployerPensionPercent { get; set; }
        public decimal EmployeePfPercentSenior { get; set; }
        public decimal EmployerPfPercentSenior { get; set; }
        public decimal EmployerPensionPercentSenior { get; set; }
        public short SeniorAge { get; set; }
        public int EmployeePfMaxSalary { get; set; }
        public int EmployerPfMaxSalary { get; set; }
        public int EmployerPensionMaxSalary { get; set; }
        public int EdliMaxSalary { get; set; }
    }
}
