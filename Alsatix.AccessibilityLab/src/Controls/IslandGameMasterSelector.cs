namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The game-master choice slot of the game entry page; it offers no choice of its own.</summary>
internal sealed class IslandGameMasterSelector : ContentView
{
}
