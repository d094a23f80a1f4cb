using System.Globalization;

namespace Alsatix.Localization;

/// <summary>
/// The language actually in effect: the player's own choice, or failing that
/// the system language.
/// </summary>
public sealed record LanguageChoice
{
    /// <summary>Stored when the player has not chosen.</summary>
    public const string Automatic = "auto";

    /// <summary>The preference exactly as stored: a tag the catalog supports, or <see cref="Automatic"/>.</summary>
    public string Preference { get; }

    /// <summary>The in-effect language — always a tag the catalog can render.</summary>
    public string Language { get; }

    public bool IsRightToLeft
    {
        get
        {
            // An installed pack states its own direction; otherwise only Arabic is right-to-left.
            var pack = LanguageCatalog.Installed.Find(Language);
            return pack is null ? Language == "ar" : pack.Descriptor.Direction == "rtl";
        }
    }

    /// <summary>
    /// The culture everything formatted on screen must share, so a price and a
    /// date read the same way from one page to the next.
    /// </summary>
    public CultureInfo Culture => CultureInfo.GetCultureInfo(Language);

    private LanguageChoice(string preference, string language)
    {
        Preference = preference;
        Language = language;
    }

    /// <summary>
    /// An unrecognised or missing preference falls back to what the platform
    /// reports, so a stale tag from an older build never strands the player in
    /// a language they cannot read.
    /// </summary>
    public static LanguageChoice Resolve(string? preference, string? deviceLanguage)
    {
        var stored = preference is not null && LanguageCatalog.Installed.Supports(preference)
            ? preference
            : Automatic;

        return new LanguageChoice(
            stored,
            stored == Automatic ? Supported(deviceLanguage) : stored);
    }

    /// <summary>
    /// Maps whatever the platform reports, trimmed, to a tag the installed
    /// catalog can render.
    /// </summary>
    public static string Supported(string? tag) => LanguageCatalog.Installed.Resolve(tag?.Trim());
}
