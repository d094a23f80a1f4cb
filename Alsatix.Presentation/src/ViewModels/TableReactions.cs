/*
 * Records pair a reaction choice with its sender, deriving the image path from the choice code,
 * while a static holder exposes replaceable delegates for reading and writing a listen flag.
 */
using System;

namespace Alsatix.Presentation.ViewModels;

public sealed record TableReactionChoice(string Code, string Label, string Symbol)
{
    /// <summary>Pack image: Assets/TableReactions/{Code}.png</summary>
    public string ImageName => "Assets/TableReactions/" + Code + ".png";
}

public sealed record TableReactionEntry(long Sequence, Guid SenderId, string SenderName, TableReactionChoice Choice)
{
    public string ImageName => Choice.ImageName;
    public string DisplayText => SenderName + Ct.Text(765) + Choice.Label;
}

public static class TableVoicePreferences
{
    /// <summary>
    /// Until a caller assigns real delegates, reads return false and writes are discarded.
    /// </summary>
    public static Func<bool> ReadListen { get; set; } = () => false;

    public static Action<bool> WriteListen { get; set; } = static _ => { };
}
