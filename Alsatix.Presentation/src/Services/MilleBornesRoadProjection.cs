/*
 * Folds Mille Bornes players into one road per team in team play, with each road keyed by its
 * team's lowest seat, and maps seat numbers onto those roads. Presentation uses Seat to rewrite a
 * scene's actor and target seats so they match the roads that Players returns.
 */
namespace Alsatix.Presentation.Services;

using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

public static class MilleBornesRoadProjection
{
    public static IReadOnlyList<MilleBornesPlayerView> Players(MilleBornesView view)
    {
        return view.TeamPlay
            ? [
                .. view.Players
                    .GroupBy(player => player.Team)
                    .Select(group =>
                    {
                        var players = group.OrderBy(player => player.SeatIndex).ToArray();
                        // The lowest-seated member carries the road. Names are joined with the
                        // localized conjunction, and unnamed seats get 1-based player labels, so
                        // unnamed seats 1 and 3 become Player 2 and Player 4. The road counts as
                        // withdrawn only when every member is.
                        return players[0] with
                        {
                            DisplayName = string.Join(
                                L.MilleRoad_And,
                                players.Select(player => player.DisplayName ?? L.MilleRoad_Player(player.SeatIndex + 1))),
                            Withdrawn = players.All(player => player.Withdrawn)
                        };
                    })
                    .OrderBy(player => player.SeatIndex)
            ]
            : [.. view.Players.OrderBy(player => player.SeatIndex)];
    }

    public static int Seat(MilleBornesView view, int seat)
    {
        if (!view.TeamPlay)
            return seat;
        var player = view.Players.FirstOrDefault(member => member.SeatIndex == seat);
        // A seat with no player maps to -1.
        return player is null
            ? -1
            : view.Players.Where(member => member.Team == player.Team).Min(member => member.SeatIndex);
    }

    public static MilleBornesPresentation Presentation(
        MilleBornesView view,
        MilleBornesPresentation scene) => scene with
    {
        ActorSeat = Seat(view, scene.ActorSeat),
        TargetSeat = scene.TargetSeat is { } seat ? Seat(view, seat) : null
    };
}
