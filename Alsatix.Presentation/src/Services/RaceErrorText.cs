/*
 * Translates a race rejection reason by exact, case-sensitive match on its English wording. Any
 * change in spelling or spacing, or an unlisted reason, shows the raw text instead.
 */
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Maps known race-game rejection reasons to localized text; other reasons pass through unchanged.</summary>
public static class RaceErrorText
{
    public static string Display(string reason) => reason switch
    {
        "Die" => L.RaceError_Die,
        "Finished" => L.RaceError_Finished,
        "Golden piece needed" => L.RaceError_Golden,
        "Move first" => L.RaceError_MoveFirst,
        "Choose a color first" => L.RaceError_ColorFirst,
        "No color" => L.RaceError_NoColor,
        "Color not available" => L.RaceError_UnavailableColor,
        "Roll first" => L.RaceError_RollFirst,
        "Blocked" => L.RaceError_Blocked,
        "No rocket destination" => L.RaceError_NoRocket,
        "Rocket piece needed" => L.RaceError_RocketPiece,
        "Automatic" => L.RaceError_Automatic,
        _ => reason
    };
}
