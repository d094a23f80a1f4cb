namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// A single line of table chat.
/// </summary>
/// <param name="Sequence">Position of the message in the conversation.</param>
/// <param name="Name">Display name of the person who said it.</param>
/// <param name="Text">What they said.</param>
public sealed record TableChatEntry(long Sequence, string Name, string Text)
{
    /// <summary>
    /// Who sent the line.
    /// </summary>
    public Guid SenderId { get; init; }

    /// <summary>
    /// The line as a sentence, for speech and braille.
    /// </summary>
    public string SpokenText => Name + " says " + Text;
}
