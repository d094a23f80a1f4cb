/*
 * Makes sure a player on a given server has passed an adult eligibility check, and remembers each
 * success per server and player for the rest of the process. It asks the server using a bearer
 * token. If the reply is null or not adult, it posts an attestation instead. A user-facing error
 * is thrown when no attestation exists or the server rejects it.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Alsatix.Client;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

internal static class AdultAccess
{
    sealed record Eligibility(bool Adult);

    /// <summary>
    /// Only checks that succeed are added here, so a check that failed or threw runs again on the
    /// next call.
    /// </summary>
    static readonly HashSet<System.ValueTuple<string, Guid>> Confirmed = [];

    public static async Task EnsureAdult(Uri server, Guid player, string token, CancellationToken ct = default)
    {
        if (!Confirmed.Contains((server.AbsoluteUri, player)))
        {
            using var http = new HttpClient(new ServerOriginHandler(server, new HttpClientHandler { AllowAutoRedirect = false }))
                { BaseAddress = server, Timeout = TimeSpan.FromSeconds(15) };
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            if ((await http.GetFromJsonAsync<Eligibility>(ProtectedStrings.EligibilityPath(), ct))?.Adult != true)
            {
                string? text = await AdultDeclaration.LegacyCarrier();
                // Legacy carrier text takes priority over the confirmed flag when it is present.
                object attestation = string.IsNullOrEmpty(text)
                    ? (AdultDeclaration.Confirmed ? new { confirmed = true } : throw UserFacingError.Create(L.Onboarding_Eligibility_Reopen))
                    : new { text };
                using var reply = await http.PostAsJsonAsync(ProtectedStrings.EligibilityPath(), attestation, ct);
                if (!reply.IsSuccessStatusCode) throw UserFacingError.Create(L.Onboarding_Eligibility_Denied);
            }

            Confirmed.Add((server.AbsoluteUri, player));
        }
    }
}
