/*
 * Attendance row for an employee on a date. It holds the scheduled ShiftStart and ShiftEnd,
 * nullable actual start and end times, and four whole-minute counts. Nothing here computes those
 * counts from the times.
 */
using System;

namespace lorvonex.Models
{
    public class AttendanceTimeSummary
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int EmployeeId { get; set; }

        public DateTime Date { get; set; }

        public DateTime ShiftStart { get; set; }

        public DateTime ShiftEnd { get; set; }

        public DateTime? ActualStart { get; set; }

        public DateTime? ActualEnd { get; set; }

        public int EarlyMinutes { get; set; }

        public int InMinutes { get; set; }

        public int OutMinutes { get; set; }

        public int LateMinutes { get; set; }
    }
}
