/*
 * Gives each table visit a localized title from its outcome, and builds a result from whether the
 * viewer played and won.
 */
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>One local result per table visit.</summary>
public sealed record TableResult(TableOutcome Outcome, string Detail = "")
{
    public string Title => Outcome switch
    {
        TableOutcome.Won => L.Result_Won,
        TableOutcome.Lost => L.Result_Lost,
        TableOutcome.Draw => L.Result_Draw,
        _ => L.Search_MatchEnded
    };

    /// <summary>
    /// A viewer who does not play always gets Ended, whatever viewerWon says.
    /// </summary>
    public static TableResult For(bool viewerPlays, bool viewerWon, string detail = "") =>
        new(viewerPlays ? viewerWon ? TableOutcome.Won : TableOutcome.Lost : TableOutcome.Ended, detail);
}
