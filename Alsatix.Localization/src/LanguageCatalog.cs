using System.Collections.Concurrent;
using System.Globalization;

namespace Alsatix.Localization;

/// <summary>
/// The packs that are actually installed on this device. Arabic and English
/// are always supported; the rest are registered as packs.
/// </summary>
public sealed class LanguageCatalog
{
    private readonly ConcurrentDictionary<string, LanguagePack> _packs =
        new(StringComparer.Ordinal);

    public static LanguageCatalog Installed { get; } = new();

    public LanguagePack? Find(string tag) => _packs.GetValueOrDefault(tag);

    /// <summary>
    /// Installs a pack under its tag. A pack with a higher revision replaces
    /// the one already registered; an older or equal one is ignored.
    /// </summary>
    public void Register(LanguagePack pack) =>
        _packs.AddOrUpdate(pack.Descriptor.Tag,
            pack,
            (_, old) => pack.Descriptor.Revision > old.Descriptor.Revision ? pack : old);

    public bool Supports(string tag) => tag is "ar" or "en" || _packs.ContainsKey(tag);

    /// <summary>
    /// Maps whatever the platform reports to a tag this catalog can render —
    /// the exact tag, then ever shorter prefixes of it, then European and
    /// Brazilian Portuguese for any "pt" tag. English is the floor.
    /// </summary>
    public string Resolve(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "en";
        }

        try
        {
            foreach (var candidate in Candidates(LanguagePack.Normalize(value)))
            {
                if (Supports(candidate))
                {
                    return candidate;
                }
            }
        }

        // Not a culture the platform knows about. Refusing to start is worse than
        // showing English.
        catch (CultureNotFoundException)
        {
        }

        return "en";
    }

    /// <summary>
    /// Most specific first: the tag as itself, then with its last part cut off,
    /// down to the first part. Portuguese tags then fall back to <c>pt-pt</c>
    /// and <c>pt-br</c>.
    /// </summary>
    public static IEnumerable<string> Candidates(string tag)
    {
        var current = tag;
        while (current.Length > 0)
        {
            yield return current;
            var cut = current.LastIndexOf('-');
            if (cut < 0)
            {
                break;
            }

            current = current[..cut];
        }

        if (tag == "pt" || tag.StartsWith("pt-", StringComparison.Ordinal))
        {
            yield return "pt-pt";
            yield return "pt-br";
        }
    }
}
