/*
 * The bot plays one step at a time. It answers a pending colour choice first, then a pending token
 * move, and otherwise rolls.
 */
using System;
using System.Linq;

namespace Alsatix.RaceGames;

public static class RaceBot
{
    public static int ChooseToken(RaceGame game)
    {
        if (!(game is LudoGame ludo) || !game.AwaitingMove || game.LegalTokens.Count == 0)
            throw new InvalidOperationException("No legal token is awaiting a choice.");
        // The token with the highest destination wins, and ties go to the lower number: if tokens
        // 1 and 3 both reach 20, token 1 is chosen.
        return game.LegalTokens.OrderByDescending(ludo.DestinationFor).ThenBy(number => number).First();
    }

    public static int ChooseColour(LudoGame ludo)
    {
        var choices = ludo.AvailableColours;
        if (choices.Count == 0 || ludo.ColourChooser is not { } chooser)
            throw new InvalidOperationException("No colour choice is pending.");
        var own = LudoBoard.ColourIndex(chooser, ludo.PlayerCount);
        // If the chooser's own colour is not offered, the first offered colour is used.
        return choices.Contains(own) ? own : choices[0];
    }

    public static RaceAction Step(RaceGame game)
    {
        if (game is LudoGame ludo && ludo.AwaitingColourChoice)
            return ludo.ChooseColour(ChooseColour(ludo));
        if (game.AwaitingMove)
            return game is LudoGame sixWay
                ? sixWay.MoveAndMoveOnlyChoices(ChooseToken(game))
                : game.Move(ChooseToken(game));
        return game is LudoGame race ? race.RollAndMoveOnlyChoice() : game.Roll();
    }
}
