/*
 * Describes a player at a table and builds the names and descriptions used for them, adding the
 * country and any unexpired champion title. Create substitutes a fallback for a blank name and
 * derives a legacy label.
 */
using System.Globalization;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

public sealed record TablePlayerIdentity(
    string Name,
    string CountryCode,
    string? LegacyName,
    bool IsSelf = false,
    TournamentTitle? Champion = null)
{
    public string? PlayColour { get; init; }

    /// <summary>
    /// Empty when there is no champion or the title has expired. With a null Champion, the lifted
    /// comparison is false.
    /// </summary>
    public string ChampionName => Champion?.ExpiresAt > DateTimeOffset.UtcNow ? Champion.Title : "";
    /// <summary>
    /// The own name gets the self wording unless it already equals the you text or the app name. A
    /// live title is appended after a comma.
    /// </summary>
    public string VisibleName =>
        (IsSelf && Name != L.Common_You && Name != Strings.App_Name ? L.Table_Identity_Self(Name) : Name) +
        (ChampionName.Length > 0 ? ", " + ChampionName : "");

    public string Country => CountryName(CountryCode);

    public string Description => ChampionName.Length > 0
        ? L.Table_Identity_Title(IdentityDescription, ChampionName)
        : IdentityDescription;

    private string IdentityDescription => Country.Length > 0 ? L.Table_Identity_Country(Name, Country) : Name;

    public static string CountryName(string code)
    {
        if (string.IsNullOrWhiteSpace(code)) return "";
        // Right-to-left text uses PlayerIdentity.Country. Otherwise the name comes from
        // RegionInfo's English name, and an unknown code gives empty.
        if (UiText.IsRightToLeft) return PlayerIdentity.Country(code.ToUpperInvariant());
        try { return new RegionInfo(code.ToUpperInvariant()).EnglishName; }
        catch (ArgumentException) { return ""; }
    }

    public static TablePlayerIdentity Create(string name, string country, string fallback, bool self = false, string? legacyName = null, TournamentTitle? champion = null)
    {
        var value = string.IsNullOrWhiteSpace(name) ? fallback : name;
        // A blank name becomes the fallback. Without a legacy name, PlayerIdentity.Label is used,
        // with an asterisk added for self.
        return new(value, country, legacyName ?? PlayerIdentity.Label(value, country) + (self ? "*" : ""), self, champion);
    }
}
