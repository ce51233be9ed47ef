/*
 * Plain configuration classes: application-wide settings, a list of state names, salary
 * components, and time and linkage settings for each component. No class holds logic.
 * ComponentTimeSetting and CalculatedComponentSetting refer to a Component only through integer
 * ids. DataAnnotations attributes give the only rules on keys, required values and string lengths.
 */
using System;

namespace lorvonex.Models
{
    public class AppConfig
    {
        public int Id { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string CompanyName { get; set; }

        public string StateName { get; set; }

        public int DbVersion { get; set; }
        
        /// <summary>
        /// Prefix and suffix are optional and at most 10 characters each; EmployeeCodeLength below
        /// is int?, so it may also be left unset.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(10)]
        public string EmployeeCodePrefix { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(10)]
        public string EmployeeCodeSuffix { get; set; }

        public int? EmployeeCodeLength { get; set; }

        public DateTime CreatedOn { get; set; }
    }

    public class IndianState
    {
        /// <summary>
        /// The name itself is the key, so two states cannot share a name, and there is no numeric
        /// id.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Name { get; set; }
    }

    public class Component
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string Name { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(5)]
        public string Alias { get; set; }

        /// <summary>
        /// CompType is a required single character; SysCode below is optional and up to 10
        /// characters.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(1)]
        public string CompType { get; set; }

        public int SortId { get; set; }

        public bool IsActive { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(10)]
        public string SysCode { get; set; }
    }

    public class ComponentTimeSetting
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int ComponentId { get; set; }

        public bool PayInHours { get; set; }

        public bool PayOutHours { get; set; }

        public bool PayEarlyHours { get; set; }
        
        public bool PayEarlyHoursFull { get; set; }
        
        public bool PayLateHours { get; set; }

        public bool PayLateHoursFull { get; set; }

        public int MinEarlyMins { get; set; }

        public int MinLateMins { get; set; }
        
    }

    public class CalculatedComponentSetting
    {
        public int Id { get; set; }

        /// <summary>
        /// Each row pairs one component with one linked component, so linking a component to
        /// several others takes one row per link.
        /// </summary>
        public int ComponentId { get; set; }

        public int LinkedComponentId { get; set; }

    }
}
