/*
 * Entity row that pairs its own key with a plain ComponentId integer and has no navigation
 * property.
 */
using System.ComponentModel.DataAnnotations;

namespace lorvonex.Models
{
    public class PfComponent
    {
        [Key]
        public int Id { get; set; }
        public int ComponentId { get; set; }
    }
}
