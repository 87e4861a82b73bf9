/*
 * License state for the script count limit, with edition label, message, licensee fields and the
 * local adapter identities.
 */
using System.Collections.Generic;

namespace FactoryHostClient.Wpf.Models
{
    /// <summary>
    /// 小ステップスクリプト本数制限の license 状態 DTO。
    /// </summary>
    public sealed class ScriptsLicenseStatusDto
    {
        public bool HasUnlimitedScripts { get; set; }
        /// <summary>
        /// "Free" until a response sets another edition.
        /// </summary>
        public string EditionLabel { get; set; } = "Free";
        public string Message { get; set; } = string.Empty;
        public string? LicenseFilePath { get; set; }
        public string? CompanyName { get; set; }
        public string? NamedUser { get; set; }
        public string? SalesOrder { get; set; }
        public string? LicensedSecurityId { get; set; }
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public List<AdapterIdentityDto> LocalAdapters { get; set; } = new();
    }
}
