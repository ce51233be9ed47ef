/*
 * User holds the login and profile fields: required Username, FullName, Salt and Password;
 * optional EmailId and Mobile; IsActive and IsAdmin flags; and nullable AgreementAcceptedOn and
 * LastLogin times. Each UserAccess row pairs a UserId with one AccessArea name of up to 50
 * characters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class User
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(50)]
        public string Username { get; set; }
        [Required]
        [StringLength(100)]
        public string FullName { get; set; }
        [StringLength(100)]
        public string EmailId { get; set; }
        /// <summary>
        /// As a long, a number's leading zeros are not kept, so 0987654321 is stored as 987654321.
        /// </summary>
        public long? Mobile { get; set; }
        [Required]
        public string Salt { get; set; }
        [Required]
        public string Password { get; set; }
        public bool IsActive { get; set; }
        public bool IsAdmin { get; set; }
        public DateTime? AgreementAcceptedOn { get; set; }
        public DateTime? LastLogin { get; set; }
    }

    public class UserAccess
    {
        [Key]
        public int Id { get; set; }
        public int UserId { get; set; }
        [Required]
        [StringLength(50)]
        public string AccessArea { get; set; }
    }
}
