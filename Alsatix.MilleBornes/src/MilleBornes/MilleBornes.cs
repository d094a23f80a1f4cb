/*
 * Chooses the viewer's next action: a draw or reaction reply when the phase demands it, else the
 * highest-scoring legal play, else a discard of the lowest-scoring hand card. Value and
 * DiscardValue score cards against the viewer's own player entry, with ties going to the lower
 * card id.
 */
using Alsatix.Contracts;
using static Alsatix.Contracts.MilleBornesCardKind;

namespace Alsatix.MilleBornes;
public static class MilleBornesBot
{
    public static MilleBornesAction Choose(MilleBornesView view)
    {
        if (view.Phase == "Draw") return new MilleBornesAction(MilleBornesActionKind.Draw);
        if (view.Phase == "Reaction")
        {
            // The first legal play becomes the counter, and with none the bot passes.
            var reaction = view.LegalPlays.FirstOrDefault();
            return reaction is null
                ? new MilleBornesAction(MilleBornesActionKind.PassReaction)
                : new MilleBornesAction(MilleBornesActionKind.CoupFourre, reaction);
        }

        var self = view.Players.Single(p => p.ParticipantId == view.ViewerId);
        var play = view.LegalPlays
            .OrderByDescending(play => Value(play, view, self))
            .ThenBy(p => p.CardId)
            .FirstOrDefault();
        if (play is not null) return new MilleBornesAction(MilleBornesActionKind.Play, play);

        var discard = view.Hand
            .OrderBy(c => DiscardValue(c, self, view))
            .ThenBy(c => c.Id)
            .First();
        return new MilleBornesAction(MilleBornesActionKind.Discard, new MilleBornesPlay(discard.Id));
    }

    static int Value(MilleBornesPlay play, MilleBornesView view, MilleBornesPlayerView self)
    {
        var card = view.Hand.Single(c => c.Id == play.CardId);

        if (card.Distance > 0)
        {
            // Reaching exactly 1000 outranks every other play; at 925, a 75 card scores 10000
            // while a 100 scores 500.
            if (self.Distance + card.Distance == 1000) return 10000;
            return 400 + card.Distance;
        }

        if (card.Kind == RightOfWay) return 850;
        // A safety that clears the current hazard scores 900, above a remedy's 800.
        if (MilleBornesGame.IsSafety(card.Kind)) return self.Hazard is { } hazard && MilleBornesGame.SafetyFor(hazard) == card.Kind ? 900 : 250;
        // A target at 600 miles gives 200 + 200 = 400, so leaders are attacked first.
        if (play.TargetPlayer is int t) return 200 + view.Players.Single(p => p.SeatIndex == t).Distance / 3;
        return 800;
    }

    static int DiscardValue(MilleBornesCardView card, MilleBornesPlayerView self, MilleBornesView view)
    {
        // Overshooting 1000 or exceeding two 200s makes a card unplayable, so it is discarded
        // first.
        if (card.Distance > 1000 - self.Distance || (card.Distance == 200 && self.TwoHundreds >= 2)) return -100;
        if (MilleBornesGame.IsSafety(card.Kind)) return 1000;

        var copies = view.Hand.Count(c => c.Kind == card.Kind);
        if (card.Kind == Roll && (self.Safeties ?? []).Contains(RightOfWay)) return -90;
        // Each held copy costs 20, so a card with two copies scores 60 and goes before a single at
        // 80.
        if (card.Distance <= 0) return 100 - copies * 20;
        return 200 + card.Distance;
    }
}
public sealed record MilleBornesBoard(int Distance = 0, bool Started = false, MilleBornesCardKind? Hazard = null,
    bool SpeedLimited = false, int TwoHundreds = 0, MilleBornesCardKind[] Safeties = null, int CoupFourres = 0, bool CounterFlow = false);

public sealed record MilleBornesPendingAttack(int Attacker, int TargetPlayer, int CardId, int[] Passed);
