/*
 * Chooses the API base address: the fixed production URI, unless a development override is allowed
 * and the given address passes TryParse's checks.
 */
namespace Alsatix.Client;

public static class ServiceEndpoint
{
    public static Uri Production { get; } = new("https://api.alsatix.io/");

    public static Uri Resolve(string? developmentAddress, bool allowDevelopmentOverride) =>
        allowDevelopmentOverride && TryParse(developmentAddress, out var server) ? server! : Production;

    public static bool TryParse(string? value, out Uri? server)
    {
        server = null;
        // Rejects input that is not absolute, has user info, a query or a fragment, has an
        // unexpected path, or has neither accepted scheme; the second scheme passes only for
        // loopback hosts.
        if (!Uri.TryCreate(value?.Trim(), UriKind.Absolute, out var candidate) || (candidate.Scheme != ga.nd.bH() &&
            (candidate.Scheme != ga.nd.bh() || !candidate.IsLoopback)) || candidate.UserInfo.Length is not 0 || candidate.Query.Length is not 0 ||
            candidate.Fragment.Length is not 0 || candidate.AbsolutePath != ga.nd.bI())
        {
            return false;
        }

        server = candidate;
        return true;
    }
}
