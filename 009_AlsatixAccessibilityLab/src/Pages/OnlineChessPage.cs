namespace Alsatix.AccessibilityLab.Pages;

public sealed class OnlineChessPage : MatchSearchPage
{
    public OnlineChessPage(bool startImmediately = true, string? timeControl = null)
        : base(Alsatix.Localization.L.Search_ChessTitle, Alsatix.AccessibilityLab.Catalog.DisplayName(Alsatix.Chess.ChessGame.Id),
            2, false, startImmediately,
            Alsatix.AccessibilityLab.Catalog.Profile(Alsatix.Chess.ChessGame.Id).RulesVersion, timeControl)
    {
    }
}
