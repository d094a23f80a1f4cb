/*
 * Immutable value record naming a seat and the card shown there.
 */
namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// TrickWinner is nullable, so a card may carry no winner.
/// </summary>
public sealed record EstimationCardShown(int Seat, int CardId, int? TrickWinner);
