/*
 * Holds the whole mutable state of a domino match: players with their hands, stock, board, turn
 * and round bookkeeping, and recent actions. DominoJson turns it to and from a JsonElement with
 * one shared set of options. Those options use web defaults, which give camelCase names and
 * case-insensitive matching, and write enums as strings. Read reports a null result as a
 * DominoRuleException.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Alsatix.Contracts;

namespace Alsatix.Domino;

public sealed class DominoState
{
    public Guid MatchId { get; set; }
    public string Game { get; set; } = "domino";
    public string RulesVersion { get; set; } = "domino-double6-loss100-v1";
    public string Status { get; set; } = "awaitingReady";
    public int RoundNumber { get; set; }
    public Guid? TurnPlayerId { get; set; }
    public Guid? LastWinnerId { get; set; }
    public Guid? NextStarterId { get; set; }
    public Guid? WinnerId { get; set; }
    public DominoRoundResult? LastRoundResult { get; set; }
    public Guid? DeclinedById { get; set; }
    public bool? IsPrivate { get; set; }
    public bool TeamPlay { get; set; }
    public long ActionSequence { get; set; }
    public int DrawsThisTurn { get; set; }
    public long? NextRoundAtUnixMs { get; set; }
    public string ShuffleSecret { get; set; } = "";
    public int? OpeningTileId { get; set; }
    public List<DominoPlayer> Players { get; set; } = [];
    public List<DominoTile> Stock { get; set; } = [];
    public List<PlacedDomino> Board { get; set; } = [];
    public List<DominoLastAction> LastActions { get; set; } = [];
}

public sealed class DominoPlayer
{
    public Guid ParticipantId { get; set; }
    public int SeatIndex { get; set; }
    public bool IsBot { get; set; }
    public int Score { get; set; }
    public bool Eliminated { get; set; }
    public bool Ready { get; set; }
    public bool WantsToEnd { get; set; }
    public bool HasWithdrawn { get; set; }
    public bool ManualDraw { get; set; }
    public List<DominoTile> Hand { get; set; } = [];
}

public sealed record DominoParticipant(Guid ParticipantId, int SeatIndex, bool IsBot, bool ManualDraw = false);

public sealed class DominoRuleException : Exception
{
    /// <summary>
    /// The error code is also passed as the exception message, so Message and ErrorCode hold the
    /// same string.
    /// </summary>
    public DominoRuleException(string errorCode) : base(errorCode) => ErrorCode = errorCode;
    public string ErrorCode { get; }
}

public static class DominoJson
{
    public static JsonSerializerOptions Options { get; } = CreateOptions();

    private static JsonSerializerOptions CreateOptions()
    {
        JsonSerializerOptions options = new(JsonSerializerDefaults.Web)
        {
            Converters = { new JsonStringEnumConverter() }
        };
        // Freezing the options after the default reflection resolver is filled in means later code
        // can no longer change the shared instance.
        options.MakeReadOnly(populateMissingResolver: true);
        return options;
    }

    public static JsonElement ToElement<T>(T value) => JsonSerializer.SerializeToElement(value, Options);

    public static DominoState Read(JsonElement value) =>
        JsonSerializer.Deserialize<DominoState>(value, Options) ?? throw new DominoRuleException("InvalidState");
}
