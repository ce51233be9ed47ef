/*
 * Entity linked to an employee by a plain EmployeeId int. Relationship (up to 20 characters) and
 * Name (up to 100) are required, DateOfBirth may be null, and IsDependent is a flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class Relative
    {
        [Key]
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        [Required]
        [StringLength(20)]
        public string Relationship { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public bool IsDependent { get; set; }
    }
}
