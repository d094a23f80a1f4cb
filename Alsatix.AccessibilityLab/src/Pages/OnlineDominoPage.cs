/*
 * Opens an online domino match search for the given player count, with bots off unless the caller
 * allows them.
 */
using Alsatix.Domino;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class OnlineDominoPage : MatchSearchPage
{
    /// <summary>
    /// A null rulesVersion shows the DominoRules.Version name, but the base still receives null as
    /// the rules version.
    /// </summary>
    public OnlineDominoPage(int count, bool allowBots = false,
        bool startImmediately = true,
        string? rulesVersion = "domino-double6-loss100-v1",
        string? timeControl = null)
        : base(Alsatix.Localization.L.Search_DominoTitle,
            OnlineGameNavigation.DisplayName(rulesVersion ?? Alsatix.Contracts.DominoRules.Version), count, allowBots,
            startImmediately, rulesVersion, timeControl)
    {
    }
}
