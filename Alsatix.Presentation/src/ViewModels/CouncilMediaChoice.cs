namespace Alsatix.Presentation.ViewModels;
/// A selectable media control choice with its stable server/API code.
public sealed record CouncilMediaChoice(string Code, string Label);
