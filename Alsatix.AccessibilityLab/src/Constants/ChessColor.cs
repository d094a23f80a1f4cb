namespace Alsatix.AccessibilityLab;

/// <summary>Chess side names as ChessPlayerView.Side carries them (Contracts reads "White" the same way).</summary>
internal static class ChessColor
{
    public const string White = "White";
}
