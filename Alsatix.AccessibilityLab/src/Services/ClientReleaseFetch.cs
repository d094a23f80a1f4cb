/*
 * Sends a GET request with a platform header, requires a success status, deserializes the policy
 * and checks that MinimumBuild is not negative and LatestBuild is not below it. Network,
 * cancellation and parse errors, including a failed check, go to report and yield null; any other
 * exception propagates to the caller.
 */
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Retrieves the current client-release policy. The caller decides what a failure means and who to
/// tell.
/// </summary>
internal static class ClientReleaseFetch
{
    public static async Task<Alsatix.Contracts.ClientReleasePolicy?> FetchAsync(
        HttpClient http, Action<Exception> report)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, afa.dav.QI());
            request.Headers.Add(afa.dav.Qi(), Alsatix.Client.ClientBuild.Platform);
            using var response = await http.SendAsync(request);
            response.EnsureSuccessStatusCode();
            var policy = await response.Content.ReadFromJsonAsync<Alsatix.Contracts.ClientReleasePolicy>();
            // A policy with MinimumBuild 10 and LatestBuild 9 is rejected; throwing JsonException
            // sends it down the same report-and-null path as bad JSON.
            if (policy is null || policy.MinimumBuild < 0 || policy.LatestBuild < policy.MinimumBuild)
                throw new JsonException(afa.dav.QJ());
            return policy;
        }
        catch (Exception e) when (e is HttpRequestException or System.Net.WebException or IOException
            or SocketException or OperationCanceledException or JsonException or NotSupportedException)
        {
            report(e);
            return null;
        }
    }
}
