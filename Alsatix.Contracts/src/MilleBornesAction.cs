/*
 * Pairs an action kind with an optional play, which defaults to null.
 */
namespace Alsatix.Contracts;

public sealed record MilleBornesAction(MilleBornesActionKind Kind, MilleBornesPlay? Play = null);
