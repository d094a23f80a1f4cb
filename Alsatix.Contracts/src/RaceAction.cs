using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

// One move in a race, as sent over the wire.
public sealed record RaceAction(
    RaceActionKind Kind,
    int? Token = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] int? GoldenDie = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] int? Colour = null);

// A player's seat in a race: who sits there, whether a bot fills it, whether
// the player is ready or withdrawn, with an optional name, country and
// tournament title.
public sealed record RacePlayerView(
    Guid ParticipantId,
    int SeatIndex,
    bool IsBot,
    bool Ready,
    bool Withdrawn,
    string? DisplayName = null,
    string? CountryCode = null,
    TournamentTitle? Champion = null)
{
    [JsonIgnore]
    public string Label => PlayerIdentity.Label(DisplayName, CountryCode);
}
