/*
 * Joins spoken names after dropping blank ones. No names yields qa.aua.k() and one yields that
 * name. With several, all but the last are joined by the list separator before L.Jackaroo_And adds
 * the last.
 */
using System.Linq;
using Alsatix.Client;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

public static class SpokenList
{
    /// <summary>Formats names for speech. Empty values are omitted; all other names are retained
    /// exactly.</summary>
    public static string Join(System.Collections.Generic.IEnumerable<string> names)
    {
        var meaningful = names.Where(name => !string.IsNullOrWhiteSpace(name)).ToArray();
        return meaningful.Length switch
        {
            0 => qa.aua.k(),
            1 => meaningful[0],
            _ => L.Jackaroo_And(string.Join(L.Common_ListSeparator, meaningful[..^1]), meaningful[^1]),
        };
    }
}
