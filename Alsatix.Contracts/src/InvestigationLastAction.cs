/*
 * Defines two immutable records sent as JSON, and only the last-action view sends its nullable
 * enum properties through dedicated converters.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// Omitted arguments default to -1 for Target and both suspects, with Accepted true and Round 1.
/// </summary>
public sealed record InvestigationLastActionView(long Sequence,string Kind,int Player,int Target=-1,
    [property:JsonConverter(typeof(InvestigationDeckJsonConverter))]InvestigationDeck? Deck=null,
    [property:JsonConverter(typeof(InvestigationToolKindJsonConverter))]InvestigationToolKind? Tool=null,
    int Suspect=-1,int Suspect2=-1,
    [property:JsonConverter(typeof(InvestigationEventKindJsonConverter))]InvestigationEventKind? Event=null,
    bool Blocked=false,bool Accepted=true,int Round=1,int Turn=0);

/// <summary>
/// Omitted arguments leave Fact null, Card -1 and Points 0.
/// </summary>
public sealed record InvestigationPrivateResult(long Sequence,string Kind,InvestigationFact? Fact=null,int Card=-1,int Points=0);
