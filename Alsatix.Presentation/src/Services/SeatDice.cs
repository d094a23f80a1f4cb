/*
 * Holds a seat's dice values and used flags; all-zero values mean waiting.
 */
namespace Alsatix.Presentation.Services;

public sealed record SeatDice(int[] Values, bool[] Used, int Seed = 0)
{
    public static SeatDice None { get; } = new([], [], 0);

    public bool Waiting =>
        Values.Length != 0 && Values.All(value => value == 0);
}
