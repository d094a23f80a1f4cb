namespace Alsatix.Contracts;

/// <summary>The suit names a card view carries (JackarooCardView.Suit).</summary>
public static class Card
{
    public const string Hearts = "Hearts";
    public const string Diamonds = "Diamonds";
    public const string Clubs = "Clubs";
    public const string Spades = "Spades";
}
