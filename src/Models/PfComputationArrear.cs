/*
 * Entity holding one arrear row tagged with PeriodId and EmployeeId. All three wage figures and
 * all three amounts are whole ints, so no fractional part is stored.
 */
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class PfComputationArrear
    {
        [Key]
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public int EmployeeId { get; set; }
        public int PfWages { get; set; }
        public int PensionWages { get; set; }
        public int EdliWages { get; set; }
        public int EmployeeAmount { get; set; }
        public int EmployerAmount { get; set; }
        public int PensionAmount { get; set; }
    }
}
