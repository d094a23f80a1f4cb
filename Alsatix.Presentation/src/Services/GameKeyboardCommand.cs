namespace Alsatix.Presentation.Services;

/// <summary>Keyboard requests that do not correspond to a menu item.</summary>
public enum GameKeyboardCommand
{
    /// <summary>No command.</summary>
    None,
    /// <summary>Help.</summary>
    Help,
    /// <summary>Ping.</summary>
    Ping,
    /// <summary>Actions available.</summary>
    Actions,
    /// <summary>Turn.</summary>
    Turn,
    /// <summary>Table summary.</summary>
    Summary,
    /// <summary>Next accessibility area.</summary>
    NextRegion,
    /// <summary>Previous accessibility area.</summary>
    PreviousRegion,
    /// <summary>Cancel the active request.</summary>
    Cancel,
    /// <summary>Speech input.</summary>
    Microphone,
    /// <summary>Move to a square.</summary>
    GoToSquare,
    /// <summary>Next tab.</summary>
    NextTab,
    /// <summary>Previous tab.</summary>
    PreviousTab,
    /// <summary>Games.</summary>
    GamesTab,
    /// <summary>Friends.</summary>
    FriendsTab,
    /// <summary>Councils.</summary>
    CouncilsTab,
    /// <summary>Profile.</summary>
    ProfileTab,
    /// <summary>Page up.</summary>
    PageUp,
    /// <summary>Page down.</summary>
    PageDown,
    /// <summary>First item.</summary>
    FirstItem,
    /// <summary>Last item.</summary>
    LastItem,
    /// <summary>Page start.</summary>
    PageStart,
    /// <summary>Page end.</summary>
    PageEnd,
    /// <summary>Back.</summary>
    Back,
    /// <summary>Search.</summary>
    Search,
    /// <summary>Turn action.</summary>
    TurnAction,
    /// <summary>Players.</summary>
    Players,
    /// <summary>Playing area.</summary>
    PlayingArea,
    /// <summary>Writer.</summary>
    Writing
}
