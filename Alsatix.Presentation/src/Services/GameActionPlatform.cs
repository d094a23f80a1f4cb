namespace Alsatix.Presentation.Services;

/// <summary>Platforms with distinct native game shortcuts.</summary>
public enum GameActionPlatform
{
    /// <summary>Android.</summary>
    Android,
    /// <summary>Apple platforms.</summary>
    Apple,
    /// <summary>Desktop operating systems other than Windows.</summary>
    Desktop,
    /// <summary>Windows.</summary>
    Windows
}
