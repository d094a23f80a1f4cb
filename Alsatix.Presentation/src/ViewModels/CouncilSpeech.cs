namespace Alsatix.Presentation.ViewModels;

/// <summary>How the speech of the council is announced.</summary>
public enum CouncilSpeech
{
    /// <summary>Every message is announced as soon as it arrives.</summary>
    All,
    /// <summary>Messages are announced in groups.</summary>
    Grouped,
    /// <summary>Only direct and official messages are announced.</summary>
    Important
}
