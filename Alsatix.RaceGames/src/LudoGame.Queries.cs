namespace Alsatix.RaceGames;

public sealed partial class LudoGame
{
    /// <summary>A seat has rolled the starting six and must now pick its colour.</summary>
    public bool AwaitingColourChoice => ChoosingColours && _colourChooser is not null;

    bool CanMove(int token) => DestinationFor(token) is not null;
}
