/*
 * Immutable records that describe council activities: an edit request with mostly optional fields,
 * plus the prizes, boxes and overall state of a surprise activity.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Only Kind and Action are required; if omitted, Seconds is 180, Multiple is false, Cost is 0 and
/// every other field is null.
/// </summary>
public sealed record CouncilActivityEdit(
    string Kind,
    string Action,
    Guid? Id = null,
    long? Revision = null,
    string? Title = null,
    string[]? Options = null,
    Guid[]? Targets = null,
    int Seconds = 180,
    bool Multiple = false,
    int Cost = 0,
    int? Choice = null,
    int? ExpectedCost = null,
    string? Mode = null,
    string? PolicyVersion = null,
    int? Step = null,
    CouncilSurprisePrize[]? Boxes = null);
public sealed record CouncilSurprisePrize(string GiftId, int Quantity);
/// <summary>
/// Recipient is nullable, so a box can carry no person.
/// </summary>
public sealed record CouncilSurpriseBox(int Index, bool Opened, CouncilActivityPerson? Recipient, CouncilSurprisePrize Prize);
/// <summary>
/// Current and Proposed are nullable, unlike Host.
/// </summary>
public sealed record CouncilSurprise(Guid Id, long Revision, string RulesVersion, string Phase, CouncilActivityPerson Host, DateTimeOffset EndsAt, CouncilActivityPerson[] Queue, CouncilActivityPerson? Current, int Step, int? Proposed, CouncilSurpriseBox[] Boxes, string Outcome);
