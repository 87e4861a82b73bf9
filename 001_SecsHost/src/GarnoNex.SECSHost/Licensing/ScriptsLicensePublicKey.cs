namespace GarnoNex.SECSHost.Licensing;

/// <summary>Public key for verifying <c>.clic</c> license signatures.</summary>
internal static class ScriptsLicensePublicKey
{
#pragma warning disable CS0436
    /// <summary>PKCS#8 SPKI PEM — ECDSA P-256.</summary>
    public const string Pem =
        "-----BEGIN PUBLIC KEY-----\r\n" +
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE6tCCIQSQJuygYrYX1BJwF0IxNvUo\r\n" +
        "KB4UGgENWlc/u5cK6E+PDHk0v6i54xgxOfEVo3yFsw0rEUkuyNC4+MmrUg==\r\n" +
        "-----END PUBLIC KEY-----";
#pragma warning restore CS0436
}
