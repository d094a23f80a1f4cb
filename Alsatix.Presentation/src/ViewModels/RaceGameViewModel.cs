/*
 * Runs a Ludo or Snakes race table either locally, against bots or on one device, or online from
 * session snapshots. It turns game state into spoken and displayed text. The offline constructor
 * builds a game that is driven through ExecuteLocalAsync and ExecuteBotTurnsAsync; the online
 * constructor keeps only the latest server view, sends actions with SubmitOnlineActionAsync and
 * rebuilds from Changed events in RenderOnline. Almost every query property branches on IsOnline,
 * reading either the snapshot view or the local game. ActivateAsync and Deactivate bracket a
 * lifetime token source, and async work compares its captured source by reference to notice that
 * the page was left or reopened. Piece animations go through the PlayLudoAsync hook and block
 * input while they run.
 */
namespace Alsatix.Presentation.ViewModels;

using System.Collections.Concurrent;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.RaceGames;
using L = Alsatix.Localization.L;
using RaceAction = Alsatix.RaceGames.RaceAction;
using RaceLastActionView = Alsatix.Contracts.RaceLastActionView;

public sealed partial class RaceGameViewModel : ObservableViewModel, ITableSpeech
{
    /// <summary>
    /// Kept oldest first, and every method that appends trims it back to 80 entries; History shows
    /// only the newest slice, in reverse.
    /// </summary>
    private readonly List<string> _history = [];
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// Called once per CreateGame, so each new local game gets its own die; the online constructor
    /// never uses it to build a game.
    /// </summary>
    private readonly Func<IRaceDie> _dice;
    /// <summary>
    /// Paces the bot turns; it is called with the lifetime token, so leaving the page ends a
    /// pending wait at once.
    /// </summary>
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    /// <summary>
    /// Both defaults are neutral: the session check always passes and dispatch runs the action
    /// inline. Only the online constructor can replace them.
    /// </summary>
    private readonly Func<bool> _isCurrentSession = () => true;
    private readonly Action<Action> _dispatch = action => action();
    private readonly bool _boardRockets;
    private readonly bool _colourSixPlays;
    private readonly bool _seatedColours;
    private readonly PlatformSession? _online;
    private readonly Guid? _matchId;
    private readonly Guid? _viewerId;
    /// <summary>
    /// Non-null exactly while the page is active. Async methods capture it before awaiting and
    /// compare by reference afterwards, because a Deactivate followed by a new ActivateAsync must
    /// not let old work speak or act on the new visit.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    /// <summary>
    /// _busy is held during bot turns and online sends; _dialog is held while a confirmation dialog
    /// is open. Both make CanRoll, CanIssueOnline and the piece handlers refuse input.
    /// </summary>
    private bool _busy, _dialog;
    /// <summary>
    /// Bumped on activate, deactivate and new game. It is part of PieceActionStamp, so a stamp
    /// taken during an earlier visit can never match again.
    /// </summary>
    private int _pieceVisit;
    private RaceGame? _game;
    private RaceView? _view;
    /// <summary>
    /// The highest server action sequence already loaded or spoken. RenderOnline speaks only
    /// actions above it, so a snapshot that repeats old actions stays silent.
    /// </summary>
    private long _lastActionSequence;
    /// <summary>
    /// Compared by value when the server's last action carries sequence 0, which leaves the
    /// sequence check with nothing to go on.
    /// </summary>
    private RaceLastActionView? _lastOnlineAction;
    /// <summary>
    /// Set once, by RenderOnline, when the session stops matching this match and viewer. From then
    /// on IsCurrentSession stays false for this instance, even if the snapshot later matches again.
    /// </summary>
    private bool _invalidated;
    private bool _leaveRequested;
    /// <summary>
    /// Set while disconnected. The first newer snapshot after that is then spoken without
    /// animating, because pieces may have moved through several unseen actions.
    /// </summary>
    private bool _skipNextOnlinePlayback;
    private CancellationTokenSource? _playbackCancellation;
    private LudoPlayback? _presentation;
    private string _lastAction = L.Race_NoRoll;
    /// <summary>
    /// Starts at -1, so the first snapshot of any version counts as newer. Offline it stays -1 and
    /// only fills a slot in PieceActionStamp.
    /// </summary>
    private long _onlineVersion = -1;
    /// <summary>
    /// The connection status last seen by RenderOnline. A change is spoken only when it means
    /// trouble, and an unchanged status is not spoken again.
    /// </summary>
    private string _connectionNotice = "";
    private bool BriefSpeech => Kind == RaceGameKind.Ludo;
    /// <summary>
    /// The order matters: a roll offer wins over everything else outside the opening colour rolls,
    /// then the short die reminder for the viewer's own pending move, then the full RollText.
    /// </summary>
    public string DieSpeech
    {
        get
        {
            if (CanRoll && !OpeningRolls) return L.Race_Roll;
            if (AwaitingMove && OwnTurn && !Completed && !Preparing)
                return L.Race_DieShort(GameNumberSpeech.Dice(DieValue));
            return RollText;
        }
    }
    // The compact announcement of a batch of actions. The viewer's own
    // opening roll is returned apart, so it can be spoken as the dice
    // land; the rest follows as one block, and past four actions the
    // middle is collapsed.
    private (string Roll, string Remainder) ActionSpeech(
        IReadOnlyList<RaceLastActionView> actions,
        IReadOnlyList<RaceTokenView> priorTokens,
        IReadOnlyList<RaceTokenView> currentTokens,
        Func<RaceLastActionView, bool> own,
        bool rewardsCapture,
        bool alwaysMention,
        string? full)
    {
        // Only the first action can give the separate roll text. Any later roll, even the viewer's
        // own, is folded into the block.
        string roll = "";
        var pieces = new List<string>();
        for (var i = 0; i < actions.Count; i++)
        {
            var action = actions[i];
            var mine = own(action);
            var moved = ActionSpeech(action, mine);
            // Actions without dice, such as readiness or a colour choice, are added whole and skip
            // the roll and move split.
            if (moved is not null) { pieces.Add(moved); continue; }
            (var rolled, var moves) = ActionSpeech(action, mine, rewardsCapture);
            // The viewer's opening roll is held back so it can be spoken on landing; the move that
            // roll caused still joins the block.
            if (i == 0 && mine && rolled.Length > 0)
            {
                roll = rolled;
                if (moves.Length > 0) pieces.Add(moves);
                continue;
            }
            var action_ = string.Join(L.Common_ListSeparator, new[] { rolled, moves }.Where(s => s.Length > 0));
            // Roll and move are joined with the list separator. Another player's action is wrapped
            // with that player's name; the viewer's own stands alone.
            if (action_.Length > 0) pieces.Add(mine ? action_ : L.Race_BriefPlayer(PlayerName(action.Player), action_));
        }
        // Example with six pieces: pieces 0 and 1 stay, pieces 2 to 4 become one skipped notice
        // counting 6 − 3 = 3, and piece 5 ends the list. The notice is trimmed of surrounding
        // spaces and the listed separator characters, so it joins cleanly.
        if (pieces.Count > 4)
        {
            var collapsed = new List<string> { pieces[0], pieces[1], L.Race_SkippedMoves(pieces.Count - 3).Trim(' ', '؛', ';') };
            collapsed.Add(pieces[^1]);
            pieces = collapsed;
        }
        // Captures are added after the collapse, so a capture made in the skipped middle is still
        // spoken.
        var inform = ActionSpeech(priorTokens, currentTokens);
        if (inform.Length > 0) pieces.Add(inform);
        // A full closing sentence, such as the final status or the next player's turn, takes the
        // place of the short your-turn notice.
        if (full is { Length: > 0 }) pieces.Add(full);
        else if (alwaysMention) pieces.Add(L.Race_YourTurnShort);
        // Each piece is tidied and the pieces are joined with ". ", with one final period. No
        // pieces gives an empty string, and callers treat that as nothing to say.
        return (roll, pieces.Count == 0 ? "" : string.Join(". ", pieces.Select(Tidy)) + ".");
    }
    /// <summary>
    /// Strips whitespace and trailing periods, so joining with ". " never doubles a period.
    /// </summary>
    static string Tidy(string text) => text.Trim().TrimEnd('.');
    // One action in compact form: the roll, and the move it made.
    private (string Roll, string Cost) ActionSpeech(RaceLastActionView action, bool own, bool rewardsCapture)
    {
        var die = GameNumberSpeech.Dice(action.Die);
        // Only roll kinds speak the die. A plain Move action reuses a die that has already been
        // announced, so it contributes just the move.
        var following = action.Kind is nameof(RaceActionKind.Roll) or nameof(RaceActionKind.GoldenRoll) or nameof(RaceActionKind.ColourRoll);
        var roll = action.Kind == nameof(RaceActionKind.GoldenRoll) ? L.Race_Golden : "";

        if (action.Token is { } moved)
        {
            // The piece owner can differ from the acting seat, as when a team partner's piece is
            // moved. Only then is the piece prefixed with its short colour; for example, seat 1
            // moving seat 3's first piece names it with seat 3's colour and the number 1.
            var owner = action.TokenPlayer ?? action.Player;
            var piece = (owner == action.Player ? "" : ShortColourName(ColourOf(owner)) + " ") + (moved + 1);
            var moves = (action.Kind is nameof(RaceActionKind.Rocket) or nameof(RaceActionKind.RocketMove)
                ? L.Race_RocketMoved + L.Common_ListSeparator : "")
                + L.Race_BriefPiece(piece, ShortPosition(owner, action.To));
            // && binds tighter than ||, so this reads: a capture that the rules reward, and that
            // is not a Rocket action, or a move that earns the home bonus text.
            var bonus = action.Captured > 0 && rewardsCapture && action.Kind != nameof(RaceActionKind.Rocket)
                || LandingProtectionText(action.To, action.Kind).Length > 0;
            var cost = bonus ? moves + L.Common_ListSeparator + L.Race_BriefBonus : moves;
            return (following ? roll + die : "", cost);
        }

        // No piece moved: a roll again, or a roll with no move.
        if (!following) return ("", "");
        return (roll + action.RollAgain switch
        {
            true when own => L.Race_BriefAgain(die),
            true => L.Race_BriefAgainOther(die),
            _ when action.NoMove => L.Race_BriefNoMove(die),
            _ => die
        }, "");
    }

    // The announcement for actions with no dice to speak: readiness,
    // declining, withdrawal, a third six, a colour choice or a starting six.
    private string? ActionSpeech(RaceLastActionView action, bool own)
    {
        // The checks run in order, so a third six is reported even on a kind that also matches a
        // later branch. A colour roll other than a six returns null, and the caller then speaks it
        // as an ordinary roll.
        var name = PlayerName(action.Player);
        if (action.Kind == nameof(RaceActionKind.Ready))
            return L.Race_PlayerReady(name);
        if (action.Kind == nameof(RaceActionKind.Decline))
            return own ? L.Race_YouDeclined : L.Race_PlayerDeclined(name);
        if (action.Kind == nameof(RaceActionKind.Resign))
            return own ? L.Race_YouWithdrew : L.Race_PlayerWithdrew(name);
        if (action.ThirdSix)
            return L.Race_ThirdSix(name, GameNumberSpeech.Six);
        if (action.Kind == nameof(RaceActionKind.ChooseColour) && action.ChosenColour is { } chosen)
            return ColourSpeech(action.Player, chosen, own);
        if (action.Kind == nameof(RaceActionKind.ColourRoll) && action.Die == 6)
            return (SeatedColours ? own ? L.Race_StartSixOwn : L.Race_StartSix(name)
                : own ? L.Race_ChooseColorSentence : L.Race_ChoosingColor(name)).Trim();
        return null;
    }

    // Pieces sent back to base since the previous announcement.
    private string ActionSpeech(IReadOnlyList<RaceTokenView> prior, IReadOnlyList<RaceTokenView> current)
    {
        // ToDictionary throws if the prior list holds the same player and piece number twice. A
        // piece counts as captured only if it was on the board (progress 0 or more) before and is
        // in base (negative) now; pieces missing from the prior list are ignored.
        var before = prior.ToDictionary(t => (t.Player, t.Number), t => t.Progress);
        var captured = current.Where(t => t.Progress < 0
            && before.TryGetValue((t.Player, t.Number), out var p) && p >= 0)
            .Select(t => L.Race_BriefCaptured(ShortColourName(ColourOf(t.Player)) + " " + (t.Number + 1)));
        return string.Join(L.Common_ListSeparator, captured);
    }

    /// <summary>
    /// One identity per seat, from 0 up to PlayerCount − 1.
    /// </summary>
    public IEnumerable<TablePlayerIdentity> TablePlayers => Enumerable.Range(0, PlayerCount).Select(SeatIdentity);
    public TablePlayerIdentity SeatIdentity(int seat)
    {
        // Offline there is no view, so display name, country and champion are null and only the
        // offline seat name is used. Online every other seat gets a numbered name here, not its
        // display name.
        var player = _view?.Players.FirstOrDefault(candidate => candidate.SeatIndex == seat);
        var display = player?.DisplayName;
        var country = player?.CountryCode;
        var name = !IsOnline ? PlayerName(seat)
            : (player?.ParticipantId == _viewerId ? L.Common_You : L.Race_Player(seat + 1));
        return TablePlayerIdentity.Create(display, country, name,
            IsOnline && player?.ParticipantId == _viewerId, PlayerName(seat), player?.Champion)
            // The identity carries the seat's play colour, hidden while
            // colours are still being chosen or the match is preparing.
            with { PlayColour = ChoosingColours || Preparing ? null : ShortColourName(ColourOf(seat)) };
    }
    /// <summary>
    /// Ludo only. For every seat and progress 0 to 55, the full position text is paired with its
    /// spoken form, and each token's detailed text with its plain one. Snakes gives no pairs.
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> SpeechPhrases =>
        Kind == RaceGameKind.Ludo
            ? Enumerable.Range(0, PlayerCount).SelectMany(Phrases)
                .Concat(Tokens.Select(Phrase))
            : [];
    // The game history as read when reviewing it.
    public string SpokenHistory => TableSpeech.SpeechText(this, History);
    /// <summary>
    /// The playback started by the latest online render. It stays completed when nothing is
    /// playing.
    /// </summary>
    public Task PresentationTask { get; private set; } = Task.CompletedTask;
    public RaceGameViewModel(RaceGameKind kind, int players, bool againstBots,
        IUserDialogs dialogs, Func<IRaceDie>? dice = null, Func<TimeSpan, CancellationToken, Task>? delay = null,
        bool boardRockets = false, bool colourSixPlays = true, bool seatedColours = true)
    {
        // Kind and PlayerCount must be set before CreateGame, which reads both and, through
        // BoardRockets, _boardRockets.
        Kind = kind; PlayerCount = players; AgainstBots = againstBots;
        _dialogs = dialogs; _dice = dice ?? (() => new RandomRaceDie()); _delay = delay ?? Task.Delay;
        _boardRockets = boardRockets;
        _colourSixPlays = colourSixPlays;
        // Seated colours are honoured only when the colour-six rule is also on.
        _seatedColours = seatedColours && colourSixPlays;
        Game = CreateGame();
        RollCommand = new(RollAsync, null, null, false);
        NewGameCommand = new(NewGameAsync);
        ReadStateCommand = new(ReadStateAsync);
        // Both constructors build the online commands, because RaiseAll refreshes them in either
        // mode. Offline their CanExecute checks stay false except for Leave, whose handler returns
        // at once when not online.
        InitializeOnlineCommands();
    }

    public RaceGameViewModel(PlatformSession online, IUserDialogs dialogs, Func<bool>? isCurrentSession = null, Action<Action>? dispatch = null)
    {
        // An online table needs a race snapshot at construction and throws without one. No local
        // game is ever created, so Game throws in this mode, and every member checks IsOnline
        // before touching it.
        var snapshot = online.RaceSnapshot ?? throw new ArgumentException(L.Errors_NoMatch, nameof(online));
        _online = online;
        _view = snapshot.View;
        _onlineVersion = snapshot.Version;
        _matchId = _view.MatchId;
        _viewerId = _view.ViewerId;
        IsSpectator = online.IsSpectating;
        // The game kind comes from the view's rules version, not from a caller argument.
        Kind = OnlineRaceRules.IsSnakes(_view.RulesVersion) ? RaceGameKind.Snakes : RaceGameKind.Ludo;
        PlayerCount = _view.PlayerCount;
        _dialogs = dialogs; _dice = () => new RandomRaceDie(); _delay = Task.Delay;
        _isCurrentSession = isCurrentSession ?? _isCurrentSession;
        _dispatch = dispatch ?? _dispatch;
        RollCommand = new(RollAsync, null, null, false);
        NewGameCommand = new(NewGameAsync);
        ReadStateCommand = new(ReadStateAsync);
        InitializeOnlineCommands();
        // Loaded last, once the viewer id is known, so the history names the viewer's own actions
        // in the first person.
        LoadHistory();
    }

    public bool BoardRockets
        => IsOnline ? OnlineRaceRules.HasBoardRockets(_view?.RulesVersion) : _boardRockets;
    public RaceGameKind Kind { get; }
    public int PlayerCount { get; }
    public bool AgainstBots { get; }
    public RaceGame Game
    {
        // Throws when there is no local game, which is always the case online.
        get => _game ?? throw new InvalidOperationException();
        private set => _game = value;
    }
    public bool IsActive => _lifetime is not null;
    /// <summary>
    /// Also busy while a piece animation plays or the session is still sending a command.
    /// </summary>
    public bool IsBusy => _busy || IsPresenting || (_online?.IsSending ?? false);
    /// <summary>
    /// Offline against bots, every seat except 0 is a bot; once a winner exists no bot plays.
    /// </summary>
    public bool IsBotTurn => !IsOnline && AgainstBots && CurrentPlayer != 0 && Winner is null;
    public AsyncCommand RollCommand { get; }
    public AsyncCommand NewGameCommand { get; }
    public AsyncCommand ReadStateCommand { get; }
    public event Action<string>? AnnouncementRequested;
    public event Action<string>? AlertRequested;
    public event Action? BoardChanged;
    // Fires just before a roll is made or sent, with the player who is
    // rolling.
    public event Action<int>? RollStarting;
    public string LastAction => _lastAction;
    public string History => _history.Count == 0 ? L.Race_EmptyHistory
        : string.Join(Environment.NewLine, _history.TakeLast(IsOnline ? 64 : 8).Reverse());
    public string ModeDescription => (IsOnline ? L.Race_Online : AgainstBots ? L.Race_PracticeBots : L.Race_OneDevice) + " • " + (PlayerCount == 2 ? L.Race_TwoPlayers : L.Race_FourPlayers);
    public string Status
    {
        get
        {
            // During an animation the status names the acting player from the playback plan.
            if (IsPresenting) return L.Race_Presenting(_presentation!.ActingPlayer);
            if (!IsOnline)
            {
                var winner = Winner;
                if (winner is null) return (AgainstBots && CurrentPlayer == 0 ? L.Race_YourTurn : L.Race_Turn(PlayerName(CurrentPlayer))) + DiceInstruction;
                return AgainstBots && winner == 0 ? L.Race_Won : L.Race_Winner(PlayerName(winner.Value));
            }
            return OnlineStatus;
        }
    }
    /// <summary>
    /// Spectators never have their own turn. Offline, any turn that is not a bot's is treated as
    /// the user's, so on one device every seat counts as own.
    /// </summary>
    bool OwnTurn => !IsSpectator && (IsOnline ? _view?.TurnPlayerId == _viewerId : !IsBotTurn);
    // The instruction for the player whose turn it is.
    public string Prompt => IsPresenting ? ""
        : IsCurrentSession && !Preparing && !Completed && !Withdrawn
            ? OwnTurn
                ? (OpeningRolls ? ColourInstruction
                    : AwaitingMove ? PendingDice.Count > 1 ? DiceInstruction : ""
                    : CollectingRolls ? DiceInstruction : "").TrimStart(' ', '•')
                : ""
            : Status;
    public string RollPrompt => CanRoll ? L.Race_Roll
        : AwaitingMove && OwnTurn && !Completed && !Preparing
            ? L.Race_ChoosePiece
            : "";
    public TableResult? Result
    {
        get
        {
            // Null until the match is over and no animation remains. A cancelled match and a
            // finish with no winner both end without a verdict.
            if (IsPresenting || !IsCurrentSession || !Completed) return null;
            if (IsOnline && _view!.Status == ViewStatus.Cancelled) return new(TableOutcome.Ended, Status);
            if (Winner is not { } winner) return new(TableOutcome.Ended, "");
            // In team play, seats of equal parity are partners. For example, a viewer in seat 2
            // counts a win by seat 0 as their team's, unless the viewer withdrew.
            var won = !IsOnline ? winner == 0
                : TeamPlay ? ViewerPlayer % 2 == winner % 2 && !Withdrawn
                : _view!.WinnerId == _viewerId;
            // The first argument says whether the viewer took part: online a seated non-spectator,
            // offline only a game against bots.
            return TableResult.For(IsOnline ? !IsSpectator && ViewerPlayer >= 0 : AgainstBots, won,
                won ? TeamPlay ? L.Race_YourTeamWon : ""
                : TeamPlay ? L.Race_TeamWinner(PlayerName(winner)) : L.Race_WinnerPlain(PlayerName(winner)));
        }
    }
    // The turn as announced, noting first when play is disconnected.
    public string TurnAnnouncement => !IsPresenting
        ? (IsCurrentSession
            ? (IsOnline && !Connected ? L.Race_DisconnectedState : "") + TurnDescription
            : Status)
        : Status;
    /// <summary>
    /// The viewer's own turn means seat 0 against bots offline, or the viewer's seat online. On one
    /// device every turn is announced by player name.
    /// </summary>
    string TurnDescription => !Preparing && !Completed
        ? !(IsOnline ? CurrentPlayer == ViewerPlayer : AgainstBots && CurrentPlayer == 0)
            ? L.Race_TurnSentence(PlayerName(CurrentPlayer))
            : L.Race_YourTurnSentence
        : Status;
    // The seat whose pieces this player reads and moves: in a team game,
    // the partner whose move it is.
    public int AccessiblePlayer => IsSpectator ? Math.Max(0, CurrentPlayer)
        : !IsOnline ? AgainstBots ? 0 : Game.MovingPlayer
        : !TeamPlay || CurrentPlayer != ViewerPlayer ? ViewerPlayer
        : _view?.MovingPlayer ?? ViewerPlayer;
    // The dice area tells the player what pressing it does, or what is
    // being waited for.
    public string RollText => Completed || IsSpectator ? IsSpectator ? L.Race_SpectatorDie(GameNumberSpeech.Dice(DieValue)) : L.Race_Ended
        : Preparing ? L.Race_AwaitReady : IsBotTurn ? IsOnline ? L.Race_PlayerPlaying(PlayerName(CurrentPlayer)) : L.Race_BotPlaying
        : OpeningRolls ? CanChooseColour ? L.Race_ChooseColor : ColourChooser is null ? IsOnline && CurrentPlayer != ViewerPlayer ? L.Race_AwaitTurn : SeatedColours ? L.Race_RollStart : L.Race_RollColor : L.Race_AwaitColor
        : AwaitingMove ? L.Race_DieChoose(GameNumberSpeech.Dice(DieValue))
        : IsOnline && CurrentPlayer != ViewerPlayer ? L.Race_AwaitTurn : L.Race_Roll;
    /// <summary>
    /// A dash stands in for the die face until the first roll.
    /// </summary>
    public string DieText => RollCount == 0 ? "—" : DieValue.ToString();
    public string DieDescription =>
        RollCount == 0 ? L.Race_Unrolled : GameNumberSpeech.Dice(DieValue);
    // The dice still to be spent this turn.
    public IReadOnlyList<int> PendingDice => IsOnline ? _view?.PendingDice ?? [] : Game.PendingDice;
    /// <summary>
    /// Dice are stored but no move is awaited yet, as when sixes are being collected before a move.
    /// </summary>
    public bool CollectingRolls => !AwaitingMove && PendingDice.Count > 0;
    /// <summary>
    /// The first pending die is the one in play, and the rest are listed as what follows. For
    /// example, pending dice 6 and 3 give the instruction for the current die value and then
    /// mention 3.
    /// </summary>
    string DiceInstruction => OpeningRolls ? ColourInstruction : AwaitingMove
        ? L.Race_DiceInstruction(GameNumberSpeech.Dice(DieValue)) +
            (PendingDice.Count > 1 ? L.Race_NextDice(string.Join(L.Race_ThenList,
                PendingDice.Skip(1).Select(GameNumberSpeech.Dice))) : "")
        : CollectingRolls ? L.Race_SixRollAgain(GameNumberSpeech.Six) : L.Race_RollInstruction;
    public string StateDescription => IsPresenting ? L.Race_WaitPresentation(Status)
        : $"{Status}. {LastAction} {ConnectionStatus} " + string.Join(". ", Tokens.Select(t => t.Description));
    public IReadOnlyList<int>? Colours => IsOnline ? _view?.Colours : (Game as LudoGame)?.Colours;
    /// <summary>
    /// Snakes has no colour mapping, so a seat's colour index is the seat number itself.
    /// </summary>
    public int ColourOf(int player) => Kind == RaceGameKind.Ludo
        ? LudoBoard.ColourIndex(player, PlayerCount, Colours) : player;
    /// <summary>
    /// Online, the opening colour rolls count only while the match is active, not during
    /// preparation.
    /// </summary>
    public bool OpeningRolls => Kind == RaceGameKind.Ludo && (IsOnline
        ? _view?.ChoosingColours == true && _view.Status == ViewStatus.Active
        : (Game as LudoGame)?.ChoosingColours == true);

    public bool SeatedColours => Kind == RaceGameKind.Ludo
        && (IsOnline ? OnlineRaceRules.SeatsColours(_view?.RulesVersion) : Game.SeatedColours);
    /// <summary>
    /// Colours are chosen only when opening rolls run without seated colours; with seated colours
    /// the opening roll only starts play.
    /// </summary>
    public bool ChoosingColours => OpeningRolls && !SeatedColours;
    public bool ColoursFixedFromStart => Kind == RaceGameKind.Ludo
        && (IsOnline ? !OnlineRaceRules.ChoosesColours(_view?.RulesVersion) : SeatedColours);
    public int? ColourChooser => IsOnline ? _view?.ColourChooser : (Game as LudoGame)?.ColourChooser;
    public IReadOnlyList<int> AvailableColours => (IsOnline
        ? _view?.AvailableColours : (Game as LudoGame)?.AvailableColours) ?? [];
    /// <summary>
    /// Online, the viewer must be the chooser and the turn holder, and able to send. Offline, the
    /// chooser must be the current seat, outside a bot turn, with no other work or dialog in
    /// progress.
    /// </summary>
    public bool CanChooseColour => ColourChooser is { } chooser && !IsPresenting &&
        (IsOnline ? CanIssueOnline && chooser == ViewerPlayer && _view!.TurnPlayerId == _viewerId
            : IsActive && !_busy && !_dialog && !IsBotTurn && chooser == CurrentPlayer);
    public IReadOnlyDictionary<int, int> Jumps => SnakesGame.JumpsFor(IsOnline
        ? OnlineRaceRules.SnakesBoard(_view?.RulesVersion) : Game.SnakesBoard);
    // Whether a piece that reaches home is rewarded with an extra turn.
    public bool RewardsHome => IsOnline
        ? OnlineRaceRules.RewardsHome(_view?.RulesVersion) : Game.HomeBonus;
    public bool ColourSixPlays => IsOnline ? OnlineRaceRules.ColourSixPlays(_view?.RulesVersion) : Game.ColourSixPlays;
    public async Task ChooseColourAsync(int colour)
    {
        if (!IsActive) return;
        // An unavailable colour, or a press at the wrong moment, just re-announces the status.
        if (!CanChooseColour || !AvailableColours.Contains(colour)) { Announce(Status); return; }
        if (IsOnline)
        {
            await SubmitOnlineActionAsync(new(Alsatix.Contracts.RaceActionKind.ChooseColour, Colour: colour));
            return;
        }
        var token = _lifetime!.Token;
        // The cast holds because a chooser exists only for a Ludo game.
        await ExecuteLocalAsync(() => ((LudoGame)Game).ChooseColour(colour), nameof(RaceActionKind.ChooseColour), token);
        // After a local choice, any bot seats take their turns straight away.
        await ExecuteBotTurnsAsync(token);
    }
    /// <summary>
    /// Offline, a fresh list is built on every read, so callers that compare before and after must
    /// keep the earlier list.
    /// </summary>
    public IReadOnlyList<RaceTokenView> Tokens => IsOnline ? OnlineTokens : [.. Game.Tokens.Select(Token)];
    public string SummaryDescription => Kind != RaceGameKind.Snakes
        ? string.Join(L.Common_ListSeparator, Tokens.GroupBy(t => t.Player).Select(Summary)) + "."
        : string.Join(L.Common_ListSeparator, Tokens.Select(Description)) + ".";
    // Offline seats are You, the bots or numbered players; online seats
    // are named by their participants' display names.
    public string PlayerName(int player)
    {
        if (!IsOnline) return AgainstBots ? player == 0 ? L.Common_You : L.Race_Bot(player) : L.Race_Player(player + 1);
        return DisplayName(player);
    }
    /// <summary>
    /// Any index outside 0 to 2 is named blue.
    /// </summary>
    public static string ColourName(int colour) => colour switch { 0 => L.Race_Red, 1 => L.Race_Green, 2 => L.Race_Yellow, _ => L.Race_Blue };
    public static string ShortColourName(int colour) => colour switch { 0 => L.Race_ShortRed, 1 => L.Race_ShortGreen, 2 => L.Race_ShortYellow, _ => L.Race_ShortBlue };
    public string PieceDescription(int player, int number, int progress, bool legal)
    {
        var colour = ShortColourName(ColourOf(player));
        // Ludo progress reads as: -1 in base, 56 home, 51 to 55 the home lane, and 0 to 50 the
        // shared track, shown as the board square TrackIndex + 1 with a safe-square note. Snakes
        // progress 0 is before the start.
        var position = Kind != RaceGameKind.Ludo
            ? progress == 0 ? L.Race_BeforeStart : L.Race_At(progress)
            : progress == -1 ? L.Race_InBase
            : progress == 56 ? L.Race_InHome
            : progress >= 51
            ? L.Race_InHomeLane : L.Race_At(LudoBoard.TrackIndex(player, progress, PlayerCount, Colours) + 1) +
                (LudoGame.IsSafe(LudoBoard.TrackIndex(player, progress, PlayerCount, Colours)) ? L.Race_SafeSuffix : "");
        // The rocket note applies only on the track, progress 0 to 50.
        if (BoardRockets && progress is >= 0 and <= 50 && LudoGame.IsRocketSquare(LudoBoard.TrackIndex(player, progress, PlayerCount, Colours)))
            position += L.Race_RocketSuffix;
        // Ludo pieces are numbered from 1 after the colour; Snakes has one piece per seat, so only
        // the colour is shown.
        return (Kind != RaceGameKind.Ludo ? colour + " " : $"{colour} {number + 1} ") + position + (legal ? L.Race_AvailableSuffix : "");
    }
    /// <summary>
    /// The spoken form drops distances. For example, progress 40 adds sixteen remaining steps (56 −
    /// 40), and progress 53 in the home lane is three away.
    /// </summary>
    public string PositionDescription(int player, int progress, bool spoken = false) => Kind != RaceGameKind.Ludo
        ? progress == 0 ? L.Race_Outside : L.Race_Square(progress)
        : progress == -1 ? ChoosingColours ? L.Race_BaseChoosing : L.Race_BasePosition(GameNumberSpeech.Six, LudoBoard.StartSquare(player, PlayerCount, Colours))
        : progress == 56 ? L.Race_ReachedHome
        : progress >= 51 ? spoken ? L.Race_HomeLane : L.Race_HomeLaneDistance(56 - progress)
        : L.Race_Square(LudoBoard.TrackIndex(player, progress, PlayerCount, Colours) + 1) +
            (LudoGame.IsSafe(LudoBoard.TrackIndex(player, progress, PlayerCount, Colours)) ? L.Race_SafePositionSuffix : "") +
            (spoken ? "" : L.Race_StepsRemaining(56 - progress));
    public IReadOnlyList<(int Player, int Number, string Description)> MoveChoices
    {
        get
        {
            // Snakes and stale sessions offer no choices.
            if (Kind != RaceGameKind.Ludo || !IsCurrentSession) return [];
            var tokens = Tokens;
            var legalTokens = tokens.Where(token => token.Legal).ToArray();
            // While a move is awaited and some piece can move, only legal pieces are offered.
            // Otherwise the accessible seat's pieces are offered, for reading.
            return (AwaitingMove && legalTokens.Length > 0 ? legalTokens : tokens.Where(Accessible)).Select(Choice).ToArray();
        }
    }
    public string PieceInformation(int player, int number)
    {
        var piece = Tokens.FirstOrDefault(token => token.Player == player && token.Number == number);
        return piece is null ? "" : PieceInformation(piece);
    }
    public string VisiblePieceInformation(int player, int number)
    {
        var piece = Tokens.FirstOrDefault(token => token.Player == player && token.Number == number);
        return piece is null ? "" : PieceInformation(piece, true);
    }
    // A piece, where it stands, where the die would take it, and what is
    // near it.
    string PieceInformation(RaceTokenView piece, bool visible = false)
    {
        if (Kind != RaceGameKind.Ludo) return piece.Description;
        var colour = ChoosingColours ? "" : ShortColourName(piece.Colour) + " ";
        var text = $"{colour}{piece.Number + 1}, {ShortPosition(piece.Player, piece.Progress)}";
        // A destination preview is given only for a displayed, legal piece during a pending move,
        // outside animations. If Destination gives null, the preview is the piece's current spot.
        if (visible && AwaitingMove && piece.Legal && !IsPresenting)
        {
            var destination = LudoGame.Destination(piece.Progress, DieValue) ?? piece.Progress;
            // A destination on the shared track (0 to 50) is shown as the bare board square; base,
            // home lane and home use the short position text.
            var ahead = destination >= 0 && destination < 51
                ? $"{LudoBoard.TrackIndex(piece.Player, destination, PlayerCount, Colours) + 1}"
                : ShortPosition(piece.Player, destination);
            text += L.Race_AheadPreview(ahead);
        }
        var nearby = Nearby(new RaceToken(piece.Player, piece.Number, piece.Progress)).Trim();
        return nearby.Length != 0 ? text + ". " + nearby : text;
    }
    // Changes whenever what a piece press would do changes, so a press
    // made on an outdated view is answered with the piece's state instead.
    public string PieceActionStamp =>
        $"{_pieceVisit}|{_onlineVersion}|{RollCount}|{CurrentPlayer}|{DieValue}|{IsBusy}|{CanRoll}|"
        + string.Join(';', Tokens.Select(t => $"{t.Player}:{t.Number}:{t.Progress}:{t.Legal}"));
    public async Task ChoosePieceAsync(int player, int number, string stamp)
    {
        if (!IsActive || !IsCurrentSession) return;
        // A press carrying an old stamp is answered with the piece's current details and never
        // moves it.
        if (stamp != PieceActionStamp)
        {
            Announce(PieceInformation(player, number));
            return;
        }
        await MoveAsync(player, number);
    }
    /// <summary>
    /// Home-lane squares are counted from 51. For example, progress 53 is home-lane square 3.
    /// </summary>
    string ShortPosition(int player, int progress) => progress == -1 ? L.Race_Base
        : progress == 56 ? L.Race_Home
        : progress < 51 ? L.Race_ShortSquare(LudoBoard.TrackIndex(player, progress, PlayerCount, Colours) + 1)
        : L.Race_HomeLaneSquare(progress - 50);
    /// <summary>
    /// Progress 40, for instance, gives a home distance of 16.
    /// </summary>
    string Distance(int progress) => progress == -1 ? L.Race_Base
        : progress == 56 ? L.Race_Home
        : L.Race_HomeDistance(56 - progress);
    // The pieces near one piece, ahead and behind, leaving out withdrawn
    // players outside team play.
    string Nearby(RaceToken selected)
    {
        if (Kind != RaceGameKind.Ludo) return "";
        IEnumerable<RaceToken> tokens = IsOnline
            ? _view!.Tokens.Select(token => new RaceToken(token.Player, token.Number, token.Progress))
            : Game.Tokens;
        // Outside team play, withdrawn players' pieces are ignored; in team play they still count.
        tokens = tokens.Where(t => TeamPlay || (IsOnline
            ? _view!.Players.All(player => player.SeatIndex != t.Player || !player.Withdrawn)
            : !Game.IsWithdrawn(t.Player)));
        return string.Concat(LudoBoard.Nearby(selected, tokens, PlayerCount, Colours).Select(near =>
        {
            // Pieces of seats with the same parity are partners. The wording depends on whether
            // the piece being read belongs to the accessible seat.
            var relation = TeamPlay && selected.Player % 2 == near.Token.Player % 2
                ? selected.Player == AccessiblePlayer ? L.Race_YourPartner : L.Race_PiecePartner
                : L.Race_Opponent;
            var colour = ColourName(ColourOf(near.Token.Player));
            var safe = LudoGame.IsSafe(LudoBoard.TrackIndex(near.Token.Player, near.Token.Progress, PlayerCount, Colours)) ? L.Race_OnSafe : "";
            return L.Race_Nearby(near.Ahead ? L.Race_Ahead : L.Race_Behind, relation, SeatIdentity(near.Token.Player).Name, colour, near.Distance, safe);
        }));
    }
    /// <summary>
    /// A new command object is built on each call; its execution goes through the same checks as a
    /// piece press.
    /// </summary>
    public AsyncCommand TokenCommand(int player, int token) => new(() => MoveAsync(player, token), null, null, false);
    // Why a piece cannot be moved now.
    public string MoveBlocked(RaceTokenView piece)
    {
        // Reasons are checked from the most general to the most specific: not your turn, not your
        // piece, roll first, then blocked. Online, when the viewer cannot send, the status is read
        // instead.
        if (Kind != RaceGameKind.Ludo || IsSpectator || Preparing || Completed) return piece.Description;
        if (IsOnline ? _view?.TurnPlayerId != _viewerId : IsBotTurn) return L.Race_NotYourTurn;
        if (piece.Player != (IsOnline ? _view!.MovingPlayer ?? ViewerPlayer : Game.MovingPlayer)) return L.Race_NotYourPiece;
        if (CanRoll) return L.Race_RollFirst;
        return !IsOnline || CanIssueOnline ? L.Race_PieceBlocked : Status;
    }
    /// <summary>
    /// Offline on one device every action counts as own; against bots only seat 0's do; online only
    /// the viewer's seat's do.
    /// </summary>
    bool PresentingOwnAction =>
        _presentation is { Steps: { Count: > 0 } steps } && (IsOnline ? steps[0].Action.Player == ViewerPlayer : !AgainstBots || steps[0].Action.Player == 0);
    public string DiePressText
    {
        get
        {
            // Stale sessions, preparation, finished games, connection trouble, pending colour
            // choices and moments without a pending move all fall back to status text, not a piece
            // list.
            if (!IsCurrentSession || Preparing || Completed) return Status;
            if (IsOnline && (!Connected || _online!.PendingCommand is not null || _online.IsSending)) return ConnectionStatus;
            if (CanChooseColour) return L.Race_ChooseColorFirst;
            if (!AwaitingMove) return Status;
            var tokens = Tokens.Where(t => t.Legal).ToArray();
            if (tokens.Length == 0) return Status;
            var die = GameNumberSpeech.Dice(DieValue);
            var following = PendingDice.Count > 1 ? L.Race_PendingAfter(string.Join(L.Race_Then, PendingDice.Skip(1).Select(GameNumberSpeech.Dice))) : "";
            // Your own pieces are named by number ("4"); other players'
            // with their colour ("Red 4").
            var self = IsOnline ? ViewerPlayer : CurrentPlayer;
            // The own seat is the viewer's seat online, and the current seat offline.
            string Name(RaceTokenView token) => (token.Player == self ? "" : ShortColourName(token.Colour) + " ") + (token.Number + 1);
            return tokens.Length == 1
                ? L.Race_PendingPiece(die, Name(tokens[0]), following)
                : L.Race_PendingPieces(die, string.Join(L.Race_And, tokens.Select(Name)), following);
        }
    }
    // What is near one piece on a Ludo board. Announcement-only, like
    // piece indicators.
    public string Surroundings(int player, int number)
    {
        // Only Ludo has neighbours; other kinds, and unknown pieces, give an empty string.
        if (Kind == RaceGameKind.Ludo)
        {
            var position = Tokens.FirstOrDefault(t => t.Player == player && t.Number == number);
            if (position is not null)
            {
                var piece = Nearby(new(position.Player, position.Number, position.Progress)).Trim();
                return piece is { Length: > 0 } ? piece : L.Race_NoNearby;
            }
        }
        return "";
    }
    public void ReadSquare(int square)
    {
        // Pieces are matched by raw progress, which equals the square number in Snakes. A jump
        // whose landing is higher than the square is a ladder, any other a snake.
        var pieces = Tokens.Where(t => t.Progress == square).Select(t => PlayerName(t.Player)).ToArray();
        var jump = Jumps.TryGetValue(square, out var landing)
            ? L.Race_SquareJump(landing > square ? L.Race_LadderUp : L.Race_SnakeDown, landing) : "";
        Announce(L.Race_ReadSquare(square, jump,
            pieces.Length > 0 ? L.Common_ListSeparator + string.Join(L.Race_And, pieces) : L.Race_NoPlayers));
    }
    public async Task ActivateAsync()
    {
        // A second activation while active does nothing, so events are never subscribed twice.
        if (IsActive) return;
        _pieceVisit++;
        _lifetime = new();
        if (IsOnline)
        {
            _online!.Changed += OnlineChanged;
            // The first online render after activation is spoken without animation.
            RenderOnline(false);
            return;
        }
        RaiseAll();
        // Offline, if a bot's turn is due, bots start playing as soon as the page shows.
        await ExecuteBotTurnsAsync(_lifetime.Token);
    }
    public void Deactivate()
    {
        _pieceVisit++;
        // The presentation is stopped before the lifetime is cleared, so no animation continues
        // into an inactive page.
        SuspendPresentation();
        if (IsOnline) _online!.Changed -= OnlineChanged;
        var cancellation = _lifetime;
        // _lifetime is cleared before Cancel, so code woken by the cancellation already sees
        // IsActive as false.
        _lifetime = null;
        cancellation?.Cancel();
        cancellation?.Dispose();
    }
    /// <summary>
    /// Snakes always uses the current board. Ludo passes its own rule flags, and BoardRockets reads
    /// _boardRockets offline, so that field must already be set.
    /// </summary>
    RaceGame CreateGame() => Kind == RaceGameKind.Snakes ? new SnakesGame(PlayerCount, _dice(), OnlineRaceRules.SnakesBoard(OnlineRaceRules.CurrentSnakes)) : new LudoGame(PlayerCount, _dice(), false, true, true, true, true, BoardRockets, true, _colourSixPlays, _seatedColours);
    async Task RollAsync()
    {
        if (!IsActive) return;
        // A press during a bot turn does not stop here, even while busy, so it reaches the
        // not-your-turn notice below. A press during the viewer's own animation, or while a dialog
        // is open, is ignored silently.
        if (_busy && !IsBotTurn || IsPresenting && PresentingOwnAction || _dialog) return;
        if (IsCurrentSession && !Completed && !Preparing
            && (IsOnline ? IsSpectator || CurrentPlayer != ViewerPlayer : IsBotTurn))
        {
            Announce(L.Race_NotYourTurn);
            return;
        }
        // Once the turn check has passed, other busy or animation states end the press quietly.
        if (_busy || IsPresenting) return;
        // When no roll is possible, the player hears what the press would do instead.
        if (!CanRoll) { Announce(DiePressText); return; }
        // Raised before the roll is sent or made, so listeners can react before the result
        // arrives.
        RollStarting?.Invoke(IsOnline ? ViewerPlayer : CurrentPlayer);
        if (IsOnline)
        {
            await SubmitOnlineActionAsync(new(Alsatix.Contracts.RaceActionKind.Roll));
            return;
        }
        var lifetime = _lifetime!.Token;
        // The token captured here belongs to the visit that started the roll, so bot turns that
        // follow stop if the page is left.
        await ExecuteLocalAsync(RollChoice, nameof(RaceActionKind.Roll), lifetime);
        await ExecuteBotTurnsAsync(lifetime);
    }
    async Task MoveAsync(int player, int number)
    {
        if (!IsActive) return;
        if (IsCurrentSession && !Completed && !Preparing
            && (IsOnline ? IsSpectator || CurrentPlayer != ViewerPlayer : IsBotTurn))
        {
            Announce(L.Race_NotYourTurn);
            return;
        }
        // Any press during an animation is answered with the status.
        if (IsPresenting) { Announce(Status); return; }
        var piece = Tokens.FirstOrDefault(t => t.Player == player && t.Number == number);
        if (piece is null) return;
        if (IsOnline)
        {
            if (!CanIssueOnline || !piece.Legal) { Announce(MoveBlocked(piece)); return; }
            await SubmitOnlineActionAsync(new(Alsatix.Contracts.RaceActionKind.Move, number));
            return;
        }
        // A local move must come from an idle, non-bot Ludo turn, for the seat now moving, on a
        // legal piece; any other case explains why not.
        if (_busy || _dialog || IsBotTurn || Kind != RaceGameKind.Ludo || player != Game.MovingPlayer || !piece.Legal)
        {
            Announce(MoveBlocked(piece));
            return;
        }
        var lifetime = _lifetime!.Token;
        // Ludo moves go through MoveAndMoveOnlyChoices; other games use a plain Move.
        await ExecuteLocalAsync(() => Game is LudoGame ludo ? ludo.MoveAndMoveOnlyChoices(number) : Game.Move(number),
            nameof(RaceActionKind.Move), lifetime);
        await ExecuteBotTurnsAsync(lifetime);
    }
    async Task NewGameAsync()
    {
        // Online, a new game means leaving the match screen.
        if (IsOnline)
        {
            await LeaveScreenAsync();
            return;
        }
        if (!IsActive || _busy || IsPresenting || _dialog) return;
        var lifetime = _lifetime;
        _dialog = true;
        try
        {
            // A confirmation is asked only while a started game has no winner yet.
            if (Game.RollCount > 0 && Game.Winner is null
                && !await _dialogs.ConfirmAsync(L.Race_NewGame, L.Race_ReplaceGame, L.Race_StartAgain, L.Race_Continue))
                return;
        }
        finally { _dialog = false; }
        // After the dialog the page may have been left or reopened, and then the new game is
        // dropped.
        if (!ReferenceEquals(lifetime, _lifetime) || !IsActive) return;
        _pieceVisit++;
        Game = CreateGame();
        _history.Clear();
        _lastAction = L.Race_NewGameRoll;
        RaiseAll();
        Announce(_lastAction);
    }
    async Task ExecuteLocalAsync(Func<RaceAction> execute, string kind, CancellationToken lifetime)
    {
        // Tokens are read before the action runs; capture speech and playback compare them with
        // the tokens afterwards.
        var tokens = Tokens;
        var result = execute();
        // A refused action changes nothing, and speaks the error text, or a generic failure text
        // when none is known.
        if (!result.Accepted)
        {
            Announce(RaceErrorText.Display(result.Error) ?? L.Race_MoveFailed);
            return;
        }
        // A colour choice or a colour roll is recorded under its own kind.
        kind = result.ChosenColour is not null ? nameof(RaceActionKind.ChooseColour)
            : result.ColourRoll ? nameof(RaceActionKind.ColourRoll) : kind;
        var rolled = AgainstBots && result.Player == 0 ? L.Race_YouRolled(GameNumberSpeech.Dice(result.Die)) : L.Race_PlayerRolled(PlayerName(result.Player), GameNumberSpeech.Dice(result.Die));
        // The text branches in priority order: colour choice, colour roll, third six, Snakes
        // movement, a piece move, and finally a bare roll.
        if (result.ChosenColour is { } chosen)
            _lastAction = ColourSpeech(result.Player, chosen, AgainstBots && result.Player == 0);
        else if (result.ColourRoll) _lastAction = rolled + (result.Die != 6 ? L.Race_NoSix
            : SeatedColours ? AgainstBots && result.Player == 0 ? L.Race_StartSixOwn : L.Race_StartSix(PlayerName(result.Player)) : AgainstBots && result.Player == 0 ? L.Race_ChooseColorSentence : L.Race_ChoosingColor(PlayerName(result.Player)));
        else if (result.ThirdSix) _lastAction = L.Race_ThirdSix(PlayerName(result.Player), GameNumberSpeech.Six) + (Game.RollFirst ? L.Race_NoPieceMoved : ".");
        else if (Kind == RaceGameKind.Snakes)
            _lastAction = rolled + " " + (result.NoMove ? L.Race_PastHundred : result.Landing != result.To
                ? L.Race_Jumped(result.Landing, result.To > result.Landing ? L.Race_ClimbedLadder : L.Race_DownSnake, result.To) : L.Race_Arrived(result.To));
        else if (result.Token is { } moved) _lastAction = (result.AutomaticMove ? rolled + L.Race_AutomaticMoved : AgainstBots && result.Player == 0 ? L.Race_YouMoved : L.Race_PlayerMoved(PlayerName(result.Player))) +
            L.Race_PieceMoved(moved + 1, PositionDescription(result.TokenPlayer ?? result.Player, result.To)) +
            (result.Captured > 0 ? L.Race_CapturedCount(result.Captured) + (Game.CaptureBonus ? L.Race_CaptureBonus : "") : "") + LandingProtectionText(result.To, kind);
        else _lastAction = rolled + (result.RollAgain ? L.Race_RollAgain : result.NoMove ? L.Race_NoMove : "");
        // The moves the game made on its own after the action.
        foreach (var following in result.FollowingActions ?? [])
        {
            _lastAction += (!following.BoardRocket
                ? L.Race_AutomaticPiece(following.Token!.Value + 1, GameNumberSpeech.Dice(following.Die),
                    PositionDescription(following.TokenPlayer ?? following.Player, following.To))
                : L.Race_RocketPiece(following.Token!.Value + 1,
                    PositionDescription(following.TokenPlayer ?? following.Player, following.To)))
                + (following.Captured > 0 ? L.Race_CapturedCount(following.Captured) + (Game.CaptureBonus ? L.Race_CaptureBonus : "") : "")
                + LandingProtectionText(following.To, nameof(RaceActionKind.Move));
        }
        _lastAction += " " + CaptureSpeech.Describe(tokens.Select(t => (t.Player, t.Number, t.Progress)), Tokens.Select(t => (t.Player, t.Number, t.Progress)), Colour);
        _history.Add(_lastAction);
        // Only the last 80 entries are kept.
        if (_history.Count > 80) _history.RemoveAt(0);
        // The main action comes first, then the follow-on moves as Move or RocketMove, in the same
        // form as online actions, so playback and brief speech treat both modes alike.
        RaceLastActionView[] actions =
        [
            ToRaceAction(kind, result),
            .. (result.FollowingActions ?? []).Select(action =>
                ToRaceAction(action.BoardRocket ? nameof(RaceActionKind.RocketMove) : nameof(RaceActionKind.Move), action))
        ];
        // No tokens before the action means there is nothing to animate.
        var playback = tokens.Count != 0
            ? LudoPlayback.Create(tokens, Tokens, actions,
                PlayerCount, CurrentPlayer, Completed,
                AgainstBots && CurrentPlayer == 0,
                PlayerName(result.Player), AgainstBots && Completed ? Winner == 0 : null,
                Kind, Colours, Jumps)
            : null;
        var announcement = _lastAction + " " + Status + ".";
        if (BriefSpeech)
        {
            // Brief speech reads the roll as the dice land and the rest
            // once the pieces have moved.
            var full = Completed ? Status
                : !AgainstBots && CurrentPlayer != result.Player ? L.Race_TurnSentence(PlayerName(CurrentPlayer)) : null;
            var (landing, rest) = ActionSpeech(actions, tokens, Tokens, OwnAction, Game.CaptureBonus,
                AgainstBots && !Completed && CurrentPlayer == 0 && result.Player != 0, full);
            // With an animation, the roll is spoken from the Landed callback as the dice land;
            // without one, it is joined in front of the rest.
            if (playback is not null && landing.Length > 0) playback = playback with { Landed = () => Announce(landing) };
            announcement = playback is null && landing.Length > 0
                ? rest.Length == 0 ? landing : landing + ". " + rest
                : rest;
        }
        // When the animation is cancelled or the page is left, nothing is refreshed or spoken.
        if (!await PresentAsync(playback, lifetime) || lifetime.IsCancellationRequested) return;
        RaiseAll();
        Announce(announcement);
    }
    static RaceLastActionView ToRaceAction(string kind, RaceAction action) =>
        new(kind, action.Player, action.Die, action.Token, action.From, action.Landing, action.To, action.Captured,
            action.ThirdSix, action.NoMove, 0, action.TokenPlayer, action.RollAgain, action.AutomaticMove,
            action.ColourRoll, action.ChosenColour);
    async Task ExecuteBotTurnsAsync(CancellationToken lifetime)
    {
        // _busy keeps a second loop from starting while one runs, including one started from a
        // roll or move handler during a bot turn.
        if (_busy || !IsBotTurn || lifetime.IsCancellationRequested) return;
        _busy = true;
        RaiseAll();
        try
        {
            while (IsBotTurn && !lifetime.IsCancellationRequested)
            {
                // Each bot step waits 650 ms and then 400 ms more before a move, and every wait
                // stops at once when the lifetime is cancelled.
                await _delay(TimeSpan.FromMilliseconds(650), lifetime);
                lifetime.ThrowIfCancellationRequested();
                if (Game is LudoGame choosing && choosing.AwaitingColourChoice)
                {
                    await ExecuteLocalAsync(() => choosing.ChooseColour(RaceBot.ChooseColour(choosing)),
                        nameof(RaceActionKind.ChooseColour), lifetime);
                }
                else
                {
                    // A bot rolls unless a move is already pending. If the roll leaves a move
                    // pending, the bot picks a piece; otherwise the loop goes round again for the
                    // next bot or ends.
                    if (!Game.AwaitingMove) await ExecuteLocalAsync(RollFirst, nameof(RaceActionKind.Roll), lifetime);
                    if (Game.AwaitingMove)
                    {
                        await _delay(TimeSpan.FromMilliseconds(400), lifetime);
                        lifetime.ThrowIfCancellationRequested();
                        var choice = RaceBot.ChooseToken(Game);
                        await ExecuteLocalAsync(() => Game is LudoGame ludo ? ludo.MoveAndMoveOnlyChoices(choice) : Game.Move(choice),
                            nameof(RaceActionKind.Move), lifetime);
                    }
                }
            }
        }
        catch (OperationCanceledException) when (lifetime.IsCancellationRequested) { }
        finally
        {
            _busy = false;
            if (IsActive)
            {
                RaiseAll();
                // A page left and reopened during the bots' turn carries on
                // with the new lifetime.
                if (lifetime.IsCancellationRequested && IsBotTurn) await ExecuteBotTurnsAsync(_lifetime!.Token);
            }
        }
    }
    void RaiseAll()
    {
        // Refreshes the bound state and the CanExecute of every command, then tells the board to
        // redraw.
        Raise(string.Empty);
        RollCommand.NotifyCanExecuteChanged();
        ReadyCommand.NotifyCanExecuteChanged();
        DeclineCommand.NotifyCanExecuteChanged();
        ResignCommand.NotifyCanExecuteChanged();
        RetryOnlineCommand.NotifyCanExecuteChanged();
        LeaveCommand.NotifyCanExecuteChanged();
        BoardChanged?.Invoke();
    }
    /// <summary>
    /// Blank messages and messages sent while inactive are dropped; the rest go through TableSpeech
    /// before being raised.
    /// </summary>
    void Announce(string message) { if (IsActive && !string.IsNullOrWhiteSpace(message)) AnnouncementRequested?.Invoke(TableSpeech.SpeechText(this, message)); }
    void Alert(string message)
    {
        // The alert event fires only while active; the message is also offered as an announcement,
        // which Announce drops when inactive.
        if (IsActive)
            AlertRequested?.Invoke(message);
        Announce(message);
    }
    // The extra turn a Ludo piece earns by reaching home, when that rule
    // is on and the game goes on.
    string LandingProtectionText(int location, string kind) => Kind != RaceGameKind.Ludo || !RewardsHome
        || location != 56 || Completed || kind == nameof(RaceActionKind.Rocket) ? "" : L.Race_HomeBonus;
    // Announcement of a colour choice, naming every other seat's colour.
    string ColourSpeech(int chooser, int chosen, bool own)
    {
        // Each other seat is named with its colour. For example, with four seats, the three seats
        // other than the chooser are listed.
        var others = Enumerable.Range(0, PlayerCount).Where(seat => seat != chooser)
            .Select(seat => PlayerName(seat) + " " + ColourName(ColourOf(seat)));
        return (own ? L.Race_YouChoseColor(ColourName(chosen)) : L.Race_PlayerChoseColor(PlayerName(chooser), ColourName(chosen))) +
            L.Race_ColorsAssigned(string.Join(L.Race_AndList, others), own ? L.Race_YourTurnShort : PlayerName(chooser)) +
            (ColourSixPlays ? own ? L.Race_SixSavedOwn : L.Race_SixSavedOther : "");
    }
    string ColourInstruction
    {
        get
        {
            // Before a chooser exists, the text is the roll instruction. The seated wording starts
            // with " • ", so it can follow a status directly.
            if (ColourChooser is not { } chooser)
                return SeatedColours ? " • " + L.Race_RollStart : L.Race_RollColorInstruction;
            // The local chooser is seat 0 against bots, or the current seat on one device.
            return chooser == (IsOnline ? ViewerPlayer : AgainstBots ? 0 : CurrentPlayer)
            ? L.Race_ChooseColorInstruction : L.Race_AwaitPlayerColor(PlayerName(chooser));
        }
    }

    public bool IsSpectator { get; }
    public bool IsOnline => _online is not null;
    // Whether the online snapshot still belongs to this match and viewer.
    public bool IsCurrentSession => !IsOnline || (!_invalidated && _isCurrentSession()
        && _online!.RaceSnapshot is { } snapshot && snapshot.View.MatchId == _matchId && snapshot.View.ViewerId == _viewerId);
    public int CurrentPlayer => IsOnline ? _view?.CurrentPlayer ?? 0 : Game.CurrentPlayer;
    public bool TeamPlay => IsOnline ? _view?.TeamPlay ?? false : Game.TeamPlay;
    public int? Winner => IsOnline ? _view?.Winner : Game.Winner;
    public int RollCount => IsOnline ? _view?.RollCount ?? 0 : Game.RollCount;
    public int DieValue => IsOnline ? _view?.DieValue ?? 0 : Game.DieValue;
    public bool AwaitingMove => IsOnline ? _view?.AwaitingMove == true : Game.AwaitingMove;
    /// <summary>
    /// -1 when the viewer has no seat, as for a spectator; offline the viewer is seat 0.
    /// </summary>
    public int ViewerPlayer => IsOnline ? _view?.Players.FirstOrDefault(player => player.ParticipantId == _viewerId)?.SeatIndex ?? -1 : 0;
    public bool Preparing => IsOnline && _view?.Status == ViewStatus.Preparing;
    /// <summary>
    /// Online, both a resolved and a cancelled match count as completed; offline only a winner
    /// does.
    /// </summary>
    public bool Completed => IsOnline ? _view?.Status is ViewStatus.Resolved or ViewStatus.Cancelled : Game.Winner is not null;
    public bool Withdrawn => IsOnline && _view?.Players.FirstOrDefault(player => player.ParticipantId == _viewerId)?.Withdrawn == true;

    /// <summary>
    /// Connected only when the session reports connected, is not recovering, and its last error is
    /// none of the three listed interruption kinds.
    /// </summary>
    bool Connected => _online is { ConnectionState: SessionConnectionState.Connected } && !_online.IsRecoveringFromInterruption
        && _online.LastError is not (PlatformSession.ConnectionInterrupted or PlatformSession.DestinationChanged or PlatformSession.CheckpointSyncRequired);
    /// <summary>
    /// Every gate for sending an online action at once: not suspended, not a spectator, active and
    /// idle, current session, connected, and nothing pending or sending.
    /// </summary>
    bool CanIssueOnline => _online?.PrivatePlaySuspended != true && !IsSpectator && IsActive && !_busy && !IsPresenting && !_dialog
        && IsCurrentSession && Connected && _online!.PendingCommand is null && !_online.IsSending;
    /// <summary>
    /// A pending colour choice blocks rolling in both modes.
    /// </summary>
    public bool CanRoll => ColourChooser is null && (IsOnline
        ? CanIssueOnline && _view!.Status == ViewStatus.Active && !Withdrawn && _view.TurnPlayerId == _viewerId && !AwaitingMove
        : IsActive && !_busy && !IsPresenting && !_dialog && !Completed && !IsBotTurn && !AwaitingMove);
    /// <summary>
    /// Readiness can be sent once, while preparing, and only while the viewer's seat is still not
    /// ready.
    /// </summary>
    public bool CanReady => IsOnline && CanIssueOnline && Preparing
        && _view!.Players.FirstOrDefault(player => player.ParticipantId == _viewerId)?.Ready == false;
    public bool CanDecline => IsOnline && CanIssueOnline && Preparing;
    public bool CanResign => IsOnline && CanIssueOnline && _view!.Status == ViewStatus.Active && !Withdrawn;
    public bool ShowOnlineRetry => !_online?.IsRecoveringFromInterruption == true && IsOnline && IsCurrentSession && !IsBusy && (!Connected || _online!.PendingCommand is not null);
    public string ReadyText => L.Race_Preparing;
    public string? ConnectionProblem => OnlineText.ConnectionProblem(_online, IsCurrentSession);
    /// <summary>
    /// Checked in order, so a stale session or a recovery hides any sending or pending state.
    /// </summary>
    public string ConnectionStatus
    {
        get
        {
            if (!IsOnline) return "";
            if (!IsCurrentSession) return L.Race_SessionChanged;
            if (_online!.IsRecoveringFromInterruption) return L.Race_Recovering;
            // Shows sending while a request is out, or while this view is busy and a command is
            // still pending.
            if (_online.IsSending || _busy && _online.PendingCommand is not null) return L.Race_Sending;
            return _online.PendingCommand is not null ? L.Race_Confirming : Connected ? L.Race_Connected : L.Race_Disconnected;
        }
    }
    string OnlineStatus
    {
        get
        {
            if (!IsCurrentSession) return L.Race_NotCurrent;
            // A resolved team match names the winning team by its seat; the viewer's team counts
            // as won only if the viewer did not withdraw.
            var description = _view!.Status switch
            {
                ViewStatus.Preparing => ReadyText,
                ViewStatus.Cancelled => L.Race_Cancelled,
                ViewStatus.Resolved => TeamPlay && Winner is { } team
                    ? ViewerPlayer % 2 == team % 2 && !Withdrawn ? L.Race_YourTeamWonExclaim : L.Race_TeamWon(PlayerName(team))
                    : _view.WinnerId == _viewerId ? L.Race_Won : Winner is { } winner ? L.Race_Winner(PlayerName(winner)) : L.Race_Ended,
                _ => Withdrawn ? L.Race_Withdrawn
                    : (_view.TurnPlayerId == _viewerId ? L.Race_YourTurn : L.Race_Turn(PlayerName(CurrentPlayer))) + DiceInstruction
            };
            return description;
        }
    }
    public AsyncCommand ReadyCommand { get; private set; } = null!;
    public AsyncCommand DeclineCommand { get; private set; } = null!;
    public AsyncCommand ResignCommand { get; private set; } = null!;
    public AsyncCommand RetryOnlineCommand { get; private set; } = null!;
    public AsyncCommand LeaveCommand { get; private set; } = null!;
    public event Action? LeaveRequested;
    void InitializeOnlineCommands()
    {
        ReadyCommand = new(() => SubmitOnlineActionAsync(new(Alsatix.Contracts.RaceActionKind.Ready)), () => CanReady);
        // Declining and resigning both go through LeaveScreenAsync, which chooses between them
        // from the match status.
        DeclineCommand = new(LeaveScreenAsync, () => CanDecline);
        ResignCommand = new(LeaveScreenAsync, () => CanResign);
        // Retry is offered only while active, current, idle and with a connection or confirmation
        // problem showing.
        RetryOnlineCommand = new(RetryOnlineAsync, () => IsActive && IsCurrentSession && !_busy && !_dialog && ShowOnlineRetry);
        LeaveCommand = new(LeaveScreenAsync, () => IsActive && !_dialog);
    }

    string DisplayName(int player)
    {
        var participant = _view?.Players.FirstOrDefault(candidate => candidate.SeatIndex == player);
        // The viewer's own seat is marked as self, with "You" when there is no display name; an
        // empty seat falls back to a numbered player.
        return participant?.ParticipantId == _viewerId
            ? L.Race_SelfName(participant?.DisplayName ?? L.Common_You)
            : participant?.DisplayName ?? L.Race_Player(player + 1);
    }
    // The text the screen reader announces when landing on a player's
    // indicator rather than a piece: what is going on with them.
    public string PlayerDetail(int player)
    {
        // Offline, a bot seat playing now says so, the current seat is marked, and other seats
        // give nothing.
        if (!IsOnline)
        {
            return !IsBotTurn || CurrentPlayer != player ? CurrentPlayer == player ? L.Race_TheirTurn : "" : L.Race_Playing;
        }
        var participant = _view?.Players.FirstOrDefault(candidate => candidate.SeatIndex == player);
        if (participant is null) return "";
        if (participant.Withdrawn) return L.Race_Withdrew;
        if (Preparing) return participant.Ready ? L.Race_Ready : L.Race_PreparingShort;
        // In team play, every seat with the winner's parity is on the winning team.
        if (Winner == player || (TeamPlay && Winner is { } team && team % 2 == player % 2)) return L.Race_WinningTeam;
        return CurrentPlayer == player && !Completed ? L.Race_TheirTurn : TeamPlay ? L.Race_Team(player % 2 + 1) : "";
    }
    /// <summary>
    /// Stale sessions show no pieces.
    /// </summary>
    IReadOnlyList<RaceTokenView> OnlineTokens => IsCurrentSession
        ? _view!.Tokens.Select(OnlineToken).ToArray()
        : [];
    /// <summary>
    /// Both handlers are marshalled through the dispatch delegate and re-check activity, since the
    /// page may have closed before the callback runs.
    /// </summary>
    public void AccountChanged() { _dispatch(() => { if (IsOnline && IsActive) RenderOnline(true); }); }
    void OnlineChanged() { _dispatch(() => { if (IsActive) RenderOnline(true); }); }
    void RenderOnline(bool present = true)
    {
        if (!IsCurrentSession)
        {
            // The session is still the current one, but its snapshot now holds another match.
            // Leaving is requested only when that session has a queue ticket waiting or matched,
            // or any snapshot to move to.
            var hadSession = _isCurrentSession() && _online!.RaceSnapshot?.View.MatchId != _matchId;
            var leave = hadSession && (_online!.Queue?.Status is QueueTicketStatus.Waiting or QueueTicketStatus.Matched
                || _online.RaceSnapshot is not null || _online.ChessSnapshot is not null || _online.Snapshot is not null);
            // The instance is invalidated for good, and its view, history and last action are
            // cleared, so nothing stale can be read.
            _invalidated = true;
            _view = null; _history.Clear(); _lastAction = "";
            SuspendPresentation();
            RaiseAll();
            if (leave) RequestLeave();
            return;
        }
        // A disconnect stops the animation and marks the next fresh snapshot to be shown without
        // one.
        if (!Connected) { _skipNextOnlinePlayback = true; SuspendPresentation(); }
        var present_ = present && !_skipNextOnlinePlayback && Connected;
        // While an animation plays, rendering waits; PresentAsync renders again once it ends, and
        // that render picks up any snapshots received meanwhile.
        if (IsPresenting) return;
        // A snapshot of the same version may still bring fresh player
        // details, such as readiness.
        if (IsCurrentSession && _view is not null && _online!.RaceSnapshot is { } raceSnapshot
            && raceSnapshot.Version == _onlineVersion)
            _view = _view with { Players = raceSnapshot.View.Players };
        if (IsCurrentSession && _online!.RaceSnapshot is { } fresh && fresh.Version > _onlineVersion)
        {
            var previousTokens = Tokens;
            var previousSequence = _lastActionSequence;
            _skipNextOnlinePlayback = false;
            _onlineVersion = fresh.Version; _view = fresh.View;
            // Only brand-new actions may be spoken. A repeated refresh can
            // expose the latest action again.
            var newActions = (_view.RecentActions ?? [])
                .Where(action => action.Sequence > _lastActionSequence)
                .OrderBy(action => action.Sequence).ToArray();
            // With no recent actions, the single last action is used when its sequence is newer,
            // or when it is unsequenced and differs from the one remembered.
            if (newActions.Length == 0 && _view.LastAction is { } fallback
                && (fallback.Sequence > _lastActionSequence
                    || fallback.Sequence == 0 && fallback != _lastOnlineAction))
                newActions = [fallback];
            if (newActions.Length > 0)
            {
                var texts = newActions.Select(ActionText).ToArray();
                _lastAction = texts[^1];
                _history.AddRange(texts);
                if (_history.Count > 80) _history.RemoveRange(0, _history.Count - 80);
                // Max keeps the mark from going backwards.
                _lastActionSequence = Math.Max(_lastActionSequence, newActions.Max(action => action.Sequence));
                // Without brief speech, more than four texts collapse the same way. For example,
                // six texts keep the first two, a skipped notice for three, and the last.
                var compact = texts.Length <= 4 ? string.Join(" ", texts)
                    : string.Join(" ", texts.Take(2)) + L.Race_SkippedMoves(texts.Length - 3) + texts[^1];
                var info = Kind == RaceGameKind.Ludo
                    ? CaptureSpeech.Describe(previousTokens.Select(t => (t.Player, t.Number, t.Progress)), Tokens.Select(t => (t.Player, t.Number, t.Progress)), Colour) : "";
                var announcement = $"{compact} {info} {Status}.";
                // Brief speech reads the viewer's own roll as the dice
                // land and the rest once the pieces have moved.
                var landing = "";
                if (BriefSpeech)
                {
                    var viewer = ViewerPlayer;
                    // The short your-turn notice is added only when the turn has passed to the
                    // viewer from someone else.
                    var yourTurn = !IsSpectator && _view.Status == ViewStatus.Active
                        && _view.TurnPlayerId == _viewerId && newActions[^1].Player != viewer;
                    (landing, announcement) = ActionSpeech(newActions, previousTokens,
                        Tokens, action => !IsSpectator && action.Player == viewer,
                        OnlineRaceRules.RewardsCapture(_view.RulesVersion), yourTurn,
                        Completed ? Status : null);
                }
                // True only when the new sequences follow the previous mark with no gap. For
                // example, after 10, actions 11 and 12 qualify, but 11 and 13 do not, because the
                // pieces then moved through an unseen action and an animation would mislead.
                var cleanAdditive = newActions.Select((action, index) => action.Sequence == previousSequence + index + 1).All(clean => clean);
                var playback = present_ && cleanAdditive && previousTokens.Count > 0
                    ? LudoPlayback.Create(previousTokens, Tokens, newActions,
                        PlayerCount, CurrentPlayer, Completed,
                        CurrentPlayer == ViewerPlayer, PlayerName(newActions[0].Player),
                        !Completed || IsSpectator ? null
                        : TeamPlay && Winner is { } team ? team % 2 == ViewerPlayer % 2
                        : Winner == ViewerPlayer,
                        Kind, Colours, Jumps)
                    : null;
                if (playback is not null && landing.Length > 0) playback = playback with { Landed = () => Announce(landing) };
                // The announcement waits for the animation; PresentAsync speaks it afterwards and
                // renders again.
                if (playback is not null) PresentationTask = PresentAsync(playback, announcement);
                else Announce(landing.Length == 0 ? announcement
                    : announcement.Length == 0 ? landing
                    : landing + ". " + announcement);
            }
            // Remembered so an unsequenced last action is not spoken twice.
            _lastOnlineAction = _view.LastAction;
        }
        if (_connectionNotice != ConnectionStatus)
        {
            _connectionNotice = ConnectionStatus;
            // Only disconnects and session changes are spoken; recovery to connected updates
            // silently.
            if (!Connected || !IsCurrentSession) Announce(_connectionNotice);
        }
        RaiseAll();
    }
    async Task SubmitOnlineActionAsync(Alsatix.Contracts.RaceAction action)
    {
        // Refused before starting when the viewer cannot send now.
        if (!IsOnline || !CanIssueOnline) return;
        var lifetime = _lifetime;
        _busy = true; RaiseAll();
        try
        {
            var result = await _online!.SubmitRaceActionAsync(action);
            // Errors are spoken only for the same visit and session; a failed result says pending
            // for transport errors and refused otherwise.
            if (ReferenceEquals(lifetime, _lifetime) && IsCurrentSession && !result.IsSuccess)
                Alert(OnlineText.CommandError(result.ErrorCode)
                    ?? (result.Outcome == CommandOutcome.TransportError ? L.Race_Pending : L.Race_MoveRefused));
        }
        catch (Exception error)
        {
            if (ReferenceEquals(lifetime, _lifetime) && IsCurrentSession) Alert(OnlineText.Error(error));
        }
        finally
        {
            _busy = false;
            // The view is re-rendered after every attempt, so the busy state clears and any
            // snapshot that arrived is shown.
            if (IsActive) RenderOnline();
        }
    }
    async Task RetryOnlineAsync()
    {
        if (!IsOnline || !IsActive || !IsCurrentSession || _busy || _dialog) return;
        var lifetime = _lifetime;
        _busy = true; RaiseAll();
        try
        {
            // A pending command is sent again; otherwise the whole view is refreshed.
            if (_online!.PendingCommand is not null) await _online.SendPendingCommandAsync();
            else await _online.RefreshAsync();
        }
        catch (Exception error)
        {
            if (ReferenceEquals(lifetime, _lifetime) && IsCurrentSession) Alert(OnlineText.Error(error));
        }
        finally
        {
            _busy = false;
            if (IsActive) RenderOnline();
        }
    }
    async Task LeaveScreenAsync()
    {
        if (!IsOnline || !IsActive || _dialog) return;
        var lifetime = _lifetime;
        // Spectators, stale sessions, finished matches and withdrawn viewers leave at once with
        // nothing to confirm; spectators first stop watching, and a failure there keeps them on
        // the page.
        if (IsSpectator || !IsCurrentSession || Completed || Withdrawn)
        {
            if (IsSpectator)
            {
                try { await _online!.LeaveSpectatingAsync(); }
                catch (Exception error)
                {
                    if (ReferenceEquals(lifetime, _lifetime)) Alert(OnlineText.Error(error));
                    return;
                }
            }
            if (ReferenceEquals(lifetime, _lifetime)) RequestLeave();
            return;
        }
        if (!Connected)
        {
            // Offline, leaving only closes the page.
            _dialog = true; RaiseAll();
            bool leave;
            try { leave = await _dialogs.ConfirmAsync(L.Race_LeavePage, L.Race_LeaveOffline, L.Race_Yes, L.Race_No); }
            finally { _dialog = false; RaiseAll(); }
            if (leave && IsActive && ReferenceEquals(lifetime, _lifetime)) RequestLeave();
            return;
        }
        // Before the match starts, leaving means declining it; after that, it means resigning.
        var action = Preparing ? Alsatix.Contracts.RaceActionKind.Decline : Alsatix.Contracts.RaceActionKind.Resign;
        _dialog = true; RaiseAll();
        bool confirmed;
        try
        {
            confirmed = await _dialogs.ConfirmAsync(action == Alsatix.Contracts.RaceActionKind.Decline
                ? L.Race_Decline : L.Race_Withdraw,
                action == Alsatix.Contracts.RaceActionKind.Decline ? L.Race_DeclineQuestion : L.Race_WithdrawQuestion,
                L.Race_Yes, L.Race_No);
        }
        finally { _dialog = false; RaiseAll(); }
        if (!confirmed || !ReferenceEquals(lifetime, _lifetime) || !IsActive) return;
        // Let any command still in flight settle first.
        for (var attempt = 0; attempt < 50 && (_online!.IsSending || _busy) && ReferenceEquals(lifetime, _lifetime); attempt++) await Task.Delay(100);
        if (!ReferenceEquals(lifetime, _lifetime) || !IsActive) return;
        if (!LeftOnServer)
        {
            // The action is sent as a normal command when possible. If the server still does not
            // show the viewer gone, the session is asked to withdraw directly.
            if (CanIssueOnline)
                await SubmitOnlineActionAsync(new(action));
            if (!LeftOnServer && Connected && ReferenceEquals(lifetime, _lifetime))
            {
                _busy = true; RaiseAll();
                try { await _online!.WithdrawAsync(); }
                catch (Exception error) { if (ReferenceEquals(lifetime, _lifetime)) Alert(OnlineText.Error(error)); }
                finally { _busy = false; if (IsActive) RenderOnline(); }
            }
        }
        if (!ReferenceEquals(lifetime, _lifetime) || !IsActive) return;
        // The page is left only once the server shows the viewer gone or the session has changed;
        // otherwise the player hears that withdrawal is pending.
        if (LeftOnServer || !IsCurrentSession)
            RequestLeave();
        else Announce(L.Race_WithdrawPending);
    }
    // Whether the server already shows this match over, or this viewer
    // withdrawn from it.
    bool LeftOnServer => _online?.RaceSnapshot?.View is { } view && view.MatchId == _matchId
        && (view.Status == ViewStatus.Resolved || view.Status == ViewStatus.Cancelled
            || view.Players.Any(player => player.ParticipantId == _viewerId && player.Withdrawn));
    void RequestLeave()
    {
        // LeaveRequested fires at most once per instance, however many paths ask for it.
        if (_leaveRequested) return;
        _leaveRequested = true;
        LeaveRequested?.Invoke();
    }
    // Fills the history from the actions the view already holds, without
    // speaking them.
    void LoadHistory()
    {
        // When the view has no recent-action list, its single last action is used, if any.
        var actions = _view!.RecentActions;
        if (actions is null) actions = _view.LastAction is { } last ? [last] : [];
        _history.AddRange(actions.OrderBy(action => action.Sequence).TakeLast(80).Select(ActionText));
        _lastOnlineAction = _view.LastAction;
        // The mark is the highest loaded sequence, so later renders speak only what came after it.
        _lastActionSequence = actions.Count == 0 ? 0 : actions.Max(action => action.Sequence);
        if (_history.Count > 0) _lastAction = _history[^1];
    }
    // One online action in full, as kept in the history.
    string ActionText(RaceLastActionView action)
    {
        var name = PlayerName(action.Player);
        // Own is decided by matching the acting seat to the viewer's participant id.
        var own = _view?.Players.FirstOrDefault(player => player.SeatIndex == action.Player)?.ParticipantId == _viewerId;
        if (action.Kind == nameof(RaceActionKind.Ready))
            return L.Race_PlayerReady(name);
        if (action.Kind == nameof(RaceActionKind.Decline))
            return own ? L.Race_YouDeclined : L.Race_PlayerDeclined(name);
        if (action.Kind == nameof(RaceActionKind.Resign))
            return own ? L.Race_YouWithdrew : L.Race_PlayerWithdrew(name);
        if (action.ThirdSix)
            return L.Race_ThirdSix(name, GameNumberSpeech.Six) + ".";
        if (action.Kind == nameof(RaceActionKind.ChooseColour) && action.ChosenColour is { } chosen)
            return ColourSpeech(action.Player, chosen, own);
        var rolled = own ? L.Race_YouRolled(GameNumberSpeech.Dice(action.Die)) : L.Race_PlayerRolled(name, GameNumberSpeech.Dice(action.Die));
        if (action.Kind == nameof(RaceActionKind.ColourRoll))
            return rolled + (action.Die != 6 ? L.Race_NoSix
                : SeatedColours ? own ? L.Race_StartSixOwn : L.Race_StartSix(name)
                : own ? L.Race_ChooseColorSentence : L.Race_ChoosingColor(name));
        if (action.Kind == nameof(RaceActionKind.GoldenRoll))
            rolled = L.Race_Golden + rolled;
        var arrived = own ? L.Race_ArrivedOwn : L.Race_ArrivedOther;
        if (Kind == RaceGameKind.Snakes)
            return rolled + " " + (action.NoMove ? L.Race_PastHundred : action.Landing != action.To
                ? L.Race_JumpedOnline(arrived, action.Landing, action.To > action.Landing
                    ? own ? L.Race_ClimbedLadderOwn : L.Race_ClimbedLadder
                    : own ? L.Race_DownSnakeOwn : L.Race_DownSnake, action.To)
                : L.Race_ArrivedOnline(arrived, action.To));
        if (action.Token is { } moved)
        {
            // The verb depends on the kind: a rocket move, a roll that moved a piece by itself, a
            // forced move, or a chosen move by the viewer or another player.
            var verb = action.Kind == nameof(RaceActionKind.RocketMove) ? L.Race_RocketMoved
                : action.Kind is nameof(RaceActionKind.Roll) or nameof(RaceActionKind.GoldenRoll) ? rolled + L.Race_AutomaticMoved
                : action.AutomaticMove ? L.Race_AutomaticRoll(GameNumberSpeech.Dice(action.Die))
                : own ? L.Race_YouMoved : L.Race_PlayerMoved(name);
            var owner = action.TokenPlayer ?? action.Player;
            return verb + L.Race_PlayerPieceMoved(moved + 1, PlayerName(owner), PositionDescription(owner, action.To))
                + (action.Captured > 0 ? L.Race_CapturedCount(action.Captured)
                    + (OnlineRaceRules.RewardsCapture(_view?.RulesVersion) && action.Kind != nameof(RaceActionKind.Rocket) ? L.Race_CaptureBonus : "") : "")
                + LandingProtectionText(action.To, action.Kind);
        }
        return rolled + (action.RollAgain ? L.Race_RollAgain : action.NoMove ? L.Race_NoMove : "");
    }

    public bool IsPresenting => _presentation is not null;
    /// <summary>
    /// With no hook set, nothing is animated, and plays continue at once with the Landed callback.
    /// </summary>
    public Func<LudoPlayback, CancellationToken, Task>? PlayLudoAsync { get; set; }
    public event Action<Exception>? PlaybackFailed;
    public void SuspendPresentation()
    {
        var cancellation = _playbackCancellation;
        // The fields are cleared before cancelling, so the finally block in PresentAsync sees
        // another source and leaves the state alone; that method's using statement disposes the
        // source.
        _playbackCancellation = null; _presentation = null;
        cancellation?.Cancel();
        if (IsActive) RaiseAll();
    }
    async Task<bool> PresentAsync(LudoPlayback? plan, CancellationToken lifetime)
    {
        if (plan is null || PlayLudoAsync is null)
        {
            // Without an animation, the Landed callback still runs, unless the lifetime has ended.
            if (!lifetime.IsCancellationRequested) plan?.Landed?.Invoke();
            return !lifetime.IsCancellationRequested;
        }
        if (lifetime.IsCancellationRequested) return false;
        // Linked to the lifetime, so either Deactivate or SuspendPresentation stops the animation.
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(lifetime);
        _playbackCancellation = cancellation; _presentation = plan; RaiseAll();
        try { await PlayLudoAsync(plan, cancellation.Token); }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
        catch (Exception error) { PlaybackFailed?.Invoke(error); }
        finally
        {
            // The fields are cleared only if they still hold this presentation;
            // SuspendPresentation may already have cleared them.
            if (_playbackCancellation == cancellation)
            {
                _playbackCancellation = null; _presentation = null;
                if (IsActive) RaiseAll();
            }
        }
        // True only when the animation ran to its end without cancellation.
        return !cancellation.IsCancellationRequested;
    }
    async Task PresentAsync(LudoPlayback? plan, string announcement)
    {
        var lifetime = _lifetime;
        // The announcement and catch-up render happen only if the animation finished in the same
        // visit and session, while still connected.
        if (await PresentAsync(plan, lifetime!.Token) && ReferenceEquals(lifetime, _lifetime)
            && IsCurrentSession && Connected)
        {
            Announce(announcement);
            RenderOnline(true);
        }
    }

    IEnumerable<KeyValuePair<string, string>> Phrases(int player) =>
        Enumerable.Range(0, 56).Select(progress => new KeyValuePair<string, string>(
            PositionDescription(player, progress, false), PositionDescription(player, progress, true)));
    KeyValuePair<string, string> Phrase(RaceTokenView token) =>
        new(PieceInformation(token, true), PieceInformation(token, false));
    Task ReadStateAsync() { Announce(StateDescription); return Task.CompletedTask; }
    RaceTokenView Token(RaceToken token)
    {
        var colour = ColourOf(token.Player);
        // Bot seats never show legal pieces.
        var legal = !IsBotTurn && token.Player == Game.MovingPlayer && Game.LegalTokens.Contains(token.Number);
        var position = PositionDescription(token.Player, token.Progress, false);
        if (legal && Game is LudoGame ludo) ludo.DestinationFor(token.Number);
        // The short text, Ludo's number and home distance, carries a fixed English "can move"
        // suffix when legal, not a localized one.
        return new(token.Player, token.Number, colour, token.Progress, legal,
            Kind != RaceGameKind.Ludo ? PlayerName(token.Player) + ", " + position : $"{token.Number + 1} — {Distance(token.Progress)}{(legal ? ", can move" : "")}",
            PieceDescription(token.Player, token.Number, token.Progress, legal));
    }
    RaceTokenView OnlineToken(Alsatix.Contracts.RaceTokenView token)
    {
        // A piece is legal only when the viewer can send, has not withdrawn, holds the turn in an
        // active match, and the piece belongs to the moving seat and appears in the server's legal
        // list.
        var legal = CanIssueOnline && !Withdrawn && _view!.Status == ViewStatus.Active && _view.TurnPlayerId == _viewerId
            && token.Player == (_view.MovingPlayer ?? ViewerPlayer) && _view.LegalTokens.Contains(token.Number);
        var position = PositionDescription(token.Player, token.Progress, false);
        var colour = ColourOf(token.Player);
        return new(token.Player, token.Number, colour, token.Progress, legal,
            Kind != RaceGameKind.Ludo ? PlayerName(token.Player) + ", " + position : $"{token.Number + 1} — {Distance(token.Progress)}{(legal ? ", can move" : "")}",
            PieceDescription(token.Player, token.Number, token.Progress, legal));
    }
    string Description(RaceTokenView piece) => PlayerName(piece.Player) + " " + (piece.Progress == 0 ? L.Race_BeforeSquareOne : L.Race_OnSquare(piece.Progress));
    /// <summary>
    /// Counts the pieces at home (56), in base (-1), and on the board from 0 up to 55.
    /// </summary>
    string Summary(IGrouping<int, RaceTokenView> group) => L.Race_PlayerSummary(PlayerName(group.Key), group.Count(t => t.Progress == 56),
        group.Count(t => t.Progress == -1), group.Count(t => t.Progress is >= 0 and < 56));
    bool Accessible(RaceTokenView token) => token.Player == AccessiblePlayer;
    (int Player, int Number, string Description) Choice(RaceTokenView token) => new(token.Player, token.Number, PieceInformation(token, false));
    RaceAction RollChoice()
    {
        // Ludo rolls go through RollAndMoveOnlyChoice; other games use a plain Roll.
        return Game is LudoGame ludo ? ludo.RollAndMoveOnlyChoice(false, 6) : Game.Roll();
    }
    RaceAction RollFirst()
    {
        return Game is LudoGame ludo ? ludo.RollAndMoveOnlyChoice(false, 6) : Game.Roll();
    }
    /// <summary>
    /// Passed to CaptureSpeech to name each seat's colour.
    /// </summary>
    string Colour(int player) => ColourName(ColourOf(player));
    /// <summary>
    /// Offline on one device no action counts as own, so brief speech names every player; against
    /// bots only seat 0's actions do.
    /// </summary>
    bool OwnAction(RaceLastActionView action) => AgainstBots && action.Player == 0;
}
