/*
 * Session record whose GUID string Id and UTC CreatedAt are set at construction. ExpiresAt has no
 * default, so it stays DateTime.MinValue until it is set.
 */
using System;

namespace SyleRen.SecurityService.Models
{
    /// <summary>
    /// User session entity for session management
    /// </summary>
    public class UserSession
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string UserId { get; set; } = "";
        public string SessionToken { get; set; } = "";
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime ExpiresAt { get; set; }
        public string? IpAddress { get; set; }
        public string? UserAgent { get; set; }
    }
}
