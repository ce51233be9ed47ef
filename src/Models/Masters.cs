/*
 * Master-data entities, each keyed by an integer Id, and all but WeekOff carry a required Name
 * capped at 100 characters, or 50 for Shift and 20 for Period. Links between them, such as
 * Designation.GradeId or the LocationId of WeekOff and Holiday, are plain integers with no
 * navigation property. EF6 therefore creates no foreign keys for these links, and the rest of the
 * program must keep them consistent.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class CostCenter
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; }
    }

    public class Department
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; }
    }

    public class Location
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; }
        [Required]
        [StringLength(100)]
        public string StateName { get; set; }
        /// <summary>
        /// Five independent flags per location; none depends on another or on StateName.
        /// </summary>
        public bool ESIApplicable { get; set; }
        public bool PFApplicable { get; set; }
        public bool PTaxApplicable { get; set; }
        public bool ITaxApplicable { get; set; }
        public bool ITaxMetro { get; set; }
    }

    public class Grade
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; }
    }

    public class Designation
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; }
        public int GradeId { get; set; }
    }

    public class Shift
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(50)]
        public string Name { get; set; }
        /// <summary>
        /// Times are separate hour and minute shorts with no range attributes, so any short passes
        /// validation, and EndHH:EndMM is not required to be later than StartHH:StartMM.
        /// </summary>
        public short StartHH { get; set; }
        public short StartMM { get; set; }
        public short EndHH { get; set; }
        public short EndMM { get; set; }
        /// <summary>
        /// Nothing here limits IsDefault to a single shift.
        /// </summary>
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// One flag per weekday for a location; nothing here stops two rows from sharing a LocationId.
    /// </summary>
    public class WeekOff
    {
        [Key]
        public int Id { get; set; }
        public int LocationId { get; set; }
        public bool Mon { get; set; }
        public bool Tue { get; set; }
        public bool Wed { get; set; }
        public bool Thu { get; set; }
        public bool Fri { get; set; }
        public bool Sat { get; set; }
        public bool Sun { get; set; }
    }

    public class Holiday
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(100)]
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public int LocationId { get; set; }
    }

    public class Period
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(20)]
        public string Name { get; set; }
        /// <summary>
        /// Nothing here requires DateStart to come before DateEnd, or allows only one period to be
        /// active or open.
        /// </summary>
        public DateTime DateStart { get; set; }
        public DateTime DateEnd { get; set; }
        public bool IsActive { get; set; }
        public bool IsClosed { get; set; }
    }
}
