/*
 * Opens a two-player online chess match search with bots disallowed, using the chess rules version
 * for both the display name and the rules.
 */
namespace Alsatix.AccessibilityLab.Pages;

public sealed class OnlineChessPage : MatchSearchPage
{
    public OnlineChessPage(bool startImmediately = true, string? timeControl = null)
        : base(Alsatix.Localization.L.Search_ChessTitle, OnlineGameNavigation.DisplayName(Alsatix.Contracts.OnlineChessRules.Version),
            2, false, startImmediately,
            Alsatix.Contracts.OnlineChessRules.Version, timeControl)
    {
    }
}
