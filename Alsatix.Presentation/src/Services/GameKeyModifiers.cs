namespace Alsatix.Presentation.Services;

/// <summary>Modifier keys held with a game shortcut.</summary>
[Flags]
public enum GameKeyModifiers
{
    /// <summary>No modifier.</summary>
    None = 0,
    /// <summary>Shift.</summary>
    Shift = 1,
    /// <summary>Control.</summary>
    Control = 2,
    /// <summary>Control and Shift.</summary>
    ControlShift = Control | Shift,
    /// <summary>Alt.</summary>
    Alt = 4,
    /// <summary>Windows key.</summary>
    Windows = 8,
    /// <summary>Screen reader modifier.</summary>
    ScreenReader = 16
}
