using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Summarizes every domino on the chain that has the requested number of spots on either end. The
/// partner half is spelled so repeated access reads the whole matching set instead of isolated facts.
/// </summary>
public static class DominoChainSummary
{
    public static string Describe(IReadOnlyList<PlacedDomino> board, int value)
    {
        ArgumentNullException.ThrowIfNull(board);
        if (value is < 0 or > 6) throw new ArgumentOutOfRangeException(nameof(value));
        var matches = board.Where(b => b.Left == value || b.Right == value).ToArray();
        if (matches.Length == 0) return L.DominoChain_NoMatches(GameNumberSpeech.Domino(value));
        var pairs = matches.Select(b => GameNumberSpeech.DominoPair(value, b.Left == value ? b.Right : b.Left)
            ?? string.Empty);
        return L.DominoChain_Matches(
            GameNumberSpeech.Domino(value), matches.Length,
            string.Join(L.Common_ClauseSeparator, pairs));
    }
}
