/*
 * Immutable snapshot of a fruit activity, exchanged as JSON. Every property's wire name is fixed
 * by an attribute, so C# renames do not alter the payload.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// Under default System.Text.Json options, unset nullable members such as Chooser, EndsAt,
/// Proposed, LastCut, Winner and Outcome are written as JSON null. The Registered, Players and
/// Fruits arrays are compared by reference in record equality.
/// </summary>
public sealed record CouncilFruit(
    [property: JsonPropertyName("Id")] Guid Id,
    [property: JsonPropertyName("Revision")] long Revision,
    [property: JsonPropertyName("RulesVersion")] string RulesVersion,
    [property: JsonPropertyName("Phase")] string Phase,
    [property: JsonPropertyName("Host")] CouncilActivityPerson Host,
    [property: JsonPropertyName("Registered")] CouncilActivityPerson[] Registered,
    [property: JsonPropertyName("Players")] CouncilFruitPlayer[] Players,
    [property: JsonPropertyName("Fruits")] CouncilFruitItem[] Fruits,
    [property: JsonPropertyName("Step")] int Step,
    [property: JsonPropertyName("Chooser")] Guid? Chooser,
    [property: JsonPropertyName("EndsAt")] DateTimeOffset? EndsAt,
    [property: JsonPropertyName("GameEndsAt")] DateTimeOffset? GameEndsAt,
    [property: JsonPropertyName("Proposed")] int? Proposed,
    [property: JsonPropertyName("LastCut")] CouncilFruitCut? LastCut,
    [property: JsonPropertyName("Winner")] Guid? Winner,
    [property: JsonPropertyName("Outcome")] string? Outcome);
