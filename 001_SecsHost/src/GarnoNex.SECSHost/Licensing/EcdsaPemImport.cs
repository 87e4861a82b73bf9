/*
 * Creates ECDsa verifier and signer objects from PEM text. Each first checks that the non-header
 * lines form valid Base64.
 */
using System.Security.Cryptography;
using System.Linq;

namespace GarnoNex.SECSHost.Licensing;

internal static class EcdsaPemImport
{
    public static ECDsa CreateVerifierFromPublicPem(string pem)
    {
        ReadPemBody(pem);
        var verifier = ECDsa.Create();
        verifier.ImportFromPem(pem.AsSpan());
        return verifier;
    }

    public static ECDsa CreateSignerFromPrivatePem(string pem)
    {
        ReadPemBody(pem);
        var signer = ECDsa.Create();
        signer.ImportFromPem(pem.AsSpan());
        return signer;
    }

    /// <summary>
    /// Lines starting with "-----" are dropped and the rest concatenated. FromBase64String throws
    /// FormatException on bad input, before any import.
    /// </summary>
    private static byte[] ReadPemBody(string pem) =>
        Convert.FromBase64String(string.Concat(pem
            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Where(l => !l.StartsWith("-----", StringComparison.Ordinal))));
}
