/*
 * Immutable data shapes for a dice activity, exchanged as JSON through System.Text.Json. Each
 * property's JSON name is pinned by an attribute, so renaming a C# property leaves the wire format
 * unchanged.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// Record equality compares the FreeAvailable and Prices arrays by reference. Two snapshots with
/// equal array contents are therefore unequal unless they share the same array instances.
/// </summary>
public sealed record CouncilDice(
    [property: JsonPropertyName("Id")] Guid Id,
    [property: JsonPropertyName("Revision")] long Revision,
    [property: JsonPropertyName("RulesVersion")] string RulesVersion,
    [property: JsonPropertyName("Phase")] string Phase,
    [property: JsonPropertyName("Organizer")] CouncilActivityPerson Organizer,
    [property: JsonPropertyName("LastRoll")] CouncilDiceRoll? LastRoll,
    [property: JsonPropertyName("FreeAvailable")] bool[] FreeAvailable,
    [property: JsonPropertyName("Prices")] int[] Prices);

public sealed record CouncilDiceRoll(
    [property: JsonPropertyName("Step")] int Step,
    [property: JsonPropertyName("PlayerId")] Guid PlayerId,
    [property: JsonPropertyName("PlayerName")] string PlayerName,
    [property: JsonPropertyName("Variant")] string Variant,
    [property: JsonPropertyName("Values")] int[] Values,
    [property: JsonPropertyName("Free")] bool Free,
    [property: JsonPropertyName("Cost")] int Cost);
