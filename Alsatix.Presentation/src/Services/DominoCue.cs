namespace Alsatix.Presentation.Services;

/// <summary>Domino-specific audible events.</summary>
public enum DominoCue
{
    /// <summary>Deal sound.</summary>
    Deal,
    /// <summary>Play tile sound.</summary>
    Play,
    /// <summary>Draw sound.</summary>
    Draw,
    /// <summary>Pass sound.</summary>
    Pass,
    /// <summary>Turn sound.</summary>
    Turn,
    /// <summary>Own turn sound.</summary>
    OwnTurn,
    /// <summary>Win sound.</summary>
    Win,
    /// <summary>Lose sound.</summary>
    Lose,
    /// <summary>Tie sound.</summary>
    Tie,
    /// <summary>Last tile sound.</summary>
    LastTile,
    /// <summary>Finished sound.</summary>
    Finished
}
