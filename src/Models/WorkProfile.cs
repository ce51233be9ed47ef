/*
 * Work assignment of an employee from StartDate, naming department, designation, location, cost
 * centre and shift by id, plus optional manager ids. Nothing here keeps only one IsActive row per
 * employee.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class WorkProfile
    {
        [Key]
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public DateTime StartDate { get; set; }
        public int DepartmentId { get; set; }
        public int DesignationId { get; set; }
        public int LocationId { get; set; }
        public int CostCenterId { get; set; }
        public int ShiftId { get; set; }
        public bool IsActive { get; set; }
        public int? ReportingManagerId { get; set; }
        public int? HrManagerId { get; set; }
    }
}
