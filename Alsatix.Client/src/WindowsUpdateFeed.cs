/*
 * Fetches a signed update manifest, checks its RSA signature, validates the build, version,
 * installer and patch entries, and downloads one chosen package to disk. FetchAsync reads the feed
 * body under a byte cap and passes the bytes to Read. Read checks the signature before it parses
 * the payload, and it builds each package through Package. DownloadAsync then streams a package
 * from the resulting release into a new file, checking its length and SHA-256 digest. The size
 * constants are shared by the fetch, read and download paths.
 */
using System.Buffers;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Alsatix.Localization;

namespace Alsatix.Client;

// Authenticated native update discovery. A public feed distributes SHA-256
// digests, but the digests are trusted only through a compiled RSA public key:
// compromising the download origin alone cannot substitute an installer or a
// patch.
public static class WindowsUpdateFeed
{
    public const string FeedUrl = "https://updates.example/downloads/ryvo/windows/update.json";
    /// <summary>
    /// The envelope cap is 65,536 bytes. FetchAsync enforces it before and while buffering the
    /// body, and Read enforces it again.
    /// </summary>
    public const int MaximumManifestBytes = 64 * 1024;
    /// <summary>
    /// A package's declared size may be at most 536,870,912 bytes (512 MiB). Package rejects any
    /// larger value.
    /// </summary>
    public const long MaximumPackageBytes = 512L * 1024 * 1024;

    // Public RSA-SHA256 key embedded in every build.
    public const string PublicKey = """
        -----BEGIN PUBLIC KEY-----
        MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEAvdi1dyH38lGrz9REfZ7u
        D21JKDirOMgwJPP9/Us8/dHOTbWIO9tr8QWq3kGAxqZATacMj+AzUzNIf+m8jXbQ
        zLL2FgtMVOrk7B+IJOdWd4/vINH/hiF92NZM+pm+fDTsYVvxqcTsJk4pvh5OrKt1
        db51/xNd+hhqKdv2IDicHsBa5mb1S2+gChQbo13sciPgbK6XpJeCfeY9Eu0Z35SV
        6Kgej9JPGM58aH9GFxZMBZKF9YCBUEjX+KEPQHgnBVqWdskpRqmcYnrfLsRrivFJ
        zemiAPQGJPP6FV1hLl+EzgIq4K+wDEQ61hdufe/RcomjDIFvZDqEIsSvnYI0w5Qj
        y/fIcEQtR2cCJ/1PtO3zJqk1/SwmVKuZeOAewZfXx2eh7jd5etAOOrXUBgz1VGMd
        ZEhyxIXtQAIOE7VGvHjUhNuHY8GcqqsdPpntM0ms/hCI1xElbN35sBk7KYLygBeO
        JdL4i4LfUm/c2wy3rJABK7ie/9TinbjeEL5fM/5LykTBAgMBAAE=
        -----END PUBLIC KEY-----
        """;

    /// <summary>
    /// The envelope is a JSON object holding base64 payload and signature strings. The signature
    /// covers the decoded payload bytes, not the envelope text.
    /// </summary>
    public static WindowsUpdateRelease Read(ReadOnlyMemory<byte> envelope, string publicKey = PublicKey)
    {
        // This repeats the FetchAsync bound so that callers passing bytes straight to Read get the
        // same limit.
        if (envelope.Length > MaximumManifestBytes)
            throw new InvalidDataException(UpdateFeedText.Get("connect.invalidUpdateManifest"));
        using var document = JsonDocument.Parse(envelope);
        byte[] payload = Convert.FromBase64String(document.RootElement.GetProperty("payload").GetString()!);
        byte[] signature = Convert.FromBase64String(document.RootElement.GetProperty("signature").GetString()!);
        using var key = RSA.Create();
        key.ImportFromPem(publicKey.AsSpan());
        // No manifest field is parsed until this check passes. A missing property or bad base64
        // above throws before verification is reached.
        if (!key.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            throw new CryptographicException(UpdateFeedText.Get("connect.invalidUpdateSignature"));
        using var root = JsonDocument.Parse(payload);
        JsonElement manifest = root.RootElement;
        int build = manifest.GetProperty("build").GetInt32();
        string version = manifest.GetProperty("version").GetString()!;
        if (manifest.GetProperty("schema").GetInt32() != 1 || build is < 29 or > 1_000_000 ||
            version != $"0.1.0.{build}")
            throw new InvalidDataException(UpdateFeedText.Get("connect.invalidUpdateManifest"));
        // The installer uses fromBuild 0, which selects the installer URL form in Package. It also
        // keeps the installer apart from patches, whose fromBuild is at least 29.
        WindowsUpdatePackage installer = Package(manifest.GetProperty("installer"), version);
        // The distinctness check below ensures that WindowsUpdateRelease.Select can match at most
        // one patch for a given installed build.
        WindowsUpdatePackage[] patches = manifest.GetProperty("patches").EnumerateArray()
            .Select(element => Package(element, version, element.GetProperty("fromBuild").GetInt32()))
            .ToArray();
        // A patch that starts from this same build or a later one would leave
        // the feed recommending an update that does nothing, and a patch from
        // before build 29 starts from no supported installation.
        if (patches.Length > 100 ||
            patches.Any(patch => patch.FromBuild < 29 || patch.FromBuild >= build) ||
            patches.Select(patch => patch.FromBuild).Distinct().Count() != patches.Length)
            throw new InvalidDataException(UpdateFeedText.Get("connect.invalidUpdateManifest"));
        return new(build, version, installer, patches);
    }

    private static WindowsUpdatePackage Package(JsonElement element, string version, int fromBuild = 0)
    {
        string url = element.GetProperty("url").GetString()!;
        long bytes = element.GetProperty("bytes").GetInt64();
        string sha256 = element.GetProperty("sha256").GetString()!;
        string expectedUrl = fromBuild == 0
            ? $"https://updates.example/downloads/ryvo/windows/Ryvo-{version}-x64.exe"
            : $"https://updates.example/downloads/ryvo/windows/patches/ryvo-{version}-from-{fromBuild}-x64.ryvopatch";
        // The digest must be exactly 64 hex characters, which is 32 bytes, and it is stored
        // lowercase. A size of zero or less is rejected, which DownloadAsync relies on when it
        // divides by Bytes.
        if (url != expectedUrl || bytes <= 0 || bytes > MaximumPackageBytes ||
            sha256.Length != 64 || !sha256.All(Uri.IsHexDigit))
            throw new InvalidDataException(UpdateFeedText.Get("connect.invalidUpdateManifest"));
        return new(url, bytes, sha256.ToLowerInvariant(), fromBuild);
    }

    public static async Task<WindowsUpdateRelease> FetchAsync(HttpClient http, CancellationToken token)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, FeedUrl);
        // No-cache asks caches along the way to revalidate rather than serve a stored manifest.
        request.Headers.CacheControl = new() { NoCache = true };
        // Reading headers first lets the Content-Length check run before any body bytes are
        // buffered.
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        // A missing Content-Length falls through to the running check in the loop below.
        if (response.Content.Headers.ContentLength is > MaximumManifestBytes)
            throw new InvalidDataException(UpdateFeedText.Get("connect.invalidUpdateManifest"));
        await using var input = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
        using var output = new MemoryStream();
        byte[] buffer = new byte[8192];
        int count;
        while ((count = await input.ReadAsync(buffer, token).ConfigureAwait(false)) != 0)
        {
            // This runs before each write, so even a body with no length, or a wrong one, cannot
            // grow past the cap.
            if (output.Length + count > MaximumManifestBytes)
                throw new InvalidDataException(UpdateFeedText.Get("connect.invalidUpdateManifest"));
            output.Write(buffer, 0, count);
        }

        return Read(output.ToArray());
    }

    // Writes the package to a new file at the destination: CreateNew never
    // truncates or adopts a file that already exists. The length and the
    // SHA-256 digest are checked against the signed manifest, and a file this
    // call created is deleted again on any failure.
    public static async Task DownloadAsync(HttpClient http, WindowsUpdatePackage package, string destination,
        IProgress<int> progress, CancellationToken token)
    {
        using var response = await http.GetAsync(package.Url, HttpCompletionOption.ResponseHeadersRead, token)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        // A declared length that differs from the signed size fails before any file is created. A
        // missing header is left to the byte count below.
        if (response.Content.Headers.ContentLength is { } length && length != package.Bytes)
            throw new InvalidDataException(UpdateFeedText.Get("connect.invalidUpdateManifest"));

        await using var input = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
        bool created = false;
        try
        {
            // If the destination already exists, this throws before created is set, so the catch
            // leaves that existing file alone.
            await using var output = new FileStream(destination, FileMode.CreateNew, FileAccess.Write,
                FileShare.None, bufferSize: 64 * 1024, useAsync: true);
            created = true;
            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            byte[] buffer = new byte[64 * 1024];
            long total = 0;
            // Starting at -1 makes the first chunk report progress even when it rounds to 0
            // percent.
            int last = -1;
            int count;
            while ((count = await input.ReadAsync(buffer, token).ConfigureAwait(false)) != 0)
            {
                total += count;
                // The check comes before the write, so the file never holds more than
                // package.Bytes bytes.
                if (total > package.Bytes)
                    throw new InvalidDataException(UpdateFeedText.Get("connect.invalidUpdateManifest"));
                hash.AppendData(buffer, 0, count);
                await output.WriteAsync(buffer.AsMemory(0, count), token).ConfigureAwait(false);
                // For example, 300 of 1,200 bytes reports 25. Reporting only when the value
                // changes keeps it to at most 101 reports.
                int percent = (int)(total * 100 / package.Bytes);
                if (percent != last) { progress?.Report(percent); last = percent; }
            }

            // A stream that ends short, or a digest mismatch, fails here. FixedTimeEquals compares
            // every byte of both digests.
            if (total != package.Bytes || !CryptographicOperations.FixedTimeEquals(
                    hash.GetHashAndReset(), Convert.FromHexString(package.Sha256)))
                throw new InvalidDataException(UpdateFeedText.Get("connect.updateIntegrityFailed"));
        }
        catch
        {
            // The catch has no filter, so cancellation also deletes the partial file before the
            // original exception is rethrown.
            if (created) File.Delete(destination);
            throw;
        }
    }
}
