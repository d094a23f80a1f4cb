using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;

/// <summary>One chip of the <b>Is anything happening?</b> strip:
/// a kind and the chip's text.</summary>
public sealed record CouncilActivityChip(string Kind, string Text);

/// <summary>Turns the exception-activity roll-up into the strip's
/// chips — one per activity that is not at rest, in a fixed order, so the strip
/// reads the same on every client. The mapping is testable on its own: the view
/// model holds the snapshot, this turns it into text.</summary>
public static class CouncilActivityStrip
{
    /// <summary>An open topic keeps a 40-character cut of itself.</summary>
    public const int TopicLength = 40;

    /// <param name="viewer">The player looking at the strip — a mini-game still taking
    /// registrations offers them a join while they are not registered.</param>
    public static IReadOnlyList<CouncilActivityChip> Running(
        CouncilActivitiesSnapshot activities, DateTimeOffset now, Guid? viewer = null)
    {
        if (activities is null) return [];

        var chips = new List<CouncilActivityChip>();
        if (activities.Share is { } share)
            chips.Add(new CouncilActivityChip("🎤", L.LoungeShare_Title + " · " + share.Sharer.Name));
        if (activities.Poll is { Finished: false } poll)
            chips.Add(new CouncilActivityChip("📊", L.LoungeActivity_Poll + " · " + Remaining(poll.EndsAt - now)));
        if (activities.Clock is { Phase: "Running" or "Paused" })
            chips.Add(new CouncilActivityChip("⏰", L.LoungeActivity_Clock));
        if (activities.Topic is { Visible: true } topic)
            chips.Add(new CouncilActivityChip("💬", L.LoungeActivity_Topic + " · " + Shorten(topic.Text)));
        if (activities.Singing is { Open: true } singing)
            chips.Add(new CouncilActivityChip("🎵", L.LoungeActivity_Singing +
                (singing.Current is { } singer ? " · " + singer.Name : "")));
        if (activities.Dice is { Phase: "Rolling" } dice)
            chips.Add(new CouncilActivityChip("🎲", L.LoungeActivity_Dice +
                (dice.LastRoll is { } roll ? " · " + string.Join(L.Common_ListSeparator, roll.Values) : "")));
        if (Playable(activities.TicTacToe?.Phase))
            chips.Add(new CouncilActivityChip("⚪", L.LoungeActivity_TicTacToe
                + Game(activities.TicTacToe.Phase, activities.TicTacToe.Registered, viewer)));
        if (Playable(activities.Spy?.Phase))
            chips.Add(new CouncilActivityChip("🕵", L.LoungeActivity_Spy
                + Game(activities.Spy.Phase, activities.Spy.Registered, viewer)));
        if (Playable(activities.Guess?.Phase))
            chips.Add(new CouncilActivityChip("❓", L.LoungeActivity_Guess
                + Game(activities.Guess.Phase, activities.Guess.Registered, viewer)));
        if (Playable(activities.Crocodile?.Phase))
            chips.Add(new CouncilActivityChip("🐊", L.LoungeActivity_Crocodile
                + Game(activities.Crocodile.Phase, activities.Crocodile.Registered, viewer)));
        if (Playable(activities.Bomb?.Phase))
            chips.Add(new CouncilActivityChip("💣", L.LoungeActivity_Bomb
                + Game(activities.Bomb.Phase, activities.Bomb.Registered, viewer)));
        if (Playable(activities.Fruit?.Phase))
            chips.Add(new CouncilActivityChip("🍉", L.LoungeActivity_Fruit
                + Game(activities.Fruit.Phase, activities.Fruit.Registered, viewer)));
        if (Playable(activities.Surprise?.Phase))
            chips.Add(new CouncilActivityChip("✨", L.LoungeActivity_Surprise));
        return chips;
    }

    /// <summary>The chips read out as one sentence: the chips' texts joined into the
    /// localised "running" sentence. An empty strip is the strip's heading.</summary>
    public static string Description(IReadOnlyList<CouncilActivityChip> chips)
        => chips.Count == 0
            ? L.LoungeRoom_Activities
            : L.LoungeRoom_ActivitiesRunning(
                string.Join(L.Common_ListSeparator, chips.Select(chip => chip.Text)));

    /// <summary>A mini-game's row says so when the viewer may join it — while it
    /// takes registrations and the viewer is not registered yet.</summary>
    private static string Game(string phase, CouncilActivityPerson[] registered, Guid? viewer)
        => phase == "Registration"
           && viewer is { } id && registered.All(p => p.PlayerId != id)
            ? " · " + L.LoungeGame_Join
            : "";

    /// <summary>A game in an active phase. A game at <c>Ended</c> is <em>not</em>
    /// an activity.</summary>
    private static bool Playable(string? phase)
        => phase is "Registration" or "Grid" or "Round" or "Showing" or "Rolling" or "Running";

    /// <summary>Minutes and zero-padded seconds, in the UI culture.</summary>
    private static string Remaining(TimeSpan span)
    {
        if (span < TimeSpan.Zero) span = TimeSpan.Zero; // Edge: a poll that ended mid-read.
        return string.Create(UiText.Culture, $"{(int)span.TotalMinutes}:{span.Seconds:00}");
    }

    /// <summary>The first <see cref="TopicLength"/> characters on one line, with an
    /// ellipsis when cut.</summary>
    private static string Shorten(string text)
    {
        text = text.ReplaceLineEndings(" ").Trim();
        if (text.Length <= TopicLength) return text;

        // Edge: never split a surrogate pair — a topic is free text, and emoji are what it is made of.
        var cut = char.IsHighSurrogate(text[TopicLength - 1]) ? TopicLength - 1 : TopicLength;
        return text[..cut].TrimEnd() + "…";
    }
}
