namespace Alsatix.Presentation.ViewModels;

/// <summary>Focusable area of the Dominoes table.</summary>
public enum DominoFocusTarget
{
    /// <summary>Player hand.</summary>
    Hand,
    /// <summary>Ready button.</summary>
    Ready,
    /// <summary>New game button.</summary>
    NewGame,
    /// <summary>Options area.</summary>
    Options,
    /// <summary>Buttons to choose where to play.</summary>
    PlayChoices
}
