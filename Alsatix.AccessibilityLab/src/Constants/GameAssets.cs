namespace Alsatix.AccessibilityLab;

/// <summary>Where the card faces of a card game are packaged.</summary>
internal static class GameAssets
{
    public static string CardBackBase(GameKind game) => "cards/" + game.ToString().ToLowerInvariant();
}
