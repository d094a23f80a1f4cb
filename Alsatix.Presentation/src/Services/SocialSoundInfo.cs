namespace Alsatix.Presentation.Services;

/// <summary>Visual metadata for a social sound, useful for tests, accessibility, and a future visual browser.</summary>
public sealed record SocialSoundInfo(
    GameSound Sound,
    Func<string> LabelText,
    int Lane,
    int Milliseconds)
{
    /// <summary>Localized cue label; resolved when the platform asks for accessibility text or a visual affordance.</summary>
    public string Label => LabelText();
}
