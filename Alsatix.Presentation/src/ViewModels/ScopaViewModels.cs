using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.Scopa;

namespace Alsatix.Presentation.ViewModels;

/// <summary>One card laid during the round so far — the card itself, what it captured, and whether it swept.</summary>
public sealed record ScopaMoveShown(int CardId, IReadOnlyList<int> Captured, bool Sweep);

/// <summary>One row of the hand-scoring table: a labelled line of per-player values.</summary>
public sealed record ScopaRoundRow(string Item, IReadOnlyList<int> Values, int? Highlighted);
