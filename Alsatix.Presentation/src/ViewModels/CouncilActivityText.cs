/*
 * Turns club activity snapshots for bomb-passing, crocodile and dice games into localized public
 * sentences for the shared board. Each game class pairs a Status line for the current phase with a
 * Changes method. Changes compares the previous and current snapshot of the same room and viewer.
 * It returns the sentences for whatever happened between the two polls. A changed game Id marks a
 * new round. Step counters on the last pass, move or roll keep one event from being announced
 * twice on an unchanged poll. Changes reuses the Name, Move and Status helpers so announcements
 * match the standing text.
 */
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>Public text for bomb-passing rounds attached to clubs.</summary>
public static class CouncilBombText
{
    /// <summary>Names a registered player on the shared board.</summary>
    public static string Name(CouncilBomb game, Guid id) =>
        game.Players.FirstOrDefault(player => player.PlayerId == id)?.Name ??
        L.LoungeBomb_Member;

    /// <summary>Public round status.</summary>
    public static string Status(CouncilBomb game, Guid viewer, bool compact = false)
    {
        // A null game makes the switch see a null phase and fall to the start prompt. The Live
        // arms run in order: the viewer as holder first, then the holder's name unless compact,
        // then a one-based seat number (seat 0 reads as 1).
        return game?.Phase switch
        {
            BombTable.Registration => L.LoungeBomb_Registration(game.Registered.Length),
            BombTable.Live when game.Holder == viewer => L.LoungeBomb_Holding,
            BombTable.Live when !compact =>
                L.LoungeBomb_Holder(Name(game, game.Holder!.Value)),
            BombTable.Live =>
                L.LoungeBomb_Seat(game.Players.First(player => player.PlayerId == game.Holder).Seat + 1),
            BombTable.Finished => game.Outcome switch
            {
                BombStatus.Exploded => L.LoungeBomb_Exploded(Name(game, game.Loser!.Value)),
                BombStatus.Draw => L.LoungeBomb_TooFew,
                BombStatus.TimedOut => L.LoungeBomb_Expired,
                _ => L.LoungeBomb_Cancelled
            },
            _ => L.LoungeBomb_StartPrompt
        };
    }

    /// <summary>Announces a new round, passes, departures, and the next holder.</summary>
    public static string[] Changes(CouncilSnapshot previous, CouncilSnapshot current)
    {
        // Yields nothing without a prior snapshot or when the room or viewer changed, so switching
        // rooms does not replay another room's state as fresh events.
        if (previous is null || previous.Room.Id != current.Room.Id ||
            previous.ViewerId != current.ViewerId || previous.Activities is null) return [];
        CouncilBomb? after = current.Activities?.Bomb;
        if (after is null) return [];
        CouncilBomb? before = previous.Activities.Bomb;
        // A missing or different earlier game means a new round. Only a round still in
        // registration is announced as opened, since there is no earlier pass or step to compare
        // against.
        if (before is null || before.Id != after.Id)
            return after.Phase == BombTable.Registration
                ? [L.LoungeBomb_Opened] : [];

        var changes = new List<string>();
        CouncilBombPass? pass = after.LastPass;
        // A pass whose Step matches the earlier last pass was already announced. With no earlier
        // pass the comparison is against null, so any pass counts as new. A departure pass reports
        // the holder leaving instead of naming both players.
        if (pass is not null && pass.Step != before.LastPass?.Step)
            changes.Add(pass.Departure
                ? L.LoungeBomb_HolderLeft
                : L.LoungeBomb_Pass(Name(after, pass.From), Name(after, pass.To)));
        // Only players active before and inactive now get a departure line. Players absent from
        // the earlier list are skipped.
        foreach (CouncilBombPlayer player in after.Players)
            if (!player.Active && before.Players.Any(item => item.PlayerId == player.PlayerId && item.Active))
                changes.Add(L.LoungeBomb_Left(player.Name));
        // Status comes last whenever the round step moved, so the list reads pass, departures,
        // then the resulting holder or outcome.
        if (after.Step != before.Step)
            changes.Add(Status(after, current.ViewerId));
        return changes.ToArray();
    }
}

/// <summary>Public text for crocodile rounds attached to clubs.</summary>
public static class CouncilCrocodileText
{
    /// <summary>Names a registered player on the shared board.</summary>
    public static string Name(CouncilCrocodile game, Guid id) =>
        game.Players.FirstOrDefault(player => player.PlayerId == id)?.Name ??
        L.LoungeCrocodile_Member;

    /// <summary>Public round status without disclosing which tooth is armed.</summary>
    public static string Status(CouncilCrocodile game, Guid viewer, bool compact = false)
    {
        // Same phase order as the bomb status, but the compact turn number is the player's
        // position in the Players array plus one. For example, index 2 reads as 3.
        return game?.Phase switch
        {
            CrocodileRoom.Registration => L.LoungeCrocodile_Registration(game.Registered.Length),
            CrocodileRoom.Live when game.Current == viewer => L.LoungeCrocodile_YourTurn,
            CrocodileRoom.Live when !compact =>
                L.LoungeCrocodile_Turn(Name(game, game.Current!.Value)),
            CrocodileRoom.Live =>
                L.LoungeCrocodile_PlayerTurn(Array.FindIndex(game.Players,
                    player => player.PlayerId == game.Current) + 1),
            CrocodileRoom.Finished => game.Outcome switch
            {
                CrocodileStatus.Bitten => L.LoungeCrocodile_Bite(Name(game, game.Loser!.Value)),
                CrocodileStatus.TimedOut => L.LoungeCrocodile_TimeLimit,
                CrocodileStatus.Draw => L.LoungeCrocodile_Expired,
                _ => L.LoungeCrocodile_Cancelled
            },
            _ => L.LoungeCrocodile_StartPrompt
        };
    }

    /// <summary>Names one visible tooth and its current public state.</summary>
    public static string Tooth(CouncilCrocodile game, int index)
    {
        // Teeth are shown one-based. A bite on this exact tooth in the last move shows a closed
        // mouth, taking precedence over the pressed set. Otherwise the tooth is safe if pressed
        // and unpressed if not.
        string prefix = L.LoungeCrocodile_Tooth(index + 1);
        CouncilCrocodileMove? last = game.LastMove;
        if (last?.Result == CrocodileActivity.Bite && last.Tooth == index)
            return prefix + L.LoungeCrocodile_ClosedMouth;
        return prefix + (game.Pressed.Contains(index)
            ? L.LoungeCrocodile_Safe : L.LoungeCrocodile_Unpressed);
    }

    /// <summary>Formats one committed room move without exposing prior hidden choices.</summary>
    public static string Move(CouncilCrocodile game, CouncilCrocodileMove move)
    {
        // Tooth is nullable, so adding one stays null and formats to an empty string. Any result
        // other than safe or bite names only the player as skipped.
        return move.Result switch
        {
            CrocodileActivity.Safe => L.LoungeCrocodile_SafeMove(
                Name(game, move.PlayerId), (move.Tooth + 1)?.ToString(UiText.Culture) ?? ""),
            CrocodileActivity.Bite => L.LoungeCrocodile_BiteMove(
                Name(game, move.PlayerId), (move.Tooth + 1)?.ToString(UiText.Culture) ?? ""),
            _ => L.LoungeCrocodile_Skipped(Name(game, move.PlayerId))
        };
    }

    /// <summary>Announces a new round, committed moves, departures, and status changes.</summary>
    public static string[] Changes(CouncilSnapshot previous, CouncilSnapshot current)
    {
        // Same guards as the bomb changes: no prior snapshot, another room or viewer, or no
        // earlier activities yields nothing.
        if (previous is null || previous.Room.Id != current.Room.Id ||
            previous.ViewerId != current.ViewerId || previous.Activities is null) return [];
        CouncilCrocodile? after = current.Activities?.Crocodile;
        if (after is null) return [];
        CouncilCrocodile? before = previous.Activities.Crocodile;
        if (before is null || before.Id != after.Id)
            return after.Phase == CrocodileRoom.Registration
                ? [L.LoungeCrocodile_Opened] : [];

        var changes = new List<string>();
        CouncilCrocodileMove? move = after.LastMove;
        // A move counts as new only when its Step differs from the earlier last move. Move formats
        // it the same way as the move history.
        if (move is not null && move.Step != before.LastMove?.Step)
            changes.Add(Move(after, move));
        foreach (CouncilCrocodilePlayer player in after.Players)
            if (!player.Active && before.Players.Any(item => item.PlayerId == player.PlayerId && item.Active))
                changes.Add(L.LoungeCrocodile_Left(player.Name));
        // A step change appends the status after the move and departure lines.
        if (after.Step != before.Step)
            changes.Add(Status(after, current.ViewerId));
        return changes.ToArray();
    }
}

/// <summary>Public text for dice tables attached to clubs.</summary>
public static class CouncilDiceText
{
    /// <summary>Localized label for one dice variant.</summary>
    public static string Variant(string variant) => variant switch
    {
        DiceVariants.Classic => L.LoungeDice_Classic,
        DiceVariants.Triple => L.LoungeDice_Triple,
        DiceVariants.Bomb => L.LoungeDice_Bomb,
        _ => L.LoungeDice_Title
    };

    /// <summary>Current public phase, omitting transient thrower detail.</summary>
    public static string Status(CouncilDice game) => game?.Phase switch
    {
        DiceTable.Live => L.LoungeDice_Choose,
        _ => L.LoungeDice_StartPrompt
    };

    /// <summary>Names a successful public throw.</summary>
    public static string Roll(CouncilDice game, CouncilDiceRoll roll) =>
        L.LoungeDice_Roll(roll.PlayerName, Variant(roll.Variant),
            string.Join(L.Common_ListSeparator, roll.Values.Select(GameNumberSpeech.Dice)))
        + (roll.Free ? L.LoungeDice_FreeSuffix
            : L.LoungeDice_CostSuffix(GrowthAmountText.Amount(GrowthCatalog.Diamonds, roll.Cost)));

    /// <summary>Detects new dice lobbies and committed throws, ignoring unchanged polls.</summary>
    public static string[] Changes(CouncilSnapshot previous, CouncilSnapshot current)
    {
        // Guards match the other games, so a room or viewer switch stays silent.
        if (previous is null || previous.Room.Id != current.Room.Id ||
            previous.ViewerId != current.ViewerId || previous.Activities is null) return [];
        CouncilDice? after = current.Activities?.Dice;
        if (after is null) return [];
        CouncilDice? before = previous.Activities.Dice;
        // Unlike the other games, a new dice table is announced only when it is already live.
        if (before is null || before.Id != after.Id)
            return after.Phase == DiceTable.Live
                ? [L.LoungeDice_Opened] : [];

        // Only the latest roll is compared, so a poll yields at most one sentence, and only when
        // its Step differs from the earlier last roll.
        CouncilDiceRoll? roll = after.LastRoll;
        return roll is not null && roll.Step != before.LastRoll?.Step
            ? [Roll(after, roll)] : [];
    }
}
