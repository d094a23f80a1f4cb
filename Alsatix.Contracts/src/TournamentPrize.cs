namespace Alsatix.Contracts;

/// <summary>
/// The prize awarded for finishing a tournament in a given place.
/// </summary>
/// <remarks>
/// Every field but the place is optional.
/// </remarks>
public sealed record TournamentPrize(
    int Place,
    long Gold = 0,
    long Diamonds = 0,
    string? ItemId = null,
    int Quantity = 0,
    string? Title = null,
    int TitleDays = 0,
    string? ItemName = null);
