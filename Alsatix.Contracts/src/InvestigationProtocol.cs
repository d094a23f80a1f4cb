/*
 * Plain records that describe moves, actions, cards, testimonies, notes and accusations, with the
 * kind enums written to JSON as their names rather than numbers.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// Every integer field defaults to -1 and Deck defaults to Where, so a move that leaves fields out,
/// in code or in JSON, gets these values.
/// </summary>
public sealed record InvestigationMove(
    [property: JsonConverter(typeof(JsonStringEnumConverter))]
    InvestigationMoveKind Kind,
    [property: JsonConverter(typeof(JsonStringEnumConverter))]
    InvestigationDeck Deck = InvestigationDeck.Where,
    int Card = -1,
    int Target = -1,
    int Card2 = -1,
    int Suspect = -1,
    int Suspect2 = -1,
    int Place = -1,
    int Value = -1);

/// <summary>
/// Play defaults to null, so an action can be built without a move.
/// </summary>
public sealed record InvestigationAction(
    [property: JsonConverter(typeof(JsonStringEnumConverter))]
    InvestigationActionKind Kind,
    InvestigationMove Play = null);

public sealed record InvestigationFactCardView(
    int Id,
    InvestigationFact Fact,
    string Source);

public sealed record InvestigationTestimony(int Suspect, InvestigationFact Fact);

public sealed record InvestigationToolCardView(
    int Id,
    [property: JsonConverter(typeof(JsonStringEnumConverter))]
    InvestigationToolKind Kind);

public sealed record InvestigationNoteView(int Turn, string Source, InvestigationFact Fact);

public sealed record InvestigationAccusationView(int Culprit, int Motive, int Method);
