namespace Alsatix.Presentation.Services;

/// <summary>Tones for the friend online, state and invitation cues.</summary>
public enum FriendTone
{
    /// <summary>Friend idle.</summary>
    Idle,
    /// <summary>Friend online.</summary>
    Online,
    /// <summary>Friend playing.</summary>
    Playing,
    /// <summary>Something waiting on the player, such as a table invitation.</summary>
    Critical,
    /// <summary>A blocked player.</summary>
    Blocked
}
