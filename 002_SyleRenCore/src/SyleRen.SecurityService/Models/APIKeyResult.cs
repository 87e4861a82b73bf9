using System;

namespace SyleRen.SecurityService.Models
{
    /// <summary>
    /// API key generation result
    /// </summary>
    public class APIKeyResult
    {
        public string Id { get; set; } = "";
        /// <summary>
        /// Holds the raw key. ApiKey has only hash fields, so the raw key cannot be read back from
        /// a stored record.
        /// </summary>
        public string Key { get; set; } = ""; // Only returned once
        public string Name { get; set; } = "";
        public DateTime CreatedAt { get; set; }
        public DateTime? ExpiresAt { get; set; }
    }
}
