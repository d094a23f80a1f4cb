/*
 * Immutable records that carry seat, standing and play-choice data for display. Being records,
 * they compare by value.
 */
using System;
using Alsatix.Contracts;

namespace Alsatix.Presentation.ViewModels;

public sealed record DominoSeatPresentation(
    Guid Id,
    string Name,
    string Detail,
    string State,
    bool Active,
    bool Eliminated);

public sealed record DominoStandingPresentation(
    string Name,
    string Added,
    string Total,
    bool PreviouslyEliminated);

/// <summary>
/// A playable option: the DominoEnd to play on, its label, and its point count.
/// </summary>
public sealed record DominoPlayChoice(DominoEnd End, string Label, int Points);
