/*
 * Log entry row keyed by Id; EF6 validation rejects a missing LogType, LogDescription or Username,
 * a LogType over 20 characters or a Username over 50.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class AppLog
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(20)]
        public string LogType { get; set; }
        [Required]
        public string LogDescription { get; set; }
        [Required]
        [StringLength(50)]
        public string Username { get; set; }
        public DateTime Ts { get; set; }
        public bool Synced { get; set; }
    }
}
