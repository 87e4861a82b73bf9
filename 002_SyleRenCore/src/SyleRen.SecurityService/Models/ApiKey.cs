/*
 * Stored API key record. Each new instance gets a fresh GUID string Id and a UTC CreatedAt, starts
 * active with no permissions, and has two separate hash strings that both default to empty.
 */
using System;
using System.Collections.Generic;

namespace SyleRen.SecurityService.Models
{
    /// <summary>
    /// API key information
    /// </summary>
    public class ApiKey
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = "";
        public string KeyHash { get; set; } = ""; // hashed key for storage
        public string HashedKey { get; set; } = ""; // for compatibility
        public string UserId { get; set; } = "";
        public List<string> Permissions { get; set; } = new();
        public bool IsActive { get; set; } = true;
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// ExpiresAt and LastUsedAt stay null until they are assigned.
        /// </summary>
        public DateTime? ExpiresAt { get; set; }
        public DateTime? LastUsedAt { get; set; }
    }
}
