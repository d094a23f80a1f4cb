/*
 * Builds the shared TableMatchBinding from each game's snapshot, so table-level logic can work on
 * one shape. Every From overload copies the match id, rules version, status and viewer id from the
 * snapshot's View, takes Version from the snapshot itself, and projects each player into a
 * TableParticipantView. The optional binding parameters are never passed, so spectators, host,
 * visibility and private-table fields keep their defaults. With HostId left null,
 * CanManageSpectators is false for every binding built here. The overloads differ only in where
 * the per-player fields come from.
 */
namespace Alsatix.Contracts;

/// <summary>Conversions from game snapshots to the common table binding.</summary>
public static class TableMatchBindings
{
    /// <summary>
    /// The player projection is materialized with ToArray, so the binding holds a fixed list rather
    /// than a query that runs against the snapshot each time Players is enumerated. The sixth
    /// argument is false, so no Backgammon participant counts as eliminated and
    /// IsEliminatedObserver stays false.
    /// </summary>
    public static TableMatchBinding From(BackgammonSnapshot value)
    {
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.SeatIndex,
                p.IsBot,
                p.Ready,
                p.Withdrawn,
                false,
                p.DisplayName)).ToArray());
    }

    /// <summary>
    /// Uses the same mapping as the Backgammon overload, plus the player's CountryCode and Champion
    /// values, which only this overload passes through.
    /// </summary>
    public static TableMatchBinding From(MilleBornesSnapshot value)
    {
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.SeatIndex,
                p.IsBot,
                p.Ready,
                p.Withdrawn,
                false,
                p.DisplayName,
                p.CountryCode,
                p.Champion)).ToArray());
    }

    /// <summary>
    /// Forwards each player's Eliminated flag, so an eliminated, non-withdrawn human viewer yields
    /// IsEliminatedObserver true. CanCommunicate still depends only on status and on the viewer
    /// being a non-bot, non-withdrawn entry in Players.
    /// </summary>
    public static TableMatchBinding From(NinetyNineSnapshot value)
    {
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.SeatIndex,
                p.IsBot,
                p.Ready,
                p.Withdrawn,
                p.Eliminated,
                p.DisplayName)).ToArray());
    }

    /// <summary>
    /// Has the same shape as the Backgammon overload: withdrawal comes from Withdrawn and the
    /// eliminated argument is false.
    /// </summary>
    public static TableMatchBinding From(ScopaSnapshot value)
    {
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.SeatIndex,
                p.IsBot,
                p.Ready,
                p.Withdrawn,
                false,
                p.DisplayName)).ToArray());
    }

    public static TableMatchBinding From(EstimationSnapshot value)
    {
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.SeatIndex,
                p.IsBot,
                p.Ready,
                p.Withdrawn,
                false,
                p.DisplayName)).ToArray());
    }

    public static TableMatchBinding From(FarkleSnapshot value)
    {
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.SeatIndex,
                p.IsBot,
                p.Ready,
                p.Withdrawn,
                false,
                p.DisplayName)).ToArray());
    }

    public static TableMatchBinding From(SplendorSnapshot value)
    {
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.SeatIndex,
                p.IsBot,
                p.Ready,
                p.Withdrawn,
                false,
                p.DisplayName)).ToArray());
    }

    public static TableMatchBinding From(JackarooSnapshot value)
    {
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.SeatIndex,
                p.IsBot,
                p.Ready,
                p.Withdrawn,
                false,
                p.DisplayName)).ToArray());
    }

    /// <summary>
    /// Domino players expose withdrawal as HasWithdrawn rather than Withdrawn. Like NinetyNine,
    /// this overload forwards Eliminated.
    /// </summary>
    public static TableMatchBinding From(DominoSnapshot value)
    {
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.SeatIndex,
                p.IsBot,
                p.Ready,
                p.HasWithdrawn,
                p.Eliminated,
                p.DisplayName)).ToArray());
    }

    /// <summary>
    /// Chess players carry a Side instead of a seat index, and both withdrawal and elimination are
    /// passed as false.
    /// </summary>
    public static TableMatchBinding From(ChessSnapshot value)
    {
        // The seat is derived from Side by exact, case-sensitive string comparison. "White" gives
        // seat 0, and any other value, including a differently cased one or null, gives seat 1.
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.Side == "White" ? 0 : 1,
                p.IsBot,
                p.Ready,
                false,
                false,
                p.DisplayName)).ToArray());
    }

    /// <summary>
    /// Uses the same mapping as the Backgammon overload. Status is the View's raw string, so
    /// CanCommunicate is true only when the game reports one of the four status strings the binding
    /// recognizes.
    /// </summary>
    public static TableMatchBinding From(RaceSnapshot value)
    {
        return new TableMatchBinding(
            value.View.MatchId,
            value.View.RulesVersion,
            value.Version,
            value.View.ViewerId,
            value.View.Status,
            value.View.Players.Select(p => new TableParticipantView(
                p.ParticipantId,
                p.SeatIndex,
                p.IsBot,
                p.Ready,
                p.Withdrawn,
                false,
                p.DisplayName)).ToArray());
    }
}
