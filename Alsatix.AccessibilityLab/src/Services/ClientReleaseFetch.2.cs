/*
 * Fetches the client release policy with a platform header and accepts it only if the minimum
 * build is non-negative and the latest build is not below it.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Services;

/// Shell-scoped version read. A failed read persists nothing and returns null.
internal static class ClientReleaseFetch
{
    public static async Task<ClientReleasePolicy> FetchAsync(HttpClient http, Action<Exception> report)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, Text.dn);
            request.Headers.Add(Text.dO, ClientBuild.Platform);
            using var response = await http.SendAsync(request);
            response.EnsureSuccessStatusCode();
            // A null body, a negative minimum, or a latest build below the minimum becomes a
            // JsonException, so it takes the same reporting path.
            if (await response.Content.ReadFromJsonAsync<ClientReleasePolicy>() is not { MinimumBuild: >= 0 } policy ||
                policy.LatestBuild < policy.MinimumBuild)
                throw new JsonException(Text.dN);
            return policy;
        }
        catch (Exception exception) when
            (exception is HttpRequestException or System.Net.WebException or System.IO.IOException
             or System.Net.Sockets.SocketException or OperationCanceledException or JsonException or
             NotSupportedException)
        {
            // Only the listed network, cancellation and parse failures are reported and mapped to
            // null; any other exception propagates.
            report(exception);
            return null;
        }
    }
}
