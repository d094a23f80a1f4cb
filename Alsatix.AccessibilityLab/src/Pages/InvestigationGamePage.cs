/*
 * Renders the deduction game's current view into a screen-reader-oriented table page: case
 * briefing, seat strip, suspect board with method and motive lines, the clue file, the solution
 * reveal and the action dock. QueueRender marks a render as pending and posts FlushRender to the
 * main thread only while the page is visible, so a burst of requests yields at most one pending
 * call until _renderQueued is cleared. Render then reads _model.View and pushes it section by
 * section into the controls. The file and reveal sections rebuild their children only when a
 * string signature of their content differs from the last one stored. When guided reading is on,
 * each render also refreshes the reader bar and gathers news, which SpeakNews voices at the end.
 */
using System.Text.Json;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.Investigation;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>Case Files table page.</summary>
public sealed partial class InvestigationGamePage : ClubPage
{
    internal const string SaveKey = "investigation.local.v1";
    /// <summary>
    /// Preferences key holding the JSON notebook that LoadNotebook reads back.
    /// </summary>
    private const string NotebookKey = "investigation.notebook.v1";
    /// <summary>
    /// Prefix only; BriefKey appends a match id so each match keeps its own dismissed flag.
    /// </summary>
    private const string BriefedKey = "investigation.briefed";

    /// <summary>The Settings key for the Case Files case-background sound (default on).</summary>
    internal const string CaseSoundKey = "investigation.case-sound";

    private readonly InvestigationGameViewModel _model;
    private readonly TableSoundPlayer _audio;
    private TableAmbience _bed;
    /// <summary>
    /// -1 stands for "no view", so a null view on the first render leaves the ambience untouched,
    /// while the first real scenario differs and triggers UpdateAmbience.
    /// </summary>
    private int _bedScenario = -1;
    private bool _closed;

    private readonly GameNavigationGroup _navigation;
    private readonly TableSeatStrip _seats;
    private readonly TableTopBar _top;
    private readonly TableOptionsSheet _sheet;
    private readonly TableFinishExit _finish;
    private readonly TableResultCard _result;
    private readonly TableStatusLine _status;
    private readonly Border _coachPlate;
    private readonly Label _coach;
    private readonly Button _retry;
    private readonly Button _withdraw;
    private readonly TableVoiceService _voice;
    private readonly TableCommunicationViewModel _communication;
    private Task _communicationStop;
    private Window _voiceWindow;
    private Task _voiceDisposal;
    private IDispatcherTimer _ticker;

    private readonly Border _briefing;
    private readonly Label _briefTitle, _briefStory;
    private readonly Label _boardTitle, _badge;
    private readonly Button _caseButton;
    /// <summary>
    /// Keys carry InvestigationWords.PiecePrefix before a button's AutomationId; RenderFile forgets
    /// them by that same composed key.
    /// </summary>
    private readonly Dictionary<string, (string Label, PieceAccessibilityActions Actions)> _pieceActions;
    /// <summary>
    /// Clue-file buttons paired with card ids, holding only cards whose Source is OwnSource;
    /// RenderFile rebuilds the list whenever the file changes.
    /// </summary>
    private readonly List<(Button Button, int Card)> _ownFacts;
    private readonly Border _boardFrame;
    private readonly InvestigationSuspectRow[] _rows;
    private readonly InvestigationLine[] _methods, _motives;
    private readonly Label _decks;
    private readonly Border _moment;
    private readonly Label _momentText;

    private readonly Border _fileSheet;
    private readonly VerticalStackLayout _file;
    private readonly List<Button> _fileButtons = new();
    /// <summary>
    /// Signature of the last clue file RenderFile built; an equal signature on the next render
    /// skips the whole rebuild.
    /// </summary>
    private string _fileShown = "";

    private readonly Border _reveal;
    private readonly VerticalStackLayout _revealBody;
    /// <summary>
    /// Stays empty while the case is unsolved, so repeated unsolved renders return early; after
    /// solving it holds the signature of the last reveal built.
    /// </summary>
    private string _revealShown = "";

    private readonly Border _form;
    private readonly Border _dock;
    private readonly VerticalStackLayout _formBody;
    private readonly FlexLayout _actions, _hand;
    private readonly Dictionary<int, InvestigationToolCard> _handCards = new();
    private readonly List<Button> _actionButtons = new();
    private readonly List<Button> _formButtons = new();
    private string _actionsShown = "";

    private string _formContext;
    private string _formId;
    private Label _formTitle;
    private string _formTitleText;
    /// <summary>
    /// Suspect indexes drawn highlighted on the board by HighlightRelated.
    /// </summary>
    private HashSet<int> _lit = new();
    /// <summary>
    /// Each HighlightRelated increments this and hands the new value to its delayed EndHighlight,
    /// so an older timer can be told apart from a newer highlight.
    /// </summary>
    private int _litVisit;
    private int _accusationSpoken;
    private bool _visible;
    private bool _renderQueued;
    private bool _allowLeave;
    private bool _leaving;
    private bool _windowStopped;
    private bool _navigationReady;
    private bool _dockLit;

    // ---- the case reader (Settings > Game accessibility) ----------------
    private VerticalStackLayout _readerBar;
    private Button _turnItem, _caseItem;
    private bool _readerMode;
    private bool _asking;
    private bool _askQueued;
    private string _askedContext;
    private string _dismissedContext;
    private readonly List<string> _news = new();
    private int _newsVisit;
    private readonly HashSet<string> _saidOnce = new();
    private readonly List<string> _alreadyHeard = new();
    /// <summary>
    /// Online play passes a session and no local save.
    /// </summary>
    public InvestigationGamePage(PlatformSession online) : this(online, null)
    {
    }

    /// <summary>
    /// Local play passes a save and no session.
    /// </summary>
    public InvestigationGamePage(InvestigationLocalSave saved) : this(null, saved)
    {
    }

    /// <summary>
    /// Returns null when the stored JSON is absent or malformed: an absent key yields a null
    /// string, Deserialize throws on it, and the catch turns that into null.
    /// </summary>
    private static InvestigationNotebook LoadNotebook()
    {
        try
        {
            return JsonSerializer.Deserialize<InvestigationNotebook>(
                Preferences.Default.Get<string>(NotebookKey, null));
        }
        catch { return null; }
    }

    /// <summary>
    /// Does nothing while the page is hidden or a flush is already pending.
    /// </summary>
    private void QueueRender()
    {
        if (!_visible || _renderQueued)
            return;
        _renderQueued = true;
        MainThread.BeginInvokeOnMainThread(FlushRender);
    }

    private void Render()
    {
        // The focus scope is disposed on every exit from Render, including the early return for a
        // null view.
        using (WindowsGameFocus.Capture(this))
        {
            _finish?.Check();
            InvestigationView view = _model.View;
            // Ambience changes only when the scenario changes, not on every render.
            if ((view?.Scenario ?? -1) != _bedScenario)
            {
                _bedScenario = view?.Scenario ?? -1;
                RefreshAmbience();
            }

            _top.SetProblem(_model.ConnectionProblem);
            _status.Prompt = _model.Prompt;
            _result.Show(_model.Result);
            _coach.Text = _model.Coach;
            // The coach plate is hidden whenever the coach text is empty.
            _coachPlate.IsVisible = _model.Coach.Length > 0;
            _retry.IsVisible = _model.ShowRetry;
            _retry.IsEnabled = !_model.IsBusy;
            TableCommunicationPanel social = _sheet.Social;
            if (social != null)
                social.IsVisible = _model.IsCurrentSession;

            if (_withdraw != null)
            {
                string status = view?.Status;
                // With a null view the status is null, so open is false and the && short-circuits
                // before view.Players is touched.
                bool open = status == MatchStatus.Active
                    || status == InvestigationGame.Accusing
                    || status == MatchStatus.Waiting;
                _withdraw.IsVisible = open && !view.Players.Any(p => ViewerWithdrew(view, p));
            }

            // The dock appears only for a seated, non-spectating viewer while the case is playing
            // or accusing.
            _dock.IsVisible = view != null && !_model.IsSpectator && _model.ViewerSeat >= 0
                && (view.Status == MatchStatus.Active || view.Status == InvestigationGame.Accusing);

            // With no view every seat chip is hidden, and rendering stops before the reader,
            // navigation and news steps run.
            if (view == null)
            {
                foreach (TableSeatChip chip in _seats.Seats.Values)
                    chip.IsVisible = false;
                RenderEmpty();
                return;
            }

            bool guided = Guided;
            // Reader mode is applied before the sections render, so they all see the current mode.
            if (guided != _readerMode)
            {
                _readerMode = guided;
                ApplyMode();
            }

            RenderBriefing(view);
            RenderSeats(view);
            RenderBoard(view);
            RenderFile(view);
            RenderReveal(view);
            RefreshActions(view);
            RefreshHand(view);
            RefreshReader(view);
            RenderForms(view);
            if (_readerMode)
            {
                Label(view);
                CollectNews(view);
            }

            _navigation.Refresh();
            // The dock border is reassigned only on change: full gold when the viewer can play or
            // accuse, gold at 30% alpha otherwise.
            bool lit = _model.CanPlay || _model.CanAccuse;
            if (lit != _dockLit)
            {
                _dockLit = lit;
                _dock.Stroke = lit ? GameStyle.Gold : GameStyle.Gold.WithAlpha(0.3f);
            }
            PostNews();
        }
    }

    /// <summary>
    /// Local games use the notebook's match id and online games the view's; with an online view
    /// still null, the key is just the prefix, because concatenating null adds nothing.
    /// </summary>
    private string BriefKey =>
        BriefedKey + (_model.IsLocal ? _model.Notebook.MatchId : _model.View?.MatchId);

    private void RenderBriefing(InvestigationView view)
    {
        // The briefing shows only on turn 0 of a playing case and only until the flag for this
        // match is stored.
        bool show = view.Status == MatchStatus.Active && view.Turn == 0
            && !Preferences.Default.Get(BriefKey, false);
        // Text is set and announced only when the briefing goes from hidden to shown, so later
        // renders do not repeat the announcement.
        if (show && !_briefing.IsVisible)
        {
            _briefTitle.Text = InvestigationText.Title(view.Scenario);
            _briefStory.Text = InvestigationText.Story(view.Scenario);
            SemanticProperties.SetDescription(_briefTitle, _model.CaseStory);
            Announce(_model.CaseStory);
        }
        _briefing.IsVisible = show;
    }

    private void DismissBriefing()
    {
        try
        {
            // A failed preference write is ignored, and the briefing is still hidden here.
            Preferences.Default.Set(BriefKey, true);
        }
        catch { }
        _briefing.IsVisible = false;
        // In reader mode focus moves to the turn item and the page renders at once; otherwise
        // focus moves to the first suspect row.
        if (_readerMode)
        {
            ScreenReaderFocus.EnsureFocus(_turnItem, 250);
            Render();
            return;
        }
        ScreenReaderFocus.EnsureFocus(_rows[0].Row, 250);
    }

    private void RenderSeats(InvestigationView view)
    {
        foreach (InvestigationPlayerView player in view.Players)
        {
            // Players without a matching chip are skipped; a chip is marked current only while the
            // case is playing.
            if (_seats.Seats.TryGetValue(player.SeatIndex, out TableSeatChip chip))
            {
                chip.IsVisible = true;
                chip.Update(_model.SeatIdentity(player.SeatIndex), _model.SeatShown(player),
                    player.SeatIndex == view.CurrentPlayer && view.Status == MatchStatus.Active,
                    player.Withdrawn, L.NinetyNineTable_Withdrawn, _model.SeatSpoken(player));
            }
        }
    }

    private void RenderBoard(InvestigationView view)
    {
        int scenario = view.Scenario;
        string title = InvestigationText.Title(scenario);
        if (_boardTitle.Text != title)
            _boardTitle.Text = title;
        string badge = _model.Badge;
        if (_badge.Text != badge)
            _badge.Text = badge;
        string caseText = _model.CaseStory + InvestigationWords.Sentence + badge;
        if (SemanticProperties.GetDescription(_caseButton) != caseText)
            SemanticProperties.SetDescription(_caseButton, caseText);

        for (int suspect = 0; suspect < _rows.Length; suspect++)
        {
            // The row text starts with the suspect's claimed place and quoted statement; each
            // extra testimony for that suspect is appended quoted and tagged as testimony.
            string said = L.Investigation_RowClaim(InvestigationText.Place(scenario, view.Claims[suspect]))
                + InvestigationWords.StatementSeparator
                + L.Investigation_Quoted(InvestigationText.Fact(scenario, view.Statements[suspect]));
            foreach (InvestigationTestimony testimony in view.ExtraStatements.Where(t => IsTestimonyOf(t, suspect)))
            {
                said = said + InvestigationWords.StatementSeparator
                    + L.Investigation_Quoted(InvestigationText.Fact(scenario, testimony.Fact))
                    + InvestigationWords.OpenAside + L.Investigation_EventTestimony + InvestigationWords.CloseAside;
            }
            // A suspect counts as announced when any public announcement concerns them.
            bool announced = view.Announcements.Any(f => Concerns(f, suspect));
            int mark = _model.Notebook.Suspects[suspect];
            string spoken = _model.BoardRow(suspect);
            // The notebook mark is passed both raw and as its assist description, and the row is
            // drawn highlighted when the suspect is in _lit.
            _rows[suspect].Update(InvestigationText.Suspect(scenario, suspect), said, spoken,
                view.Proved.Contains(suspect), announced, mark,
                InvestigationAssist.SuspectMark(scenario, suspect, mark), _lit.Contains(suspect));
        }

        for (int method = 0; method < _methods.Length; method++)
        {
            string text = InvestigationText.Capability(scenario, method, view.Capability[method]);
            bool struck = _model.Notebook.MethodsOut[method];
            // A struck line is spoken through the mark-out wording while its visible text stays
            // plain.
            _methods[method].Update(InvestigationWords.MethodLine, text, struck ? L.Investigation_MarkOut(text) : text, struck, false);
        }

        for (int motive = 0; motive < _motives.Length; motive++)
        {
            string text = InvestigationText.Motive(scenario, motive);
            bool struck = _model.Notebook.MotivesOut[motive];
            _motives[motive].Update(InvestigationWords.MotiveLine, text, struck ? L.Investigation_MarkOut(text) : text, struck, false);
        }

        // Counts for the three decks, followed by a blackout note only while a blackout is active.
        string decks = L.Investigation_Decks(view.DeckCounts[0], view.DeckCounts[1], view.DeckCounts[2])
            + (view.BlackoutNow ? InvestigationWords.BlackoutSeparator + L.Investigation_EventBlackout : "");
        if (_decks.Text != decks)
            _decks.Text = decks;
    }

    /// <summary>
    /// Announces the related text, redraws only the board with the related suspects lit, and
    /// schedules EndHighlight four seconds later with this call's visit number.
    /// </summary>
    private void HighlightRelated(InvestigationFact fact, string spoken)
    {
        InvestigationView view = _model.View;
        if (view == null)
            return;
        _lit = InvestigationAssist.Related(view, fact).ToHashSet();
        int visit = ++_litVisit;
        Announce(spoken + InvestigationWords.Sentence + _model.RelatedText(fact));
        RenderBoard(view);
        Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(4), () => EndHighlight(visit));
    }

    private void RenderFile(InvestigationView view)
    {
        bool seated = !_model.IsSpectator && _model.ViewerSeat >= 0;
        // The signature covers file cards, notes, public card ids, the bait card and whether the
        // viewer is seated, so changes to any of them, including taking or leaving a seat, force a
        // rebuild.
        string shown = string.Join(InvestigationWords.ListSeparator, view.File.Select(c => FileSignature(c)))
            + InvestigationWords.PartSeparator
            + string.Join(InvestigationWords.ListSeparator, view.Notes.Select(n => NoteSignature(n)))
            + InvestigationWords.PartSeparator
            + string.Join(InvestigationWords.ListSeparator, view.PublicFacts.Select(c => c.Id))
            + InvestigationWords.PartSeparator
            + view.BaitCard
            + InvestigationWords.PartSeparator
            + seated;
        if (shown == _fileShown)
            return;
        _fileShown = shown;

        // Old buttons leave the navigation group and drop their piece actions before the lists are
        // cleared, so no stale entries survive the rebuild.
        foreach (Button button in _fileButtons)
        {
            _navigation.Remove(button);
            ForgetPieceActions(InvestigationWords.PiecePrefix + button.AutomationId);
        }
        _fileButtons.Clear();
        _file.Clear();
        _ownFacts.Clear();

        int row = 20;
        if (seated)
        {
            AddFileHeader(L.Investigation_MyFile, ref row);
            if (view.File.Count == 0)
                _file.Add(InvestigationStyle.Text(L.Investigation_FileEmpty, 14, InvestigationStyle.Faded, false));
            // Numbering is 1-based, so the third card in the file is spoken as item 3.
            int number = 0;
            foreach (InvestigationFactCardView card in view.File)
            {
                number++;
                string text = _model.CardText(card)
                    + (card.Id == view.BaitCard
                        ? InvestigationWords.OpenAside + L.Investigation_ToolBait + InvestigationWords.CloseAside
                        : "");
                AddFileItem(ref row, InvestigationWords.FileIdPrefix + card.Id,
                    InvestigationText.DeckGlyph(card.Fact.Deck), text, L.Investigation_FileItem(number, text), card.Fact);
                // This relies on AddFileItem having just appended this card's button as the last
                // entry of _fileButtons.
                if (card.Source == InvestigationWords.OwnSource)
                    _ownFacts.Add((_fileButtons[_fileButtons.Count - 1], card.Id));
            }

            if (view.Notes.Count > 0)
            {
                AddFileHeader(L.Investigation_MyAnswers, ref row);
                int noteIndex = 0;
                foreach (InvestigationNoteView note in view.Notes)
                {
                    string text = _model.NoteText(note);
                    // Notes are keyed by their position, so the first note gets NoteIdPrefix
                    // followed by 0.
                    AddFileItem(ref row, InvestigationWords.NoteIdPrefix + noteIndex++,
                        InvestigationWords.NoteGlyph, text, text, note.Fact);
                }
            }
        }

        // The public section is built for seated players and spectators alike.
        if (view.PublicFacts.Count > 0 || view.Announcements.Count > 0)
        {
            AddFileHeader(L.Investigation_Public, ref row);
            foreach (InvestigationFactCardView card in view.PublicFacts)
            {
                string text = _model.FactText(card.Fact);
                AddFileItem(ref row, InvestigationWords.PublicIdPrefix + card.Id,
                    InvestigationWords.PublicGlyph, text, L.Investigation_CardPublic(text), card.Fact);
            }
            int announcement = 0;
            foreach (InvestigationFact fact in view.Announcements)
            {
                string text = _model.FactText(fact);
                AddFileItem(ref row, InvestigationWords.AnnouncementIdPrefix + announcement++,
                    InvestigationWords.AnnouncementGlyph, text, text, fact);
            }
        }

        // The sheet hides when nothing was added, for example for a spectator when there are no
        // public clues or announcements.
        _fileSheet.IsVisible = _file.Children.Count > 0;
    }

    private void RenderReveal(InvestigationView view)
    {
        // The reveal needs both the solved status and the truth; a solved view without a truth is
        // treated as unsolved.
        bool solved = view.Status == MatchStatus.Completed && view.Truth != null;
        string shown = solved ? view.Signature() : "";
        if (shown == _revealShown)
            return;
        _revealShown = shown;
        _revealBody.Clear();
        _reveal.IsVisible = solved;
        if (!solved)
            return;

        Label title = GameStyle.SectionTitle(L.Investigation_HowSolved, 18);
        title.TextColor = InvestigationStyle.Ink;
        _revealBody.Add(title);
        _revealBody.Add(InvestigationStyle.Text(_model.TruthLine, 16, InvestigationStyle.Stamp, true));
        if (_model.KeeperLine.Length > 0)
            _revealBody.Add(InvestigationStyle.Text(_model.KeeperLine, 14, null, false));
        // Scores are listed by descending ScoreOrder, and the spoken text below uses the same
        // order.
        foreach (InvestigationScoreLine score in view.Scores.OrderByDescending(s => s.Total))
        {
            _revealBody.Add(InvestigationStyle.Text(_model.AccusationLine(score), 14, null, true));
            _revealBody.Add(InvestigationStyle.Text(_model.ScoreLine(score), 13, InvestigationStyle.Faded, false));
        }

        // Empty parts, such as a missing keeper line, are dropped before joining, so no blank
        // separators are spoken.
        string spoken = string.Join(InvestigationWords.RevealSeparator,
            new[] { L.Investigation_HowSolved, _model.TruthLine, _model.KeeperLine }
                .Concat(view.Scores.OrderByDescending(s => s.Total).Select(s => Reasons(s)))
                .Where(line => !string.IsNullOrEmpty(line)));
        // The reveal is read as one accessible element, and its child labels are taken out of the
        // tree so the screen reader does not read them a second time.
        SemanticProperties.SetDescription(_reveal, spoken);
        AutomationProperties.SetIsInAccessibleTree(_reveal, true);
        foreach (Label label in _revealBody.Children.OfType<Label>())
            AutomationProperties.SetIsInAccessibleTree(label, false);
    }
}
