namespace Alsatix.Presentation.Services;

/// <summary>The country flags the page's selectors offer, and the served path of each.</summary>
public static partial class CountryFlagCatalog
{
    public static IReadOnlySet<string> Codes { get; } = new HashSet<string>(
        CodeList.Split(' '), StringComparer.Ordinal);

    /// <summary>The served SVG path of a code, revision stamp included, or null for an unknown code.</summary>
    public static string? Source(string code) =>
        (code != null && Codes.Contains(code.ToUpperInvariant()))
            ? PathPrefix + code.ToLowerInvariant() + PathSuffix : null;
}
