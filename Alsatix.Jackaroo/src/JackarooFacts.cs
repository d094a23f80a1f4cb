/*
 * Holds a full serialisable game snapshot used to restore trial games, and the outcome record
 * returned for one attempted play.
 */
using System.Text.Json;
using Alsatix.Contracts;

namespace Alsatix.Jackaroo;

public sealed record JackarooSavedState(string RulesVersion, int CurrentPlayer, int Dealer, int DealNumber, int[] Positions, bool[] EnteredHome, int[][] Hands, int[] Deck, int DeckCursor, string RandomSecret, long RandomCounter, int? WinnerTeam = null, int ActionCount = 0);
public sealed record JackarooResult(bool Accepted, int Player, JackarooPlay? Play = null, int Captured = 0, bool Bonus = false, int? WinnerTeam = null);
