/*
 * Entity for a SECS device connection endpoint, keyed by connection name, with activity state and
 * timestamps.
 */
using System.ComponentModel.DataAnnotations;

namespace FactoryHostBackEnd.Models
{
    public class SECSConnection
    { 
        [Key]
        [Required]
        public string? ConnectionName { get; set; }
        [Required]
        public string? IPAddress { get; set; }       
        [Required]
        public int Port { get; set; }        
        [Required]
        public int DeviceId { get; set; }        
        public bool IsActive { get; set; } = false;        
        public DateTime? LastConnectedAt { get; set; }        
        /// <summary>
        /// Set when the object is constructed, not when it is saved.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
