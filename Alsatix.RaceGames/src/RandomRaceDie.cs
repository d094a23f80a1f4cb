/*
 * Rolls 1 to 6, because Next excludes its upper bound 7.
 */
using System;

namespace Alsatix.RaceGames;

public sealed class RandomRaceDie : IRaceDie
{
    public int Roll() => Random.Shared.Next(1, 7);
}
