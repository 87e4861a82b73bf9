/*
 * Checks licence keys that are ECDSA signatures over the text "SECURITYID|PRODUCTCODE", using
 * SHA-256 and a public key embedded here. Sign produces such keys from a private key PEM, and both
 * sides build the payload through BuildPayload, so IDs that differ only in separators or case
 * verify alike. Keys are written as upper-case hex in dash-separated groups of four characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace GarnoNex.SECSHost.Licensing;

/// <summary>
/// ECDSA public-key validation for Hosting.Scripts.* signed license keys.
/// </summary>
public static class ScriptsLicenseValidator
{
    /// <summary>
    /// Example: "0a-1b-2c-3d-4e-5f" and "KGSHSCR1" give "0A1B2C3D4E5F|KGSHSCR1".
    /// </summary>
    public static string BuildPayload(string securityId, string productCode) =>
        MachineIdentity.ToSecurityId(securityId) + "|" + productCode;

    /// <summary>
    /// Returns false instead of throwing for blank arguments, keys that are not valid hex and
    /// signatures that do not match.
    /// </summary>
    public static bool Verify(string securityId, string productCode, string licenseKey)
    {
        if (string.IsNullOrWhiteSpace(securityId) ||
            string.IsNullOrWhiteSpace(productCode) ||
            string.IsNullOrWhiteSpace(licenseKey))
        {
            return false;
        }

        byte[] signature;
        try
        {
            signature = DecodeLicenseKey(licenseKey);
        }
        catch (FormatException)
        {
            return false;
        }

        var payload = Encoding.UTF8.GetBytes(BuildPayload(securityId, productCode));
        using var ec = EcdsaPemImport.CreateVerifierFromPublicPem(
            "-----BEGIN PUBLIC KEY-----\r\n" +
            "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE6tCCIQSQJuygYrYX1BJwF0IxNvUo\r\n" +
            "KB4UGgENWlc/u5cK6E+PDHk0v6i54xgxOfEVo3yFsw0rEUkuyNC4+MmrUg==\r\n" +
            "-----END PUBLIC KEY-----");

        return ec.VerifyData(payload, signature, HashAlgorithmName.SHA256);
    }

    public static string Sign(string securityId, string productCode, string privateKeyPem)
    {
        var payload = Encoding.UTF8.GetBytes(BuildPayload(securityId, productCode));
        using var ec = EcdsaPemImport.CreateSignerFromPrivatePem(privateKeyPem);
        var signature = ec.SignData(payload, HashAlgorithmName.SHA256);
        return EncodeLicenseKey(signature);
    }

    /// <summary>
    /// Example: bytes 0A 1B 2C give "0A1B2C" and then "0A1B-2C"; the last group is shorter when the
    /// hex length is not a multiple of four.
    /// </summary>
    public static string EncodeLicenseKey(byte[] signature)
    {
        var hex = BitConverter.ToString(signature).Replace("-", string.Empty).ToUpperInvariant();
        var groups = new List<string>();
        for (var i = 0; i < hex.Length; i += 4)
        {
            var len = Math.Min(4, hex.Length - i);
            groups.Add(hex.Substring(i, len));
        }

        return string.Join("-", groups);
    }

    public static byte[] DecodeLicenseKey(string licenseKey)
    {
        // Dashes are removed and the ends trimmed, so "0A1B-2C" decodes back to 0A 1B 2C; empty or
        // odd-length text throws FormatException, and lower-case hex is accepted.
        var compact = licenseKey.Replace("-", string.Empty).Trim();
        if (compact.Length == 0 || compact.Length % 2 != 0)
            throw new FormatException("License key is not valid hex.");

        var bytes = new byte[compact.Length / 2];
        for (var i = 0; i < bytes.Length; i++)
            bytes[i] = Convert.ToByte(compact.Substring(i * 2, 2), 16);

        return bytes;
    }
}
