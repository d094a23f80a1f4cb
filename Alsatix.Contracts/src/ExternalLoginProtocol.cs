using System.Security.Cryptography;
using System.Text;

namespace Alsatix.Contracts;

public static class ExternalLoginProtocol
{
    public const string MobileCallback = "net.alsatix.auth://callback";

    /// <summary>Query names of the browser's return to the app: the state it was given and the one-time exchange handle.</summary>
    public const string ReturnState = "state";
    public const string Exchange = "exchange";

    public static string RandomSecret()
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    }

    public static string Hash(string value)
    {
        var digest = SHA256.HashData(Encoding.UTF8.GetBytes(value));
        return Convert.ToHexString(digest);
    }

    public static bool IsSecret(string? value)
    {
        return value is
        {
            Length: 64
        }
        && value.All(Uri.IsHexDigit);
    }

    /// <summary>
    /// PKCE S256 challenge for the browser leg. Distinct from the state hash.
    /// </summary>
    public static string Challenge(string verifier)
    {
        var digest = SHA256.HashData(Encoding.ASCII.GetBytes(verifier));
        return Convert.ToBase64String(digest)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    /// <summary>
    /// PKCE_CHALLENGE := BASE64URL-ENCODE(SHA256(PKCE_VERIFIER)), no padding.
    /// </summary>
    public static bool IsChallenge(string? value)
    {
        return value is
        {
            Length: 43
        }
        && value.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');
    }

    /// <summary>
    /// The app only creates these two callback shapes.
    /// </summary>
    public static bool ValidReturnUri(string? value, string? state)
    {
        if (value == MobileCallback)
        {
            return true;
        }

        return Uri.TryCreate(value, UriKind.Absolute, out var uri)
            && uri.Scheme == Uri.UriSchemeHttp
            && uri.Host == "127.0.0.1"
            && uri.Port is >= 1024 and <= 65535
            && uri.AbsolutePath == "/alsatix-auth/" + state
            && uri.Query.Length == 0
            && uri.Fragment.Length == 0
            && uri.UserInfo.Length == 0;
    }
}
