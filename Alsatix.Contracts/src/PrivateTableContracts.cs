/*
 * Immutable records for private-table messages: creating a table with its player count and rules,
 * a participant's manual-draw choice, inviting a player by id, and a member's status, seat and
 * readiness.
 */
namespace Alsatix.Contracts;

public sealed record CreatePrivateTable(
    Guid TableId,
    int PlayerCount,
    string RulesVersion = "domino-double6-loss100-v1",
    string? TimeControl = null,
    bool ManualDominoDraw = false);

public sealed record PrivateTableParticipation(bool ManualDominoDraw = false);

public sealed record InvitePrivatePlayer(Guid PlayerId);

public sealed record PrivateTableMember(AccountProfile Player, string Status, int SeatIndex = -1, bool Ready = false);
