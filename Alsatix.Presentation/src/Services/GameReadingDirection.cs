namespace Alsatix.Presentation.Services;

/// <summary>What the accessibility reader reads.</summary>
public enum GameReadingDirection
{
    /// <summary>Turn.</summary>
    Turn,
    /// <summary>Summary.</summary>
    Summary
}
