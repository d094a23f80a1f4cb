using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Shared spoken/written words for Domino, in the language the interface is set to.
/// </summary>
public static class DominoText
{
    /// <summary>"left"/"right"/"up"/"down", as spoken.</summary>
    public static string EndName(DominoEnd end) => end switch
    {
        DominoEnd.Left => L.DominoEnd_Left,
        DominoEnd.Right => L.DominoEnd_Right,
        DominoEnd.Up => L.DominoEnd_Up,
        DominoEnd.Down => L.DominoEnd_Down,
        _ => throw new ArgumentOutOfRangeException(nameof(end)),
    };
}
