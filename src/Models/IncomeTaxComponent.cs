/*
 * Income-tax flags for one salary component, linked by ComponentId; each boolean is independent,
 * so a component can carry any combination of them.
 */
namespace lorvonex.Models
{
    public class IncomeTaxComponent
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int ComponentId { get; set; }

        public bool Basic { get; set; }

        public bool Hra { get; set; }

        public bool Profit { get; set; }

        public bool Perk { get; set; }

        public bool EntAll { get; set; }

        public bool Exempt { get; set; }

        public bool ExemptAltScheme { get; set; }
    }
}
