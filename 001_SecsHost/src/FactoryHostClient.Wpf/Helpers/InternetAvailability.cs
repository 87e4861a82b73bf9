using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>
/// Lightweight check for HTTPS reachability of the vendor site. Never throws. Probes HEAD first
/// and falls back to a GET when the HEAD request fails. Any response with a status code
/// (including 4xx/5xx) counts as reachable — only DNS/connect/TLS/timeout failures return false.
/// </summary>
public static class InternetAvailability
{
    /// <summary>
    /// One shared client serves every call, so repeated probes reuse connections instead of
    /// creating a client each time.
    /// </summary>
    private static readonly HttpClient Http = CreateClient();

    /// <summary>Short-timeout HTTPS reachability check against the vendor site; never throws.</summary>
    public static bool IsInternetAvailable()
    {
        // Skips both HTTP attempts, and their timeouts, when no network interface is up.
        if (!NetworkInterface.GetIsNetworkAvailable())
            return false;

        try
        {
            // Both the token and the client Timeout are 3 s, so HEAD plus the GET fallback can
            // block about 6 s.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            using var headReq = new HttpRequestMessage(HttpMethod.Head, "https://vendor.example/");
            using var headResp = Http.Send(headReq, HttpCompletionOption.ResponseHeadersRead, cts.Token);
            var status = (int)headResp.StatusCode;
            // Any status counts, including 4xx and 5xx; only a thrown failure means unreachable.
            return status >= 100 && status < 600;
        }
        catch
        {
            // Runs only when HEAD threw; an error status from HEAD has already returned true.
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(3));
                using var getReq = new HttpRequestMessage(HttpMethod.Get, "https://vendor.example/");
                using var getResp = Http.Send(getReq, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                var status = (int)getResp.StatusCode;
                return status >= 100 && status < 600;
            }
            catch
            {
                return false;
            }
        }
    }

    private static HttpClient CreateClient()
    {
        var client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("GarnoNex-SecsHost/" + ProductVersion.Display);
        return client;
    }
}
