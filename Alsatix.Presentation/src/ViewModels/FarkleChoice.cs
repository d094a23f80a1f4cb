namespace Alsatix.Presentation.ViewModels;

using Alsatix.Contracts;

/// <summary>
/// A Farkle move as offered to the player, with <see cref="Text"/> as its display text.
/// </summary>
public sealed record FarkleChoice(FarkleMove Move, string Text);
