/*
 * Reports whether a player's action was accepted, with an optional error, card kind and distance.
 */
using Alsatix.Contracts;

namespace Alsatix.MilleBornes;

public sealed record MilleBornesResult(bool Accepted,int Player,
MilleBornesAction Action,string? Error=null,
MilleBornesCardKind? CardKind=null,int Distance=0);
