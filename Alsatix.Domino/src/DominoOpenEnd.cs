/*
 * Describes one open end of the domino line, with its value, points and flags.
 */
using System.Security.Cryptography;
using Alsatix.Contracts;

namespace Alsatix.Domino;

public sealed record DominoOpenEnd(DominoEnd End, int Value, int Points, bool IsDouble = false, bool Started = true);
