using System.Security.Cryptography;
using System.Text;

namespace Alsatix.Client;

public static class DeviceBinding
{
    public const string DeviceHeader = "X-Lanromex-Device";
    public const string IntegrityHeader = "X-Lanromex-Integrity";
    public const string Scheme = "Bearer";

    public static string? Value { get; set; }

    public static Func<string, CancellationToken, Task<string?>>? Integrity { get; set; }

    public static string? Derive(string? platformId)
    {
        if (string.IsNullOrWhiteSpace(platformId)) return null;
        var digest = SHA256.HashData(Encoding.UTF8.GetBytes("lanromex-device:v1:" + platformId.Trim()));
        return "v1:" + Convert.ToBase64String(digest).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private static readonly HttpRequestOptionsKey<bool> AttestKey = new("LanromexAttestDevice");

    // Attestation is opt-in per request; request options cannot be set from the wire.
    public static void Attest(HttpRequestMessage request) => request.Options.Set(AttestKey, true);

    internal static bool ShouldAttest(HttpRequestMessage request)
    {
        if (request.Options.TryGetValue(AttestKey, out var attested) && attested) return true;
        if (request.Method != HttpMethod.Post || request.RequestUri is null) return false;
        var path = request.RequestUri.AbsolutePath.TrimEnd('/');
        return path is "/api/messages" || path is "/api/group/messages"
            or "/api/admin/notices" or "/api/music/coins";
    }

    internal static async Task Apply(HttpRequestMessage request, CancellationToken ct)
    {
        request.Headers.Remove(DeviceHeader);
        request.Headers.Remove(IntegrityHeader);
        var value = Value;
        if (value is null) return;
        request.Headers.TryAddWithoutValidation(DeviceHeader, value);
        var integrity = Integrity;
        if (integrity is null || !ShouldAttest(request)) return;
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(TimeSpan.FromSeconds(4));
        try { var attestation = await integrity(value, deadline.Token).ConfigureAwait(false);
            if (attestation is { Length: > 0 }) request.Headers.TryAddWithoutValidation(IntegrityHeader, attestation); }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested) { /* best effort */ }
    }
}
