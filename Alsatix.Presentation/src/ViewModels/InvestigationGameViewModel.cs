/*
 * Runs one crime-card table, either by following an online session's snapshots or by driving an
 * InvestigationGame held on the device, and turns each state into status lines, prompts, spoken
 * recaps, sounds and table moments. Online, the session's Changed event is dispatched into
 * Refresh, which takes a newer snapshot through Absorb. Locally, the viewer's moves and the bot
 * loop both pass their actions to AbsorbLocal, which rebuilds the view, absorbs it and raises a
 * save. Enter must be called before anything plays or speaks, and Leave ends the visit. Async work
 * records the visit counter so that results arriving after a Leave are ignored. Every move method
 * checks its permission again and answers a refusal with a spoken alert.
 */
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Investigation;
using Alsatix.Presentation.Services;
using Alsatix.Localization;
using qa;

namespace Alsatix.Presentation.ViewModels;

/// <summary>The crime-card game, online or locally against bots. Online it follows the server's view; locally it projects the <see cref="InvestigationGame"/> the device holds and plays the bots' moves.</summary>
public sealed class InvestigationGameViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// The online session. It is null for a table restored from a local save, and IsLocal depends
    /// on that null.
    /// </summary>
    private readonly PlatformSession _online;
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// Tells whether this table is still the app's current one. It is part of IsCurrentSession, and
    /// the local constructor fixes it to true.
    /// </summary>
    private readonly Func<bool> _current;
    /// <summary>
    /// Runs the given work through the host's dispatcher. Update uses it so that session changes
    /// are handled on that path.
    /// </summary>
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// The match and viewer the view was opened for. IsCurrentSession compares the session's
    /// snapshot against them, and a notebook is reused only when its MatchId equals _match.
    /// </summary>
    private readonly Guid _match;
    private readonly Guid _viewer;
    /// <summary>
    /// The device-held game. Only the restore constructor sets it, so it is null online and
    /// non-null exactly when _online is null.
    /// </summary>
    private readonly InvestigationGame _local;
    /// <summary>
    /// The local table's recent actions, already renumbered. AbsorbLocal keeps at most 64 of them,
    /// and BuildLocal passes them on as the view's recent actions.
    /// </summary>
    private readonly List<InvestigationLastActionView> _localRecent = new();
    /// <summary>
    /// The last sequence number given to a local action. It is saved and restored, so numbering
    /// carries on across sessions and Absorb's "newer than last seen" test keeps working.
    /// </summary>
    private long _localSequence;
    /// <summary>
    /// Created by Enter and cancelled by Leave. Its token stops the bot loop's delay.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    private bool _visible;
    /// <summary>
    /// True while a dialog, submission or retry is in flight. It blocks CanAct, and only the visit
    /// that set it may clear it.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Speech and sounds are played only when this is true. Refresh sets it only after absorbing,
    /// so changes picked up by the first Refresh after Enter are not spoken.
    /// </summary>
    private bool _audioReady;
    /// <summary>
    /// Keeps StartBots from running two loops at once.
    /// </summary>
    private bool _botRunning;
    /// <summary>
    /// Set for the whole of LeaveAsync so that a second tap can't start another leave.
    /// </summary>
    private bool _exiting;
    /// <summary>
    /// Counts visits and is bumped by every Leave. Async methods capture it before awaiting and
    /// drop their result if it has changed.
    /// </summary>
    private long _visit;
    /// <summary>
    /// Read only from a local save, so online tables never give coaching hints.
    /// </summary>
    private readonly bool _guided;
    /// <summary>
    /// Coach steps whose hint has already been given. It is persisted in local saves so that a
    /// resumed game doesn't repeat them.
    /// </summary>
    private readonly HashSet<string> _coachSeen = new();
    /// <summary>
    /// The coach step whose hint is showing, or null when there is none.
    /// </summary>
    private string? _coachShowing;

    /// <summary>
    /// The pause before each bot move. It is passed to Task.Delay with the lifetime token, so Leave
    /// cuts it short.
    /// </summary>
    public TimeSpan BotDelay { get; init; } = TimeSpan.FromMilliseconds(1100);

    /// <summary>
    /// Empty when there is no view, for example after the session stops being current.
    /// </summary>
    public IEnumerable<TablePlayerIdentity> TablePlayers => View?.Players is { } players ? players.Select(p => SeatIdentity(p.SeatIndex)) : [];

    /// <summary>
    /// Builds a seat's identity from the view. When the seat has no player, it falls back to a
    /// 1-based label: seat 2 is labelled as player 3.
    /// </summary>
    public TablePlayerIdentity SeatIdentity(int seat)
    {
        var player = View?.Players.FirstOrDefault(p => p.SeatIndex == seat);
        return TablePlayerIdentity.Create(
            player?.DisplayName, player?.CountryCode, player?.ParticipantId == _viewer ? L.Common_You : L.NinetyNine_Player(seat + 1),
            player?.ParticipantId == _viewer, PlayerName(seat), player?.Champion);
    }

    private void Speak(string text)
    {
        // Blank text is dropped. Anything else is passed through TableSpeech.SpeechText with this
        // table before AnnouncementRequested is raised.
        if (!string.IsNullOrWhiteSpace(text)) AnnouncementRequested?.Invoke(TableSpeech.SpeechText(this, text));
    }

    /// <summary>Refused plays tell the player why.</summary>
    public event Action<string>? AlertRequested;

    /// <summary>
    /// Opens an online table from the session's current investigation snapshot. _local stays null,
    /// so every move goes to the server.
    /// </summary>
    public InvestigationGameViewModel(PlatformSession online, IUserDialogs dialogs, Func<bool> current, Action<Action> dispatch, InvestigationNotebook? notebook = null)
    {
        _online = online;
        _dialogs = dialogs;
        _current = current;
        _dispatch = dispatch;
        IsSpectator = online.IsSpectating;
        // Without a snapshot there is nothing to show, so construction fails with
        // ArgumentException.
        var snapshot = online.InvestigationSnapshot ?? throw new ArgumentException(qa.aua.nq(), aua.Ei());
        View = snapshot.View;
        // Version is the snapshot version this view holds. Refresh absorbs only a snapshot with a
        // higher one.
        Version = snapshot.Version;
        _match = View.MatchId;
        _viewer = View.ViewerId;
        // A saved notebook is reused only when it is valid and for this match. Otherwise a fresh
        // one is made for the match, so marks from another game never carry over.
        Notebook = notebook is { IsValid: true } saved && saved.MatchId == _match ? saved : InvestigationNotebook.For(_match);
    }

    /// <summary>Played against bots on this device rather than online.</summary>
    public bool IsLocal => _online is null;

    /// <summary>This session announced as a spectator, so it never claims a seat or plays.</summary>
    public bool IsSpectator { get; }

    /// <summary>The view still belongs to the session's current match and viewer.</summary>
    public bool IsCurrentSession => IsLocal || _current() && _online?.InvestigationSnapshot?.View is { } held && held.MatchId == _match && held.ViewerId == _viewer;

    /// <summary>The link is up, not recovering from an interruption, and not in one of the known connection errors.</summary>
    private bool Connected => IsLocal || _online?.ConnectionState == SessionConnectionState.Connected
        && !_online.IsRecoveringFromInterruption
        && _online.LastError != aua.iS() && _online.LastError != aua.@is() && _online.LastError != aua.iT();

    /// <summary>
    /// Null when the session stops being current. Refresh clears it in that case, and most text
    /// members then fall back to an unavailable or default string.
    /// </summary>
    public InvestigationView? View { get; private set; }
    public long Version { get; private set; }
    public InvestigationNotebook Notebook { get; private set; }
    public bool IsBusy => _busy;
    /// <summary>
    /// Locally, _online is null, so the session checks all pass through the null-conditional
    /// comparisons. What remains is being visible, not busy, current and not a spectator.
    /// </summary>
    private bool CanAct => _online?.PrivatePlaySuspended != true && _visible && !_busy && IsCurrentSession && Connected && !IsSpectator && _online?.PendingCommand is null && _online?.IsSending != true;
    /// <summary>
    /// Null for a spectator or a viewer without a seat, and the members built on it treat that as
    /// having no seat.
    /// </summary>
    private InvestigationPlayerView? Viewer => View?.Players.FirstOrDefault(p => p.ParticipantId == _viewer);

    /// <summary>The viewer's own seat, or -1 for a spectator or a viewer without a seat.</summary>
    public int ViewerSeat => IsSpectator ? -1 : Viewer?.SeatIndex ?? -1;

    private bool Withdrawn => Viewer?.Withdrawn == true;
    /// <summary>
    /// Scenario 0 is used when there is no view.
    /// </summary>
    public int Scenario => View?.Scenario ?? 0;
    public string Phase => View?.Phase ?? aua.k();
    /// <summary>
    /// True only when the status matches the in-play value, the turn belongs to the viewer, and the
    /// viewer has neither withdrawn nor is spectating.
    /// </summary>
    public bool MyTurn => View is { Status: var s, TurnPlayerId: var t } && s == MatchStatus.Active && t == _viewer && !Withdrawn && !IsSpectator;

    /// <summary>It is the viewer's move and they can act on it.</summary>
    public bool CanPlay => CanAct && MyTurn;

    /// <summary>The table is accusing and the viewer holds a live seat.</summary>
    public bool Accusing => View is { Status: var s } && s == InvestigationGame.Accusing && !IsSpectator && !Withdrawn && ViewerSeat >= 0;

    /// <summary>
    /// Accusations don't depend on a turn. Locally only visibility is required, so a bot move in
    /// progress doesn't block the viewer's accusation; online the full CanAct applies.
    /// </summary>
    public bool CanAccuse => Accusing && View!.MyAccusation is null
        && (IsLocal ? _visible : CanAct);

    /// <summary>A connection problem the user can act on; hidden while the session recovers by itself.</summary>
    public bool ShowRetry => _online?.IsRecoveringFromInterruption == false && !IsLocal && IsCurrentSession && !_busy && (!Connected || _online?.PendingCommand is not null);

    /// <summary>
    /// Passes IsCurrentSession so the wording can tell a replaced session apart from a broken link.
    /// </summary>
    public string ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);

    /// <summary>A deck can be drawn from in the draw phase while it has cards; an obstruction forces its own deck unless that one is empty.</summary>
    public bool CanInvestigate(InvestigationDeck deck)
    {
        // The draw phase, the viewer's turn and cards left in the chosen deck all come first. The
        // deck enum is used directly as the index into DeckCounts.
        if (!CanPlay || Phase != InvestigationGame.Draw || View!.DeckCounts[(int) deck] <= 0) return false;
        var blocked = View.ObstructedTo;
        // For example, with ObstructedTo set to deck 2 and counts {4, 5, 0}, deck 0 may still be
        // drawn because the forced deck is empty. With counts {4, 5, 1} only deck 2 may be drawn.
        return blocked is not { } b || b == deck || View.DeckCounts[(int) b] == 0;
    }

    /// <summary>
    /// Equipping is offered in the same draw phase as investigating.
    /// </summary>
    public bool CanEquip => CanPlay && Phase == InvestigationGame.Draw;
    public bool Acting => CanPlay && Phase == InvestigationGame.Act;
    /// <summary>
    /// A confrontation is allowed once per turn and only while fewer than four suspects are proved.
    /// </summary>
    public bool CanConfront => Acting && !View!.UsedConfrontation && View.Proved.Count < 4;
    /// <summary>
    /// A seal is allowed only while the round is below RoundsEach. For example, with 12 turns and 4
    /// players each seat has 3 rounds, so sealing is allowed up to round 2. Math.Max keeps a zero
    /// player count from dividing by zero.
    /// </summary>
    public bool CanSeal => Acting && View!.MySeal is null && View.Round < View.TurnsTotal / Math.Max(1, View.PlayerCount);
    public bool CanEndTurn => Acting;
    /// <summary>
    /// The discard phase accepts only DiscardAsync.
    /// </summary>
    public bool Discarding => CanPlay && Phase == InvestigationGame.Discard;

    /// <summary>Why a tool can't be played right now, naming the rule when it's the rule; <see langword="null"/> when it can.</summary>
    public string? ToolBlocked(InvestigationToolCardView tool)
    {
        // The checks run from general to specific, so the player hears the first reason that
        // applies: no view, not their turn, wrong phase, tool already used, and only then the rule
        // for the tool's kind.
        var v = View;
        if (v is null) return L.NinetyNine_Unavailable;
        if (!MyTurn) return L.NinetyNine_NotYourTurn.Trim();
        if (Phase != InvestigationGame.Act) return PhasePrompt;
        if (v.UsedTool) return L.Investigation_ToolUsed;
        // Watch and obstruction need a rival seat. A search needs some deck with cards. Bait needs
        // no bait already set and at least one own card. A tip-off needs an own card that isn't
        // yet public. A refuse card is passive, so it is never played by hand.
        return tool.Kind switch
        {
            InvestigationToolKind.Seal => L.Investigation_RefusePassive,
            InvestigationToolKind.Surveillance when v.BlackoutNow => L.Investigation_RefuseBlackout,
            InvestigationToolKind.Surveillance or InvestigationToolKind.Obstruction when Rivals.Count == 0 => L.Investigation_NoRival,
            InvestigationToolKind.Search => v.DeckCounts.All(c => c == 0) ? L.Investigation_RefuseEmptyDeck : null,
            InvestigationToolKind.Bait when v.BaitCard >= 0 => L.Investigation_BaitSet,
            InvestigationToolKind.Bait when OwnCards.Count == 0 => L.Investigation_NoOwnCard,
            InvestigationToolKind.TipOff when TipOffCards.Count == 0 => L.Investigation_NoOwnCard,
            _ => null,
        };
    }

    /// <summary>The live seats that aren't the viewer's: who a watch or an obstruction can be turned on.</summary>
    public IReadOnlyList<int> Rivals => View is { } v
        ? v.Players.Where(p => !p.Withdrawn && p.SeatIndex != ViewerSeat).Select(p => p.SeatIndex).ToArray() : [];

    /// <summary>The viewer's own cards in their file.</summary>
    public IReadOnlyList<InvestigationFactCardView> OwnCards => View is { } v
        ? v.File.Where(c => c.Source is var s && (s == aua.ot())).ToArray() : [];

    /// <summary>The own cards that aren't public yet.</summary>
    public IReadOnlyList<InvestigationFactCardView> TipOffCards => OwnCards.Where(Unproven).ToArray();

    /// <summary>The question a planner asks by, worded for the scenario it's played in.</summary>
    public InvestigationQuestionKind QuestionOf(InvestigationToolKind tool) => InvestigationText.Question(Scenario, tool);
    /// <summary>
    /// Rounds the time left up to whole seconds, so 2,500 ms left shows 3. A deadline already
    /// passed, or no deadline, gives 0.
    /// </summary>
    public int AccusationSecondsLeft => View?.AccusationDueAtUnixMs is { } due ? (int) Math.Max(0, Math.Ceiling((due - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) / 1000.0)) : 0;

    /// <summary>
    /// An obstructed draw phase names the deck the player is forced to use. Phases not listed fall
    /// through to the default text.
    /// </summary>
    public string PhasePrompt => Phase switch
    {
        var p when p == InvestigationGame.Draw => View?.ObstructedTo is { } b ? L.Investigation_PromptObstructed(InvestigationText.Deck(b)) : L.Investigation_PromptDraw,
        var p when p == InvestigationGame.Keep => L.Investigation_PromptKeep,
        var p when p == InvestigationGame.KeepTool => L.Investigation_PromptKeepTool,
        var p when p == InvestigationGame.Act => L.Investigation_PromptAct,
        var p when p == InvestigationGame.Discard => L.Investigation_PromptDiscard,
        var p when p == InvestigationGame.Accusing => L.Investigation_PromptAccuse,
        _ => aua.k(),
    };

    /// <summary>
    /// The cases run in order: no view, waiting, cancelled, finished (won or naming the winners),
    /// accusing (waiting once the viewer has accused, has no seat or has withdrawn), and otherwise
    /// in play.
    /// </summary>
    public string Status => View switch
    {
        null => L.NinetyNine_Unavailable,
        { Status: var s } when s == MatchStatus.Waiting => L.NinetyNine_Waiting,
        { Status: var s } when s == MatchStatus.Cancelled => L.NinetyNine_Cancelled,
        { Status: var s } when s == MatchStatus.Completed => View.WinnerIds.Contains(_viewer) ? L.NinetyNine_Won : L.NinetyNine_WinnerStatus(WinnerNames),
        { Status: var s } when s == InvestigationGame.Accusing => View.MyAccusation is not null || ViewerSeat < 0 || Withdrawn ? L.Investigation_AccusationsWaiting : L.Investigation_PromptAccuse,
        _ => Withdrawn ? L.NinetyNine_EliminatedStatus : View.TurnPlayerId == _viewer ? L.Investigation_YourTurn(View.Round, RoundsEach) : L.NinetyNine_Turn(PlayerName(View.CurrentPlayer)),
    };

    /// <summary>
    /// While in play, only the viewer's turn gets the phase prompt. A withdrawn viewer gets their
    /// status and everyone else gets the default text. Other statuses show Status itself.
    /// </summary>
    public string Prompt => View is { } v ? v.Status switch
    {
        var s when s == MatchStatus.Active => MyTurn ? PhasePrompt : Withdrawn ? Status : aua.k(),
        var s when s == InvestigationGame.Accusing => Status,
        _ => Status,
    } : Status;

    /// <summary>
    /// Same division as in CanSeal. Zero when there is no view.
    /// </summary>
    public int RoundsEach => View is { } v ? v.TurnsTotal / Math.Max(1, v.PlayerCount) : 0;
    public string Badge => View is { } v ? v.Status == InvestigationGame.Accusing ? L.Investigation_BadgeAccusing : L.Investigation_Badge(v.Round, RoundsEach) : aua.k();

    /// <summary>
    /// Null while the game is running. A cancelled game ends with its status line. When the viewer
    /// is among several winners the result is a draw; a sole winner wins. A losing line names the
    /// winners and then reveals the truth.
    /// </summary>
    public TableResult? Result => View switch
    {
        { Status: var s } when s == MatchStatus.Cancelled => new TableResult(TableOutcome.Ended, Status),
        { Status: var s } when s == MatchStatus.Completed => View.WinnerIds.Contains(_viewer)
            ? new TableResult(View.WinnerIds.Count > 1 ? TableOutcome.Draw : TableOutcome.Won, TruthLine)
            : TableResult.For(ViewerSeat >= 0 && !IsSpectator, false, L.NinetyNine_Winner(WinnerNames) + aua.s() + TruthLine),
        _ => null,
    };

    /// <summary>
    /// Uses ShortName, so the viewer appears as "You" among the winners.
    /// </summary>
    private string WinnerNames => View is { } v ? string.Join(L.Common_ListSeparator, v.Winners.Select(ShortName)) : aua.k();

    /// <summary>The solution, once the view reveals it.</summary>
    public string TruthLine => View?.Truth is { } t
        ? L.Investigation_Truth(InvestigationText.Suspect(Scenario, t.Culprit), InvestigationText.Motive(Scenario, t.Motives[Math.Clamp(t.Culprit, 0, t.Motives.Length - 1)]), InvestigationText.Method(Scenario, t.Method))
        : aua.k();

    /// <summary>
    /// Empty unless the truth names a keeper, that is, Keeper is zero or more.
    /// </summary>
    public string KeeperLine => View?.Truth is { Keeper: >= 0 } t
        ? L.Investigation_TruthKeeper(InvestigationText.Suspect(Scenario, t.Keeper), InvestigationText.Place(Scenario, t.KeeperPlace)) : aua.k();

    /// <summary>
    /// The highest total comes first. An empty array is returned when there is no view.
    /// </summary>
    public IReadOnlyList<string> ScoreLines => View is { } v
        ? v.Scores.OrderByDescending(s => s.Total).Select(ScoreLine).ToArray() : Array.Empty<string>();

    /// <summary>
    /// Seat, total, and the points per part of the score, in the order the localized template takes
    /// them.
    /// </summary>
    public string ScoreLine(InvestigationScoreLine l) => L.Investigation_ScoreLine(ShortName(l.Seat), l.Total, l.Culprit, l.Motive, l.Method, l.Confrontations, l.Seal);

    /// <summary>
    /// Seats that never accused get a line saying so instead of an empty accusation.
    /// </summary>
    public string AccusationLine(InvestigationScoreLine l) => l.Accusation is { } a
        ? L.Investigation_AccusationOf(ShortName(l.Seat), InvestigationText.Suspect(Scenario, a.Culprit), InvestigationText.Motive(Scenario, a.Motive), InvestigationText.Method(Scenario, a.Method))
        : L.Investigation_NoAccusation(ShortName(l.Seat));

    /// <summary>
    /// Once the game is finished the seat shows its score. Before that it shows how many file cards
    /// it holds and how many tools: 2 where, 1 scene and 3 motive cards read as 6 cards.
    /// </summary>
    public string SeatShown(InvestigationPlayerView p) => View?.Status == MatchStatus.Completed
        ? L.Investigation_SeatScore(p.Score)
        : L.Investigation_SeatShown(p.WhereCount + p.SceneCount + p.MotiveCount, p.ToolCount);

    /// <summary>
    /// Builds the parts that are always present along with optional ones (exposures, a seal, an
    /// accusation while accusing), then drops any part that comes out empty so no stray separators
    /// are spoken.
    /// </summary>
    public string SeatSpoken(InvestigationPlayerView p) => string.Join(L.Common_ListSeparator, new[]
    {
        L.Investigation_SeatFile(p.WhereCount, p.SceneCount, p.MotiveCount),
        L.Investigation_SeatTools(p.ToolCount),
        p.Exposed > 0 ? L.Investigation_SeatExposed(p.Exposed) : aua.k(),
        p.Sealed ? L.Investigation_SeatSealed : aua.k(),
        View?.Status == InvestigationGame.Accusing && p.Accused ? L.Investigation_SeatAccused : aua.k(),
    }.Where(s => s.Length > 0));

    public string Title => View is { } v ? InvestigationText.Title(v.Scenario) : L.Games_Investigation;

    /// <summary>One suspect's row: their testimony, what's been proved or named about them, and the notebook's mark.</summary>
    public string BoardRow(int suspect)
    {
        var v = View;
        if (v is null) return aua.k();
        // The suspect's testimony comes first, then any extra statements about them. The index is
        // used directly into Claims and Statements, so it must be a valid suspect.
        var notes = new List<string> { InvestigationText.Testimony(v.Scenario, suspect, v.Claims[suspect], v.Statements[suspect]) };
        foreach (var extra in v.ExtraStatements.Where(t => t.Suspect == suspect)) notes.Add(InvestigationText.ExtraTestimony(v.Scenario, extra));
        // A proof wins over a naming: a suspect who was named as a shadow is only marked named if
        // not already proved.
        if (v.Proved.Contains(suspect)) notes.Add(L.Investigation_RowProved);
        else if (v.Announcements.Any(f => f.Kind == InvestigationFactKind.Liars && (f.A == suspect || f.B == suspect))) notes.Add(L.Investigation_RowNamed);
        // Mark 0 means no notebook mark, so nothing is added for it.
        if (Notebook.Suspects[suspect] != 0) notes.Add(InvestigationAssist.SuspectMark(v.Scenario, suspect, Notebook.Suspects[suspect]));
        return string.Join(aua.s(), notes);
    }

    public string FactText(InvestigationFact fact) => InvestigationText.Fact(Scenario, fact);

    /// <summary>
    /// The card's source decides which wrapper goes around the fact text. Unknown sources read the
    /// bare fact.
    /// </summary>
    public string CardText(InvestigationFactCardView card) => card.Source switch
    {
        var s when s == aua.nO() => L.Investigation_CardSeen(FactText(card.Fact)),
        var s when s == aua.no() => L.Investigation_CardWatched(FactText(card.Fact)),
        var s when s == aua.nP() => L.Investigation_CardPublic(FactText(card.Fact)),
        _ => FactText(card.Fact),
    };

    /// <summary>
    /// Same idea for notes: the source picks the wording, and anything else is the bare fact.
    /// </summary>
    public string NoteText(InvestigationNoteView note) => note.Source switch
    {
        var s when s == aua.np() => L.Investigation_NoteLab(FactText(note.Fact)),
        var s when s == aua.ic() => L.Investigation_NoteOfficial(FactText(note.Fact)),
        var s when s == aua.nQ() => L.Investigation_NoteWatchedBy(FactText(note.Fact)),
        _ => FactText(note.Fact),
    };

    /// <summary>The board rows a fact speaks to.</summary>
    public string RelatedText(InvestigationFact fact)
    {
        var v = View;
        if (v is null) return aua.k();
        // Asks InvestigationAssist which suspects the fact bears on, then reads each of their
        // board rows in turn.
        var related = InvestigationAssist.Related(v, fact);
        return related.Count == 0 ? L.Investigation_RelatedNone : L.Investigation_Related(FactText(fact), string.Join(aua.HF(), related.Select(BoardRow)));
    }

    /// <summary>One place's slice of the board.</summary>
    public string PlaceSlice(int place) => View is { } v ? InvestigationAssist.PlaceSlice(v, place) : aua.k();

    /// <summary>Everything the view and the notebook can say, in one read.</summary>
    public string WhatIKnow => View is { } v ? InvestigationAssist.WhatIKnow(v, Notebook) : aua.k();

    /// <summary>The scenario's brief, to be read aloud.</summary>
    public string CaseStory => View is { } v ? L.Investigation_BriefSpoken(InvestigationText.Title(v.Scenario), InvestigationText.Story(v.Scenario)) : aua.k();

    /// <summary>The brief followed by the rules.</summary>
    public string CaseText => View is null
        ? aua.k()
        : CaseStory + aua.s() + L.Investigation_RuleCard;

    /// <summary>The last twelve public actions, each under the name of whoever made it unless it speaks for the whole table.</summary>
    public string CaseLog
    {
        get
        {
            if (View is not { } v) return aua.k();
            // Only the last twelve actions are read, and actions with no public text are skipped.
            // Four kinds already speak for the whole table and are read without a name in front.
            // The empty-log line is used only when the view has no actions at all; if every kept
            // action is skipped, the join of nothing is an empty string.
            return v.RecentActions.Count == 0
                ? L.Investigation_LogEmpty
                : string.Join(aua.HF(), v.RecentActions.TakeLast(12).Select(a => (a, Public(a, v))).Where(x => x.Item2.Length > 0).Select(x => x.Item1.Kind is var k && (k == Actions.InvestigationRecord || k == InvestigationGame.Accusing || k == aua.pr() || k == aua.ns()) ? x.Item2 : L.Race_BriefPlayer(ShortName(x.Item1.Player), x.Item2)));
        }
    }

    /// <summary>
    /// Deck counts for the three decks, the blackout help while a blackout is on, and then every
    /// seat's summary. Empty parts are removed before joining.
    /// </summary>
    public string SummaryDescription => View is { } v
        ? string.Join(aua.s(), new[]
        {
            L.Investigation_Decks(v.DeckCounts[0], v.DeckCounts[1], v.DeckCounts[2]),
            v.BlackoutNow ? L.Investigation_EventBlackoutHelp : aua.k(),
            string.Join(L.Common_ListSeparator, v.Players.Select(SeatSummary)) + aua.gP(),
        }.Where(s => s.Length > 0))
        : L.NinetyNine_Unavailable;

    public string StateDescription => View is not null ? $"{Status}{aua.HF()}{Badge}{aua.HF()}{SummaryDescription}" : L.NinetyNine_Unavailable;

    public string PlayerName(int seat)
    {
        var p = View?.Players.FirstOrDefault(p => p.SeatIndex == seat);
        // PlayerName wraps the viewer's own name in the self form, whereas ShortName below just
        // says "You". A seat with no player reads as its 1-based player number.
        return p is null ? L.NinetyNine_Player(seat + 1) : p.ParticipantId == _viewer ? L.NinetyNine_SelfName(p.DisplayName ?? L.Common_You) : p.DisplayName ?? L.NinetyNine_Player(seat + 1);
    }

    public string ShortName(int seat)
    {
        var p = View?.Players.FirstOrDefault(p => p.SeatIndex == seat);
        return p is null ? L.NinetyNine_Player(seat + 1) : p.ParticipantId == _viewer ? L.Common_You : p.DisplayName ?? L.NinetyNine_Player(seat + 1);
    }

    public event Action<string>? AnnouncementRequested;
    public event Action<IReadOnlyList<GameSoundStep>>? SoundRequested;

    /// <summary>A moment worth showing on the table: an event, a proof, a refusal, a seal, an accusation or a private result.</summary>
    public event Action<InvestigationMoment>? MomentShown;
    public event Action? LeaveRequested;
    /// <summary>A bot game to persist after each change, so the next open resumes the same deal.</summary>
    public event Action<InvestigationLocalSave>? LocalSaved;

    /// <summary>Leaves the game, giving a command still being sent a moment to finish first.</summary>
    public async Task LeaveAsync()
    {
        // Only one leave may run at a time, and only while the table is shown.
        if (!_visible || _exiting) return;
        _exiting = true;
        try
        {
            // Waits up to 50 × 100 ms, five seconds, for an in-flight command to clear. It stops
            // early if the table is hidden. After that LeaveVisitAsync runs even if _busy is still
            // true, in which case it returns at once.
            for (var i = 0; i < 50 && _busy && _visible; i++) await Task.Delay(100);
            await LeaveVisitAsync();
        }
        finally
        {
            // Cleared in finally so a failed leave can be tried again.
            _exiting = false;
        }
    }

    /// <summary>The match is over or the viewer has withdrawn.</summary>
    private bool LeftTable => View is { Status: var s } && (s == MatchStatus.Cancelled || s == MatchStatus.Completed) || Withdrawn;

    /// <summary>A spectator or a finished table leaves at once; otherwise the user confirms, and a seat still in play is conceded and withdrawn.</summary>
    private async Task LeaveVisitAsync()
    {
        if (!_visible || _busy) return;
        // Captured before any await so that work finishing after a Leave or a re-Enter is ignored.
        var visit = _visit;
        // A spectator, a replaced session or an ended table has nothing to give up.
        var finished = IsSpectator || !IsCurrentSession || LeftTable;
        // Only a connected online seat at a live table counts as playing. A local game never does,
        // so after confirming it just leaves.
        var playing = !IsLocal && !finished && Connected;
        // Conceding is tried only when no other command is pending or being sent, because
        // SubmitAsync refuses while one is.
        var concede = playing && _online?.PendingCommand is null && _online?.IsSending != true;
        // An ended online table leaves without asking. A spectator first tells the server it is
        // leaving.
        if (finished && !IsLocal)
        {
            if (IsSpectator && IsCurrentSession && _online is not null) await _online.LeaveSpectatingAsync();
            if (_visible && visit == _visit) LeaveRequested?.Invoke();
            return;
        }
        // Marked busy while the dialog is open so that no move can be made underneath it.
        _busy = true;
        Raise();
        bool confirmed;
        try
        {
            // The wording depends on the situation: a practice game, a waiting or a running online
            // seat, an ended table, or being offline.
            confirmed = await _dialogs.ConfirmAsync(L.Investigation_LeaveTitle,
                IsLocal ? L.NinetyNine_LeavePractice
                : playing ? View?.Status == MatchStatus.Waiting ? L.NinetyNine_LeaveWaiting : L.NinetyNine_LeavePlaying
                : finished ? L.NinetyNine_LeaveFinished : L.NinetyNine_LeaveOffline, L.NinetyNine_Yes, L.NinetyNine_No);
        }
        finally
        {
            // If a Leave happened while the dialog was open, it has already reset _busy, so this
            // visit must not touch the state again.
            if (visit == _visit)
            {
                _busy = false;
                Raise();
            }
        }
        // A refusal, a hidden table or a new visit ends the leave here.
        if (!confirmed || !_visible || visit != _visit) return;
        // The session changed while the dialog was open, so there is nothing left to concede.
        if (!IsCurrentSession)
        {
            LeaveRequested?.Invoke();
            return;
        }
        // A table still waiting for players gets its offer cancelled; a running game is resigned.
        if (concede) await SubmitAsync(new InvestigationAction(View?.Status == MatchStatus.Waiting ? InvestigationActionKind.Decline : InvestigationActionKind.Resign));
        // The withdrawal is skipped when the resignation already ended the table or withdrew the
        // seat.
        if (playing && _online is not null && !LeftTable)
        {
            try { await _online.WithdrawAsync(); }
            catch (Exception ex) { if (_visible && visit == _visit) Alert(OnlineText.Error(ex)); }
            if (_visible && visit == _visit) Refresh();
        }
        // The page leaves once the table is left or nothing was being played. Otherwise the
        // withdrawal is still pending and the player is told so.
        if (!playing || LeftTable) LeaveRequested?.Invoke();
        else if (_visible && visit == _visit) Alert(L.NinetyNine_WithdrawalPending);
    }

    public async Task RetryAsync()
    {
        // Only online and only for the current session. Locally _online is null, so this does
        // nothing.
        if (!_visible || _busy || !IsCurrentSession || _online is null) return;
        var visit = _visit;
        _busy = true;
        Raise();
        try
        {
            // A stuck command is sent again. With nothing pending, a plain refresh brings the
            // snapshot back up to date.
            if (_online.PendingCommand is not null) await _online.SendPendingCommandAsync();
            else await _online.RefreshAsync();
        }
        catch (Exception e) { if (_visible && visit == _visit) Alert(OnlineText.Error(e)); }
        finally { if (_visible && visit == _visit) { _busy = false; Refresh(); } }
    }

    /// <summary>Shows a message and speaks it too.</summary>
    private void Alert(string text)
    {
        AlertRequested?.Invoke(text);
        // Every alert is also spoken, so refusals reach someone who isn't looking at the screen.
        Speak(text);
    }

    /// <summary>Whether the coach's hints are given.</summary>
    public bool Guided => _guided;
    /// <summary>
    /// Turns the showing step into its hint. No step, or an unknown one, gives the default text.
    /// </summary>
    public string Coach => _coachShowing switch
    {
        var s when s == InvestigationGame.Draw => L.Investigation_CoachDraw,
        var s when s == InvestigationGame.Keep => L.Investigation_CoachKeep,
        var s when s == Actions.InvestigationTool => L.Investigation_CoachKeepTool,
        var s when s == InvestigationGame.Act => L.Investigation_CoachAct,
        var s when s == Actions.InvestigationFinalAccuse => L.Investigation_CoachAccuse,
        _ => aua.k(),
    };

    /// <summary>
    /// No hints outside guided mode. While accusing there is only the accuse step, and only until
    /// the viewer accuses. In play there are hints only on the viewer's turn, with one step for
    /// each phase listed; the keep-tool phase uses its own step key, and the other phases have no
    /// step.
    /// </summary>
    private string? CoachStep => _guided && View is { } v ? v.Status == InvestigationGame.Accusing
        ? Accusing && v.MyAccusation is null ? Actions.InvestigationFinalAccuse : null
        : !MyTurn ? null : Phase switch
        {
            var p when p == InvestigationGame.Draw => InvestigationGame.Draw,
            var p when p == InvestigationGame.Keep => InvestigationGame.Keep,
            var p when p == InvestigationGame.KeepTool => Actions.InvestigationTool,
            var p when p == InvestigationGame.Act => InvestigationGame.Act,
            _ => null,
        } : null;

    /// <summary>Moves the coach to the current step, giving each step's hint once; returns the hint when it changed.</summary>
    private string Coached()
    {
        var step = CoachStep;
        // No change means nothing new to say, so repeated refreshes don't repeat the hint.
        if (step == _coachShowing) return aua.k();
        // The step being left counts as seen, even when it was only shown briefly.
        if (_coachShowing is not null) _coachSeen.Add(_coachShowing);
        // A step already seen shows nothing. For example, leaving the draw hint for the act step
        // shows the act hint; a later return to drawing finds the draw step seen, so no hint is
        // shown.
        _coachShowing = step is not null && !_coachSeen.Contains(step) ? step : null;
        return Coach;
    }

    /// <summary>What the whole table may hear about an action.</summary>
    public string Public(InvestigationLastActionView a, InvestigationView v)
    {
        // The target seat is named with ShortName, so the viewer hears "You".
        var target = (int value) => ShortName(value);
        var scenario = v.Scenario;
        // A missing deck reads as the enum's default deck. A tool action whose tool isn't shown
        // reads as a secret tool. An event that isn't shown, and any unknown kind, give the
        // default text.
        return a.Kind switch
        {
            var k when k == Actions.InvestigationDraw => L.Investigation_SayInvestigate(InvestigationText.Deck(a.Deck.GetValueOrDefault())),
            var k when k == Actions.InvestigationEvidence => L.Investigation_SayEquip,
            var k when k == Actions.InvestigationTool => a.Tool is { } tool ? tool switch
            {
                InvestigationToolKind.Surveillance when !a.Blocked => L.Investigation_SayWatch(target(a.Target), InvestigationText.Deck(a.Deck.GetValueOrDefault())),
                InvestigationToolKind.Surveillance => L.Investigation_SayWatchBlocked(target(a.Target)),
                InvestigationToolKind.Obstruction when !a.Blocked => L.Investigation_SayObstruct(target(a.Target), InvestigationText.Deck(a.Deck.GetValueOrDefault())),
                InvestigationToolKind.Obstruction => L.Investigation_SayObstructBlocked(target(a.Target)),
                InvestigationToolKind.Interrogation => L.Investigation_SayInterrogate(InvestigationText.Suspect(scenario, a.Suspect)),
                InvestigationToolKind.Search => L.Investigation_SaySearch(InvestigationText.Deck(a.Deck.GetValueOrDefault())),
                InvestigationToolKind.TipOff => L.Investigation_SayTipOff,
                _ => InvestigationText.Tool(scenario, tool),
            } : L.Investigation_SaySecretTool,
            var k when k == Actions.InvestigationRecord => a.Event is { } ev ? L.Investigation_SayEvent(InvestigationText.Event(ev), InvestigationText.EventHelp(ev)) : aua.k(),
            var k when k == Actions.InvestigationAccuse => a.Accepted
                ? L.Investigation_SayExposed(InvestigationText.Suspect(scenario, a.Suspect), InvestigationText.Suspect(scenario, a.Suspect2))
                : L.Investigation_SayConfrontRefused,
            var k when k == Actions.InvestigationExpose => L.Investigation_SaySealedShort,
            var k when k == InvestigationGame.Accusing => L.Investigation_SayAccusing,
            var k when k == Actions.InvestigationFinalAccuse => L.Investigation_SayAccused,
            var k when k == aua.Cb() => L.Investigation_SayTimeout,
            var k when k == aua.ns() => L.NinetyNine_Resigned(target(a.Player)),
            _ => aua.k(),
        };
    }

    /// <summary>Said only to the seat that made the move: these words are that seat's view and no one else's.</summary>
    public string Private(InvestigationPrivateResult r, InvestigationView v)
    {
        // A deferred call, so the fact is formatted only for the kinds that use it. A result
        // without a fact gives the default text.
        var text = () => r.Fact is { } f ? InvestigationText.Fact(v.Scenario, f) : aua.k();
        // A kept tool is found in the viewer's hand by its card id, and if it isn't there the
        // default text is used. For a confrontation, negative points mean a refusal with its
        // penalty; otherwise Card holds the suspect who was proved.
        return r.Kind switch
        {
            var k when k == aua.nt() => text(),
            var k when k == aua.np() => L.Investigation_NoteLab(text()),
            var k when k == aua.ic() => L.Investigation_NoteOfficial(text()),
            var k when k == aua.nT() => v.Hand.FirstOrDefault(t => t.Id == r.Card) is { } kept ? L.Investigation_PrivateKeptTool(InvestigationText.Tool(v.Scenario, kept.Kind)) : aua.k(),
            var k when k == aua.bt() => L.Investigation_PrivateKept(text()),
            var k when k == Actions.InvestigationPeek => L.Investigation_PrivateBait(text()),
            var k when k == aua.nU() => L.Investigation_PrivateBlocked,
            var k when k == aua.nu() => L.Investigation_PrivateNothing,
            var k when k == aua.no() => L.Investigation_PrivateWatched(text()),
            var k when k == aua.nV() => L.Investigation_PrivateBaitTaken(text()),
            var k when k == aua.nQ() => L.Investigation_NoteWatchedBy(text()),
            var k when k == Actions.InvestigationAccuse => r.Points < 0 ? L.Investigation_PrivateRefused(r.Points) : L.Investigation_PrivateProved(InvestigationText.Suspect(v.Scenario, r.Card), r.Points),
            _ => aua.k(),
        };
    }

    /// <summary>
    /// Each move method checks its permission first and never throws on a refused move. It speaks a
    /// reason and returns a completed task. An obstructed draw phase gets the obstruction rule as
    /// its reason.
    /// </summary>
    public Task InvestigateAsync(InvestigationDeck deck) => !CanInvestigate(deck)
        ? Refuse(View?.ObstructedTo is not null && Phase == InvestigationGame.Draw ? L.Investigation_RefuseObstructed : NextStep())
        : SubmitAsync(new InvestigationMove(InvestigationMoveKind.Investigate, deck));

    public Task EquipAsync() => !CanEquip
        ? Refuse(NextStep()) : SubmitAsync(new InvestigationMove(InvestigationMoveKind.Equip, InvestigationDeck.Where));

    /// <summary>
    /// Both keep phases, for a card or for a tool, accept the same Keep move.
    /// </summary>
    public Task KeepAsync(int card) => !CanPlay || Phase != InvestigationGame.Keep && Phase != InvestigationGame.KeepTool
        ? Refuse(NextStep()) : SubmitAsync(new InvestigationMove(InvestigationMoveKind.Keep, InvestigationDeck.Where, card));

    public Task DiscardAsync(int card) => !Discarding
        ? Refuse(NextStep()) : SubmitAsync(new InvestigationMove(InvestigationMoveKind.Discard, InvestigationDeck.Where, card));

    /// <summary>
    /// Whatever kind the caller set is overwritten, so a tool move always goes out as PlayTool.
    /// </summary>
    public Task PlayToolAsync(InvestigationMove move) => !Acting
        ? Refuse(NextStep()) : SubmitAsync(move with { Kind = InvestigationMoveKind.PlayTool });

    /// <summary>
    /// The positional -1 values fill the slots a confrontation doesn't use, before the suspect and
    /// the cover.
    /// </summary>
    public Task ConfrontAsync(int suspect, int cover) => !CanConfront
        ? Refuse(NextStep()) : SubmitAsync(new InvestigationMove(InvestigationMoveKind.Confront, InvestigationDeck.Where, -1, -1, -1, suspect, cover));

    /// <summary>
    /// Every refused seal gets the too-late reason, whatever actually blocked it.
    /// </summary>
    public Task SealAsync(int culprit, int motive, int method) => !CanSeal
        ? Refuse(L.Investigation_RefuseTooLate)
        : SubmitAsync(new InvestigationMove(InvestigationMoveKind.Seal, InvestigationDeck.Where, Suspect: culprit, Value: motive, Place: method));

    public Task EndTurnAsync() => !CanEndTurn
        ? Refuse(NextStep()) : SubmitAsync(new InvestigationMove(InvestigationMoveKind.EndTurn, InvestigationDeck.Where));

    /// <summary>
    /// Status already explains why the viewer can't accuse: waiting for others, not at the table,
    /// or not accusing yet.
    /// </summary>
    public Task AccuseAsync(int culprit, int motive, int method) => !CanAccuse
        ? Refuse(Status)
        : SubmitAsync(new InvestigationMove(InvestigationMoveKind.Accuse, InvestigationDeck.Where, Suspect: culprit, Value: motive, Place: method));

    /// <summary>
    /// Off-turn the status says whose turn it is. On-turn it gives the phase prompt, unless a
    /// command is still in flight, in which case the player is told to wait.
    /// </summary>
    private string NextStep() => !MyTurn ? Status : !_busy && _online?.PendingCommand is null && _online?.IsSending != true ? PhasePrompt : L.NinetyNine_WaitPrevious;
    private Task Refuse(string text) { Alert(text); return Task.CompletedTask; }

    private async Task SubmitAsync(InvestigationMove move)
    {
        if (_local is not null)
        {
            // The viewer always sits in seat 0 of a local game, so ViewerSeat is the seat that
            // plays.
            var r = _local.Play(ViewerSeat, move);
            // A rule refusal has its own wording when InvestigationText knows the reason, and the
            // generic one otherwise.
            if (!r.Accepted) Alert(InvestigationText.Refusal(r.Reason) ?? L.NinetyNine_NotConfirmed);
            else
            {
                // The viewer's move is absorbed first, then the bots take any turns that follow
                // it.
                AbsorbLocal(r.Actions);
                StartBots();
            }
            return;
        }
        await SubmitAsync(new InvestigationAction(InvestigationActionKind.Play, move));
    }

    private async Task SubmitAsync(InvestigationAction action)
    {
        // Rechecked here because the move methods only check the game rules. A second tap while
        // busy therefore returns quietly.
        if (!CanAct || _online is null) return;
        var visit = _visit;
        _busy = true;
        Raise();
        try
        {
            var r = await _online.SubmitInvestigationAsync(action);
            // Failures are reported only when the visit and the session are still current.
            if (_visible && visit == _visit && IsCurrentSession && !r.IsSuccess)
                Alert(InvestigationText.Refusal(r.ErrorCode) ?? OnlineText.CommandError(r.ErrorCode) ?? L.NinetyNine_NotConfirmed);
        }
        catch (Exception e) { if (_visible && visit == _visit) Alert(OnlineText.Error(e)); }
        finally { if (_visible && visit == _visit) { _busy = false; Refresh(); } }
    }

    /// <summary>Cycles the notebook's mark for a suspect and says the new one.</summary>
    public void CycleSuspect(int suspect)
    {
        // Each notebook edit follows the same order: change the notebook, persist it and redraw,
        // then speak the resulting mark.
        var mark = Notebook.CycleSuspect(suspect);
        OnNotebookChanged();
        Speak(InvestigationAssist.SuspectMark(Scenario, suspect, mark));
    }

    public void SetSuspect(int suspect, int mark)
    {
        Notebook.SetSuspect(suspect, mark);
        OnNotebookChanged();
        // Speaks the mark as the notebook stored it after the change.
        Speak(InvestigationAssist.SuspectMark(Scenario, suspect, Notebook.Suspects[suspect]));
    }

    /// <summary>Rules a motive or a method in or out and says which.</summary>
    public void ToggleMotive(int motive)
    {
        // The toggle returns whether the item is now ruled out, and Ruled chooses between the
        // "out" and "in" wording.
        var ruled = Notebook.ToggleMotive(motive);
        OnNotebookChanged();
        Speak(Ruled(InvestigationText.Motive(Scenario, motive), ruled));
    }

    public void ToggleMethod(int method)
    {
        var ruled = Notebook.ToggleMethod(method);
        OnNotebookChanged();
        Speak(Ruled(InvestigationText.Method(Scenario, method), ruled));
    }

    /// <summary>Sets or clears the notebook's hunch for the current round.</summary>
    public void SetHunch(int suspect)
    {
        // The current round is passed along with the suspect. A hunch below zero afterwards means
        // it was cleared.
        Notebook.SetHunch(suspect, View?.Round ?? 0);
        OnNotebookChanged();
        Speak(Notebook.Hunch < 0 ? L.Investigation_HunchCleared : L.Investigation_HunchSet(InvestigationText.Suspect(Scenario, suspect)));
    }

    private static string Ruled(string word, bool out_) => out_ ? L.Investigation_MarkOut(word) : L.Investigation_MarkIn(word);

    /// <summary>
    /// The notebook is always announced. Local games also save the whole game, since the save
    /// includes the notebook.
    /// </summary>
    private void OnNotebookChanged()
    {
        NotebookChanged?.Invoke(Notebook);
        if (_local is not null) LocalSaved?.Invoke(LocalSave());
        Raise();
    }

    /// <summary>The notebook to persist after a change.</summary>
    public event Action<InvestigationNotebook>? NotebookChanged;

    /// <summary>
    /// Captures the game, the action counter, the notebook, guided mode and the coach steps already
    /// seen. The steps are sorted so the same set always saves in the same order.
    /// </summary>
    private InvestigationLocalSave LocalSave() => new()
    {
        Game = _local.Save(),
        Sequence = _localSequence,
        Notebook = Notebook,
        Guided = _guided,
        CoachSeen = _coachSeen.Order().ToList(),
    };

    /// <summary>A fresh practice table.</summary>
    public static InvestigationLocalSave NewPractice(int players, string rulesVersion, bool guided = false) => new()
    {
        Game = new InvestigationGame(players, null, rulesVersion).Save(),
        Notebook = InvestigationNotebook.For(Guid.NewGuid()),
        Guided = guided,
    };

    /// <param name="save">The bot game to restore.</param>
    public InvestigationGameViewModel(IUserDialogs dialogs, Action<Action> dispatch, InvestigationLocalSave save)
    {
        // Restores a local game, which leaves _online null and so makes the table local.
        _dialogs = dialogs;
        _current = () => true;
        _dispatch = dispatch;
        // A fresh viewer id for every restore. BuildLocal puts it in seat 0, so it only has to
        // stay the same for as long as this object lives.
        _viewer = Guid.NewGuid();
        _local = InvestigationGame.Restore(save.Game);
        _localSequence = save.Sequence;
        // The match id comes from the saved notebook, so a restored notebook still matches.
        _match = save.Notebook is { IsValid: true } saved ? saved.MatchId : Guid.NewGuid();
        Notebook = save.Notebook is { IsValid: true } mine ? mine : InvestigationNotebook.For(_match);
        _guided = save.Guided;
        foreach (var step in save.CoachSeen ?? []) _coachSeen.Add(step);
        // The initial view is built before Enter, and Coached records the first step so that Enter
        // can speak its hint.
        View = BuildLocal();
        Coached();
    }

    /// <summary>Starts following the game; ended with <see cref="Leave"/>.</summary>
    public void Enter()
    {
        // Leaving first drops any earlier subscription and token, so repeated Enters never
        // subscribe twice.
        Leave();
        _visible = true;
        _lifetime = new CancellationTokenSource();
        // Session changes reach Update, which dispatches a refresh.
        if (_online is not null) _online.Changed += Update;
        Refresh();
        _audioReady = Connected;
        Speak(Coach);
        // If the restored game has a bot to move, the bots play straight away.
        StartBots();
    }

    public void Leave()
    {
        _visible = false;
        _audioReady = false;
        // Bumping the visit makes every async method started before now drop its result.
        _visit++;
        // Cancelling stops the bot loop during its delay.
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        _botRunning = false;
        if (_online is not null) _online.Changed -= Update;
        // Busy is cleared unconditionally, because the visit that set it will no longer clear it
        // itself.
        _busy = false;
    }

    /// <summary>The account behind the open game changed, so the view is refreshed.</summary>
    public void AccountChanged() => Update();

    /// <summary>
    /// The session's change event runs the refresh through the supplied dispatcher.
    /// </summary>
    private void Update() => _dispatch(RefreshIfVisible);

    private void RefreshIfVisible()
    {
        // A change that arrives after Leave is ignored.
        if (_visible) Refresh();
    }

    private void Refresh()
    {
        // Once another match or viewer holds the session, the view is dropped rather than show a
        // stale table.
        if (!IsCurrentSession)
        {
            View = null;
            _audioReady = false;
            Raise();
            return;
        }
        // At the same version, only the player list is taken from the session, so seat presence
        // updates without a new snapshot replacing the view.
        if (View is not null && _online?.InvestigationSnapshot is { Version: var heldVersion } surfaced && heldVersion == Version) View = View with { Players = surfaced.View.Players };
        // Only a newer version is absorbed, so repeated change events don't repeat announcements.
        // Locally both checks skip because _online is null.
        if (_online?.InvestigationSnapshot is { Version: var seen } server && seen > Version)
        {
            Absorb(server.View);
            Version = seen;
        }
        // Set after absorbing, so anything absorbed while audio was off is shown but not spoken.
        _audioReady = Connected;
        Raise();
    }

    /// <summary>Takes a new view: raises the moments its new actions show, then speaks what changed along with the coach's hint.</summary>
    private void Absorb(InvestigationView next)
    {
        var previous = View;
        View = next;
        // Runs before the early return so the coach follows the view even when nothing is spoken.
        var coach = Coached();
        // With no earlier view, or a hidden table, there is nothing to compare against and nothing
        // is announced.
        if (previous is null || !_visible) return;
        var seen = previous.LastAction?.Sequence ?? 0;
        // New actions are those past the previous last action's sequence. For example, with a last
        // seen sequence of 10 and recent actions 9 to 13, actions 11, 12 and 13 are new.
        var recent = next.RecentActions.Where(a => a.Sequence > seen).ToArray();
        // If the recent list shows nothing newer but the last action is newer, the last action
        // alone is used.
        if (recent.Length == 0 && next.LastAction is { } last && last.Sequence > seen) recent = [last];
        // A private result counts only when its sequence is higher than the previous one, so the
        // same result is never shown twice.
        var privateResult = next.PrivateResult is { } pr && pr.Sequence > (previous.PrivateResult?.Sequence ?? 0) ? pr : null;
        foreach (var action in recent) Absorb(action, next);
        if (privateResult is not null) MomentShown?.Invoke(new InvestigationMoment(aua.nR(), Private(privateResult, next), -1));
        // Moments are still raised above, but speech and sound wait for audio to be ready and the
        // link to be up.
        if (!_audioReady || !Connected) return;
        // The recap and the new coach hint are spoken together, and an empty part is left out.
        Speak(string.Join(aua.s(), new[] { Recap(recent, privateResult, previous, next), coach }.Where(s => s.Length > 0)));
        SoundRequested?.Invoke(AdditionalGameSoundPlan.Investigation(previous, next, recent, privateResult));
    }

    /// <summary>The moment one action shows on the table, if any.</summary>
    private void Absorb(InvestigationLastActionView a, InvestigationView next)
    {
        // Only confrontations, events, seals and the start of accusations show a moment. An
        // accepted confrontation shows the naming it produced, and a refused one shows who
        // refused.
        switch (a.Kind)
        {
            case var k when k == Actions.InvestigationAccuse && a.Accepted:
                MomentShown?.Invoke(new InvestigationMoment(aua.nr(), InvestigationText.Fact(next.Scenario, new InvestigationFact(InvestigationFactKind.Liars, a.Suspect, a.Suspect2, 0, true)), a.Player));
                break;
            case var k when k == Actions.InvestigationAccuse:
                MomentShown?.Invoke(new InvestigationMoment(aua.nS(), L.Investigation_SayRefused(ShortName(a.Player)), a.Player));
                break;
            case var k when k == Actions.InvestigationRecord:
                if (a.Event is { } ev) MomentShown?.Invoke(new InvestigationMoment(Actions.InvestigationRecord, InvestigationText.Event(ev) + aua.Dn() + InvestigationText.EventHelp(ev), a.Player));
                break;
            case var k when k == Actions.InvestigationExpose:
                MomentShown?.Invoke(new InvestigationMoment(Actions.InvestigationExpose, L.Investigation_SaySealed(ShortName(a.Player)), a.Player));
                break;
            case var k when k == InvestigationGame.Accusing:
                // Seat -1 marks a moment that belongs to the whole table rather than to one seat.
                MomentShown?.Invoke(new InvestigationMoment(InvestigationGame.Accusing, L.Investigation_SayAccusing, -1));
                break;
        }
    }

    /// <summary>One read-aloud line for what arrived: the viewer's own public moves, other seats' moves under their names, a private result, and the end of the game, the call to accuse or the viewer's turn.</summary>
    private string Recap(IReadOnlyList<InvestigationLastActionView> recent, InvestigationPrivateResult? privateResult, InvestigationView previous, InvestigationView v)
    {
        var lines = new List<string>();
        // Actions are grouped by seat so that each other player's moves are read under one name.
        foreach (var group in recent.GroupBy(a => a.Player))
        {
            var own = v.Players.FirstOrDefault(p => p.SeatIndex == group.Key)?.ParticipantId == _viewer;
            // For the viewer's own seat, only the table-wide kinds are read, because the viewer's
            // other moves are covered by the private result. Other seats have every action read.
            var turn = group.Where(a => !own || a.Kind == Actions.InvestigationRecord || a.Kind == InvestigationGame.Accusing || a.Kind == aua.pr()).Select(a => Public(a, v)).Where(s => s.Length > 0).ToArray();
            if (turn.Length > 0) lines.Add(own ? string.Join(aua.s(), turn) : L.Race_BriefPlayer(ShortName(group.Key), string.Join(L.Common_ListSeparator, turn)));
        }
        if (privateResult is not null) lines.Add(Private(privateResult, v));
        // Only one closing line is added: the end of the game with the truth, the call to accuse
        // when accusing has just begun and the viewer still can, or the start of the viewer's
        // turn.
        if (v.Status == MatchStatus.Completed && previous.Status != MatchStatus.Completed) lines.Add($"{Status}{aua.s()}{TruthLine}");
        else if (v.Status == InvestigationGame.Accusing && previous.Status != InvestigationGame.Accusing && v.MyAccusation is null && ViewerSeat >= 0 && !Withdrawn) lines.Add(L.Investigation_PromptAccuse);
        else if (MyTurn && (previous.TurnPlayerId != _viewer || previous.Status != MatchStatus.Active)) lines.Add(L.Investigation_YourTurn(v.Round, RoundsEach));
        return string.Join(aua.s(), lines);
    }

    /// <summary>A card that isn't among the public facts yet.</summary>
    private bool Unproven(InvestigationFactCardView c) => View!.PublicFacts.All(f => f.Id != c.Id);

    /// <summary>A seat's name followed by what's spoken about it.</summary>
    private string SeatSummary(InvestigationPlayerView p) => ShortName(p.SeatIndex) + aua.Dn() + SeatSpoken(p);

    /// <summary>Numbers the local table's new actions, keeps the last 64, and takes the resulting view.</summary>
    private void AbsorbLocal(IReadOnlyList<InvestigationLastActionView> actions)
    {
        // Each action gets the next number. For example, with _localSequence at 63, two new
        // actions become 64 and 65.
        foreach (var action in actions) _localRecent.Add(action with { Sequence = ++_localSequence });
        // Only the newest 64 actions are kept, so the list and the save stay bounded.
        if (_localRecent.Count > 64) _localRecent.RemoveRange(0, _localRecent.Count - 64);
        // The version goes up on every local change, just as a new server snapshot would.
        Version++;
        Absorb(BuildLocal());
        // The game is saved after every accepted move, the bots' moves included.
        LocalSaved?.Invoke(LocalSave());
        Raise();
    }

    /// <summary>The view of the local table for the viewer, who sits in seat 0.</summary>
    private InvestigationView BuildLocal()
    {
        // Seat 0 is the viewer and every other seat is a bot with an id made from its seat number.
        // The game's Project fills in each seat's details from the table.
        var players = Enumerable.Range(0, _local.PlayerCount).Select(seat => _local.Project(new InvestigationPlayerView(
            seat == 0 ? _viewer : BotId(seat), seat, seat != 0, true, _local.IsOut(seat), 0, 0, 0, 0, 0, 0, false, false, false, 0, false,
            seat == 0 ? L.Common_You : L.NinetyNine_Bot(seat)))).ToArray();
        // Finished comes before accusing, and accusing before the ordinary in-play status.
        var status = _local.Finished ? MatchStatus.Completed : _local.IsAccusing ? InvestigationGame.Accusing : MatchStatus.Active;
        // A turn player is named only while in play. The newest renumbered action serves as the
        // last action.
        return _local.View(_match, status, _viewer, 0, players, status == MatchStatus.Active ? players[_local.CurrentPlayer].ParticipantId : null, null, _localRecent.LastOrDefault(), [.. _localRecent]);
    }

    /// <summary>
    /// Ids differ from seat to seat because the seat number is the first field.
    /// </summary>
    private static Guid BotId(int seat) => new(seat, 0, 0, new byte[8]);

    /// <summary>The bots play one move at a time with a pause between moves; while the table accuses, each bot that hasn't accused yet does.</summary>
    private async void StartBots()
    {
        // Only for a local game that is visible, entered, and has no loop already running.
        if (_local is null || _botRunning || !_visible || _lifetime is null) return;
        _botRunning = true;
        var cancellation = _lifetime.Token;
        try
        {
            while (!cancellation.IsCancellationRequested && !_local.Finished)
            {
                int player;
                if (_local.IsAccusing)
                {
                    // While accusing, the first bot seat from 1 upward that hasn't accused yet
                    // goes next. If none is left, the loop stops and the viewer accuses.
                    player = Enumerable.Range(1, _local.PlayerCount - 1).FirstOrDefault(p => !_local.HasAccused(p), -1);
                    if (player < 0) break;
                }
                else
                {
                    // The loop stops on the viewer's turn. SubmitAsync starts it again after the
                    // viewer's next accepted move.
                    if (_local.CurrentPlayer == 0) break;
                    player = _local.CurrentPlayer;
                }
                // Cancelling during this delay throws OperationCanceledException, which the catch
                // below absorbs.
                await Task.Delay(BotDelay, cancellation);
                if (cancellation.IsCancellationRequested || !_visible) break;
                var r = _local.Play(player, InvestigationBot.Choose(_local, player));
                // A refused bot move ends the loop instead of retrying it forever.
                if (!r.Accepted) break;
                // Bot moves go through the same path as the viewer's, so they are numbered,
                // announced and saved.
                AbsorbLocal(r.Actions);
            }
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
        finally { if (!cancellation.IsCancellationRequested) _botRunning = false; }
    }

}
