/*
 * Input for creating an API key. Name is marked Required for data-annotation validation,
 * Permissions starts empty, and ExpiresAt is optional.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SyleRen.SecurityService.Models
{
    /// <summary>
    /// API key generation request
    /// </summary>
    public class APIKeyRequest
    {
        [Required]
        public string Name { get; set; } = "";
        public List<string> Permissions { get; set; } = new();
        public DateTime? ExpiresAt { get; set; }
    }
}
