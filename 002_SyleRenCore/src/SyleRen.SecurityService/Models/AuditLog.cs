/*
 * Record of one user action. A new instance gets a GUID string Id and the current UTC Timestamp,
 * and the entity, details and IP fields stay null unless they are set.
 */
using System;

namespace SyleRen.SecurityService.Models
{
    /// <summary>
    /// Audit log entity
    /// </summary>
    public class AuditLog
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string UserId { get; set; } = "";
        public string Action { get; set; } = "";
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public string? EntityType { get; set; }
        public string? EntityId { get; set; }
        public string? Details { get; set; }
        public string? IpAddress { get; set; }
    }
}
