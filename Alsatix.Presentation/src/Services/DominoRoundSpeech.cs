using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Builds the spoken/on-screen summary shown when a Domino round ends: who won and also each player's
/// round score and running total.
/// </summary>
public static class DominoRoundSpeech
{
    public static string Result(DominoView view)
    {
        // Speak the round only once it has resolved and its result is known.
        bool roundResolved = view.Status == DominoStatus.RoundCompleted || view.Status == DominoStatus.Completed;
        if (!roundResolved) return L.DominoSpeech_CurrentRound;
        var last = view.LastRoundResult;
        if (last is null) return L.DominoSpeech_CurrentRound;

        string headline;
        if (last.WinnerId is { } id)
            headline = view.TeamPlay
                ? L.DominoSpeech_TeamWon(string.Join(L.Domino_AndSeparator, view.Players.Where(p => p.SeatIndex % 2 == view.Players.First(x => x.ParticipantId == id).SeatIndex % 2)
                    .Select(p => PlayerName(p.ParticipantId))))
                : L.DominoSpeech_PlayerWon(PlayerName(id));
        else if (last.IsTie)
            headline = L.DominoSpeech_Tie;
        else
            headline = L.DominoSpeech_Settled;

        // Each player's round score and running total; in team play (outside the thirty-one rules)
        // one line per team.
        IEnumerable<DominoRoundStanding> standings = last.Standings;
        if (view.TeamPlay && !DominoRules.RoundThirtyOne(view.RulesVersion))
            standings = standings.GroupBy(s => view.Players.First(p => p.ParticipantId == s.ParticipantId).SeatIndex % 2).Select(g => g.First());

        string bulletList = string.Join(
            L.Common_ListSeparator,
            standings.Select(s =>
            {
                string name = view.TeamPlay && !DominoRules.RoundThirtyOne(view.RulesVersion)
                    ? L.DominoSpeech_TeamName(PlayerName(s.ParticipantId))
                    : PlayerName(s.ParticipantId);
                return s.AddedScore > 0 ? L.DominoSpeech_StandingAdded(name, s.AddedScore, s.TotalScore)
                    : s.AddedScore < 0 ? L.DominoSpeech_StandingDeducted(name, -s.AddedScore, s.TotalScore)
                    : L.DominoSpeech_StandingUnchanged(name, s.TotalScore);
            }));
        return headline + bulletList;

        string PlayerName(Guid id)
        {
            DominoPlayerView? player = view.Players.FirstOrDefault(p => p.ParticipantId == id);
            if (player is null) return L.DominoSpeech_Player;
            return string.IsNullOrWhiteSpace(player.DisplayName) ? L.Domino_PlayerNumber(player.SeatIndex + 1) : player.DisplayName;
        }
    }
}
