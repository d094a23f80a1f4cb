namespace Alsatix.Presentation;

/// <summary>The error code a queue join fails with when the player lacks the table's entry funds.</summary>
public static class GameCurrencies
{
    public const string InsufficientResourceMessage = "insufficient_funds";
}
