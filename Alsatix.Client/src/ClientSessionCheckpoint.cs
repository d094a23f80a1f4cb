/*
 * Holds a client session snapshot as an immutable record of optional ticket, match and spectator
 * ids plus one optional pending request per kind.
 */
using Alsatix.Contracts;

namespace Alsatix.Client;

/// <summary>
/// Callers must pass the first four values, and the rest default to null; record equality compares
/// all twelve values.
/// </summary>
public sealed record ClientSessionCheckpoint(
    Guid? TicketId,
    Guid? MatchId,
    JoinQueueRequest? PendingJoin,
    CommandRequest? PendingCommand,
    TableReactionRequest? PendingReaction = null,
    LudoTeamIntent? PendingTeam = null,
    Guid? SpectatorMatchId = null,
    SpectatingRequest? PendingSpectating = null,
    TableGiftRequest? PendingTableGift = null,
    TableChatRequest? PendingChat = null,
    Guid? EliminatedObservationMatchId = null,
    string? EliminatedObservationRules = null);
