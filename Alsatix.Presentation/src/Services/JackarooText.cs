/*
 * Turns Jackaroo game state into localized sentences for display and narration: seat colours,
 * piece and card names, board positions, nearby pieces, card functions and descriptions of plays.
 * Seat and card details are derived from numeric ids: a token id encodes its seat and piece
 * number, and a card id encodes its suit and rank. To describe a play or a run of actions, the
 * code replays them with JackarooBoard.Apply on a token list, so each sentence reflects the board
 * as that play left it. Narrate compares two successive views and speaks only the actions that
 * arrived between them.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

using L = Alsatix.Localization.L;
using Cards = Alsatix.Contracts.Card;

namespace Alsatix.Presentation.Services;

public static class JackarooText
{
    /// <summary>
    /// Order matters: card ids 0–12 map to the first suit, 13–25 to the second, and so on, via id /
    /// Reach.
    /// </summary>
    private static readonly string[] Suits = { Cards.Hearts, Cards.Diamonds, Cards.Clubs, Cards.Spades };
    /// <summary>
    /// Serves both as the number of ranks per suit in card ids and as the largest distance, in
    /// cells, that Nearby reports.
    /// </summary>
    public const int Reach = 13;

    /// <summary>
    /// In a two-player game seats 0 and 1 become colour indexes 0 and 2, so the players get
    /// opposite colours (red and yellow). Otherwise the seat is the index, and any index from 3
    /// upward falls through to blue.
    /// </summary>
    private static int ColourIndex(int seat, int count) { if (count != 2) return seat; return seat * 2; }

    public static string Colour(int seat, int count) => ColourIndex(seat, count) switch
    {
        0 => L.Jackaroo_Colour_Red,
        1 => L.Jackaroo_Colour_Green,
        2 => L.Jackaroo_Colour_Yellow,
        _ => L.Jackaroo_Colour_Blue,
    };

    public static string ColourName(int seat, int count) => ColourIndex(seat, count) switch
    {
        0 => L.Jackaroo_ColourName_Red,
        1 => L.Jackaroo_ColourName_Green,
        2 => L.Jackaroo_ColourName_Yellow,
        _ => L.Jackaroo_ColourName_Blue,
    };

    /// <summary>
    /// Each seat owns four consecutive token ids. For example, token 6 in a four-player game is
    /// seat 1 (green), piece 3.
    /// </summary>
    public static string Piece(int token, int count) => L.Jackaroo_Piece(Colour(token / 4, count), token % 4 + 1);

    public static string Card(JackarooCardView card)
    {
        // Ranks other than 1, 11, 12 and 13 are written as invariant-culture digits, so the number
        // does not change with the UI culture.
        string r = card.Rank switch { 1 => L.Jackaroo_Rank_Ace, 11 => L.Jackaroo_Rank_Jack, 12 => L.Jackaroo_Rank_Queen, 13 => L.Jackaroo_Rank_King, _ => card.Rank.ToString(System.Globalization.CultureInfo.InvariantCulture) };
        // An unrecognised suit is passed through as its raw string.
        string s = card.Suit switch { Cards.Hearts => L.Jackaroo_Suit_Hearts, Cards.Diamonds => L.Jackaroo_Suit_Diamonds, Cards.Clubs => L.Jackaroo_Suit_Clubs, Cards.Spades => L.Jackaroo_Suit_Spades, _ => card.Suit };
        return L.Jackaroo_Card(r, s);
    }

    /// <summary>
    /// Ids outside 0–51 yield the empty text. For example, id 27 gives rank 27 % 13 + 1 = 2 and
    /// suit Suits[27 / 13], which is clubs.
    /// </summary>
    public static string Card(int id) => id is < 0 or >= 52 ? UiText.Empty : Card(new JackarooCardView(id, id % Reach + 1, Suits[id / Reach]));

    /// <summary>
    /// Unknown rule strings fall back to the plain game name.
    /// </summary>
    public static string Mode(string rules) => rules switch
    {
        OnlineJackarooRules.BasicVersion => L.Jackaroo_Mode_Basic,
        OnlineJackarooRules.BasicQuickVersion => L.Jackaroo_Mode_BasicQuick,
        OnlineJackarooRules.ComplexVersion => L.Jackaroo_Mode_Complex,
        OnlineJackarooRules.ComplexQuickVersion => L.Jackaroo_Mode_ComplexQuick,
        OnlineJackarooRules.DuelVersion => L.Jackaroo_Mode_Duel,
        _ => L.Games_Jackaroo,
    };

    /// <summary>
    /// A negative progress means the nest, 0 means the start cell, and values below track are board
    /// cells. Anything from track upward is a home slot. For example, with track 64, progress 65
    /// reads as home slot 2.
    /// </summary>
    public static string Place(int token, int progress, int track, bool noteProtection = false) =>
        progress is < 0 ? L.Jackaroo_Place_Nest
        : progress == 0 ? noteProtection ? L.Jackaroo_Place_StartProtected : L.Jackaroo_Place_Start
        : progress < track ? L.Jackaroo_Place_Track(JackarooBoard.Cell(token, progress, track) + 1)
        : L.Jackaroo_Place_Home(progress - track + 1);

    public static string PieceAt(JackarooView view, JackarooTokenView piece) => L.Jackaroo_Piece_At(Piece(piece.Id, view.PlayerCount), Place(piece.Id, piece.Progress, view.TrackLength, noteProtection: true));

    public static string PieceInformation(JackarooView view, JackarooTokenView piece, int viewerSeat)
    {
        IReadOnlyList<string> near = Nearby(view, piece, viewerSeat);
        // Nearby lines are appended after the position only when there are any, so no trailing
        // separator appears.
        return near.Count == 0 ? PieceAt(view, piece) : PieceAt(view, piece) + UiText.ListSeparator + string.Join(UiText.ListSeparator, near);
    }

    public static string Surroundings(JackarooView view, JackarooTokenView piece, int viewerSeat)
    {
        int track = view.TrackLength;
        // Home pieces have no surroundings worth listing, and nest pieces only care whether their
        // start cell is occupied.
        if (piece.Progress >= track) return L.Jackaroo_Near_InHome;
        if (piece.Progress < 0)
        {
            int start = JackarooBoard.Cell(piece.Id, 0, track);
            // The blocker is any other on-track token whose board cell equals this piece's start
            // cell. The sentence then distinguishes another player's piece from the player's own.
            var blocker = view.Tokens.FirstOrDefault(o => o.Id != piece.Id && OnTrack(o, track) && JackarooBoard.Cell(o.Id, o.Progress, track) == start);
            return blocker is null ? L.Jackaroo_Near_StartFree
                : blocker.Player != piece.Player ? L.Jackaroo_Near_StartOther(Describe(view, blocker, viewerSeat))
                : L.Jackaroo_Near_StartOwn(Piece(blocker.Id, view.PlayerCount));
        }
        IReadOnlyList<string> half = Nearby(view, piece, viewerSeat);
        // The distance to home is track minus progress. For example, track 64 and progress 60 give
        // 4, followed by the nearby list or a "none" sentence.
        return L.Jackaroo_Near_ToHome(track - piece.Progress) + UiText.ListSeparator + (half.Count == 0 ? L.Jackaroo_Near_None : string.Join(UiText.ListSeparator, half));
    }

    private static bool OnTrack(JackarooTokenView token, int track) => token.Progress >= 0 && token.Progress < track;

    private static IReadOnlyList<string> Nearby(JackarooView view, JackarooTokenView piece, int viewerSeat)
    {
        int track = view.TrackLength;
        // Pieces in the nest or home have no neighbours, so an empty list is returned.
        if (!OnTrack(piece, track)) return Array.Empty<string>();
        int cell = JackarooBoard.Cell(piece.Id, piece.Progress, track);
        (JackarooTokenView Token, int Gap)[] space = view.Tokens.Where(o => o.Id != piece.Id && OnTrack(o, track)).Select(o => (Token: o, Gap: ((JackarooBoard.Cell(o.Id, o.Progress, track) - cell) % track + track) % track)).ToArray();
        var lines = new List<string>();
        // Pieces ahead are listed only within 1..Reach cells and only if that many steps would not
        // carry this piece past the end of its own track, where it turns into home. The list is
        // sorted by distance, then by id.
        lines.AddRange(space.Where(o => o.Gap is >= 1 and <= Reach && piece.Progress + o.Gap < track).OrderBy(o => o.Gap).ThenBy(o => o.Token.Id).Select(o => L.Jackaroo_Near_Ahead(Describe(view, o.Token, viewerSeat), o.Gap)));
        // The behind distance is the complement of the forward gap; in the example above, 64 - 59
        // = 5. A gap of 0 (same cell) becomes track and is dropped unless track is at most Reach.
        lines.AddRange(space.Select(o => (o.Token, Gap: track - o.Gap)).Where(o => o.Gap is >= 1 and <= Reach).OrderBy(o => o.Gap).ThenBy(o => o.Token.Id).Select(o => L.Jackaroo_Near_Behind(Describe(view, o.Token, viewerSeat), o.Gap)));
        return lines;
    }

    private static string Describe(JackarooView view, JackarooTokenView token, int viewerSeat)
    {
        string origin = Piece(token.Id, view.PlayerCount);
        // A negative viewerSeat gives no ownership label. A partner is recognised only in a
        // four-player game, as a seat with the same parity as the viewer's.
        string own = viewerSeat < 0 ? origin : token.Player == viewerSeat ? L.Jackaroo_Near_Own(origin) : view.PlayerCount == 4 && token.Player % 2 == viewerSeat % 2 ? L.Jackaroo_Near_Partner(origin) : L.Jackaroo_Near_Opponent(origin);
        // A piece on its start cell (progress 0) is additionally marked as protected.
        return token.Progress == 0 ? L.Jackaroo_Near_Protected(own) : own;
    }

    public static string Play(JackarooView view, IReadOnlyList<JackarooTokenView> tokens, JackarooPlay play, int actor, Func<int, string> playerName)
    {
        int count = view.PlayerCount, track = view.TrackLength;
        if (play.Kind == JackarooPlayKind.Discard) return L.Jackaroo_Play_Discard;
        if (play.Kind == JackarooPlayKind.Burn)
        {
            // This is the seat after the actor, wrapped by the player count. Math.Max(1, count)
            // avoids a division by zero when the count is 0.
            string next = playerName(((actor + 1) % Math.Max(1, count) + count) % Math.Max(1, count));
            // The card's rank is derived from its id as in Card(int). A burned ten gets the
            // wording that mentions the next player being skipped.
            return play.CardId % Reach + 1 == 10 ? L.Jackaroo_Play_BurnSkip(next) : L.Jackaroo_Play_Burn(next);
        }
        JackarooPlayEffect effect = JackarooBoard.Apply(tokens, play, track, view.Shortcuts);
        // The destination comes from the supplied result rather than from effect, so each half of
        // a split can be placed against its own board.
        string Moved(int token, int steps, bool shortcut, JackarooPlayEffect result)
        {
            // If the token is missing from the result, ProgressOf returns -1, which Place reads as
            // the nest.
            string piece = Piece(token, count), place = Place(token, ProgressOf(result, token), track);
            string sentence = steps < 0 ? L.Jackaroo_Play_Back(piece, place) : L.Jackaroo_Play_Move(piece, place, steps);
            return shortcut ? L.Jackaroo_Play_Shortcut(sentence) : sentence;
        }
        string piece = play.Kind switch
        {
            JackarooPlayKind.Enter => L.Jackaroo_Play_Enter(Piece(play.Token, count)),
            JackarooPlayKind.Swap => L.Jackaroo_Play_Swap(Piece(play.Token, count), Piece(play.OtherToken, count), Place(play.Token, ProgressOf(effect, play.Token), track, noteProtection: false)),
            JackarooPlayKind.Split => L.Jackaroo_Play_Split(
                Moved(play.Token, play.Steps, play.UseShortcut, JackarooBoard.Apply(tokens, new JackarooPlay(play.CardId, JackarooPlayKind.Move, play.Token, play.Steps, -1, 0, play.UseShortcut, false), track, view.Shortcuts)),
                Moved(play.OtherToken, play.OtherSteps, play.OtherUseShortcut, effect)),
            _ => Moved(play.Token, play.Steps, play.UseShortcut, effect),
        };
        // Captures come from the full effect and are appended to the play sentence.
        return effect.Captured.Count == 0 ? piece : L.Jackaroo_Play_Captures(piece, JoinNames(effect.Captured.Select(token => Piece(token, count))));
    }

    private static string JoinNames(IEnumerable<string> items)
    {
        string[] names = items.ToArray();
        return names.Length switch
        {
            0 => UiText.Empty,
            1 => names[0],
            _ => L.Jackaroo_And(string.Join(L.Common_ListSeparator, names[..^1]), names[^1]),
        };
    }

    public static string Function(JackarooCardView card, string rules)
    {
        // The duel rules count as complex when choosing card functions.
        bool complex = rules is OnlineJackarooRules.ComplexVersion or OnlineJackarooRules.ComplexQuickVersion or OnlineJackarooRules.DuelVersion;
        bool red = card.Suit is Cards.Hearts or Cards.Diamonds;
        return card.Rank switch
        {
            1 => complex ? L.Jackaroo_Function_AceComplex : L.Jackaroo_Function_AceBasic,
            13 => complex ? L.Jackaroo_Function_KingComplex : L.Jackaroo_Function_KingBasic,
            12 => complex && red ? L.Jackaroo_Function_QueenBurn : L.Jackaroo_Function_QueenMove,
            11 => complex && red ? L.Jackaroo_Function_JackMove : L.Jackaroo_Function_JackSwap,
            10 => L.Jackaroo_Function_Ten,
            7 => L.Jackaroo_Function_Seven,
            5 => L.Jackaroo_Function_Five,
            4 => L.Jackaroo_Function_Four,
            2 when rules == OnlineJackarooRules.DuelVersion => L.Jackaroo_Function_TwoDuel,
            _ => L.Jackaroo_Function_Number(card.Rank),
        };
    }

    public static string Narrate(JackarooView previous, JackarooView current, Func<int, string> playerName)
    {
        // Only actions with a higher sequence than the previous view's last action are new; a
        // missing last action counts as 0.
        long last = previous.LastAction?.Sequence ?? 0;
        var actions = current.RecentActions.Where(action => action.Sequence > last).OrderBy(action => action.Sequence).ToArray();
        // If the recent-actions list holds nothing newer, the single LastAction is used when it is
        // newer.
        if (actions.Length == 0 && current.LastAction is { } one && one.Sequence > last) actions = new[] { one };
        if (actions.Length == 0) return UiText.Empty;
        // The run is contiguous only within the same match and with gap-free sequences. For
        // example, with last 7, sequences 8, 9, 10 qualify, but 8, 10 do not.
        bool contiguous = previous.MatchId == current.MatchId && actions.Select((action, index) => (action, index)).All(o => o.action.Sequence == last + o.index + 1);
        int count = current.PlayerCount;
        string Text(JackarooLastActionView action, IReadOnlyList<JackarooTokenView> board)
        {
            string name = playerName(action.Player);
            JackarooPlay? play = action.Play;
            if (play is null)
                return action.Kind switch
                {
                    JackarooLastActionKinds.Discard => L.Jackaroo_Said_Discard(name),
                    JackarooLastActionKinds.Resigned => L.Jackaroo_Said_Resigned(name),
                    _ => UiText.Empty,
                };
            if (play.Kind == JackarooPlayKind.Discard) return L.Jackaroo_Said_Discard(name);
            // The current view supplies the player count, track and shortcuts, while the board
            // argument supplies the positions before this action.
            string text = L.Jackaroo_Said_Play(name, Card(action.CardId ?? play.CardId), JackarooText.Play(current, board, play, action.Player, playerName));
            return action.Bonus ? L.Jackaroo_Said_Bonus(text) : text;
        }
        var lines = new List<string>();
        if (!contiguous)
        {
            // When actions were missed, only the newest one is spoken, described against the
            // previous board.
            lines.Add(Text(actions[^1], previous.Tokens));
            var before = previous.Tokens.ToDictionary(token => token.Id, token => token.Progress);
            // Pieces that were on the board or in home before and are in the nest now are treated
            // as taken.
            string[] taken = current.Tokens.Where(token => token.Progress < 0 && before.TryGetValue(token.Id, out int progress) && progress >= 0).Select(token => Piece(token.Id, count)).ToArray();
            // The separate capture line is added only when replaying the spoken action reports no
            // capture, so captures already in its sentence are not repeated.
            if (taken.Length > 0 && (actions[^1].Play is not { } play || !JackarooBoard.Apply(previous.Tokens, play, current.TrackLength, current.Shortcuts).Captured.Any())) lines.Add(L.Jackaroo_Said_Captured(JoinNames(taken)));
        }
        else
        {
            IReadOnlyList<JackarooTokenView> space = previous.Tokens;
            // At most the last four actions are spoken. For six actions, a line says 2 were
            // earlier and then actions 2–5 are read.
            if (actions.Length > 4) lines.Add(L.Jackaroo_Said_Earlier(actions.Length - 4));
            for (int i = 0; i < actions.Length; i++)
            {
                if (i >= actions.Length - 4) lines.Add(Text(actions[i], space));
                JackarooPlay? play = actions[i].Play;
                // Every action is applied to the running board, including unspoken ones, so each
                // spoken action is described against the board just before it.
                if (play is not null) space = JackarooBoard.Apply(space, play, current.TrackLength, current.Shortcuts).Tokens;
            }
        }
        // Empty sentences, such as those for unknown action kinds, are dropped before joining.
        return string.Join(UiText.ListSeparator, lines.Where(line => line.Length > 0));
    }

    /// <summary>
    /// A token missing from the effect reports -1, the nest value.
    /// </summary>
    internal static int ProgressOf(JackarooPlayEffect effect, int token) => effect.Tokens.FirstOrDefault(o => o.Id == token)?.Progress ?? -1;
}
