/*
 * Parses a line-based license text into a ClicLicenseDocument. Lines starting with "#" supply
 * header fields by prefix. Bracketed lines open sections, and whitespace-separated key/value pairs
 * are kept only under PRODUCT CODES and LICENSES.
 */
namespace GarnoNex.SECSHost.Licensing;

public sealed class ClicLicenseDocument
{
    public string? CompanyName { get; init; }
    public string? NamedUser { get; init; }
    public string? SalesOrder { get; init; }
    public string? GeneratedOn { get; init; }
    public string? SecurityId { get; init; }
    public string? ProductName { get; init; }
    /// <summary>
    /// Case-insensitive keys let lookups ignore the casing used in the file.
    /// </summary>
    public IReadOnlyDictionary<string, string> ProductCodes { get; init; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public IReadOnlyDictionary<string, string> LicenseKeys { get; init; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}

public static class ClicLicenseParser
{
    private const string ProductCodesSection = "PRODUCT CODES";
    private const string LicensesSection = "LICENSES";

    public static ClicLicenseDocument Parse(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            throw new FormatException("License file is empty.");
        }

        string? companyName = null;
        string? namedUser = null;
        string? salesOrder = null;
        string? generatedOn = null;
        string? securityId = null;
        string? productName = null;
        var productCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var licenseKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string? currentSection = null;

        // Splitting on both '\r' and '\n' with RemoveEmptyEntries means CRLF endings and blank
        // lines produce no entries.
        foreach (var rawLine in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var line = rawLine.Trim();
            // A whitespace-only line becomes empty after Trim, so it is skipped here.
            if (line.Length == 0)
            {
                continue;
            }

            if (line.StartsWith("#", StringComparison.Ordinal))
            {
                // Leading "#" characters are all removed, so "## Product: X" is read like "#
                // Product: X". Comments with no known prefix are ignored.
                var commentContent = line.TrimStart('#').Trim();
                if (commentContent.StartsWith("License for ", StringComparison.OrdinalIgnoreCase))
                {
                    companyName = commentContent["License for ".Length..].Trim();
                }
                else if (commentContent.StartsWith("Named User:", StringComparison.OrdinalIgnoreCase))
                {
                    namedUser = commentContent["Named User:".Length..].Trim();
                }
                else if (commentContent.StartsWith("For sales order:", StringComparison.OrdinalIgnoreCase))
                {
                    salesOrder = commentContent["For sales order:".Length..].Trim();
                }
                else if (commentContent.StartsWith("Generated on", StringComparison.OrdinalIgnoreCase))
                {
                    // Spaces and colons are trimmed from both ends, so "Generated on: value" and
                    // "Generated on value" give the same result.
                    generatedOn = commentContent["Generated on".Length..].Trim(' ', ':');
                }
                else if (commentContent.StartsWith("Security ID:", StringComparison.OrdinalIgnoreCase))
                {
                    // The raw value is passed through MachineIdentity.ToSecurityId before it is
                    // stored.
                    securityId = MachineIdentity.ToSecurityId(commentContent["Security ID:".Length..].Trim());
                }
                else if (commentContent.StartsWith("Product:", StringComparison.OrdinalIgnoreCase))
                {
                    productName = commentContent["Product:".Length..].Trim();
                }

                continue;
            }

            if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
            {
                currentSection = line[1..^1].Trim();
                continue;
            }

            // Key/value lines that appear before the first section header are dropped.
            if (currentSection is null)
            {
                continue;
            }

            // A null separator array splits on whitespace, and the remaining tokens are rejoined
            // with single spaces. For example, "ABC  12   34" gives key "ABC" and value "12 34". A
            // line with a single token is skipped.
            var parts = line.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                continue;
            }

            var key = parts[0];
            var value = string.Join(" ", parts.Skip(1));

            if (string.Equals(currentSection, ProductCodesSection, StringComparison.OrdinalIgnoreCase))
            {
                // A repeated key overwrites the earlier entry, so the last line wins. Lines in
                // unknown sections are ignored.
                productCodes[key] = value;
            }
            else if (string.Equals(currentSection, LicensesSection, StringComparison.OrdinalIgnoreCase))
            {
                licenseKeys[key] = value;
            }
        }

        return new ClicLicenseDocument
        {
            CompanyName = companyName,
            NamedUser = namedUser,
            SalesOrder = salesOrder,
            GeneratedOn = generatedOn,
            SecurityId = securityId,
            ProductName = productName,
            ProductCodes = productCodes,
            LicenseKeys = licenseKeys
        };
    }
}
